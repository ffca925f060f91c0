#pragma warning disable CS0618
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GooglePlayGames;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using MiniJsonEL;
using UnityEngine;
using Xunit;

// Jobs 15-29 of shared/jobs.md on the main scene the start builds (17 has its own test; ServicesTests runs 21 and 22).
public class JobTestsB : IDisposable
{
    const string T = "Game/Popups/Tutorial/Continue", L = "Game/Main/Screens/Location1/Rooms/", D = "Game/Popups/Investors/Controls/";
    static readonly string GameData = Path.Combine(AppContext.BaseDirectory, "Resources", "game_data.json");

    public void Dispose()
    {
        // Read before Device, which points Host.DataPath at a new temporary folder, so the delete
        // removes the folder this test used.
        string used = Host.DataPath;
        Device();                                              // the static stores left empty for the tests after
        Directory.Delete(used, true);
    }

    // A fresh device: its own data folder, the game's stores and configs empty as in a new process.
    static void Device()
    {
        Host.Reset();
        // CreateTempSubdirectory gives a unique folder with the jobsB prefix, so no two tests
        // share saved data or analytics.
        Host.DataPath = Directory.CreateTempSubdirectory("jobsB").FullName;
        NewProcess.ClearStatics();
        PlayGamesPlatform.CloudFolder = null;
        AudioPlayingEvent.AudioClipFinished = AudioPlayingEvent.AudioClipFadingOut = null;   // music managers of scenes gone stay subscribed
    }

    // A new install opens the permission popup first; the answer is tapped (Allow or Deny).
    static ClickerGameController Boot(string permission = "Allow")
    {
        Device();
        MainScene.Build("http://127.0.0.1:9");
        // Eight seconds give the start-up time to show the permission popup; Tap fails its
        // assertion if the answer button is not there.
        Host.RunFor(8f);
        Tap("Game/Popups/Permission/" + permission);
        Host.RunFor(0.5f);
        // The game must be ready once the popup is answered; callers keep the returned Instance.
        Assert.True(ClickerGameController.Instance.GoodToGo);
        return ClickerGameController.Instance;
    }

    // Boots and plays the new player's doomsday intro to the main screen, as the walk-through's session 1.
    static ClickerGameController Start(string permission = "Allow")
    {
        var game = Boot(permission);
        // Each pair is a path to tap and the simulated seconds after it: two tutorial pages, two
        // red-button presses with 5 s for the doomsday to play, then two more pages, the last with
        // 1 s to close.
        foreach (var (path, wait) in new[] { (T, 0.5f), (T, 0.5f), (D + "RedButton", 0.5f), (D + "RedButton", 5f), (T, 0.5f), (T, 1f) })
        {
            Tap(path);
            Host.RunFor(wait);
        }
        return game;
    }

    // Past the intro with a fortune and 280 rooms' worth of purchases: the doomsday unlocks; its screen opened a second time (the first plays its tutorial).
    static ClickerGameController Doomsday(string permission = "Allow")
    {
        var game = Start(permission);
        game.AddCash(1e9);
        // Cash alone is set; the purchase count is written straight into LifeTimeUpgrades rather
        // than earned by buying rooms.
        game.LifeTimeUpgrades = 280;
        Continue();
        Tap("Game/HUD/Mutants");
        Continue();
        // Closing the perks panel and opening the screen again leaves the doomsday controls open
        // with no tutorial over them, which is what callers tap next.
        Tap(D + "Perks/Close");
        Host.RunFor(1f);
        Tap("Game/HUD/Mutants");
        Host.RunFor(1f);
        return game;
    }

    // Taps through whatever tutorial text shows.
    static void Continue()
    {
        Host.RunFor(1f);
        // Loops while a Continue button is listed, so it handles any number of tutorial pages,
        // including none.
        while (Screen.Contains("button " + T)) { Tap(T); Host.RunFor(1f); }
    }

    // The main scene against the server stand-in, started in-process on a free port with the given state.
    static IDisposable BootOnline(string state)
    {
        Device();
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string file = Path.Combine(Host.DataPath, "state.json");
        File.WriteAllText(file, state);
        var server = Program.Start(port, file, GameData);
        MainScene.Build("http://127.0.0.1:" + port);
        // The caller's using disposes the server after the test.
        return server;
    }

