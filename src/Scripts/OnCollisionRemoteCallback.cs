using System;
using UnityEngine;

public class OnCollisionRemoteCallback : MonoBehaviour
{
    /// <summary>
    /// Bubbles up OnTriggerEnter callbacks.
    /// </summary>
    public event Action<Collider2D> OnTriggerEnter2DCallback = delegate { };

    /// <summary>
    /// Call the callback.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        Debug.Log("Calling!");
        // The empty default delegate lets this fire without a null check when nobody subscribed.
        OnTriggerEnter2DCallback(other);
    }
}
