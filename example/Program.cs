// Starts the game as Unity would on a device: registers the two scenes (Scenes.cs), loads scene 0, runs frames
// at 60 per second and feeds finger 0 from an input file. Everything else is the game's own code.
//
//   dotnet run --project example -- <input file> [--data DIR] [--control Tilt|VR] [--tvos]
//
// --data DIR (or the environment variable ALIVEINMAZE_DATA) sets Application.persistentDataPath, where
// levels.xml is kept; without it a new temporary folder is used. --control builds scene 1 with that
// Player.controlType (Touch when not given; VR adds the headset's eye and screen). --tvos runs on the tvOS
// platform with the Siri Remote connected, scene 1 as a tvOS scene holds it (TVOSMenu on the menu bar).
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
//   pinch D1 D2 N      fingers 0 and 1 on the screen's middle row, D1 pixels apart around its centre, slide to D2
//                      pixels apart over N frames (runs them), then lift (together: zoom out; apart: zoom in)
//   key NAME           hold key NAME (a UnityEngine.KeyCode);  keyup NAME releases it;  press NAME holds it
//                      for one frame, then one frame up. Remote and gamepad buttons: JoystickButton15 Play/Pause,
//                      JoystickButton14 A, JoystickButton5 / 7 D-pad right / left
//   accel X Y Z        the accelerometer reads X Y Z (in g; Tilt steers with X Y)
//   gaze X Y           VR: the head turns to the point of its screen that shows world point X Y in a level
//   gazeicon N         VR: the head turns to the point of its screen that shows the map icon of level N
//   trigger            VR: the viewer's trigger down (a touch at the screen's centre); release lifts it
//   remote X Y         tvOS: a finger on the Siri Remote's touch surface, or moved, at X Y (-1..1 each); Easy Input
//                      gets it, and Input.touches too, as on an Apple TV (the surface spread over the screen's pixels)
//   remoteup           lifts it (one frame)
//   swipe DIR [N]      tvOS: a finger slides across the remote's surface (left, right, up or down) over N frames
//                      (default 10) and lifts; Easy Input reports the touches and the swipe
//   stick X Y          a connected MFi gamepad's left stick at X Y (-1..1 each; connects the gamepad)
//   print              print the game state (on tvOS with TVOSMenu's icons: [highlighted], (skipped: hidden);
//                      on the fully zoomed-out map the cursor's position)
//   relaunch           quit and start the game again (same saves), as a second launch of the app
// A touch is Began on its first frame, Moved when its position changed since the last frame, Stationary
// otherwise and Ended on release; deltaPosition is the change since the last frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    static int Main(string[] args)
    {
        string file = null, data = Environment.GetEnvironmentVariable("ALIVEINMAZE_DATA");
        var options = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--control" && i + 1 < args.Length && (args[i + 1] == "Tilt" || args[i + 1] == "VR"))
                options.AddRange(new[] { args[i], args[++i] });
            else if (args[i] == "--tvos") options.Add(args[i]);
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

        Launch(data, options.ToArray());
        foreach (var (line, w) in commands)
        {
            Console.WriteLine("> " + string.Join(" ", w) + "   (line " + line + ")");
            if (!Run(w))
            {
                Console.Error.WriteLine(file + ":" + line + ": cannot do \"" + string.Join(" ", w) + "\" now (no such player or icon)");
                return 3;
            }
        }
        Console.WriteLine("== end");
        Print();
        return 0;
    }

    // Launches the game as the device would: saves in DATA (a new temporary folder when empty), scene 0 first;
    // OPTIONS are those of the command line (--control C, --tvos).
    public static string Launch(string data = null, params string[] options)
    {
        if (string.IsNullOrEmpty(data)) data = Path.Combine(Path.GetTempPath(), "aliveinmaze-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        UnityHost.Reset();
        Finger.Reset();
        Remote.Reset();
        UnityHost.SetPersistentDataPath(Path.GetFullPath(data));
        UnityHost.SetScreen(1280, 720);
        UnityHost.FrameDuration = 1f / 60f;
        // The achievements as the Play console holds them: the ids of GameCenter's ACHIEVEMENT_ constants.
        GooglePlayGames.PlayGamesPlatform.Achievements = typeof(GameCenter).GetFields().Where(f => f.Name.StartsWith("ACHIEVEMENT_")).Select(f => (string)f.GetValue(null)).ToArray();
        int control = Array.IndexOf(options, "--control");
        Scenes.Control = control >= 0 ? (Player.Controller)Enum.Parse(typeof(Player.Controller), options[control + 1]) : Player.Controller.Touch;
        bool tvos = options.Contains("--tvos");
        UnityHost.SetPlatform(tvos ? RuntimePlatform.tvOS : RuntimePlatform.IPhonePlayer);
        UnityHost.SetJoystickNames(tvos ? new[] { "Siri Remote" } : new string[0]);

        Scenes.Register();
        UnityHost.LoadFirstScene();
        return data;
    }

    static int Usage()
    {
        Console.Error.WriteLine("usage: dotnet run --project example -- <input file> [--data DIR] [--control Tilt|VR] [--tvos]");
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
            case "touchworld":
            case "gaze":
            case "remote":
            case "stick": return w.Length == 3 && num(1) && num(2);
            case "accel": return w.Length == 4 && num(1) && num(2) && num(3);
            case "swipe": return (w.Length == 2 || w.Length == 3 && int.TryParse(w[2], out n)) && Swipes.ContainsKey(w[1]);
            case "move": return w.Length == 4 && num(1) && num(2) && int.TryParse(w[3], out n);
            case "pinch": return w.Length == 4 && num(1) && num(2) && int.TryParse(w[3], out n);
            case "touchicon":
            case "gazeicon": return w.Length == 2 && int.TryParse(w[1], out n);
            case "key":
            case "keyup":
            case "press": return w.Length == 2 && Enum.TryParse(w[1], out k);
            case "touchdot":
            case "release":
            case "trigger":
            case "remoteup":
            case "print":
            case "relaunch": return w.Length == 1;
        }
        return false;
    }

    static float F(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    // False when the step needs an object that is not there (the player before the game scene, an unknown icon).
    // Runs one command of the input file (its words); false when it cannot run now.
    public static bool Run(params string[] w)
    {
        if ((w[0] == "touchdot" || w[0] == "move") && !Player.instance) return false;
        if ((w[0] == "touchicon" || w[0] == "gazeicon") && (Scenes.LevelByNumber(int.Parse(w[1])) == null || !Scenes.LevelByNumber(int.Parse(w[1])).Icon)) return false;
        if (w[0].StartsWith("gaze") && (!GameObject.Find("VRCamera") || !GameObject.Find("VR Quad"))) return false;
        switch (w[0])
        {
            case "frames": Finger.Frames(int.Parse(w[1])); break;
            case "until":
                var cond = Condition(w[1]);
                int max = w.Length == 3 ? int.Parse(w[2]) : 600, n = 0;
                while (!cond() && n < max) { Finger.Frames(1); n++; }
                Console.WriteLine(cond() ? "   (" + w[1] + " after " + n + " frames)" : "   (" + w[1] + " NOT reached after " + n + " frames)");
                break;
            case "touch": Finger.Touch(new Vector2(F(w[1]), F(w[2]))); break;
            case "touchworld": Finger.Touch(Scenes.ScreenPoint(new Vector3(F(w[1]), F(w[2]), 0))); break;
            case "touchdot": Finger.Touch(Scenes.ScreenPoint(Player.instance.transform.position)); break;
            case "touchicon": Finger.Touch(Scenes.ScreenPoint(Scenes.LevelByNumber(int.Parse(w[1])).Icon.touchCollider.transform.position)); break;
            case "move":
                if (!Finger.IsDown) Finger.Touch(Scenes.ScreenPoint(Player.instance.transform.position));
                Finger.Slide(Scenes.ScreenPoint(new Vector3(F(w[1]), F(w[2]), 0)), Math.Max(1, int.Parse(w[3])));
                break;
            case "release": Finger.Release(); break;
            case "pinch": Finger.Pinch(F(w[1]), F(w[2]), Math.Max(1, int.Parse(w[3]))); break;
            case "key": UnityHost.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), true); break;
            case "keyup": UnityHost.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), false); break;
            case "press":
                UnityHost.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), true);
                Finger.Frames(1);
                UnityHost.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), false);
                Finger.Frames(1);
                break;
            case "accel": UnityHost.SetAcceleration(new Vector3(F(w[1]), F(w[2]), F(w[3]))); break;
            // PlayerVRController reads its screen's point (u,v) as world ((u-.5)*30*1.92/1.08, (v-.5)*30); on the map as the viewport point.
            case "gaze": Gaze(new Vector2(F(w[1]) * 1.08f / 1.92f / 30 + 0.5f, F(w[2]) / 30 + 0.5f)); break;
            case "gazeicon": Gaze(Camera.main.WorldToViewportPoint(Scenes.LevelByNumber(int.Parse(w[1])).Icon.touchCollider.transform.position)); break;
            case "trigger": Finger.Touch(new Vector2(Screen.width / 2f, Screen.height / 2f)); break;
            case "remote": Remote.Touch(new Vector2(F(w[1]), F(w[2]))); break;
            case "remoteup": Remote.Release(); break;
            case "swipe":
                Remote.Touch(-Swipes[w[1]] / 2);
                Finger.Frames(1);
                Remote.Slide(Swipes[w[1]] / 2, w.Length == 3 ? Math.Max(1, int.Parse(w[2])) : 10);
                Remote.Release();
                break;
            case "stick":
                if (!Input.GetJoystickNames().Contains(Gamepad)) UnityHost.SetJoystickNames(Input.GetJoystickNames().Append(Gamepad).ToArray());
                UnityHost.SetAxis("Horizontal", F(w[1]));
                UnityHost.SetAxis("Vertical", F(w[2]));
                break;
            case "print": Print(); break;
            case "relaunch":
                Finger.Reset();
                Remote.Reset();
                UnityHost.Reset();
                UnityHost.LoadFirstScene();
                break;
        }
        return true;
    }

    static readonly Dictionary<string, Vector2> Swipes = new Dictionary<string, Vector2>
        { { "left", new Vector2(-1, 0) }, { "right", new Vector2(1, 0) }, { "up", new Vector2(0, 1) }, { "down", new Vector2(0, -1) } };
    const string Gamepad = "MFi Gamepad";

    // Turns the VR head (its centre eye) to the point (u,v) of its screen, 0..1 across it.
    static void Gaze(Vector2 uv)
    {
        var eye = GameObject.Find("VRCamera").transform;
        var point = GameObject.Find("VR Quad").transform.TransformPoint(new Vector3(uv.x - 0.5f, uv.y - 0.5f, 0));
        eye.rotation = Quaternion.LookRotation(point - eye.position);
    }

    public static Func<bool> Condition(string what)
    {
        GameState state;
        if (Enum.TryParse(what, out state))
            return () => MainScript.instance && MainScript.instance.GameState == state && MainScript.instance.InGame;
        switch (what)
        {
            case "ingame": return () => MainScript.instance && MainScript.instance.InGame;
            case "map": return () => MainScript.instance && !MainScript.instance.InGame && MainScript.instance.MenuControllable
                && !MainScript.instance.InTransition && LevelSelectionCreator.Instance.IsZooming == LevelSelectionCreator.Zooming.None && !LevelSelectionCreator.Instance.isMoving;
        }
        return null;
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
        Console.WriteLine("   player: " + V(p.transform.position) + (p.born ? ", born" : ", not born") + ", dots " + p.collectedDots.Count + ", collectables " + p.collectedCollectables.Count
            + (Finger.IsDown ? ", finger at " + V(m.mainCam.ScreenToWorldPoint(Finger.Position)) : "") + ", " + p.PlayerController.GetType().Name);
        if (TVOSMenu.instance)
            Console.WriteLine("   tvOS menu: " + string.Join(" ", TVOSMenu.instance.icons.Select((icon, i) => i == TVOSMenu.instance.menuPosition ? "[" + icon.name + "]"
                : icon.GetComponent<MenuIcon>().Condition() ? icon.name : "(" + icon.name + ")")) + (GUIContainer.mainGUIContainer.IsVisible ? ", bar shown" : ", bar hidden"));
        var gate = Gate.currentInstance;
        if (gate && gate.gameObject.activeInHierarchy)
            Console.WriteLine("   gate: " + gate.GetComponent<SpawnBehaviour>().SpawnStatus + " at " + V(gate.transform.position)
                + (gate.door.transform.localScale.x > 0 ? ", door open" : ", door closed") + (gate.enabled ? "" : ", Gate script disabled"));
        var icons = LevelSelectionCreator.Instance.levelIcons.Values.OrderBy(i => i.levelInstanceId)
            .Select(i => i.levelInstanceId.ToString("000") + " " + i.iconState);
        Console.WriteLine("   map icons: " + string.Join(", ", icons));
        if (!m.InGame)
            Console.WriteLine("   map: camera at " + V(m.mainCam.transform.position) + ", zoom " + LevelSelectionCreator.Instance.CameraZoomFactor.ToString("0.000", CultureInfo.InvariantCulture)
                + (m.MenuControllable ? ", controllable" : ", not controllable") + (LevelSelectionCreator.Instance.IsZooming != LevelSelectionCreator.Zooming.None ? ", zooming" : "")
                + (LevelSelectionCreator.Instance.FullyZoomedOut && FullZoomOutHighlight.instance ? ", cursor at " + V(FullZoomOutHighlight.instance.transform.position) : ""));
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

// Finger 0 as a person's finger on the screen (also for the tests): Touch puts it down or moves it, Release lifts it,
// Frames runs frames feeding it with the phase Unity would report.
public static class Finger
{
    static bool down, began, ended;
    static Vector2 position, lastPosition;

    public static bool IsDown { get { return down; } }
    public static Vector2 Position { get { return position; } }

    public static void Touch(Vector2 screen)
    {
        if (!down)
        {
            began = true;
            lastPosition = screen;
        }
        down = true;
        position = screen;
    }

    // One frame with phase Ended, then no touch.
    public static void Release()
    {
        if (!down) return;
        down = false;
        ended = true;
        Frames(1);
    }

    // Slides the finger to a screen point over n frames (runs them).
    public static void Slide(Vector2 to, int n)
    {
        Stroke(down ? position : to, to, n, Touch);
    }

    // Moves a finger (TOUCH puts it at a point) from one point to another over n frames (runs them); also the remote's.
    internal static void Stroke(Vector2 from, Vector2 to, int n, Action<Vector2> touch)
    {
        for (int i = 1; i <= n; i++)
        {
            touch(Vector2.Lerp(from, to, (float)i / n));
            Frames(1);
        }
    }

    public static void Reset()
    {
        down = began = ended = false;
    }

    // Two fingers (0 and 1) on the middle row, from d1 to d2 pixels apart over n frames, then lifted.
    public static void Pinch(float d1, float d2, int n)
    {
        Vector2 c = new Vector2(Screen.width / 2f, Screen.height / 2f), last = new Vector2(d1 / 2, 0);
        for (int i = 0; i <= n + 1; i++)
        {
            var half = new Vector2(Mathf.Lerp(d1, d2, (float)Math.Min(i, n) / n) / 2, 0);
            var phase = i == 0 ? TouchPhase.Began : i > n ? TouchPhase.Ended : TouchPhase.Moved;
            UnityHost.SetTouches(new UnityEngine.Touch { fingerId = 0, position = c - half, deltaPosition = last - half, phase = phase },
                new UnityEngine.Touch { fingerId = 1, position = c + half, deltaPosition = half - last, phase = phase });
            last = half;
            UnityHost.Step(1);
        }
        UnityHost.SetTouches();
    }

    // The touch Unity reports for finger ID at POSITION that was at LAST a frame before (BEGAN: on its first frame).
    internal static UnityEngine.Touch Reported(int id, Vector2 position, Vector2 last, bool began)
    {
        var phase = began ? TouchPhase.Began : position != last ? TouchPhase.Moved : TouchPhase.Stationary;
        return new UnityEngine.Touch { fingerId = id, position = position, deltaPosition = began ? Vector2.zero : position - last, phase = phase };
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            if (ended)
            {
                UnityHost.SetTouches(new UnityEngine.Touch { fingerId = 0, position = position, deltaPosition = Vector2.zero, phase = TouchPhase.Ended });
                ended = false;
            }
            else if (down)
            {
                UnityHost.SetTouches(Reported(0, position, lastPosition, began));
                began = false;
                lastPosition = position;
            }
            else
                UnityHost.SetTouches();
            Remote.Feed();
            UnityHost.Step(1);
        }
    }
}

