// Stands in for the device's push service (the token its push plugin hands the game): the device is given a
// token once and keeps it in persistentDataPath/push_token.txt.
using System;
using System.IO;
using UnityEngine;

public static class PushService
{
	public static string Token
	{
		get
		{
			string path = Path.Combine(Application.persistentDataPath, "push_token.txt");
			if (!File.Exists(path))
			{
				File.WriteAllText(path, Guid.NewGuid().ToString("N"));
			}
			return File.ReadAllText(path);
		}
	}
}
