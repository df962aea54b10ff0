/*
 * Checks driving through the Game helper, which starts a level, runs input commands such as press,
 * click, tilt, drag and wait, and exposes the bus, the GameManager, texts, lamps, sounds and a log
 * of shown messages. Each test begins with its own start or drive, often with tuples that preset
 * saved values. The tests cover speed, steering and road limits, traffic and overtaking, damage
 * and failure, fines, ads, cameras, the minimap, pausing, settings, the articulated bus and level
 * loading.
 */
using UnityEngine;
using Xunit;

public class DrivingTests
{
    [Fact]
    public void theStartupWindowShowsTheLevelAndStartBeginsTheRun()
    {
        // The preset currentLevel decides the level number shown in the startup window, even
        // though the scene is Level1.
        Game.start("Level1", ("oneTimeBonus", 1), ("currentLevel", 3));
        Assert.StartsWith("Level 3", Game.text("LevelText"));
        Assert.Equal(GameManager.State.StartupWindow, Game.gm.state);
        Game.run("click StartButton");
        Assert.False(Game.shown("StartButton"));
        Assert.Equal(GameManager.State.Running, Game.gm.state);
        // Starting the run also shows a banner ad, found by its prefix in the log.
        Assert.Contains(Game.log, l => l.StartsWith("Ad: banner shown"));
    }

    [Fact]
    public void roadPiecesAreRecycledAheadOfTheBus()
    {
        Game.drive();
        // Road1 starts at z 0 and has been moved to 1500 by 45 s, ahead of Road2 at 500, so pieces
        // leapfrog instead of new road being made.
        Assert.Equal(0, Game.find("Road1(Clone)").position.z, 1);
        Game.run("wait 45");
        Assert.Equal(1500, Game.find("Road1(Clone)").position.z, 1);
        Assert.Equal(500, Game.find("Road2(Clone)").position.z, 1);
    }

    [Fact]
    public void carsDriveInLanesSlowDownBehindTheBusAndAreMovedAheadWhenLeftBehind()
    {
        Game.drive();
        var car = Game.find("Car(Clone)");
        var ai = car.GetComponent<AIMove>();
        // A car placed 20 behind the bus at speed 40 must brake to under 36 and then follow 10 to
        // 20 behind while staying between x -10 and 30.
        ai.speed = 40;
        car.position = new Vector3(Game.bus.position.x, 1.3f, Game.bus.position.z - 20);
        Game.run("wait 1.5");
        Assert.True(ai.speed < 36);
        Assert.InRange(Game.bus.position.z - car.position.z, 10, 20);
        Assert.InRange(car.position.x, -10, 30);
        // A car left 150 behind must be moved more than 290 ahead of the bus within 1.1 s.
        car.position = new Vector3(car.position.x, 1.3f, Game.bus.position.z - 150);
        Game.run("wait 1.1");
        Assert.True(car.position.z > Game.bus.position.z + 290);
    }

    [Fact]
    public void closeOvertakesAtSpeedGiveCombosThatResetAfterTwoSeconds()
    {
        Game.drive();
        // Four seconds of gas build up speed first, since combos count only close passes made at
        // speed.
        Game.run("press Gas", "wait 4");
        var car = Game.find("Car(Clone)");
        var ai = car.GetComponent<AIMove>();
        int score = Game.gm.score, money = Game.gm.money;
        // Each pass puts the car 5 to the side and 1 behind the bus: two passes 0.3 s apart give
        // +100 and then Combo 2X / +200, and a pass after a 2.5 s gap drops back to +100.
        foreach (var (wait, feedback) in new[] { ("wait 0.3", "FeedbackText: +100"), ("wait 0.3", "FeedbackText: Combo 2X / +200"), ("wait 2.5", "FeedbackText: +100") })
        {
            Game.run(wait);
            ai.setCloseDrive(false);
            car.position = Game.bus.position + new Vector3(5, 1.3f, -1);
            Game.run("wait 0.2");
            Assert.Equal(feedback, Game.log.FindLast(l => l.StartsWith("FeedbackText: +") || l.StartsWith("FeedbackText: Combo")));
        }
        // The three passes add 100 + 200 + 100, so the score must rise by at least 400.
        Assert.True(Game.gm.score >= score + 400);
        Assert.True(Game.gm.money >= money + 8);
    }

