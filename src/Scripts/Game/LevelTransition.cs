/*
 * Base for coroutine transitions out of a level; nextLevelId defaults to -1.
 */
using System.Collections;
using UnityEngine;

public abstract class LevelTransition : MonoBehaviour
{
    public abstract IEnumerator DoLevelTransition(int nextLevelId = -1);
}
