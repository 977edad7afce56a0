/*
 * Component offering ResetTrail, which takes a flag and has an empty body.
 */
using UnityEngine;

public class TrailCreator : MonoBehaviour
{
    public void ResetTrail(bool afterThisFrame)
    {
    }
}
