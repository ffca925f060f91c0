/*
 * Holds server-driven tuning values: the refresh interval, the ad boost lifetime, per-network ad
 * toggles and the starting investor bonus. Each has a built-in default that stays in force until
 * Setup overwrites it. Setup walks a list of Setting/Value rows and updates each field whose key
 * it recognises, ignoring unknown keys. Other code finds the singleton lazily in the scene and
 * reads the values through read-only properties.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SettingsManager : MonoBehaviour {
	
	public int ParseRefreshMinutes		{ get { return _parseRefreshMinutes; } }
	public int AdBoostExpirationMinutes	{ get { return _adBoostExpirationMinutes; } }

	public bool UnityAdsEnabled			{ get { return _unityAdsEnabled; } }
	public bool FlurryAdsEnabled		{ get { return _flurryAdsEnabled; } }
	public bool ChartboostAdsEnabled	{ get { return _chartboostAdsEnabled; } }
	public bool AdColonyAdsEnabled		{ get { return _adColonyAdsEnabled; } }

	public float StartingInvestorBonus		{ get { return _startingInvestorBonus; } }

	private static SettingsManager _instance;
	private int _parseRefreshMinutes = 10;
	private int _adBoostExpirationMinutes = 120;

	private bool _unityAdsEnabled = true;
	private bool _flurryAdsEnabled = true;
	private bool _chartboostAdsEnabled = true;
	private bool _adColonyAdsEnabled = true;

	private float _startingInvestorBonus = 2;


	void Start () 
	{
	}

	void Update () 
	{
		
	}

	public static SettingsManager Instance
	{
		get { 
			if (_instance == null) {
				_instance = FindObjectOfType<SettingsManager>();
			}
			return _instance; 
		}
	}

	/// <summary>
	/// Rows lacking either a Setting or a Value key are skipped, and a null list leaves every
	/// default. Matching is exact and case-sensitive, so "unity_ads_enabled" changes nothing. If a
	/// key appears twice, the later row wins.
	/// </summary>
	public void Setup(List<object> gameData)
	{
		if (gameData != null) {
			for (int i = 0; i < gameData.Count; i++) {
				Dictionary<string, object> currentItem = gameData[i] as Dictionary<string, object>;
				
				if (currentItem.ContainsKey("Setting") && currentItem.ContainsKey("Value"))
				{
					string setting = currentItem["Setting"].ToString();
					if (setting.Equals("PARSE_REFRESH_MINUTES"))
					{
						_parseRefreshMinutes = JSONTools.ReadInt(currentItem["Value"]);
					}

					if (setting.Equals("UNITY_ADS_ENABLED"))
					{
						// Convert.ToBoolean accepts bool values and the strings "True" or "False"
						// in any letter case; any other string throws a FormatException.
						_unityAdsEnabled = Convert.ToBoolean(currentItem["Value"]);
					}
					
					if (setting.Equals("FLURRY_ADS_ENABLED"))
					{
						_flurryAdsEnabled = Convert.ToBoolean(currentItem["Value"]);
					}
					
					if (setting.Equals("CHARTBOOST_ADS_ENABLED"))
					{
						_chartboostAdsEnabled = Convert.ToBoolean(currentItem["Value"]);
					}
					
					if (setting.Equals("ADCOLONY_ADS_ENABLED"))
					{
						_adColonyAdsEnabled = Convert.ToBoolean(currentItem["Value"]);
					}

					if (setting.Equals("AD_BOOST_EXPIRATION_MIN"))
					{
						_adBoostExpirationMinutes = JSONTools.ReadInt(currentItem["Value"]);
					}
					
					if (setting.Equals("INITIAL_SHARE_BONUS"))
					{
						_startingInvestorBonus = JSONTools.ReadFloat(currentItem["Value"]);
						// Besides storing the value, this pushes it straight into InvestorManager,
						// so that singleton must exist when this row is read.
						InvestorManager.Instance.Bonus = _startingInvestorBonus;
					}
				}
			}
		}
	}
}
