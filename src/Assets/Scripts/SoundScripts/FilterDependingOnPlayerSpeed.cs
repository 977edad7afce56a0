/*
 * While the player is alive, sets an AudioLowPassFilter's cutoff to minValue plus the player's
 * smoothed speed times factor. While dying, it slides the cutoff back toward minValue. Outside
 * those states the filter is switched off. AmbientSounds enables this component for certain
 * worlds.
 */
using UnityEngine;

public class FilterDependingOnPlayerSpeed : MonoBehaviour 
{
	const float deathLerpSpeed = 1.2f;
	
	public float factor = 100f;
	
	public float minValue = 100f;
	
	AudioLowPassFilter lowPass;
	
	void Start () 
	{
		if(!lowPass)
			lowPass = GetComponent<AudioLowPassFilter>();
	}
	
	/// <summary>
	/// OnEnable can run before Start, so the filter is fetched here too and applied at once.
	/// </summary>
	void OnEnable()
	{
		if(!lowPass)
			lowPass = GetComponent<AudioLowPassFilter>();
		
		Update();
	}
	
	void OnDisable()
	{
		lowPass.enabled = false;
	}
	
	
	void Update () 
	{
		lowPass.enabled = MainScript.instance.InGame && (Utility.State(GameState.Alive) || Utility.State(GameState.Dying));
		
		if(Utility.State(GameState.Alive))
		{
			lowPass.cutoffFrequency = minValue + Player.instance.SmoothSpeed.magnitude * factor;
		}
		else if(Utility.State(GameState.Dying))
		{
			lowPass.cutoffFrequency = Mathf.Lerp(lowPass.cutoffFrequency, minValue, Time.deltaTime * deathLerpSpeed);
		}
	}
}
