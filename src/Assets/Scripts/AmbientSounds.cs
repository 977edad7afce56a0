/*
 * Drives level ambience. When a level starts, it plays a wind loop in Wastelands levels and
 * enables the speed-dependent low-pass filter on the object named AudioListener in TimeLabyrinth
 * levels. While the player is alive, each frame sets the wind volume from the normalized game
 * speed; otherwise the volume eases toward silence.
 */
using UnityEngine;

public class AmbientSounds : MonoBehaviour
{
	public AudioSource wind;
	public float windVolume = 0.5f;
	public const float lerpSpeed = 3f;
	
	bool windEnabled = false;
	
	FilterDependingOnPlayerSpeed lowPassFilterHandler;
	
	void Start()
	{
		MainScript.instance.levelRestartedCallback.Add(LevelStarted);
		
		lowPassFilterHandler = GameObject.Find("AudioListener").GetComponent<FilterDependingOnPlayerSpeed>();
		
		MainScript.instance.OnInGameStateChanged += HandleOnInGameStateChanged;
		
		if(MainScript.instance.InGame)
			LevelStarted();
	}

	void HandleOnInGameStateChanged (bool value)
	{
		if(lowPassFilterHandler && !value)
			lowPassFilterHandler.enabled = false;
	}
	
	
	void LevelStarted()
	{
		// Both effects are reset first, so a restart into another world does not keep the previous
		// level's wind or filter.
		windEnabled = false;
		lowPassFilterHandler.enabled = false;
		
		if(MainScript.instance.CurrentLevelAttributes)
		{
			if(MainScript.instance.CurrentLevelIcon && MainScript.instance.CurrentLevelIcon.world == Worlds.Wastelands)
			{
				windEnabled = true;
				
				wind.Play();
			}
			
			if(MainScript.instance.CurrentLevelIcon && MainScript.instance.CurrentLevelIcon.world == Worlds.TimeLabyrinth)
				lowPassFilterHandler.enabled = true;
		}
		// Called directly so the wind volume is set in the same frame the level starts.
		Update();
	}
	
	void Update()
	{
		if(windEnabled)
		{
			if(Utility.State(GameState.Alive))
				wind.volume = MainScript.instance.GameSpeedNormalized * windVolume;
			else
				wind.volume = Mathf.Lerp(wind.volume, 0f, Time.deltaTime * lerpSpeed);
		}
	}
}