// A finger on the Siri Remote's touch surface (tvOS; -1..1 on each axis), reported to Easy Input every frame it is on it
// and, as an Apple TV does, in Input.touches too: the surface spread over the screen's pixels, after the screen's fingers.
public static class Remote
{
    static bool down, began, ended;
    static Vector2 position, lastPosition;

    public static void Touch(Vector2 at)
    {
        if (!down) began = true;
        down = true;
        position = at;
    }

    // Lifts the finger: one frame ends the stroke.
    public static void Release()
    {
        if (!down) return;
        down = false;
        ended = true;
        Finger.Frames(1);
    }

    // Slides the finger to a point over n frames (runs them).
    public static void Slide(Vector2 to, int n)
    {
        Finger.Stroke(position, to, n, Touch);
    }

    // Ends a stroke left on the surface (no frame runs).
    public static void Reset()
    {
        if (down || ended) EasyInput.Core.EasyInputHelper.RemoteTouchEnd();
        down = began = ended = false;
    }

    // Called by Finger.Frames before each frame.
    internal static void Feed()
    {
        if (down)
        {
            EasyInput.Core.EasyInputHelper.RemoteTouch(position);
            UnityHost.SetTouches(Input.touches.Append(Finger.Reported(Input.touchCount, Pixels(position), Pixels(lastPosition), began)).ToArray());
        }
        else if (ended)
        {
            EasyInput.Core.EasyInputHelper.RemoteTouchEnd();
            UnityHost.SetTouches(Input.touches.Append(new UnityEngine.Touch { fingerId = Input.touchCount, position = Pixels(position), phase = TouchPhase.Ended }).ToArray());
        }
        began = ended = false;
        lastPosition = position;
    }

    static Vector2 Pixels(Vector2 surface)
    {
        return new Vector2((surface.x + 1) / 2 * Screen.width, (surface.y + 1) / 2 * Screen.height);
    }
}
