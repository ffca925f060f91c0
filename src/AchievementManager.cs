/*
 * Keeps one lazily created instance holding two counters and a table of the highest percent
 * already sent for each goal id. Each event handler works out progress for every goal in its tier
 * array and passes it to Report. Report sends a value only when its floored percent rises, so
 * repeated events with no new progress send nothing. ToDictionary and FromDictionary save and
 * restore both counters and that table, so goals already reported are not sent again after a load.
 */
using System;
using System.Collections.Generic;

namespace Achievements
{
	/// <summary>
	/// Counts the rooms bought and the doomsdays caused, watches the rooms' levels, and reports the
	/// progress of each goal (in percent) through ClickerGameController.ReportAchievement when it
	/// grows. Saved in the profile under "AchievementData".
	/// </summary>
	public class AchievementManager
	{
		private static readonly int[] RoomsBoughtGoals = { 100, 1000, 10000 };
		private static readonly int[] RoomLevelGoals = { 5, 10 };
		private static readonly int[] DoomsdayGoals = { 1, 10, 100 };

		private static AchievementManager s_instance;

		private int m_roomsBought;
		private int m_doomsdaysCaused;
		private Dictionary<string, float> m_reported = new Dictionary<string, float>();

		public static AchievementManager Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new AchievementManager();
				}
				return s_instance;
			}
		}

		public void OnRoomBought(int count)
		{
			m_roomsBought += count;
			foreach (int goal in RoomsBoughtGoals)
			{
				// Ids join the prefix and the goal number, for example "RoomsBought_1000", so each
				// tier has its own reported entry.
				Report("RoomsBought_" + goal, m_roomsBought, goal);
			}
		}

		/// <summary>
		/// A room was bought or levelled: a goal level is met once any room reaches it.
		/// </summary>
		public void OnRoomStateChanged()
		{
			foreach (int goal in RoomLevelGoals)
			{
				if (LevelUpObjectManager.Instance.GetObjectControllerWithLevel(goal) != null)
				{
					// Progress equals the goal here, so this reports 100 percent outright.
					Report("RoomLevel_" + goal, goal, goal);
				}
			}
		}

		public void OnDoomsdayCaused()
		{
			m_doomsdaysCaused++;
			foreach (int goal in DoomsdayGoals)
			{
				Report("Doomsday_" + goal, m_doomsdaysCaused, goal);
			}
		}

		private void Report(string id, double progress, double goal)
		{
			// For example, 250 rooms against goal 1000 gives floor(25) = 25; 1500 against 1000
			// gives 150, capped to 100.
			float percent = (float)Math.Min(100, Math.Floor(100 * progress / goal));
			float reported;
			// An id not yet in the table leaves reported at 0, so a 0 percent result is never
			// sent.
			m_reported.TryGetValue(id, out reported);
			if (percent <= reported)
			{
				return;
			}

			m_reported[id] = percent;
			ClickerGameController.Instance.ReportAchievement(id, percent);
		}

		public Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> reported = new Dictionary<string, object>();
			foreach (KeyValuePair<string, float> pair in m_reported)
			{
				reported.Add(pair.Key, (double)pair.Value);
			}

			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("RoomsBought", m_roomsBought);
			data.Add("DoomsdaysCaused", m_doomsdaysCaused);
			data.Add("Reported", reported);
			return data;
		}

		public void FromDictionary(Dictionary<string, object> data)
		{
			object value;
			if (data.TryGetValue("RoomsBought", out value))
			{
				m_roomsBought = JSONTools.ReadInt(value);
			}
			if (data.TryGetValue("DoomsdaysCaused", out value))
			{
				m_doomsdaysCaused = JSONTools.ReadInt(value);
			}
			// The table is replaced rather than merged, so ids missing from the saved data count
			// as never reported.
			m_reported = new Dictionary<string, float>();
			Dictionary<string, object> reported = data.TryGetValue("Reported", out value) ? value as Dictionary<string, object> : null;
			if (reported != null)
			{
				foreach (KeyValuePair<string, object> pair in reported)
				{
					m_reported[pair.Key] = JSONTools.ReadFloat(pair.Value);
				}
			}
		}
	}
}
