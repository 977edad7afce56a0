/*
 * Writes Unity log messages to log.txt in the persistent data folder and can pass that file to a
 * mail client. The first instance to start becomes the static singleton and survives scene loads.
 * On Develop or Release branches it cuts the file down to its newest lines and attaches HandleLog
 * to Application.logMessageReceived. Errors and exceptions are put at the top of the file and
 * other messages at the end; on Develop an error also calls SendLog.
 */
using UnityEngine;


public class LogSaver : MonoBehaviour {

	public static LogSaver instance = null;
	const float maxMailFrequency = 50.0f;
	const int maxNumberOfLines = 1000;

	/// <summary>
	/// Starts one full period in the past, so a SendLog at time 0 passes the throttle: 0 - (-50) =
	/// 50, which is not below 50.
	/// </summary>
	private float lastMail = -maxMailFrequency;
	private string logPath;
	public static bool sendingMailEnabled = false;

	void Start() {

		Debug.Log("Setup log handler");
		// A later instance just returns: it is not destroyed and registers no handler, so only the
		// first instance writes to the log.
		if (instance) {
			return;
		}
		DontDestroyOnLoad(gameObject);
		instance = this;

		logPath = Application.persistentDataPath + "/log.txt";
		if (Branch.gitBranch == GitBranch.Develop || Branch.gitBranch == GitBranch.Release) {
			RegisterCallbacks();
		}
	}

	public void SendLog(bool error = false) {
		// The throttle uses seconds of game time: with lastMail 10 and Time.time 55, the
		// difference is 45 < 50, so nothing is sent.
		if (Time.time - lastMail < maxMailFrequency || !sendingMailEnabled) {
			return;
		}

		// The timestamp is set before the file is read, so a missing or empty log still uses up
		// the 50-second window.
		lastMail = Time.time;
		string subject = "Log of user " + MainScript.instance.UserId + (error ? "(Exception)" : string.Empty);
		string body = string.Empty;
		if (System.IO.File.Exists (logPath)) {
			body = System.IO.File.ReadAllText (logPath);
		}
		if (body != string.Empty) {
			if (DebugInfo.instance) {
			body = DebugInfo.instance.BuildInfo + "\n" + DebugInfo.instance.LevelInfo + "\n\n" + body;
			}

			WebUtility.SendMail (subject, body);
		}
	}

	private void RegisterCallbacks() {
		string[] allLines = new string[0];
		if (System.IO.File.Exists(logPath)) {
			allLines = System.IO.File.ReadAllLines (logPath);
		}
		if (allLines.Length > maxNumberOfLines) {
			Debug.Log("Save log too long. Removing old entries");
			string[] shortenedLog = new string[maxNumberOfLines + 1];
			shortenedLog[0] = "Removed older entries";
			System.Array.Copy(allLines, allLines.Length - maxNumberOfLines, shortenedLog, 1, maxNumberOfLines);
			System.IO.File.WriteAllLines (logPath, shortenedLog);
		}
		Debug.Log("Register callbacks for the log saver!");
		Application.logMessageReceived += HandleLog;
	}

	void HandleLog(string logString, string stackTrace, LogType type) {
		string info = logString + "\n" + stackTrace + "\nTime: " + Time.time + "\n";
		// Errors and exceptions are prepended with the device model and a separator line; all
		// other log types are appended.
		if (type == LogType.Error) {
			info = SystemInfo.deviceModel + ", error: " + info + "\n----------------------";
			Utility.PrependAllText(logPath, info);
		} else if (type == LogType.Exception) {
			info = SystemInfo.deviceModel + ", exception: " + info + "\n----------------------";
			Utility.PrependAllText(logPath, info);
		} else {
			System.IO.File.AppendAllText(logPath, info);
		}


		// Only Develop mails on failure, and the mail is still subject to the throttle and to
		// sendingMailEnabled.
		if (type == LogType.Exception || type == LogType.Error) {
			if (Branch.gitBranch == GitBranch.Develop) {
				SendLog(true);
			}
		}

	}
}
