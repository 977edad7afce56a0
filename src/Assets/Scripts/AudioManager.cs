/*
 * Wraps MasterAudio for the rest of the game. Callers pass the static SoundEvents names to the
 * play methods of the AudioManager singleton. Those methods check the sound toggle, optionally
 * log, raise mono or positional callbacks, and then forward to MasterAudio. Awake registers the
 * instance and sets the listener volume. Start collects the buses named in
 * busesAffectedByGameSpeed and applies the saved sound setting, and Update then scales those buses
 * each frame by MainScript's GameTransparency. ToggleSound flips playSound, mutes or restores the
 * listener and saves the choice.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

/// <summary>
/// fingerPressedEvent is fired as a MasterAudio custom event in Start, and the entries below the
/// sfx marker are sound group names for the play methods. The fields are static but not readonly,
/// so any code can reassign them. Some share a group: gateOpen and levelSelect, uiHighlightChange
/// and patrolEnemyChangeDirection, and triggerEnemy and enemySpawn play identical audio.
/// </summary>
public static class SoundEvents
{
    public static string fingerReleasedEvent        = "FingerReleased";
    public static string fingerPressedEvent         = "FingerPressed";
    public static string levelFinishedEvent         = "LevelFinished";
	public static string deathEvent                 = "Death";
	public static string levelSelectionEvent        = "LevelSelection";
	
	// sfx events:
	public static string collected                = "sfx_points_collect_0";
	public static string death                    = "sfx_player_death_00";
	public static string levelSelect              = "sfx_ui_level_select_00";
	public static string bounceHit                = "sfx_enemy_bounce_hit_00";
	public static string turretShoot              = "sfx_enemy_turret_shoot_00";
	public static string trapShoot                = "sfx_enemy_trap_turret_shoot_00";
	public static string enemySpawn               = "sfx_enemy_spawn_00";
	public static string enemyAlarm               = "sfx_enemy_alarm_00";
	public static string collectDot               = "sfx_dot_collect_00";
	public static string collectableAppear        = "sfx_points_collectable_appear_00";
	public static string gateAppear               = "sfx_gate_appear_00";
	public static string gateOpen                 = "sfx_ui_level_select_00";
	public static string gateTouch                = "sfx_gate_touch_00";
	public static string uiZoomIn                 = "sfx_ui_zoom_in_00";
	public static string uiZoomOut                = "sfx_ui_zoom_out_00";
	public static string uiHighlightChange        = "sfx_enemy_change_direction_00";
	public static string uiTouchStart             = "sfx_ui_icon_touch_start_00";
	public static string uiTouchEnd               = "sfx_ui_icon_touch_end_00";
	public static string uiGearRotateUp           = "sfx_ui_gear_icon_rotate_up_00";
	public static string uiGearRotateDown         = "sfx_ui_gear_icon_rotate_down_00";
	public static string gateTransition           = "sfx_gate_transition_00";
	public static string newHighScore             = "sfx_ui_new_high_score_00";
	public static string winPointComplete         = "sfx_points_win_point_complete_00";
	public static string patrolEnemyChangeDirection = "sfx_enemy_change_direction_00";
	public static string witchWakeUp              = "sfx_enemy_witch_wake_00";
	public static string witchFullyWakeUp         = "sfx_enemy_witch_fully_wake_00";
	public static string witchAttack              = "sfx_enemy_witch_attack_00";
	public static string triggerEnemy             = "sfx_enemy_spawn_00";
	public static string bombExplode              = "sfx_enemy_bomb_explode_00";
	public static string startAreaPing            = "sfx_ui_ping_00";
	public static string restartButton            = "sfx_ui_restart_button_00";
	public static string levelSelectionButton     = "sfx_ui_exit_level_00";
	public static string dotCollision             = "sfx_dot_collision_00";
	public static string playerCollision          = "sfx_player_collision_00";
	public static string startPauseRamp           = "sfx_player_ramp_00";
	public static string dotApproach              = "sfx_dot_approach_00";
	public static string levelIconUnlocked        = "sfx_level_icon_unlocked_00";
	public static string purchase                 = "sfx_purchase_00";
	public static string switchActivated          = "sfx_player_trigger_00";
	public static string dotsExpel                = "sfx_dot_result_expel_00";
	public static string dotBuildUp               = "sfx_dot_build_up_00";
	public static string enemyDeath               = "sfx_enemy_death_00";
	public static string enemyDeathBoss           = "sfx_boss_death_00";
	public static string patrolFollowEnemyStartsChasing = "sfx_enemy_follow_activate_00";
	public static string goldDotAppear            = "sfx_dot_gold_appear_00";
	public static string goldDotPickup            = "sfx_dot_gold_pickup_00";
	public static string speedDotDisappear        = "sfx_dot_speed_disappear_00";
	public static string babiesPlay               = "sfx_babies_play_00";
	public static string babiesScattering         = "sfx_babies_scatter_00";
	public static string switchEntered            = "sfx_player_enter_00";
	public static string switchExited             = "sfx_player_exit_00";
	public static string unlockLevelFail          = "sfx_ui_unlock_fail_00";
	public static string unlockLevelFailDots      = "sfx_ui_unlock_fail_dots_00";
	public static string laserShot                = "sfx_laser_shot_00";
	public static string chargeEnemyStart         = "sfx_charge_start_00";
	public static string bossHorn                 = "sfx_boss_horn_00";
	public static string fullPoints               = "sfx_ui_full_points_00";
	public static string individualDotPurchase    = "sfx_ui_dot_purchase_00";
	public static string carHonk                  = "sfx_enemy_car_honk_single_00";
	public static string hoverSuccess             = "sfx_player_trigger_hover_success_00";
	public static string audioToggle              = "sfx_ui_audio_toggle_00";
}


public class AudioManager : MonoBehaviour 
{
	public delegate void MonoCallback(string name);
	/// <summary>
	/// Raised just before a non-positional sound is handed to MasterAudio, unless the caller passes
	/// disableCallback or the sound toggle blocks playback.
	/// </summary>
	public event MonoCallback OnMonoSoundPlayed;
	
	public delegate void StereoCallback(string name, Vector3 origin);
	/// <summary>
	/// Positional counterpart of OnMonoSoundPlayed, carrying the world position the sound is played
	/// at.
	/// </summary>
	public event StereoCallback OnStereoSoundPlayed;
	
    /// <summary>
    /// Set in Awake; a second manager logs an error and then replaces the first as the instance.
    /// </summary>
    public static AudioManager instance;
    public bool playMusic = true;

    /// <summary>
    /// Matched exactly against MasterAudio.GroupBuses once, in Start, so later changes to this
    /// array have no effect.
    /// </summary>
    public string[] busesAffectedByGameSpeed;

    public bool playSound = true;

    /// <summary>
    /// When false, TriggerSoundEvent logs the event but fires nothing.
    /// </summary>
    bool useSound = true;
	
	public bool logEvents = true;
	
	/// <summary>
	/// Time.time of the last toggle, starting at -1 so the first call is never rejected as a
	/// repeat.
	/// </summary>
	float soundToggledThisFrame = -1f;
	
	
    List<Bus> buses = new List<Bus>();
    /// <summary>
    /// Pairs a bus with the volume it had when Start collected it, so UpdateBuses scales from that
    /// fixed base instead of compounding on the already scaled value.
    /// </summary>
    class Bus
    {
        public GroupBus bus;
        public float initialVolume;
        public Bus(GroupBus bus)
        {
            this.bus = bus;
            initialVolume = bus.volume;
        }
    }
	
	public void RefillSoundGroupPool(string name)
	{
		MasterAudio.RefillSoundGroupPool(name);
	}

	
	/// <summary>
	/// Returns nothing, so the caller has no handle to stop this instance; alwaysPlay bypasses the
	/// playSound check.
	/// </summary>
	public void PlaySound3DAndForget(string name, Vector3 origin, bool disableCallback = false, bool alwaysPlay = false)
    {
		if(!playSound && !alwaysPlay)
			return;
		
		if(logEvents)
			Utility.Log("Play sound and forget: " + name);
		
		if(!disableCallback && OnStereoSoundPlayed != null)
			OnStereoSoundPlayed(name, origin);
		
		MasterAudio.PlaySound3DAtVector3AndForget(name, origin);
    }

	/// <summary>
	/// Returns null when sound is off and alwaysPlay is false, so callers must check the result
	/// before using it.
	/// </summary>
	public PlaySoundResult PlaySound3D(string name, Vector3 origin, bool disableCallback = false, bool alwaysPlay = false)
    {
		if(!playSound && !alwaysPlay)
			return null;
		
		if(logEvents)
			Utility.Log("Play sound: " + name);
		
		if(!disableCallback && OnStereoSoundPlayed != null)
			OnStereoSoundPlayed(name, origin);
		
		return MasterAudio.PlaySound3DAtVector3(name, origin);
    }
	
	/// <summary>
	/// Same gate and logging as PlaySound3D, but raises OnMonoSoundPlayed and plays without a
	/// position.
	/// </summary>
	public PlaySoundResult PlaySound(string name, bool disableCallback = false, bool alwaysPlay = false)
    {
		if(!playSound && !alwaysPlay)
			return null;
		
		if(logEvents)
			Utility.Log("Play sound: " + name);
		
		
		if(OnMonoSoundPlayed != null && !disableCallback)
			OnMonoSoundPlayed(name);
		
		return MasterAudio.PlaySound(name);
    }
	
    /// <summary>
    /// Comparing against Time.time stops two callers reacting to the same input in one frame from
    /// cancelling each other out; the second call only logs a warning. Muting works through
    /// AudioListener.volume, which is 0 when off and globalVolume when on, and the new state is
    /// saved at once.
    /// </summary>
    public void ToggleSound()
    {
		if(soundToggledThisFrame == Time.time)
		{
			Debug.LogWarning("Audio can only be toggled once per frame");
			return ;
		}
		
		soundToggledThisFrame = Time.time;
		
        playSound = !playSound;
		
        AudioListener.volume = playSound ? globalVolume : 0f;
		
		SaveAndLoad.SoundActivated = playSound;
		
		SaveAndLoad.Save();
    }
	
	/// <summary>
	/// Listener volume used whenever sound is on.
	/// </summary>
	const float globalVolume = 0.3f;

    public void Awake()
    {
        // Uses the serialized playSound value and runs before the enabled check, so even a
        // disabled manager sets the listener volume.
        AudioListener.volume = playSound ? globalVolume : 0f;

        if (!enabled)
        {
            return;
        }

		// Both flags are forced on here; a saved off state is applied later, in Start.
		playMusic = true;
        playSound = true;

        if (instance)
		{
            Utility.LogError("You can only have one Audio manager in a scene");
		}

        instance = this;
    }
	
    /// <summary>
    /// Each progress value from Utility.ProgressOverTime is evaluated on curve, and the result
    /// becomes the playlist master volume, so the curve's outputs are the volume levels.
    /// </summary>
    public void FadeMusic(AnimationCurve curve, float duration)
    {
        StartCoroutine(Utility.ProgressOverTime((progress) =>
       	{
			MasterAudio.PlaylistMasterVolume = curve.Evaluate(progress);
        },
        duration));
    }

    /// <summary>
    /// Fades all playing instances of the named sound group over time seconds.
    /// </summary>
    public void FadeOutSound(string name, float time = 0f)
    {
		if(logEvents)
			Utility.Log("Fading out sound " + name);
		
        MasterAudio.FadeOutAllOfSound(name, time);
    }

    void Start()
    {
        SetInitialBusVolume();
		
		//deactivate music completely in fingerpressed scene
		if(!playMusic)
		{
            MasterAudio.FireCustomEvent(SoundEvents.fingerPressedEvent, Vector3.zero, true);
		}

		Debug.Log("Sound safed as " + SaveAndLoad.SoundActivated);
		// Start runs after Awake has forced playSound to true, so a saved off state is restored by
		// toggling once; this also mutes the listener and saves again.
		if(!SaveAndLoad.SoundActivated && playSound)
		{
			Debug.Log("Sound deactivated in safes");
			ToggleSound();
		}
    }

    /// <summary>
    /// Returns without firing if music is off, useSound is false or any playlist controller is not
    /// ready yet. In the last case the event is dropped, not queued.
    /// </summary>
    public void TriggerSoundEvent(string eventName, Vector3 origin)
    {
		if(!playMusic) 
			return ;
		
		if(logEvents)
			Utility.Log("Trigger Event: " + eventName);
		
		if(!useSound) return;
		
        foreach (PlaylistController pc in PlaylistController.Instances)
        {
            if (!pc.ControllerIsReady)
            {
                Debug.LogWarning("Playlist controller not ready yet");
                return;
            }
        }
		
        MasterAudio.FireCustomEvent(eventName, origin, true);
    }

	
    void Update()
    {
        UpdateBuses();
    }


	/// <summary>
	/// Runs once, from Start, so only buses that exist at that point are scaled. FirstOrDefault
	/// returns null when no configured name matches, which skips the bus.
	/// </summary>
	private void SetInitialBusVolume()
    {
        foreach (GroupBus gb in MasterAudio.GroupBuses)
        {
            GroupBus bus = gb;
            if (busesAffectedByGameSpeed.FirstOrDefault(name => name == bus.busName) != null)
            {
                buses.Add(new Bus(bus));
            }
        }
    }


    /// <summary>
    /// For example, a bus that started at 0.8 with a GameTransparency of 0.5 is set to 0.4 this
    /// frame.
    /// </summary>
    void UpdateBuses()
    {
        foreach (Bus unit in buses)
        {
            unit.bus.volume = unit.initialVolume * MainScript.instance.GameTransparency;
        }
    }

}
