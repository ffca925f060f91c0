/*
 * Simulates devices that share one Play Games cloud folder. A device is its own data folder under
 * m_root with the game's statics cleared. Boot builds the full main scene and runs it until the
 * game is ready. CloudOnly creates just a signed-in CloudSaveManager beside an unstarted game
 * controller. The tests check which profile wins when cloud saves conflict, a failed gold
 * purchase, analytics lines and recorded notifications.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;
using Xunit;

public class ServicesTests : IDisposable
{
    /// <summary>
    /// A unique root per test instance holds every device folder and the shared cloud folder.
    /// </summary>
    readonly string m_root = Path.Combine(Path.GetTempPath(), "services-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Every device with cloud enabled reads and writes this one file.
    /// </summary>
    string CloudFile => Path.Combine(m_root, "cloud", "DoomsdayClickerSaveFile.dat");

    public void Dispose()
    {
        // A last cloudless device and a data path outside m_root release the test's folders before
        // the root is deleted.
        Device("done", false);
        Host.DataPath = Directory.CreateTempSubdirectory("services-done").FullName;
        Directory.Delete(m_root, true);
    }

    // A device starting: its own data folder, the game's stores and configs empty as in a new process, Play Games over the shared cloud (or none).
    void Device(string name, bool cloud)
    {
        Host.Reset();
        Host.DataPath = Path.Combine(m_root, name);
        NewProcess.ClearStatics();
        // Null means Play Games has no cloud storage on this device.
        PlayGamesPlatform.CloudFolder = cloud ? Path.Combine(m_root, "cloud") : null;
    }

    // The whole game, booted offline on the main scene.
    ClickerGameController Boot(string name, bool cloud = false)
    {
        Device(name, cloud);
        MainScene.Build("http://127.0.0.1:9");
        // Eight seconds of frames let the whole game boot before GoodToGo is checked.
        Host.RunFor(8f);
        Assert.True(ClickerGameController.Instance.GoodToGo);
        return ClickerGameController.Instance;
    }

    // Only the cloud-save front, signed in; the game controller it asks is there but not started.
    CloudSaveManager CloudOnly(string name)
    {
        Device(name, true);
        PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build());
        // The sign-in must succeed, or the callback fails the test.
        PlayGamesPlatform.Instance.Authenticate(ok => Assert.True(ok), false);
        var game = new GameObject("Game").AddComponent<ClickerGameController>();
        // The controller becomes the singleton as soon as it is added, and it is disabled so its
        // Start never boots the game.
        Assert.Same(game, ClickerGameController.Instance);
        game.enabled = false;
        new GameObject("CloudSave").AddComponent<CloudSaveManagerInstancer>();
        return CloudSaveManager.Instance;
    }

    /// <summary>
    /// Builds a minimal profile whose lifetime and session earnings both equal earnings; guid tells
    /// the copies apart in assertions.
    /// </summary>
    static string Profile(double earnings, string guid) =>
        "{\"LifeTimeEarnings\":" + earnings + ",\"CurrentSessionCashTotal\":" + earnings + ",\"LifeTimeResets\":0," +
        "\"InvestorData\":{\"LifeTimeInvestorsEarned\":0,\"InvestorsGainedOnRestart\":0},\"SaveableActions\":0,\"ProfileGUID\":\"" + guid + "\"}";

    static void Save(CloudSaveManager cloud, double earnings, string guid)
    {
        cloud.Save(Profile(earnings, guid), new CloudSaveManager.Stats(earnings, 0, 0, earnings, 0, 0), "Total Mutants: 0");
        // One second of frames lets the save reach the cloud file.
        Host.RunFor(1f);
    }

    /// <summary>
    /// Returns the first matching component on any active object; First throws if there is none.
    /// </summary>
    static T Find<T>() where T : Component =>
        Host.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).First();

    string DataFile(string name) => File.ReadAllText(Path.Combine(Host.DataPath, name));

    [Fact]
    public void SecondDeviceWithAnOlderProfileLoadsTheCloudOne()
    {
        // Device b first saves a profile with no earnings and no cloud.
        Boot("b").SaveData(true);
        ClickerGameController a = Boot("a", cloud: true);
        a.AddCash(1000);
        a.SaveData(true);
        Host.RunFor(1f);
        Assert.Contains("\"LifeTimeEarnings\":1000", File.ReadAllText(CloudFile));

        // On a later start with cloud, b finds its local profile older and loads the cloud one
        // with earnings 1000.
        Assert.Equal(1000, Boot("b", cloud: true).LifeTimeEarnings);
    }

    [Theory]
    [InlineData(50.0)]
    [InlineData(500.0)]
    public void SavingKeepsTheHigherStats(double secondEarnings)
    {
        Save(CloudOnly("a"), 100, "A");
        CloudSaveManager b = CloudOnly("b");
        string loaded = null;
        b.OnCloudConflictResolved += profile => loaded = profile;
        Save(b, secondEarnings, "B");

        bool secondHigher = secondEarnings > 100;
        // With 50 the cloud keeps A's profile of 100 and hands it back to b through
        // OnCloudConflictResolved. With 500, b's save replaces it and no profile is handed back.
        Assert.Equal(secondHigher ? Profile(secondEarnings, "B") : Profile(100, "A"), File.ReadAllText(CloudFile));
        Assert.Equal(secondHigher ? null : Profile(100, "A"), loaded);
    }

    [Fact]
    public void OpeningBehindTheCloudResolvesTheConflictForTheHigherSave()
    {
        Save(CloudOnly("a"), 100, "A");
        Save(CloudOnly("b"), 200, "B");
        CloudSaveManager a = CloudOnly("a");
        string loaded = null;
        a.OnCloudConflictResolved += profile => loaded = profile;
        // Loading on a device that last saved 100 finds B's 200 in the cloud, which wins the
        // conflict.
        a.StartCoroutine(a.Load());
        Host.RunFor(1f);
        Assert.Equal(Profile(200, "B"), loaded);

        // neither copy in a conflict has stats: one is chosen and the save still goes through
        var stats = new CloudSaveManager.Stats(300, 0, 0, 300, 0, 0);
        CloudOnly("c").Save("{}", stats, "");
        Host.RunFor(1f);
        CloudOnly("d").Save("{}", stats, "");
        Host.RunFor(1f);
        Save(CloudOnly("c"), 400, "C");
        Assert.Equal(Profile(400, "C"), File.ReadAllText(CloudFile));
    }

    [Fact]
    public void GoldPurchaseIsAnsweredUnpaidAndAddsNoGold()
    {
        ClickerGameController game = Boot("gold");
        double gold = game.CurrentGoldTotal;
        game._clickerUIController.OpenIAPStore();
        Host.RunFor(1f);
        // Buying gold through the store leaves the total unchanged and shows the purchase-failed
        // message.
        Find<IAPPurchaseObjectController>().OnBuyClicked();
        Assert.Equal(gold, game.CurrentGoldTotal);
        Assert.True(SingletonInstance<MessagePopup>.Instance.Popup.gameObject.activeSelf);
        Assert.Equal(LocalizationManager.Instance.GetLocalizedText("Dialog_PurchaseFailed", "?"), SingletonInstance<MessagePopup>.Instance.MessageText.text);
    }

    [Fact]
    public void AnalyticsLinesForTheSession()
    {
        Boot("analytics");
        // Losing focus ends the session, so its stop event is written too.
        Host.SetFocus(false);
        // A line such as {"k":"SessionStart",...} splits on quotes into {, k, :, SessionStart, so
        // index 3 is the first field's string value.
        string[] events = File.ReadAllLines(Path.Combine(Host.DataPath, "analytics.jsonl")).Select(l => l.Split('"')[3]).ToArray();
        Assert.Contains("SessionStart", events);
        Assert.Contains("UserInfo", events);
        Assert.Contains("SessionStop", events);
    }

    [Fact]
    public void LeavingTheAppRecordsTheDailyAndBoostNotifications()
    {
        Boot("notify");
        // The active multiplier makes leaving the app record a boost notification beside the daily
        // one.
        AdBoostManager.Instance.SetMultiplier(2);
        Host.SetFocus(false);
        string recorded = DataFile("notifications.json");
        Assert.Contains("\"Id\": 0", recorded);
        Assert.Contains("\"Id\": 1", recorded);
        Assert.Contains(LocalizationManager.Instance.GetLocalizedText("Notification_Multiplier_Message", "?"), recorded);
    }
}
