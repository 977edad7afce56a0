/*
 * Spins an enemy about z, either at a constant speed through base Rotate or along
 * customRotationCurve. The curve's last key gives the cycle length and the total turn of one
 * cycle. An optional proximity sound is scaled by the rotation speed.
 */
using UnityEngine;

public class RotatingEnemy : Enemy {

	public bool customizeRotation;
	public AnimationCurve customRotationCurve;
	public bool looping = true;
	public bool speedInfluencesSound = true;
	public bool reverseRotation;

	float initialRotation;
	SimpleProximityBasedSound proximitySound;

	void Start () {
		proximitySound = GetComponent<SimpleProximityBasedSound> ();
		base.Start ();
		if (customizeRotation) {
			// Each finished cycle is shifted by 360 − peak, so the next cycle starts at the
			// heading where the last one ended. Example: with a peak of 180, cycle 1 starts at 0 −
			// 180 = −180, which is the same heading as 180.
			Keyframe lastKey = customRotationCurve.keys [customRotationCurve.length - 1];
			curveDuration = lastKey.time;
			curvePeak = Mathf.Round (lastKey.value);
		}
		initialRotation = transform.rotation.eulerAngles.z;
	}

	float curveDuration;
	float curvePeak;

	float timeAlive;

	void Update () {
		float evalSpeed = speed * PlayerSpeedTime;
		base.Update ();
		if (!customizeRotation) {
			Rotate ((reverseRotation ? -1 : 1) * speed);
		} else {
			timeAlive += MainScript.instance.CurrentDeltaTime * PlayerSpeedTime;
			float curveTime = timeAlive * speed % curveDuration;
			int round = (int)(timeAlive * speed / curveDuration);
			float curveOffset = round * (360f - curvePeak);
			// With looping off, rotation stops once the first cycle ends.
			if (round >= 1 && !looping) {
				return;
			}
			float newAngle = (initialRotation + (reverseRotation ? -1 : 1) * (customRotationCurve.Evaluate (curveTime) - curveOffset) + 360f) % 360f;
			evalSpeed = newAngle - transform.eulerAngles.z;
			while (evalSpeed < -180) {
				evalSpeed += 360;
			}
			while (evalSpeed > 180) {
				evalSpeed -= 360;
			}
			// In curve mode the sound factor becomes on or off: 1 if the angle changes by more
			// than 3 degrees per second, otherwise 0.
			if ((Mathf.Abs (evalSpeed) / Time.deltaTime) > 3f) {
				evalSpeed = 1f;
			} else {
				evalSpeed = 0f;
			}
			transform.localEulerAngles = new Vector3 (0f, 0f, newAngle);
		}

		if (proximitySound && speedInfluencesSound) {
			proximitySound.multiplicator = Mathf.Abs (evalSpeed);
		}
	}
}