    [Fact]
    public void gasSpeedsUpAndBrakeSlowsDownWithLampsAndSounds()
    {
        Game.drive();
        // The run starts at a speed reading of 30; gas lifts it past 70 in 2 s, coasting brings it
        // to 50 to 65 within 1 s, and braking takes it under 40 within 0.5 s.
        Assert.Equal(30, Game.number("Speed"));
        Game.run("press Gas", "wait 2");
        Assert.True(Game.number("Speed") > 70);
        Assert.True(Game.playing("Gas"));
        Game.run("release Gas", "wait 1");
        Assert.InRange(Game.number("Speed"), 50, 65);
        Game.run("press Brake", "wait 0.5");
        Assert.True(Game.number("Speed") < 40);
        Assert.True(Game.lit("BrakeLampL"));
        Assert.True(Game.playing("Brake"));
        Game.run("release Brake");
        // Releasing the brake turns off all the brake lamps, checked here on another one than
        // before.
        Assert.False(Game.lit("BrakeLampR2"));
    }

    [Fact]
    public void theBusSteersByTiltByButtonsAndByTheSteeringWheel()
    {
        Game.drive();
        // In the default tilt mode the steering buttons are hidden, and a right tilt moves the bus
        // right of x 12.
        Assert.False(Game.shown("SteerLeft"));
        Game.run("tilt 0.5", "wait 0.5");
        Assert.True(Game.bus.position.x > 12);
        // Mode 1 steers with buttons and mode 2 with the steering wheel; each drive restarts the
        // run, so both moves start from the same place.
        Game.drive(("SteeringControl", 1));
        Game.run("press SteerLeft", "wait 0.5", "release SteerLeft");
        Assert.True(Game.bus.position.x < 9.5f);
        Game.drive(("SteeringControl", 2));
        // The drag points lie 80 from (1100, 150) at its right, top, left and bottom, a
        // three-quarter turn that must steer the bus left.
        Game.run("press SteeringWheel 1180 150", "drag SteeringWheel 1100 230", "drag SteeringWheel 1020 150", "drag SteeringWheel 1100 70", "wait 0.5");
        Assert.True(Game.bus.position.x < 9.5f);
        Game.run("release SteeringWheel", "wait 1");
        // Once let go, the wheel returns so that steer is back to 0 within 1 s.
        Assert.Equal(0, Game.gm.steer, 2);
    }

    [Fact]
    public void theBusIsHeldInsideTheRoad()
    {
        Game.drive();
        Game.run("tilt 0.5", "wait 3");
        // Long tilts each way must end with the bus held between 30 and 32 on the right and
        // between -12 and -10 on the left.
        Assert.InRange(Game.bus.position.x, 30, 32);
        Game.run("tilt -0.5", "wait 10");
        Assert.InRange(Game.bus.position.x, -12, -10);
    }

    [Fact]
    public void distanceScoreAndMoneyGrowAndSpeedGivesABonus()
    {
        Game.drive();
        Game.run("wait 20");
        // Twenty seconds at the starting speed read as 0.19 to 0.22 in the distance text, which
        // must parse as a plain number.
        Assert.InRange(float.Parse(Game.text("DistanceText")), 0.19f, 0.22f);
        Assert.True(Game.number("Score") >= 2);
        Assert.True(Game.gm.money + Game.gm.trafficViolationMoney >= 1);
        Assert.DoesNotContain("SpeedBonus: Speed Bonus", Game.log);
        Game.run("press Gas", "wait 5");
        // The speed bonus appears only after five seconds of gas, not at the starting speed.
        Assert.Contains("SpeedBonus: Speed Bonus", Game.log);
    }

    [Fact]
    public void aCrashDamagesTheBusAndAFullBarEndsTheRunWithTheScoreWindow()
    {
        Game.drive();
        Game.run("wait 5");
        Game.crash();
        Assert.Contains("WarningText: Crash!", Game.log);
        // One crash costs 30 XP and shrinks the damage bar to a width of 70.
        Assert.Equal(70, Game.find("DamageBar").GetComponent<RectTransform>().sizeDelta.x);
        Assert.Equal(-30, Game.gm.xp);
        Game.run("wait 2");
        Game.crash();
        Game.run("wait 2");
        Game.crash();
        // Three crashes 2 s apart each count, so the third fails the run.
        Assert.Equal(GameManager.State.Failed, Game.gm.state);
        Game.run("wait 1");
        Assert.Equal(0, Game.find("Car(Clone)").GetComponent<AIMove>().getSpeed());
        Assert.Equal("Score: " + Game.gm.score, Game.text("SuccessTitle"));
        Assert.StartsWith("Distance: 0.", Game.text("TimeBonus"));
        Assert.Equal(Game.gm.travelDistance, PlayerPrefs.GetFloat("totalDistanceTraveled"));
        // After failure the AI cars stop, the score window shows the score and distance, the
        // distance is saved, and XP is down 90 from three crashes.
        Assert.Equal(-90, PlayerPrefs.GetInt("xp"));
    }

