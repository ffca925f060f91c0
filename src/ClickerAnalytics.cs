/*
 * Collects gameplay counters and timestamps in a persisted dictionary and turns them into analytic
 * events that the rest of the game triggers through the static Instance. Start loads saved values
 * from KeyValueStorage under the "Analytics" key, hooks Save to the storage flush, sends a
 * user-info event and schedules ReportLastActiveMinute every 60 seconds. Public Report methods
 * build an AnalyticEvent, attach shared blocks of fields from the private helpers, and most send
 * it through SendEvent, which appends purchase count and progress first. Per-session impression
 * counts live in a separate dictionary that is never saved, while lifetime counts go into
 * trackedValues and are written on each flush.
 */
using UnityEngine;
using MelriLor.Core.Storage;
using MelriLor.Analytics;
using System;
using System.Collections.Generic;


public class ClickerAnalytics : MonoBehaviour
{
	/// <summary>
	/// Persisted counters and timestamps keyed by string; Load fills it and Save writes it back
	/// whole, so any key added here survives restarts.
	/// </summary>
	private Dictionary<string, Value> trackedValues;
	/// <summary>
	/// Per-session impression and conversion counts plus last-seen tick values; created empty in
	/// Start and never saved, so they restart from nothing on each launch.
	/// </summary>
	private Dictionary<string, Value> CTASessionValues;
	/// <summary>
	/// Used both as the delay before the first minute report and as the repeat interval passed to
	/// InvokeRepeating.
	/// </summary>
	private float REPORTING_INTERVAL_SECONDS = 60F;
	/// <summary>
	/// Follows application focus; while false, minute reports still fire but OverAllGameTimeActive
	/// is not incremented.
	/// </summary>
	private bool timingForTimePlayed = true;
	/// <summary>
	/// Reset each time the app gains focus, and CTA events measure SecondsIntoSession from it;
	/// until focus is first gained it holds DateTime.MinValue.
	/// </summary>
	private DateTime sessionStartTimeStamp;

	private static ClickerAnalytics _instance;

	void OnApplicationFocus(bool focused)
	{
		timingForTimePlayed = focused;

		if (focused) {
			sessionStartTimeStamp = DateTime.Now;
		}
	}

	private void Start()
	{
		// One shared value so both first-run timestamps match exactly.
		DateTime now = DateTime.Now;

		// The getter loads stored values and stores MinValue when the key is absent, so MinValue
		// here means first run; the timestamp is then fixed and persisted for every later launch.
		if (InitialTimeStamp == DateTime.MinValue)
		{
			InitialTimeStamp = now;
		}

		if (ShareClaimTimeStamp == DateTime.MinValue)
		{
			ShareClaimTimeStamp = now;
		}

		// Load returns at once if a property getter above has already run it.
		Load();

		CTASessionValues = new Dictionary<string, Value> ();

		// Save runs just before storage is flushed, writing trackedValues back under the Analytics
		// key.
		KeyValueStorage.OnBeforeFlushed += Save;

		SendEvent (Analytics.UserInfoEvent ());

		// InvokeRepeating finds the method by its string name, so renaming ReportLastActiveMinute
		// silently stops the minute reports.
		InvokeRepeating ("ReportLastActiveMinute", REPORTING_INTERVAL_SECONDS, REPORTING_INTERVAL_SECONDS);
	}

	private void Update()
	{

	}

	/// <summary>
	/// Copies each stored entry into a new dictionary; if no Analytics entry exists, trackedValues
	/// starts empty and the getters below insert defaults on first read.
	/// </summary>
	private void Load() 
	{
		if (trackedValues != null)
		{
			//Already loaded.
			return;
		}

		trackedValues = new Dictionary<string, Value>();

		DictionaryValue valuesForKey;

		if (KeyValueStorage.TryGetKeyValue("Analytics", out valuesForKey))
		{
			foreach (string key in valuesForKey.Keys)
			{
				trackedValues[key] = valuesForKey[key];
			}
		}
	}

	private void Save()
	{
		KeyValueStorage.SetDictionary ("Analytics", trackedValues);
	}

	#region PROPERTIES

