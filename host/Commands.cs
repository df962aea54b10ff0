// Stand-in for the Unity player: takes the typed commands (touches, clicks, keys) and prints what the player sees.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public static class Commands
{
    /// <summary>
    /// A registered control: its game object plus optional press, release and drag actions. The
    /// click, toggle and slide commands use the object's UI components instead of these actions.
    /// </summary>
    class Control
    {
        public GameObject go;
        public Action press, release, drag;
    }

    /// <summary>
    /// Controls are looked up by name. add replaces an earlier entry with the same name, and clear
    /// empties the registry when a scene is built. screen also checks this registry to label an
    /// object as a Button.
    /// </summary>
    static readonly Dictionary<string, Control> controls = new Dictionary<string, Control>();
    /// <summary>
    /// Changes to Text objects with these names are not echoed by textChanged. The screen command
    /// still prints them.
    /// </summary>
    static readonly string[] gauges = { "Speed", "Score", "Money", "DistanceText" };
    /// <summary>
    /// The invariant culture makes numbers parse and print with '.' whatever the machine's locale
    /// is.
    /// </summary>
    static readonly CultureInfo inv = CultureInfo.InvariantCulture;

    public static IEnumerable<string> names
    {
        get { return controls.Keys; }
    }

    // loads a scene and runs its first frame (its Starts), as the player does before taking input
    public static void load(string scene)
    {
        Engine.LoadScene(scene);
        frame();
    }

    public static void clear()
    {
        controls.Clear();
    }

    public static void add(string name, GameObject go, Action press = null, Action release = null, Action drag = null)
    {
        controls[name] = new Control { go = go, press = press, release = release, drag = drag };
    }

    /// <summary>
    /// Scenes.register installs this as Text.onTextChanged, so every change to a Text not listed in
    /// gauges prints one line, with newlines flattened.
    /// </summary>
    public static void textChanged(Text t)
    {
        if (!gauges.Contains(t.name))
            say(t.name + ": " + flat(t.text));
    }

    /// <summary>
    /// Returns false only for quit or once Application.quitRequested is set. Blank lines, '#'
    /// comments, unknown commands and bad arguments print a message where needed, return true, and
    /// run no frame.
    /// </summary>
    public static bool execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#"))
            return true;
        // A null separator splits on any whitespace. The trimmed line is non-empty here, so a[0]
        // always exists. arg is the rest of the line, so "look Bus Stop" passes "Bus Stop" whole.
        var a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        string arg = line.Substring(a[0].Length).Trim();
        float x = 0, y = 0;
        Control c;
        switch (a[0])
        {
            case "quit":
                return false;
            case "screen":
                if (Scenes.canvas != null)
                    screen(Scenes.canvas);
                return true;
            case "look":
                look(arg);
                return true;
            case "wait":
                if (!number(arg, out x))
                    return true;
                // Runs 50 frames per second asked for, so "wait 1.5" runs 75 frames. A value that
                // rounds to 0 or below runs none. The loop stops early if the game asks to quit.
                for (int i = Mathf.RoundToInt(x * 50); i > 0 && !Application.quitRequested; i--)
                    frame();
                return !Application.quitRequested;
            case "click":
                if ((c = control(arg)) == null)
                    return true;
                var b = c.go.GetComponent<Button>();
                var tg = c.go.GetComponent<Toggle>();
                // The Button's onClick runs inside run, so an exception is printed rather than
                // ending the session. A Toggle without a Button is flipped directly.
                if (b != null)
                    run(b.onClick.Invoke);
                else if (tg != null)
                    tg.isOn = !tg.isOn;
                else
                    say(arg + " is not a button");
                break;
            case "press":
            case "release":
            case "drag":
                // With four words, as in "press Gas 100 200", a single touch at (100, 200) is set
                // before the action. Otherwise the current touches are kept. The control name is
                // then only a[1], so it must be one word.
                if (a.Length == 4 && number(a[2], out x) && number(a[3], out y))
                    Input.SetTouches(new Vector2(x, y));
                arg = a.Length > 1 ? a[1] : "";
                if ((c = control(arg)) == null)
                    return true;
                var act = a[0] == "press" ? c.press : a[0] == "release" ? c.release : c.drag;
                if (act == null)
                    say("can't " + a[0] + " " + arg);
                else
                    run(act);
                break;
            case "touch":
                // Needs two numbers. Any further words are ignored.
                if (a.Length < 3 || !number(a[1], out x) || !number(a[2], out y))
                    return true;
                Input.SetTouches(new Vector2(x, y));
                break;
            case "untouch":
                // Called with no points, which leaves no touches.
                Input.SetTouches();
                break;
            case "tilt":
                if (!number(arg, out x))
                    return true;
                // Only the x component of the acceleration is replaced. y and z keep their values.
                var acc = Input.acceleration;
                Input.acceleration = new Vector3(x, acc.y, acc.z);
                break;
            case "key":
                KeyCode k;
                if (!Enum.TryParse(arg, true, out k))
                {
                    say("unknown key: " + arg);
                    return true;
                }
                // The key is down for exactly one Engine.Frame and released before the next one.
                // If that frame replaced the canvas (a scene load), frame() gives the new scene
                // its first frames. Unlike the commands that break out of the switch, nothing
                // further runs when the canvas is unchanged.
                var c0 = Scenes.canvas;
                Input.SetKey(k, true);
                Engine.Frame();
                Input.SetKey(k, false);
                if (c0 != Scenes.canvas)
                    frame();
                return !Application.quitRequested;
            case "toggle":
                if ((c = control(arg)) == null)
                    return true;
                var t = c.go.GetComponent<Toggle>();
                if (t == null)
                    say(arg + " is not a toggle");
                else
                    t.isOn = !t.isOn;
                break;
            case "slide":
                if (a.Length < 3 || !number(a[2], out x) || (c = control(a[1])) == null)
                    return true;
                var s = c.go.GetComponent<Slider>();
                if (s == null)
                    say(a[1] + " is not a slider");
                else
                    s.value = x;
                break;
            case "suspend":
                // Sends OnApplicationPause(true) to the scene's objects, then the usual single
                // frame runs.
                Engine.Broadcast("OnApplicationPause", true);
                break;
            default:
                say("unknown command: " + line);
                return true;
        }
        // Every command that breaks out of the switch gets exactly one frame after acting, so its
        // effects appear before the next line is read.
        frame();
        return !Application.quitRequested;
    }

    // one frame; a scene that was loaded gets its first frame too (its Starts), as the player shows it before any input
    public static void frame()
    {
        var c = Scenes.canvas;
        Engine.Frame();
        while (c != Scenes.canvas && !Application.quitRequested)
        {
            c = Scenes.canvas;
            Engine.Frame();
        }
    }

    /// <summary>
    /// Prints the exception type, message and the first line of its stack trace, and swallows the
    /// exception so the session continues.
    /// </summary>
    static void run(Action a)
    {
        try
        {
            a();
        }
        catch (Exception e)
        {
            say("Error: " + e.GetType().Name + ": " + e.Message);
            say(e.StackTrace.Split('\n')[0].Trim());
        }
    }

    /// <summary>
    /// Returns null after saying why when the name is unknown or its object is not active in the
    /// hierarchy. Callers then return without running a frame.
    /// </summary>
    static Control control(string name)
    {
        Control c;
        if (!controls.TryGetValue(name, out c))
            say("no control " + name);
        else if (!c.go.activeInHierarchy)
            say(name + " is not active");
        else
            return c;
        return null;
    }

    static bool number(string s, out float x)
    {
        if (float.TryParse(s, NumberStyles.Float, inv, out x))
            return true;
        say("not a number: " + s);
        return false;
    }

    static void say(string s)
    {
        Engine.log(s);
    }

    /// <summary>
    /// Replaces each newline and the whitespace around it with " / ", so "Level 1\n  Go" prints as
    /// "Level 1 / Go". Null prints as an empty string.
    /// </summary>
    static string flat(string s)
    {
        return Regex.Replace(s ?? "", @"\s*\n\s*", " / ");
    }

    /// <summary>
    /// Prints each component to one decimal place, with near-zero values zeroed by z.
    /// </summary>
    static string v(Vector3 p)
    {
        return string.Format(inv, "({0:0.0}, {1:0.0}, {2:0.0})", z(p.x), z(p.y), z(p.z));
    }

    /// <summary>
    /// Euler angles just under 360 become small negatives. For example 359.97 becomes -0.03, which
    /// z then prints as 0.0, while 359.5 stays 359.5.
    /// </summary>
    static float deg(float a)
    {
        return a >= 359.95f ? a - 360 : a;
    }

    /// <summary>
    /// Values under 0.05 in magnitude become 0, so -0.04 prints as "0.0" rather than "-0.0".
    /// </summary>
    static float z(float x)
    {
        return Math.Abs(x) < 0.05f ? 0 : x;
    }

    /// <summary>
    /// Depth-first listing of the UI tree. Returning at an object that is not activeSelf skips its
    /// whole subtree. Each object prints at most one line, chosen by the first match in this order:
    /// Toggle, Slider, registered control (shown as Button, pads included), enabled non-empty Text,
    /// enabled Image (with its size when nonzero), enabled RawImage.
    /// </summary>
    static void screen(Transform t)
    {
        var g = t.gameObject;
        if (!g.activeSelf)
            return;
        var tg = g.GetComponent<Toggle>();
        var sl = g.GetComponent<Slider>();
        var tx = g.GetComponent<Text>();
        var im = g.GetComponent<Image>();
        var ri = g.GetComponent<RawImage>();
        if (tg != null)
            say("Toggle " + g.name + (tg.isOn ? " on" : " off"));
        else if (sl != null)
            say(string.Format(inv, "Slider {0} {1:0.0#}", g.name, sl.value));
        else if (controls.ContainsKey(g.name))
            say("Button " + g.name);
        else if (tx != null && tx.enabled && !string.IsNullOrEmpty(tx.text))
            say("Text " + g.name + ": " + flat(tx.text));
        else if (im != null && im.enabled)
            say("Image " + g.name + (im.rectTransform.sizeDelta == Vector2.zero ? "" : string.Format(inv, " {0:0.#}x{1:0.#}", im.rectTransform.sizeDelta.x, im.rectTransform.sizeDelta.y)));
        else if (ri != null && ri.enabled)
            say("RawImage " + g.name);
        for (int i = 0; i < t.childCount; i++)
            screen(t.GetChild(i));
    }

    /// <summary>
    /// Joins one phrase per known component with commas. An object with none of these components
    /// gives an empty string, which look then does not print.
    /// </summary>
    static string state(GameObject g)
    {
        var s = new List<string>();
        var rb = g.GetComponent<Rigidbody>();
        if (rb != null)
            s.Add("velocity " + v(rb.velocity) + (rb.isKinematic ? " kinematic" : ""));
        var mr = g.GetComponent<MeshRenderer>();
        if (mr != null)
            s.Add(mr.enabled ? "lit" : "off");
        var au = g.GetComponent<AudioSource>();
        if (au != null)
            s.Add(au.isPlaying ? "sound playing" : "sound off");
        var cam = g.GetComponent<Camera>();
        if (cam != null)
            s.Add(cam.enabled ? "camera on" : "camera off");
        var an = g.GetComponent<Animator>();
        if (an != null)
            s.Add(string.Format(inv, "Speed {0:0.0#}", an.GetFloat("Speed")));
        var tx = g.GetComponent<Text>();
        if (tx != null)
            s.Add("text \"" + flat(tx.text) + "\"");
        return string.Join(", ", s);
    }

    /// <summary>
    /// Pre-order search returning the first active object with this name. It still descends into
    /// inactive objects, but their children are inactive in the hierarchy, so they never match.
    /// </summary>
    static Transform find(Transform t, string name)
    {
        if (t.name == name && t.gameObject.activeInHierarchy)
            return t;
        for (int i = 0; i < t.childCount; i++)
        {
            var f = find(t.GetChild(i), name);
            if (f != null)
                return f;
        }
        return null;
    }

    /// <summary>
    /// GameObject.Find is tried first. When that fails, the search falls back to the current canvas
    /// and then the player's bus.
    /// </summary>
    static void look(string name)
    {
        var go = GameObject.Find(name);
        if (go == null)
        {
            // GameManager.ins is checked for null before getBus is called, so the bus search is
            // skipped when it is null.
            var bus = GameManager.ins != null ? GameManager.ins.getBus() : null;
            var t = Scenes.canvas != null ? find(Scenes.canvas, name) : null;
            if (t == null && bus != null)
                t = find(bus, name);
            go = t != null ? t.gameObject : null;
        }
        if (go == null || !go.activeInHierarchy)
        {
            say("no active object " + name);
            return;
        }
        var tr = go.transform;
        var e = tr.eulerAngles;
        say(name + " at " + v(tr.position) + " rotation " + v(new Vector3(deg(e.x), deg(e.y), deg(e.z))) + " active");
        var st = state(go);
        if (st.Length > 0)
            say("  " + st);
        var list = new List<string>();
        parts(tr, list);
        if (list.Count > 0)
            say("  parts: " + string.Join(", ", list));
    }

    /// <summary>
    /// Collects every descendant (not t itself) that has a MeshRenderer or Camera. A child with
    /// both gets two entries.
    /// </summary>
    static void parts(Transform t, List<string> list)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            var c = t.GetChild(i);
            var mr = c.GetComponent<MeshRenderer>();
            var cam = c.GetComponent<Camera>();
            if (mr != null)
                list.Add(c.name + (mr.enabled ? " lit" : " off"));
            if (cam != null)
                list.Add(c.name + (cam.enabled ? " on" : " off"));
            parts(c, list);
        }
    }
}
