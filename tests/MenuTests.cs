/*
 * Tests that drive the menu scenes (MainMenu, VehicleSelect and LevelSelect) by typing commands
 * through Game, then check which scene is loaded, what PlayerPrefs hold, what the engine logged
 * and the quit flag. Each test begins with Game.start, which wipes saved values, seeds Random with
 * 1 and loads one scene, so no test depends on another. Tests in this assembly run one at a time
 * because they share the static log and engine state.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void playOpensVehicleSelect()
    {
        Game.start("MainMenu");
        Game.run("click Play");
        Assert.Equal("VehicleSelect", Engine.sceneName);
    }

    [Fact]
    public void resetClearsSavedProgress()
    {
        Game.start("MainMenu", ("money", 500), ("xp", 900), ("levelUnlocked4", 1), ("vehicleUnlocked1", 1));
        Game.run("click Reset");
        // The default of -1 shows that Reset writes each key as 0 rather than only deleting it.
        Assert.Equal(0, PlayerPrefs.GetInt("money", -1));
        Assert.Equal(0, PlayerPrefs.GetInt("xp", -1));
        Assert.Equal(0, PlayerPrefs.GetInt("levelUnlocked4", -1));
        Assert.Equal(0, PlayerPrefs.GetInt("vehicleUnlocked1", -1));
    }

    [Fact]
    public void rateAndLikeOpenTheirPages()
    {
        Game.start("MainMenu");
        Game.run("click Rate", "click Like");
        Assert.Contains("OpenURL: market://details?id=com.example.citybusdriver", Game.log);
        Assert.Contains("OpenURL: fb://profile/YOUR_PROFILE_ID", Game.log);
    }

    [Fact]
    public void escapeQuits()
    {
        Game.start("MainMenu");
        Game.run("key Escape");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void anUnlockedVehicleIsSavedAndLevelSelectOpens()
    {
        Game.start("VehicleSelect", ("vehicleUnlocked1", 1));
        Game.run("click Vehicle_1");
        Assert.Equal(1, PlayerPrefs.GetInt("selectedVehicle", 0));
        Assert.Equal("LevelSelect", Engine.sceneName);
    }

    [Fact]
    public void aLockedVehicleDoesNothingTheFirstIsFreeAndEscapeGoesBack()
    {
        Game.start("VehicleSelect");
        Game.run("click Vehicle_1");
        Assert.Equal("VehicleSelect", Engine.sceneName);
        // A default of -1 proves that clicking the locked vehicle saved nothing at all.
        Assert.Equal(-1, PlayerPrefs.GetInt("selectedVehicle", -1));
        Game.run("key Escape");
        Assert.Equal("MainMenu", Engine.sceneName);
        // Starting with selectedVehicle 1 lets the check below tell a saved 0 apart from an
        // untouched key.
        Game.start("VehicleSelect", ("selectedVehicle", 1));
        Game.run("click Vehicle_0");
        Assert.Equal(0, PlayerPrefs.GetInt("selectedVehicle", 1));
    }

    [Fact]
    public void levelButtonsShowUnlockedLevelsAndTheirTopScores()
    {
        Game.start("LevelSelect", ("topScore2", 77));
        Assert.Equal("Top Score\n77", Game.text("TopScore_2"));
        // Level 1 has no saved topScore1, so its label falls back to 0.
        Assert.Equal("Top Score\n0", Game.text("TopScore_1"));
        Assert.False(Game.shown("Locked_2"));
    }

    [Fact]
    public void anUnlockedLevelOpensLevel1AtThatLevel()
    {
        Game.start("LevelSelect");
        Game.run("click Level_2");
        Assert.Equal("Level1", Engine.sceneName);
        Assert.Equal(2, Game.gm.getCurrentLevel());
        Assert.StartsWith("Level 2", Game.text("LevelText"));
        Assert.Equal("BusStop1", Game.gm.getCurrentBusStop().name);
    }

    [Fact]
    public void aLockedLevelDoesNotLoad()
    {
        Game.start("LevelSelect");
        // Level 4 has no button click here, so the loader is called directly; the short wait gives
        // any scene load a chance to happen.
        GameObject.Find("Canvas").GetComponent<LevelSelectManager>().loadMap1Level(4);
        Game.run("wait 0.1");
        Assert.Equal("LevelSelect", Engine.sceneName);
    }

    [Fact]
    public void theRandomMissionHasFiveStopsAndItsStory()
    {
        Game.start("LevelSelect");
        Game.run("click RandomMission");
        var stops = LevelManager.ins.levelBusStops[0];
        Assert.Equal(5, stops.getLength());
        Assert.Equal(stops[0], Game.gm.getCurrentBusStop());
        Assert.StartsWith("Being a Spare Driver", Game.text("LevelText"));
        // The random mission occupies level slot 0, whose time is 900.
        Assert.Equal(900, LevelManager.ins.getLevelTime(0));
    }

    [Fact]
    public void randomMissionStopsWrapPastTheLastStop()
    {
        Game.start("Level1");
        int wraps = 0;
        for (int seed = 1; seed <= 40; seed++)
        {
            UnityEngine.Random.seed = seed;
            var mission = new LevelBusStops();
            mission.initRandomMission();
            for (int j = 1; j < 5; j++)
            {
                // Substring(7) drops the seven letters of "BusStop", leaving the stop number.
                int prev = int.Parse(mission[j - 1].name.Substring(7)), next = int.Parse(mission[j].name.Substring(7));
                // Each step moves ahead 3 to 7 stops, or returns to BusStop1 only when 7 more
                // would pass 76; for example 72 can become 1 because 72 + 7 = 79.
                Assert.True(next == 1 ? prev + 7 > 76 : next - prev >= 3 && next - prev <= 7, prev + " -> " + next);
                wraps += next == 1 ? 1 : 0;
            }
        }
        // At least one of the 40 seeds must wrap, so the wrap branch above is actually tested.
        Assert.True(wraps > 0);
    }

    [Fact]
    public void freeDrivingSkipsTheStartupWindow()
    {
        Game.start("LevelSelect", ("oneTimeBonus", 1));
        Game.run("click FreeDriving");
        Assert.False(Game.shown("StartButton"));
        Assert.Equal(GameManager.State.Running, Game.gm.state);
        // Free driving has no time limit, so the countdown reads 00:00.
        Assert.Equal("00:00", Game.gm.getTimeLeftString());
    }

    [Fact]
    public void backAndEscapeReturnToVehicleSelect()
    {
        Game.start("LevelSelect");
        Game.run("click Back");
        Assert.Equal("VehicleSelect", Engine.sceneName);
        Game.start("LevelSelect");
        Game.run("key Escape");
        Assert.Equal("VehicleSelect", Engine.sceneName);
    }
}
