/*
 * Holds game-wide constants and enums for room counts, config endpoints, upgrades, currencies,
 * tutorials, wheel prizes and notifications.
 */
using UnityEngine;

public class ClickerConstants
{
	public const string ITunesAppID = "YOUR_ITUNES_APP_ID";
	
	public const int NumRooms = 10;

	public const int NumEnvironments = 6;
	
	#region API URLs
	
	public const string JSONConfigURL = "https://config.example/prod/parse_game_data.json";
	
	public const string ParseAppID = "YOUR_PARSE_APP_ID";
	public const string ParseRestAPIKey = "YOUR_PARSE_REST_API_KEY";
	
	public const string GameCreditsURL = "https://config.example/prod/credits/TIRCredits.html";
	public const string GameURL = "http://game.example/dc";
	
	#endregion
	
	#region ENUMS
	/// <summary>
	/// None is 0 and the rest follow as 1 through 4.
	/// </summary>
	public enum UpgradeType
	{
		None = 0,
		Profit,
		Speed,
		Investor,
		Game	
	}
	
	public enum TopicType
	{
		Slots,
		Pachinko,
		Poker,
		Roulette,
		Keno,
		Baccarat,
		Holdem,
		BlackJack,
		Craps,
		SportsBook,
		Investor,
		All
	}

	/// <summary>
	/// Member names are compared as strings by analytics, so renaming Gold changes which branch
	/// ReportCurrencyGained takes.
	/// </summary>
	public enum CashType
	{
		Money,
		Investor,
		Gold,
	}

	public enum TutorialType
	{
		Fte,
		Shop,
		Upgrades,
		Shares,
		ProfitGain,
		Casinos,
		Games,
		Stats,
		PreWheel,
		PreUpgrades,
		PrePerks,
		PreShop,
		Notifications,
		Present,
		Levels,
		IapSale
	}
	
	#region Wheel
	public enum Rarity
	{
		Bronze = 0,
		Silver = 1,
		Gold = 2,
		Platinum = 3,
		Count = 4, //mark the length of the enum
	}
	
	//this has to match the wheels
	public enum Prize
	{
		Cash		= 0,
		Shares		= 1,
		Gold		= 2,
		Video		= 3,
		
		
		None		= 4,
	}
	
	#endregion
	
	public enum NotificationType
	{
		DailyReminder,
		AdBoostReminder,
	}

	#endregion
}
