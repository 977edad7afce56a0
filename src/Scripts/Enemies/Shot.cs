using UnityEngine;
using System.Collections;

/// <summary>
/// Moves forward along its local up axis. It dies when off screen or after its lifetime, and kills
/// the player on contact.
/// </summary>
public class Shot : MonoBehaviour {

	public GameObject player;
	Player playerScript;
	public float initialSpeed = 1;
	public float lifetime;
	public AnimationCurve speedOverLifetime;
	public bool explodeOnDeath;
	public GameObject explosionPrefab;
	public float explosionStrength;
	public bool multiplicateSpeedWithPlayerSpeed;

	SpriteRenderer renderer2D;
	float speed;
	float age;
	public float fadeOutDuration;
	bool isDying;

	// Use this for initialization
	void Start () {
		renderer2D = GetComponent<SpriteRenderer> ();
		speed = initialSpeed;
		if (!player) {
			player = Player.instance.gameObject;
		}
		playerScript = Player.instance;
		//movement is ended when time is up or shots are out of bounds, which they are also destroyed anyway
		if (!Utility.IsVisible (transform.position)) {
			Die (true);
		}
	}

	// Update is called once per frame
	void Update () {
		Move ();
		//movement is ended when time is up or shots left left/right viewing port
		if (!Utility.IsVisible (transform.position)) {
			Die ();
		}
		if (lifetime > 0) {
			age += MainScript.instance.CurrentDeltaTime * PlayerSpeedTime;
			// The curve is sampled on the age normalised to 0..1 of the lifetime.
			speed = speedOverLifetime.Evaluate (age / lifetime) * initialSpeed;
			if (age > lifetime) {
				//quick implementation of fade out
				if (fadeOutDuration > 0) {
					// fading leaves 0 once the fade runs, so the coroutine is only started once.
					if (fading == 0) {
						StartCoroutine (FadeOut ());
					}
				} else {
					Die ();
				}
			}
		}
	}

	protected float PlayerSpeedTime {
		get {
			if (!multiplicateSpeedWithPlayerSpeed) {
				return 1f;
			}
			// Example: a smoothed player speed equal to playerSpeedTimeDivision gives 1, and half
			// that speed gives 0.5.
			return Player.instance.SmoothSpeed.magnitude / Enemy.playerSpeedTimeDivision;
		}
	}

	float fading;
	//fade out effect on the sprite renderer
	IEnumerator FadeOut () {
		while (fading < 1f) {
			fading += MainScript.instance.CurrentDeltaTime * PlayerSpeedTime / fadeOutDuration;
			renderer2D.SetTransparency (1 - fading);
			yield return null;
		}
		Die (true);
	}

	void Die (bool immediately = false) {
		// Several paths call Die, and this guard keeps it from exploding or scheduling destruction
		// twice.
		if (isDying) {
			return;
		}
		isDying = true;
		if (explodeOnDeath) {
			Explode ();
			immediately = true;
		}
		// A normal death leaves the object for 2 more seconds.
		Destroy (gameObject, immediately ? 0 : 2);
	}

	void Move () {
		transform.Translate (new Vector2 (0, speed * MainScript.instance.CurrentDeltaTime * PlayerSpeedTime));
	}

	void OnTriggerEnter2D (Collider2D other) {
		DetectCollision (other);
	}

	void DetectCollision (Collider2D other) {
		// Shots that are fading out no longer kill.
		if (other.tag == "Player" && fading == 0) {
			GetComponent<SpawnBehaviour> ().iAmTheKiller = true;
			// A lifetime of 0 stops the aging and fade logic in Update.
			lifetime = 0;
			playerScript.Kill ();
		}
	}

	void OnTriggerStay2D (Collider2D other) {
		DetectCollision (other);
	}

	void Explode () {
		GameObject explosion = Instantiate (explosionPrefab, transform.position, Quaternion.identity) as GameObject;
		Explosion explosionScript = explosion.GetComponent<Explosion> ();
		if (explosionScript) {
			explosionScript.maxRadius = explosionStrength;
		}
	}
}
