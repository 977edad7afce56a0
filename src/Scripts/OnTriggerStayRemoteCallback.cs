using System;
using UnityEngine;

public class OnTriggerStayRemoteCallback : MonoBehaviour
{
    /// <summary>
    /// Bubbles up OnTriggerStay callbacks.
    /// </summary>
    public event Action<Collider2D> OnTriggerStay2DCallback = delegate { };

    /// <summary>
    /// Call the callback.
    /// </summary>
    void OnTriggerStay2D(Collider2D other)
    {
        // Fires every physics step while other stays inside; the empty default delegate avoids a
        // null check.
        OnTriggerStay2DCallback(other);
    }
}
