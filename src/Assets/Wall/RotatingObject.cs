using UnityEngine;

public class RotatingObject : MonoBehaviour{
	public float rotationSpeed = 5;
	public DependOnGameSpeed includeGameSpeed;

	// Use this for initialization
	void Start(){
	}
	
	// Update is called once per frame
	void Update(){
		// Uses the game-speed delta only when requested and MainScript exists. The factor 10 turns
		// rotationSpeed 5 into 50 degrees per second.
		if(MainScript.instance && includeGameSpeed == DependOnGameSpeed.Depend)
			transform.Rotate(new Vector3(0,0,rotationSpeed * MainScript.instance.CurrentDeltaTime * 10));
		else
			transform.Rotate(new Vector3(0,0,rotationSpeed * Time.deltaTime * 10));
	}
}
