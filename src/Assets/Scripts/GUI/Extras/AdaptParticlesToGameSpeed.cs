/*
 * Each LateUpdate, ties a particle system to the game's speed and transparency: it sets emission
 * rate, playback speed and material colour. These can be inverted by reverse, multiplied by a
 * sprite's alpha, or gated on movement or play mode. Awake subscribes to MainScript's in-game
 * event to toggle the GameObject, and OnDestroy unsubscribes. Values from last frame are cached so
 * emission and colour are written only when they change. When emission was off last frame, a
 * restart can be held back for waitTimeUntilRestart seconds.
 */
using UnityEngine;

public class AdaptParticlesToGameSpeed : MonoBehaviour {
	/// <summary>
	/// Multiplies the player's smoothed speed into playback speed in the time world.
	/// </summary>
	private const float playerSpeedFactor = 0.2f;
	
	/// <summary>
	/// Base emission rate; it is re-read whenever something else has changed the system's rate
	/// since last frame.
	/// </summary>
	private float initialEmissionRate;
	public float speedEmission = 1;
	public float transparencyMultiplicator = 1;
	private ParticleSystem ps;
	private ParticleSystemRenderer particleSystemRenderer;
	
	private float lastEmissionRate = -1;
	private float lastTransparencyMult = -1;
	private float lastMultiplicator = -1;
	public bool deactivateAsSoonAsFullyVisible = false;
	
	public SpriteRenderer multiplyTransparencyWithRenderer;

	public bool onlyEmitIfMoving;
	public Transform moveIdol;
	
	public bool onlyShowInPlayMode;
	public bool reverse;
	public float waitTimeUntilRestart;
	private float timeSinceRestart;
	public bool isAdditiveParticleMaterial;
	
	/// <summary>
	/// Runs LateUpdate once so the system starts with the right values, then applies the current
	/// in-game state at once instead of waiting for the event.
	/// </summary>
	void Awake () {
		ps = GetComponent<ParticleSystem>();
		particleSystemRenderer = GetComponent<ParticleSystemRenderer>();
		if(ps == null) {
			Debug.LogError("AdaptParticlesToGameSpeed requires a particle system on the game object. "+name+" does not fulfill this requirement.");
		}
		if (waitTimeUntilRestart > 0) {
			ps.GetComponent<Renderer>().enabled = false;
		}
		
		initialEmissionRate = ps.GetEmissionRate();
		lastEmissionRate = initialEmissionRate;
		
		if (onlyEmitIfMoving && !moveIdol) {
			moveIdol = transform;
		}

		LateUpdate();
		
		MainScript.instance.OnInGameStateChanged += InGameStateChanged;
		InGameStateChanged(MainScript.instance.InGame);

		positionLastFrame = transform.position;
	}

	public bool lerpTransparencyMultiplicator;
	public SpawnBehaviour parentSpawnBehaviour;
	public bool setParentAsSB = false;

	void Start() {
		if (setParentAsSB) {
			parentSpawnBehaviour = transform.parent.GetComponent<SpawnBehaviour>();
		}
	}

	/// <summary>
	/// Active while in game, or while not in game when reverse is set.
	/// </summary>
	void InGameStateChanged(bool value) {
		gameObject.SetActive(reverse ? !value : value);
	}
	
	void OnDestroy() {
		MainScript.instance.OnInGameStateChanged -= InGameStateChanged;
	}
	
	public bool adaptToPlayerSpeedInTimeWorld;

	private Vector3 positionLastFrame;

	/// <summary>
	/// Computes two values: transparency scales emission, and destinationTransparencyMult sets the
	/// material colour.
	/// </summary>
	void LateUpdate () {
		float transparency = MainScript.instance.GameTransparency * transparencyMultiplicator;
		float parentTransparency = 1;
		if (multiplyTransparencyWithRenderer) {
			parentTransparency = multiplyTransparencyWithRenderer.GetTransparency();
		}

		float destinationTransparencyMult = MainScript.instance.GameTransparency;
		if (lerpTransparencyMultiplicator) {
			// Smooths toward the target by 8·deltaTime per frame, about 13% at 60 fps.
			destinationTransparencyMult = Mathf.Lerp(lastTransparencyMult, destinationTransparencyMult, Time.deltaTime * 8);
		}
		// While dying, the killer's particles are forced fully visible and all others invisible.
		if (parentSpawnBehaviour && Utility.State(GameState.Dying)) {
			if (parentSpawnBehaviour.iAmTheKiller) {
				destinationTransparencyMult = 1;
			} else {
				destinationTransparencyMult = 0;
			}
		}

		if (reverse) {
			transparency = 1 - transparency;	
			destinationTransparencyMult = 1 - destinationTransparencyMult;
		}
		// Applied after the reverse step, so the parent alpha and the multiplier are never
		// inverted.
		destinationTransparencyMult *= parentTransparency * transparencyMultiplicator;
		
		// If emission was off last frame and the state is alive, restarting waits out
		// waitTimeUntilRestart. If both values are 0, the wait timer resets and nothing is
		// written.
		if(lastMultiplicator == 0) {
			if(transparency > 0 && timeSinceRestart < waitTimeUntilRestart && Utility.State(GameState.Alive)) {
				timeSinceRestart += Time.deltaTime;
				return;
			} else if(transparency == 0 && destinationTransparencyMult == 0) {
				timeSinceRestart = 0;
				return;
			}
		}
		
		if(onlyShowInPlayMode) {
			if(!MainScript.instance.InGame) {
				transparency = 0;
			}
		}
		
		if(ps.GetEmissionRate() != lastEmissionRate) {
			initialEmissionRate = ps.GetEmissionRate();
		}
		
		// speedEmission is 1 if the tracked transform moved since last frame, otherwise 0.
		if (onlyEmitIfMoving) {
			if (moveIdol.transform.position != positionLastFrame) {
				positionLastFrame = moveIdol.transform.position;
				speedEmission = 1;
			} else {
				speedEmission = 0;
			}
		}

		// Playback speed follows GameSpeed, or 1 - GameSpeed under reverse, and is recomputed only
		// when it differs.
		if(MainScript.instance.GameSpeed != (reverse ? 1 - ps.playbackSpeed : ps.playbackSpeed)) {
			ps.playbackSpeed = reverse ? 1 - MainScript.instance.GameSpeed : MainScript.instance.GameSpeed;
			if(adaptToPlayerSpeedInTimeWorld && MainScript.instance.CurrentLevelIcon.world == Worlds.TimeLabyrinth) {
				ps.playbackSpeed *= Player.instance.SmoothSpeed.magnitude * playerSpeedFactor;
			}
		}
		
		// Additive materials fade by darkening the whole colour; all others fade through alpha.
		if(destinationTransparencyMult != lastTransparencyMult) {
			if(!isAdditiveParticleMaterial)
				particleSystemRenderer.material.color = new Color(1, 1, 1, destinationTransparencyMult);
			else
				particleSystemRenderer.material.color = Color.white * destinationTransparencyMult;
		}
		lastTransparencyMult = destinationTransparencyMult;
		
		// Emission is the base rate times transparency times movement.
		if(transparency * speedEmission != lastMultiplicator) {
			ps.SetEmissionRate(initialEmissionRate * transparency * speedEmission);
		}
		lastEmissionRate = ps.GetEmissionRate();
		lastMultiplicator = transparency * speedEmission;
		
		// Once both values reach full visibility, the component turns itself off and stops
		// updating.
		if(deactivateAsSoonAsFullyVisible && transparency == 1 && destinationTransparencyMult == 1) {
			enabled = false;
		}
	}
}
