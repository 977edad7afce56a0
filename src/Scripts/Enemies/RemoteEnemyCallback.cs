/*
 * Holds a public reference to an Enemy.
 */
using UnityEngine;

public class RemoteEnemyCallback : MonoBehaviour {

	public Enemy enemy;
}
