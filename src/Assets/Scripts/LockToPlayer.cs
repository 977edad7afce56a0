using UnityEngine;

/// <summary>
/// locks the objet to the players x and y position.
/// </summary>
public class LockToPlayer : MonoBehaviour 
{
	void LateUpdate () 
	{
		if(MainScript.instance.InGame)
		{
			// Keeps its own z, and follows only while in game. In LateUpdate it sees the player's
			// position for this frame.
			transform.position = new Vector3(Player.instance.transform.position.x, Player.instance.transform.position.y, transform.position.z);
		}
	}
}
