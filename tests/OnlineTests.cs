using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;
using Xunit;

// The online side (PCubedManager, WWWRequestManager, TIRPCubedManager, the SDK) against the server stand-in.
public class OnlineTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder, and the constructor makes it the host's data path.
    /// The storage file and the server's state file therefore never mix between tests.
    /// </summary>
    readonly string m_dir = Directory.CreateTempSubdirectory("online").FullName;
    readonly string m_gameData = Path.Combine(AppContext.BaseDirectory, "Resources", "game_data.json");
    /// <summary>
    /// Chosen once per instance, so a test can stop and reboot the client while still reaching the
    /// same server.
    /// </summary>
    readonly int m_port = FreePort();
    IDisposable m_server;
    ConnectionConfig m_config;
    PCubedManager m_pcm;
    TIRPCubedManager m_tir;

    /// <summary>
    /// The host is reset before the data path is set, so the new path belongs to this test's fresh
    /// host.
    /// </summary>
    public OnlineTests() { Host.Reset(); Host.DataPath = m_dir; }
    /// <summary>
    /// m_server stays null in tests that never call StartServer, hence the null-conditional call.
    /// </summary>
    public void Dispose() { m_server?.Dispose(); Host.Reset(); ResetStatics(); }

    // The game's stores and configs empty, as in a new process (the main scene's connection config among them).
    static void ResetStatics()
    {
        NewProcess.ClearStatics();
        CoreObjectManager.ServiceManager = null;
    }

    string StateFile => Path.Combine(m_dir, "state.json");
    /// <summary>
    /// The state file is parsed again on every read, so a count always reflects what the server has
    /// written so far.
    /// </summary>
    JsonArray ServerUsers => JsonNode.Parse(File.ReadAllText(StateFile))["users"].AsArray();

    /// <summary>
    /// Binding to port 0 lets the operating system pick an unused port. The listener is stopped at
    /// once so that the server can bind the number it reported.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// GetField returns null for a missing name, so a renamed private field makes this throw rather
    /// than silently skip the setting.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    // Frames of 20 ms, each as long in real time, so loopback HTTP answers within the simulated time-outs.
    static bool RunUntil(Func<bool> done, float seconds = 30)
    {
        // The condition is tested before each frame, and the simulated time advances by 0.02 per
        // frame. The default 30 s allows about 1500 frames, each slept for 20 ms of real time.
        for (float t = 0; t < seconds && !done(); t += 0.02f) { Thread.Sleep(20); Host.Step(0.02f); }
        // Checked once more after the loop, so a condition met on the final frame still counts as
        // success.
        return done();
    }

    void StartServer() => m_server = Program.Start(m_port, StateFile, m_gameData);

    // The scene's PCubed object: PCubedManager with its connection config, and TIRPCubedManager beside it.
    void Boot()
    {
        // A ProjectConfig must be registered before the components start, so code that loads it
        // from Resources finds one.
        Resources.Register("ProjectConfig", ScriptableObject.CreateInstance<ProjectConfig>());
        m_config = ScriptableObject.CreateInstance<ConnectionConfig>();
        m_config.ServerURL = "http://127.0.0.1:" + m_port;
        var go = new GameObject("PCubed");
        // The object stays inactive while components are added. The injected connection config and
        // the shortened online-check settings are then in place before the components wake on
        // activation.
        go.SetActive(false);
        m_pcm = go.AddComponent<PCubedManager>();
        Set(m_pcm, "m_connectionConfig", m_config);
        m_tir = go.AddComponent<TIRPCubedManager>();
        // Two online checks one second apart keep retry waits short in simulated time.
        Set(m_tir, "m_numOnlineCheckAttempts", 2);
        Set(m_tir, "m_secondsBetweenOnlineCheck", 1);
        go.SetActive(true);
    }

    void BootOnline()
    {
        StartServer();
        Boot();
        // IsReady turning true marks a completed handshake with the server.
        Assert.True(RunUntil(() => m_pcm.IsReady));
    }

    /// <summary>
    /// The callback sets the nullable bool, so HasValue tells that a result arrived, whether
    /// success or failure.
    /// </summary>
    bool Login()
    {
        bool? result = null;
        m_tir.LoginToPCubed(success => result = success);
        Assert.True(RunUntil(() => result.HasValue));
        return result.Value;
    }

    Request Send(string url)
    {
        var request = new Request(url);
        m_pcm.SendRequest(request);
        Assert.True(RunUntil(() => request.IsComplete));
        return request;
    }

    [Fact]
    public void AnonymousLoginStoresCredentialsThatTheNextRunReuses()
    {
        BootOnline();
        Assert.Equal("http://127.0.0.1:" + m_port, m_config.ServerURL);   // the handshake's address
        bool? loggedIn = null;
        m_tir.OnPCubedLoggedIn += success => loggedIn = success;
        Assert.True(Login());
        Assert.True(loggedIn);
        long id = m_tir.PCubedID;
        Assert.NotEqual(0, id);
        // The account id persists in KeyValueStorage under PCUB_user_id, and the auth type "guid"
        // marks an anonymous account.
        Assert.Equal(id, (long)KeyValueStorage.GetValue("PCUB_user_id", 0L));
        Assert.Equal("guid", (string)KeyValueStorage.GetValue("PCUB_user_auth_type", ""));
        // Taken before the second run, to prove later that reusing credentials creates no new
        // server account.
        int accounts = ServerUsers.Count;

        // Only the host is reset, and the storage statics stay. The second boot therefore sees the
        // credentials the first one stored.
        Host.Reset();
        Boot();
        Assert.True(RunUntil(() => m_pcm.IsReady));
        // The id is known before any login, read back from storage during boot.
        Assert.Equal(id, m_tir.PCubedID);
        Assert.True(Login());
        Assert.Equal(id, m_tir.PCubedID);
        Assert.Equal(accounts, ServerUsers.Count);
    }

    [Fact]
    public void RejectedTokenLeadsToANewAnonymousAccount()
    {
        BootOnline();
        Assert.True(Login());
        long first = m_tir.PCubedID;
        // A token the server does not accept forces the login down the path that creates a fresh
        // anonymous account.
        KeyValueStorage.SetValue("PCUB_user_auth_token", "stale");
        Assert.True(Login());
        Assert.NotEqual(first, m_tir.PCubedID);
        Assert.NotEqual("stale", (string)KeyValueStorage.GetValue("PCUB_user_auth_token", ""));
    }

    [Fact]
    public void RemoteConfigManagerLoadsTheGameDataPayload()
    {
        BootOnline();
        string text = null;
        m_tir.RemoteConfigManager.OnRemoteConfigLoaded += t => text = t;
        m_tir.RemoteConfigManager.LoadConfigs();
        Assert.True(RunUntil(() => text != null));
        // The loaded text must equal the bundled game_data file exactly, since the server serves
        // that same file.
        Assert.Equal(File.ReadAllText(m_gameData), text);
    }

    [Fact]
    public void GameLoaderBootsFromTheBundledCopyWithoutAServer()
    {
        // No server is started, so the handshake cannot succeed and the loader must use the game
        // data shipped with the build.
        Boot();
        var loader = new GameObject("GameLoader").AddComponent<GameLoader>();
        Assert.True(RunUntil(() => loader.LoadPhase == GameLoader.GameLoadPhase.WaitingForClickerManager, 10));
        // By the host clock the phase is reached in under 5 s, so the loader does not sit out a
        // long online wait first.
        Assert.True(Time.realtimeSinceStartup < 5);
        // One loader entry per top-level key of the JSON file.
        Assert.Equal(JsonNode.Parse(File.ReadAllText(m_gameData)).AsObject().Count, loader.GameConfigData.Count);
    }

    [Fact]
    public void RequestBeforeTheHandshakeFailsAtOnce()
    {
        Boot();
        var request = new Request("/time");
        m_pcm.SendRequest(request);
        // Completion is checked without stepping a single frame: before the handshake the request
        // fails synchronously with ServiceUnavailable.
        Assert.True(request.IsComplete);
        Assert.Equal(Error.ServiceUnavailable, request.Status.PCubedError);
    }

    [Fact]
    public void FailedHandshakeIsRetriedAfterTheWait()
    {
        Boot();
        // One second with no server lets the first handshake attempt fail.
        RunUntil(() => false, 1);
        Assert.False(m_pcm.IsReady);
        StartServer();
        Assert.True(RunUntil(() => m_pcm.IsReady, 20));
        // The successful retry happens no earlier than 10 s of host time, which shows the manager
        // waits between handshake attempts.
        Assert.True(Time.realtimeSinceStartup >= 10);
    }

    [Fact]
    public void UnansweredRequestTimesOut()
    {
        BootOnline();
        // The listener accepts connections but never answers, so the request hangs until the
        // client's own time-out.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        // The URL is changed after the handshake, so only this request goes to the silent port.
        m_config.ServerURL = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port;
        Request request = Send("/time");
        silent.Stop();
        Assert.Equal(Error.PCubedTimeOut, request.Status.PCubedError);
        // The time-out error is reported only after at least 15 s of run time.
        Assert.True(request.RunTime >= 15);
    }

    [Fact]
    public void ErrorHandlersRunByServerErrorAndByHttpStatus()
    {
        BootOnline();
        var handlers = (IRequestErrorHandler)m_pcm;
        var seen = new List<string>();
        // Each handler records what it was triggered by, so the list shows both which handlers ran
        // and in what order.
        HandleRequestError byError = r => seen.Add("error " + r.Status.PCubedError), byStatus = r => seen.Add("status " + r.Status.HttpStatusCode);
        handlers.AddErrorHandler(Error.InvalidSession, byError);
        handlers.AddErrorHandler(200, byStatus);
        Send("/messages/list");                                   // no session
        // The server replies HTTP 200 with an InvalidSession error. Handlers keyed by error run
        // before those keyed by status code.
        Assert.Equal(new[] { "error InvalidSession", "status 200" }, seen);

        seen.Clear();
        // Once the error handler is removed, only the status handler fires for the same reply.
        handlers.RemoveErrorHandler(Error.InvalidSession, byError);
        Send("/messages/list");
        Assert.Equal(new[] { "status 200" }, seen);

        var pending = new Request("/time");
        m_pcm.SendRequest(pending);
        m_pcm.enabled = false;                                  // disabled and enabled again while the request is out
        m_pcm.enabled = true;
        // The in-flight request still completes after the manager is disabled and enabled again.
        Assert.True(RunUntil(() => pending.IsComplete));
    }

    bool SignInWithFacebook()
    {
        bool? result = null;
        m_tir.LoginToPCubedWithFacebook(success => result = success);
        Assert.True(RunUntil(() => result.HasValue));
        return result.Value;
    }

    [Fact]
    public void FacebookSignInUpgradesTheAnonymousAccount()
    {
        BootOnline();
        Assert.True(Login());
        long id = m_tir.PCubedID;
        Assert.True(SignInWithFacebook());
        Assert.Equal(id, m_tir.PCubedID);
        Assert.Equal("facebook", (string)KeyValueStorage.GetValue("PCUB_user_auth_type", ""));
        // The server holds exactly one account, now listing the anonymous service first and
        // Facebook second.
        Assert.Equal(new[] { "guid", "facebook" }, ServerUsers.Single()["services"].AsArray().Select(s => (string)s["type"]));
        Assert.True(Login());                                   // the next start logs in with the Facebook credentials
        Assert.Equal(id, m_tir.PCubedID);
    }

    [Fact]
    public void FacebookSignInOnAFreshInstallReachesTheSameAccount()
    {
        BootOnline();
        Assert.True(Login());
        Assert.True(SignInWithFacebook());
        long id = m_tir.PCubedID;

        // The host is reset, the storage file deleted and the in-memory values dropped, so the
        // device has no stored credentials, like a fresh install.
        Host.Reset();                                           // the game's storage cleared
        File.Delete(Path.Combine(m_dir, "KeyValueStorage.json"));
        typeof(KeyValueStorage).GetField("s_values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Boot();
        Assert.True(RunUntil(() => m_pcm.IsReady));
        Assert.True(Login());
        // Without credentials the anonymous login creates a new account. The Facebook sign-in then
        // switches to the account linked earlier.
        Assert.NotEqual(id, m_tir.PCubedID);
        Assert.True(SignInWithFacebook());
        Assert.Equal(id, m_tir.PCubedID);
    }

    [Fact]
    public void FullFriendCapsuleGivesGoldOnceAndAFillingOneShowsItsTank()
    {
        BootOnline();                                           // a first device signs in with Facebook
        Assert.True(Login());
        Assert.True(SignInWithFacebook());
        long friend = m_tir.PCubedID;

        // A separate data folder and cleared statics give the second device its own storage and
        // configs, while it shares the same server.
        Host.Reset();                                           // a second device on the same server boots the game
        Host.DataPath = Path.Combine(m_dir, "second");
        ResetStatics();
        // The full main scene is built against the running server, unlike Boot, which creates only
        // the PCubed object.
        MainScene.Build("http://127.0.0.1:" + m_port);
        ClickerGameController game = null;
        Assert.True(RunUntil(() => (game = ClickerGameController.Instance) != null && game.GoodToGo));
        Assert.False(OddballSocialManager.Instance.FacebookLoggedIn);
        bool? signedIn = null;
        TIRPCubedManager.Instance.LoginToPCubedWithFacebook(ok => signedIn = ok);
        FriendCapsuleManager capsules = FriendCapsuleManager.Instance;
        // Friend capsule 0 is filled by the first device's account once sign-in succeeds; the
        // unused capsule 1 reports -1.
        Assert.True(RunUntil(() => capsules.GetFriendCapsule(0).PCubedID == friend) && signedIn.Value);
        Assert.Equal(-1, capsules.GetFriendCapsule(1).PCubedID);

        double gold = game.CurrentGoldTotal;
        // Tap returns false with its reason in why, which becomes the assertion message.
        Assert.True(HostConsole.Tap("Game/HUD/Tanks/Tank0/Tap", out string why), why);     // filling: its tank and the friend
        // Tapping a filling capsule gives no gold. It shows the tank's timer and the compare popup
        // naming the friend as "Player" plus the id.
        Assert.Equal(gold, game.CurrentGoldTotal);
        GameObject At(string path) => Host.LiveObjects().Single(g => Host.PathOf(g) == path);
        Assert.True(At("Game/HUD/Tanks/Tank0/Timer").activeInHierarchy);
        Assert.True(At("Game/Popups/Compare").activeSelf);
        Assert.Equal("Player " + friend, At("Game/Popups/Compare/Friend/Name").GetComponent<UnityEngine.UI.Text>().text);

        capsules.DebugSetAllTankFull();                         // the fill time has passed
        Assert.True(HostConsole.Tap("Game/HUD/Tanks/Tank0/Tap", out why), why);
        // A full capsule gives one gold. The second tap adds nothing because the capsule has gone
        // back to Filling.
        Assert.Equal(gold + 1, game.CurrentGoldTotal);
        Assert.True(HostConsole.Tap("Game/HUD/Tanks/Tank0/Tap", out why), why);
        Assert.Equal(gold + 1, game.CurrentGoldTotal);
        Assert.Equal(FriendCapsuleManager.CapsuleStatus.Filling, capsules.GetFriendCapsule(0).state);
    }
}
