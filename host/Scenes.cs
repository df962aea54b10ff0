// Stand-in for the Unity player: builds the scenes in code (as the Unity scene files would hold them).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds every scene's objects and components in code, and wires the UI controls into Commands so
/// typed commands can reach them.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Root of the current scene's UI. begin() replaces it on every scene build, and Commands
    /// compares it before and after a frame to notice a load.
    /// </summary>
    public static Transform canvas;

    /// <summary>
    /// Makes register idempotent, so the prefabs and scene table are built only once.
    /// </summary>
    static bool registered;
    /// <summary>
    /// Prefabs built once in register and shared by every build of a level scene.
    /// </summary>
    static Transform[] roads, buses, cars;
    static Transform passenger;

    static GameManager gm
    {
        get { return GameManager.ins; }
    }

    /// <summary>
    /// Must run before any scene loads. Level2 and Level3 use the same builder as Level1, so all
    /// three scenes hold the same objects.
    /// </summary>
    public static void register()
    {
        if (registered)
            return;
        registered = true;

        Text.onTextChanged = Commands.textChanged;
        Engine.AddScene("MainMenu", mainMenu);
        Engine.AddScene("VehicleSelect", vehicleSelect);
        Engine.AddScene("LevelSelect", levelSelect);
        Engine.AddScene("Level1", level1);
        Engine.AddScene("Level2", level1);
        Engine.AddScene("Level3", level1);

        passenger = prefab(() => walker("Passenger", null, 0, 0, 0, false));
        // Nine road prefabs named Road1 to Road9. Each lambda gets its own i as a Select
        // parameter.
        roads = Enumerable.Range(0, 9).Select(i => prefab(() => road(i))).ToArray();
        var car = prefab(makeCar);
        // Twenty references to one car prefab.
        cars = Enumerable.Repeat(car, 20).ToArray();
        // Trailer body for the articulated bus: an 8-long box tagged BusTrailer with a kinematic
        // Rigidbody.
        var rear = prefab(() =>
        {
            var r = box(node("RearBody"), 0, 0, 0, 3, 3, 8, false);
            r.tag = "BusTrailer";
            r.AddComponent<Rigidbody>().isKinematic = true;
            return r;
        });
        // Index 0 is the plain bus and index 1 the articulated one. This order is the order of
        // GameManager.buses.
        buses = new[] { prefab(() => bus("Bus", null)), prefab(() => bus("ArticulatedBus", rear)) };
    }

    static Transform prefab(Func<GameObject> make)
    {
        return Engine.MakePrefab(make).transform;
    }

    // ---- helpers

    static GameObject node(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
    {
        var g = new GameObject(name);
        // Parenting with worldPositionStays false means the x, y, z that follow are local offsets
        // from the parent.
        if (parent != null)
            g.transform.SetParent(parent.transform, false);
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    static GameObject box(GameObject g, float x, float y, float z, float sx, float sy, float sz, bool trigger)
    {
        var c = g.AddComponent<BoxCollider>();
        c.center = new Vector3(x, y, z);
        c.size = new Vector3(sx, sy, sz);
        c.isTrigger = trigger;
        return g;
    }

    /// <summary>
    /// Each scene builder calls this first. It clears the control registry so only the new scene's
    /// controls are addressable, and makes a fresh Canvas that becomes Scenes.canvas.
    /// </summary>
    static Transform begin()
    {
        Commands.clear();
        canvas = ui("Canvas", null).transform;
        return canvas;
    }

    static GameObject ui(string name, Transform parent)
    {
        var g = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            g.transform.SetParent(parent, false);
        return g;
    }

    static Image img(string name, Transform parent)
    {
        return ui(name, parent).AddComponent<Image>();
    }

    static Text text(string name, Transform parent)
    {
        return ui(name, parent).AddComponent<Text>();
    }

    /// <summary>
    /// An Image with a Button whose onClick calls click. It is registered under its name for the
    /// click command and for screen's Button label, and a later control with the same name replaces
    /// it.
    /// </summary>
    static Button button(string name, Transform parent, Action click)
    {
        var b = img(name, parent).gameObject.AddComponent<Button>();
        b.onClick.AddListener(() => click());
        Commands.add(name, b.gameObject);
        return b;
    }

    /// <summary>
    /// A registered Image with press, release and optional drag actions but no Button. click
    /// reports that it is not a button, while screen still lists it as Button.
    /// </summary>
    static GameObject pad(string name, Transform parent, Action press, Action release, Action drag = null)
    {
        var g = img(name, parent).gameObject;
        Commands.add(name, g, press, release, drag);
        return g;
    }

    static Toggle toggle(string name, Transform parent, ToggleGroup group)
    {
        var t = img(name, parent).gameObject.AddComponent<Toggle>();
        t.group = group;
        Commands.add(name, t.gameObject);
        return t;
    }

    /// <summary>
    /// Adds T on a new UI object plus a child Image named by replacing "Window" with "Background",
    /// so "PauseWindow" gets "PauseBackground". That background is returned through bg so the
    /// window's children go under it.
    /// </summary>
    static T window<T>(string name, Transform parent, out Transform bg) where T : Component
    {
        var w = ui(name, parent).AddComponent<T>();
        bg = img(name.Replace("Window", "Background"), w.transform).transform;
        return w;
    }

    // ---- prefabs

    static GameObject road(int i)
    {
        var r = node("Road" + (i + 1));
        r.AddComponent<RoadManager>();
        node("EndPoint", r, 0, 0, 500);
        // Only Road1, Road4 and Road7 (i = 0, 3, 6) get a speed limit and a traffic light. The
        // others hold just an EndPoint 500 units ahead.
        if (i % 3 != 0)
            return r;
        // Trigger 150 units along the road that carries a speed limit of 60.
        box(node("SpeedLimit", r, 0, 0, 150), 0, 0, 0, 50, 10, 4, true).AddComponent<SpeedLimitManager>().maxSpeed = 60;
        // Light 300 units along the road, with 10-second green and red phases.
        var l = node("TrafficLight", r, 0, 0, 300);
        var t = l.AddComponent<TrafficLightsEU>();
        t.greenTime = 10;
        t.redTime = 10;
        t.redLight = node("RedLight", l, 0, 6, 0).AddComponent<MeshRenderer>();
        t.greenLight = node("GreenLight", l, 0, 5, 0).AddComponent<MeshRenderer>();
        // A 44 by 10 by 24 trigger around the light's base, holding the LightViolation check.
        var v = box(node("LightViolation", l), 0, 0, 0, 44, 10, 24, true);
        v.AddComponent<LightViolation>();
        // The Front marker sits 60 units to the side and is turned 180 degrees about y.
        node("Front", v, -60, 0, -4).transform.localEulerAngles = new Vector3(0, 180, 0);
        return r;
    }

    static GameObject makeCar()
    {
        // Kinematic car with no waypoints. Its FrontTrigger box is centred 6 ahead and 6 long, so
        // it covers z from 3 to 9.
        var c = box(node("Car"), 0, 0, 0, 2.5f, 2, 5, false);
        c.AddComponent<AIMove>().wayPoints = new Transform[0];
        c.AddComponent<AICollision>();
        c.AddComponent<Rigidbody>().isKinematic = true;
        box(node("FrontTrigger", c), 0, 0, 6, 2.5f, 2, 6, true);
        return c;
    }

    /// <summary>
    /// Names ending in "L" or "L2" are placed on the left at x -1.4 and the rest on the right at
    /// 1.4, so ReverseLampL goes left.
    /// </summary>
    static readonly string[] lamps = { "BrakeLampL", "BrakeLampR", "SignalLampL", "SignalLampR", "BrakeLampL2", "BrakeLampR2", "SignalLampL2", "SignalLampR2", "ReverseLampL", "ReverseLampR" };

    static GameObject bus(string name, Transform rear)
    {
        var b = node(name);
        var rb = b.AddComponent<Rigidbody>();
        // BusStopManager finds the doors by the path body_main/Doors, so these names must stay as
        // they are.
        var doors = node("Doors", node("body_main", b), 1.5f, 0, 3).AddComponent<BusDoors>();
        doors.doorPivot1 = node("DoorPivot1", doors.gameObject, 0, 0, -0.5f).transform;
        doors.doorPivot2 = node("DoorPivot2", doors.gameObject, 0, 0, 0.5f).transform;
        var bl = node("Blinkers", b);
        foreach (var l in lamps)
            node(l, bl, l.EndsWith("L") || l.EndsWith("L2") ? -1.4f : 1.4f, 1, -6).AddComponent<MeshRenderer>();
        node("Com", b, 0, 1, 0);
        // Both body colliders are tagged PlayerBus.
        box(node("bodyMain", b), 0, 0, 0, 3, 3, 12, false).tag = "PlayerBus";
        box(node("bodyFront", b, 0, 0, 5.5f), 0, 0, 0, 3, 3, 1, false).tag = "PlayerBus";
        b.AddComponent<BusController>().cameras = new[]
        {
            node("RearCamera", b, 0, 6, -15).AddComponent<Camera>(),
            node("RearTopcamera", b, 0, 10, -18).AddComponent<Camera>(),
            node("DriverFrontPos", b, 0, 2, 5).AddComponent<Camera>()
        };
        node("FrontWheelL", b, -1.3f, 0, 4);
        node("FrontWheelR", b, 1.3f, 0, 4);
        // Only the articulated bus gets ArticulatedBus, with its trailer prefab and an attach
        // point 9 units behind.
        if (rear != null)
        {
            var a = b.AddComponent<ArticulatedBus>();
            a.rb = rb;
            a.rearBodyPrefab = rear;
            a.rearBodyPosition = node("RearBodyPosition", b, 0, 0, -9).transform;
        }
        return b;
    }

    static GameObject walker(string name, GameObject parent, float x, float y, float z, bool walking)
    {
        var p = node(name, parent, x, y, z);
        p.AddComponent<Animator>();
        p.AddComponent<PassengerController>().startWalking = walking;
        return p;
    }

    // ---- scenes

    static void mainMenu()
    {
        var c = begin();
        var m = c.gameObject.AddComponent<MainMenuManager>();
        m.loadingImage = img("Loading", c);
        button("Play", c, () => m.levelSelect());
        button("Reset", c, () => m.resetGame());
        button("Rate", c, () => m.rateGame());
        button("Like", c, () => m.facebookLike());
    }

    static void vehicleSelect()
    {
        var c = begin();
        var m = c.gameObject.AddComponent<VehicleSelectManager>();
        button("Vehicle_0", c, () => m.selectVehicle(0));
        button("Vehicle_1", c, () => m.selectVehicle(1));
    }

    static void levelSelect()
    {
        var c = begin();
        var m = c.gameObject.AddComponent<LevelSelectManager>();
        // n copies the loop variable so each level button's lambda keeps its own level number. A
        // lambda using i would read the shared variable.
        for (int i = 1; i <= 3; i++)
        {
            int n = i;
            var lb = button("Level_" + n, c, () => m.loadMap1Level(n)).gameObject.AddComponent<LevelButton>();
            lb.image = img("LevelImage_" + n, lb.transform);
            lb.lockedImage = img("Locked_" + n, lb.transform);
            lb.text = text("TopScore_" + n, lb.transform);
        }
        m.randomMissionButton = button("RandomMission", c, () => m.loadRandomMission());
        button("FreeDriving", c, () => m.loadFreeDriving());
        button("Back", c, () => m.loadVehicleSelect());
        m.loadingImage = img("Loading", c);
    }

    static void level1()
    {
        var c = begin();
        // The level's start position, 10 units along x.
        node("StartPoint_1", null, 10, 0, 0);
        var lm = node("LevelManager").AddComponent<LevelManager>();
        var irm = node("InfiniteRoadManager").AddComponent<InfiniteRoadManager>();
        irm.roadPrefabs = roads;
        irm.carPrefabs = cars;

        // HUD
        text("Speed", c).gameObject.AddComponent<SpeedManager>();
        text("Score", c).gameObject.AddComponent<ScoreText>();
        text("Money", c).gameObject.AddComponent<MoneyText>();
        text("DistanceText", c).gameObject.AddComponent<DistanceText>();
        text("BusStopsText", c).gameObject.AddComponent<BusStopsText>();
        text("SpeedBonus", c).gameObject.AddComponent<SpeedBonusText>();
        // The warning manager drives both its own Text and a separate feedback Text.
        var wt = text("WarningText", c);
        var wm = wt.gameObject.AddComponent<WarningTextManager>();
        wm.warningText = wt;
        wm.feedbackText = text("FeedbackText", c);
        var lt = img("LoadingText", c);
        lt.gameObject.AddComponent<LoadingText>();
        text("Text", lt.transform);
        img("DamageBar", c);
        // The minimap's RawImage is handed to MiniMapManager further down.
        var mini = ui("MiniMap", c).AddComponent<RawImage>();

        // controls
        pad("Gas", c, () => gm.startAccel(), () => gm.stopAccel()).AddComponent<AudioSource>();
        pad("Brake", c, () => gm.startBrake(), () => gm.stopBrake()).AddComponent<AudioSource>();
        // Both steering pads release through stopSteer.
        pad("SteerLeft", c, () => gm.steerLeft(), () => gm.stopSteer());
        pad("SteerRight", c, () => gm.steerRight(), () => gm.stopSteer());
        // The only pad with a drag action. Its image is also given to SteeringWheelManager.
        var wheel = pad("SteeringWheel", c, () => gm.OnSteeringWheelStartSteer(), () => gm.OnSteeringWheelEnd(), () => gm.OnSteeringWheelSteer()).GetComponent<Image>();
        wheel.rectTransform.position = new Vector3(1100, 150, 0);
        wheel.rectTransform.sizeDelta = new Vector2(150, 150);
        c.gameObject.AddComponent<SteeringWheelManager>().steeringWheelImage = wheel;
        pad("LookLeft", c, () => gm.lookLeft(true), () => gm.lookLeft(false));
        pad("LookRight", c, () => gm.lookRight(true), () => gm.lookRight(false));
        // Declared before assignment so the pad's lambdas can refer to the Horn added on the same
        // line. They read it only when pressed, after it is set.
        Horn horn = null;
        horn = pad("Horn", c, () => horn.startHorn(), () => horn.stopHorn()).AddComponent<Horn>();
        horn.gameObject.AddComponent<AudioSource>();
        button("DoorButton", c, () => gm.toggleDoors());
        button("DoorOpen", c, () => gm.openDoors());
        button("DoorClose", c, () => gm.closeDoors());
        button("GearForward", c, () => gm.gearForward());
        button("GearBackward", c, () => gm.gearBackward());
        button("LeftSignalButton", c, () => gm.startLeftSignal());
        button("RightSignalButton", c, () => gm.startRightSignal());
        button("NextCamera", c, () => gm.nextCamera());
        button("MiniMapButton", c, () => gm.toggleMinimap());
        button("PauseButton", c, () => gm.pauseGame(true));
        button("SettingsButton", c, () => gm.showSettingsWindow(true));

        // windows
        Transform t;
        var sw = window<StartupWindow>("StartupWindow", c, out t);
        sw.windowBackground = t.GetComponent<Image>();
        sw.levelImage = img("LevelImage", t);
        sw.titleText = text("StartupTitle", t);
        sw.levelText = text("LevelText", t);
        sw.acceptButton = button("StartButton", t, () => gm.startGame());

        var pw = window<PauseWindow>("PauseWindow", c, out t);
        pw.windowBackground = t.GetComponent<Image>();
        pw.resumeButton = button("ResumeButton", t, () => gm.restorePreviousState());
        pw.restartButton = button("RestartButton", t, () => gm.restartLevel());
        pw.backButton = button("BackButton", t, () => gm.loadLevelSelect());
        button("NextLevel", t, () => gm.nextLevel());
        // Reloads the level GameManager reports as current.
        button("LoadLevel", t, () => gm.loadLevel(gm.getCurrentLevel()));
        button("Like", t, () => gm.facebookLike());

        var st = window<SettingsWindow>("SettingsWindow", c, out t);
        st.windowBackground = t.GetComponent<Image>();
        var group = ui("SteeringGroup", t).AddComponent<ToggleGroup>();
        st.tiltToggle = toggle("TiltToggle", t, group);
        st.buttonToggle = toggle("ButtonsToggle", t, group);
        st.steeringWheelToggle = toggle("WheelToggle", t, group);
        st.steeringSensitivityText = text("SensitivityText", t);
        // Range 0.1 to 3, starting at 1. It is registered by hand because it is not made through
        // button or toggle, so "slide SensitivitySlider 2" can reach it.
        var slider = st.steeringSensitivitySlider = ui("SensitivitySlider", t).AddComponent<Slider>();
        slider.minValue = 0.1f;
        slider.maxValue = 3;
        slider.value = 1;
        Commands.add(slider.name, slider.gameObject);
        st.acceptButton = button("ApplyButton", t, () => st.applySettings());
        button("ResetButton", t, () => st.resetSteeringSensitivity());

        var su = window<SuccessWindow>("SuccessWindow", c, out t);
        su.windowBackground = t.GetComponent<Image>();
        su.titleText = text("SuccessTitle", t);
        su.windowText = text("SuccessText", t);
        su.detailText = text("SuccessDetail", t);
        su.totalMoneyText = text("TotalMoney", t);
        su.totalXPText = text("TotalXP", t);
        su.timeBonusText = text("TimeBonus", t);
        su.moneyFeeText = text("MoneyFee", t);
        su.xpFeeText = text("XPFee", t);
        su.damageCostText = text("DamageCost", t);
        su.balanceText = text("Balance", t);
        su.nextButton = button("NextButton", t, () => gm.nextLevelSameMap());
        su.restartButton = button("SuccessRestart", t, () => gm.restartLevel());
        su.backButton = button("SuccessBack", t, () => gm.loadLevelSelect());
        su.oneHourPlayBonusButton = button("OneHourBonus", t, () => gm.getOneHourMoneyBonus());
        su.twentyMinutePlayBonusButton = button("TwentyMinuteBonus", t, () => gm.getTwentyMinuteMoneyBonus());
        su.rateButton = button("RateButton", t, () => gm.rateGame());
        // This loading image sits on the canvas, not in the success window.
        su.loadingImage = img("Loading", c);

        var bw = window<BonusWindow>("BonusWindow", c, out t);
        bw.windowBackground = t.GetComponent<Image>();
        bw.text = text("BonusText", t);
        bw.oneTimeBonusButton = button("GetBonus", t, () => gm.getOneTimeBonus());
        bw.acceptButton = button("NoThanks", t, () => bw.dontShowBonusAgain());

        var fw = window<FeedbackWindow>("FeedbackWindow", c, out t);
        fw.windowBackground = t.GetComponent<Image>();
        fw.text = text("FeedbackMessage", t);
        // The OK button reaches its window through the static FeedbackWindow.ins rather than the
        // local fw.
        fw.acceptButton = button("FeedbackOk", t, () => FeedbackWindow.ins.show(false));

        // the game
        var g = node("GameManager");
        g.AddComponent<AudioSource>();
        var m = g.AddComponent<GameManager>();
        m.buses = buses;
        m.turnSignal = new AudioClip();
        m.busStopPointer = node("BusStopPointer").transform;
        // Minimap markers are placed high above the scene, at y 825 and 820.
        node("MiniMapPlayerBus", null, 10, 825, 0);
        node("MiniMapBusStop", null, 10, 820, 0);
        node("MiniMapManager").AddComponent<MiniMapManager>().miniMapImage = mini;

        // Index 0 is left empty so stops[n] is BusStop n. BusStop n sits at z 1000*(n-1), so
        // BusStop4 is at 3000.
        var stops = new Transform[77];
        for (int n = 1; n <= 76; n++)
        {
            var s = node("BusStop" + n, null, 10, 0, 1000 * (n - 1));
            var bm = s.AddComponent<BusStopManager>();
            var ps = node("ParkingSpots", s);
            // Two trigger spots 6 apart, under the ParkingSpots child that BusStopManager looks up
            // by name.
            box(node("ParkingSpot1", ps, 0, 0, -3), 0, 0, 0, 6, 4, 4, true).AddComponent<ParkingSpotDedector>();
            box(node("ParkingSpot2", ps, 0, 0, 3), 0, 0, 0, 6, 4, 4, true).AddComponent<ParkingSpotDedector>();
            // Three waiting passengers per stop, 6 to the side at z -2, 0 and 2 relative to the
            // stop.
            bm.passengers = new[] { -2, 0, 2 }.Select(z => walker("Passenger", s, 6, 0, z, false).transform).ToArray();
            bm.passengerPrefab = passenger;
            stops[n] = s.transform;
        }
        walker("Walker1", null, 40, 0, 20, true);
        walker("Walker2", null, 40, 0, 60, true);
        walker("Walker3", null, -20, 0, 120, true).transform.eulerAngles = new Vector3(0, 180, 0);
        node("Plane", null, 10, 150, -300).AddComponent<AIPlane>();

        lm.levelCount = 3;
        // The levels use stops {1,2,3}, {1,3,5} and {1,4,7}, which are 1000, 2000 and 3000 units
        // apart, matching the 1, 2 and 3 km in the level strings.
        lm.levelBusStops = new[] { new[] { 1, 2, 3 }, new[] { 1, 3, 5 }, new[] { 1, 4, 7 } }
            .Select(l => new LevelBusStops { busStops = l.Select(n => stops[n]).ToArray() }).ToArray();
        lm.levelStrings = new[]
        {
            "Level 1: serve three bus stops, 1 km apart, within 5 minutes.",
            "Level 2: serve three bus stops, 2 km apart, within 400 seconds.",
            "Level 3: serve three bus stops, 3 km apart, within 500 seconds."
        };
        // 300, 400 and 500 seconds, matching the level strings.
        lm.levelTime = new float[] { 300, 400, 500 };
        lm.levelImages = new[] { new Sprite(), new Sprite(), new Sprite() };
    }
}
