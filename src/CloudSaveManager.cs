using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// The platform-neutral cloud-save front. The platform implementation (CloudSaveManager_Android) is created by
/// CloudSaveManagerInstancer; the game saves through Save, loads with Load and reads the cloud profile from Profile.
/// </summary>
public abstract class CloudSaveManager : SingletonInstance<CloudSaveManager>
{
	/// <summary>
	/// A summary of one save's progress. A save is further along when its values are higher, compared in order:
	/// lifetime earnings, lifetime mutants, resets, mutants to gain, session cash, saveable actions.
	/// </summary>
	public class Stats
	{
		readonly double[] m_values;

		public Stats(double lifeTimeEarnings, double lifeTimeInvestorsEarned, double investorsToGainOnRestart, double currentSessionCash, int lifeTimeResets, int actionsCompleted)
		{
			m_values = new double[] { lifeTimeEarnings, lifeTimeInvestorsEarned, lifeTimeResets, investorsToGainOnRestart, currentSessionCash, actionsCompleted };
		}

		static int Compare(Stats a, Stats b)
		{
			for (int i = 0; i < a.m_values.Length; i++)
			{
				int c = a.m_values[i].CompareTo(b.m_values[i]);
				if (c != 0)
				{
					return c;
				}
			}
			return 0;
		}

		public static bool operator <(Stats a, Stats b)
		{
			return Compare(a, b) < 0;
		}

		public static bool operator >(Stats a, Stats b)
		{
			return Compare(a, b) > 0;
		}

		public override string ToString()
		{
			return string.Format("[Earnings {0}, Mutants {1}, Resets {2}, ToGain {3}, SessionCash {4}, Actions {5}]",
				m_values[0], m_values[1], m_values[2], m_values[3], m_values[4], m_values[5]);
		}
	}

	/// <summary>Raised when the cloud save has been loaded or has changed.</summary>
	public Action OnCloudSaveChanged;

	/// <summary>Raised with the profile JSON the game should load instead of its own.</summary>
	public Action<string> OnCloudConflictResolved;

	/// <summary>Set once the game is quitting and no cloud task is running any more.</summary>
	public bool Destroyed { get; protected set; }

	/// <summary>The cloud profile JSON, or null when there is none.</summary>
	public virtual string Profile
	{
		get { return null; }
	}

	public abstract void Initialise(CloudSaveManagerInstancer instancer);

	public abstract IEnumerator Load();

	public abstract void Save(string profile, Stats stats, string description);

	public abstract void ShowUI();

	public void OnServiceReady(bool success)
	{
		LogCloudString("CloudSaveManager.OnServiceReady signed in: " + success);
	}

	public static void LogCloudString(string message)
	{
		Debug.Log("[CloudSave] " + message);
	}
}
