/*
 * Plays a looping clip, taken from a random variation of a MasterAudio sound group, whose volume
 * rises as the player gets closer. Awake prepares the AudioSource, adding one if absent, and picks
 * the clip. Update computes a target volume from distance and eases toward it, then scales by game
 * speed and the group's master volume, optionally raising pitch with player speed.
 * FadeOutAndDestroy fades the sound and then removes the component or its object.
 */
using UnityEngine;
using System.Collections;

public class SimpleProximityBasedSound : MonoBehaviour 
{
private const float deathFadeOutSpeed = 0.3f;

public string audioGroup;

public float dopplerLevel;

/// <summary>
/// Eased volume before game speed and group volume are applied.
/// </summary>
float currentVolume = 0f;
	
public float maxDistance = 10f;
public float multiplicator = 1f;

public float volScale = 0.5f; //between 0 and 1
public float rampSpeed = 3f;

public bool pitchDependsOnPlayerSpeed = false;

public float maxPitch = 1.5f;

public float maxPlayerSpeed = 40f;

public AnimationCurve volumeCurve = AnimationCurve.Linear(0, 0, 1, 1);

float initialVolume = 1f;

private AudioSource audio;
private SpriteRenderer renderer2D;


/// <summary>
/// Write-only; assigns only when the value differs.
/// </summary>
public float Pitch
{
	set
	{
		if(value != audio.pitch)
			audio.pitch = value;
	}
}

public void FadeOutAndDestroy(bool destroyWholeGameObject)
{			
	StartCoroutine(DoFadeOutAndDestroy(destroyWholeGameObject));
}


IEnumerator DoFadeOutAndDestroy(bool destroyWholeGameObject)
{
	// Volume at the moment the fade starts; this local is separate from the field of the same
	// name.
	float initialVolume = audio.volume;
	
	yield return StartCoroutine(Utility.ProgressOverTime((progress) =>
    	{
			audio.volume = Mathf.Lerp(initialVolume, 0f, progress);
        },
        deathFadeOutSpeed));
	
	if(destroyWholeGameObject)
		Destroy(gameObject);
	else
		Destroy(this);
}
	
public void StopAudio()
{
	audio.Stop();
}
	
public void ResetAndStartAudio()
{
	audio.time = 0f;
	audio.Play();
}

	void Awake()
	{
		renderer2D = GetComponent<SpriteRenderer>();
		
		audio = GetComponent<AudioSource>();
		if(!audio)
		{
			audio = gameObject.AddComponent<AudioSource>();
			audio.dopplerLevel = dopplerLevel;
			audio.minDistance = 100f;
		}
		
		// Stays disabled until the player first comes within range, when EnableAudio turns it on
		// and starts the loop.
		audio.enabled = false;
		
		audio.loop = true;
		audio.playOnAwake = false;
		
		if(audioGroup != string.Empty && audioGroup != null && DarkTonic.MasterAudio.MasterAudio.AudioSourcesBySoundType.ContainsKey(audioGroup))
		{
			DarkTonic.MasterAudio.MasterAudio.AudioGroupInfo groupInfo = DarkTonic.MasterAudio.MasterAudio.AudioSourcesBySoundType[audioGroup];
			
			DarkTonic.MasterAudio.MasterAudioGroup group = groupInfo.Group;
			// Chosen once, at Awake, so the same clip loops from then on.
			DarkTonic.MasterAudio.SoundGroupVariation variation = group.groupVariations[Random.Range(0, groupInfo.Group.groupVariations.Count)];
			
			initialVolume = groupInfo.Group.groupMasterVolume;
			
			audio.clip = variation.GetComponent<AudioSource>().clip;
		}
		else if(audioGroup != string.Empty && audioGroup != null)
			Debug.LogWarning("Sound group " + audioGroup + " not found!", this);
	}
	
	void EnableAudio()
	{
		audio.enabled = true;
		if(!audio.isPlaying)
			audio.Play();
	}
	
	void Update()
	{
		float targetValue = 0.0f;
		
		float distance = Vector2.Distance(transform.position, Player.instance.transform.position);
		
		// Out of range, with the game stopped, or while the sprite is hidden, the target stays 0
		// and the volume eases down, but the source remains enabled.
		if(distance < maxDistance && MainScript.instance.GameSpeed > 0 && (!renderer2D || renderer2D.enabled))
		{	
			EnableAudio();
			
			// For example, maxDistance 10 at distance 4 gives 0.6, which with volScale 0.5 and
			// multiplicator 1 gives a target of 0.3.
			float normalizedDistance = 1 - (distance / maxDistance);
			
			targetValue = normalizedDistance * volScale * multiplicator;
		}
		
		// A rampSpeed of 0 snaps straight to the target.
		if(rampSpeed != 0)
			currentVolume = Mathf.Lerp(currentVolume, targetValue, rampSpeed * Time.deltaTime);
		else
			currentVolume = targetValue;
		
		audio.volume = currentVolume * MainScript.instance.GameSpeed * initialVolume;
		
		if(pitchDependsOnPlayerSpeed)
		{
			// Lerps by the squared speed ratio, capped at 1. For example, speed 20 of 40 gives
			// 0.25, and with maxPitch 1.5 the pitch is 1.125.
			audio.pitch = Mathf.Lerp(1f, maxPitch, Mathf.Min(1f, Player.instance.SmoothSpeed.sqrMagnitude / (maxPlayerSpeed * maxPlayerSpeed)));
		}
		
		// Applied last so the sound toggle overrides the volume computed above.
		if(!AudioManager.instance.playSound)
		{
			audio.volume = 0f;
		}
	}
}
