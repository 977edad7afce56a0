/*
 * Factory set as the static instance in Awake. It instantiates the plain or gold line prefab,
 * initializes it between two objects, then sets its material mode.
 */
using UnityEngine;

public class ConnectionLineCreator : MonoBehaviour {
	public static ConnectionLineCreator instance;
	public GameObject connectionLinePrefab;
	public GameObject connectionLinePrefabGold;
	
	void Awake() {
		instance = this;
	}
	
	public ConnectionLine CreateLine(GameObject a, GameObject b, float fadeInDelay = -1, float distanceA = 0, float distanceB = 0, bool useInstanceMaterial = false, bool gold = false) {
		GameObject connectionLineObject = (GameObject) Instantiate(gold ? connectionLinePrefabGold : connectionLinePrefab);
		ConnectionLine connectionLine = connectionLineObject.GetComponent<ConnectionLine>();
		connectionLine.Initialize(a, b, fadeInDelay, distanceA, distanceB);
		// Set after Initialize, so the LateUpdate run inside Initialize still sees the prefab's
		// value.
		connectionLine.useInstanceMaterial = useInstanceMaterial;
		return connectionLine;
	}
}
