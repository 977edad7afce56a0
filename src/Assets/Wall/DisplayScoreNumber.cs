/*
 * Shows PurseDotCreator's score as TextMesh text, once in Start and again on each
 * LevelIcon.WinPointsUpdated event, and scale-pings pingOnUpdate only when the score rose above
 * the last pinged value.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DisplayScoreNumber : MonoBehaviour {
	const float glowDuration = 0.2f;

	/// <summary>
	/// -1 lets the first refresh ping for any score of zero or more.
	/// </summary>
	int scoreLastTime = -1;

	TextMesh tm;

	public Transform pingOnUpdate;
	public AnimationCurve pingCurve;

	void Start(){
		tm = GetComponent<TextMesh>();
		LevelIcon.WinPointsUpdated += HandleWinPointsUpdated;
		HandleWinPointsUpdated();
	}

	void HandleWinPointsUpdated (){
		tm.text = "" + PurseDotCreator.instance.Score;
		if(pingOnUpdate && PurseDotCreator.instance.Score > scoreLastTime){
			scoreLastTime = PurseDotCreator.instance.Score;
			StartCoroutine(pingOnUpdate.DoScalePing(glowDuration, pingCurve));
		}
	}

	void OnDestroy(){
		LevelIcon.WinPointsUpdated -= HandleWinPointsUpdated;
	}
}
