// Stands in for the maker's analytics library (MelriLor.Analytics) and its backend: each sent event is appended
// as one JSON line to persistentDataPath/analytics.jsonl.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace MelriLor.Analytics
{
	public class AnalyticEvent
	{
		static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals };

		readonly string m_name;
		readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();

		public AnalyticEvent(string eventName)
		{
			m_name = eventName;
		}

		public void AddInt(string key, int value) { m_parameters[key] = value; }
		public void AddDouble(string key, double value) { m_parameters[key] = value; }
		public void AddString(string key, string value) { m_parameters[key] = value; }
		public void Add<T>(string key, T value) { m_parameters[key] = value; }

		public void Send()
		{
			Dictionary<string, object> line = new Dictionary<string, object>
			{
				{ "event", m_name },
				{ "time", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) },
				{ "params", m_parameters }
			};
			File.AppendAllText(Path.Combine(UnityEngine.Application.persistentDataPath, "analytics.jsonl"), JsonSerializer.Serialize(line, s_json) + "\n");
		}
	}

	public static class Analytics
	{
		public static AnalyticEvent UserInfoEvent()
		{
			AnalyticEvent e = new AnalyticEvent("UserInfo");
			e.AddString("Platform", UnityEngine.Application.platform.ToString());
			e.AddString("OS", Environment.OSVersion.ToString());
			e.AddString("Language", CultureInfo.CurrentCulture.Name);
			return e;
		}

		public static void ProductPurchasedEvent(string productIdentifier, string category, float price, string localisedPrice,
		                                         string currencyCode, bool restored, string receipt, Dictionary<string, object> transaction)
		{
			AnalyticEvent e = new AnalyticEvent("ProductPurchased");
			e.AddString("ProductID", productIdentifier);
			e.AddString("Category", category);
			e.AddDouble("Price", price);
			e.AddString("LocalisedPrice", localisedPrice);
			e.AddString("CurrencyCode", currencyCode);
			e.AddString("Restored", restored ? "True" : "False");
			e.AddString("Receipt", receipt);
			e.Add("Transaction", transaction);
			e.Send();
		}
	}
}