    [Fact]
    public void damageCountsOnceInTwoSecondsAndNotInFreeDriving()
    {
        Game.drive();
        Game.crash();
        Game.run("wait 1");
        Game.crash();
        // A second crash 1 s after the first adds nothing, which leaves one hit of 35.
        Assert.Equal(35, Game.gm.damage);
        Game.drive(("freeDriving", 1));
        Game.crash();
        // Free driving takes no damage at all.
        Assert.Equal(0, Game.gm.damage);
    }

    [Fact]
    public void aNewTopScoreAndTopDistanceAreSavedAndShown()
    {
        // The top score preset is 0 and the top distance preset is 10, so any real run beats both.
        Game.drive(("topScore1", 0), ("topTravelDistance1", 10f));
        Game.run("wait 10");
        Game.wreck();
        Assert.Equal("New Top Score!", Game.text("SuccessDetail"));
        Assert.EndsWith("NEW TOP DISTANCE!", Game.text("TimeBonus"));
        Assert.Equal(Game.gm.score, PlayerPrefs.GetInt("topScore1"));
        Assert.True(PlayerPrefs.GetFloat("topTravelDistance1") > 100);
        Game.start("LevelSelect");
        // The level select screen shows the saved top score on two lines.
        Assert.Equal("Top Score\n" + PlayerPrefs.GetInt("topScore1"), Game.text("TopScore_1"));
    }

    [Fact]
    public void theInterstitialShowsAtEveryThirdEnd()
    {
        foreach (var (ends, shown) in new[] { (0, false), (2, true) })
        {
            Game.drive(("fullScreenAds", ends));
            Game.wreck();
            // The counter goes from 0 to 1 without an ad, and from 2 the ad shows and the counter
            // resets to 0, so every third end shows the ad.
            Assert.Equal(shown, Game.log.Contains("Ad: interstitial shown"));
            Assert.Equal(shown ? 0 : 1, PlayerPrefs.GetInt("fullScreenAds"));
        }
    }

    [Fact]
    public void gearsLightTheReverseLamps()
    {
        Game.drive();
        Game.run("click GearBackward");
        Assert.True(Game.lit("ReverseLampL"));
        // Reverse gear reads -1 and lights the reverse lamps, and forward gear turns them off.
        Assert.Equal(-1, Game.gm.getGear());
        Game.run("click GearForward");
        Assert.False(Game.lit("ReverseLampR"));
    }

    [Fact]
    public void signalsBlinkAndAreCancelledAfterATurn()
    {
        Game.drive();
        Game.run("click LeftSignalButton");
        // The signal ticks through the GameManager's own audio source; its lamp is lit at 0.4 s
        // and dark by 0.75 s.
        Assert.True(Game.playing("GameManager"));
        Game.run("wait 0.4");
        Assert.True(Game.lit("SignalLampL"));
        Game.run("wait 0.35");
        Assert.False(Game.lit("SignalLampL2"));
        // A left turn followed by straightening cancels the signal: the lamp stays dark and the
        // tick stops.
        Game.run("tilt -0.5", "wait 0.5", "tilt 0", "wait 0.2");
        Assert.False(Game.lit("SignalLampL"));
        Game.run("wait 0.4");
        Assert.False(Game.lit("SignalLampL"));
        Assert.False(Game.playing("GameManager"));
    }

    [Fact]
    public void nextCameraSwitchesAndLookTurnsTheCamera()
    {
        Game.drive();
        Game.run("click NextCamera");
        // NextCamera moves from RearCamera to RearTopcamera, as BusController.Next enables one
        // camera at a time.
        Assert.True(Game.find("RearTopcamera").GetComponent<Camera>().enabled);
        Assert.False(Game.find("RearCamera").GetComponent<Camera>().enabled);
        Game.run("press LookLeft", "wait 1");
        // Looking left for 1 s turns the camera 10 to 60 degrees left (300 to 350), and looking
        // right for 2 s ends 10 to 60 degrees right.
        Assert.InRange(Game.find("RearTopcamera").eulerAngles.y, 300, 350);
        Game.run("release LookLeft", "press LookRight", "wait 2");
        Assert.InRange(Game.find("RearTopcamera").eulerAngles.y, 10, 60);
    }