    // Frames of 20 ms, each as long in real time, so the server's answers arrive within the game's timeouts.
    static bool RunUntil(Func<bool> done, float seconds = 30)
    {
        // Each frame sleeps 20 ms and advances the game 0.02 s, so the 30 s default allows about
        // 1500 frames; done is asked once more at the end, so the result reflects the last frame
        // even when time ran out.
        for (float t = 0; t < seconds && !done(); t += 0.02f) { Thread.Sleep(20); Host.Step(0.02f); }
        return done();
    }

    static void Tap(string path) => Assert.True(HostConsole.Tap(path, out var m), m);
    static string Screen => HostConsole.Screen();
    /// <summary>
    /// With shown false it asserts absence; the failure message carries the whole screen dump.
    /// </summary>
    static void Shows(string text, bool shown = true) { string s = Screen; Assert.True(s.Contains(text) == shown, (shown ? "missing " : "still shown ") + text + ":\n" + s); }
    /// <summary>
    /// Clip names of the sources playing at this moment, so a short sound has to be checked right
    /// after what starts it.
    /// </summary>
    static string[] Sounds => SoundManager.Instance.soundSource.Where(s => s.isPlaying).Select(s => s.clip.name).ToArray();
    /// <summary>
    /// Each analytics line is split on double quotes and the fourth piece taken, the first string
    /// value: a line such as {"event":"ActiveMinute",...} gives ActiveMinute.
    /// </summary>
    static string[] Events => File.ReadAllLines(Path.Combine(Host.DataPath, "analytics.jsonl")).Select(l => l.Split('"')[3]).ToArray();

    [Fact]
    public void Job15SettingsShowStatsToggleAudioRateSupportAndSignIn()
    {
        Start();
        Tap(L + "Room0/Buy");
        // The first room pays 2 on its 2 s timer, so 2.5 s gives one payout, the lifetime 2.00 the
        // settings show.
        Host.RunFor(2.5f);
        Tap("Game/HUD/Settings");
        Host.RunFor(1f);
        Shows("Settings/Doomsdays: 1");
        Shows("Settings/Lifetime: 2.00");
        Tap("Game/Popups/Settings/Sound");
        Tap("Game/Popups/Settings/Music");
        Assert.False(SoundManager.Instance.IsSoundEnabled() || MusicManager.Instance.IsMusicEnabled());
        Tap("Game/Popups/Settings/Rate");
        Tap("Game/Popups/Settings/Support");
        Tap("Game/Popups/Settings/MoreGames");
        // MoreGames records no link: only the rate and support URLs appear, in that order.
        Assert.Equal(new[] { Links.RateGame(), Links.CustomerSupport() }, UnityEngine.Application.OpenedURLs);
        // Rate also stores the rated flag in PlayerPrefs.
        Assert.Equal(1, PlayerPrefs.GetInt("HasRatedGame", 0));
        Tap("Game/Popups/Settings/Achievements");
        Host.RunFor(1f);
        Shows("Message/Text: Could not sign in to Game Center.");
        // The sign-in failure message is dismissed before Saved Games is tried.
        Tap("Game/Popups/Message/Yes");
        Host.RunFor(1f);
        Tap("Game/Popups/Settings/SavedGames");                // no Play Games account on this device
        Host.RunFor(1f);
        Shows("Message/Text: Sign in to Google Play Games to use saved games.");
    }

