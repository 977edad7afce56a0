/*
 * Flies a dot from where it stands to a goal in 1/speed seconds, after an optional fade-in and
 * wait. At the end it either hides the dot or reports it to the target's WinPoint once. Calling
 * SetTargetPosition or changing targetPosition restarts the flight from the dot's current
 * position. Positions are in world or local space, as calculationSpace says.
 */
using UnityEngine;

// A dot that flies from the gate to the win-point stars, or out of the purse and back.
public class GateEmissionDot : MonoBehaviour
{
	public Space calculationSpace = Space.World;
	public Vector3 targetPosition;
	public GameObject target;
	public float winPointFactor;
	public float winPointCircleRadius;
	public float speed = 2;
	public float waitTimeUntilMoving;
	public float fadeInSpeed;
	public AnimationCurve flightCurve;
	public bool collectableDotsStartWithHighSpeed = true;

	SpriteRenderer renderer2D;
	Vector3 startPosition;
	Vector3 lastTargetPosition;
	bool toCenter;
	bool arrivedAtWinPoint;
	float time;
	float progress;

	void Start()
	{
		renderer2D = GetComponent<SpriteRenderer>();
		// The fade-in starts fully transparent; fadeInSpeed is its length in seconds.
		if (renderer2D && fadeInSpeed > 0)
			renderer2D.SetTransparency(0);
		Restart();
	}

	public void SetTargetPosition(bool center)
	{
		toCenter = center;
		Restart();
	}

	void Restart()
	{
		// time is left as it is, so a restart does not repeat the wait or the fade-in.
		startPosition = Position;
		lastTargetPosition = targetPosition;
		progress = 0;
	}

	void Update()
	{
		time += Time.deltaTime;
		// One frame of slack lets the frame that passes fadeInSpeed still run and set transparency
		// to exactly 1.
		if (renderer2D && fadeInSpeed > 0 && time <= fadeInSpeed + Time.deltaTime)
			renderer2D.SetTransparency(Mathf.Min(1, time / fadeInSpeed));

		if (time < waitTimeUntilMoving)
			return;

		// The purse changes targetPosition directly: fly on from where the dot is
		if (targetPosition != lastTargetPosition)
			Restart();

		progress = Mathf.Min(1, progress + Time.deltaTime * speed);
		// Ease-out: at progress 0.5, p is 1 − 0.25 = 0.75.
		float p = collectableDotsStartWithHighSpeed ? 1 - (1 - progress) * (1 - progress) : progress;
		float t = flightCurve != null && flightCurve.length > 0 ? flightCurve.Evaluate(p) : p;
		// Goal is read each frame, so a moving target is followed.
		Position = startPosition + (Goal - startPosition) * t;

		// This runs every frame after arrival; the flag in Arrived stops a second report.
		if (progress >= 1)
			Arrived();
	}

	void Arrived()
	{
		if (toCenter)
		{
			// drawn into the star: it disappears behind it
			if (renderer2D)
				renderer2D.enabled = false;
			return;
		}

		if (arrivedAtWinPoint || !target)
			return;
		arrivedAtWinPoint = true;

		WinPoint winPoint = target.GetComponent<WinPoint>();
		if (winPoint)
		{
			// The dot is a speed point when its object is in SpeedPoints' current list.
			bool isSpeedPoint = SpeedPoints.instance && SpeedPoints.instance.CurrentSpeedPoints.Contains(gameObject);
			winPoint.DotArrived(this, isSpeedPoint);
		}
	}

	Vector3 Goal
	{
		get
		{
			Vector3 center = target ? target.transform.position : targetPosition;
			if (toCenter)
				return center;
			// at a win point: on a circle around it, at the dot's share of the star
			if (target)
				return center + Quaternion.Euler(0, 0, -winPointFactor * 360f) * Vector3.up * winPointCircleRadius;

			// Without a target, targetPosition is turned about the origin by winPointFactor ×
			// winPointCircleRadius degrees, clockwise.
			float angle = -winPointFactor * winPointCircleRadius * Mathf.Deg2Rad;
			float cos = Mathf.Cos(angle), sin = Mathf.Sin(angle);
			return new Vector3(center.x * cos - center.y * sin, center.x * sin + center.y * cos, center.z);
		}
	}

	Vector3 Position
	{
		get { return calculationSpace == Space.Self ? transform.localPosition : transform.position; }
		set
		{
			if (calculationSpace == Space.Self)
				transform.localPosition = value;
			else
				transform.position = value;
		}
	}
}
