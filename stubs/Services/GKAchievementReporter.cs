// Stands in for the platform's achievement service (Game Center / Google Play Games achievements): each
// achievement's highest reported progress is kept in persistentDataPath/achievements.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public static class GKAchievementReporter
{
	static string FilePath { get { return Path.Combine(Application.persistentDataPath, "achievements.json"); } }

	internal static Dictionary<string, float> Recorded()
	{
		return File.Exists(FilePath)
			? JsonSerializer.Deserialize<Dictionary<string, float>>(File.ReadAllText(FilePath))
			: new Dictionary<string, float>();
	}

	public static void ReportAchievement(string identifier, float percentComplete, bool showsCompletionBanner)
	{
		Dictionary<string, float> progress = Recorded();

		float previous;
		if (progress.TryGetValue(identifier, out previous) && previous >= percentComplete)
		{
			return;
		}
		progress[identifier] = percentComplete;
		File.WriteAllText(FilePath, JsonSerializer.Serialize(progress, new JsonSerializerOptions { WriteIndented = true }));

		if (percentComplete >= 100f && showsCompletionBanner)
		{
			Debug.Log("[Achievements] unlocked: " + identifier);
		}
	}
}
