/*
 * Ends a level at once: updates the current level, destroys the gate, kills the player and
 * refreshes the map before yielding once.
 */
using System.Collections;

public class ImmediateLevelTransition : LevelTransition
{
    public override IEnumerator DoLevelTransition(int nextLevel = -1)
    {
        MainScript.instance.UpdateCurrentLevel(nextLevel);
        Gate.currentInstance.Destroy();
        Player.instance.Die();
        LevelSelectionCreator.Instance.UpdateLevelSelectionMenu();
        yield return null;
    }
}