    [Fact]
    public void Job16OddballsFromTheDataArePickedByWeightAddedAndGivePerks()
    {
        Boot();
        var oddballs = OddballManager.Instance;
        Assert.Equal(6, oddballs.Oddballs.Count(o => o.IsValid));
        // A fixed seed makes the 700 picks repeatable. With weights 40:30, oddball 0 is expected
        // about 400 times (700·40/70), and 360 to 440 allows the spread.
        UnityEngine.Random.seed = 16;
        var picks = Enumerable.Range(0, 700).Select(_ => oddballs.GetRandomOddball().OddballID).ToList();
        Assert.Equal(new[] { 0, 1 }, picks.Distinct().OrderBy(i => i));     // only the first location's, weights 40:30
        Assert.InRange(picks.Count(i => i == 0), 360, 440);

        Oddball robot = oddballs.Oddballs[1], lizard = oddballs.Oddballs[4], cyborg = oddballs.Oddballs[5];
        oddballs.AddOddball(robot);
        // Owned counts distinct oddballs added, here the robot alone, out of the six valid ones.
        oddballs.GetUniqueOddballCount(out int owned, out int total);
        Assert.Equal((1, 6), (owned, total));
        Assert.False(oddballs.IsAllUnlockedUpToEnvironment());
        var perks = oddballs.PerksManager;
        // Perks come from three oddballs at once; removing the robot's brings the sector's coin
        // drop back to 0, so the 0.5 was the robot's alone.
        foreach (var o in new[] { robot, lizard, cyborg }) perks.AddPerks(o);
        Assert.Equal(0.5f, perks.GetSectorPerk(0).CoinDropAmount);
        Assert.Equal(1f, perks.GetRoomPerk(2, (int)ClickerConstants.TopicType.Keno).BonusOutput);
        Assert.Equal(2, perks.GetDroneMultiplierBonus());
        perks.RemovePerks(robot);
        Assert.Equal(0f, perks.GetSectorPerk(0).CoinDropAmount);
    }

    [Fact]
    public void Job18InboxGiftOnTheServerPaysOnceThroughThePopup()
    {
        // One app message of SubType 0: cash SC 1000000 and mutants 10 as strings, gold PC 200 as
        // a number.
        using var server = BootOnline("{\"messages\":[{\"type\":\"app\",\"data\":{\"SubType\":0,\"title\":\"Gift\",\"SC\":\"1000000\",\"PC\":200,\"Mutants\":\"10\"}}]}");
        Assert.True(RunUntil(() => Screen.Contains("Inbox/Title: Gift")));
        Shows("Inbox/Cash/Amount: 1 Million");
        var game = ClickerGameController.Instance;
        Tap("Game/Popups/Inbox/Collect");
        Host.RunFor(1f);
        // Cash 1000004 is the gift's million on top of the 4 already held; gold and mutants are
        // exactly the gift's.
        Assert.Equal(new[] { 200.0, 1000004, 10 }, new[] { game.CurrentGoldTotal, game.CurrentCashTotal, InvestorManager.Instance.CurrentInvestorTotal });

        Host.SetFocus(false);
        Host.SetFocus(true);                                   // the resume polls the inbox again
        // A condition that is never true just runs 2 s of real-time frames, so a second answer
        // could arrive; the gold staying at 200 shows the gift paid once.
        RunUntil(() => false, 2);
        Shows("Inbox/Title", false);
        Assert.Equal(200, game.CurrentGoldTotal);
    }

    [Fact]
    public void Job19SettingsShowThePCubedIdAndTheDebugGuiLogsIn()
    {
        using var server = BootOnline("{}");
        // Polls until the server has given the game an account ID.
        Assert.True(RunUntil(() => TIRPCubedManager.Instance.PCubedID != 0));
        long id = TIRPCubedManager.Instance.PCubedID;
        Tap("Game/HUD/Settings");
        Host.RunFor(1f);
        Shows("Settings/Id: ID: " + id);
        Tap("Game/Popups/Settings/Debug");
        Shows("gui-label Connected to PCubed: Yes");
        User user = null;
        // Subscribed before the tap, so the user the login yields is captured.
        CoreObjectManager.ServiceManager.GetService<UserService>().LoginChanged += u => user = u;
        // The debug GUI's button is tapped by its label.
        Tap("Login to PCubed");
        Assert.True(RunUntil(() => user?.PCubedID == id));     // the stored credentials log in to the same account
        Shows("gui-label Current User ID: " + id);
    }

    [Fact]
    public void Job20AnalyticsRecordTheFunnelsAndTheActiveMinute()
    {
        Start();
        Tap(L + "Room0/Buy");
        Host.RunFor(45f, 0.1f);
        // Assert.Subset checks that each of the three names was logged at least once; other events
        // may appear too.
        Assert.Subset(Events.ToHashSet(), new HashSet<string> { "funnel.nuf", "funnel.room", "ActiveMinute" });
    }

