/*
 * Builds a small scene by hand and drives the screens through it with host frames. The scene holds
 * a disabled ClickerGameController, a HUD ClickerUIController with a main-screen animation and one
 * unlockable button, and the game's singleton managers as bare components. It also holds a
 * permissions popup and a TutorialManager wired to its popup view. The tests check that popups
 * block and unblock input in pairs, that stopping a custom tutorial completes it, the drone
 * video's multiplier with an oddball perk, and the duplicate oddball reward split. TT, UL and CT
 * shorten the tutorial and unlockable enum names.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using TT = Tutorial.TutorialType;
using UL = TutorialManager.Unlockable;
using CT = Tutorial.CompletionType;

// The screens on a small scene: the game controller is there but never started (its Start boots the whole game).
public class ScreensTests
{
    readonly ClickerGameController game;
    readonly ClickerUIController ui;
    readonly TutorialManager tutorials;
    readonly GameObject hudButton;

    public ScreensTests()
    {
        Host.Reset();
        Host.DataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "screens-tests-" + Guid.NewGuid().ToString("N"));
        hudButton = new GameObject("UpgradesButton");
        game = Add<CanvasGroup>("Game").gameObject.AddComponent<ClickerGameController>();
        game.enabled = false;

        ui = Add<ClickerUIController>("HUD");
        game._clickerUIController = ui;
        ui.ScreenMask = new GameObject("Mask");
        var main = ui.MainScreenAnimation = Add<MainScreenAnimation>("Main");
        main.Content = new GameObject("Content");
        // The main-screen animation uses a linear curve and lasts 0.2 s.
        main.Curve = AnimationCurve.Linear(0, 0, 1, 1);
        main.MaxTime = 0.2f;
        // Only the upgrades screen has a HUD button bound to its unlockable.
        ui.UnlockableButtons = new[] { new ClickerUIController.UnlockableButton { Unlockable = UL.UpgradesScreen, Button = hudButton } };

        // Each manager sits on its own object named after its type. This lets code that reaches
        // these singletons find an instance without their full setup.
        foreach (var type in new[] { typeof(SoundManager), typeof(MusicManager), typeof(ClickerAnalytics), typeof(CasinoManager),
                                     typeof(LevelUpObjectManager), typeof(InvestorManager), typeof(SettingsManager), typeof(AdBoostManager),
                                     typeof(AdvertisingManager), typeof(OddballManager), typeof(FairieManager) })
            new GameObject(type.Name).AddComponent(type);
        new DevicePermissions().RequestPermissions(new[] { "android.permission.WRITE_EXTERNAL_STORAGE" });   // granted before: no permission popup
        Add<PermissionsPopup>("Permissions").Popup = MakePopup("PermissionsPopup");

        tutorials = Add<TutorialManager>("Tutorials");
        // Starts empty; MakeTutorial adds each tutorial a test needs.
        tutorials.Tutorials = new List<Tutorial>();
        tutorials.ClickerUIController = ui;
        var popup = Add<Popup>("TutorialPopup", ui.transform);
        var view = tutorials.Popup = popup.gameObject.AddComponent<TutorialPopupController>();
        view.Text = Add<Text>("Text", popup.transform);
        view.ExpressionStates = new GameObject[0];
        view.TapToContinueVisual = new GameObject("Tap");
        view.TapToContinueButton = Add<Button>("TapButton", popup.transform).gameObject;
        // The tutorial popup starts hidden, so it appears only when a tutorial shows it.
        popup.gameObject.SetActive(false);
    }

    /// <summary>
    /// SetParent with a null parent keeps the object at the scene root, and false keeps its local
    /// transform.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Builds a settings row in the Setting/Value shape that the managers' loaders read, as used by
    /// the drone and oddball tests.
    /// </summary>
    static Dictionary<string, object> Row(string setting, object value) =>
        new Dictionary<string, object> { { "Setting", setting }, { "Value", value } };

    Popup MakePopup(string name)
    {
        var popup = Add<Popup>(name, ui.transform);
        popup.gameObject.SetActive(false);
        return popup;
    }

    /// <summary>
    /// The ObjectID is the enum name and the parts get TextKeys Part0, Part1 and so on. For
    /// example, 1 part gives a single "Part0".
    /// </summary>
    Tutorial MakeTutorial(TT type, CT completion, int parts, UL unlock)
    {
        var t = ScriptableObject.CreateInstance<Tutorial>();
        t.ObjectID = type.ToString(); t.Type = type; t.CompletionTrigger = completion; t.Unlockables = new[] { unlock };
        t.PreRequisites = new List<Tutorial>();
        t.Parts = new List<Tutorial.TutorialPart>();
        for (int i = 0; i < parts; i++) t.Parts.Add(new Tutorial.TutorialPart { TextKey = "Part" + i });
        tutorials.Tutorials.Add(t);
        return t;
    }

    /// <summary>
    /// Input counts as open while the HUD's CanvasGroup is interactable.
    /// </summary>
    bool InputOpen => ui.GetComponent<CanvasGroup>().interactable;

    [Fact]
    public void PopupTransitionsBlockInputInPairsAndBackKeyCloses()
    {
        var popup = MakePopup("Settings");
        popup.Animation = popup.gameObject.AddComponent<Animation>();
        // Both clips last 0.5 s, so the 0.6 s runs below let each animation finish.
        popup.Animation.AddClip(new AnimationClip("enter", 0.5f), "enter");
        popup.Animation.AddClip(new AnimationClip("exit", 0.5f), "exit");
        popup.OnEnterAnimation = "enter";
        popup.OnExitAnimation = "exit";
        var close = Add<Button>("Close", popup.transform);
        close.gameObject.AddComponent<BackButtonController>();
        // The close button also gets a BackButtonController, so the Escape key can reach
        // ClosePopup through it.
        close.onClick.AddListener(popup.ClosePopup);
        Host.Step(0.01f);

        ui.BlockInput();                                   // an outer hold outlives the popup's own pairs
        popup.OpenPopup();
        Host.RunFor(0.6f);
        Assert.False(InputOpen);
        // A single unblock reopens input, which shows the popup's own block and unblock were
        // balanced.
        ui.UnblockInput();
        Assert.True(InputOpen);

        // Escape is routed to the back button, which closes the popup.
        Input.PressKey(KeyCode.Escape);
        Host.Step(0.01f);
        Assert.False(InputOpen);                           // blocked while the exit animation plays
        Host.RunFor(0.6f);
        Assert.False(popup.gameObject.activeSelf);
        Assert.True(InputOpen);
    }

    [Fact]
    public void StopTutorialCompletesAWaitingCustomTutorial()
    {
        // A Custom trigger with one part means clicking through the text does not finish the
        // tutorial; it waits instead.
        var tutorial = MakeTutorial(TT.UsePressureGauge, CT.Custom, 1, UL.ShopScreen);
        Tutorial waiting = null, ended = null;
        tutorials.OnTutorialWaiting += t => waiting = t;
        tutorials.OnTutorialEnded += t => ended = t;
        Host.Step(0.01f);
        tutorials.StartTutorial(tutorial.Type);
        Host.RunFor(0.5f);
        // Clicking past the only part puts the tutorial into its waiting state.
        tutorials.OnTutorialButtonClicked();
        Host.RunFor(0.5f);

        Assert.Same(tutorial, waiting);
        // StopTutorial marks it complete, raises OnTutorialEnded and unlocks the shop screen.
        tutorials.StopTutorial(tutorial.Type);
        Assert.True(tutorial.Complete);
        Assert.Same(tutorial, ended);
        Assert.True(tutorials.IsUnlocked(UL.ShopScreen));
    }

    [Fact]
    public void DroneVideoGivesTheConfiguredMultiplierPlusTheOddballPerk()
    {
        // The configured drone reward is a multiplier of 3 lasting 120 s.
        FairieManager.Instance.LoadFromParse(new List<object> { Row("IVI_DRONE_MULTIPLIER", 3L), Row("IVI_DRONE_DURATION", 120L) });
        var oddball = new Oddball(0) { Data = new OddballData() };
        // The oddball's perk adds 2 to the drone multiplier once it is registered with the perks
        // manager.
        oddball.Data.Setup(new Dictionary<string, object> { { "PerkType", "IVIDroneMultiplier" }, { "PerkParameter", 2.0 } }, OddballManager.Instance);
        // A video is cached first so that the watch click finds one ready; the 3 s run lets the
        // cache finish.
        SingletonInstance<AdvertisingManager>.Instance.CacheVideo(ready => { });
        var drone = Add<IviPopup>("Drone");
        drone.Popup = MakePopup("DronePopup");
        drone.DroneCharacter = new GameObject("Character");
        Host.RunFor(3f);
        OddballManager.Instance.PerksManager.AddPerks(oddball);

        drone.ShowIviPopup();
        drone.WatchVideoClick();
        Host.RunFor(4f);
        // 3 from the settings plus 2 from the perk gives 5.
        Assert.Equal(5, AdBoostManager.Instance.ExtraMultiplier);
        // The 120 s boost has lost only the few seconds already run, so it lies between 110 and
        // 120.
        Assert.InRange(AdBoostManager.Instance.ExtraBoostTimeRemaining, 110, 120);
        // After watching, the next drone sighting is pushed more than 1000 s ahead.
        Assert.True(game.IVIDroneNextSeen > DateTime.Now.AddSeconds(1000));
        Assert.True(InputOpen);

        OddballManager.Instance.PerksManager.RemovePerks(oddball);
        // Removing the perk leaves only the configured 3.
        Assert.Equal(3, AdBoostManager.Instance.ExtraMultiplier);
    }

    [Fact]
    public void DuplicateOddballRewardFollowsTheProportions()
    {
        var oddballs = OddballManager.Instance;   // cash at the earnings threshold x reward seconds, mutants, or gold
        // With only the gold proportion nonzero, the duplicate reward is 10 gold.
        oddballs.SetupOddballSettings(new List<object> { Row("DuplicateOddballCoinProportion", 0L), Row("DuplicateOddballMutantProportion", 0L), Row("DuplicateOddballGoldProportion", 1L), Row("DuplicateOddballGoldReward", 10L) });
        oddballs.GenerateOddballDuplicateReward();
        oddballs.CommitPendingRewards();
        Assert.Equal(10, game.CurrentGoldTotal);
        // The gold reward added no cash.
        Assert.Equal(0, game.CurrentCashLerpTotal);

        // Only coin now: the cash reward is the earnings threshold times the reward seconds.
        oddballs.SetupOddballSettings(new List<object> { Row("DuplicateOddballCoinProportion", 1L), Row("DuplicateOddballGoldProportion", 0L), Row("DuplicateOddballCoinReward", 15L), Row("DuplicateOddballCoinEarningsThreshold", 100L) });
        oddballs.GenerateOddballDuplicateReward();
        oddballs.CommitPendingRewards();
        Assert.Equal(1500, game.CurrentCashLerpTotal);     // no income yet, so the threshold's 100/s for 15 s
    }
}
