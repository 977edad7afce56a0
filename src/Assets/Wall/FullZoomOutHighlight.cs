/*
 * Moves a highlight sprite over the level map while it is fully zoomed out. It fades in at
 * MapSelection's latest highlight when zoom-out finishes and fades out when zooming back in. Each
 * frame it moves by the touch drag or, with no touches, by the controller axis, holds still while
 * the main GUI container is visible, and is clamped into the playable area.
 */
using UnityEngine;
using Rewired;

public class FullZoomOutHighlight : MonoBehaviour {

	SpriteRenderer renderer2D;
	const float movementSpeedRemote = 200f;
	const float movementSpeedGamepad = 3300f;

	public static FullZoomOutHighlight instance;

	public float fadeInTime = 0.5f;
	public float fadeOutTime = 0.2f;

	// Use this for initialization
	void Start () {
		instance = this;
		LevelSelectionCreator.Instance.OnZoomingOutFullyFinished += ActivateHighlight;
		LevelSelectionCreator.Instance.OnZoomingBackIn += DeactivateHighlight;
		// The object is deactivated here, so the DeactivateHighlight call below starts no fade
		// until ActivateHighlight has shown it.
		gameObject.SetActive(false);
		renderer2D = GetComponent<SpriteRenderer>();
		DeactivateHighlight();
	}

	void ActivateHighlight(){
		gameObject.SetActive(true);
		StartCoroutine(renderer2D.DoFadeIn(fadeInTime));
		if(MapSelection.instance.LatestHighlight)
			transform.position = MapSelection.instance.LatestHighlight.transform.position;
	}
	
	// Update is called once per frame
	public void Update () {
        Vector3 newInput = Vector3.zero;
		// When several touches exist, only the last one in the list sets the movement.
		foreach(Touch touch in Input.touches){
			newInput = touch.deltaPosition * movementSpeedRemote;
		}

		if(Input.touchCount == 0){
			newInput = MFIController.ControllerAxis1 * movementSpeedGamepad;
		}

		newInput *= Time.deltaTime;

		if(GUIContainer.mainGUIContainer.IsVisible){
			newInput = Vector3.zero;
		}

        transform.position += newInput;
		// The position is converted to menu space for clamping and then back to a global position.
		transform.position = LevelSelectionCreator.Instance.InPlayableArea(transform.GetMenuPosition()).MenuToGlobalPosition();
	}

	void DeactivateHighlight(){
		if(gameObject.activeInHierarchy)
			StartCoroutine(renderer2D.DoFadeOut(fadeOutTime, false));
	}
}