    [Fact]
    public void Job23MusicThemesCycleTheWheelAndSpaceBaseHaveTheirsAndButtonsSound()
    {
        var game = Start();
        var music = MusicManager.Instance;
        Tap("Game/HUD/Settings");                              // the settings screen starts the main theme
        // The tap's selection sound is checked at once, while it still plays.
        Assert.Contains("selection", Sounds);
        Tap("Game/HUD/Home");
        Assert.True(music.IsCurrentlyPlaying(MusicTrackType.Main0));
        // 61 s of play takes the music from the first main theme to the second.
        Host.RunFor(61f, 0.1f);
        Assert.True(music.IsCurrentlyPlaying(MusicTrackType.Main1));

        game.AddCash(1e6);
        game.LifeTimeUpgrades = 450;
        // Each buy gets its own frame, 0.05 s after the last.
        foreach (var room in new[] { "Room0", "Room1", "Room2" }) { Host.Step(0.05f); Tap(L + room + "/Buy"); }
        Continue();
        Tap("Game/HUD/Wheel");
        Continue();
        Assert.True(music.IsCurrentlyPlaying(MusicTrackType.Wheel));
        Tap("Game/Popups/Wheel/Spin");
        Host.RunFor(0.5f);
        Assert.True(music.IsCurrentlyPlaying(MusicTrackType.WheelPost));
        Assert.Contains("wheelSpin", Sounds);
        Host.RunFor(7f);
        Continue();
        Tap("Game/Main/Arrows/Rocket");
        Host.RunFor(1f);
        Assert.True(music.IsCurrentlyPlaying(MusicTrackType.SpaceBaseNoFriends));

        var cue = ScriptableObject.CreateInstance<AudioEvent>();  // a minute long, fading in over 1 s and out over 2 s
        // 60·8000 samples at 8000 Hz on one channel make the 60 s clip.
        cue.Sample = AudioClip.Create("Faded", 60 * 8000, 1, 8000, false);
        cue.DoFadeIn = cue.DoFadeOut = true;
        cue.FadeIn = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        cue.FadeOut = AnimationCurve.Linear(0f, 1f, 2f, 0f);
        var faded = music.CreatePlayingEvent(MusicTrackType.Button, cue);
        // Each frame advances the host 0.25 s and calls the event's Update directly.
        void Frames(int n) { for (int i = 0; i < n; i++) { Host.Step(0.25f); faded.Update(); } }
        faded.Play();
        Frames(1);
        faded.Stop();                                          // stopped early: its fade-out ends within the fade-in's time
        // Stopped after 0.25 s of fade-in, it no longer plays after 0.5 s more.
        Frames(2);
        Assert.False(faded.IsPlaying);
        faded.Play();
        Frames(4);                                             // faded in after 1 s, it plays on
        Assert.Equal(AudioPlayingEvent.PlayState.Playing, faded.State);
    }

    [Fact]
    public void Job24DoomsdaySharePanelIsFilledAndPostingTakesTheScreenshotAndReports()
    {
        // Two red-button presses 0.5 s apart, then 6 s for the doomsday to reach its share panel.
        Doomsday();
        Tap(D + "RedButton");
        Host.RunFor(0.5f);
        Tap(D + "RedButton");
        Host.RunFor(6f);
        // The intro's doomsday was the first, so this one is #2.
        Shows("Investors/Share/Doomsdays: Doomsday #2");
        Shows("Investors/Share/Mutants: 2 Mutants!");
        Tap("Game/Popups/Investors/Share/Post");
        Host.RunFor(1f);
        Shows("Share/Post", false);
        // Posting writes exactly one screenshot into the temporary cache path.
        Assert.Single(Directory.GetFiles(UnityEngine.Application.temporaryCachePath, "DC_ScreenShot_*.png"));
        Assert.Contains("SocialShare_UI", Events);
    }

