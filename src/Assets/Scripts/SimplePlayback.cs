using UnityEngine;
using EasyInput;

public class SimplePlayback : MonoBehaviour {
	
	public XMLRecord rec;
	PlayerRecordController prc;
    // Use this for initialization
    void Start () {
		
		prc = GetComponent<PlayerRecordController>();
		// Replaces the store created by the initializer. Setting Playback stops Update from
		// recording.
		prc.store = rec;
		prc.recordState = RecordState.Playback;
		prc.playbackIterator = 0;
		// The object is destroyed when playback completes, but only outside replay mode.
		prc.OnPlaybackCompleteCallback = Die;
		
		
		
	}
	
	// Update is called once per frame
	void Update () {
		transform.position = prc.GetWorldPosition();
	}
	
	void Die() {
		Destroy(gameObject);
	}
}
