/*
 * Keeps a single list of objects and, each frame, pushes every active pair closer than distance
 * apart in the XY plane. Both objects move equally in opposite directions.
 */
using UnityEngine;
using System.Collections.Generic;

// Pushes registered enemies apart while they are closer than distance.
public class RepellingForces : MonoBehaviour
{
    public static RepellingForces instance;

    public float distance = 1.5f;
    public float strength = 5;

    /// <summary>
    /// Register adds an object at most once.
    /// </summary>
    readonly List<GameObject> objects = new List<GameObject>();

    void Awake()
    {
        instance = this;
    }

    public void Register(GameObject obj)
    {
        if (!objects.Contains(obj))
            objects.Add(obj);
    }

    public void UnRegister(GameObject obj)
    {
        objects.Remove(obj);
    }

    void Update()
    {
        // Destroyed objects are dropped before any transform is read.
        objects.RemoveAll(o => !o);
        float maxStep = strength * MainScript.instance.CurrentDeltaTime;
        // A delta time of zero, such as a paused game, moves nothing.
        if (maxStep <= 0)
            return;

        for (int i = 0; i < objects.Count; i++)
        {
            for (int j = i + 1; j < objects.Count; j++)
            {
                if (!objects[i].activeInHierarchy || !objects[j].activeInHierarchy)
                    continue;
                Transform a = objects[i].transform, b = objects[j].transform;
                Vector3 diff = b.position - a.position;
                diff.z = 0;
                float d = diff.magnitude;
                if (d >= distance)
                    continue;

                // Objects at the same point get pushed along x, so the division never gets a zero
                // length.
                Vector3 direction = d > 0.0001f ? diff / d : Vector3.right;
                // Each moves half the overlap, capped by maxStep: with distance 1.5 and d 1 the
                // overlap is 0.5, so 0.25 each, but strength 5 at 1/60 s caps it at about 0.083.
                Vector3 push = direction * Mathf.Min((distance - d) * 0.5f, maxStep);
                a.position -= push;
                b.position += push;
            }
        }
    }
}