    [Fact]
    public void Job25HudHomeBackGoldBadgesTipsHumansAndTheYesNoDialog()
    {
        var game = Doomsday();
        Shows(D + "PerRoom: 1 Human");
        Tap("Game/HUD/Home");                                  // closes the open HUD popup
        Host.RunFor(1f);
        Shows("toggle Game/HUD/Mutants on", false);
        Tap("Game/HUD/Settings");
        Host.RunFor(1f);
        // Escape acts as back and closes the settings popup.
        Input.PressKey(KeyCode.Escape);
        Host.RunFor(1f);
        Shows("Settings/Close", false);

        // The whole tip line is kept, so its absence after 8 s means the tip changed or hid.
        string tip = Screen.Split('\n').Single(l => l.Contains("HUD/Tip"));
        game.AddGold(100);
        Host.RunFor(8f);
        Shows(tip, false);
        Shows("Game/HUD/Gold/Amount: 100");

        Tap("Game/HUD/Mutants");
        Host.RunFor(1f);
        Tap(D + "Perks/Claim");
        Host.RunFor(1f);
        Shows("Dialog/Title: Gain Mutants");                  // fewer than five mutants to gain
        Tap("Game/Popups/Dialog/YesNo/No");
        Host.RunFor(1f);
        Shows("Dialog/Title", false);
        // Answering No leaves the mutant count at 0.
        Assert.Equal(0, InvestorManager.Instance.CurrentInvestorTotal);

        int answered = 0;                                      // a Yes that opens a follow-up leaves the follow-up its own callback
        // Both dialog kinds are checked: the message's Yes opens a second message whose Yes
        // counts, and the dialog's Yes opens an info dialog whose OK counts; 2 means each
        // follow-up kept its own callback.
        MessagePopup.ShowMessage("First", "Title", false, null, null, () => MessagePopup.ShowMessage("Second", "Title", false, null, null, () => answered++));
        Tap("Game/Popups/Message/Yes");
        Tap("Game/Popups/Message/Yes");
        PopupDialog.Instance.ShowYesNoDialog("First", "", null, () => PopupDialog.Instance.ShowInfoDialog("Second", "", null, () => answered++));
        Tap("Game/Popups/Dialog/YesNo/Yes");
        Tap("Game/Popups/Dialog/OK");
        Assert.Equal(2, answered);
    }

    [Fact]
    public void Job26LongPressShowsTheRoomInfoBox()
    {
        var game = Start();
        game.AddCash(100);
        Tap(L + "Room0/Buy");
        // Nine More taps after the first buy make ten owned, the level the info box reports as
        // Profit Speed 2x; the 100 cash covers them.
        for (int i = 0; i < 9; i++) { Host.Step(0.05f); Tap(L + "Room0/Owned/More"); }
        Tap(L + "Room0/Info");
        Host.RunFor(0.5f);
        Shows(L + "Room0/Info/RoomInfo(Clone)/Speed: Profit Speed 2x");
        Shows(L + "Room0/Info/RoomInfo(Clone)/Profit: Workshop Output +0%");
        Tap(L + "Room0/InfoHide");
        Assert.True(Host.LiveObjects().Single(g => Host.PathOf(g) == L + "Room0/Info/RoomInfo(Clone)").GetComponent<Animation>().isPlaying);   // its exit animation
    }

    [Fact]
    public void Job27RoomsShowEffectsRarityPropsCharactersCullingAndTheirSectorsArt()
    {
        var game = Start();
        Tap(L + "Room0/Buy");
        Host.RunFor(0.2f);
        Shows(L + "Room0/Fx/UnlockEffect(Clone)/Effect/Text: Unlocked!");
        game.AddCash(10000);
        // Twenty-four more make 25 owned, where the Silver prop shows and Bronze no longer does.
        for (int i = 0; i < 24; i++) { Host.Step(0.05f); Tap(L + "Room0/Owned/More"); }
        Host.RunFor(3f);
        Shows(L + "Room0/Locator/Props/Silver: Silver");
        Shows(L + "Room0/Locator/Props/Bronze", false);

        var room = Host.LiveObjects().Single(g => Host.PathOf(g) == L + "Room0");
        var alien = OddballManager.Instance.Oddballs[0].Data.Resource;
        // The builder creates an oddball rig under the room's Locator with animation and audio on;
        // tapping its Voice plays a clip whose name starts with Oddball_AlienVoice.
        var rig = new OddballRigCreationWizard().EnableAnimation(room.GetComponent<Room>()).EnableAudio().Build(room.transform.Find("Locator"), alien);
        Assert.True(rig.GetComponent<Animation>().isPlaying);
        Tap(L + "Room0/Locator/OddballRig(Clone)/Voice");
        Assert.Contains(Sounds, s => s.StartsWith("Oddball_AlienVoice"));

        room.transform.localPosition = new Vector3(0, 5000, 0);   // scrolled off the screen
        Host.Step(0.05f);
        // One step after the move, the off-screen room's Locator is gone from the dump.
        Shows(L + "Room0/Locator", false);
        Tap("Game/Main/Arrows/Next");
        Host.RunFor(1f);
        string all = string.Join("\n", Host.LiveObjects().Select(Host.PathOf));
        // After moving to the second location, both locations' backdrops exist, each under its own
        // Background.
        Assert.True(all.Contains("Location1/Background/Backdrop1(Clone)") && all.Contains("Location2/Background/Backdrop2(Clone)"), all);
    }

