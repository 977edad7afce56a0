/*
 * Scene singleton that holds shared tuning values, curves, colours and prefab references set in
 * the inspector. They can be reached through Globals.instance once Awake has run. If several
 * instances wake, the last one wins.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quick access to frequently used Globals
/// </summary>
public class Globals : MonoBehaviour
{
    public static Globals instance;

    public GameObject endOfDemo, deathEffect,
    blackBackgroundWithHole, completelyBlackBackground;

    public float genericPingDuration = 0.4f;

    public AnimationCurve genericPingCurve;
    public AnimationCurve genericInterpolationCurve;

    public Color deathRedColor = new Color(1f, 0.156f, 0.156f);

    [HideInInspector]
    public int maxUnlockedWorld = -1;
   
    public AnimationCurve speedPointMovementCurve;
    public AnimationCurve collectableDotMovementCurve;
    public AnimationCurve TVOSTouchCurve, TVOSTouchCurveUpwards;
    public AnimationCurve purseDotFadeCurve;
    public GameObject pirateWarning;
	public AnimationCurve iconTouchCurve;
	public AnimationCurve iconTouchEndedCurve;
	public AnimationCurve tvosMapMovementCurve;
	public GameObject tvosMapSphere;

    /// <summary>
    /// Starts empty; each entry pairs a transform with a distance.
    /// </summary>
    public List<ColliderRelevantObject> colliderRelevantObjects = new List<ColliderRelevantObject>();
	
	/// <summary>
	/// A const, so unlike the fields above it cannot be edited in the inspector.
	/// </summary>
	public const float vrTouchDuration = 2f;
	
    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Without [Serializable], Unity does not serialize this class, so the list above does not
    /// appear in the inspector.
    /// </summary>
    public class ColliderRelevantObject
    {
        public Transform transform;
        public float distance;

        public ColliderRelevantObject(Transform transform, float distance)
        {
            this.transform = transform;
            this.distance = distance;
        }
    }

}
