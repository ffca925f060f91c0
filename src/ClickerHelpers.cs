using System;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Number, time and object helpers shared by the game's views.
/// </summary>
public static class ClickerHelpers
{
	/// <summary>
	/// Magnitude names from a million up, one per power of a thousand; longLabels[i] is 10^(6+3i).
	/// </summary>
	private static readonly string[] s_longLabels = {
		"Million", "Billion", "Trillion", "Quadrillion", "Quintillion", "Sextillion", "Septillion", "Octillion",
		"Nonillion", "Decillion", "Undecillion", "Duodecillion", "Tredecillion", "Quattuordecillion",
		"Quindecillion", "Sexdecillion", "Septendecillion", "Octodecillion", "Novemdecillion", "Vigintillion" };
	private static readonly string[] s_shortLabels = {
		"M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc", "Ud", "Dd", "Td", "Qad", "Qid", "Sxd", "Spd", "Od", "Nd", "Vg" };

	public static string PrettyPrintCash(double value)
	{
		return "$" + PrettyPrintDouble(value, 2, false);
	}

	/// <summary>
	/// Below a thousand: the value with the given decimals; below a million: the whole number with
	/// separators. From a million: the value scaled to its
	/// magnitude with the given decimals and its name ("1.23 Million", or "1.23M" with shortLabel).
	/// </summary>
	public static string PrettyPrintDouble(double value, int decimals = 2, bool shortLabel = false)
	{
		return Format(value, decimals, shortLabel, false);
	}

	public static string PrettyPrintDoubleStripZeroes(double value, int decimals, bool shortLabel = false)
	{
		return Format(value, decimals, shortLabel, true);
	}

	public static string PrettyPrintDoubleWithLabelStrippingZeros(double value, int decimals, bool shortLabel)
	{
		return Format(value, decimals, shortLabel, true);
	}

	public static void PrettyPrintDoubleWithLabel(double value, Text label, int decimals = 2, bool shortLabel = false)
	{
		label.text = Format(value, decimals, shortLabel, false);
	}

	public static void PrettyPrintDoubleWithLabelStrippingZeros(double value, Text label, int decimals = 2, bool shortLabel = false)
	{
		label.text = Format(value, decimals, shortLabel, true);
	}

	private static string Format(double value, int decimals, bool shortLabel, bool stripZeros)
	{
		double magnitude = Math.Abs(value);
		if (magnitude < 1000)
		{
			return Strip(value.ToString("F" + decimals), stripZeros);
		}
		if (magnitude < 1e6 || double.IsInfinity(value) || double.IsNaN(value))
		{
			return Math.Floor(value).ToString("N0");
		}

		int group = (int)Math.Floor(Math.Log10(magnitude) / 3) - 2;
		if (group >= s_longLabels.Length)
		{
			return value.ToString("0.##e+0");
		}

		string number = Strip((value / Math.Pow(10, 6 + group * 3)).ToString("F" + decimals), stripZeros);
		return shortLabel ? number + s_shortLabels[group] : number + " " + s_longLabels[group];
	}

	private static string Strip(string number, bool stripZeros)
	{
		return stripZeros && number.Contains(".") ? number.TrimEnd('0').TrimEnd('.') : number;
	}

	/// <summary>
	/// A countdown: "m:ss", or "h:mm:ss" from an hour.
	/// </summary>
	public static string DoubleToTime(double seconds)
	{
		TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, Math.Floor(seconds)));
		int hours = (int)span.TotalHours;
		return hours > 0 ? string.Format("{0}:{1:00}:{2:00}", hours, span.Minutes, span.Seconds) : string.Format("{0}:{1:00}", span.Minutes, span.Seconds);
	}

	/// <summary>
	/// A duration in words, largest units first: "2 days 3 hours", "5 minutes", "12 seconds".
	/// </summary>
	public static string DoubleToTimeLongVersion(float seconds)
	{
		TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, Math.Floor(seconds)));
		if (span.TotalDays >= 1)
		{
			return Units((int)span.TotalDays, "Time_Day", "day", "Time_Days", "days") + " " + Units(span.Hours, "Time_Hour", "hour", "Time_Hours", "hours");
		}
		if (span.TotalHours >= 1)
		{
			return Units(span.Hours, "Time_Hour", "hour", "Time_Hours", "hours") + " " + Units(span.Minutes, "Time_Minute", "minute", "Time_Minutes", "minutes");
		}
		if (span.TotalMinutes >= 1)
		{
			return Units(span.Minutes, "Time_Minute", "minute", "Time_Minutes", "minutes");
		}
		return Units(span.Seconds, "Time_Second", "second", "Time_Seconds", "seconds");
	}

	private static string Units(int count, string singleKey, string single, string pluralKey, string plural)
	{
		LocalizationManager localization = LocalizationManager.Instance;
		return count + " " + (count == 1 ? localization.GetLocalizedText(singleKey, single) : localization.GetLocalizedText(pluralKey, plural));
	}

	/// <summary>
	/// Parses an enum value by name; false for a name the enum does not have.
	/// </summary>
	public static bool TryParseEnum<T>(string name, out T value) where T : struct
	{
		return Enum.TryParse(name, out value) && Enum.IsDefined(typeof(T), value);
	}

	/// <summary>
	/// Tells the player there is no connection and returns true when offline.
	/// </summary>
	public static bool ShowErrorIfOffine()
	{
		if (NetworkState.CurrentState == NetworkState.Status.Offline)
		{
			MessagePopup.ShowOfflineMessage();
			return true;
		}
		return false;
	}

	public static void DestroyObject(GameObject obj)
	{
		if (obj != null)
		{
			UnityEngine.Object.Destroy(obj);
		}
	}
}
