/*
 * Keeps an inactive clone made at Start. When this object is destroyed, it activates the clone and
 * respawns it through its SpawnBehaviour with spawnDelay, but only while the game state is Alive.
 */
using UnityEngine;

public class ReviveEntity : MonoBehaviour {
	GameObject copy;
	public float spawnDelay = 3;
	// Use this for initialization
	void Start () {
		// The clone carries this component too, so it makes its own copy once it starts, and
		// reviving repeats.
		copy = Object.Instantiate (gameObject) as GameObject;
		copy.transform.parent = gameObject.transform.parent;
		copy.transform.position = gameObject.transform.position;
		copy.SetActive (false);
	}

	void OnDestroy () {
		//if player is dead, dont respawn entity
		if (!Utility.State (GameState.Alive) || !copy) {
			return;
		}
		copy.SetActive (true);
		var spawnBehaviour = copy.GetComponent<SpawnBehaviour> ();
		if (spawnBehaviour) {
			spawnBehaviour.enabled = true;
			spawnBehaviour.TriggerSpawn (false, true, false);
			spawnBehaviour.spawnDelay = spawnDelay;
			spawnBehaviour.TriggerSpawn (true, false, false);
		}
	}
}
