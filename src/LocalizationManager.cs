using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's strings for one language, from the config table "Localizations_" + language:
/// rows of { "Key": ..., "Value": ... }.
/// </summary>
public class LocalizationManager
{
	private static LocalizationManager s_instance;

	private readonly Dictionary<string, string> m_texts = new Dictionary<string, string>();

	public static LocalizationManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new LocalizationManager();
			}
			return s_instance;
		}
	}

	/// <summary>
	/// Raised each time a string table has been loaded.
	/// </summary>
	public event Action onLocalizationLoaded;

	/// <summary>
	/// The device language's name, as the config tables are named ("English").
	/// </summary>
	public string DefaultLocalization
	{
		get { return Application.systemLanguage.ToString(); }
	}

	public void Setup(List<object> rows)
	{
		m_texts.Clear();
		foreach (object row in rows)
		{
			Dictionary<string, object> entry = row as Dictionary<string, object>;
			m_texts[entry["Key"].ToString()] = entry["Value"].ToString();
		}

		if (onLocalizationLoaded != null)
		{
			onLocalizationLoaded();
		}
	}

	/// <summary>
	/// The text for key in the loaded language, or fallback when the key has none.
	/// </summary>
	public string GetLocalizedText(string key, string fallback)
	{
		string text;
		if (key != null && m_texts.TryGetValue(key, out text))
		{
			return text;
		}
		return fallback;
	}
}
