/*
 * Exposes an object's position, velocity and size, and lets its velocity change.
 */
using UnityEngine;

public interface IBouncable
{
    Vector3 GetPosition();
    Vector3 GetVelocity();
    Vector3 GetSize();
    void SetVelocity(Vector3 velocity);
}
