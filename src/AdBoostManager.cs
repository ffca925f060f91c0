/*
 * Keeps two timed earnings multipliers, the wheel multiplier and an extra (drone) multiplier, each
 * with an end timestamp. Assigning either one raises its change event, and each start or finish
 * saves the game through ClickerGameController. Update ends a boost once its stamp has passed, but
 * only after the app has reported both running and active. ToDictionary saves the state;
 * FromDictionary restores it and then calls ReloadData, which expires boosts that ended while the
 * game was closed and records what share of the offline time they covered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AdBoostManager : MonoBehaviour 
{
	#region Singleton Accessor
	/// <summary>
	/// Found lazily with FindObjectOfType on first access; it stays null if no instance exists in
	/// the scene.
	/// </summary>
	private static AdBoostManager _instance;
	public static AdBoostManager Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType<AdBoostManager>();
			}
			return _instance;
		}
	}
	#endregion

	#region Events and Delegates
	public delegate void MultiplierChanged();
	public event MultiplierChanged onMultiplierChanged;

	public delegate void ExtraMultiplierChanged();
	public event ExtraMultiplierChanged onExtraMultiplierChanged;
	#endregion

	#region Private Members
	private int _currentMultiplier = 1;
	private int _extraMultiplier = 1;
	#endregion

	/// <summary>
	/// DateTime.MinValue marks that no boost of that kind is running.
	/// </summary>
	public DateTime EndingStamp = DateTime.MinValue;
	public DateTime ExtraEndingStamp = DateTime.MinValue;

	#region Public Properties
	private bool InProgress { get; set; }
	private bool ExtraInProgress { get; set; }
	public bool ShowedAd { get; set;}


	/// <summary>
	/// Cleared when focus is lost and set again only by ApplicationActiveEvent, not by regaining
	/// focus.
	/// </summary>
	private bool InFocus { get; set; }
	private bool IsRunning { get; set; }

	public int CurrentMultiplier 
	{
		get { return _currentMultiplier; }
		private set 
		{
			// The event fires on every assignment, even when the value does not change.
			_currentMultiplier = value;
			if ( onMultiplierChanged != null )
			{
				onMultiplierChanged();
			}

		}
	}
	
	public int ExtraMultiplier 
	{
		get { return _extraMultiplier; }
		private set 
		{
			_extraMultiplier = value;
			if ( onExtraMultiplierChanged != null )
			{
				onExtraMultiplierChanged();
			}
		}
	}

	public bool HasSpunWheelOnce { get; set; }

	public double BoostTimeRemaining
	{
		get
		{
			// Seconds left until EndingStamp, clamped at zero: a stamp 90 seconds ahead gives 90,
			// and a past or MinValue stamp gives 0.
			double result = EndingStamp.Subtract(DateTime.Now).TotalSeconds;
			return result > 0 ? result : 0;
		}
	}

	public bool CompleteOnLogin { get; set; }
	public int PreviousMultiplier { get; set; }
	public double PreviousBonus { get; set; }

	public double ExtraBoostTimeRemaining
	{
		get
		{
			double result = ExtraEndingStamp.Subtract(DateTime.Now).TotalSeconds;
			return result > 0 ? result : 0;
		}
	}

	public bool ExtraCompleteOnLogin { get; set; }
	public int ExtraPreviousMultiplier { get; set; }
	public double ExtraPreviousBonus { get; set; }

	#endregion

	#region Unity Initialization
	void Awake()
	{
		InFocus = false;
		IsRunning = false;

		ClickerGameController.ApplicationActiveEvent += OnApplicationActive;
		ClickerGameController.ApplicationRunningEvent += OnApplicationRunning;
	}

	void Start()
	{
		OddballManager.Instance.PerksManager.OnPerkAdded += OnOddballPerkChanged;
		OddballManager.Instance.PerksManager.OnPerkRemoved += OnOddballPerkChanged;
	}
	#endregion

	#region Events
	void OnApplicationFocus( bool focused )
	{
		if ( focused == false )
		{
			InFocus = focused;
		}
	}
	#endregion

	void OnApplicationActive()
	{
		InFocus = true;
	}

	void OnApplicationRunning()
	{
		IsRunning = true;
	}

	#region Public Methods

	public Dictionary<string, object> ToDictionary()
	{
		return new Dictionary<string, object>
		{
			{ "CurrentMultiplier", CurrentMultiplier },
			{ "EndStamp", EndingStamp },
			{ "HasSpunWheelOnce", HasSpunWheelOnce },
			{ "ExtraMultiplier", ExtraMultiplier },
			{ "ExtraEndStamp", ExtraEndingStamp },
		};
	}

	public void FromDictionary( Dictionary<string, object> data )
	{
		object obj = null;

		if ( data.TryGetValue( "CurrentMultiplier", out obj ) )
			CurrentMultiplier = JSONTools.ReadInt( obj );
		
		if ( data.TryGetValue( "EndStamp", out obj ) )
		{
			// The stamp is read back by converting the stored object to a string and parsing it
			// with the current culture.
			EndingStamp = Convert.ToDateTime(Convert.ToString(obj));
		}

		if ( data.TryGetValue( "HasSpunWheelOnce", out obj ) )
			HasSpunWheelOnce = Convert.ToBoolean( obj );

		if ( data.TryGetValue( "ExtraMultiplier", out obj ) )
			ExtraMultiplier = JSONTools.ReadInt( obj );
		
		if ( data.TryGetValue( "ExtraEndStamp", out obj ) )
		{
			ExtraEndingStamp = Convert.ToDateTime(Convert.ToString(obj));
		}

		// Runs after all keys are read, because expiring the wheel boost depends on the extra
		// multiplier and its stamp.
		ReloadData();
	}

	public void ReloadData()
	{
		// Check Normal Multiplier Time 
		if(CurrentMultiplier > 1)
		{	
			InProgress = true;
			
			// The boost ran out while the game was closed, so the multiplier being dropped is
			// recorded as PreviousMultiplier.
			if(EndingStamp.Subtract(DateTime.Now).TotalSeconds <= 0)
			{
				CompleteOnLogin = true;
				PreviousMultiplier = CurrentMultiplier;

				DateTime offlineStart = ClickerGameController.Instance.LastTimeStamp;
				
				//Return first ad to user if closed early
				if(ExtraMultiplier > 1)
				{
					// When a drone boost was active, the offline window starts at its end stamp if
					// that is later than the last save.
					offlineStart = offlineStart > ExtraEndingStamp ? offlineStart : ExtraEndingStamp;
				}
				
				double preEndBonus = EndingStamp.Subtract(offlineStart).TotalSeconds;
				double offlineTime = DateTime.Now.Subtract(offlineStart).TotalSeconds;
				
				// PreviousBonus is the fraction of the offline time the boost still covered. With
				// a last save at 10:00, expiry at 10:30 and now 12:00, it is 1800 / 7200 = 0.25. A
				// boost that ended before the window began gives a negative value, which is
				// clamped to 0.
				PreviousBonus = preEndBonus / offlineTime;
				
				if(PreviousBonus < 0)
				{
					PreviousBonus = 0;
				}

				// Resetting to 1 raises the change event and clears the stamp, so Update will not
				// expire this boost again.
				CurrentMultiplier = 1;
				EndingStamp = DateTime.MinValue;
			}
			else
			{
				CompleteOnLogin = false;
			}
		}
		else
		{
			InProgress = false;
		}
		
		// Check Drone Extra Multiplier Time
		if(ExtraMultiplier > 1)
		{	
			ExtraInProgress = true;
			
			if(ExtraEndingStamp.Subtract(DateTime.Now).TotalSeconds <= 0)
			{
				ExtraPreviousMultiplier = ExtraMultiplier;
				ExtraCompleteOnLogin = true;
				
				DateTime offlineStart = ClickerGameController.Instance.LastTimeStamp;
				
				// Same calculation as for the wheel boost, measured from the last save with no
				// drone adjustment.
				double preEndBonus = ExtraEndingStamp.Subtract(offlineStart).TotalSeconds;
				double offlineTime = DateTime.Now.Subtract(offlineStart).TotalSeconds;
				
				ExtraPreviousBonus = preEndBonus / offlineTime;
				
				if(ExtraPreviousBonus < 0)
				{
					ExtraPreviousBonus = 0;
				}
				
				ExtraMultiplier = 1;
				ExtraEndingStamp = DateTime.MinValue;
			}
			else
			{
				ExtraCompleteOnLogin = false;
			}
		}
		else
		{
			ExtraInProgress = false;
		}
	}

	/// <summary>
	/// Sets a new Multiplier with a new expired time.
	/// </summary>
	/// <param name="multiplier">Multiplier.</param>
	public void SetMultiplier( int multiplier )
	{
		// The running boost is ended (which also saves) before the new one is set, so multipliers
		// replace rather than stack.
		ForceTimerComplete();
		CurrentMultiplier = multiplier;
		// The expiry is counted from now using the configured number of minutes.
		EndingStamp = DateTime.Now.AddMinutes(SettingsManager.Instance.AdBoostExpirationMinutes);
		InProgress = true;

		ClickerGameController.Instance.SaveableActions++;
		ClickerGameController.Instance.SaveData(false);

		// The notifications tutorial is started after every call, including booster purchases.
		TutorialManager.Instance.StartTutorial(Tutorial.TutorialType.EnableNotifications);
	}

	public void SetExtraMultiplier(int extra, int seconds)
	{
		// Ends any current drone boost first; this one's duration is given in seconds rather than
		// minutes.
		ExtraProgressComplete();
		ExtraMultiplier = extra;
		ExtraEndingStamp = DateTime.Now.AddSeconds(seconds);
		ExtraInProgress = true;
		
		ClickerGameController.Instance.SaveableActions++;
		ClickerGameController.Instance.SaveData(false);
		
	}


	void OnOddballPerkChanged( OddballPerksManager manager, Oddball oddball )
	{
		if(ExtraMultiplier > 1)
		{
			// Recomputed only while a drone boost is active, as the base drone value plus the perk
			// bonus; the end stamp is left unchanged.
			ExtraMultiplier = FairieManager.Instance.IVIDroneMultiplierValue + manager.GetDroneMultiplierBonus();
		}
	}

	public void OnBoosterPurchased()
	{
		// A booster raises an active wheel multiplier by one and restarts its full timer; for
		// example, 2 becomes 3 with a fresh expiry. With no boost running, it does nothing.
		if(InProgress ||  CurrentMultiplier != 1)
		{
			SetMultiplier(CurrentMultiplier + 1);
		}
	}
	#endregion

	#region Update
	void Update ()
	{
		// Boosts are not expired before the app has reported both running and active, so startup
		// does not end them early.
		if(IsRunning && InFocus)
		{
		
			//Check Normal IVI
			if(InProgress)
			{
				// The comparison is strict, so a boost expires only after its stamp has passed.
				if(DateTime.Now > EndingStamp)
				{
					ForceTimerComplete();
				}
			}
		
			//Check Drone IVI
			if(ExtraInProgress)
			{
				if(DateTime.Now > ExtraEndingStamp)
				{
					ExtraProgressComplete();
				}
			}
		}
	}
	#endregion

	#region Private Methods
	private void ForceTimerComplete()
	{
		ProgressComplete();
		InProgress = false;
	}

	private void ProgressComplete()
	{
		CurrentMultiplier = 1;
		InProgress = false;
		EndingStamp = DateTime.MinValue;

		// Each completion adds a saveable action and saves, so an expiry is stored right away.
		ClickerGameController.Instance.SaveableActions++;
		ClickerGameController.Instance.SaveData(false);
	}

	private void ExtraProgressComplete()
	{
		ExtraMultiplier = 1;
		ExtraEndingStamp = DateTime.MinValue;
		ExtraInProgress = false;

		ClickerGameController.Instance.SaveableActions++;
		ClickerGameController.Instance.SaveData(false);
	}
	#endregion

	public void Reset()
	{
		// Ends both boosts, and each completion saves on its own.
		ForceTimerComplete();
		ExtraProgressComplete();
	}
}