    [Fact]
    public void Job28PermissionPopupAllowAsksTheDeviceAndDenyLeavesSharingToTheMessage()
    {
        Boot();
        var permissions = Singleton<PermissionsManager>.Instance;
        // Allow on the popup leaves the storage permission granted, and the analytics line records
        // both popups as allowed.
        Assert.True(permissions.IsPermissionAllowed(PermissionsManager.Permission.WRITE_EXTERNAL_STORAGE));
        Assert.Contains(File.ReadAllLines(Path.Combine(Host.DataPath, "analytics.jsonl")),
            l => l.Contains("IVI_Permission") && l.Contains("\"InternalPopupAllowed\":1,\"SystemPopupAllowed\":1"));
        var answers = new List<bool>();
        Action<bool> listen = answers.Add;
        PermissionsManager.PermissionsRequestReturned += listen;
        // An answer string other than a grant reports false to listeners; the listener is removed
        // at once so no later test sees it.
        permissions.OnPermissionsRequestReturned("maybe");
        PermissionsManager.PermissionsRequestReturned -= listen;
        Assert.Equal(new[] { false }, answers);

        // Doomsday boots a new device and answers Deny, so the permission state starts over.
        Doomsday("Deny");
        Assert.False(Singleton<PermissionsManager>.Instance.IsPermissionAllowed(PermissionsManager.Permission.WRITE_EXTERNAL_STORAGE));
        Assert.Contains(File.ReadAllLines(Path.Combine(Host.DataPath, "analytics.jsonl")),
            l => l.Contains("IVI_Permission") && l.Contains("\"InternalPopupAllowed\":0,\"SystemPopupAllowed\":0"));
        Tap(D + "RedButton");
        Host.RunFor(0.5f);
        Tap(D + "RedButton");
        Host.RunFor(6f);
        Tap("Game/Popups/Investors/Share/Post");
        Host.RunFor(1f);
        // With storage denied, Post shows the permission message, keeps the Post button and logs
        // no share.
        Shows("Game/Popups/Message/Text: Allow storage access to share your doomsday.");
        Shows("button Game/Popups/Investors/Share/Post");
        Assert.DoesNotContain("SocialShare_UI", Events);
    }

    [Fact]
    public void Job29GeneratorEconomyBuysEarnsLevelsUpgradesAndSaves()
    {
        var game = Boot();
        var data = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(GameData));
        var games = (List<object>)data["Games"];
        // Builds a manager from the bundled data: the Casinos lists with three null entries
        // appended, and 60 generators that copy the five Games entries in turn, ten to a location.
        // For example, k = 23 copies Games[3] as Gen23 in Location3 (23/10 + 1).
        CurrencyGeneratorManager Load()
        {
            var manager = new GameObject("Generators").AddComponent<CurrencyGeneratorManager>();
            manager.LoadGameLevelData((List<object>)data["GameLevels"]);
            manager.LoadGeneratorListData(((List<object>)data["Casinos"]).Concat(new object[3]).ToList());
            manager.LoadCurrencyGeneratorData(Enumerable.Range(0, 60).Select(k => (object)new Dictionary<string, object>((Dictionary<string, object>)games[k % 5])
                { ["ObjectId"] = "Gen" + k, ["locationId"] = "Location" + (k / 10 + 1) }).ToList());
            return manager;
        }
        var generators = Load();
        generators.GetGeneratorList(0).Purchase();             // the first list costs nothing
        var workshop = generators.GetGenerator(0, 0);
        workshop.Update();
        workshop.Purchase();
        // The purchase spends the 4 held, leaving 0, and one generator paying 2 every 2 s gives 1
        // per second.
        Assert.Equal((1, 0.0, 1.0), (generators.NumGeneratorsUnlocked, game.CurrentCashTotal, generators.TotalValuePerSecond()));
        Host.SetFocus(true);
        // 2.1 s covers one 2 s timer, paying 2.
        Host.RunFor(2.1f);
        Assert.Equal(2, game.CurrentCashTotal);

