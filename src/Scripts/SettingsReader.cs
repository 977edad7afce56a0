/*
 * At Start, reads key=value lines from a settings.txt path built under Application.dataPath. Each
 * recognised key is applied to a setting: debug info visibility, disabling SecretDebugMenuUnlock,
 * and PlayerTVOSController's touch-release pause flag and delay. Unknown keys are ignored.
 */
using UnityEngine;
using System.IO;
using System.Linq;
using System.Collections.Generic;

public class SettingsReader : MonoBehaviour {

    private static Dictionary<string, int> parameters;

	void Start ()
    {
        string path = "jar:file://" + Application.dataPath + "!/assets/settings.txt";

        if (File.Exists(path))
        {
            var lines = File.ReadAllLines(path);
            lines.ToList().ForEach(s =>
                {
                    Process(s);
                });
        }
        else {
            Debug.Log("Cannot read settings.txt because it doesn't exist");
        }
	}

    void Process(string line)
    {
        char delimiter = '=';
        var args = line.Split(delimiter);
        // Lines without '=' are skipped, and any text after a second '=' is ignored.
        if (args.Length < 2)
            return;
        var key = args[0];
        var value = args[1];

        switch (key)
        {
            case "debugInfo":
                // Any value other than "1" hides the debug info.
                var visible = value == "1" ? true : false;
                DebugInfo.ForceVisible = visible;
                break;
            case "releaseBuild":
                // Only "1" disables the component; any other value leaves it as it is.
                if (value == "1")
                {
                    GetComponent<SecretDebugMenuUnlock>().enabled = false;
                }
                break;
            case "touchReleasePausesGame":
                if (value == "1")
                {
                    PlayerTVOSController.touchReleasePausesGame = true;
                }
                else {
                    PlayerTVOSController.touchReleasePausesGame = false;
                }
                break;
            case "releasePauseDelay":
                // int.Parse throws on a value that is not an integer.
                PlayerTVOSController.releasePauseDelay = int.Parse(value);
                break;
        }
    }
}