    [Fact]
    public void theMinimapTogglesAndShowsTheBusAndTheCurrentStop()
    {
        Game.drive();
        Assert.False(Game.shown("MiniMap"));
        Game.run("click MiniMapButton", "wait 1.1");
        Assert.True(Game.shown("MiniMap"));
        // The minimap setting is saved as the string True.
        Assert.Equal("True", PlayerPrefs.GetString("showMiniMap"));
        // After 1.1 s the minimap bus is at most 21 units behind the bus, and the stop marker sits
        // at z -40.
        Assert.InRange(Game.bus.position.z - Game.find("MiniMapPlayerBus").position.z, 0, 21);
        Assert.Equal(-40, Game.find("MiniMapBusStop").position.z, 1);
        Game.run("click MiniMapButton");
        Assert.False(Game.shown("MiniMap"));
    }

    [Fact]
    public void pauseResumeBackgroundRestartBackAndEscape()
    {
        Game.drive();
        Game.run("click PauseButton", "wait 3");
        Assert.Equal(GameManager.State.Paused, Game.gm.state);
        // A pause stops the bus dead, and resuming brings the speed back to 30.
        Assert.Equal(0, Game.bus.rigidbody.velocity.z);
        Game.run("click ResumeButton", "wait 1");
        Assert.Equal(GameManager.State.Running, Game.gm.state);
        Assert.Equal(30, Game.number("Speed"));
        Assert.False(Game.shown("ResumeButton"));
        // Suspending the app pauses the game and shows ResumeButton.
        Game.run("suspend");
        Assert.True(Game.shown("ResumeButton"));
        Game.run("click RestartButton");
        // Restart loads Level1 again, so its load appears twice in the log.
        Assert.Equal(2, Game.log.FindAll(l => l == "Loaded scene Level1").Count);
        Assert.True(Game.shown("StartButton"));
        Game.run("click StartButton", "click PauseButton", "click BackButton");
        Assert.Equal("LevelSelect", Engine.sceneName);
        Game.drive();
        // The Escape key leaves to LevelSelect like BackButton does.
        Game.run("key Escape");
        Assert.Equal("LevelSelect", Engine.sceneName);
    }

    [Fact]
    public void settingsChangeTheSteeringModeAndSensitivity()
    {
        Game.drive();
        Game.run("click SettingsButton");
        // Opening settings pauses the game.
        Assert.Equal(GameManager.State.Paused, Game.gm.state);
        Game.run("click ButtonsToggle", "slide SensitivitySlider 2");
        Assert.Equal("Steering Sensitivity: 2.0", Game.text("SensitivityText"));
        Game.run("click ResetButton");
        // ResetButton puts the sensitivity back to 1.0 before anything is saved.
        Assert.Equal("Steering Sensitivity: 1.0", Game.text("SensitivityText"));
        Game.run("slide SensitivitySlider 2.5", "click ApplyButton");
        Assert.Equal(1, PlayerPrefs.GetInt("SteeringControl"));
        Assert.Equal(2.5f, PlayerPrefs.GetFloat("SteeringSensitivity"));
        Assert.True(Game.shown("SteerLeft"));
        Assert.False(Game.shown("ApplyButton"));
        // Apply saves mode 1 and sensitivity 2.5, shows the steering buttons, closes settings and
        // resumes the run.
        Assert.Equal(GameManager.State.Running, Game.gm.state);
    }

    [Fact]
    public void speedingPastTheSignIsFinedOnceInAFewSeconds()
    {
        Game.drive();
        // At x -8 the bus passes the speed sign, and three seconds of gas must bring exactly one
        // fine of 50 XP and $10.
        Game.bus.position = new Vector3(-8, 0, Game.bus.position.z);
        Game.run("press Gas", "wait 3");
        Assert.Single(Game.log.FindAll(l => l == "WarningText: Speed Limit Violation! / -50 XP, -$10"));
        Assert.Equal(10, Game.gm.trafficViolationMoney);
        Assert.Equal(50, Game.gm.trafficViolationXP);
    }

