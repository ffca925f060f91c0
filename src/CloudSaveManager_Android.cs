/*
 * Keeps a game profile in sync with one Google Play Games saved-game file by queuing load and save
 * tasks and running at most one at a time. Load and LoadThenSave wait for sign-in, then queue a
 * LoadTask that opens the file. ResolveConflict settles version conflicts by comparing Stats, and
 * OnSavedGameOpened reads the bytes into CurrentProfile and sets Loaded, which waiting coroutines
 * poll. Save queues a SaveTask whose coroutine commits the profile text only when the stored Stats
 * are missing or lower. EndTask marks a task finished and starts the next pending one, or sets
 * Destroyed once the game is quitting; Initialise must run first because it creates the task list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CloudSaveManager_Android : CloudSaveManager
{
	/// <summary>
	/// A queued cloud operation. ExecuteNextTask starts it, Execute moves it to Started, and
	/// EndTask, or Execute itself when it cannot run, moves it to Finished.
	/// </summary>
	private abstract class Task
	{
		/// <summary>
		/// Only a Started task blocks the queue. Finished tasks stay in the list until a later
		/// AddTask for the same task type removes them.
		/// </summary>
		public enum State
		{
			NotStarted = 0,
			Started = 1,
			Finished = 2
		}

		public abstract void Execute();

		public Task( CloudSaveManager_Android manager )
		{
			this.Manager = manager;
			this.CurrentState = State.NotStarted;
		}

		public State CurrentState { get; set; }
		protected CloudSaveManager_Android Manager { get; set; }

		public override string ToString ()
		{
			return string.Format ("{0} [{1}]", GetType().ToString(), CurrentState.ToString());
		}
	}

	private class LoadTask : Task
	{
		public LoadTask( CloudSaveManager_Android manager ) : base( manager )
		{
		}

		/// <summary>
		/// The open runs asynchronously: ResolveConflict picks a version if there is a conflict,
		/// and OnSavedGameOpened later sets Loaded. With no manager or saved-game client, the task
		/// marks itself Finished directly without going through EndTask.
		/// </summary>
		public override void Execute()
		{
			var saveService = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;

			if (Manager != null && saveService != null)
			{
				CurrentState = State.Started;

				saveService.OpenWithManualConflictResolution( Manager.GetFilename(), 
				                                   GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork, 
				                                   true, 
				                                   Manager.ResolveConflict, 
				                                   Manager.OnSavedGameOpened );
			}
			else
			{
				CurrentState = State.Finished;
			}
		}
	}

	private class SaveTask : Task
	{
		public SaveTask( CloudSaveManager_Android manager ) : base( manager )
		{
		}

		public string Profile { get; set; }
		public Stats Stats { get; set; }
		public string Description { get; set; }

		/// <summary>
		/// The work runs in the SaveInternal coroutine, which calls EndTask when it finishes,
		/// whether or not anything was written.
		/// </summary>
		public override void Execute()
		{
			if (Manager != null)
			{
				CurrentState = State.Started;

				Manager.StartCoroutine( Manager.SaveInternal( this ) );
			}
			else
			{
				CurrentState = State.Finished;
			}
		}
	}

	/// <summary>
	/// Kept in insertion order, and ExecuteNextTask starts the earliest NotStarted entry, so this
	/// order decides what runs next.
	/// </summary>
	private List<Task> Tasks { get; set; }

	/// <summary>
	/// Passed to the selection dialog in ShowUIInternal: one slot is shown, and the player may
	/// delete saves but not create them.
	/// </summary>
	private static readonly uint MaxDisplayedSavedGames = 1;
	private static readonly bool AllowCreateSavedGames = false;
	private static readonly bool AllowDeleteSavedGames = true;

	/// <summary>
	/// Every queued load and save uses this one name through GetFilename. Only LoadGameFromUI opens
	/// a file by another name, the one the player picked.
	/// </summary>
	private static readonly string Filename = "DoomsdayClickerSaveFile";

	/// <summary>
	/// Enabled starts false, so the first Save goes through LoadThenSave and loads before it
	/// writes.
	/// </summary>
	public override void Initialise( CloudSaveManagerInstancer instancer )
	{
		Enabled = false;
		Loaded = false;
		Tasks = new List<Task>();
	}

	private void AddTask( LoadTask t )
	{
		// Drops any earlier load that is waiting or finished, so at most one pending load remains.
		// If a load is already Started, the new one is not queued at all, and its caller's wait
		// ends when the running load sets Loaded.
		var removed = Tasks.RemoveIf( s => s.GetType () == t.GetType () && s.CurrentState != Task.State.Started );
		var loadInProgress = Tasks.Find (s => (s is LoadTask) && s.CurrentState == Task.State.Started);

		LogCloudString( string.Format("CloudSaveManager.AddTask(LoadTask): Num Removed {0}, In Progress: {1}", removed.Count, loadInProgress) );

		if (loadInProgress == null)
		{
			Tasks.Add( t );

			ExecuteNextTask ();
		}
	}

	private void AddTask( SaveTask t )
	{
		// A newer save replaces any waiting one, so only the latest data gets written. A save that
		// is already Started keeps running, and the new one waits behind it.
		var removed = Tasks.RemoveIf( s => s.GetType () == t.GetType () && s.CurrentState != Task.State.Started );

		Tasks.Add( t );

		LogCloudString( "CloudSaveManager.AddTask(SaveTask): Num Removed " + removed.Count );

		ExecuteNextTask ();
	}

	/// <summary>
	/// Starts at most one task. It returns if any task is Started; otherwise it runs the first
	/// NotStarted task in list order.
	/// </summary>
	private void ExecuteNextTask()
	{
		// While quitting, no new task starts. Destroyed is set here only when nothing is in
		// flight; otherwise the running task's EndTask sets it.
		if (ClickerGameController.Instance.Quitting )
		{
			// are there any tasks in progress?
			bool isInProgress = false;
			for (int i = 0; i < Tasks.Count; i++)
			{
				if (Tasks[i].CurrentState == Task.State.Started)
				{
					isInProgress = true;
					break;
				}
			}

			if (!isInProgress)
			{
				Destroyed = true;
			}

			LogCloudString( "CloudSaveManager.ExecuteNextTask game is quitting - do nothing" );

			return;
		}

		// if there is a task in progress, exit function
		for (int i = 0; i < Tasks.Count; i++)
		{
			if (Tasks[i].CurrentState == Task.State.Started)
			{
				CloudSaveManager.LogCloudString ("CloudSaveManager.ExecuteNextTask task in progress. Count: " + Tasks.Count);
				return;
			}
		}

		// otherwise, find the next to be executed and do it
		for (int i = 0; i < Tasks.Count; i++)
		{
			if (Tasks[i].CurrentState == Task.State.NotStarted)
			{
				CloudSaveManager.LogCloudString ("CloudSaveManager.ExecuteNextTask starting " + Tasks[i].GetType().ToString() + ". Count: " + Tasks.Count);
				Tasks[i].Execute ();
				return;
			}
		}
	}

	/// <summary>
	/// Called by Load and LoadThenSave once Loaded is true, and by SaveInternal at its end. The
	/// task is marked Finished before the quitting check, so a shutdown never leaves it looking in
	/// progress.
	/// </summary>
	private void EndTask( Task t )
	{
		LogCloudString( "CloudSaveManager.EndTask " + t.GetType().ToString() );

		t.CurrentState = Task.State.Finished;

		if (ClickerGameController.Instance.Quitting )
		{
			Destroyed = true;
			return;
		}

		ExecuteNextTask ();
	}

	/// <summary>
	/// Prefers the profile text read from the cloud file. It falls back to the base value when
	/// nothing valid was loaded, for example when SetData rejected the data and left Profile null.
	/// </summary>
	public override string Profile
	{
		get
		{
			if (CurrentProfile != null && !string.IsNullOrEmpty( CurrentProfile.Profile) )
			{
				return CurrentProfile.Profile;
			}

			return base.Profile;
		}
	}

	/// <summary>
	/// The open file's metadata plus its parsed data. SaveInternal compares against this, and
	/// OnSavedGameOpenedInternal and CommitUpdate's callback refresh it.
	/// </summary>
	private SavedGame CurrentProfile { get; set; }
	/// <summary>
	/// The version ResolveConflict chose. It is held until OnSavedGameOpenedInternal fires the
	/// conflict event with it and then clears it.
	/// </summary>
	private SavedGame ResolvedProfile { get; set; }
	/// <summary>
	/// Set true when an open attempt ends, on success after the data is read or at once on failure.
	/// Coroutines wait on it after clearing it.
	/// </summary>
	private bool Loaded { get; set; }
	/// <summary>
	/// Becomes true when a load is started after sign-in. Save uses it to decide whether a load
	/// must come first.
	/// </summary>
	private bool Enabled { get; set; }

	/// <summary>
	/// Played time taken from the first metadata seen. SaveInternal adds the seconds since app
	/// start to it when writing.
	/// </summary>
	private TimeSpan? ProfileTimestamp { get; set; }

	public override System.Collections.IEnumerator Load()
	{
		Debug.Log( "CloudSaveManager.Load authenticated: " + GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated() );
		// Waits on sign-in or shutdown, whichever comes first. When the game is quitting without
		// sign-in, no task runs and the manager is marked Destroyed.
		yield return new WaitUntil( () => GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated() || ClickerGameController.Instance.Quitting );

		if (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
		{
			Loaded = false;
			Enabled = true;

			LoadTask task = new LoadTask( this );
			AddTask( task );

			// EndTask then marks the load Finished and lets the next queued task start.
			yield return new WaitUntil( () => Loaded );

			EndTask( task );

			if (OnCloudSaveChanged != null)
			{
				OnCloudSaveChanged ();
			}
		}
		else if (ClickerGameController.Instance.Quitting)
		{
			Destroyed = true;
		}
	}

	/// <summary>
	/// Queues the load and then the save before waiting. The save stays NotStarted while the load
	/// is Started, so it only begins from EndTask(load) and works on freshly loaded data.
	/// </summary>
	private System.Collections.IEnumerator LoadThenSave(string profile, Stats stats, string description)
	{
		Debug.Log( "CloudSaveManager.LoadThenSave authenticated: " + GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated() );
		yield return new WaitUntil( () => GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated() || ClickerGameController.Instance.Quitting );

		if (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
		{
			Loaded = false;
			Enabled = true;

			LoadTask load = new LoadTask ( this );
			AddTask ( load );

			SaveTask save = new SaveTask ( this );
			save.Profile = profile;
			save.Stats = stats;
			save.Description = description;
			AddTask ( save );

			yield return new WaitUntil( () => Loaded );

			EndTask( load );

			if (OnCloudSaveChanged != null)
			{
				OnCloudSaveChanged ();
			}
		}
		else if (ClickerGameController.Instance.Quitting)
		{
			Destroyed = true;
		}
	}

	/// <summary>
	/// Before any load Enabled is false, so a load runs first; after that the save is only queued.
	/// </summary>
	public override void Save( string profile, Stats stats, string description )
	{
		if (!Enabled)
		{
			StartCoroutine( LoadThenSave(profile, stats, description) );
		}
		else
		{
			SaveTask t = new SaveTask ( this );
			t.Profile = profile;
			t.Stats = stats;
			t.Description = description;

			AddTask ( t );
		}
	}

	/// <summary>
	/// If no file is open, it opens one and waits for Loaded the way a load does, then compares
	/// Stats before writing.
	/// </summary>
	private System.Collections.IEnumerator SaveInternal( SaveTask task )
	{
		LogCloudString( string.Format("CloudSaveManager.Save attempting to save with stats: {0}", task.Stats) );

		var saveGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;

		// if not open, open
		if (CurrentProfile == null || !CurrentProfile.Metadata.IsOpen)
		{
			Loaded = false;
			LogCloudString("CloudSaveManager.Save opening file");

			saveGameClient.OpenWithManualConflictResolution (GetFilename (), 
															GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork, 
															true,    
															( resolver, original, originalData, unmerged, unmergedData ) => {
															    // After ResolveConflict picks a version, the winner
															    // is discarded if it has no Stats or lower Stats
															    // than the data being saved. This stops
															    // OnSavedGameOpenedInternal from pushing an older
															    // cloud profile into the game just before the save
															    // below writes the newer one.
															    ResolveConflict (resolver, original, originalData, unmerged, unmergedData);
																if (ResolvedProfile != null)
																{
																    if (ResolvedProfile.Stats == null || ResolvedProfile.Stats < task.Stats)
																	{
																		ResolvedProfile = null;
																	}
																}
														}, 
															OnSavedGameOpened); // success / fail callback

			yield return new WaitUntil( () => Loaded );

			if (OnCloudSaveChanged != null)
			{
				OnCloudSaveChanged ();
			}
		}

		LogCloudString( string.Format("CloudSaveManager.Save CurrentProfile: {0}", CurrentProfile) );

		if (CurrentProfile != null && CurrentProfile.Metadata != null && CurrentProfile.Metadata.IsOpen)
		{
			LogCloudString( string.Format("CloudSaveManager.Save checking stats: current {0} > profile {1}", task.Stats, CurrentProfile.Stats) );

			// Writes only when the cloud has no valid Stats or the task's Stats are higher. If the
			// cloud is higher, the cloud profile is offered to the game instead, and if they are
			// equal nothing happens.
			if (CurrentProfile.Stats == null || task.Stats > CurrentProfile.Stats)
			{
				// GetScreenshot reads the screen with ReadPixels, which needs the frame to be
				// fully rendered, so it waits for the end of the frame.
				yield return new WaitForEndOfFrame();

				GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder builder = new GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder()
					.WithUpdatedDescription(task.Description)
					.WithUpdatedPlayedTime( ProfileTimestamp.Value.Add(new TimeSpan( 0, 0, (int)Time.realtimeSinceStartup )))
					.WithUpdatedPngCoverImage(GetScreenshot());

				bool dataWritten = false;

				GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate updatedMetadata = builder.Build();

				// The profile string is encoded as UTF-8, the same encoding SetData decodes.
				byte[] binaryData = System.Text.Encoding.UTF8.GetBytes ( task.Profile );

				LogCloudString( string.Format("CloudSaveManager.Save committing: {0} {1} SIZE: {2}", 
				                              CurrentProfile.Metadata.Description, 
				                              (CurrentProfile.Metadata.IsOpen ? " (open)" : " (closed)"),
				                              binaryData.Length ) );
				saveGameClient.CommitUpdate (CurrentProfile.Metadata, 
				                      updatedMetadata,
				                      binaryData,
				                      (status, game) => {
										  LogCloudString( "CloudSaveManager.OnSavedGameWritten status: " + status.ToString() );
									
										  // On success, the returned metadata replaces the open
										  // one and the written bytes are parsed into
										  // CurrentProfile, so later saves compare against the new
										  // Stats. dataWritten is set even on failure, so the wait
										  // below still ends.
										  if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
										  {
											  UpdateProfileMetadata( game );
											  CurrentProfile.SetData( binaryData );
										  }

										  dataWritten = true;
				                      });

				yield return new WaitUntil ( () => dataWritten );
			}
			else if (CurrentProfile.Stats != null && task.Stats < CurrentProfile.Stats)
			{
				FireOnCloudConflictResolvedEvent( "CloudSaveManager.Save", CurrentProfile );
			}
		}


		// Reached on every path, so a failed open or a skipped write still frees the queue.
		EndTask( task );
	}

	/// <summary>
	/// Chooses the version with the higher Stats, and a version whose data failed to parse (null
	/// Stats) loses to a valid one. When both are equal or both are null, the original is chosen
	/// and ResolvedProfile is left as it was.
	/// </summary>
	private void ResolveConflict( GooglePlayGames.BasicApi.SavedGame.IConflictResolver resolver, 
		                               GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata original, 
		                               byte[] originalData, 
		                               GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata unmerged, 
		                               byte[] unmergedData)
	{
		SavedGame originalSavedGame = new SavedGame( original, originalData );
		SavedGame unmergedSavedGame = new SavedGame( unmerged, unmergedData );

		CloudSaveManager.LogCloudString( string.Format("CloudSaveManager.ResolveConflict original: {0}, unmerged: {1}",
			originalSavedGame.Stats, unmergedSavedGame.Stats) );

		if (originalSavedGame.Stats == null && unmergedSavedGame.Stats != null)
		{
			CloudSaveManager.LogCloudString( "CloudSaveManager.ResolveConflict original is null. Choosing unmerged" );
			ResolvedProfile = unmergedSavedGame;
			resolver.ChooseMetadata( unmerged );
		}
		else if (originalSavedGame.Stats != null && unmergedSavedGame.Stats == null)
		{
			CloudSaveManager.LogCloudString( "CloudSaveManager.ResolveConflict unmerged is null. Choosing original" );
			ResolvedProfile = originalSavedGame;
			resolver.ChooseMetadata( original );	
		}
		else if (originalSavedGame.Stats != null && unmergedSavedGame.Stats != null)
		{
			if (originalSavedGame.Stats < unmergedSavedGame.Stats)
			{
				CloudSaveManager.LogCloudString( "CloudSaveManager.ResolveConflict original < unmerged. Choosing unmerged" );
				ResolvedProfile = unmergedSavedGame;
				resolver.ChooseMetadata( unmerged );	
			}
			else if (originalSavedGame.Stats > unmergedSavedGame.Stats)
			{
				CloudSaveManager.LogCloudString( "CloudSaveManager.ResolveConflict original > unmerged. Choosing original" );
				ResolvedProfile = originalSavedGame;
				resolver.ChooseMetadata( original );
			}
			else	// stats match, so don't worry about which game to use
			{
				CloudSaveManager.LogCloudString( "CloudSaveManager.ResolveConflict original and unmerged are equal" );
				resolver.ChooseMetadata( original );
			}
		}
		else
		{
			CloudSaveManager.LogCloudString( "CloudSaveManager.ResolveConflict original and unmerged are null" );
			resolver.ChooseMetadata( original );
		}
	}
	 
	/// <summary>
	/// On success, reading continues in a coroutine that sets Loaded only after the data arrives.
	/// On failure, Loaded is set at once, so waiters continue with CurrentProfile unchanged.
	/// </summary>
	private void OnSavedGameOpened( GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, 
		GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata metadata )
	{
		CloudSaveManager.LogCloudString( "CloudSaveManager.OnSavedGameOpened status: " + status.ToString() );

		if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
		{
			StartCoroutine( OnSavedGameOpenedInternal( status, metadata ) );
		}
		else
		{
			Loaded = true;
		}
	}

	private System.Collections.IEnumerator OnSavedGameOpenedInternal( GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, 
		                                                           GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata metadata )
	{
		// Runs before the read so that CurrentProfile exists for the read callback to fill.
		UpdateProfileMetadata( metadata );

		CloudSaveManager.LogCloudString( "CloudSaveManager.OnSavedGameOpened current profile: " + metadata.Description );

		bool dataRead = false;

		var saveGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;

		saveGameClient.ReadBinaryData( metadata, 
			(s, data) => { 
				CloudSaveManager.LogCloudString( "CloudSaveManager.OnSavedGameDataRead status: " + s.ToString() );

				if (CurrentProfile != null && s == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
				{
					CurrentProfile.SetData( data );
				}

				dataRead = true;
			});

		yield return new WaitUntil( () => dataRead );

		// A conflict winner with a valid profile is offered to the game, then cleared so the event
		// fires only once for it.
		if (ResolvedProfile != null && !string.IsNullOrEmpty( ResolvedProfile.Profile ) )
		{
			FireOnCloudConflictResolvedEvent( "CloudSaveManager.OnSavedGameOpenedInternal", ResolvedProfile );
			ResolvedProfile = null;
		}

		Loaded = true;
	}

	/// <summary>
	/// Null metadata clears both values. Otherwise it keeps the existing SavedGame and its parsed
	/// data while swapping in the new metadata, and takes ProfileTimestamp only the first time so
	/// later saves keep counting from the same base.
	/// </summary>
	private void UpdateProfileMetadata( GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata metadata )
	{
		if (metadata == null)
		{
			CurrentProfile = null;
			ProfileTimestamp = null;
		}
		else
		{
			if (CurrentProfile == null)
			{
				CurrentProfile = new SavedGame( metadata, null );
			}

			CurrentProfile.Metadata = metadata;

			if (ProfileTimestamp == null)
			{
				ProfileTimestamp = CurrentProfile.Metadata.TotalTimePlayed;
			}
		}
	}

	private byte[] GetScreenshot()
	{
		// Create a 450x800 texture
		int width = 450;
		int height = 800;
		Texture2D texture = new Texture2D (width, height);

		// Read screen contents into the texture
		texture.ReadPixels( new Rect( 0, 0, Screen.width, (float)Screen.width / width * height), 0, 0, false );

		// Encode texture into PNG
		byte[] png = texture.EncodeToPNG();
		Destroy( texture );
		return png;
	}

	private string GetFilename()
	{
		return Filename;
	}

	/// <summary>
	/// Opens the Play Games selection dialog. Picking a game loads it through LoadGameFromUI; any
	/// other result leaves the current state as it is.
	/// </summary>
	public override void ShowUI()
	{
		var saveGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;

		StartCoroutine( ShowUIInternal( saveGameClient ) );
	}

	System.Collections.IEnumerator ShowUIInternal( GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGameClient )
	{
		LogCloudString( "CloudSaveManager.ShowUIInternal launching saved game UI");
	
		bool operationComplete = false;

		savedGameClient.ShowSelectSavedGameUI(
			GetTitle(),
			MaxDisplayedSavedGames,
			AllowCreateSavedGames,
			AllowDeleteSavedGames,
			( status, metadata ) => {
				operationComplete = true;

				// Only an actual selection loads a file; other statuses just end the wait.
				if (status == GooglePlayGames.BasicApi.SavedGame.SelectUIStatus.SavedGameSelected)
				{
					LogCloudString( string.Format("CloudSaveManager.ShowUIInternal current profile: {0} {1}, selected game: {2}", 
		                                          	(CurrentProfile == null ? "null" : CurrentProfile.Metadata.Description), 
		                                          	(CurrentProfile == null ? "null" : CurrentProfile.Metadata.Filename), 
		                                          	metadata.Filename));

					LogCloudString( "CloudSaveManager.ShowUIInternal loading from file: " + metadata.Description);
					UpdateProfileMetadata( metadata );
					StartCoroutine( LoadGameFromUI( savedGameClient, metadata ) );
				}
			});

		yield return new WaitUntil( () => operationComplete );
	}

	/// <summary>
	/// Opens the chosen file by its own name outside the task queue. After Loaded, it offers
	/// CurrentProfile to the game, which takes effect only if its GUID differs from the game's
	/// current one.
	/// </summary>
	System.Collections.IEnumerator LoadGameFromUI( GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGameClient,
		                                           GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata metadata)
	{
		Loaded = false;
		savedGameClient.OpenWithManualConflictResolution (metadata.Filename, 
		                                                  GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork, 
		                                                  true,    ResolveConflict, 
		                                                  OnSavedGameOpened);

		yield return new WaitUntil( () => Loaded );

		FireOnCloudConflictResolvedEvent( "CloudSaveManager.ShowUIInternal", CurrentProfile );

		if (OnCloudSaveChanged != null)
		{
			OnCloudSaveChanged ();
		}
	}

	/// <summary>
	/// Raises OnCloudConflictResolved only when the profile's GUID differs from the game's current
	/// one, so reloading the game's own save does nothing. The profile text passed along is null if
	/// its data failed to parse.
	/// </summary>
	private void FireOnCloudConflictResolvedEvent( string context, SavedGame profile )
	{
		LogCloudString( string.Format("{0} checking guids before loading: profile {1}, ClickerGameController {2}", 
			context, profile.ProfileGUID, ClickerGameController.Instance.ProfileGUID ) );

		if (profile.ProfileGUID != ClickerGameController.Instance.ProfileGUID)
		{
			LogCloudString( context + " firing OnCloudConflictResolved" );

			if (OnCloudConflictResolved != null)
			{
				OnCloudConflictResolved( profile.Profile );
			}
		}
	}

	/// <summary>
	/// Pairs metadata with the profile parsed from its bytes. Profile and Stats are set only when
	/// the data holds all six metrics.
	/// </summary>
	private class SavedGame
	{
		public SavedGame( GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata metadata, byte[] data )
		{
			Metadata = metadata;
			Profile = null;
			Stats = null;

			SetData( data );
		}

		public GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata Metadata { get; set; }
		
		public string Profile { get; private set; }
		public string ProfileGUID { get; private set; }

		public Stats Stats { get; private set; }

		public bool Open { get; set; }

		/// <summary>
		/// Clears Profile and Stats first, so empty or incomplete data leaves them null.
		/// ProfileGUID is not cleared and keeps any earlier value unless the new data has one.
		/// </summary>
		public void SetData( byte[] data )
		{
			Profile = null;
			Stats = null;

			if (data != null)
			{
				var profileStr = System.Text.Encoding.UTF8.GetString( data );

				if (!string.IsNullOrEmpty( profileStr ))
				{
					Dictionary<string, object> outerDataDict = MiniJsonEL.Json.Deserialize( profileStr ) as Dictionary<string, object>;

					object dataObj = null;

					double lifeTimeEarnings = 0;
					double lifeTimeInvestorsEarned = 0;
					double investorsToGainOnRestart = 0;
					double currentSessionCash = 0;
					int lifeTimeResets = 0;
					int actionsCompleted = 0;

					// SaveableActions always counts, defaulting to 0, so missing any of the other
					// five fields leaves the count below 6. For example, a file without
					// InvestorData counts 4, so Profile and Stats stay null.
					int numMetrics = 0;

					if (outerDataDict.TryGetValue("LifeTimeEarnings", out dataObj))
					{
						lifeTimeEarnings = JSONTools.ReadDouble( dataObj );
						numMetrics++;
					}

					if (outerDataDict.TryGetValue ("CurrentSessionCashTotal", out dataObj))
					{
						currentSessionCash = JSONTools.ReadDouble( dataObj );
						numMetrics++;
					}

					if (outerDataDict.TryGetValue("LifeTimeResets", out dataObj))
					{
						lifeTimeResets = JSONTools.ReadInt( dataObj );
						numMetrics++;
					}

					if (outerDataDict.TryGetValue("InvestorData", out dataObj))
					{
						// InvestorData is expected to be a nested object holding the two investor
						// fields.
						Dictionary<string, object> investorDict = dataObj as Dictionary<string, object>;

						if (investorDict.TryGetValue("LifeTimeInvestorsEarned", out dataObj))
						{
							lifeTimeInvestorsEarned = JSONTools.ReadDouble( dataObj );
							numMetrics++;
						}

						if (investorDict.TryGetValue("InvestorsGainedOnRestart", out dataObj))
						{
							investorsToGainOnRestart = JSONTools.ReadDouble( dataObj );
							numMetrics++;
						}
					}

					if (outerDataDict.TryGetValue("SaveableActions", out dataObj ))
					{
						actionsCompleted = JSONTools.ReadInt( dataObj );
						numMetrics++;
					}
					else
					{
						actionsCompleted = 0;
						numMetrics++;
					}

					if (numMetrics == 6)
					{
						Profile = profileStr;
						Stats = new Stats( lifeTimeEarnings, 
							lifeTimeInvestorsEarned, 
							investorsToGainOnRestart, 
							currentSessionCash, 
							lifeTimeResets,
							actionsCompleted);

						LogCloudString( "Profile Stats: " + Stats.ToString() );
					}

					// The GUID is read regardless of the metric count, so it can be set even when
					// Stats is null.
					if (outerDataDict.TryGetValue( "ProfileGUID", out dataObj ))
					{
						ProfileGUID = dataObj.ToString();
						LogCloudString( "Profile GUID: " + ProfileGUID );
					}
				}
			}
		}

		public override string ToString ()
		{	
			string result = string.Empty;
			result += "GUID: " + ProfileGUID;
			result += ", Metadata: " + Metadata;
			result += ", Open: " + (Metadata == null ? "null" : Metadata.IsOpen.ToString());
			result += ", Stats: " + Stats;

			return result;
		}
	}

	/// <summary>
	/// Uses the localized dialog title when a LocalizationManager exists, and the fixed title
	/// otherwise.
	/// </summary>
	private string GetTitle()
	{
		LocalizationManager l = LocalizationManager.Instance;

		if (l != null)
		{
			return l.GetLocalizedText("CloudSave_SaveDialogTitle", "Doomsday Clicker");
		}

		return "Doomsday Clicker";
	}
}
