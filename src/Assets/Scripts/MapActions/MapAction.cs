/*
 * Base for timed map-object animations, each with disable cleanup.
 */
using System.Collections;
using UnityEngine;

public abstract class MapAction : MonoBehaviour
{

    public abstract IEnumerator DoAction();

    protected abstract void OnDisable();
}
