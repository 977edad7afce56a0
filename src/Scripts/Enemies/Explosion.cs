/*
 * Grows an object from zero to its initial scale over duration, kills the player within Radius
 * while alive, and destroys itself at full size.
 */
using UnityEngine;

public class Explosion : MonoBehaviour
{
	public float maxRadius = 3;
	public float duration = 0.5f;
	public bool multiplicateSpeedWithPlayerSpeed;

	public float Radius { get; private set; }

	Vector3 initialScale;
	float progress;

	void Start()
	{
		initialScale = transform.localScale;
		transform.localScale = Vector3.zero;
		AudioManager.instance.PlaySound3D(SoundEvents.bombExplode, transform.position);
		HapticFeedback.Explosion();
	}

	void Update()
	{
		float dt = MainScript.instance.CurrentDeltaTime;
		if (multiplicateSpeedWithPlayerSpeed)
			dt *= Player.instance.SmoothSpeed.magnitude / Enemy.playerSpeedTimeDivision;

		progress = duration > 0 ? Mathf.Min(1, progress + dt / duration) : 1;
		Radius = maxRadius * progress;
		transform.localScale = initialScale * progress;

		if (Utility.State(GameState.Alive) && Vector3.Distance(transform.position, Player.instance.transform.position) < Radius)
			Player.instance.Kill(transform.position);

		if (progress >= 1)
			Destroy(gameObject);
	}
}
