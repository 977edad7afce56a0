/*
 * Measures frame rate and builds debug text strings. The single instance registers itself in Start
 * and switches itself off unless ForceVisible is already set. Setting ForceVisible later turns
 * that instance on or off, which starts or stops the per-frame CalculateFPS updates whose two
 * readings LevelInfo reports.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class DebugInfo : MonoBehaviour {
	private static bool _forceVisible;

	float fps;
	int stableFpsCounter;
	int stableFps = 60;
	float lastStableFpsUpdate;

	/// <summary>
	/// Starting at -1 makes the first frame's check pass, since Time.time minus -1 is at least 1,
	/// so fps gets a sample right away.
	/// </summary>
	float lastFpsUpdate = -1;

	public static DebugInfo instance = null;

	void Start(){
		instance = this;
		if(!ForceVisible){
			enabled = false;
		}
	}

	public static bool ForceVisible{
		get{ return DebugInfo._forceVisible; }
		set{
			DebugInfo._forceVisible = value;
			if(instance){
				instance.enabled = value;
			}
		}
	}

	void Update(){

		CalculateFPS();
	}

	/// <summary>
	/// fps is refreshed at most every 0.2 s from a single frame's delta (deltaTime 0.02 gives 50).
	/// stableFps is the number of frames counted in the last window of at least one second.
	/// </summary>
	void CalculateFPS(){
		if(Time.time - lastFpsUpdate >= 0.2f){
			lastFpsUpdate = Time.time;
			fps = 1 / Time.deltaTime;
		}

		// Stable FPS
		stableFpsCounter ++;
		if(Time.time - lastStableFpsUpdate >= 1){
			lastStableFpsUpdate = Time.time;
			stableFps = stableFpsCounter;
			stableFpsCounter = 0;
		}
	}

	public string BuildInfo{
		get{
			return VersionNumber.BuildDate + ", v: " + VersionNumber.Version + ", CB: " + ReadManifest.buildNumber + ", day " + VersionNumber.DaysSinceBuild;
		}
	}

	public string LevelInfo{
		get{
			return "Fps: " + fps.ToString("F0") + ", " + stableFps + ", Id: " + MainScript.instance.UserId + ", Level: " + MainScript.instance.CurrentLevelName + ", Scene: " + SceneManager.GetActiveScene().name;
		}
	}
}
