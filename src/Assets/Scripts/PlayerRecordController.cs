/*
 * Records the object's 2D position with game time into an XMLRecord and saves or loads it per
 * level. In playback it acts as a player controller that interpolates between stored samples,
 * where each sample is a Vector3 whose z holds the time. Recording starts over when game time runs
 * backwards. Playback walks forward from playbackIterator, which callers reset to 0.
 */
using UnityEngine;
using EasyInput;
using System.IO;

public class PlayerRecordController : MonoBehaviour, IPlayerController {
	/// <summary>
	/// The field initializer reads MainScript.instance, so that instance must exist before this
	/// component is created.
	/// </summary>
	public XMLRecord store = new XMLRecord(MainScript.instance.CurrentLevelId);
	public RecordState recordState = RecordState.Recording;
	
	public delegate void Callback();
	public Callback OnPlaybackCompleteCallback;
	
	float lastGameTime;

	void Start() {
	}
	
	void Update() {
		// Nothing is recorded until game time is positive.
		if(recordState == RecordState.Recording && MainScript.instance.CurrentGameTime > 0) {
			// Game time going backwards means the level restarted, so earlier samples are
			// discarded.
			if(MainScript.instance.CurrentGameTime < lastGameTime) {
                //reset game
				Utility.Log("Reset record");
				store = new XMLRecord(MainScript.instance.CurrentLevelId);
			}
			lastGameTime = MainScript.instance.CurrentGameTime;
			StorePosition();
		}
	}
	
	private void StorePosition() {
		store.AddPosition((Vector2)transform.position, MainScript.instance.CurrentGameTime);
	}
	
	public void SaveRecord() {
        Utility.Log("Saving record!");
		var path = GetLevelPath();
		store.Save(path);
	}

    /// <summary>
    /// For example, level id 3 gives persistentDataPath + "/record3.xml".
    /// </summary>
    string GetLevelPath(){
        return Application.persistentDataPath + "/record" + MainScript.instance.CurrentLevelId + ".xml";
    }
	
	/// <summary>
	/// Returns false and keeps the current store when no file exists.
	/// </summary>
	public bool LoadRecord() {
		var filename = GetLevelPath();
		
		if(File.Exists(filename)) {
			store = XMLSaveAndLoad<XMLRecord>.Load(filename);
			return true;
		}
		return false;
	}


    /// <summary>
    /// Always pressed, so the player follows the recorded path every frame.
    /// </summary>
    public bool IsPressed() {
        return true;
    }
	
    [HideInInspector]
    public int playbackIterator = 0;

	public Vector3 GetWorldPosition() {
		// Moves the cursor forward to the first sample at or after the current time; if none
		// exists the cursor stays where it was.
		for(int i=playbackIterator; i < store.Positions.Count; i++) {
			float time = store.Positions[i].z;
			
			if(time >= MainScript.instance.CurrentGameTime) {
				playbackIterator = i;
				break;
			}
		}
		
		// At the last sample, or once the player is no longer Alive, playback rewinds to 0 and
		// fires the callback, except in replay mode.
		if(playbackIterator == store.Positions.Count - 1 || MainScript.instance.GameState != GameState.Alive) {
			if(!MainScript.instance.replayMode) {
	            Utility.Log("Playback ended");
				playbackIterator = 0;
				if(OnPlaybackCompleteCallback != null)
					OnPlaybackCompleteCallback();
			}
	}
		
		var next = store.Positions[playbackIterator];
		// Previous sample, clamped to index 0, so at the start both ends are the same sample.
		var last = store.Positions[Mathf.Max(playbackIterator - 1, 0)];

		float timeSinceLast = MainScript.instance.CurrentGameTime - last.z;
		
		
		float timeTillNext = next.z - MainScript.instance.CurrentGameTime;
		
		float totalTime = timeTillNext + timeSinceLast;
		
		// Example: last (x 0, t 1.0), next (x 10, t 1.5), now 1.2 gives progress 0.4 and x 4.
		float progress = timeSinceLast / totalTime;

		var worldPos = new Vector2(Mathf.Lerp(last.x, next.x, progress), Mathf.Lerp(last.y, next.y, progress));
		

		
		return worldPos;
	}
	
	

	

    public void SetEnabled(bool value){ }

    /// <summary>
    /// Recorded paths are replayed with the player invincible.
    /// </summary>
    public bool IsInvincible(){
        return true;
    }

    public bool IsControllableInWinningState {
        get { return false; }
    }
}
