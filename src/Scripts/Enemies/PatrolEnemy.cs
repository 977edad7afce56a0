/*
 * Moves an enemy along the child transforms tagged Waypoint, either step by step (EulerBased: turn
 * toward the next point, then move forward at a speed shaped by speedCurve, pausing in a coroutine
 * at each point) or by sampling a prebuilt timeline (FunctionBased). SetPatrolPoints collects the
 * waypoints and moves them out from under this object. It then builds a FunctionPath of Move, Wait
 * and Rotate sections whose durations add up to pathDuration. Each Update advances timeAlive, and
 * CurrentMovementFactor turns it into a time on that timeline by looping, clamping or copying
 * another enemy's time. FunctionMovement then finds the section for that time and places and turns
 * the transform.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Serialization;

public class PatrolEnemy : Enemy {

	/// <summary>
	/// Timeline tolerance for syncing: a synced enemy starts only once the leader's wrapped time,
	/// plus its own offsets, falls below this value.
	/// </summary>
	const float syncEpsilon = 0.03f;
	public bool manualPathCreation = false;
	/// <summary>
	/// Filled by SetPatrolPoints; for closed function paths CreateFunctionPath appends the first
	/// point again, so the last Move section leads back to the start.
	/// </summary>
	List<GameObject> patrolPoints;
	public float rotationSpeed;
	public bool fixedRotation;
	public AnimationCurve speedCurve;
	public PatrolEnemy syncWithPatrolEnemy;
	public float movementOffset;
	public float movementOffsetInUnits;
	/// <summary>
	/// Scaled time accumulated in Update; it drives the function timeline and acts as the start
	/// delay for Euler movement.
	/// </summary>
	float timeAlive;
	FollowEnemy followEnemy;
	FunctionPath fp;
	bool pathAlreadyCreated;
	public bool isMapObject;
	public float accuracy = 0.5f;
	public MovementType movementType = MovementType.FunctionBased;

	public enum SoundScape {
		Normal, Children, Car, None
	}

	/// <summary>
	/// Draws lines between Waypoint children in hierarchy order and adds DrawSelectableGizmo to any
	/// that lack it. Waypoints reparented by SetPatrolPoints are no longer children, so they are
	/// not drawn.
	/// </summary>
	void OnDrawGizmos() {
		base.OnDrawGizmos ();
		Transform previousTransform = null;
		Transform firstTransform = null;
		foreach (Transform t in transform) {
			if (t.tag != Tags.Waypoint) {
				continue;
			}
			if (!firstTransform) {
				firstTransform = t;
			}
			if (previousTransform) {
				Gizmos.DrawLine (previousTransform.position, t.position);
			}
			if (!t.GetComponent<DrawSelectableGizmo> ()) {
				t.gameObject.AddComponent<DrawSelectableGizmo> ();
			}
			previousTransform = t;
		}
		if (closedPath) {
			// With a single waypoint, first and last are the same, so no closing line is drawn.
			if (firstTransform != previousTransform) {
				if (previousTransform && firstTransform) {
					Gizmos.DrawLine (previousTransform.position, firstTransform.position);
				}
			}
		}
	}
	void Awake () {
		mySpawnBehaviour = GetComponent<SpawnBehaviour> ();
		// With manualPathCreation set, SetPatrolPoints must be called from outside before Update,
		// which indexes patrolPoints.
		if (!manualPathCreation) {
			SetPatrolPoints ();
		}
		// Only the Car soundscape honks when the base class raises OnObstacleUpfront.
		if (soundScape == SoundScape.Car) {
			OnObstacleUpfront += HandleOnObstacleUpfront;
		}
	}

	void HandleOnObstacleUpfront () {
		AudioManager.instance.PlaySound3D (SoundEvents.carHonk, transform.position);
	}

	/// <summary>
	/// Converts both offsets into timeline seconds: movementOffset is a fraction of pathDuration,
	/// and movementOffsetInUnits is a distance divided by speed, times 10. Example: pathDuration 8,
	/// movementOffset 0.25, movementOffsetInUnits 1, speed 5 gives 2 + 2 = 4 s.
	/// </summary>
	float MovementOffsets {
		get {
			return movementOffset * fp.pathDuration + movementOffsetInUnits * 10f / speed;
		}
	}

	void Start () {
		base.Start ();
		// Synced time is wrapped by this enemy's own pathDuration, so differing durations make the
		// two drift apart.
		if (syncWithPatrolEnemy && fp != null && syncWithPatrolEnemy.fp != null && fp.pathDuration != syncWithPatrolEnemy.fp.pathDuration) {
			Utility.LogWarning ("Synced patrol enemies must have the same path duration. " + fp.pathDuration + " : " + syncWithPatrolEnemy.fp.pathDuration);
		}
		followEnemy = GetComponent<FollowEnemy> ();
		if (patrolPoints == null || patrolPoints.Count == 0) {
			Utility.LogWarning (gameObject.name + " has no waypoints attached");
		}
	}

	public void SetPatrolPoints () {
		patrolPoints = new List<GameObject> ();
		foreach (Transform t in transform) {
			if (t.tag == "Waypoint") {
				patrolPoints.Add (t.gameObject);
			}
		}
		// Reparenting keeps the waypoints from moving with this object. When a parent exists,
		// their localPositions share its space, matching the transform.localPosition that
		// FunctionMovement sets.
		foreach (GameObject point in patrolPoints) {
			if (point.tag == "Waypoint") {
				if (transform.parent != null) {
					point.transform.parent = transform.parent;
				} else {
					point.transform.parent = MainScript.instance.CurrentLevelObject.transform;
				}
			}
		}
		if (patrolPoints.Count < 2) {
			Debug.LogError ("A Patrol enemy needs to have at least 2 waypoints");
		}
		// Euler movement starts heading from point 0 toward point 1.
		nextPatrolPoint = 1;
		lastPatrolPoint = 0;
		if (movementType == MovementType.FunctionBased) {
			CreateFunctionPath ();
			FunctionMovement ();
		}
		// Scales time so that one pass takes normalizePathDuration seconds. Example: pathDuration
		// 12 and normalizePathDuration 6 give a factor of 2, so 6 s of timeAlive covers the whole
		// path.
		if (normalizePathDuration != 0f && fp != null) {
			normalizeFactor = fp.pathDuration / normalizePathDuration;
		}
	}

	/// <summary>
	/// Needs patrolPoints to be filled already by SetPatrolPoints.
	/// </summary>
	public void SetWaypointParent (Transform parent) {
		foreach (GameObject point in patrolPoints) {
			if (point.tag == "Waypoint") {
				point.transform.parent = parent;
			}
		}
	}

	int nextPatrolPoint;
	int lastPatrolPoint;
	public float patrolPause;
	MapObject _mapObject;
	/// <summary>
	/// Looks up the MapObject component lazily on first use and caches it.
	/// </summary>
	MapObject MapObject {
		get {
			if (!_mapObject) {
				_mapObject = GetComponent<MapObject> ();
			}
			return _mapObject;
		}
	}

	void Update () {
		// Ordinary enemies advance by game delta times PlayerSpeedTime. Map objects advance by
		// real delta only while each enabled action (finish, buy) has been triggered; any enabled
		// action that has not fired multiplies the time by zero.
		if (!isMapObject) {
			timeAlive += MainScript.instance.CurrentDeltaTime * PlayerSpeedTime;
		} else {
			float taliveMultiplicator = 1f;
			if (MapObject.finishAction.trigger) {
				taliveMultiplicator *= (MapObject.finishAction.actionTriggered ? 1 : 0);
			}
			if (MapObject.buyAction.trigger) {
				taliveMultiplicator *= (MapObject.buyAction.actionTriggered ? 1 : 0);
			}
			timeAlive += Time.deltaTime * taliveMultiplicator;
		}
		// While following the player, patrolling and base.Update are skipped, but timeAlive keeps
		// growing, so function movement resumes at the later time.
		if (followEnemy && followEnemy.IsFollowingPlayer()) {
			return;
		}

		if (patrolPoints.Count == 0) {
			return;
		}
		if (movementType == MovementType.EulerBased) {
			EulerMovement ();
		} else if (movementType == MovementType.FunctionBased) {
			FunctionMovement ();
		}
		base.Update ();
	}

	/// <summary>
	/// Turns toward the current target waypoint, moves until within range, then hands off to
	/// ChooseNextPatrolPoint.
	/// </summary>
	void EulerMovement () {
		Vector2 nextPatrolPointDirection = patrolPoints [nextPatrolPoint].transform.Position2D () - transform.Position2D ();
		// A nonzero rotationSpeed turns gradually and only after the start delay; zero snaps the
		// facing straight at the target.
		if (rotationSpeed != 0) {
			if (timeAlive > movementOffset) {
				transform.rotation =
					transform.Forward2D ().RotateTowards (nextPatrolPointDirection, rotationSpeed * MainScript.instance.CurrentDeltaTime);
			}
		} else {
			transform.rotation = Extensions2D.LookRotation2D (nextPatrolPointDirection);
		}

		// accuracy is compared with the squared distance, so 0.5 means within about 0.71 units.
		if (nextPatrolPointDirection.sqrMagnitude >= accuracy) {
			// Progress along the segment runs from -1 at the last point to 1 at the next, then is
			// mapped to 0..1 for speedCurve. Example: segment 10, 3 from last and 7 from next
			// gives (3 − 7) / 10 = −0.4, which maps to 0.3.
			float speedDistance = Vector3.Distance (transform.position, patrolPoints [lastPatrolPoint].transform.position) -
				Vector3.Distance (transform.position, patrolPoints [nextPatrolPoint].transform.position);
			speedDistance /= Vector3.Distance (patrolPoints [nextPatrolPoint].transform.position, patrolPoints [lastPatrolPoint].transform.position);
			speedDistance = (speedDistance + 1f) / 2f;
			float evaluatedSpeed = speedCurve.Evaluate (speedDistance) * speed;
			if (timeAlive > movementOffset && !chooseNextPatrolPointTriggered) {
				Move (new Vector3 (0, 1, 0), evaluatedSpeed, Space.Self);
			}
		} else if (!chooseNextPatrolPointTriggered) {
			// The flag set by the coroutine blocks a second start and stops movement during the
			// pause.
			StartCoroutine (ChooseNextPatrolPoint ());
		}
	}

	public bool looping = true;

	/// <summary>
	/// Guarded to run once, because the closedPath append would otherwise add the first point again
	/// on each call.
	/// </summary>
	void CreateFunctionPath () {
		if (pathAlreadyCreated) {
			return;
		}
		pathAlreadyCreated = true;
		if (closedPath) {
			patrolPoints.Add (patrolPoints [0]);
		}
		fp = new FunctionPath ();
		fp.sections = new List<PathSection> ();
		fp.completeLength = 0;
		fp.pathDuration = 0;
		float diffLength;
		//speed depends on the length, so it scales automatically, its not directly from the variable
		//this is to prevent huge differences in speed depending on the level scale
		float speedMultiplicator = 1;
		//this is to clip the throughput on too high path lengths
		float rotationClip = 50;
		// Each segment becomes a Move section of length / speed. Example: length 6 at speed 3
		// lasts 2 s.
		for (int i = 1; i < patrolPoints.Count; i++) {
			Vector3 currentLocalPosition = patrolPoints [i].transform.localPosition;
			Vector3 previousLocalPosition = patrolPoints [i - 1].transform.localPosition;
			Vector3 vecDiff = currentLocalPosition - previousLocalPosition;
			diffLength = vecDiff.magnitude;
			float movementDuration = diffLength / (speed * speedMultiplicator);
			fp.pathDuration += movementDuration;
			fp.sections.Add (new PathSection {
				duration = movementDuration,
				type = PathType.Move,
				point1 = previousLocalPosition,
				point2 = currentLocalPosition
			});
			if (patrolPause > 0) {
				fp.sections.Add (new PathSection {
					duration = this.patrolPause,
					type = PathType.Wait,
					point2 = currentLocalPosition
				});
				fp.pathDuration += patrolPause;
			}
			float rotationDuration = 0;
			// A turn is added at each inner point, and on closed paths also at the repeated first
			// point, where nextIndex wraps to 1. Duration is angle / (rotationSpeed × 50); for
			// example, a 90° turn at rotationSpeed 0.9 lasts 2 s.
			if (rotationSpeed > 0 && !fixedRotation) {
				if (i != patrolPoints.Count - 1 || closedPath) {
					int nextIndex = i + 1;
					if (nextIndex >= patrolPoints.Count ) {
						nextIndex = 1;
					}
					Vector3 nextPosition = patrolPoints [nextIndex].transform.localPosition;
					Vector3 nextVecDiff = nextPosition - currentLocalPosition;
					rotationDuration = Vector3.Angle (vecDiff, nextVecDiff) / (rotationSpeed * rotationClip);
					fp.pathDuration += rotationDuration;
					fp.sections.Add (new PathSection {
						duration = rotationDuration,
						point1 = currentLocalPosition,
						type = PathType.Rotate,
						angle1 = vecDiff.ConvertTo2D().LookRotationAngle2D(),
						angle2 = nextVecDiff.ConvertTo2D().LookRotationAngle2D()
					});
				}
			}
		}
		FunctionMovement ();
	}

	/// <summary>
	/// Index of the section used last frame, -1 before any; it detects entry into a new section.
	/// </summary>
	int lastFunctionPathSegment = -1;
	public bool closedPath = true;
	/// <summary>
	/// Sum of full path durations already passed, subtracted so that each loop is detected once.
	/// </summary>
	float loopTimeOffset;
	int lastPositionSection;
	float normalizeFactor = 1;
	public bool killAfterPathFinished;
	public float normalizePathDuration;
	bool syncedUp;

	/// <summary>
	/// Returns the current time on the timeline, from 0 to pathDuration. Reading it can start a new
	/// loop or destroy the object.
	/// </summary>
	public float CurrentMovementFactor {
		get {
			if (movementType == MovementType.EulerBased) {
				Utility.LogWarning ("The movement factor only works with function based movement");
			}
			if (syncWithPatrolEnemy) {
				// A synced enemy returns 0 until its spawn is active and, the first time, until
				// the wrapped time is within syncEpsilon; after that it follows the leader every
				// frame.
				float syncedTimeAlive = ((syncWithPatrolEnemy.CurrentMovementFactor + MovementOffsets) % fp.pathDuration);
				//only sync up if the last patrol enemy had an offset smaller than the syncEpsilon
				if (mySpawnBehaviour.SpawnStatus != SpawnBehaviour.Spawned.Active || (!syncedUp && syncedTimeAlive > syncEpsilon)) {
					return 0f;
				}
				syncedUp = true;
				return syncedTimeAlive;
			}
			// Example: timeAlive 10, factor 1, no offsets, pathDuration 8 and loopTimeOffset 0:
			// since 10 > 8 a loop starts and the offset becomes 8, returning 2. Next frame 10.1 −
			// 8 = 2.1 does not start another loop.
			float calculatedTimeAlive = timeAlive * normalizeFactor + MovementOffsets - loopTimeOffset;
			if (looping) {
				if (calculatedTimeAlive > fp.pathDuration) {
					NewLoopStarted ();
					loopTimeOffset += fp.pathDuration;
				}
				calculatedTimeAlive %= fp.pathDuration;
			} else {
				if (killAfterPathFinished && (calculatedTimeAlive > fp.pathDuration)) {
					Destroy (gameObject);
				}
				calculatedTimeAlive = Mathf.Min (fp.pathDuration, calculatedTimeAlive);
			}
			return calculatedTimeAlive;
		}
	}

	/// <summary>
	/// ResetTrails acts only while nextPatrolPoint is 1, which stays true in function mode because
	/// only the Euler coroutine changes it.
	/// </summary>
	void NewLoopStarted () {
		if (!closedPath) {
			ResetTrails ();
		}
	}

	/// <summary>
	/// Subtracts section durations until the remaining time fits a section, then interpolates
	/// inside it. Example: Move 2, Wait 1, Rotate 1 at time 2.5 gives 0.5 s into the Wait. A time
	/// exactly on a boundary stays at the end of the earlier section.
	/// </summary>
	void FunctionMovement () {
		//initialize
		float calculatedTimeAlive = CurrentMovementFactor;
		if (speed == 0) {
			return;
		}
		for (int i = 0; i < fp.sections.Count; i++) {
			if (calculatedTimeAlive > fp.sections [i].duration) {
				calculatedTimeAlive -= fp.sections [i].duration;
			} else {
				//calculate position
				if (fp.sections [i].type == PathType.Move) {
					// The sound plays once on entering a Move section, not on every frame.
					if (i != lastFunctionPathSegment && AudioManager.instance) {
						PlayPatrolChangeSound ();
					}
					lastFunctionPathSegment = i;
					transform.localPosition = Vector3.Lerp (fp.sections [i].point1, fp.sections [i].point2,
						calculatedTimeAlive / fp.sections [i].duration);
					if (!fixedRotation) {
						Vector3 forwardPos = fp.sections [i].point2 - fp.sections [i].point1;
						RotateTowardsImmediately (forwardPos, Space.Self);
					}
					lastFunctionPathSegment = i;
					break;
				} else if (fp.sections [i].type == PathType.Rotate) {
					// Holds position at the turn point and blends the z angle between the two
					// segment headings, plus rotationOffset.
					transform.localPosition = fp.sections [i].point1;
					transform.localRotation =
						Quaternion.Lerp (Quaternion.Euler (0, 0, fp.sections [i].angle1 + rotationOffset), Quaternion.Euler (0, 0, fp.sections [i].angle2 + rotationOffset), calculatedTimeAlive / fp.sections [i].duration);
					break;
				} else if (fp.sections [i].type == PathType.Wait) {
					// On entering a Wait, snaps to the end of the previous section; Max guards the
					// initial -1.
					if (lastFunctionPathSegment != i) {
						transform.localPosition = fp.sections [Mathf.Max (0, lastFunctionPathSegment)].point2;
					}
					lastFunctionPathSegment = i;
					break;
				}
			}
		}
	}

	public SoundScape soundScape;

	void PlayPatrolChangeSound () {
		// Stays silent at game time zero, so the first placement plays no sound; Car and None make
		// no sound here.
		if (MainScript.instance.CurrentGameTime == 0) {
			return;
		}
		if (soundScape == SoundScape.Normal) {
			AudioManager.instance.PlaySound3D (SoundEvents.patrolEnemyChangeDirection, transform.position);
		} else if (soundScape == SoundScape.Children) {
			AudioManager.instance.PlaySound3D (SoundEvents.babiesPlay, transform.position);
		}
	}

	void ResetTrails () {
		if (!closedPath && nextPatrolPoint == 1) {
			TrailCreator[] creators = GetComponentsInChildren<TrailCreator> ();
			foreach (TrailCreator c in creators) {
				c.ResetTrail (true);
			}
		}
	}

	/// <summary>
	/// Returns the first section whose running total reaches time. Example: durations 2, 1, 1 and
	/// time 2.5 return 1.
	/// </summary>
	int GetPatrolIndex (float time) {
		int i = 0;
		while ((time -= fp.sections [i].duration) > 0) {
			++i;
		}
		return i;
	}

	bool chooseNextPatrolPointTriggered;

	IEnumerator ChooseNextPatrolPoint () {
		chooseNextPatrolPointTriggered = true;
		lastPatrolPoint = nextPatrolPoint;
		// Wraps to 0 after the last point, so Euler movement cycles whatever closedPath is.
		// Example: with 3 points, 2 goes to 0.
		nextPatrolPoint = (nextPatrolPoint + 1) % patrolPoints.Count;
		yield return new WaitForSeconds (patrolPause);
		PlayPatrolChangeSound ();
		chooseNextPatrolPointTriggered = false;
	}
}
