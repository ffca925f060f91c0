using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GooglePlayGames;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MiniJsonEL;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class JobTestsA : IDisposable
{
    const string L = "Game/Main/Screens/Location1/Rooms/", T = "Game/Popups/Tutorial/Continue", Red = "Game/Popups/Investors/Controls/RedButton",
                 Store = "Game/Popups/Store/", Wheel = "Game/Popups/Wheel/";
    readonly string m_dir = Path.Combine(Path.GetTempPath(), "jobsA-" + Guid.NewGuid().ToString("N"));
    static ClickerGameController Game => ClickerGameController.Instance;
    static string Screen => HostConsole.Screen();

    public void Dispose()
    {
        Stop(Path.Combine(Path.GetTempPath(), "jobsA-idle"));
        Directory.Delete(m_dir, true);
    }

    static void Stop(string dataPath)
    {
        Host.Reset();
        Host.DataPath = dataPath;
        NewProcess.ClearStatics();
    }

    // A new install: the permission popup allowed, then the new player's intro.
    void Start()
    {
        Restart();
        Tap("Game/Popups/Permission/Allow");
        Tap(T); Tap(T); Tap(Red); Tap(Red);
        Host.RunFor(5f);
        Tap(T); Tap(T);
    }

    void Restart()
    {
        Stop(m_dir);
        PlayGamesPlatform.CloudFolder = null;
        MainScene.Build("http://127.0.0.1:9");
        Host.RunFor(5f);
    }

    static void Tap(string path, float wait = 0.5f)
    {
        Assert.True(HostConsole.Tap(path, out var message), message);
        Host.RunFor(wait);
    }

    static void Shows(string text) => Assert.Contains(text, Screen);
    static GameObject At(string path) => Host.LiveObjects().Single(g => Host.PathOf(g) == path);
    static void Hides(string text) => Assert.DoesNotContain(text, Screen);

    static void ContinueTutorials()
    {
        for (int i = 0; i < 10 && Screen.Contains("button " + T); i++) Tap(T, 1f);
        Hides("Tutorial/Text");
    }

    static void Reach(double cash, int roomsBought = 0)
    {
        Game.AddCash(cash);
        Game.LifeTimeUpgrades = Math.Max(Game.LifeTimeUpgrades, roomsBought);
        Host.RunFor(1f);
        ContinueTutorials();
    }

    static void BuyThreeRooms()
    {
        Game.AddCash(400);
        Host.RunFor(0.1f);
        foreach (var room in new[] { "Room0", "Room1", "Room2" }) Tap(L + room + "/Buy", 0.1f);
        Host.RunFor(1f);
        ContinueTutorials();
    }

    // Job 1: the config loads, CauseDoomsday and the doomsday screen, the two presses, DoomsdayIntro, then the main screen.
    [Fact]
    public void NewGameRunsTheDoomsdayIntroToTheMainScreen()
    {
        Restart();
        Assert.True(Game.GoodToGo);
        Shows("Game/Popups/Permission/Text: Allow storage access to share your doomsday.");
        Hides("Tutorial/Text");
        Tap("Game/Popups/Permission/Allow");
        Shows("Tutorial/Text: Hello Boss!");
        Shows("Game/Popups/Investors/Earth: Earth");
        Tap(T); Tap(T); Tap(Red); Tap(Red);
        Host.RunFor(5f);
        Shows("Game/Popups/Investors/Wasteland: Wasteland");
        Shows("Tutorial/Text: Well, that's the end of the world.");
        Tap(T); Tap(T);
        Hides("Game/Popups/");
        Shows("Game/HUD/Cash: $4.00");
        Shows(L + "Room0/Buy/Cost: 4.00");
    }

    // Job 2: a bought room pays on its timer; buying more of it raises its profit and, at 10, its level (star, speed x2, XP bar).
    [Fact]
    public void RoomsPayOnTheirTimerAndLevelUp()
    {
        Start();
        Tap(L + "Room0/Buy");
        Shows(L + "Room0/Owned/Count: 1");
        Assert.Equal(0, Game.CurrentCashTotal);
        Host.RunFor(2f);
        Shows("Game/HUD/Cash: $2.00");
        Host.RunFor(2f);
        Shows("Game/HUD/Cash: $4.00");

        Game.AddCash(1000);
        Host.RunFor(0.1f);
        for (int i = 0; i < 8; i++) Tap(L + "Room0/Owned/More", 0.1f);
        Hides(L + "Room0/Owned/Stars/Star1");
        Tap(L + "Room0/Owned/More", 1f);
        Shows(L + "Room0/Owned/Count: 10");
        Shows(L + "Room0/Owned/Profit: 20.00");
        Shows(L + "Room0/Owned/Stars/Star1: *");
        Shows(L + "Room0/Owned/SpeedUp: Speed x2!");
        double cash = Game.CurrentCashTotal;
        Host.RunFor(3.5f);
        Assert.InRange(Game.CurrentCashTotal - cash, 59, 81);
        Tap(L + "Room0/Owned/More", 2f);
        Assert.Equal(1f / 15, At(L + "Room0/Owned/XP").GetComponent<Image>().fillAmount, 3);
        Tap(L + "Room1/Buy");
        Shows(L + "Room1/Owned/Count: 1");
    }

    // Job 3: the quantity button cycles +1, +10, +50 and the room's More buys that many.
    [Fact]
    public void BuyQuantityCyclesAndBuysThatMany()
    {
        Start();
        Reach(200000, 320);
        Tap(L + "Room0/Buy");
        Shows("Game/HUD/Multi/Label: +1");
        Tap("Game/HUD/Multi");
        Shows("Game/HUD/Multi/Label: +10");
        Tap(L + "Room0/Owned/More");
        Shows(L + "Room0/Owned/Count: 11");
        Tap("Game/HUD/Multi");
        Shows("Game/HUD/Multi/Label: +50");
        Tap(L + "Room0/Owned/More");
        Shows(L + "Room0/Owned/Count: 61");
        Tap("Game/HUD/Multi");
        Shows("Game/HUD/Multi/Label: +1");
    }

    // Job 4: buy the second location, move with swipes and arrows, enter the space base.
    [Fact]
    public void LocationsAreBoughtAndVisited()
    {
        Start();
        Reach(1e6, 450);
        Tap("Game/Main/Arrows/Next", 1f);
        Shows("Location2/Name: Frozen Tundra");
        Shows("Location2/ForSale/Cost: 60,000");
        double cash = Game.CurrentCashTotal;
        Tap("Game/Main/Screens/Location2/ForSale/Buy", 3f);
        Assert.Equal(cash - 60000, Game.CurrentCashTotal);
        Assert.Contains("\"Environment_1\": 100", File.ReadAllText(Path.Combine(m_dir, "achievements.json")));   // reported to the platform
        Shows("Location2/Rooms/Room0/Buy/Cost: 25,000");
        Tap("Game/Popups/Rate/Later");
        HostConsole.Swipe(true);
        Host.RunFor(1f);
        Shows("Location1/Name: The Wasteland");
        Hides("Location2/Name");
        HostConsole.Swipe(false);
        Host.RunFor(1f);
        Shows("Location2/Name: Frozen Tundra");
        Tap("Game/Main/Arrows/Prev", 1f);
        Shows("Location1/Name: The Wasteland");
        Tap("Game/Main/Arrows/Rocket", 1f);
        Shows("Game/Main/Screens/SpaceBase/Title: Space Base");
        Hides("Location1/Name");
    }

    // Job 5: the upgrades list: a bought row leaves it and costs its price; Buy all buys every affordable one.
    [Fact]
    public void UpgradesAreBoughtOneAndAllAffordable()
    {
        Start();
        Reach(300000);
        Tap("Game/HUD/Upgrades", 1f);
        Shows("Upgrades/List/Cell0/Name: Power Tools");
        Tap("Game/Popups/Upgrades/List/Cell0/Buy");
        Assert.Equal(295004, Game.CurrentCashTotal);
        Hides("Power Tools");
        Tap("Game/Popups/Upgrades/BuyAll");
        Assert.Equal(195004, Game.CurrentCashTotal);
        Hides("Bigger Turbines");
        Hides("Upgrades/List/Cell2/");
        Hides("button Game/Popups/Upgrades/List/");
        Shows("Cell3/Name: Grow Lamps");
        var cell = new GameObject("Cell", typeof(Animator)).AddComponent<UpgradesObjectController>();
        cell.Price = 1000;
        cell.OnPurchaseCell();
        cell.OnPurchaseCell();                                  // tapped again while its remove animation plays
        Assert.Equal(194004, Game.CurrentCashTotal);
    }

    // Job 6: doomsday through cover and button: cash reset, mutants gained, each adding 2% to a room's payout; a perk costs mutants.
    [Fact]
    public void DoomsdayResetsWithMutantsAndBuysAPerk()
    {
        Start();
        Reach(1e11, 280);
        Tap(L + "Room0/Buy");
        Shows(L + "Room0/Owned/Profit: 2.00");
        Tap("Game/HUD/Mutants", 1f);
        ContinueTutorials();
        Tap("Game/Popups/Investors/Controls/Perks/Close", 1f);
        Tap("Game/HUD/Mutants", 1f);
        Tap(Red);
        Tap("Game/Popups/Investors/Controls/Cover");
        Tap(Red);
        Tap(Red, 6f);
        Shows("Game/HUD/Cash: $4.00");
        Assert.Equal(150 * Math.Sqrt(1e11 / 1e13) + 1, InvestorManager.Instance.CurrentInvestorTotal, 6);   // 150·√(earnings/1e13), a human a room
        Shows("Controls/Mutants: Current Mutants: 16");
        Tap("Game/Popups/Investors/Share/Close");
        Tap("Game/Popups/Investors/Controls/Perks/Close", 1f);
        Tap(L + "Room0/Buy");
        Shows(L + "Room0/Owned/Profit: 2.64");              // 16 mutants at the starting bonus of 2%: x1.32
        Tap("Game/HUD/Mutants", 1f);
        Tap("Game/Popups/Investors/Controls/Perks/List/Cell0/Buy");
        Assert.Equal(11, InvestorManager.Instance.CurrentInvestorTotal, 6);
    }

    // Job 7: the free spin sets a timed multiplier on the HUD; the next spin needs a video.
    [Fact]
    public void WheelSpinBoostsWithBadgeAndCountdown()
    {
        Start();
        BuyThreeRooms();
        Shows(L + "Room0/Owned/Profit: 2.00");
        Tap("Game/HUD/Wheel", 1f);
        Shows(Wheel + "Gauge/Normal/Zone3: 4x");
        ContinueTutorials();
        Tap(Wheel + "Spin", 7f);
        int zone = At(Wheel + "Gauge").GetComponent<PressureGauge>().ChosenZone.Multiplier;
        Shows("Game/HUD/Boost/Active/Multiplier: " + zone + "<size=40>x");
        Shows("Game/HUD/Boost/Time/Left: 59:5");
        ContinueTutorials();
        Shows(L + "Room0/Owned/Profit: " + 2 * zone + ".00");   // the chosen zone's multiple of the payout
        AdBoostManager.Instance.EndingStamp = AdBoostManager.Instance.EndingStamp.AddSeconds(-60);
        Host.RunFor(1f);
        Shows("Game/HUD/Boost/Time/Left: 58:5");
        Tap("Game/HUD/Wheel", 1f);
        Hides("button " + Wheel + "Spin");
        Tap(Wheel + "Watch", 4f);
        Tap(Wheel + "Spin", 7f);
        Shows("Game/HUD/Boost/Time/Left: 59:5");
    }

    // Job 8: the drone offers its boost; its video gives the 8x drone multiplier for 180 s.
    [Fact]
    public void DroneVideoGivesItsMultiplier()
    {
        Start();
        BuyThreeRooms();
        Shows(L + "Room0/Owned/Profit: 2.00");
        Tap("Game/Main/Screens/Location1/DroneSpot/Drone(Clone)", 1f);
        Shows("Game/Popups/Drone/Text: Human! I will boost your Supercharger to 8x for 180s");
        Tap("Game/Popups/Drone/Watch", 4f);
        Shows("Game/HUD/Boost/Drone/Multiplier: 8<size=40>x");
        Shows(L + "Room0/Owned/Profit: 16.00");              // 8 times the payout
        Shows("Game/HUD/Boost/Time/Left: 2:5");
        Hides("Game/Popups/Drone/");
    }

    // Job 9: gold boosts: coin cloner, mutants now, 7-day skip, 4x wheel; too little gold opens the gold tab.
    [Fact]
    public void GoldBoostStoreSpendsGold()
    {
        Start();
        Reach(1e9);
        Tap(L + "Room0/Buy");
        Game.AddGold(400);
        Tap("Game/HUD/Store", 1f);
        Tap(Store + "Boosts/Multiplier3x/Buy", 0.05f);
        Assert.True(At("Game/HUD/Gold").GetComponent<Animation>().isPlaying);   // the gold flash
        Shows("Game/HUD/Cloner: x2");
        Shows(Store + "Boosts/Multiplier3x/BoostPurchaseEffect(Clone): Bought!");
        Tap(Store + "Boosts/InvestorClaim/Buy", 0);
        Assert.Equal(150 * Math.Sqrt(1e9 / 1e13) + 1, InvestorManager.Instance.CurrentInvestorTotal, 6);   // 1.5, and one for the room
        double cash = Game.CurrentCashLerpTotal;
        Tap(Store + "Boosts/TimeWarp7/Buy", 0);
        Assert.Equal(604800 / 2 * 2 * 2 * 1.05, Game.CurrentCashLerpTotal - cash, 2);   // a week of the room's 2 s payouts of 2, x2 cloner, x1.05 mutants
        Tap(Store + "Boosts/Booster/Wheel4x/Buy");
        Assert.True(Game.HasBought4xWheel);
        Shows("text Game/BoostPurchaseEffect(Clone): Bought!");
        Assert.Equal(20, Game.CurrentGoldTotal);
        Shows("toggle " + Store + "Tabs/BoostTab on");
        Tap(Store + "Boosts/TimeWarp7/Buy");
        Shows("toggle " + Store + "Tabs/GoldTab on");
        Shows(Store + "Gold/Item1/Price: $4.99");
        Assert.Equal(20, Game.CurrentGoldTotal);
    }

    // Job 11: back after more than 3 minutes (the saved time stamp), the offline earnings are credited and shown.
    [Fact]
    public void WelcomeBackCreditsOfflineEarnings()
    {
        Start();
        Tap(L + "Room0/Buy", 3f);
        Host.Quit();
        var profile = (Dictionary<string, object>)Json.Deserialize((string)KeyValueStorage.GetValue("SavedState", ""));
        profile["TimeStamp"] = DateTime.Now.AddSeconds(-190);
        KeyValueStorage.SetValue("SavedState", Json.Serialize(profile));
        KeyValueStorage.Flush();

        Restart();
        Shows("Game/Popups/Welcome/Offline: You were offline for 3 minutes and earned");
        string earned = Screen.Split('\n').Single(l => l.Contains("Welcome/Earned: ")).Split(": ")[1];
        Assert.InRange(double.Parse(earned), 190, 200);
        Assert.True(Game.CurrentCashTotal >= double.Parse(earned), "cash " + Game.CurrentCashTotal);
        Tap("Game/Popups/Welcome/Continue");
        Hides("Game/Popups/Welcome/");

        Host.Quit();                                            // the wheel's 2x ended 100 s ago, the drone's 8x before the last save
        profile = (Dictionary<string, object>)Json.Deserialize((string)KeyValueStorage.GetValue("SavedState", ""));
        profile["TimeStamp"] = DateTime.Now.AddSeconds(-190);
        profile["BoostData"] = new Dictionary<string, object> { ["CurrentMultiplier"] = 2, ["EndStamp"] = DateTime.Now.AddSeconds(-100),
                                                                ["ExtraMultiplier"] = 8, ["ExtraEndStamp"] = DateTime.Now.AddSeconds(-200) };
        KeyValueStorage.SetValue("SavedState", Json.Serialize(profile));
        KeyValueStorage.Flush();
        Restart();
        earned = Screen.Split('\n').Single(l => l.Contains("Welcome/Earned: ")).Split(": ")[1];
        Assert.InRange(double.Parse(earned), 280, 290);        // 90 s of the 190 at 2x
    }

    // Job 12: quitting and starting again restores the profile; the hard reset in settings starts it over.
    [Fact]
    public void ProfileSurvivesARestartAndHardResetClearsIt()
    {
        Start();
        Game.AddCash(1000);
        Game.AddGold(30);
        Host.RunFor(0.1f);
        Tap(L + "Room0/Buy", 0.1f);
        Tap(L + "Room0/Owned/More", 0.1f);
        Tap(L + "Room1/Buy");
        double cash = Game.CurrentCashTotal;
        Host.Quit();

        Restart();
        Assert.True(Game.GoodToGo);
        Hides("Tutorial/Text: Hello Boss!");
        Shows(L + "Room0/Owned/Count: 2");
        Shows(L + "Room1/Owned/Count: 1");
        Assert.Equal(30, Game.CurrentGoldTotal);
        Assert.True(Game.CurrentCashTotal >= cash, cash + " -> " + Game.CurrentCashTotal);

        Reach(1e11);
        Game.InvestorsClaimed();
        Tap("Game/HUD/Settings", 1f);
        Tap("Game/Popups/Settings/Reset", 1f);
        Tap("Game/Popups/Settings/Close", 1f);
        Shows("Game/HUD/Cash: $4.00");
        Shows("Game/HUD/Gold/Amount: 0");
        Assert.Equal(0, Game.CurrentGoldTotal);
        Shows(L + "Room0/Buy/Cost: 4.00");
        Hides(L + "Room0/Owned/Count");
        Reach(1e11);
        Assert.Equal(150 * Math.Sqrt(1e11 / 1e13), InvestorManager.Instance.InvestorsGainedOnRestart, 3);   // counted afresh, not against the claim before the reset
    }

    // Job 14: a threshold starts its tutorial, taps continue it, and its end unlocks HUD features.
    [Fact]
    public void TutorialOnAThresholdUnlocksHudFeatures()
    {
        Start();
        Game.AddCash(299990);
        Host.RunFor(1f);
        Shows("Tutorial/Text: Nice profits! Buy more of a room to make it earn more.");
        Tap(T, 1f);
        Hides("Tutorial/Text");
        Hides("Game/HUD/Upgrades");
        Game.AddCash(10);
        Host.RunFor(1f);
        Shows("Tutorial/Text: You're rich! Upgrades are now open.");
        Shows("Tutorial/Tap: Tap to continue");
        Tap(T, 1f);
        Hides("Tutorial/Text");
        Shows("toggle Game/HUD/Upgrades off");
        Shows("toggle Game/HUD/Store off");
        Assert.True(TutorialManager.Instance.IsUnlocked(TutorialManager.Unlockable.UpgradesScreen));
    }
}
