/*
 * Spawns the warning prefab from Globals and destroys it after 10 seconds.
 */
using UnityEngine;

public static class NativeMessage
{
    public static void Show(string title, string message)
    {
        var error = (GameObject)GameObject.Instantiate(Globals.instance.pirateWarning);
        GameObject.Destroy(error, 10);
    }
}
