/*
 * Plays Level1 through the Game helper and checks the bus stop cycle: boarding, the stop counter,
 * the level timer, the end-of-level account, and the one-time and play-time bonuses. Each test
 * starts its own scene, and the tuples passed to start, drive and completeLevel preset values,
 * some of which are read back through PlayerPrefs.
 */
using UnityEngine;
using Xunit;

public class BusStopTests
{
    static int seated() => Game.bus.FindChild("Com").childCount;

    [Fact]
    public void passengersBoardAtTheFirstStopOnceAndTheCounterShowsIt()
    {
        Game.start("Level1", ("oneTimeBonus", 1));
        Game.run("wait 0.1");
        Assert.Equal("Open the doors", Game.text("WarningText"));
        Game.run("click DoorButton", "wait 2");
        Assert.Equal("Loading Passengers...", Game.text("Text"));
        // The bus is held kinematic while passengers load, and it must be released once boarding
        // ends, as the last assertion checks.
        Assert.True(Game.bus.rigidbody.isKinematic);
        Game.run("wait 10");
        Assert.Equal(3, seated());
        Assert.Equal(3, Game.number("Money"));
        // The XP feedback must appear only once even though the test waits ten seconds at the
        // stop.
        Assert.Single(Game.log.FindAll(l => l == "FeedbackText: +100 XP"));
        Assert.Equal(100, Game.gm.xp);
        Assert.Equal("1/3", Game.text("BusStopsText"));
        // Once the first stop is served, the current stop moves on to the next one.
        Assert.Equal("BusStop2", Game.gm.getCurrentBusStop().name);
        Assert.False(Game.bus.rigidbody.isKinematic);
    }

    [Fact]
    public void onlyTheCurrentStopIsServedAndSomePassengersGetOffAtLaterStops()
    {
        Game.drive();
        Game.run("click DoorButton");
        // Doors opened away from a stop seat nobody and leave BusStop1 as the current stop.
        Game.stopAt(1000);
        Assert.Equal(0, seated());
        Assert.Equal("BusStop1", Game.gm.getCurrentBusStop().name);
        Game.completeLevel();
        Assert.Contains(Game.log, l => l == "BusStopsText: 2/3");
        // A passenger clone walking at Speed 1 is one that has got off at a later stop.
        Assert.Equal(1, Game.find("Passenger(Clone)").GetComponent<Animator>().GetFloat("Speed"));
    }

    [Fact]
    public void theLastStopUnloadsAndCompletesTheLevelWithItsAccount()
    {
        Game.completeLevel(("money", 1000));
        Assert.Contains("FeedbackText: +50 XP", Game.log);
        Assert.Equal(0, seated());
        Assert.Equal("LEVEL COMPLETED!", Game.text("SuccessTitle"));
        int left = (int)Game.gm.getTimeLeft(), money = Game.number("Money");
        Assert.InRange(left, 250, 299);
        // The bonus is whole-number division of the seconds left: with 270 left it reads $90 and
        // XP 135.
        Assert.Equal("Time bonus: $" + left / 3 + ", XP " + left / 2, Game.text("TimeBonus"));
        Assert.Equal("Traffic violation fines: $0, XP 0", Game.text("MoneyFee"));
        Assert.Equal("Damage cost: $0", Game.text("DamageCost"));
        // Balance adds the preset 1000, the money earned in the run and the time bonus.
        Assert.StartsWith("Balance: $" + (1000 + money + left / 3) + ", XP ", Game.text("Balance"));
        Assert.Equal(1, PlayerPrefs.GetInt("levelUnlocked2"));
        Assert.True(Game.shown("NextButton"));
        Game.run("click NextButton");
        Assert.Equal(2, Game.gm.getCurrentLevel());
        Assert.StartsWith("Level 2", Game.text("LevelText"));
    }

    [Fact]
    public void theLevelTimerRunsOnlyWhileRunningAndStopsAtZero()
    {
        Game.start("Level1", ("oneTimeBonus", 1));
        LevelManager.ins.levelTime[0] = 3;
        Game.run("wait 2");
        // Before StartButton the time left still reads 0 despite the 3 s limit, and it only counts
        // down from the limit once the run starts.
        Assert.Equal(0, Game.gm.getTimeLeft());
        Game.run("click StartButton", "wait 1.5");
        Assert.Equal(2, Game.gm.getTimeLeft());
        Game.run("click PauseButton", "wait 3");
        Assert.Equal(2, Game.gm.getTimeLeft());
        Game.run("click ResumeButton", "wait 5");
        // Five seconds with 2 left ends at 0, not below it.
        Assert.Equal(0, Game.gm.getTimeLeft());
    }

    [Fact]
    public void theWelcomeBonusIsGivenOnceAndConfirmedInTheFeedbackWindow()
    {
        Game.start("Level1");
        Game.run("click StartButton");
        // Without the oneTimeBonus preset, Start opens the bonus offer, and the game stays paused
        // until the offer is answered.
        Assert.Equal(GameManager.State.Paused, Game.gm.state);
        Game.run("click GetBonus");
        Assert.Equal(100, PlayerPrefs.GetInt("money"));
        Assert.Equal(200, PlayerPrefs.GetInt("xp"));
        Assert.StartsWith("Congratulations! $100 and 200 XP", Game.text("FeedbackMessage"));
        Assert.Equal(GameManager.State.Running, Game.gm.state);
        Game.run("click FeedbackOk");
        Assert.False(Game.shown("FeedbackOk"));
        Game.run("click RestartButton", "click StartButton");
        // After a restart the bonus is not offered again.
        Assert.False(Game.shown("GetBonus"));
    }

    [Fact]
    public void declinedTheWelcomeBonusIsNotOfferedAgain()
    {
        Game.start("Level1");
        Game.run("click StartButton", "click NoThanks");
        Assert.Equal(GameManager.State.Running, Game.gm.state);
        Assert.Equal(0, PlayerPrefs.GetInt("money"));
        // Declining marks the bonus as used without paying anything.
        Assert.Equal(1, PlayerPrefs.GetInt("oneTimeBonus"));
    }

    [Fact]
    public void playTimeBonusesShowOnSuccessAndPayFiftyDollars()
    {
        Game.completeLevel(("timePlayed", 1300f));
        // 1300 seconds of play qualify for the twenty-minute bonus but not the hour one, and 3700
        // seconds further down bring the hour bonus alone.
        Assert.True(Game.shown("TwentyMinuteBonus"));
        Assert.False(Game.shown("OneHourBonus"));
        int money = PlayerPrefs.GetInt("money");
        Game.run("click TwentyMinuteBonus");
        Assert.Equal(money + 50, PlayerPrefs.GetInt("money"));
        // Claiming pays $50 and resets the play-time count to 0.
        Assert.Equal(0, PlayerPrefs.GetFloat("timePlayed"));
        Assert.StartsWith("Congratulations! Twenty Minute", Game.text("FeedbackMessage"));
        Assert.False(Game.shown("TwentyMinuteBonus"));
        Game.completeLevel(("timePlayed", 3700f));
        Assert.True(Game.shown("OneHourBonus"));
        Assert.False(Game.shown("TwentyMinuteBonus"));
        Game.completeLevel();
        Assert.False(Game.shown("OneHourBonus") || Game.shown("TwentyMinuteBonus"));
    }
}
