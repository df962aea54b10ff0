// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's scripts run without Unity.
// Time, Random, PlayerPrefs, Application, Screen, Input, Debug, and components that only hold their state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine;

// one frame is 0.02 s; Engine.Frame advances the clock
public static class Time
{
    public static float time { get; internal set; }
    public static int frameCount { get; internal set; }
    /// <summary>
    /// This is fixed at 0.02 s every frame, whereas Unity reports the measured length of each
    /// frame.
    /// </summary>
    public static float deltaTime => 0.02f;
    public static float fixedDeltaTime => 0.02f;
}

// seeded, so runs repeat
public static class Random
{
    /// <summary>
    /// The generator starts from the same seed on every run, whereas Unity seeds it differently at
    /// each launch.
    /// </summary>
    static int s = 12345;
    static System.Random rng = new System.Random(s);

    public static int seed { get => s; set { s = value; rng = new System.Random(value); } }

    public static int Range(int min, int max) => min < max ? rng.Next(min, max) : min > max ? rng.Next(max + 1, min + 1) : min;
    public static float Range(float min, float max) => min + (max - min) * (float)(rng.Next(0x1000001) / (double)0x1000000);
}

// in memory; Save() writes the file named by env PLAYERPREFS (default playerprefs.txt), read back at first use
public static class PlayerPrefs
{
    static Dictionary<string, object> data;
    static string loadedFrom;
    static readonly CultureInfo inv = CultureInfo.InvariantCulture;

    static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS") is { Length: > 0 } p ? p : "playerprefs.txt";

    static Dictionary<string, object> D
    {
        get
        {
            string path = FilePath;
            if (data == null || path != loadedFrom)
                Load(path);
            return data;
        }
    }

    static void Load(string path)
    {
        data = new Dictionary<string, object>();
        loadedFrom = path;
        if (!File.Exists(path))
            return;
        foreach (var line in File.ReadAllLines(path))
        {
            var f = line.Split('\t');
            if (f.Length != 3)
                continue;
            string key = Unescape(f[1]), v = Unescape(f[2]);
            if (f[0] == "int" && int.TryParse(v, NumberStyles.Integer, inv, out int i))
                data[key] = i;
            else if (f[0] == "float" && float.TryParse(v, NumberStyles.Float, inv, out float x))
                data[key] = x;
            else if (f[0] == "string")
                data[key] = v;
        }
    }

    public static int GetInt(string key, int defaultValue = 0) => D.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => D.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
    public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    public static void SetInt(string key, int value) => D[key] = value;
    public static void SetFloat(string key, float value) => D[key] = value;
    public static void SetString(string key, string value) => D[key] = value ?? "";
    public static void DeleteAll() => D.Clear();

    /// <summary>
    /// This writes only when called, as tab-separated text in a plain file, whereas Unity also
    /// writes preferences when the application quits, which Quit here does not do.
    /// </summary>
    public static void Save()
    {
        var sb = new StringBuilder();
        foreach (var kv in D)
        {
            string type = kv.Value is int ? "int" : kv.Value is float ? "float" : "string";
            string v = kv.Value is float f ? f.ToString("R", inv) : Convert.ToString(kv.Value, inv);
            sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
        }
        File.WriteAllText(loadedFrom, sb.ToString());
    }

    static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

    static string Unescape(string s) => Regex.Unescape(s);
}

public static class Application
{
    public static bool quitRequested;

    public static int loadedLevel => Engine.sceneIndex;

    // the switch happens at the end of the current frame
    public static void LoadLevel(string name)
    {
        int i = Engine.SceneIndex(name);
        if (i >= 0)
            Engine.pendingLoad = i;
    }

    public static void LoadLevel(int index)
    {
        if (Engine.ValidScene(index))
            Engine.pendingLoad = index;
    }

    public static void OpenURL(string url) => Engine.log("OpenURL: " + url);

    public static void Quit()
    {
        // This only sets quitRequested and logs, so the process keeps running, unlike Unity, where
        // Quit ends a player build.
        quitRequested = true;
        Engine.log("Application.Quit");
    }
}

public static class Screen
{
    public static int sleepTimeout;
}

public static class SleepTimeout
{
    public const int NeverSleep = -1;
}

public enum KeyCode { None = 0, Escape = 27 }

public struct Touch
{
    public Vector2 position;
}

// set by the host
public static class Input
{
    static readonly HashSet<KeyCode> held = new();
    static Vector2[] touches = new Vector2[0];

    public static Vector3 acceleration { get; set; }
    public static int touchCount => touches.Length;

    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static Touch GetTouch(int index) => new Touch { position = touches[index] };

    public static void SetKey(KeyCode key, bool held)
    {
        if (held)
            Input.held.Add(key);
        else
            Input.held.Remove(key);
    }

    public static void SetTouches(params Vector2[] positions) => touches = (Vector2[])(positions ?? new Vector2[0]).Clone();
}

public static class Debug
{
    public static void Log(object message) => Engine.log(message?.ToString() ?? "Null");
    public static void LogError(object message) => Engine.log("Error: " + message);
}

public class Sprite : Object { }

public class AudioClip : Object { }

public class AudioSource : Behaviour
{
    float vol = 1;
    public AudioClip clip;

    public bool isPlaying { get; private set; }
    public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
    /// <summary>
    /// This only sets isPlaying, so no sound plays, and the flag never clears by itself when a clip
    /// would have ended.
    /// </summary>
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
}

public class Animator : Behaviour
{
    readonly Dictionary<string, float> floats = new();

    public void SetFloat(string name, float value) => floats[name] = value;
    public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
}

public class Camera : Behaviour { }

public class Renderer : Component
{
    public bool enabled = true;
}

public class MeshRenderer : Renderer { }
