// Stands in for the device's local notifications: the registration and the scheduled notifications are kept
// current in persistentDataPath/notifications.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public static class ClickerNotifications
{
	class Notification
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public string Message { get; set; }
		public DateTime Time { get; set; }
		public int Sound { get; set; }
		public int Order { get; set; }
	}

	class Record
	{
		public bool Registered { get; set; }
		public List<Notification> Scheduled { get; set; } = new List<Notification>();
	}

	static string FilePath { get { return Path.Combine(Application.persistentDataPath, "notifications.json"); } }

	static void Change(Action<Record> change)
	{
		Record record = File.Exists(FilePath) ? JsonSerializer.Deserialize<Record>(File.ReadAllText(FilePath)) : new Record();
		change(record);
		File.WriteAllText(FilePath, JsonSerializer.Serialize(record, new JsonSerializerOptions { WriteIndented = true }));
	}

	public static void RegisterNotification()
	{
		Change(r => r.Registered = true);
	}

	public static void CancelAllNotifications()
	{
		Change(r => r.Scheduled.Clear());
	}

	public static void CancelNotification(int id)
	{
		Change(r => r.Scheduled.RemoveAll(n => n.Id == id));
	}

	public static void ScheduleNotification(string title, string message, DateTime time, int id, int sound, int order)
	{
		Change(r =>
		{
			r.Scheduled.RemoveAll(n => n.Id == id);
			r.Scheduled.Add(new Notification { Id = id, Title = title, Message = message, Time = time, Sound = sound, Order = order });
		});
	}
}