	/// <summary>
	/// Looks the component up once with FindObjectOfType and caches it; Unity's null check also
	/// treats a destroyed component as null, so it is searched for again in that case, and null
	/// comes back when none exists in the scene.
	/// </summary>
	public static ClickerAnalytics Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<ClickerAnalytics>();
			}
			
			return _instance;
		}
	}

	/// <summary>
	/// Like the counters below, a missing key is stored with its default on first read, so a read
	/// alone adds an entry that Save will persist.
	/// </summary>
	public DateTime InitialTimeStamp
	{
		get
		{
			Load();

			Value value;

			if(!trackedValues.TryGetValue("InitialTimeStamp", out value))
			{
				value = DateTime.MinValue;
				
				trackedValues["InitialTimeStamp"] = value;
			}

			return value;
		}
		set
		{
			trackedValues["InitialTimeStamp"] = value;
		}
	}

	public int GameRealTimeSeconds
	{
		get
		{
			// Convert.ToInt32 rounds to the nearest integer, halves to even: 90.6 seconds since
			// the first launch gives 91.
			return Convert.ToInt32((DateTime.Now - InitialTimeStamp).TotalSeconds);
		}
	}

	/// <summary>
	/// Counts focused minutes rather than seconds: ReportLastActiveMinute adds 1 per report only
	/// while the app has focus.
	/// </summary>
	public double OverAllGameTimeActive
	{
		get
		{
			Value value;
			
			if (!trackedValues.TryGetValue ("OverAllGameTime", out value)) {
				value = 0;
				
				trackedValues["OverAllGameTime"] = value;
			}
			
			return value;
		}
		set
		{
			trackedValues["OverAllGameTime"] = value;
		}
	}

	/// <summary>
	/// Defaults to 1 and rises after each minute report, so the first minute event reports 1.
	/// </summary>
	public int ActiveMinute
	{
		get
		{
			Value value;
			
			if (!trackedValues.TryGetValue ("ActiveMinute", out value)) {
				value = 1;
				
				trackedValues["ActiveMinute"] = value;
			}
			
			return value;
		}
		set
		{
			trackedValues["ActiveMinute"] = value;
		}
	}

	public int SpaceBaseVisits
	{
		get
		{
			Value value;
			
			if (!trackedValues.TryGetValue ("SpaceBaseVisits", out value)) {
				value = 0;
				
				trackedValues["SpaceBaseVisits"] = value;
			}
			
			return value;
		}
		set
		{
			trackedValues["SpaceBaseVisits"] = value;
		}
	}

	/// <summary>
	/// This and TapsActiveMinute are reset to 0 after every minute report, so they hold only the
	/// current minute's counts.
	/// </summary>
	public int LevelUpsActiveMinute
	{
		get
		{
			Value value;
			
			if (!trackedValues.TryGetValue ("LevelUpsActiveMinute", out value)) {
				value = 0;
				
				trackedValues["LevelUpsActiveMinute"] = value;
			}
			
			return value;
		}
		set
		{
			trackedValues["LevelUpsActiveMinute"] = value;
		}
	}

	public int TapsActiveMinute
	{
		get
		{
			Value value;
			
			if (!trackedValues.TryGetValue ("TapsActiveMinute", out value)) {
				value = 0;
				
				trackedValues["TapsActiveMinute"] = value;
			}
			
			return value;
		}
		set
		{
			trackedValues["TapsActiveMinute"] = value;
		}
	}

	public int SessionCount
	{
		get
		{
			Load();

			Value value;

			if(!trackedValues.TryGetValue("SessionCount", out value))
			{
				value = 0;
				
				trackedValues["SessionCount"] = value;
			}

			return value;
		}
		set
		{
			trackedValues["SessionCount"] = value;
		}
	}

	public int ShareClaimCount
	{
		get
		{
			Value value;
			
			if (!trackedValues.TryGetValue ("ShareClaimCount", out value)) {
				value = 0;
				
				trackedValues["ShareClaimCount"] = value;
			}
			
			return value;
		}
		set
		{
			trackedValues["ShareClaimCount"] = value;
		}
	}

	/// <summary>
	/// Start replaces the MinValue default with the launch time, and ReportShareClaim moves it to
	/// the moment of each claim.
	/// </summary>
	public DateTime ShareClaimTimeStamp
	{
		get
		{
			Value value;
			
			if(!trackedValues.TryGetValue("ShareClaimTimeStamp", out value))
			{
				value = DateTime.MinValue;
				
				trackedValues["ShareClaimTimeStamp"] = value;
			}
			
			return value;
		}
		set
		{
			trackedValues["ShareClaimTimeStamp"] = value;
		}
	}

	public int ShareClaimActiveMinute
	{
		get
		{
			Value value;
			
			if (!trackedValues.TryGetValue ("ShareClaimActiveMinute", out value)) {
				value = 0;
				
				trackedValues["ShareClaimActiveMinute"] = value;
			}
			
			return value;
		}
		set
		{
			trackedValues["ShareClaimActiveMinute"] = value;
		}
	}

	public int LastShareClaimRealTimeSeconds
	{
		get
		{			
			return Convert.ToInt32((DateTime.Now - ShareClaimTimeStamp).TotalSeconds);
		}
	}
	
	/// <summary>
	/// Built from minute counts, so its resolution is 60 seconds: ActiveMinute 15 and
	/// ShareClaimActiveMinute 10 give 300.
	/// </summary>
	public int LastShareClaimActiveTimeSeconds
	{
		get
		{
			return (ActiveMinute - ShareClaimActiveMinute) * 60;
		}
	}

	public int RealMoneyPurchaseCount
	{
		get
		{
			Value value;
			
			if (!trackedValues.TryGetValue ("RealMoneyPurchaseCount", out value)) {
				value = 0;
				
				trackedValues["RealMoneyPurchaseCount"] = value;
			}
			
			return value;
		}
		set
		{
			trackedValues["RealMoneyPurchaseCount"] = value;
		}
	}

	public int WheelSpinCount
	{
		get
		{
			Value value;
			
			if (!trackedValues.TryGetValue ("WheelSpinCount", out value)) {
				value = 0;
				
				trackedValues["WheelSpinCount"] = value;
			}
			
			return value;
		}
		set
		{
			trackedValues["WheelSpinCount"] = value;
		}
	}

	#endregion
	
	#region OverAllGameTime
	
	/// <summary>
	/// Play time and session count attached to most events.
	/// </summary>
	private void AddCommonSegmentationParameters (AnalyticEvent ae)
	{
		ae.AddDouble ("ov:PlayTime", OverAllGameTimeActive);
		ae.AddInt ("ov:SessionCount", SessionCount);
	}
	
	#endregion
	
	#region PROPOSED DATA MODEL
	
	/// <summary>
	/// Timing block for minute and ProgressMade events, measured against the last share claim.
	/// </summary>
	private void AddTimingInformation (AnalyticEvent ae)
	{
		ae.AddInt ("ov:Active Minute #", ActiveMinute);
		ae.AddInt ("Active Time since World Reset", LastShareClaimActiveTimeSeconds);
		ae.AddDouble ("ov:PlayTime", OverAllGameTimeActive);
		ae.AddInt ("Real Time since World Reset", LastShareClaimRealTimeSeconds);
		ae.AddInt ("ov:App Session Count", SessionCount);
		ae.AddInt ("ov:Share Claim Count", ShareClaimCount);	
	}
	
	/// <summary>
	/// Reads the counters before RecordCTAInformation updates them at the end, so the event carries
	/// counts prior to this one and the first impression of an id reports 0 throughout. The session
	/// count and last-seen lookups use the Impression_ keys for both impressions and conversions,
	/// while ov:ConversionCount reads the Conversion_ lifetime key.
	/// </summary>
	private void AddCTAInformation (bool impression, AnalyticEvent ae, string id)
	{
		ae.AddDouble("SecondsIntoSession", (DateTime.Now - sessionStartTimeStamp).TotalSeconds);
		
		string lastSeenTimeStamp = "Impression_" + id + "_LastSeenTimeStamp";
		
		if (CTASessionValues.ContainsKey (lastSeenTimeStamp))
		{
			// The stored Value holds DateTime ticks, rebuilt into a DateTime to measure the gap.
			Int64 data = CTASessionValues[lastSeenTimeStamp];
			
			DateTime dataTime = new DateTime(data);
			
			ae.AddDouble("SecondsSincePriorImpression", (DateTime.Now - dataTime).TotalSeconds);
		}
		else 
		{
			ae.AddDouble("SecondsSincePriorImpression", 0);
		}
		
		string impressionForThisSession = "Impression_" + id;
		
		int impressionsThisSession = 0;
		
		if (CTASessionValues.ContainsKey (impressionForThisSession))
		{
			impressionsThisSession = CTASessionValues[impressionForThisSession];
		}
		
		ae.AddInt("ImpressionsThisSession", impressionsThisSession);
		
		
		string impressionCountOV = impressionForThisSession + "_OV";
		
		int impressionCount = 0;
		
		if (trackedValues.ContainsKey (impressionCountOV))
		{
			impressionCount = trackedValues[impressionCountOV];
		}
		
		ae.AddInt("ov:ImpressionCount", impressionCount);
		
		
		string conversionCountOV = "Conversion_" + id + "_OV";
		
		int conversionCount = 0;
		
		if (trackedValues.ContainsKey (conversionCountOV))
		{
			conversionCount = trackedValues[conversionCountOV];
		}
		
		ae.AddInt("ov:ConversionCount", conversionCount);
		
		RecordCTAInformation(impression,id);
	}
	
	/// <summary>
	/// Reads progress from the game's managers and flattens each list into a comma-joined string,
	/// one entry per item in list order.
	/// </summary>
	private void AddProgressPerformanceInformation (AnalyticEvent ae)
	{
		ae.Add<double> ("Lifetime Earnings", ClickerGameController.Instance.LifeTimeEarnings);

		ae.AddDouble ("Mutants", System.Math.Round(InvestorManager.Instance.CurrentInvestorTotal, 2));
		ae.AddDouble ("Humans", System.Math.Round(InvestorManager.Instance.InvestorsGainedOnRestart, 2));
		ae.AddDouble ("Bonus Per Mutant", InvestorManager.Instance.Bonus);
		
		int maxLevelRead = 0;
		
		List<string> currentLevels = new List<string>();
		
		if (LevelUpObjectManager.Instance.listControllers != null)
		{
			for (int i = 0; i < LevelUpObjectManager.Instance.listControllers.Count; i ++)
			{
				var lc = LevelUpObjectManager.Instance.listControllers[i];
				
				if (lc.Items != null)
				{
					var items = lc.Items;
					
					for (int j = 0; j < items.Count; j ++)
					{
						var currentLevel = (LevelupObjectController)items[j];
						
						// A purchased item contributes its level and any other item -1: two
						// purchased rooms at levels 3 and 1 plus one locked give "3,1,-1", and Max
						// Unlocked Room is 2, a count of purchased items rather than a level.
						if (currentLevel.IsPurchased)
						{
							maxLevelRead++;
							
							currentLevels.Add(currentLevel.CurrentGameLevel.level.ToString());
						}
						else 
						{
							currentLevels.Add("-1");
						}
					}
				}
			}
		}
		
		ae.AddString ("Room Unlocks", string.Join(",",currentLevels.ToArray()));
		ae.AddString ("Max Unlocked Room", maxLevelRead.ToString());
		
		
		currentLevels = new List<string>();
		
		DCListController profitListController = UpgradesManager.Instance.listController;
		
		if (profitListController != null && profitListController.ListItems != null)
		{
			var items = profitListController.ListItems;
			
			for (int i = 0; i < items.Count; i ++)
			{
				currentLevels.Add(items[i].IsPurchased ? "1" : "0");
			}
		}
		
		ae.AddString ("Unlocks", string.Join(",",currentLevels.ToArray()));

		currentLevels = new List<string>();
		
		profitListController = InvestorManager.Instance.listController;
		
		if (profitListController != null && profitListController.ListItems != null)
		{
			var items = profitListController.ListItems;
			
			for (int i = 0; i < items.Count; i ++)
			{
				currentLevels.Add(items[i].IsPurchased ? "1" : "0");
			}
		}
		
		ae.AddString ("Mutant Perk Unlocks", string.Join(",",currentLevels.ToArray()));

		currentLevels = new List<string>();
		
		ItemListController goldShop = ShopManager.Instance.listController;
		
		if (goldShop != null && goldShop.Items != null)
		{
			var items = goldShop.Items;
			
			for (int i = 0; i < items.Count; i ++)
			{
				Value v;
				
				// Keys are 1-based to match the positions passed to ReportGoldShopPurchase, so
				// index 0 reads GoldShop_1; the value is how many times that item was bought.
				if (trackedValues.TryGetValue ("GoldShop_" + (i + 1), out v)) {
					currentLevels.Add(v.ToString());
				}
				else {
					currentLevels.Add("0");
				}
			}
		}
		
		ae.AddString ("Gold Shop Unlocks", string.Join(",",currentLevels.ToArray()));
		
		currentLevels = new List<string>();
		
		List<CasinoController> casinoControllers = CasinoManager.Instance.casinoControllers;
		
		for (int i = 0; i < casinoControllers.Count; i ++)
		{
			// Entries without a Casino are skipped, so this string can have fewer entries than
			// there are controllers.
			if (casinoControllers[i].Casino != null)
			{
				currentLevels.Add(casinoControllers[i].Casino.IsPurchased ? "1" : "0");
			}
		}
		
		ae.AddString ("Area Unlocks", string.Join(",",currentLevels.ToArray()));
	}
	
	
	private void AddUserBehaviorInformation(AnalyticEvent ae)
	{
		AddCommonSegmentationParameters (ae);
		
		ae.AddInt ("Tap Count over last active minute", TapsActiveMinute);
		
		ae.AddInt ("ov:Total Wheel Spins", WheelSpinCount);
	}
	
	/// <summary>
	/// Appends purchase count and ov:Progress from CasinoManager to every event routed here;
	/// ReportSpaceBase and ReportGatchaSpin call Send directly and lack these two fields.
	/// </summary>
	private void SendEvent(AnalyticEvent ae)
	{
		ae.AddInt ("ov:PurchaseCount", RealMoneyPurchaseCount);
		
		ae.AddInt ("ov:Progress", CasinoManager.Instance.MaxCasinoPurchased);
		
		ae.Send ();
	}
	
	//Every Minute elapsed perform the reporting of the currrent data.
	private void ReportLastActiveMinute()
	{
		AnalyticEvent analyticsEvent = new AnalyticEvent ("ActiveMinute");

		AddTimingInformation (analyticsEvent);

		AddProgressPerformanceInformation (analyticsEvent);

		AddUserBehaviorInformation (analyticsEvent);

		analyticsEvent.AddInt ("Level Ups Last Active Minute", LevelUpsActiveMinute);

		// Sent before the counters change, so the event carries this minute's taps and level-ups;
		// afterwards those per-minute counts reset and the minute number advances.
		SendEvent (analyticsEvent);

		if (timingForTimePlayed)
		{
			OverAllGameTimeActive ++;
		}

		ActiveMinute ++;

		LevelUpsActiveMinute = 0;

		TapsActiveMinute = 0;
	}

	/// <summary>
	/// Besides sending, this records the impression or conversion in both the session and lifetime
	/// counters through AddCTAInformation.
	/// </summary>
	public void ReportCTAEvent (bool impression, string impName, string category, string subCategory)
	{
		AnalyticEvent analyticsEvent = new AnalyticEvent ("CTA_Event");
		
		if (impression) {
			analyticsEvent.AddString("CountType", "Impression");	
		}
		else {
			analyticsEvent.AddString("CountType", "Conversion");
		}
		
		analyticsEvent.AddString ("ImpressionName", impName);

		
		analyticsEvent.AddString ("CTA_Category", category);

		analyticsEvent.AddString ("CTA_SubCategory", subCategory);
		
		analyticsEvent.AddInt ("ImpressionVersion", 1);
		
		AddCommonSegmentationParameters (analyticsEvent);
		
		AddCTAInformation (impression, analyticsEvent, impName);

		SendEvent (analyticsEvent);
	}
	
	public void ReportMachineLevelup (LevelupObjectController currentLevelupObject, GameLevel gameLevel)
	{
		// Counted even when the room's position is not found and no event goes out.
		LevelUpsActiveMinute++;
		
		AnalyticEvent analyticsEvent = GetBaseProgressMadeEvent ();
		
		analyticsEvent.AddString ("Progress Type", "Room Level");
		
		int currentLevelupObjectPosition = FindMachinePosition (currentLevelupObject);
		
		if (currentLevelupObjectPosition > 0) {
			// Position and level travel as one string: position 5 at level 12 gives "5,12".
			analyticsEvent.AddString ("Progress Value", currentLevelupObjectPosition + "," + gameLevel.level);
		
			SendEvent (analyticsEvent);
		}
	}
	
	public void ReportUpgradeShopPurchase (int position)
	{
		AnalyticEvent analyticsEvent = GetBaseProgressMadeEvent ();
		
		analyticsEvent.AddString ("Progress Type", "Room Perks");
		
		analyticsEvent.AddInt ("Progress Value", position);
		
		SendEvent (analyticsEvent);
	}
	
	
	public void ReportShareShopPurchase (int position)
	{
		AnalyticEvent analyticsEvent = GetBaseProgressMadeEvent ();
		
		analyticsEvent.AddString ("Progress Type", "Mutant Perks");
		
		analyticsEvent.AddInt ("Progress Value", position);
		
		SendEvent (analyticsEvent);
	}
	
	public void ReportGoldShopPurchase (int position)
	{
		int timesPurchased = 0;
		
		string goldShopPositionOV = "GoldShop_" + position;
		
		Value goldShopValue;

		if (trackedValues.TryGetValue (goldShopPositionOV, out goldShopValue))
		{
			timesPurchased = goldShopValue;
		}

		timesPurchased ++;

		// Stored before the ProgressMade event is built, so its Gold Shop Unlocks string already
		// includes this purchase.
		trackedValues[goldShopPositionOV] = timesPurchased;

		AnalyticEvent analyticsEvent = GetBaseProgressMadeEvent ();
		
		analyticsEvent.AddString ("Progress Type", "Gold Shop");
		
		analyticsEvent.AddInt ("Progress Value", position);
				
		SendEvent (analyticsEvent);
		
		AnalyticEvent goldSpentEvent = new AnalyticEvent ("GoldShopPurchase");
		
		goldSpentEvent.AddInt ("Item", position);
		
		SendEvent (goldSpentEvent);
	}
	
	public void ReportCasinoPurchase (int position)
	{
		AnalyticEvent analyticsEvent = GetBaseProgressMadeEvent ();
		
		analyticsEvent.AddString ("Progress Type", "Area");
		
		analyticsEvent.AddInt ("Progress Value", position);
		
		SendEvent (analyticsEvent);
	}
	
	public void ReportShareClaim ()
	{
		// The count rises before the event, but the event's time-since-reset fields still use the
		// previous claim's minute and timestamp; both baselines move only after sending.
		ShareClaimCount ++;
		
		AnalyticEvent analyticsEvent = GetBaseProgressMadeEvent ();
				
		analyticsEvent.AddString ("Progress Type", "World Reset");

		analyticsEvent.AddDouble ("Progress Value", System.Math.Round(InvestorManager.Instance.LifeTimeInvestorsEarned, 2));
		
		SendEvent (analyticsEvent);
		
		ShareClaimActiveMinute = ActiveMinute;
		
		ShareClaimTimeStamp = DateTime.Now;
	}
	
	public void ReportSpaceBase (bool enter) 
	{
		AnalyticEvent analyticsEvent = new AnalyticEvent ("SpaceBase" + (enter ? "Enter" : "Exit"));
		
		// Read before the increment below, so the first enter event reports VisitCount 0.
		analyticsEvent.Add <int> ("VisitCount", SpaceBaseVisits);
		
		if (OddballSocialManager.Instance.FriendsUpdated)
		{
			analyticsEvent.AddInt ("Friends", OddballSocialManager.Instance.friendsData.Count);
		}
		
		int uniqueRoomiesObtained = 0;
		
		int maxUniqueRoomies = 0;
		
		OddballManager.Instance.GetUniqueOddballCount (out uniqueRoomiesObtained, out maxUniqueRoomies);
		
		analyticsEvent.AddInt ("Roomies", uniqueRoomiesObtained);
		
		analyticsEvent.AddInt ("MaxRoomies", maxUniqueRoomies);
		
		analyticsEvent.AddString ("Connected", OddballSocialManager.Instance.FacebookLoggedIn ? "True" : "False");
		
		if (enter)
		{
			SpaceBaseVisits ++;
		}
		
		AddCommonSegmentationParameters (analyticsEvent);
		
		analyticsEvent.Send ();
	}
	
	public void ReportGatchaSpin (int roomie, bool duplicate, bool paid)
	{
		AnalyticEvent analyticsEvent = new AnalyticEvent ("Gatcha");
		
		analyticsEvent.AddString ("GatchaType", "SpaceStation");

		analyticsEvent.AddString ("GachaIsPaid", paid ? "True" : "False");
		
		analyticsEvent.AddInt ("PrizeID", roomie);
		
		analyticsEvent.AddString ("PrizeIsDupe", duplicate ? "True" : "False");
		
		AddCommonSegmentationParameters (analyticsEvent);
		
		analyticsEvent.Send ();
	}
	#endregion
	
	/// <summary>
	/// Base for every ProgressMade event: timing, progress, behavior and oddball counts, with
	/// Friends added only once the friend list has been updated.
	/// </summary>
	private AnalyticEvent GetBaseProgressMadeEvent ()
	{
		AnalyticEvent analyticsEvent = new AnalyticEvent ("ProgressMade");

		AddTimingInformation (analyticsEvent);

		AddProgressPerformanceInformation (analyticsEvent);

		AddUserBehaviorInformation (analyticsEvent);

		//SPECIFICS

		int uniqueRoomiesObtained = 0;

		int maxUniqueRoomies = 0;

		OddballManager.Instance.GetUniqueOddballCount (out uniqueRoomiesObtained, out maxUniqueRoomies);

		analyticsEvent.AddInt ("Roomies", uniqueRoomiesObtained);
		
		analyticsEvent.AddInt ("MaxRoomies", maxUniqueRoomies);

		if (OddballSocialManager.Instance.FriendsUpdated)
		{
			analyticsEvent.AddInt ("Friends", OddballSocialManager.Instance.friendsData.Count);
		}

		return analyticsEvent;
	}

	public void ReportSessionStart ()
	{
		// Incremented before sending, so this event and all later ones carry the new count.
		SessionCount ++;

		AnalyticEvent analyticsEvent = new AnalyticEvent ("SessionStart");

		SendEvent (analyticsEvent);
	}

	public void ReportSessionStop ()
	{
		AnalyticEvent analyticsEvent = new AnalyticEvent ("SessionStop");

		SendEvent (analyticsEvent);
	}

	public void ReportPushOpened(bool isLocal)
	{
		AnalyticEvent analyticsEvent = new AnalyticEvent ("Push Opened");

		analyticsEvent.Add <int> ("IsLocal", isLocal ? 1 : 0);

		SendEvent (analyticsEvent);
	}

	//replaced by MelriLor.Analytics.Analytics.ProductPurchasedEvent()
	[Obsolete("Replaced by MelriLor.Analytics.Analytics.ProductPurchasedEvent()")]
	public void ReportRealPurchase (string productId, int pricingTier, string receipt)
	{
		// Raised before sending, so this event's ov:PurchaseCount already counts this purchase.
		RealMoneyPurchaseCount ++;

		AnalyticEvent analyticsEvent = new AnalyticEvent ("Real Purchase Success");

		analyticsEvent.AddString ("IAP Name", productId);

		analyticsEvent.AddInt ("IAP Pricing Tier", pricingTier);

		analyticsEvent.AddInt ("Verified Status", 0);

		analyticsEvent.AddString ("Receipt", receipt);

		analyticsEvent.AddInt ("Security Score", 0);

		// Repeats the AddTimingInformation fields inline.
		analyticsEvent.AddInt ("ov:Active Minute #", ActiveMinute);
		
		analyticsEvent.AddInt ("Active Time since World Reset", LastShareClaimActiveTimeSeconds);
		
		analyticsEvent.AddDouble ("ov:PlayTime", OverAllGameTimeActive);
		
		analyticsEvent.AddInt ("Real Time since World Reset", LastShareClaimRealTimeSeconds);
		
		analyticsEvent.AddInt ("ov:App Session Count", SessionCount);
		
		analyticsEvent.AddInt ("ov:Share Claim Count", ShareClaimCount);

		analyticsEvent.AddInt ("PayingUser", ClickerGameController.Instance.HasBoughtGold ? 1 : 0);
		
		SendEvent (analyticsEvent);
	}

	public void ReportCurrencySpent (double amount, string itemBought, string type)
	{
		AnalyticEvent analyticsEvent = new AnalyticEvent ("Currency_Spent");

		analyticsEvent.AddString ("CurrencyType", type);

		analyticsEvent.AddDouble ("Amount", amount);
		
		analyticsEvent.AddString ("Item Bought", itemBought);
		
		analyticsEvent.AddDouble ("ov:PlayTime", OverAllGameTimeActive);

		// Case-insensitive match, unlike the exact enum-name comparison in ReportCurrencyGained.
		if (type.ToLower() == "gold")
		{
			analyticsEvent.AddDouble ("PlayerLevel", InvestorManager.Instance.LifeTimeInvestorsEarned);
		}

		analyticsEvent.AddInt ("PayingUser", ClickerGameController.Instance.HasBoughtGold ? 1 : 0);
		
		SendEvent (analyticsEvent);
	}
	
	public void ReportCurrencyGained (double amountReceived, string source, string type)
	{
		AnalyticEvent analyticsEvent = new AnalyticEvent ("Currency_Gained");

		analyticsEvent.AddString ("CurrencyType", type);
		
		analyticsEvent.AddDouble ("Amount", amountReceived);
		
		analyticsEvent.AddString ("Source", source);
		
		double balanceShown = ClickerGameController.Instance.CurrentGoldTotal;

		double gainedShown = ClickerGameController.Instance.LifeTimeEarnings;

		// Exact, case-sensitive comparison with the name "Gold"; any other type string, including
		// "gold", reports investor balance and lifetime investors instead.
		if  (type != ClickerConstants.CashType.Gold.ToString())
		{
			balanceShown = InvestorManager.Instance.CurrentInvestorTotal;
			
			gainedShown = InvestorManager.Instance.LifeTimeInvestorsEarned;
		}

		analyticsEvent.AddInt ("PayingUser", ClickerGameController.Instance.HasBoughtGold ? 1 : 0);		
		
		analyticsEvent.AddDouble ("Balance", balanceShown);
		
		analyticsEvent.AddDouble ("PlayerLevel", InvestorManager.Instance.LifeTimeInvestorsEarned);
		
		analyticsEvent.AddDouble ("ov:Gained:", gainedShown);
		
		analyticsEvent.AddDouble ("ov:PlayTime", OverAllGameTimeActive);
		
		SendEvent (analyticsEvent);
	}

	public void ReportMachineFunnel(LevelupObjectController currentLevelupObject) 
	{
		//Find the position of the currently purchased locked room in the list.
		
		int currentPos = FindMachinePosition (currentLevelupObject);
		
		// Zero means the room was not found.
		if (currentPos > 0)
		{
			AnalyticEvent analyticsEvent = new AnalyticEvent ("funnel.room");
			
			analyticsEvent.AddInt ("Progression", currentPos);
			
			analyticsEvent.AddInt ("Branch", 0);

			analyticsEvent.AddInt ("Version", 1);
			
			SendEvent (analyticsEvent);
		}
	}

	public void ReportNUFFunnel(int position)
	{
		AnalyticEvent analyticsEvent = new AnalyticEvent ("funnel.nuf");
		
		analyticsEvent.AddInt ("Progression", position);
		
		analyticsEvent.AddInt ("Branch", 0);
		
		analyticsEvent.AddInt ("Version", 1);
		
		SendEvent (analyticsEvent);
	}
	
	public void RecordTap()
	{
		TapsActiveMinute ++;
	}
	
	public void RecordWheelSpin()
	{
		WheelSpinCount ++;
	}

	public void RecordCTAInformation(bool impression, string id)
	{
		// With impression true and id "Shop" this updates Impression_Shop (session count),
		// Impression_Shop_LastSeenTimeStamp (ticks) and Impression_Shop_OV (lifetime count saved
		// with trackedValues).
		string impOrConv = (impression ? "Impression_" : "Conversion_") + id;
		
		string lastSeenTimeStamp = impOrConv + "_LastSeenTimeStamp";

		if (! CTASessionValues.ContainsKey (impOrConv))
		{
			CTASessionValues [impOrConv] = 0;
		}

		// The key was seeded with 0 just above, so the int cast always has a value to convert.
		CTASessionValues [impOrConv] = (int)CTASessionValues [impOrConv] + 1;

		CTASessionValues [ lastSeenTimeStamp ] = DateTime.Now.Ticks;

		string impressionOverAllCount = impOrConv + "_OV";
		
		if (! trackedValues.ContainsKey (impressionOverAllCount))
		{
			trackedValues [ impressionOverAllCount ] = 0;
		}
		
		trackedValues [ impressionOverAllCount ] = (int)trackedValues [ impressionOverAllCount ] + 1;
	}
	
	/// <summary>
	/// Returns a 1-based position counted across every list in order, or 0 when the object is
	/// not found.
	/// </summary>
	private int FindMachinePosition(LevelupObjectController currentLevelupObject)
	{
		// Counting happens before the match test, making positions 1-based: with lists of 3 and 4
		// items, the second item of the second list gives 5.
		int currentPosition = 0;
		
		bool foundIt = false;

		List<CasinoController> casinoControllers = LevelUpObjectManager.Instance.listControllers;
		
		if (casinoControllers != null)
		{
			for (int i = 0; i < casinoControllers.Count; i ++)
			{
				if (casinoControllers[i].Items != null)
				{
					var items = casinoControllers[i].Items;
					
					for (int j = 0; j < items.Count; j ++)
					{
						var levelUpObject = (LevelupObjectController)items[j];

						currentPosition++;
						
						if (levelUpObject.Equals(currentLevelupObject))
						{
							foundIt = true;
							break;
						}
					}
				}

				// Leaves the outer loop too, so the count stops at the match instead of running on
				// through later lists.
				if (foundIt)
				{
					break;
				}
			}
		}
		
		return foundIt ? currentPosition : 0;
	}

	public void ReportPermissions (bool internalPopupDecision, bool systemPopupDecision)
	{	
		AnalyticEvent analyticsEvent = new AnalyticEvent ("IVI_Permission");
		
		analyticsEvent.AddInt ("InternalPopupAllowed", internalPopupDecision ? 1 : 0);
		
		analyticsEvent.AddInt ("SystemPopupAllowed", systemPopupDecision ? 1 : 0);
		
		SendEvent (analyticsEvent);
	}
	
	public void ReportSocialShare (int doomsday, string socialNetwork)
	{
		AnalyticEvent analyticsEvent = new AnalyticEvent ("SocialShare_UI");

		analyticsEvent.AddString ("Social network", socialNetwork);

		// The int is sent as a string under ContentID.
		analyticsEvent.AddString ("ContentID", doomsday.ToString());

		SendEvent (analyticsEvent);
	}
}
