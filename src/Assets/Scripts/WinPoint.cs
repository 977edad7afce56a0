/*
 * A single star on the gate that fills as dots and speed points arrive. DotArrived adds to factor;
 * when factor reaches 1 it starts Fill, and any overflow goes to the next WinPoint in
 * Gate.currentInstance.winPoints, whose shader visibility is updated. Fill plays sounds, pulls the
 * stored dots to the center after a delay and drives FillUpDot through Utility.ProgressOverTime,
 * which scales the sprite along popupCurve. The static Calculate turns collected dots and speed
 * points into the star count for the result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WinPoint : MonoBehaviour {


	[HideInInspector]
	public float factor = 0f;

	public enum WinPointOptions {Off, Blue, WhiteGlow, Shift, Thinner}
	/// <summary>
	/// Stores a WinPointOptions value as an int; the default is Off.
	/// </summary>
	public static int useNewStars = (int) WinPointOptions.Off;

	SpriteRenderer renderer2D;
	public bool fifthStar = false;
	/// <summary>
	/// Used once: Calculate resets it when it returns 5.
	/// </summary>
	public static bool forceFiveStars = false;
	bool particleEmissionDone = false;

	public ParticleSystemType particleSystemType;
	public GameObject particleEmissionPrefab;

	const float dotFactor = 4.0f;
	public const float speedDotFactor = 1.0f;
	public const int numberOfDots = 20;
	public const float waitTimeBeforeFillingUpDot = 0.3f;

	public const int numberOfWinPoints = 5;

	public AnimationCurve popupCurve;

	bool fillingUp = false;

	public bool useParticleEmission = true;

	public string particleEmissionName = "Win Point Emission Rects";

	Vector3 initialLocalScale = Vector3.zero;

	public float fillUpDuration = 1.0f;

	List<GateEmissionDot> dots = new List<GateEmissionDot>();

	/// <summary>
	/// Each ordinary dot adds 0.2, so five dots fill one star.
	/// </summary>
	public const float currentDotFactor = 0.2f;

	void Start() {

		renderer2D = GetComponent<SpriteRenderer>();
		renderer2D.SetTransparency(0.0f);

	}

	/// <summary>
	/// With 15 of 20 dots, 15 * 4 / 20 = 3.0; with 3 of 4 speed points, 0.75; the floor of 3.75 is
	/// 3. All dots plus all speed points give 4 + 1 = 5.
	/// </summary>
	public static int Calculate() {

		if (forceFiveStars) {
			forceFiveStars = false;
			return 5;
		}

		float dotBonus = Player.instance.collectedDots.Count * dotFactor / numberOfDots;
		float speedWinBonus = 1.0f * SpeedPoints.instance.CurrentNumberOfSpeedPoints / SpeedPoints.instance.CurrentMaxNumberOfSpeedPoints;
		return Mathf.FloorToInt(dotBonus + speedWinBonus);
	}


	void FillUpDot(float progress) {
		// A zero scale means "not captured yet"; on the first call the original scale is stored
		// and the fifth star plays its sound once.
		if (initialLocalScale == Vector3.zero) {
			initialLocalScale = transform.localScale;
			if (fifthStar) {
				AudioManager.instance.PlaySound(SoundEvents.fullPoints);
			}
		}


		// Below 0.25 the star stays transparent and unscaled.
		if (progress < 0.25f) {
			return;
		}

		if (!particleEmissionDone && useParticleEmission) {
			particleEmissionDone = true;
			if (particleEmissionPrefab) {
                GameObject emission = (GameObject) Instantiate(particleEmissionPrefab, transform.position, Quaternion.identity);
                Destroy(emission, 4.0f);
			}
		}

		renderer2D.SetTransparency(1.0f);

		if (!transform)
		{
			return;
		}

		// The curve value multiplies the stored original scale, so a curve value of 1 gives the
		// original size.
		float scale = popupCurve.Evaluate(progress);
		transform.localScale = scale * initialLocalScale;
	}

	public void Fill(bool immediately = false, float immediateFadeInSpeed = 0.2f) {
		// The flag is never reset, so each star fills only once.
		if (fillingUp) {
			return;
		}
		fillingUp = true;

		if (!immediately) {
			AudioManager.instance.PlaySound3D(SoundEvents.dotBuildUp, transform.position);
		}

		// An immediate fill plays no sounds, emits no particles and does not pull dots; it fades
		// in over immediateFadeInSpeed with no delay.
		if (immediately) {
			particleEmissionDone = true;
		}

		if (!immediately) {
			AudioManager.instance.PlaySound3D(SoundEvents.winPointComplete, transform.position);
		}

		if (!immediately) {
			StartCoroutine(SetDotTargetToCenter(waitTimeBeforeFillingUpDot));
		}

		// A normal fill waits 0.3 s, the same delay SetDotTargetToCenter uses, and then runs for
		// fillUpDuration.
		StartCoroutine(Utility.ProgressOverTime(FillUpDot, (immediately? immediateFadeInSpeed : fillUpDuration), (immediately ? 0.0f : waitTimeBeforeFillingUpDot)));
	}

	public void DotArrived(GateEmissionDot dot, bool isSpeedPoint) {
		dots.Add(dot);
		// A speed point adds 1/max, so with a max of 4 each one adds 0.25.
		factor += isSpeedPoint ? (1.0f/SpeedPoints.instance.CurrentMaxNumberOfSpeedPoints) : currentDotFactor;
		if (factor >= 1.0f && !fillingUp) {
			Fill(false, currentDotFactor);
		}
		// 0.9 + 0.2 = 1.1, so this star is clamped to 1 and the next one gets 0.1. The next star
		// only updates its shader here; it starts filling when its own DotArrived reaches 1.
		if (factor > 1.0f) {
			float overFlow = factor - 1.0f;
			factor = 1.0f;
			for (int i = 0, count = Gate.currentInstance.winPoints.Count; i < count; ++i) {
				if (Gate.currentInstance.winPoints[i] == gameObject) {
					WinPoint next = Gate.currentInstance.winPoints[i+1].GetComponent<WinPoint>();
					next.factor += overFlow;
					next.UpdateShader();
				}
			}
		}
	}

	IEnumerator SetDotTargetToCenter(float waitTime) {
		yield return new WaitForSeconds(waitTime);
		// Only dots that arrived before the wait ended are in the list when it is walked.
		foreach (GateEmissionDot dot in dots) {
			dot.SetTargetPosition(true);
		}
	}

	void UpdateShader() {
		// Renderer.material gives this renderer its own material instance, so other stars are not
		// affected.
		GetComponent<Renderer>().material.SetFloat("_Visibility", factor);
	}
}
