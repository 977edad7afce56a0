/*
 * Scales the attached AudioSource's volume by the normalized game speed, only when that speed
 * changes. It disables the source at speed zero and restarts playback once the speed is non-zero
 * again.
 */
using UnityEngine;

public class MultiplyVolumeWithGameSpeed : MonoBehaviour 
{
	float initialValue;
	
	/// <summary>
	/// -1 ensures the first Update applies the volume.
	/// </summary>
	float lastValue = -1f;
	
	void Start () 
	{
		initialValue = GetComponent<AudioSource>().volume;
	}
	
	void Update () 
	{
		float speed = MainScript.instance.GameSpeedNormalized;
		
		if(speed != lastValue)
		{
			if(speed != 0 && !GetComponent<AudioSource>().isPlaying)
				GetComponent<AudioSource>().Play();
			
			GetComponent<AudioSource>().volume = MainScript.instance.GameSpeedNormalized * initialValue;
			
			lastValue = speed;
			
			GetComponent<AudioSource>().enabled = speed != 0;
		}
	}
}
