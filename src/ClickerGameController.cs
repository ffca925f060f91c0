/*
 * Holds the game's cash, gold and lifetime counters, drives startup loading, and saves or restores
 * the whole profile as one JSON dictionary. When the app gains focus the first time, LoadData
 * waits for the GameLoader, hands each config section to its manager in SetData, then restores the
 * profile from local key-value storage or the cloud profile in RestoreSavedState. Losing focus
 * saves and reschedules local notifications. SaveData only runs once _safeToSave (set when a
 * restore finishes) and _welcomeBackLogicDone (set by the welcome-back step) are both true, so
 * nothing is written before a profile is in memory. Google Play Games sign-in starts in Start and
 * reports through static events and CloudSaveManager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using MiniJsonEL;
using Achievements;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using MelriLor.GLE;
using MelriLor.Core;
using MelriLor.Core.Storage;

/// <summary>
/// Scene-wide controller reached through the static Instance property; the managers it calls are
/// singletons of their own.
/// </summary>
public sealed class ClickerGameController : MonoBehaviour {
	public enum GameState {
		Main,
		Wheel,
		Perks,
		Doomsday,
		IAP,
		Settings
	}

	public enum GameMainState {
		Earth,
		SpaceBase
	}

	/// <summary>
	/// Raised with the new gold total after AddGold, RemoveGold, HardResetGame and a profile load
	/// that carries a gold value.
	/// </summary>
	public static Action<double> GoldChangedEvent;
	public static Action ApplicationActiveEvent;
	public static Action ApplicationRunningEvent;
	public static Action SocialSignInBeganEvent;
	public static Action<bool> SocialSignInCompletedEvent;
	public static Action RefreshGameStateFromServerEvent;
	/// <summary>
	/// Cash a new game starts with and that every reset restores; ShowWelcomeBack also logs it
	/// beside the current cash.
	/// </summary>
	public const double StartingCashAmount = 4.0;
	public delegate void ChangePurchaseMulitiplier(int amount);
	public GameObject loadingScreen;
	public CasinoUISelector arrowSelector;
	public ClickerUIController _clickerUIController;
	/// <summary>
	/// Written to every save; when a profile is loaded without it, or a new game starts, it is
	/// taken from UnityEngine.Random.seed.
	/// </summary>
	public int EvolutionManagerSeed { get; set; }
	public string ProfileGUID { get; private set; }
	/// <summary>
	/// Config lists keyed by section name, taken from GameLoader.GameConfigData; while this is null
	/// or empty, a focus gain runs LoadData again.
	/// </summary>
	Dictionary<string, List<object>> _parseData = null;
	public Dictionary<string, List<object>> ParseData {
		get { return _parseData; }
	}
	Dictionary<string, object> _gameData;
	/// <summary>
	/// True from LoadData until RestoreSavedState finishes; it stops LoadData from starting twice,
	/// and both ShowWelcomeBack and DoInitialLoadingScreenSetup wait for it to clear.
	/// </summary>
	bool _isLoadingData = false;
	/// <summary>
	/// Turned on at the end of RestoreSavedState and turned off while a cloud conflict result is
	/// written, so SaveData cannot push in-memory values over a state that is not loaded yet.
	/// </summary>
	bool _safeToSave = false;
	bool _welcomeBackLogicDone = false;  // we want it to be the first thing safely called
	/// <summary>
	/// Set by SharesSold so AddCash ignores income while ResetGameData runs; ResetGameData clears
	/// it at its end.
	/// </summary>
	bool _isResetting = false;
	bool _usingDebugPushNotifications = false;
	System.Action<bool> _onSocialAuthenticated;
	/// <summary>
	/// realtimeSinceStartup of the last forced storage flush; SaveData flushes at most once every
	/// 30 seconds unless it is asked to force.
	/// </summary>
	float _lastFlushTime;
	bool _hasBought4xWheel = false;
	bool _hasFreeFairyGold = false;
	bool _goodToGo = false;
	public bool Quitting { get; set; }
	public string CurrentCashTotalString { get { return ClickerHelpers.PrettyPrintCash (CurrentCashTotal); } }
	public ChangePurchaseMulitiplier onChangePurchaseMultiplier;
	public GameState State { get; set; }
	public GameMainState MainState { get; set; }
	public double LifeTimeEarnings { get; set; }
	public int LifeTimeResets { get; set; }
	/// <summary>
	/// Spendable cash, checked by RemoveCash; AddCash skips it while any game runs at super speed.
	/// </summary>
	public double CurrentCashTotal { get; set; }
	public int SaveableActions { get; set; }
	public int LifeTimeUpgrades { get; set; }
	public int LifeTimeGoldPurchaseCount { get; set; }
	/// <summary>
	/// Cash total that every AddCash raises; SaveData writes this value under the
	/// "CurrentCashTotal" key, and a load copies it back into both totals.
	/// </summary>
	public double CurrentCashLerpTotal { get; set; }
	public double CurrentSessionCashTotal { get; set; }
	public double CurrentGoldTotal { get; set; }
	public DateTime LastTimeStamp { get; set; }
	int _purchaseMultiplier = 1;
	/// <summary>
	/// Every assignment notifies onChangePurchaseMultiplier with the new value, even when it equals
	/// the old one.
	/// </summary>
	public int PurchaseMulitplier {
		get { return _purchaseMultiplier; }
		set { 
			_purchaseMultiplier = value; 
			if (onChangePurchaseMultiplier != null)
				onChangePurchaseMultiplier (PurchaseMulitplier);
		}
	} 
	/// <summary>
	/// Saved and loaded under the key "Bought4xWheel".
	/// </summary>
	public bool HasBought4xWheel { 
		get { return _hasBought4xWheel; } 
		set { _hasBought4xWheel = value; } 
	}
	public DateTime IVIDroneNextSeen { get; set; }

	public bool HasFreeFairyGold { get; set; }
	public bool HasBoughtGold { get; set; }
	public bool ConnectedToFacebook { get; set; }
	public bool GoodToGo { get  { return _goodToGo; }  }

	static ClickerGameController _instance;
	/// <summary>
	/// Looked up once with FindObjectOfType and cached; it returns null when no controller is in
	/// the scene.
	/// </summary>
	public static ClickerGameController Instance {
		get { 
			if (_instance == null) {
				_instance = FindObjectOfType<ClickerGameController>();
			}

			return _instance;
		}
	}

	private void Awake() {
		Input.multiTouchEnabled = false;
	}

	// Use this for initialization
	void Start () {
		// Fresh-game cash; a saved profile loaded later overwrites both totals.
		CurrentCashTotal = StartingCashAmount;
		CurrentCashLerpTotal = CurrentCashTotal;

		if (Application.platform == RuntimePlatform.Android) {
			// Ask about push notifications
			ClickerNotifications.RegisterNotification ();
		}

		// Builds a Play Games client with saved games enabled and makes it the active social
		// platform before any sign-in is attempted.
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration
			.Builder ()
				.EnableSavedGames ()
				.Build ();

		PlayGamesPlatform.InitializeInstance (config);
		PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesPlatform.Activate ();

		// GPG_RequestedSignIn is set after any authentication callback and GPG_HasSignedIn only
		// after a successful one. Sign-in is therefore tried on first launch and on every launch
		// until one succeeds; when both flags are 1 it is skipped.
		bool requestedSignIn = PlayerPrefs.GetInt ("GPG_RequestedSignIn", 0) == 1;
		bool hasNotSignedIn = PlayerPrefs.GetInt ("GPG_HasSignedIn", 0) == 0;

		// request sign-in if we haven't requested it before OR if
		// we didn't get to HasSignedIn == success last time
		if (!requestedSignIn || (requestedSignIn && hasNotSignedIn)) {
			DoSocialSignIn (true);
		}

		// Runs the focus handler by hand so the first launch goes through the same load path as
		// returning to the foreground; the _isLoadingData guard in LoadData stops a second load
		// from starting if Unity also sends focus.
		OnApplicationFocus (true);
		LocalizationManager.Instance.onLocalizationLoaded += TIRForcedUpgradeHandler.OnLocalizationLoaded;
	}

	/// <summary>
	/// Waits frame by frame until the platform is no longer authenticated, then clears both sign-in
	/// flags so the next launch tries to sign in again.
	/// </summary>
	private IEnumerator CheckForSignOut() {
		yield return new WaitWhile(() =>
			GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated());

		PlayerPrefs.SetInt("GPG_RequestedSignIn", 0);
		PlayerPrefs.SetInt("GPG_HasSignedIn", 0);
	}

	/// <summary>
	/// Unity focus message. On gain it reports a session, mutes music for two seconds, loads data
	/// or reloads boost data, then queues the welcome-back step. On loss it saves when allowed and
	/// reschedules notifications.
	/// </summary>
	void OnApplicationFocus(bool focused) {
		if (focused) {
			ClickerAnalytics.Instance.ReportSessionStart();
			if (SoundManager.Instance != null && SoundManager.Instance.musicSource != null &&
                SoundManager.Instance.musicSource.isPlaying) {
				//mute the music for loading time
				SoundManager.Instance.musicSource.volume = 0f;
            }

			//wait 2 seconds for loading, then unmute...
			StartCoroutine (MusicAwake(2f));
			// Only the first focus, before config data exists, runs the full load; later focuses
			// refresh only the boost data.
			if (_parseData == null || _parseData.Count == 0) {
				LoadData ();
			} else {
				AdBoostManager.Instance.ReloadData();
			}

			// ShowWelcomeBack waits for _isLoadingData to clear, so on first launch it runs after
			// the restore, and on later focuses it runs at once.
			StartCoroutine(ShowWelcomeBack());

			System.GC.Collect ();
		} else {
			if (_safeToSave)
				SaveData();

			SetLocalPushNotifs ();
			ClickerAnalytics.Instance.ReportSessionStop ();
		}
	}

	/// <summary>
	/// The last argument of Authenticate is the library's silent flag. It is true only at launch
	/// after a sign-in was requested before, so a returning player gets a silent attempt, while a
	/// first launch or a manual call can show the sign-in UI.
	/// </summary>
	public void DoSocialSignIn(bool onLaunch = false, System.Action<bool> onAuthenticated = null) 
	{
		if (SocialSignInBeganEvent != null) {
			SocialSignInBeganEvent ();
		}

		// Only one pending callback is kept; calling again before the first result arrives
		// replaces the earlier callback.
		_onSocialAuthenticated = onAuthenticated;

		bool requestedSignIn = PlayerPrefs.GetInt ("GPG_RequestedSignIn", 0) == 1;
		PlayGamesPlatform.Instance.Authenticate ((bool success) => {
			Debug.Log("Authenticated with GPGS: " + success);
			PlayerPrefs.SetInt("GPG_RequestedSignIn", 1);

			if (success) {
				PlayerPrefs.SetInt("GPG_HasSignedIn", 1);
				if (PlayGamesPlatform.Instance.IsAuthenticated()) {
					// Starts watching for a later sign-out so the stored flags can be cleared.
					StartCoroutine(CheckForSignOut());
				}
			}

			if (_onSocialAuthenticated != null) {
				// Invoked once and then dropped, so a later authentication does not call it again.
				_onSocialAuthenticated (success);
				_onSocialAuthenticated = null;
			}

			if (SocialSignInCompletedEvent != null) {
				SocialSignInCompletedEvent (success);
			}

			// CloudSaveManager is told the outcome whether sign-in succeeded or failed.
			CloudSaveManager.Instance.OnServiceReady (success);
		}, requestedSignIn && onLaunch);
	}

	/// <summary>
	/// Builds a flat dictionary of counters plus one nested dictionary per manager, serializes it
	/// with MiniJSON, and writes it to KeyValueStorage on every call. It flushes the storage when
	/// forced or when 30 seconds have passed, then hands the same JSON to CloudSaveManager with
	/// summary stats.
	/// </summary>
	public void SaveData(bool forceFlush = false)
	{
		if (!_safeToSave || Quitting) { 
			Log.Debug ("Attempting to save but it is not safe to do so");
			return;
		}
		if (!_welcomeBackLogicDone) {
			Log.Debug ("Attempting to save but welcome back logic has not been completed");
			return;
		}

		// A new dictionary for each save; Add throws on a repeated key, so each key may appear
		// only once.
		_gameData = new Dictionary<string, object> ();
		_gameData.Add ("CurrentCashTotal", CurrentCashLerpTotal);
		_gameData.Add ("CurrentSessionCashTotal", CurrentSessionCashTotal);
		_gameData.Add ("LifeTimeEarnings", LifeTimeEarnings);
		_gameData.Add ("LifeTimeResets", LifeTimeResets);
		_gameData.Add ("CurrentGoldTotal", CurrentGoldTotal);
		_gameData.Add ("HasSeenStats", _clickerUIController.HasSeenStats);
		// Local time of this save; after a load it becomes LastTimeStamp, which
		// SecondsSinceLastSave measures from.
		_gameData.Add ("TimeStamp", DateTime.Now);
		_gameData.Add ("Bought4xWheel", HasBought4xWheel);
		_gameData.Add ("FreeFairyGold", HasFreeFairyGold);
		_gameData.Add ("HasBoughtGold", HasBoughtGold);
		_gameData.Add ("ConnectedToFacebook", ConnectedToFacebook);
		_gameData.Add ("EvolutionManagerSeed", EvolutionManagerSeed);
		_gameData.Add ("IVIDroneNextSeen", IVIDroneNextSeen);
		_gameData.Add ("SaveableActions", SaveableActions);
		_gameData.Add ("LifeTimeUpgrades", LifeTimeUpgrades);
		_gameData.Add ("PurchaseCount", LifeTimeGoldPurchaseCount);

		LastTimeStamp = DateTime.Now;
		Log.Debug ("Saving. Last time stamp: " + LastTimeStamp.ToString());

		_gameData.Add("CasinoData", CasinoManager.Instance.ToDictionary());
		_gameData.Add("InvestorData", InvestorManager.Instance.ToDictionary());
		_gameData.Add("UpgradeData", UpgradesManager.Instance.ToDictionary());
		_gameData.Add("LevelupObjectData", LevelUpObjectManager.Instance.ToDictionary());
		_gameData.Add("BoostData", AdBoostManager.Instance.ToDictionary());
		_gameData.Add("ShopData", ShopManager.Instance.ToDictionary());
		_gameData.Add("TutorialData", TutorialManager.Instance.ToDictionary());
		_gameData.Add("AchievementData", AchievementManager.Instance.ToDictionary());
		_gameData.Add("FriendCapsule", FriendCapsuleManager.Instance.ToDictionary());
		_gameData.Add("OddballData", OddballManager.Instance.ToDictionary());

		// A new GUID is made on every save, so each saved snapshot carries its own id.
		ProfileGUID = Guid.NewGuid().ToString();
		_gameData.Add("ProfileGUID", ProfileGUID);

		string profileJSON = Json.Serialize(_gameData);

		KeyValueStorage.SetValue("SavedState", profileJSON);
		// Example: last flush at 100 s. A save at 125 s only sets the value; a save at 131 s also
		// flushes and moves _lastFlushTime to 131.
		if(Time.realtimeSinceStartup > _lastFlushTime + 30 || forceFlush)
		{
			KeyValueStorage.TempForceSave();
			_lastFlushTime = Time.realtimeSinceStartup;
		}

		if(CloudSaveManager.Instance != null)
		{
			// Stays empty without a LocalizationManager; otherwise it reads "label: lifetime
			// investors", with the number printed with zero decimals.
			string superline = string.Empty;
			if(LocalizationManager.Instance != null)
			{
				string investorLabel = LocalizationManager.Instance.GetLocalizedText("About_Total_Shares", "Total Mutants");
				superline = string.Format("{0}: {1}", investorLabel, ClickerHelpers.PrettyPrintDoubleWithLabelStrippingZeros(InvestorManager.Instance.LifeTimeInvestorsEarned, 0, false));
			}

			CloudSaveManager.Stats stat = new CloudSaveManager.Stats(LifeTimeEarnings, InvestorManager.Instance.LifeTimeInvestorsEarned, InvestorManager.Instance.InvestorsGainedOnRestart, CurrentSessionCashTotal, LifeTimeResets, SaveableActions);
			CloudSaveManager.Instance.Save(profileJSON, stat, superline);
		}
	}

	/// <summary>
	/// Returns 0 while LastTimeStamp is still default (MinValue), which means no profile time has
	/// been loaded or saved yet.
	/// </summary>
	public double SecondsSinceLastSave() {
		double secs = 0;
		if (LastTimeStamp > DateTime.MinValue && LastTimeStamp < DateTime.MaxValue) {
			secs = DateTime.Now.Subtract (LastTimeStamp).TotalSeconds;
		}
		return secs;
	}

	/// <summary>
	/// Base offline income comes from LevelUpObjectManager for the elapsed seconds, and boost
	/// bonuses are added only when a boost completed on login. Example: base 1000, PreviousBonus
	/// 0.5, PreviousMultiplier 2 gives a bonus of 500. With ExtraPreviousBonus 0.25 and
	/// ExtraPreviousMultiplier 3, the extra multiplier is 3*2-2=4, which adds 250*4=1000. The total
	/// is 2500.
	/// </summary>
	public double EarningsSinceLastSave(bool includeRemainder) {
		double secs = SecondsSinceLastSave ();
		double earningsSinceLastSave = LevelUpObjectManager.Instance.AmountEarned (secs, includeRemainder);
		Log.Debug ("Earnings since last save: " + earningsSinceLastSave);

		if (AdBoostManager.Instance.CompleteOnLogin) {
			Log.Debug ("Proportion of time that the multiplier has been active for: " + (AdBoostManager.Instance.PreviousBonus * 100) + "%");
			double moneyEarnedDuringBoost = AdBoostManager.Instance.PreviousBonus * earningsSinceLastSave;
			Log.Debug ("Total earnings while multiplier has been active: $" + moneyEarnedDuringBoost);
            // Only the part above 1x is added, because the base earnings already count that time
            // once.
            double bonusMoneyEarned = moneyEarnedDuringBoost * (AdBoostManager.Instance.PreviousMultiplier - 1);
            Log.Debug ("Bonus earnings while multiplier has been active: $" + bonusMoneyEarned);

			if (AdBoostManager.Instance.ExtraCompleteOnLogin)
			{
				double extraMoneyEarned = AdBoostManager.Instance.ExtraPreviousBonus * earningsSinceLastSave;
				// Integer product of the two multipliers minus the first one; the extra boost is
				// considered only inside the CompleteOnLogin branch.
				int extraMulti = (AdBoostManager.Instance.ExtraPreviousMultiplier * AdBoostManager.Instance.PreviousMultiplier) - AdBoostManager.Instance.PreviousMultiplier;
				double extraMoneyMulti = extraMoneyEarned * extraMulti;
				earningsSinceLastSave += extraMoneyMulti;
			}

			earningsSinceLastSave += bonusMoneyEarned;
		} else {
			Log.Debug("No bonus calculation needed");
		}

		Log.Debug ("Total earnings since last save: " + earningsSinceLastSave);
		return earningsSinceLastSave;
	}

	/// <summary>
	/// Plain income for a span of seconds, with no boost bonus applied.
	/// </summary>
	public double EarningsInTimePeriod(double seconds) {
		return LevelUpObjectManager.Instance.AmountEarned(seconds);
	}


	//Stuff that can't be called from app launched, but needed for loading screen
	private void LoadData() {
		if (!_isLoadingData) {
			_isLoadingData = true;
			StartCoroutine(DoInitialLoadingScreenSetup());
			StartCoroutine(WaitForBootstrapData());
		}
	}
	
	private IEnumerator WaitForBootstrapData()
	{
		// Continues once the loader has reached either of the two phases in which its config data
		// is ready for this controller.
		yield return new WaitUntil(() => 
			Singleton<GameLoader>.Instance.LoadPhase == GameLoader.GameLoadPhase.GameReady || 
			Singleton<GameLoader>.Instance.LoadPhase == GameLoader.GameLoadPhase.WaitingForClickerManager
		);

		yield return UnloadUnusedAssets();

		_parseData = Singleton<GameLoader>.Instance.GameConfigData;

		SetData ();
	}

	/// <summary>
	/// Frees unused assets only on devices rated low on memory; on others the coroutine ends at
	/// once.
	/// </summary>
	private IEnumerator UnloadUnusedAssets()
	{
		if (DeviceQualityManager.Instance.CurrentDevice.MemoryCapability == MelriLor.GLE.DeviceCapability.Low) 
		{
			Debug.Log ("Unloading unused assets...");
			yield return Resources.UnloadUnusedAssets ();
			Debug.Log ("Unused assets unloaded");
		}
	}

	/// <summary>
	/// Each config section is optional, and a missing key leaves that manager without setup.
	/// Localization uses the key "Localizations_" plus the default localization code and logs a
	/// warning when that is missing. Once every section is applied it starts the profile restore.
	/// </summary>
	void SetData () {
		string localization = LocalizationManager.Instance.DefaultLocalization;
		if ((localization != null) && _parseData.ContainsKey ("Localizations_" + localization))
			LocalizationManager.Instance.Setup (_parseData ["Localizations_" + localization]);
		else
			Log.Warning ("Couldn't find Parse localization for " + localization);
		if (_parseData.ContainsKey ("Settings"))
			SettingsManager.Instance.Setup (_parseData ["Settings"]);
		if (_parseData.ContainsKey ("Fairie"))
			FairieManager.Instance.LoadFromParse (_parseData ["Fairie"]);
		if (_parseData.ContainsKey ("Casinos"))
			CasinoManager.Instance.Setup (_parseData ["Casinos"]);
		if (_parseData.ContainsKey ("Games"))
			LevelUpObjectManager.Instance.Setup (_parseData ["Games"]);
		if (_parseData.ContainsKey ("GameLevels"))
			LevelUpObjectManager.Instance.SetupGameLevels (_parseData ["GameLevels"]);
		if (_parseData.ContainsKey ("Upgrades"))
			UpgradesManager.Instance.Setup (_parseData ["Upgrades"]);
		if (_parseData.ContainsKey ("Investors"))
			InvestorManager.Instance.Setup (_parseData ["Investors"]);
		if (_parseData.ContainsKey ("NewestShop"))
			ShopManager.Instance.Setup (_parseData ["NewestShop"]);
		if (_parseData.ContainsKey ("CoinCloner"))
			ShopManager.Instance.SetupCoinCloner (_parseData ["CoinCloner"]);
		if (_parseData.ContainsKey ("Tutorial"))
			TutorialManager.Instance.Setup (_parseData ["Tutorial"]);
		if (_parseData.ContainsKey ("FriendCapsule"))
			FriendCapsuleManager.Instance.Setup (_parseData ["FriendCapsule"]);
		if (_parseData.ContainsKey ("OddballData"))
			OddballManager.Instance.SetupOddballData (_parseData ["OddballData"]);
		if (_parseData.ContainsKey ("OddballSettings"))
			OddballManager.Instance.SetupOddballSettings (_parseData ["OddballSettings"]);

		StartCoroutine (RestoreSavedState ());
	}

	private IEnumerator RestoreSavedState()
	{
		// Subscribes before the cloud load starts so a conflict resolved during loading still
		// reaches OnCloudConflictResolved.
		CloudSaveManager.Instance.OnCloudConflictResolved += OnCloudConflictResolved;

		Log.Debug ("ClickerGameController.RestoreSavedState waiting for CloudSaveManager.Load");
		
		// The cloud load is started but not awaited. Local storage wins when it has a save; the
		// cloud profile is used only if it is already set when it is checked just below.
		StartCoroutine (CloudSaveManager.Instance.Load());

		if (KeyValueStorage.Contains("SavedState"))
		{
			CloudSaveManager.LogCloudString ("ClickerGameController.RestoreSavedState loading profile from KeyValueStorage");

			string savedState = (string)KeyValueStorage.GetValue("SavedState", string.Empty);
			LoadProfileFromJSON(savedState);
		}
		else if(CloudSaveManager.Instance.Profile != null)
		{
			//system mtime should be garbage because of the install.  use the clould instead
			CloudSaveManager.LogCloudString ("ClickerGameController.RestoreSavedState loading profile from Cloud Storage");
         
			LoadProfileFromJSON(CloudSaveManager.Instance.Profile);
		}
		else
		{
			//start a new mew game
			Log.Debug("ClickerGameController.RestoreSavedState new profile");

			// New game: a fresh seed and GUID, with no saved counters loaded.
			EvolutionManagerSeed = UnityEngine.Random.seed;
			ProfileGUID = System.Guid.NewGuid().ToString();

			FriendCapsuleManager.Instance.FirstConnect();
		}

		UpgradesManager.Instance.SetCellsToShow();
		InvestorManager.Instance.SetCellsToShow();

		ApocalypseDataManager.Instance.OnProfileLoaded();

		//purge all of the resources taken by the display cards in the carousel menu and the upgrade menu before we start running around
		yield return UnloadUnusedAssets();

		// Enables saving and clears the loading flag, which releases ShowWelcomeBack and
		// DoInitialLoadingScreenSetup.
		_safeToSave = true;
		_isLoadingData = false;
	}

	/// <summary>
	/// Applies every key that is present; missing keys keep the current values, except the seed and
	/// the GUID, which get fresh values. Manager sections are passed as nested dictionaries to each
	/// manager's FromDictionary.
	/// </summary>
	private void LoadProfileFromJSON(string savedState)
	{
		Dictionary<string, object> savedDict = Json.Deserialize(savedState) as Dictionary<string, object>;
		
		object value = null;
		if (savedDict.TryGetValue ("CurrentCashTotal", out value))
		{
			CurrentCashTotal = JSONTools.ReadDouble(value);
			CurrentCashLerpTotal = CurrentCashTotal;
		}
		if (savedDict.TryGetValue ("SaveableActions", out value))
		{
			SaveableActions = JSONTools.ReadInt(value);
		}
		if (savedDict.TryGetValue ("LifeTimeUpgrades", out value))
		{
			LifeTimeUpgrades = JSONTools.ReadInt(value);
		}
		if (savedDict.TryGetValue ("PurchaseCount", out value))
		{
			LifeTimeGoldPurchaseCount = JSONTools.ReadInt(value);
		}
		if (savedDict.TryGetValue ("CurrentSessionCashTotal", out value)) {
			CurrentSessionCashTotal = JSONTools.ReadDouble(value);
		}
		if (savedDict.TryGetValue ("LifeTimeEarnings", out value)) {
			LifeTimeEarnings = JSONTools.ReadDouble(value);
		}
		if (savedDict.TryGetValue ("CurrentGoldTotal", out value)) {
			CurrentGoldTotal = JSONTools.ReadDouble(value);

			if (GoldChangedEvent != null)
				GoldChangedEvent (CurrentGoldTotal);
		}
		if (savedDict.TryGetValue ("LifeTimeResets", out value)) {
			LifeTimeResets = JSONTools.ReadInt(value);
		}
		if(savedDict.TryGetValue("TimeStamp", out value)) {
			// The timestamp round-trips as a string, so it is parsed back with Convert.ToDateTime.
			LastTimeStamp = Convert.ToDateTime(Convert.ToString(value));
		}
		if (savedDict.TryGetValue("HasSeenStats", out value))
			_clickerUIController.HasSeenStats = Convert.ToBoolean(value);

		if (savedDict.TryGetValue("FreeFairyGold", out value))
			HasFreeFairyGold = Convert.ToBoolean(value);
		if (savedDict.TryGetValue("HasBoughtGold", out value))
		{
			HasBoughtGold = Convert.ToBoolean(value);
		}

		if (savedDict.TryGetValue("ConnectedToFacebook", out value))
			ConnectedToFacebook = Convert.ToBoolean(value);

		if(savedDict.TryGetValue("EvolutionManagerSeed", out value)) {
			EvolutionManagerSeed = Convert.ToInt32(value);
		}
		else {
			EvolutionManagerSeed = UnityEngine.Random.seed;
		}

		if(savedDict.TryGetValue("ProfileGUID", out value)) {
			ProfileGUID = Convert.ToString(value);
		} else {
			ProfileGUID = Guid.NewGuid().ToString();
		}
	#region Load Dictionaries
		if (savedDict.TryGetValue ("CasinoData", out value)) {
			CasinoManager.Instance.FromDictionary (value as Dictionary<string, object>);
		}
		if (savedDict.TryGetValue ("LevelupObjectData", out value)) {
			LevelUpObjectManager.Instance.FromDictionary (value as Dictionary<string, object>);

			double objectControllerGameCount = LevelUpObjectManager.Instance.GetObjectControllerTotalCount();
			// Keeps the larger of the saved upgrade count and the controllers' total; for example,
			// saved 40 and controllers 55 gives 55.
			LifeTimeUpgrades = (int)Mathd.Max(objectControllerGameCount, LifeTimeUpgrades);
		}
		if (savedDict.TryGetValue ("InvestorData", out value)) {
			InvestorManager.Instance.FromDictionary (value as Dictionary<string, object>);
		}
		if (savedDict.TryGetValue ("UpgradeData", out value)) {
			UpgradesManager.Instance.FromDictionary (value as Dictionary<string, object>);
		}
		if (savedDict.TryGetValue ("BoostData", out value)) {
			AdBoostManager.Instance.FromDictionary (value as Dictionary<string, object>);
		}
		if (savedDict.TryGetValue ("ShopData", out value)) {
			ShopManager.Instance.FromDictionary (value as Dictionary<string, object>);
		}
		if (savedDict.TryGetValue ("AchievementData", out value)) {
			AchievementManager.Instance.FromDictionary (value as Dictionary<string, object>);
		}
		if (savedDict.TryGetValue ("FriendCapsule", out value)) {
			FriendCapsuleManager.Instance.FromDictionary (value as Dictionary<string, object>);
		}
		if (savedDict.TryGetValue ("OddballData", out value)) {
			OddballManager.Instance.FromDictionary (value as Dictionary<string, object>);
		}

		if (savedDict.TryGetValue ("TutorialData", out value)) {
			TutorialManager.Instance.FromDictionary (value as Dictionary<string, object>);

			// On Android, registration happens in Start; elsewhere it waits until the
			// EnableNotifications tutorial is complete.
			if (TutorialManager.Instance.IsComplete (Tutorial.TutorialType.EnableNotifications) && Application.platform != RuntimePlatform.Android) {
				ClickerNotifications.RegisterNotification ();
			}
		}
	#endregion
		if (savedDict.TryGetValue ("Bought4xWheel", out value)) {
			HasBought4xWheel = Convert.ToBoolean(value);
		}

		if(savedDict.TryGetValue("IVIDroneNextSeen", out value)) {
			IVIDroneNextSeen = Convert.ToDateTime(Convert.ToString(value));
		}

		// With no games unlocked, the buy-multiplier button goes back to its initial state.
		if (LevelUpObjectManager.Instance.GetNumGamesUnlocked() == 0 && _clickerUIController.buyMultiplierButton != null)
			_clickerUIController.buyMultiplierButton.ResetState ();
	}

	/// <summary>
	/// Always writes the resolved JSON to local storage. It applies that JSON to the running game
	/// only once the welcome-back step has run, and in that case it also re-enables saving and
	/// shows welcome-back again.
	/// </summary>
	public void OnCloudConflictResolved(string savedState)
	{
		CloudSaveManager.LogCloudString("ClickerGameController.OnCloudConflictResolved _welcomeBackLogicDone: " + _welcomeBackLogicDone);

		_safeToSave = false;

		//write this into our local database but don't change state (we might be simulating)
		KeyValueStorage.SetValue("SavedState", savedState);

		if(_welcomeBackLogicDone)
		{
			LoadProfileFromJSON(savedState);

			UpgradesManager.Instance.SetCellsToShow();
			InvestorManager.Instance.SetCellsToShow();

			_safeToSave = true;
			_isLoadingData = false;

			StartCoroutine(ShowWelcomeBack());
		}

		StartCoroutine(UnloadUnusedAssets());

		TutorialManager tutMgr = TutorialManager.Instance;
		// A doomsday tutorial that is both in progress and complete is stopped, and listeners are
		// first asked to refresh from the server.
		if(tutMgr.IsInProgress(Tutorial.TutorialType.CauseDoomsday) && tutMgr.IsComplete(Tutorial.TutorialType.CauseDoomsday))
		{
			Debug.Log("ClickerGameController.OnCloudConflictResolved stopping TutorialType.CauseDoomsday");
			if(RefreshGameStateFromServerEvent != null)
			{
				RefreshGameStateFromServerEvent();
			}
			tutMgr.StopTutorial(Tutorial.TutorialType.CauseDoomsday);
		}
		
		if(tutMgr.IsInProgress(Tutorial.TutorialType.DoomsdayIntro) && tutMgr.IsComplete(Tutorial.TutorialType.DoomsdayIntro))
		{
			Debug.Log("ClickerGameController.OnCloudConflictResolved stopping TutorialType.DoomsdayIntro");
			if(RefreshGameStateFromServerEvent != null)
			{
				RefreshGameStateFromServerEvent();
			}
			tutMgr.StopTutorial(Tutorial.TutorialType.DoomsdayIntro);
		}

		// Each sector that has an EvolutionManager rebuilds its evolutions from the newly loaded
		// state.
		List<Sector> sectors = SingletonInstance<SectorManager>.Instance.Sectors;
		for(int i = 0; i < sectors.Count; i++)
		{
			EvolutionManager evoMgr = sectors[i].GetComponent<EvolutionManager>();
			if(evoMgr != null)
			{
				evoMgr.RefreshEvolutions();
			}
		}

		_clickerUIController.RefreshButtons();
	}

	/// <summary>
	/// Waits for loading to finish and for the frame to end, then shows welcome-back and marks the
	/// step done before calling SaveData, so SaveData's gate passes. It recomputes unlocked games
	/// and new investors, then raises ApplicationActiveEvent one frame later.
	/// </summary>
	IEnumerator ShowWelcomeBack() {
		yield return new WaitUntil(() => !_isLoadingData);
		yield return new WaitForEndOfFrame();
		if (_clickerUIController != null) {
			_clickerUIController.ShowWelcomeBack ();
		}
		_welcomeBackLogicDone = true;
		LevelUpObjectManager.Instance.UpdateTotalGames ();
		Debug.Log("LevelUpObjectManager.Instance.UpdateTotalGames " + LevelUpObjectManager.Instance.GamesUnlocked);

		InvestorManager.Instance.CalculateNewInvestors ();
		Debug.Log(string.Format("InvestorManager.Instance.CalculateNewInvestors {0} ({1} <= {2})", 
			InvestorManager.Instance.InvestorsGainedOnRestart, 
			ClickerGameController.Instance.CurrentCashTotal, 
			ClickerGameController.StartingCashAmount
		));

		if (_safeToSave)
			SaveData ();
		yield return new WaitForEndOfFrame();

		if(ApplicationActiveEvent != null){
			ApplicationActiveEvent();
		}
	}

	/// <summary>
	/// Runs once loading ends. The || short-circuits: DoomsdayIntro is tried only if CauseDoomsday
	/// did not start. When a tutorial starts, this branch shows no welcome-back and does not save.
	/// In both branches _goodToGo is set before ApplicationRunningEvent is raised.
	/// </summary>
	private IEnumerator DoInitialLoadingScreenSetup() {
		yield return new WaitUntil(() => !_isLoadingData);

		yield return UnloadUnusedAssets ();

		TutorialManager tutorial = TutorialManager.Instance;
		if (tutorial.StartTutorial(Tutorial.TutorialType.CauseDoomsday) || tutorial.StartTutorial(Tutorial.TutorialType.DoomsdayIntro)) {
            // wait a bit longer
            yield return new WaitForSeconds(0.1f); 

			_goodToGo = true;
			
			if (ApplicationRunningEvent != null)
			{
				ApplicationRunningEvent ();
			}
		} else {
			if (_clickerUIController != null) {
				_clickerUIController.ShowWelcomeBack ();
			}
			_welcomeBackLogicDone = true;
            // Succeeds only if _safeToSave is already true; the done flag is set on the line above
            // so the welcome-back gate passes.
            SaveData(); // save now that we're ready to go
            yield return new WaitForEndOfFrame(); // Let layout defer stuff
			_goodToGo = true;

			if (ApplicationRunningEvent != null)
			{
				ApplicationRunningEvent ();
			}
		}
	}

	/// <summary>
	/// Ignores non-positive amounts and any income during a reset. Example: AddCash(50) while a
	/// game is at super speed raises the lerp, session and lifetime totals by 50 but leaves
	/// spendable cash unchanged unless welcomeBackCash is true.
	/// </summary>
	public void AddCash(double value, bool welcomeBackCash = false) {
		if(value > 0 &&  !_isResetting) {
			CurrentCashLerpTotal += value;
			CurrentSessionCashTotal += value;
			LifeTimeEarnings += value;
			//avoid acting on welcome back cash until logic in on load is well predicted

			if (!LevelUpObjectManager.Instance.IsAnyGameSuperSpeed() || welcomeBackCash)
			{
				CurrentCashTotal += value;
			}
		}
	}

	/// <summary>
	/// Checks only the spendable total; an exact match is allowed. Both totals are reduced
	/// together, and nothing changes when the cash is short.
	/// </summary>
	public bool RemoveCash(double value) {
		if(CurrentCashTotal >= value ) {
			CurrentCashTotal -= value;
			CurrentCashLerpTotal -= value;
			return true;
		}
		return false;
	}

	public void AddGold(double value) {
		CurrentGoldTotal += value;
		if (GoldChangedEvent != null)
			GoldChangedEvent (CurrentGoldTotal);
	}

	/// <summary>
	/// Fails without changing anything when gold is short; an exact match empties the balance.
	/// </summary>
	public bool RemoveGold(double value) {
		if (CurrentGoldTotal >= value) {
			CurrentGoldTotal -= value;
			if (CurrentGoldTotal < 0)
			{
				CurrentGoldTotal = 0;
			}

			if (GoldChangedEvent != null)
				GoldChangedEvent (CurrentGoldTotal);
			return true;
		}
		return false;
	}

	/// <summary>
	/// When prePurchased is true the visible cells are not refreshed. Investor upgrades go to
	/// InvestorManager and every other type goes to LevelUpObjectManager.
	/// </summary>
	public void UpgradePurchased(IListItem upgrade, bool prePurchased=false) {
		if (!prePurchased) {
			UpgradesManager.Instance.SetCellsToShow ();
			InvestorManager.Instance.SetCellsToShow ();
		}
		if (upgrade.UpgradeType != ClickerConstants.UpgradeType.Investor)
			LevelUpObjectManager.Instance.UpgradePurchased (upgrade);
		else
			InvestorManager.Instance.UpgradeInvestorBonus (upgrade);
	}

	public void SharesSold() {
		// Investors are awarded here, before ResetGameData resets the investor manager; the flag
		// is cleared at the end of ResetGameData.
		_isResetting = true;
		InvestorManager.Instance.AwardInvestors ();
		LifeTimeResets ++;

		ResetGameData ();

		AchievementManager.Instance.OnDoomsdayCaused();

		// Reports the doomsday achievement as 100 percent complete.
		ReportAchievement ("YOUR_CAUSE_DOOMSDAY_ACHIEVEMENT_ID", 100);
	}

	private void QASharesSold()
	{
		InvestorManager.Instance.InvestorsGainedOnRestart = 1e25;
		InvestorManager.Instance.AwardInvestors ();
		
		SaveData();
	}

	public void InvestorsClaimed() {
		InvestorManager.Instance.AwardInvestors ();
	}

	/// <summary>
	/// Resets the four core managers, the multiplier (which notifies listeners), and all three cash
	/// totals back to StartingCashAmount. It then refreshes the cells, UI and selector and saves
	/// under SaveData's usual gates. Gold, lifetime earnings and reset count are left unchanged.
	/// </summary>
	public void ResetGameData() {
		UpgradesManager.Instance.Reset ();
		LevelUpObjectManager.Instance.Reset ();
		CasinoManager.Instance.Reset ();
		InvestorManager.Instance.Reset ();

		PurchaseMulitplier = 1;
		CurrentCashTotal = StartingCashAmount;
		CurrentSessionCashTotal = CurrentCashTotal;
		CurrentCashLerpTotal = CurrentCashTotal;

		UpgradesManager.Instance.SetCellsToShow ();
		InvestorManager.Instance.SetCellsToShow ();

		FairieManager.Instance.StopFairieMode ();
		_clickerUIController.Reset ();
		if (arrowSelector != null) {
			arrowSelector.ResetToStartingPosition ();
		}
		SaveData();
		_isResetting = false;
	}

	/// <summary>
	/// Clears gold and purchase flags as well, runs the normal reset, then resets the boost,
	/// investor, shop and upgrade managers. Lifetime earnings restart at the starting cash and the
	/// reset count at 0.
	/// </summary>
	public void HardResetGame() {
		CurrentGoldTotal = 0;
		if (GoldChangedEvent != null)
			GoldChangedEvent (CurrentGoldTotal);
		HasBoughtGold = false;
		HasBought4xWheel = false;
		HasFreeFairyGold = false;
		ConnectedToFacebook = false;

		ResetGameData ();

		AdBoostManager.Instance.Reset ();
		InvestorManager.Instance.HardReset ();
		ShopManager.Instance.Reset ();
		UpgradesManager.Instance.Reset ();

		LifeTimeEarnings = CurrentCashTotal;
		LifeTimeResets = 0;
		SaveData();
	}

	public void ReportAchievement(string identifier, float percentComplete) {
		GKAchievementReporter.ReportAchievement(identifier, percentComplete, true);
	}
		
	/// <summary>
	/// The daily reminder is set for today plus 32 to 34 hours and 0 to 29 minutes. For example, 32
	/// and 15 give (32*60+15)*60 = 116100 s, which is 08:15 tomorrow; the full range runs from
	/// 08:00 to 10:29 tomorrow.
	/// </summary>
	public void SetLocalPushNotifs(int seconds=0) {
		ClickerNotifications.CancelAllNotifications ();

		ClickerNotifications.CancelNotification((int)ClickerConstants.NotificationType.DailyReminder);
		ClickerNotifications.CancelNotification((int)ClickerConstants.NotificationType.AdBoostReminder);
		long baseTime = 32 + UnityEngine.Random.Range (0, 3);
		long addTime = UnityEngine.Random.Range (0, 30);
		long secondsFromBaseTime = (baseTime * 60 + addTime) * 60;
		DateTime dailyTime = DateTime.Today.AddSeconds (secondsFromBaseTime);

		// Zero means: use the time left on the current ad boost.
		if (seconds == 0) {
			seconds = (int)AdBoostManager.Instance.BoostTimeRemaining;
		}

		string dailyPushTitle = LocalizationManager.Instance.GetLocalizedText("Notification_Daily_Title", "Doomsday Clicker");
		string dailyPushMessage = LocalizationManager.Instance.GetLocalizedText("Notification_Daily_Message", "Hey Boss, your profits are piling up! Come see!");

		if (seconds > 0) {
			DateTime dateTime = DateTime.Now.AddSeconds (seconds);
			string feverPushTitle = LocalizationManager.Instance.GetLocalizedText("Notification_Multiplier_Title", "Doomsday Clicker");
			string feverPushMessage = LocalizationManager.Instance.GetLocalizedText("Notification_Multiplier_Message", "Your Supercharger is out of juice. Kick it back into gear!");

            int multiplierSound = 0;

			int multiplierOrder = 1;
            int dailyOrder = 2;
            // The notification that fires first gets order 1. For example, a boost ending in 40
            // hours falls after the daily time, so the daily reminder becomes 1 and the boost
            // reminder 2.
            if (dateTime > dailyTime)
            {
                multiplierOrder = 2;
                dailyOrder = 1;
            }
            // order of operations beacuse android acts funny
			ClickerNotifications.ScheduleNotification (feverPushTitle, feverPushMessage, dateTime, (int)ClickerConstants.NotificationType.AdBoostReminder, multiplierSound, multiplierOrder);
			ClickerNotifications.ScheduleNotification (dailyPushTitle, dailyPushMessage, dailyTime, (int)ClickerConstants.NotificationType.DailyReminder, multiplierSound, dailyOrder);
		} else {
			// With no boost running, only the daily reminder is scheduled, using sound value -1.
			ClickerNotifications.ScheduleNotification (dailyPushTitle, dailyPushMessage, dailyTime, (int)ClickerConstants.NotificationType.DailyReminder, -1, 1);
		}
	}

	/// <summary>
	/// Passes an explicit delay; 0 still falls back to the remaining boost time.
	/// </summary>
	public void DebugSetLocalPushNotifs(int seconds) {
		SetLocalPushNotifs (seconds);
	}

	/// <summary>
	/// Re-sends the current multiplier to listeners without changing it.
	/// </summary>
	public void ForceBuyMulitplierUpdate() {
		if(onChangePurchaseMultiplier != null)
			onChangePurchaseMultiplier (PurchaseMulitplier);
	}

	LevelupObjectController _lastForceTouchedObject;

	/// <summary>
	/// Raises music to 0.2 after the wait, whatever the volume was before, which undoes the mute
	/// set in OnApplicationFocus.
	/// </summary>
	private System.Collections.IEnumerator MusicAwake(float wait = 2f) {
		yield return new WaitForSeconds (wait);
		if (SoundManager.Instance != null && SoundManager.Instance.musicSource != null) {
			SoundManager.Instance.musicSource.volume = 0.2f;
		}
	}

	public void Force(string text) {
	}

	public void ForcePushOff(string text) {
	}

	/// <summary>
	/// Adds 1e100 cash and 1000 gold, then claims investors one second later through QAShares.
	/// </summary>
	public void OnQADebug() {
		AddCash (1e100);
		AddGold (1000);
		StartCoroutine (QAShares ());
	}

	IEnumerator QAShares() {
		yield return new WaitForSeconds (1);
		InvestorsClaimed ();
	}

	/// <summary>
	/// Asks the upgrade, game and investor managers to refresh, presumably so their text is
	/// redrawn.
	/// </summary>
	void OnLocalized() {
		UpgradesManager.Instance.Refresh ();
		LevelUpObjectManager.Instance.Refresh ();
		InvestorManager.Instance.Refresh ();
	}
}
