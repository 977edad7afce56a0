/*
 * Moves its GameObject to the scene root as soon as it wakes.
 */
using UnityEngine;

public class UnparentObject : MonoBehaviour
{
	void Awake()
	{
		transform.parent = null;
	}
}