        int levelUps = 0;
        workshop.OnLevelUp += (g, from, to) => levelUps++;
        game.AddCash(100);
        for (int i = 0; i < 9; i++) workshop.PurchaseMore();
        // Nine more make ten owned, which crosses the first level exactly once.
        Assert.Equal((1, 1), (levelUps, workshop.CurrentLevel.Level));
        Assert.Equal(20, generators.TotalValuePerSecond());    // ten rooms, twice as fast
        generators.UpgradePurchased(new CurrencyGenerator(generators) { ItemTopic = ClickerConstants.TopicType.All, UpgradeType = ClickerConstants.UpgradeType.Profit, Reward = 100 });
        // After the all-topics Profit upgrade, 10 s earn 400, that is 40 per second, double the 20
        // before it.
        Assert.Equal(400, generators.AmountEarned(10, false));
        workshop.DowngradeTopic(ClickerConstants.UpgradeType.Profit, 2);
        workshop.DowngradeTopic(ClickerConstants.UpgradeType.Speed, 2);
        Assert.Equal(10, generators.TotalValuePerSecond());    // each downgrade undoes a doubling

        var saved = generators.CurrencyGeneratorsToDictionary();
        var lists = generators.GeneratorListsToDictionary();
        var loaded = Load();
        // Lists are restored before generators, and the unlocked count is recomputed after both.
        loaded.GeneratorListsFromDictionary(lists);
        loaded.CurrencyGeneratorsFromDictionary(saved);
        loaded.UpdateNumGeneratorsUnlocked();
        // The reload keeps the ten owned and level 1 from the saved dictionaries.
        Assert.Equal((1, 10.0, 1), (loaded.NumGeneratorsUnlocked, loaded.GetGenerator(0, 0).CurrentCount, loaded.GetGenerator(0, 0).CurrentLevel.Level));
    }

    [Fact]
    public void Job29ConfigsWrappersWheelZonesAndRemoteSettings()
    {
        var game = Boot();
        var project = ProjectConfig.Instance;
        Assert.NotNull(project.GetConfig<ScriptableObject>());
        Assert.Null(project.GetConfig(typeof(ScriptableObject)));   // the Type overload wants the exact type

        // minAngle above maxAngle makes a zone that wraps past 0°, so 300 to 30 holds 350 and 10
        // but not 100.
        var wrapping = new SpinWheelData { minAngle = 300, maxAngle = 30, value = 4 };
        var plain = new SpinWheelData { minAngle = 30, maxAngle = 90, value = 2 };
        Assert.True(wrapping.InZone(350) && wrapping.InZone(10) && !wrapping.InZone(100) && plain.InZone(60));
        Assert.Equal((360f, 60f), (wrapping.GetMiddleOfZone(), plain.GetMiddleOfZone()));
        Assert.True(wrapping.ShouldPlayGingle() && !plain.ShouldPlayGingle());
        game.HasBought4xWheel = true;
        // With the 4x wheel bought, each zone's real value is one more: 4 gives 5 and 2 gives 3.
        Assert.Equal((5, 3), (wrapping.GetRealValue(), plain.GetRealValue()));

        var settings = SettingsManager.Instance;
        Assert.Equal((60, 10), (settings.AdBoostExpirationMinutes, settings.ParseRefreshMinutes));   // the bundled data's
        // Rows pair a Setting with a Value: INITIAL_SHARE_BONUS as the long 5 sets the mutants'
        // bonus to 5, and the string "false" turns Unity Ads off.
        settings.Setup(new List<object> { new Dictionary<string, object> { ["Setting"] = "INITIAL_SHARE_BONUS", ["Value"] = 5L },
                                          new Dictionary<string, object> { ["Setting"] = "UNITY_ADS_ENABLED", ["Value"] = "false" } });
        Assert.Equal(5, InvestorManager.Instance.Bonus);
        Assert.False(settings.UnityAdsEnabled);
    }
}
