/*
 * Start runs as a coroutine and moves LoadPhase through its phases. It waits for PCubed to connect
 * and logs in only when it is ready. It then fetches the remote config and parses its array tables
 * into GameConfigData, and it finishes at WaitingForClickerManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MiniJsonEL;
using UnityEngine;

/// <summary>
/// Boots the game: connects and logs in to PCubed, loads the game config (the remote "GameData"
/// config, or the copy shipped in Resources when that cannot be had) and parses it into
/// GameConfigData for ClickerGameController.
/// </summary>
public class GameLoader : Singleton<GameLoader>
{
    public enum GameLoadPhase
    {
        Connecting,
        LoadingConfig,
        WaitingForClickerManager,
        GameReady,
    }

    private const string c_bundledGameData = "game_data";

    public GameLoadPhase LoadPhase { get; private set; }

    /// <summary>
    /// The config's tables by name.
    /// </summary>
    public Dictionary<string, List<object>> GameConfigData { get; private set; }

    private IEnumerator Start()
    {
        LoadPhase = GameLoadPhase.Connecting;
        TIRPCubedManager pcubed = TIRPCubedManager.Instance;
        yield return StartCoroutine(pcubed.WaitForPCubedConnection());
        if (pcubed.PCubedManager.IsReady)
        {
            bool loginDone = false;
            // The login result is ignored; loading goes on whether or not login succeeds.
            pcubed.LoginToPCubed(success => loginDone = true);
            yield return new WaitUntil(() => loginDone);
        }

        LoadPhase = GameLoadPhase.LoadingConfig;
        string gameData = null;
        bool loading = false;
        bool loaded = false;
        Action onLoading = () => loading = true;
        Action<string> onLoaded = text => { gameData = text; loaded = true; };
        RemoteConfigManager remoteConfig = pcubed.RemoteConfigManager;
        // Handlers are attached before LoadConfigs so that events raised during that call are
        // caught.
        remoteConfig.OnRemoteConfigLoading += onLoading;
        remoteConfig.OnRemoteConfigLoaded += onLoaded;
        remoteConfig.LoadConfigs();
        // Without the loading event there is no wait, and gameData stays as any synchronous
        // callback left it, possibly null.
        if (loading)
        {
            yield return new WaitUntil(() => loaded);
        }
        // Detaching stops later config loads from writing into these captured locals.
        remoteConfig.OnRemoteConfigLoading -= onLoading;
        remoteConfig.OnRemoteConfigLoaded -= onLoaded;

        if (gameData == null)
        {
            Log.Info("GameLoader: no remote config, using the bundled game data");
            gameData = ((TextAsset)Resources.Load(c_bundledGameData)).text;
        }

        GameConfigData = new Dictionary<string, List<object>>();
        foreach (KeyValuePair<string, object> table in (Dictionary<string, object>)Json.Deserialize(gameData))
        {
            // Only array-valued tables are kept; scalar or object entries at the top level are
            // dropped.
            if (table.Value is List<object>)
            {
                GameConfigData[table.Key] = (List<object>)table.Value;
            }
        }
        LoadPhase = GameLoadPhase.WaitingForClickerManager;
    }
}
