/*
 * Requests the latest remote config through RemoteConfigService, loads the "game_data" text asset
 * from the returned asset bundle, and hands its text to OnRemoteConfigLoaded, or null if nothing
 * could be loaded. A failed download falls back to DownloadConfigPayloads, whose callback delivers
 * the result instead. m_pcubedOperation marks a request in flight, and m_nextRefreshTime throttles
 * requests to one every 5 minutes after success, or every 10 seconds after failure.
 */
using System;
using MelriLor.Core;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;

/// <summary>
/// Manages loading the remote config for the client.
/// </summary>
public class RemoteConfigManager 
{
	// WARNING ! CHANGING THIS NUMBER WILL CAUSE THE REMOTE CONFIG PATH TO CHANGE
    public const int RemoteConfigAppVersion = 1;

    public const string RemoteConfigResourceName = "GameData";

	/// <summary>
	/// Seconds of real time before another load is allowed after a success, which is 300.
	/// </summary>
	private const float RefreshTimeSuccess	= 5.0f * 60.0f;
	private const float RefreshTimeFailure	= 10.0f;

	public Action OnRemoteConfigLoading;
    public Action<string> OnRemoteConfigLoaded;
    /// <summary>
    /// Non-null while a request or payload download is in flight, and LoadConfigs refuses to start
    /// another during that time.
    /// </summary>
    private AsyncPCubedOperation<bool> m_pcubedOperation;
	private float m_nextRefreshTime;

	#region Constructor
	public RemoteConfigManager(TIRPCubedManager pcubedManager)
	{
		m_pcubedOperation = null;
		m_nextRefreshTime = 0.0f;
	}
	#endregion

	#region Loading Configs
	public void LoadConfigs()
	{
		if (!this.CanRefreshConfigs || m_pcubedOperation != null)
		{
			return;
		}
		
		RemoteConfigService remoteConfigService = CoreObjectManager.ServiceManager.GetService<RemoteConfigService>();
		if (remoteConfigService == null)
		{
			return;
		}

        // Set before the request so that it picks up the config path tied to this version.
        remoteConfigService.AppVersionForConfigs = RemoteConfigAppVersion;

        m_pcubedOperation = remoteConfigService.RequestLatestConfig(false, OnRemoteConfigDownloaded);

        if (OnRemoteConfigLoading != null)
        {
            OnRemoteConfigLoading();
        }
    }

	public bool CanRefreshConfigs
	{
		// Uses real time since startup, which timeScale does not affect. Because m_nextRefreshTime
		// starts at 0, the first call is allowed.
		get { return Time.realtimeSinceStartup > m_nextRefreshTime; }
	}

	private void OnRemoteConfigDownloaded(bool success)
	{
		// Cleared before anything else, so the in-flight guard never stays set once this callback
		// runs.
		m_pcubedOperation = null;
		
		string gameDataString = null;

		if (success)
		{
			RemoteConfigService remoteConfigService = CoreObjectManager.ServiceManager.GetService<RemoteConfigService>();
            RemoteConfigResource remoteConfigResource = remoteConfigService.GetResource(RemoteConfigResourceName);

            if (remoteConfigResource != null)
            {
                if (remoteConfigResource.Payload != null && remoteConfigResource.Payload.assetBundle != null)
                {
                    TextAsset gameDataFile = remoteConfigResource.Payload.assetBundle.LoadAsset<TextAsset>("game_data");

                    if (gameDataFile != null)
                    {
                        MelriLor.Core.Log.Debug("RemoteConfigService payload loaded successfully");
                        // The text is copied before Unload(true), which also destroys assets
                        // already loaded from the bundle, including gameDataFile.
                        gameDataString = gameDataFile.text.Clone().ToString();
						m_nextRefreshTime = Time.realtimeSinceStartup + RefreshTimeSuccess;
                        remoteConfigResource.Payload.assetBundle.Unload(true);
					}
                }
            }
		}
        else
        {
            RemoteConfigService remoteConfigService = CoreObjectManager.ServiceManager.GetService<RemoteConfigService>();
            RemoteConfigResource remoteConfigResource = remoteConfigService.GetResource(RemoteConfigResourceName);
            if(remoteConfigResource != null)
            {
                // This second operation keeps LoadConfigs blocked. OnRemoteConfigLoaded is then
                // fired by OnRemoteConfigPayloadLoaded and not here.
                m_pcubedOperation = remoteConfigService.DownloadConfigPayloads(OnRemoteConfigPayloadLoaded);

                // We don't want this login routine to finish yet.
                return;
            }
        }

		// A null string covers a failed request, a missing bundle or a missing asset. Listeners
		// receive null in each of these cases.
		if (gameDataString == null)
		{
			MelriLor.Core.Log.Warning("RemoteConfigService failed to download config successfully");
			m_nextRefreshTime = Time.realtimeSinceStartup + RefreshTimeFailure;
		}
		
		if (OnRemoteConfigLoaded != null)
		{
			OnRemoteConfigLoaded(gameDataString);
		}
	}

    private void OnRemoteConfigPayloadLoaded(bool success)
    {
        m_pcubedOperation = null;

        string gameDataString = null;

        if (success)
        {
            RemoteConfigService remoteConfigService = CoreObjectManager.ServiceManager.GetService<RemoteConfigService>();
            RemoteConfigResource remoteConfigResource = remoteConfigService.GetResource(RemoteConfigResourceName);


            if (remoteConfigResource != null)
            {
                if (remoteConfigResource.Payload != null && remoteConfigResource.Payload.assetBundle != null)
                {
                    TextAsset gameDataFile = remoteConfigResource.Payload.assetBundle.LoadAsset<TextAsset>("game_data");

                    if (gameDataFile != null)
                    {
                        MelriLor.Core.Log.Debug("RemoteConfigService payload loaded from cache successfully");
                        gameDataString = gameDataFile.text.Clone().ToString();
                        remoteConfigResource.Payload.assetBundle.Unload(true);
						m_nextRefreshTime = Time.realtimeSinceStartup + RefreshTimeSuccess;
					}
                }
            }

        }

        if (gameDataString == null)
        {
            MelriLor.Core.Log.Warning("RemoteConfigService failed to load config from cache");
			m_nextRefreshTime = Time.realtimeSinceStartup + RefreshTimeFailure;
		}

        if (OnRemoteConfigLoaded != null)
        {
            OnRemoteConfigLoaded(gameDataString);
        }
    }
	#endregion
}
