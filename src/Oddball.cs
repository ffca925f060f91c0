/*
 * Holds the owned count for one oddball id (Oddball) and its static definition loaded from a
 * key/value dictionary (OddballData). Extension methods turn that definition into localized
 * display text. Setup reads each known key only when it is present, so missing keys keep their
 * defaults. It resolves the resource name through the manager's resources and builds the perk from
 * the same dictionary. The text methods build localization keys from 1-based room, environment and
 * perk numbers, and they fall back to the key itself when no translation exists.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;

public class Oddball
{
	public Oddball(int id)
	{
		OddballID = id;
	}

	public int OddballID { get; set; }

	/// <summary>
	/// Stays null until something assigns it, and IsValid reports exactly that.
	/// </summary>
	public OddballData Data { get; set; }

	public int NumOwned { get; set; }

	public bool IsUnlocked { get { return NumOwned > 0; } }

	/// <summary>
	/// For example, id 7 gives "Oddball7".
	/// </summary>
	public string Key { get { return "Oddball" + OddballID; } }

	public bool IsValid { get { return Data != null; } }
}

public class OddballData
{
	public enum OddballPerkType
	{
		GlobalRoomPerkBoost,
		MutantDropIncrease,
		CoinDropIncrease,
		GoldChanceIncrease,
		BaseOutputIncrease,
		IVIDroneMultiplier,
	}

	public int Index { get; private set; }

	public string Name { get; private set; }

	public string Description { get; private set; }

	public ClickerConstants.TopicType Room { get; private set; }

	public int Environment { get; private set; }

	public Character Resource { get; private set; }

	public Sprite Sprite { get; private set; }

	public int GatchaProportion { get; private set; }

	public OddballPerk PerkData { get; private set; }

	public void Setup(Dictionary<string, object> gameData, OddballManager manager)
	{
		object temp = null;
		if (gameData.TryGetValue("OddballID", out temp))
		{
			Index = Convert.ToInt32(temp);
		}
		if (gameData.TryGetValue("Name", out temp))
		{
			Name = Convert.ToString(temp);
		}
		if (gameData.TryGetValue("Description", out temp))
		{
			Description = Convert.ToString(temp);
		}
		if (gameData.TryGetValue("Room", out temp))
		{
			// Enum.Parse is case-sensitive and accepts a member name or a number. Any other text
			// throws ArgumentException.
			Room = (ClickerConstants.TopicType)Enum.Parse(typeof(ClickerConstants.TopicType), temp.ToString());
		}
		if (gameData.TryGetValue("Environment", out temp))
		{
			Environment = Convert.ToInt32(temp);
		}
		if (gameData.TryGetValue("Resource", out temp))
		{
			var resource = Convert.ToString(temp);
			// The definition and the sprite are both looked up by the same name, and neither is
			// set when the "Resource" key is absent.
			Resource = manager.Resources.GetDefinition(resource);
			Sprite = manager.Resources.GetSprite(resource);
		}
		if (gameData.TryGetValue("GatchaProportion", out temp))
		{
			GatchaProportion = Convert.ToInt32(temp);
		}
		// A perk object is always created. With no perk keys, Type keeps the first member,
		// GlobalRoomPerkBoost, and Parameter stays 0.
		PerkData = new OddballPerk(gameData);
	}

	public class OddballPerk
	{
		public OddballPerk(Dictionary<string, object> data)
		{
			object temp = null;
			if (data.TryGetValue("PerkType", out temp))
			{
				Type = (OddballPerkType)Enum.Parse(typeof(OddballPerkType), temp.ToString());
			}
			if (data.TryGetValue("PerkParameter", out temp))
			{
				Parameter = Convert.ToSingle(temp);
			}
		}

		public OddballPerkType Type { get; private set; }

		public float Parameter { get; private set; }

		public override string ToString()
		{
			// For example, CoinDropIncrease gives "CoinDropIncrease_Description".
			return string.Format("{0}_Description", Type);
		}
	}
}

public static class OddballTextData
{
	public static string Name(this OddballData data)
	{
		// The stored name is itself the localization key and also the fallback text.
		return LocalizationManager.Instance.GetLocalizedText(data.Name, data.Name);
	}

	public static string Description(this OddballData data)
	{
		return LocalizationManager.Instance.GetLocalizedText(data.Description, data.Description);
	}

	public static string Location(this OddballData data)
	{
		var lm = LocalizationManager.Instance;
		// Both indices become 1-based: Environment 0 gives "Location1_Name", and the first
		// TopicType member gives "Game1_Games".
		var envKey = string.Format("Location{0}_Name", data.Environment + 1);
		var roomKey = string.Format("Game{0}_Games", (int)data.Room + 1);
		var locKey = lm.GetLocalizedText("Oddball_Location", "{0} {1} Room");
		return string.Format(locKey, lm.GetLocalizedText(envKey, envKey), lm.GetLocalizedText(roomKey, roomKey));
	}

	public static string Perk(this OddballData data)
	{
		var lm = LocalizationManager.Instance;
		// The key uses a two-digit, 1-based index, so CoinDropIncrease (index 2) gives
		// "Oddball_Perk_03".
		var perkKey = string.Format("Oddball_Perk_{0:00}", (int)data.PerkData.Type + 1);
		var perk = lm.GetLocalizedText(perkKey, perkKey);
		switch (data.PerkData.Type)
		{
		case OddballData.OddballPerkType.GlobalRoomPerkBoost:
			{
				var roomKey = string.Format("Game{0}_Games", (int)data.Room + 1);
				// Parameter is a fraction shown as a percent: 0.25 becomes 25.
				var percent = Mathf.RoundToInt(data.PerkData.Parameter * 100);
				return string.Format(perk, lm.GetLocalizedText(roomKey, roomKey), percent);
			}
		case OddballData.OddballPerkType.MutantDropIncrease:
		case OddballData.OddballPerkType.CoinDropIncrease:
			{
				var envKey = string.Format("Location{0}_Name", data.Environment + 1);
				var percent = Mathf.RoundToInt(data.PerkData.Parameter * 100);
				return string.Format(perk, lm.GetLocalizedText(envKey, envKey), percent);
			}
		case OddballData.OddballPerkType.GoldChanceIncrease:
			{
				var envKey = string.Format("Location{0}_Name", data.Environment + 1);
				var percent = Mathf.RoundToInt(data.PerkData.Parameter * 100);
				// Unlike the cases above, the percent is argument {0} and the environment is {1},
				// so the localized pattern must use that order.
				return string.Format(perk, percent, lm.GetLocalizedText(envKey, envKey));
			}
		case OddballData.OddballPerkType.BaseOutputIncrease:
			{
				var roomKey = string.Format("Game{0}_Games", (int)data.Room + 1);
				var envKey = string.Format("Location{0}_Name", data.Environment + 1);
				var percent = Mathf.RoundToInt(data.PerkData.Parameter * 100);
				return string.Format(perk, lm.GetLocalizedText(roomKey, roomKey), lm.GetLocalizedText(envKey, envKey), percent);
			}
		case OddballData.OddballPerkType.IVIDroneMultiplier:
			{
				// Here the parameter is a plain multiplier, rounded but not scaled by 100, so 3.0
				// shows as 3.
				var mult = Mathf.RoundToInt(data.PerkData.Parameter);
				return string.Format(perk, mult);
			}
		}
		// Reached only for a perk value outside the listed members.
		return string.Empty;
	}
}
