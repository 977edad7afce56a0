// Starts the game as Unity would on a device: registers the two scenes (Scenes.cs), loads scene 0, runs frames
// at 60 per second and feeds finger 0 from an input file. Everything else is the game's own code.
//
//   dotnet run --project example -- <input file> [--data DIR]
//
// --data DIR (or the environment variable ALIVEINMAZE_DATA) sets Application.persistentDataPath, where
// levels.xml is kept; without it a new temporary folder is used.
//
// Input file: one command per line; '#' starts a comment. Screen coordinates are pixels of a 1280x720 screen,
// world coordinates are units of the game camera (the level is 35.6 x 20 units around 0,0).
//   frames N           run N frames (1/60 s each) with the current input
//   until WHAT [N]     run frames until WHAT holds (at most N frames, default 600); WHAT is a game state
//                      (Alive, Dying, Winning), "ingame" (in a level) or "map" (on the map, ready for a tap)
//   touch X Y          finger 0 down, or moved, at screen pixel X Y
//   touchworld X Y     the same at world point X Y (converted through Camera.main)
//   touchdot           the same at the player's dot, as a person puts a finger on it
//   touchicon N        the same at the map icon of level N
//   move X Y N         slide finger 0 to world point X Y over N frames (runs them)
//   release            finger up: one frame with phase Ended, then no touch
//   key NAME           hold key NAME (a UnityEngine.KeyCode);  keyup NAME releases it
//   print              print the game state
//   relaunch           quit and start the game again (same saves), as a second launch of the app
// A touch is Began on its first frame, Moved when its position changed since the last frame, Stationary
// otherwise and Ended on release; deltaPosition is the change since the last frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

static class Program
{
    static bool fingerDown, fingerBegan, fingerEnded;
    static Vector2 fingerPos, lastFingerPos;

    static int Main(string[] args)
    {
        string file = null, data = Environment.GetEnvironmentVariable("ALIVEINMAZE_DATA");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (file == null) file = args[i];
            else return Usage();
        }
        if (file == null || !File.Exists(file)) return Usage();

        var lines = File.ReadAllLines(file);
        var commands = new List<(int line, string[] words)>();
        bool ok = true;
        for (int i = 0; i < lines.Length; i++)
        {
            var text = lines[i].Split('#')[0].Trim();
            if (text.Length == 0) continue;
            var words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (!Valid(words))
            {
                Console.Error.WriteLine(file + ":" + (i + 1) + ": cannot read \"" + text + "\"");
                ok = false;
            }
            commands.Add((i + 1, words));
        }
        if (!ok) return 2;

        if (string.IsNullOrEmpty(data)) data = Path.Combine(Path.GetTempPath(), "aliveinmaze-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        UnityHost.SetPersistentDataPath(Path.GetFullPath(data));
        UnityHost.SetScreen(1280, 720);
        UnityHost.FrameDuration = 1f / 60f;

        Scenes.Register();
        UnityHost.LoadFirstScene();

        foreach (var (line, w) in commands)
        {
            Console.WriteLine("> " + string.Join(" ", w) + "   (line " + line + ")");
            Run(w);
        }
        Console.WriteLine("== end");
        Print();
        return 0;
    }

    static int Usage()
    {
        Console.Error.WriteLine("usage: dotnet run --project example -- <input file> [--data DIR]");
        return 1;
    }

