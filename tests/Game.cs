using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game as the host runs it: its scenes, its typed commands, what it prints.
static class Game
{
    /// <summary>
    /// All tests share this log and other static state, which is why test parallelization is turned
    /// off.
    /// </summary>
    public static readonly List<string> log = new List<string>();

    // a new start in the scene with these saved values and nothing else
    public static void start(string scene, params (string key, object value)[] prefs)
    {
        // PlayerPrefs is pointed at a temp file before anything in prefs is read or cleared.
        Environment.SetEnvironmentVariable("PLAYERPREFS", Path.Combine(Path.GetTempPath(), "busracer-tests.txt"));
        Scenes.register();
        // Prefs are cleared first, so only the values given here exist.
        PlayerPrefs.DeleteAll();
        foreach (var (key, value) in prefs)
        {
            // A float is saved as a float. Anything else is cast to int and throws if it is not
            // one.
            if (value is float f)
                PlayerPrefs.SetFloat(key, f);
            else
                PlayerPrefs.SetInt(key, (int)value);
        }
        Application.quitRequested = false;
        // A fixed seed makes traffic and random missions repeat from run to run.
        UnityEngine.Random.seed = 1;
        Input.acceleration = Vector3.zero;
        Input.SetTouches();
        // The log is cleared and hooked before the scene loads, so the load's own output is
        // captured.
        log.Clear();
        Engine.log = log.Add;
        Commands.load(scene);
    }

    // Level1 with the welcome bonus taken, the run started and the bus past the first stop
    public static void drive(params (string key, object value)[] prefs)
    {
        // oneTimeBonus is added last, so a caller's value for it is always overwritten with 1.
        var all = new List<(string, object)>(prefs) { ("oneTimeBonus", 1) };
        start("Level1", all.ToArray());
        // The one-second wait gets the bus moving past the first stop.
        run("click StartButton", "wait 1");
    }

    public static void run(params string[] commands)
    {
        foreach (var c in commands)
            Commands.execute(c);
    }

    public static GameManager gm => GameManager.ins;
    public static Transform bus => GameManager.ins.getBus();
    public static bool shown(string name) => GameObject.Find(name) != null;
    public static string text(string name) => GameObject.Find(name).GetComponent<Text>().text;
    public static int number(string name) => int.Parse(text(name));
    public static bool lit(string name) => GameObject.Find(name).GetComponent<MeshRenderer>().enabled;
    public static bool playing(string name) => GameObject.Find(name).GetComponent<AudioSource>().isPlaying;
    public static Transform find(string name) => GameObject.Find(name).transform;

    // three crashes two seconds apart: a full damage bar fails the run, and its score window shows
    public static void wreck()
    {
        crash();
        // Waits are two seconds because damage counts only once in two seconds. The final 1.1 s
        // lets the score window appear.
        run("wait 2");
        crash();
        run("wait 2");
        crash();
        run("wait 1.1");
    }

    // a car put just ahead of the bus: the bus runs into it, then the car is gone far ahead
    public static void crash()
    {
        var car = find("Car(Clone)");
        car.position = bus.position + new Vector3(0, 0, 8);
        run("wait 0.1");
        // Moving the car far ahead frees the road, so the same car can cause the next crash.
        car.position += new Vector3(0, 0, 500);
        run("wait 0.1");
    }

    // paused at cruise speed 15 m before a stop, the bus rolls to a halt on it
    public static void stopAt(float z)
    {
        // The bus is put in the x 10 lane, 15 before the stop. The 12-second wait also covers any
        // loading.
        bus.position = new Vector3(10, 0, z - 15);
        run("click PauseButton", "wait 12");
    }

    // serves BusStop1 before the run, then BusStop2 and BusStop3 of level 1
    public static void completeLevel(params (string key, object value)[] prefs)
    {
        drive(prefs);
        run("click DoorButton");
        // Level 1's stops are at z 0, 1000 and 2000.
        stopAt(0);
        run("click ResumeButton");
        stopAt(1000);
        run("click ResumeButton");
        stopAt(2000);
    }
}