    [Fact]
    public void runningTheRedLightIsFinedOnceAndFreeDrivingIsNeverFined()
    {
        Game.drive();
        Game.bus.position = new Vector3(-8, 0, Game.bus.position.z);
        // Sixteen seconds at x -8 run a red light once, which costs $30 and 100 XP; a free driving
        // run later passes the same lights without any fine.
        Game.run("wait 16");
        Assert.Single(Game.log.FindAll(l => l == "WarningText: Red Light Violation! / -100 XP, -$30"));
        Assert.Equal(30, Game.gm.trafficViolationMoney);
        Assert.Equal(100, Game.gm.trafficViolationXP);
        Game.drive(("freeDriving", 1));
        Game.run("press Gas", "wait 1.5", "release Gas", "wait 10");
        Assert.Equal(0, Game.gm.trafficViolationMoney);
    }

    [Fact]
    public void theHornSoundsAndFadesOut()
    {
        Game.drive();
        Game.run("press Horn");
        Assert.True(Game.playing("Horn"));
        Game.run("release Horn", "wait 0.5");
        // Released, the horn fades to volume 0 within 0.5 s.
        Assert.Equal(0, Game.find("Horn").GetComponent<AudioSource>().volume);
    }

    [Fact]
    public void theArticulatedBusPullsItsRearBodyWithoutDamage()
    {
        Game.drive(("vehicleUnlocked1", 1), ("selectedVehicle", 1));
        var rear = GameObject.FindGameObjectWithTag("BusTrailer").transform;
        Game.run("wait 2");
        // Vehicle 1 tows a rear body that follows 9 behind the bus without causing damage, and its
        // brake lamps match the bus's.
        Assert.Equal(Game.bus.position.z - 9, rear.position.z, 1);
        Assert.Equal(0, Game.gm.damage);
        Assert.True(Game.lit("BrakeLampL") == rear.FindChild("BrakeLampL").GetComponent<MeshRenderer>().enabled);
        Game.run("click GearBackward");
        rear.eulerAngles = new Vector3(0, 352, 0);
        Game.run("wait 1");
        // In reverse a rear body at 352 degrees stays between 340 and 351.5, while an 80 degree
        // angle gives a Trailer lock warning.
        Assert.InRange(rear.eulerAngles.y, 340, 351.5f);
        rear.eulerAngles = new Vector3(0, 80, 0);
        Game.run("wait 0.1");
        Assert.Contains("WarningText: Trailer lock!", Game.log);
    }

    [Fact]
    public void thePlaneFliesOverhead()
    {
        Game.drive();
        float z = Game.find("Plane").position.z;
        Game.run("wait 1");
        // The plane moves about 30 along z each second.
        Assert.Equal(z + 30, Game.find("Plane").position.z, 0);
    }

    [Fact]
    public void passengersWaitAtStopsAndWalkersWalk()
    {
        Game.start("Level1");
        // Walkers walk at Speed 1, while passengers waiting at a stop stand at 0 or idle at 0.5.
        Assert.Equal(1, Game.find("Walker1").GetComponent<Animator>().GetFloat("Speed"));
        foreach (var p in Game.find("BusStop2").GetComponent<BusStopManager>().passengers)
            Assert.Contains(p.GetComponent<Animator>().GetFloat("Speed"), new[] { 0f, 0.5f });
    }

    [Fact]
    public void levelsLoadByBuildIndexAndTheLastLevelHasNoNext()
    {
        Game.drive();
        Game.run("click PauseButton", "click NextLevel");
        // NextLevel loads the next scene by build index, and LoadLevel reloads the current one and
        // saves currentLevel.
        Assert.Equal("Level2", Engine.sceneName);
        Assert.StartsWith("Level 2", Game.text("LevelText"));
        Game.run("click StartButton", "click PauseButton", "click LoadLevel");
        Assert.Equal(2, Game.log.FindAll(l => l == "Loaded scene Level2").Count);
        Assert.Equal(2, PlayerPrefs.GetInt("currentLevel"));
        Game.drive(("currentLevel", 3));
        Game.run("click PauseButton", "click NextLevel");
        // With currentLevel 3 NextLevel loads no further scene, and the current level stays 3.
        Assert.Single(Game.log.FindAll(l => l == "Loaded scene Level1"));
        Assert.Equal(3, Game.gm.getCurrentLevel());
    }
}