    static bool Valid(string[] w)
    {
        float f;
        int n;
        KeyCode k;
        Func<int, bool> num = i => w.Length > i && float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out f);
        switch (w[0])
        {
            case "frames": return w.Length == 2 && int.TryParse(w[1], out n);
            case "until": return (w.Length == 2 || w.Length == 3 && int.TryParse(w[2], out n)) && Condition(w[1]) != null;
            case "touch":
            case "touchworld": return w.Length == 3 && num(1) && num(2);
            case "move": return w.Length == 4 && num(1) && num(2) && int.TryParse(w[3], out n);
            case "touchicon": return w.Length == 2 && int.TryParse(w[1], out n);
            case "key":
            case "keyup": return w.Length == 2 && Enum.TryParse(w[1], out k);
            case "touchdot":
            case "release":
            case "print":
            case "relaunch": return w.Length == 1;
        }
        return false;
    }

    static float F(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static void Run(string[] w)
    {
        switch (w[0])
        {
            case "frames": Frames(int.Parse(w[1])); break;
            case "until":
                var cond = Condition(w[1]);
                int max = w.Length == 3 ? int.Parse(w[2]) : 600, n = 0;
                while (!cond() && n < max) { Frames(1); n++; }
                Console.WriteLine(cond() ? "   (" + w[1] + " after " + n + " frames)" : "   (" + w[1] + " NOT reached after " + n + " frames)");
                break;
            case "touch": Touch(new Vector2(F(w[1]), F(w[2]))); break;
            case "touchworld": Touch(Scenes.ScreenPoint(new Vector3(F(w[1]), F(w[2]), 0))); break;
            case "touchdot": Touch(Scenes.ScreenPoint(Player.instance.transform.position)); break;
            case "touchicon": Touch(Scenes.ScreenPoint(Scenes.LevelByNumber(int.Parse(w[1])).Icon.touchCollider.transform.position)); break;
            case "move":
                Vector2 from = fingerDown ? fingerPos : Scenes.ScreenPoint(Player.instance.transform.position);
                Vector2 to = Scenes.ScreenPoint(new Vector3(F(w[1]), F(w[2]), 0));
                int frames = Math.Max(1, int.Parse(w[3]));
                for (int i = 1; i <= frames; i++)
                {
                    Touch(Vector2.Lerp(from, to, (float)i / frames));
                    Frames(1);
                }
                break;
            case "release":
                if (fingerDown)
                {
                    fingerDown = false;
                    fingerEnded = true;
                    Frames(1);
                }
                break;
            case "key": UnityHost.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), true); break;
            case "keyup": UnityHost.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), false); break;
            case "print": Print(); break;
            case "relaunch":
                fingerDown = fingerEnded = false;
                UnityHost.Reset();
                UnityHost.LoadFirstScene();
                break;
        }
    }

    static Func<bool> Condition(string what)
    {
        GameState state;
        if (Enum.TryParse(what, out state))
            return () => MainScript.instance && MainScript.instance.GameState == state && MainScript.instance.InGame;
        switch (what)
        {
            case "ingame": return () => MainScript.instance && MainScript.instance.InGame;
            case "map": return () => MainScript.instance && !MainScript.instance.InGame && MainScript.instance.MenuControllable
                && !MainScript.instance.InTransition && LevelSelectionCreator.Instance.IsZooming == LevelSelectionCreator.Zooming.None;
        }
        return null;
    }

    static void Touch(Vector2 screen)
    {
        if (!fingerDown)
        {
            fingerBegan = true;
            lastFingerPos = screen;
        }
        fingerDown = true;
        fingerPos = screen;
    }

    // Feeds finger 0 for the coming frame, then runs it.
    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            if (fingerEnded)
            {
                UnityHost.SetTouches(new UnityEngine.Touch { fingerId = 0, position = fingerPos, deltaPosition = Vector2.zero, phase = TouchPhase.Ended });
                fingerEnded = false;
            }
            else if (fingerDown)
            {
                var phase = fingerBegan ? TouchPhase.Began : fingerPos != lastFingerPos ? TouchPhase.Moved : TouchPhase.Stationary;
                UnityHost.SetTouches(new UnityEngine.Touch { fingerId = 0, position = fingerPos, deltaPosition = fingerBegan ? Vector2.zero : fingerPos - lastFingerPos, phase = phase });
                fingerBegan = false;
                lastFingerPos = fingerPos;
            }
            else
                UnityHost.SetTouches();
            UnityHost.Step(1);
        }
    }

    static string V(Vector3 v)
    {
        return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00})", v.x, v.y);
    }

    static void Print()
    {
        var m = MainScript.instance;
        Console.WriteLine("== state at " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s");
        if (!m)
        {
            Console.WriteLine("   scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " (no MainScript yet)");
            return;
        }
        var p = Player.instance;
        Console.WriteLine("   game state: " + m.GameState + (m.InGame ? ", in a level" : ", on the map") + ", game speed " + m.GameSpeedNormalized.ToString("0.00", CultureInfo.InvariantCulture)
            + ", black mask " + (m.blackMask.enabled ? "on" : "off") + (m.InTransition ? ", in transition" : ""));
        Console.WriteLine("   current level: " + m.CurrentLevelId + " \"" + m.CurrentLevelName + "\"");
        Console.WriteLine("   player: " + V(p.transform.position) + (p.born ? ", born" : ", not born") + ", dots " + p.collectedDots.Count + ", collectables " + p.collectedCollectables.Count);
        var gate = Gate.currentInstance;
        if (gate && gate.gameObject.activeInHierarchy)
            Console.WriteLine("   gate: " + gate.GetComponent<SpawnBehaviour>().SpawnStatus + " at " + V(gate.transform.position));
        var icons = LevelSelectionCreator.Instance.levelIcons.Values.OrderBy(i => i.levelInstanceId)
            .Select(i => i.levelInstanceId.ToString("000") + " " + i.iconState);
        Console.WriteLine("   map icons: " + string.Join(", ", icons));
        var path = SaveAndLoad.levelPath;
        Console.WriteLine("   levels.xml: " + path + (File.Exists(path) ? "" : " (not written yet)"));
        foreach (var e in LevelEntries(path))
            Console.WriteLine("     " + e);
    }

    // The entries of levels.xml as stored on disk (level, stars, deaths).
    static IEnumerable<string> LevelEntries(string path)
    {
        if (!File.Exists(path)) yield break;
        var doc = new System.Xml.XmlDocument();
        try { doc.Load(path); } catch (System.Xml.XmlException) { yield break; }
        foreach (System.Xml.XmlElement e in doc.GetElementsByTagName("SaveEntry"))
            yield return "level " + e.GetAttribute("level") + ": stars " + e["winPoints"]?.InnerText + ", deaths " + e["numberOfDeaths"]?.InnerText;
        var last = doc.GetElementsByTagName("lastPlayedLevelId");
        if (last.Count > 0) yield return "last played level: " + last[0].InnerText;
    }
}
