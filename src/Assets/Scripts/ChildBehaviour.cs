/*
 * Base for child components that run Act each frame only while the referenced enemy follows the
 * player.
 */
using UnityEngine;

public abstract class ChildBehaviour : MonoBehaviour
{
    public Enemy referencedEnemy;
    abstract protected void Act();
    public bool actIfEnemyFollowsPlayer = true;

    void Update()
    {
        if (actIfEnemyFollowsPlayer && referencedEnemy.IsFollowingPlayer())
        {
            Act();
        }
    }

}
