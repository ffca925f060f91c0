// Stands in for the Google Play Games plug-in (sign-in and Saved Games): sign-in succeeds as a local player
// when a cloud folder is set; each saved game is a file pair (NAME.json metadata, NAME.dat data, NAME.png cover)
// in that folder, and the device keeps its last known copy under persistentDataPath/SavedGames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	/// <summary>Once activated, the Social platform: its local user and achievements.</summary>
	public class PlayGamesPlatform : ISocialPlatform
	{
		/// <summary>The player's cloud folder (the start sets it from --cloud DIR); with none set, sign-in fails.</summary>
		public static string CloudFolder;

		public static bool DebugLogEnabled { get; set; }

		static PlayGamesPlatform s_instance;

		public static PlayGamesPlatform Instance
		{
			get { return s_instance ?? (s_instance = new PlayGamesPlatform(new PlayGamesClientConfiguration.Builder().Build())); }
		}

		readonly PlayGamesClientConfiguration m_config;
		bool m_authenticated;
		ISavedGameClient m_savedGameClient;

		PlayGamesPlatform(PlayGamesClientConfiguration config)
		{
			m_config = config;
		}

		public static void InitializeInstance(PlayGamesClientConfiguration config)
		{
			s_instance = new PlayGamesPlatform(config);
		}

		public static PlayGamesPlatform Activate()
		{
			UnityEngine.Social.Active = Instance;
			Log("activated");
			return Instance;
		}

		sealed class LocalUser : ILocalUser
		{
			public PlayGamesPlatform Platform;
			public bool authenticated { get { return Platform.m_authenticated; } }
		}

		public ILocalUser localUser
		{
			get { return new LocalUser { Platform = this }; }
		}

		public void ShowAchievementsUI()
		{
			// The plug-in opens the platform's achievements screen here; this stub only writes the
			// recorded progress to the log.
			UnityEngine.Debug.Log("[Play Games] achievements: " + string.Join(", ", GKAchievementReporter.Recorded().Select(a => a.Key + " " + a.Value + "%")));
		}

		public void Authenticate(Action<bool> callback, bool silent)
		{
			// Sign-in needs no account or network here, and silent changes nothing: the plug-in
			// may show its sign-in screen when silent is false, but this stub never does.
			m_authenticated = !string.IsNullOrEmpty(CloudFolder);
			if (m_authenticated)
			{
				Directory.CreateDirectory(CloudFolder);
			}
			Log("authenticate (silent " + silent + "): " + (m_authenticated ? "signed in as the local player" : "no cloud folder set"));
			// The callback runs before Authenticate returns, whereas the plug-in calls back later,
			// once its sign-in has finished.
			callback(m_authenticated);
		}

		public bool IsAuthenticated()
		{
			return m_authenticated;
		}

		public ISavedGameClient SavedGame
		{
			get
			{
				if (!m_authenticated || !m_config.IsEnablingSavedGames)
				{
					return null;
				}
				return m_savedGameClient ?? (m_savedGameClient = new FileSavedGameClient());
			}
		}

		internal static void Log(string message)
		{
			if (DebugLogEnabled)
			{
				UnityEngine.Debug.Log("[Play Games] " + message);
			}
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum DataSource
	{
		/// <summary>
		/// The plug-in's DataSource also has ReadNetworkOnly; this stub declares only
		/// ReadCacheOrNetwork, and its client ignores the value.
		/// </summary>
		ReadCacheOrNetwork
	}

	public struct PlayGamesClientConfiguration
	{
		public bool IsEnablingSavedGames { get; private set; }

		public class Builder
		{
			bool m_enableSavedGames;

			public Builder EnableSavedGames()
			{
				m_enableSavedGames = true;
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration { IsEnablingSavedGames = m_enableSavedGames };
			}
		}
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus
	{
		/// <summary>
		/// The plug-in also defines TimeoutError and InternalError, which are not declared here.
		/// </summary>
		Success = 1,
		AuthenticationError = -3,
		BadInputError = -4
	}

	public enum SelectUIStatus
	{
		/// <summary>
		/// The plug-in also has error statuses for this picker (internal, timeout, authentication,
		/// bad input); this stub declares only these two.
		/// </summary>
		SavedGameSelected = 1,
		UserClosedUI = 2
	}

	public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData,
	                                      ISavedGameMetadata unmerged, byte[] unmergedData);

	public interface IConflictResolver
	{
		/// <summary>
		/// The plug-in's resolver also has ResolveConflict, which writes merged data; here a
		/// conflict can only be settled by choosing one of the two copies.
		/// </summary>
		void ChooseMetadata(ISavedGameMetadata chosenMetadata);
	}

	public interface ISavedGameMetadata
	{
		bool IsOpen { get; }
		string Filename { get; }
		string Description { get; }
		TimeSpan TotalTimePlayed { get; }
	}

	public struct SavedGameMetadataUpdate
	{
		public string UpdatedDescription { get; private set; }
		public TimeSpan? UpdatedPlayedTime { get; private set; }
		public byte[] UpdatedPngCoverImage { get; private set; }

		public class Builder
		{
			SavedGameMetadataUpdate m_update;

			public Builder WithUpdatedDescription(string description)
			{
				m_update.UpdatedDescription = description;
				return this;
			}

			public Builder WithUpdatedPlayedTime(TimeSpan playedTime)
			{
				m_update.UpdatedPlayedTime = playedTime;
				return this;
			}

			public Builder WithUpdatedPngCoverImage(byte[] pngData)
			{
				m_update.UpdatedPngCoverImage = pngData;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return m_update;
			}
		}
	}

	public interface ISavedGameClient
	{
		void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
		                                      ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
		                  Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI,
		                           Action<SelectUIStatus, ISavedGameMetadata> callback);
	}

	/// <summary>One version of a saved game as stored in a folder: its metadata file and its data.</summary>
	sealed class Snapshot : ISavedGameMetadata
	{
		public string Filename { get; set; }
		public int Version { get; set; }
		public string Description { get; set; }
		public double PlayedSeconds { get; set; }
		public DateTime Modified { get; set; }

		internal bool m_open;
		internal byte[] m_data;

		[JsonIgnore] public bool IsOpen { get { return m_open; } }
		[JsonIgnore] public TimeSpan TotalTimePlayed { get { return TimeSpan.FromSeconds(PlayedSeconds); } }

		public static Snapshot Read(string folder, string filename)
		{
			string metaPath = Path.Combine(folder, filename + ".json");
			if (!File.Exists(metaPath))
			{
				return null;
			}
			Snapshot s = JsonSerializer.Deserialize<Snapshot>(File.ReadAllText(metaPath));
			string dataPath = Path.Combine(folder, filename + ".dat");
			s.m_data = File.Exists(dataPath) ? File.ReadAllBytes(dataPath) : new byte[0];
			return s;
		}

		public void Write(string folder)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(Path.Combine(folder, Filename + ".dat"), m_data);
			File.WriteAllText(Path.Combine(folder, Filename + ".json"), JsonSerializer.Serialize(this));
		}

		public Snapshot Copy(bool open)
		{
			Snapshot s = (Snapshot)MemberwiseClone();
			s.m_open = open;
			return s;
		}

		public override string ToString()
		{
			return string.Format("{0} v{1} \"{2}\"", Filename, Version, Description);
		}
	}

	/// <summary>Saved games in PlayGamesPlatform.CloudFolder; the device's last known copy of each in its data folder.
	/// Opening while the device's copy and the cloud's differ in version hands both to the conflict callback.</summary>
	sealed class FileSavedGameClient : ISavedGameClient
	{
		static string CloudDir { get { return PlayGamesPlatform.CloudFolder; } }
		static string DeviceDir { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "SavedGames"); } }

		sealed class Resolver : IConflictResolver
		{
			public Snapshot Cloud, Device;
			public Action<SavedGameRequestStatus, ISavedGameMetadata> Completed;
			public bool InCallback, Done;
			public Snapshot Chosen;

			public void ChooseMetadata(ISavedGameMetadata chosenMetadata)
			{
				if (Done || (chosenMetadata != Cloud && chosenMetadata != Device))
				{
					return;
				}
				Chosen = (Snapshot)chosenMetadata;
				if (!InCallback)
				{
					Finish();
				}
			}

			public void Finish()
			{
				Done = true;
				Snapshot result = Chosen.Copy(false);
				if (Chosen == Device)
				{
					// the device's copy wins: it becomes the cloud's next version
					result.Version = Cloud.Version + 1;
					result.Modified = DateTime.UtcNow;
					result.Write(CloudDir);
				}
				result.Write(DeviceDir);
				PlayGamesPlatform.Log("conflict on " + result.Filename + " resolved with the " + (Chosen == Device ? "device's" : "cloud's") + " copy");
				Completed(SavedGameRequestStatus.Success, result.Copy(true));
			}
		}

		public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
		                                             ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
		{
			if (!PlayGamesPlatform.Instance.IsAuthenticated())
			{
				completedCallback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}

			// source is ignored: both folders are read on every open.
			Snapshot cloud = Snapshot.Read(CloudDir, filename) ?? new Snapshot { Filename = filename, Description = string.Empty, m_data = new byte[0] };
			Snapshot device = Snapshot.Read(DeviceDir, filename);

			if (device == null || device.Version == cloud.Version)
			{
				PlayGamesPlatform.Log("opened " + cloud);
				completedCallback(SavedGameRequestStatus.Success, cloud.Copy(true));
				return;
			}

			PlayGamesPlatform.Log("conflict on " + filename + ": cloud " + cloud + ", device " + device);
			Resolver resolver = new Resolver { Cloud = cloud, Device = device, Completed = completedCallback, InCallback = true };
			conflictCallback(resolver, cloud, prefetchDataOnConflict ? cloud.m_data : null, device, prefetchDataOnConflict ? device.m_data : null);
			resolver.InCallback = false;
			if (resolver.Chosen != null)
			{
				resolver.Finish();
			}
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			Snapshot s = metadata as Snapshot;
			if (s == null || !s.IsOpen)
			{
				completedCallback(SavedGameRequestStatus.BadInputError, null);
				return;
			}
			completedCallback(SavedGameRequestStatus.Success, s.m_data);
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
		                         Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			Snapshot s = metadata as Snapshot;
			if (s == null || !s.IsOpen)
			{
				callback(SavedGameRequestStatus.BadInputError, null);
				return;
			}
			s.m_open = false;

			Snapshot cloud = Snapshot.Read(CloudDir, s.Filename);
			Snapshot written = s.Copy(false);
			written.Version = Math.Max(s.Version, cloud == null ? 0 : cloud.Version) + 1;
			written.Modified = DateTime.UtcNow;
			written.m_data = updatedBinaryData;
			if (updateForMetadata.UpdatedDescription != null)
			{
				written.Description = updateForMetadata.UpdatedDescription;
			}
			if (updateForMetadata.UpdatedPlayedTime.HasValue)
			{
				written.PlayedSeconds = updateForMetadata.UpdatedPlayedTime.Value.TotalSeconds;
			}
			written.Write(CloudDir);
			if (updateForMetadata.UpdatedPngCoverImage != null)
			{
				File.WriteAllBytes(Path.Combine(CloudDir, s.Filename + ".png"), updateForMetadata.UpdatedPngCoverImage);
			}
			written.Write(DeviceDir);

			PlayGamesPlatform.Log("committed " + written);
			callback(SavedGameRequestStatus.Success, written);
		}

		/// <summary>
		/// maxDisplayedSavedGames, showCreateSaveUI and showDeleteSaveUI are ignored, whereas the
		/// plug-in uses them to shape its picker screen.
		/// </summary>
		public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI,
		                                  Action<SelectUIStatus, ISavedGameMetadata> callback)
		{
			// no one to pick: the newest saved game in the cloud is selected
			List<Snapshot> games = Directory.GetFiles(CloudDir, "*.json")
				.Select(p => Snapshot.Read(CloudDir, Path.GetFileNameWithoutExtension(p)))
				.OrderByDescending(g => g.Modified).ToList();

			PlayGamesPlatform.Log(uiTitle + ": " + games.Count + " saved game(s)");
			if (games.Count == 0)
			{
				callback(SelectUIStatus.UserClosedUI, null);
				return;
			}
			callback(SelectUIStatus.SavedGameSelected, games[0]);
		}
	}
}
