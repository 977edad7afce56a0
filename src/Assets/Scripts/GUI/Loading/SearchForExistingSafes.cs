/*
 * At Awake, copies saved files from the demo app's data directory. The levels file is copied only
 * in a non-demo build that lacks its own, and an analytics event is logged. The id file is copied
 * whenever only the demo has one. Existing files are never overwritten.
 */
using UnityEngine;
using System.IO;

public class SearchForExistingSafes : MonoBehaviour {
	/// <summary>
	/// Fixed absolute path to the demo's files directory.
	/// </summary>
	private string persistentDataPathDemo = "/data/data/com.RaldeTor.ellipsisDemo/files";

	void Awake() {
		string levelsFile = Application.persistentDataPath + "/levels.xml";
		string levelsFileDemo = persistentDataPathDemo + "/levels.xml";
		Debug.Log("Checking if demo saves are available: + " + File.Exists(levelsFile) + ", " + File.Exists(levelsFileDemo) + "!");
		if (!LevelIcon.IsDemoBuild && File.Exists(levelsFileDemo) && !File.Exists(levelsFile)) {
			File.Copy(levelsFileDemo, levelsFile);
			Debug.Log ("Copy levels over from demo!");
			GoogleAnalyticsHandler.BoughtFullVersionAfterDemo();
		}
		string uidFile = Application.persistentDataPath + "/id.txt";
		string uidFileDemo = persistentDataPathDemo + "/id.txt";
		if (!File.Exists(uidFile) && File.Exists(uidFileDemo)) {
			File.Copy(uidFileDemo, uidFile);
			Debug.Log ("Copy uid over from demo!");
		}
	}
}
