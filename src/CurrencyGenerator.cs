/*
 * Models one income source in a clicker game. It loads its config row, tracks how many units are
 * owned, prices the next bulk buy with compounding inflation, and runs a real-time cycle that pays
 * cash into ClickerGameController each time the cycle completes. The owning
 * CurrencyGeneratorManager calls Update every frame, which refreshes affordability and advances
 * the cycle through UpdateTimers and ProgressComplete. Cycle length and payout are recomputed on
 * each read from the generator's own level-up bonuses and from shared state held by the manager
 * and other singletons. SetData must come first, since it fills the fields that
 * PopulateGeneratorList, FromDictionary and pricing read. Purchase and PurchaseMore change count,
 * price and level together and then save.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CurrencyGenerator : IListItem
{
    /// <summary>
    /// Cycle length in seconds below which the generator counts as super speed, and
    /// ProgressComplete pays a pro-rated share every frame instead of a lump sum per cycle.
    /// </summary>
    private const float SliderThreshold = 0.5f;

	/// <summary>
	/// Nullable so an unset state reads as not purchased; Update replaces null with false on its
	/// first tick.
	/// </summary>
	private bool? m_isPurchased;
	private bool? _isPurchaseable;
	private double m_currentCount;
	private double m_currentTimer;
	/// <summary>
	/// Sum of log2 of every speed factor applied through UpgradeTopic; ModifiedTime turns it back
	/// into a divisor of 2 to this power.
	/// </summary>
	private double m_modifiedTime = 0;
	private double m_valueModifier = 1;
	
	public Action<CurrencyGenerator> OnDataChanged;
	public Action<CurrencyGenerator> OnPurchased;
	
	public Action<CurrencyGenerator, int, int> OnLevelUp;
	
	/// <summary>
	/// Cycle bookkeeping in realtimeSinceStartup seconds: a start of 0 means no cycle is running,
	/// the end is start plus CurrentTimer, and m_waitTimer holds the seconds elapsed in the current
	/// cycle.
	/// </summary>
	private float m_timerStarted = 0;
	private float m_timerEnded = 0;
	private double m_waitTimer = 0;
	
	/// <summary>
	/// Subscribes to purchase-multiplier changes, so ClickerGameController.Instance must already
	/// exist when the manager builds its generators.
	/// </summary>
	public CurrencyGenerator(CurrencyGeneratorManager manager)
	{
		Manager = manager;
		
		ClickerGameController.Instance.onChangePurchaseMultiplier += OnPurchaseMultiplierChanged;
	}
	
	#region properties
	
	public string ObjectId { get; set; }
	public string ItemName { get; set; }
	public ClickerConstants.TopicType ItemTopic { get; set; }
	public double Price { get; set; }
	
	// Save/Load
	public bool IsPurchased 
	{ 
		get { return m_isPurchased ?? false;} 
		set { m_isPurchased = value; }
	}
	
	public bool IsPurchaseable
	{ 
		get { return _isPurchaseable ?? false;} 
		private set { _isPurchaseable = value; }
	}
	
	public ClickerConstants.UpgradeType UpgradeType { get;set; }
	
	public ClickerConstants.CashType CashType
	{ 
		get { return ClickerConstants.CashType.Money; }
		set {}
	}
	
	public double Reward { get; set; }
	
	/// <summary>
	/// Reads zero while unpurchased; otherwise it is the owned count plus the manager's flat Game
	/// bonus for this topic. Saving and purchasing use the raw field, so the bonus is not stored
	/// back into the count.
	/// </summary>
	public double CurrentCount
	{ 
		get 
		{
			if(IsPurchased == false)
			{
				return 0;
			}	
			return m_currentCount + Manager.GetMultiplier(ItemTopic, ClickerConstants.UpgradeType.Game);
		} 
		set { m_currentCount = value; } 
	}
	
	private double CurrentBasePrice { get; set; }
	private double StoredPrice { get; set; }
	
	/// <summary>
	/// Effective cycle length: the base seconds are halved once per unit of m_modifiedTime and
	/// divided again by the manager's 2^Speed factor. Example: base 6, m_modifiedTime 1 and manager
	/// Speed 1 give 6 / 2 / 2 = 1.5 seconds.
	/// </summary>
	private double CurrentTimer 
	{ 
		get
		{
			return m_currentTimer / ModifiedTime / Manager.GetMultiplier(ItemTopic, ClickerConstants.UpgradeType.Speed);
		}
		set { m_currentTimer = value; }
	}
	
	private double CurrentValue
	{
		get { return StartingValue * CurrentCount; }
	}
	
	/// <summary>
	/// Payout of one full cycle. CurrentValue is scaled by the room perk's output bonus, then
	/// multiplied by the coin-cloner multiplier, ValueModifier, the ad boost (ExtraMultiplier when
	/// above 1, else CurrentMultiplier) and two percentage bonuses. Example: StartingValue 2 and
	/// count 10 give 20; ValueModifier 3, other factors 1 and a Profit bonus of 50 give 20 × 3 ×
	/// 1.5 = 90.
	/// </summary>
	private double ModifiedValue
	{
		get
		{
			OddballPerksManager.RoomPerk perk = OddballManager.Instance.PerksManager.GetRoomPerk(GeneratorListIndex, (int)ItemTopic);
			
			double modifiedValue = 1;
			modifiedValue *= ShopManager.Instance.CoinClonerMultiplier;
			modifiedValue *= ValueModifier;
			
			if (AdBoostManager.Instance.ExtraMultiplier > 1)
			{
				modifiedValue *= AdBoostManager.Instance.ExtraMultiplier;
			}
			else
			{
				modifiedValue *= AdBoostManager.Instance.CurrentMultiplier;
			}
			 
			
			double percentageModifier = Manager.GetMultiplier(ItemTopic, ClickerConstants.UpgradeType.Profit);
			// The Profit bonus is in percent. The perk's BonusUpgrade scales the percentage itself
			// before it becomes a factor, so 50 with BonusUpgrade 0.2 becomes 60 and then a factor
			// of 1.6.
			if (percentageModifier > 0)
			{
				if(perk != null)
				{
					percentageModifier *= 1 + perk.BonusUpgrade;
				}
				
				double profitModifier = (percentageModifier/100) + 1;
				modifiedValue *= profitModifier;
			}
			
			double investorProfitModifier = InvestorManager.Instance.InvestorModifier;
			// The investor bonus is also a percentage and is skipped when it is zero or negative.
			if(investorProfitModifier > 0)
			{
				modifiedValue *= (investorProfitModifier/100) +1;
			}
			
			double value = CurrentValue;
			
			if(perk != null)
			{
				value *= perk.BonusOutput + 1;
			}

			return (value * modifiedValue);
		}
	}
	
	private double ValueModifier
	{
		get { return m_valueModifier; }
		set { m_valueModifier = value; }
	}
	
	private double ModifiedTime
	{
		get { return Mathf.Pow(2, (float)m_modifiedTime); }
		set { m_modifiedTime = value; }
	}
	
	public double StartingPrice { get; private set; }
	public double StartingTime { get; private set; }
	public double StartingValue { get; private set; }
	public double Inflation { get; private set; }
	public int GeneratorListIndex { get; private set; }
	
	public CurrencyGeneratorList GeneratorList { get; private set; }
	
	public double ValuePerSecond
	{
		get
		{
			// Income rate; with the example of 90 per 1.5 seconds this is 60 per second.
			return ModifiedValue / CurrentTimer;
		}
	}
	
	public double TimerPercentage
	{ 
		// Fraction of the current cycle that has elapsed.
		get { return (m_waitTimer / CurrentTimer); }
	}
	
	public ClickerSound OnPurchasedSound
	{
		get; private set;
	}

	#endregion
	
	#region event methods

	private void FireOnDataChangedEvent()
	{
		if (OnDataChanged != null)
		{
			OnDataChanged(this);
		}
	}
	
	private void FireOnPurchasedEvent()
	{
		if (OnPurchased != null)
		{
			OnPurchased(this);
		}
	}
	
	private void FireOnLevelUpEvent(int oldLevel, int newLevel)
	{
		if (OnLevelUp != null)
		{
			OnLevelUp(this, oldLevel, newLevel);
		}
	}

	#endregion

	#region level methods

	public GeneratorLevel CurrentLevel { get; private set; }
	
	#endregion
	
    private CurrencyGeneratorManager Manager { get; set; }

    /// <summary>
    /// Reprices the next bulk buy when the player changes how many units one purchase buys.
    /// </summary>
    private void OnPurchaseMultiplierChanged(int amount)
	{
		RefreshPrice(amount);
		FireOnDataChangedEvent();
	}
	
	#region load/save data
	
	/// <summary>
	/// Applies one static config row; absent keys leave existing values. Enum.Parse throws on a
	/// topic or sound name the enums lack. A locationId other than Location1 to Location7 leaves
	/// GeneratorListIndex at -1.
	/// </summary>
	public void SetData(Dictionary<string, object> data)
	{
		if (data == null)
		{
			return;
		}
		
		if (data.ContainsKey("ObjectId"))
		{
			ObjectId = data["ObjectId"].ToString();
			ItemName = ObjectId + "_Games";
		}
		if (data.ContainsKey("StartingPrice"))
		{
			StartingPrice = JSONTools.ReadDouble(data["StartingPrice"]);
			CurrentBasePrice = StartingPrice;
		}
		if (data.ContainsKey("StartingTime"))
		{
			StartingTime = JSONTools.ReadDouble(data["StartingTime"]);
			CurrentTimer = StartingTime;
		}
		if (data.ContainsKey("StartingValue"))
		{
			StartingValue = JSONTools.ReadDouble(data["StartingValue"]);
		}
		if (data.ContainsKey("Inflation"))
		{
			Inflation = JSONTools.ReadDouble(data["Inflation"]);
		}
		if (data.ContainsKey("Games"))
		{
			string topic = data["Games"].ToString();
			ItemTopic = (ClickerConstants.TopicType)Enum.Parse(typeof(ClickerConstants.TopicType), topic);
		}
		if (data.ContainsKey("UnlockSound"))
		{
			OnPurchasedSound = (ClickerSound)Enum.Parse(typeof(ClickerSound), data["UnlockSound"].ToString());
		}
		if (data.ContainsKey("locationId"))
		{
			GeneratorListIndex = -1;
			
			switch (data["locationId"].ToString())
			{
				case "Location1":
					GeneratorListIndex = 0;
					break;
				case "Location2":
					GeneratorListIndex = 1;
					break;
				case "Location3":
					GeneratorListIndex = 2;
					break;
				case "Location4":
					GeneratorListIndex = 3;
					break;
				case "Location5":
					GeneratorListIndex = 4;
					break;
				case "Location6":
					GeneratorListIndex = 5;
					break;
				case "Location7":
					GeneratorListIndex = 6;
					break;
				default:
					break;
			}
		}
		
		// Priced last because RefreshPrice reads CurrentBasePrice and Inflation set above.
		RefreshPrice(ClickerGameController.Instance.PurchaseMulitplier);
		
		FireOnDataChangedEvent();
	}
	
	public void PopulateGeneratorList()
	{
		GeneratorList = Manager.GetGeneratorList(GeneratorListIndex);
	}
	
	/// <summary>
	/// Discards the running cycle without paying, then restores every per-run value from the
	/// config. With IsPurchased false, CurrentCount reads 0, so the level becomes the first entry
	/// of the manager's sorted table.
	/// </summary>
	public void ResetData()
	{
		ForceTimerComplete(false);
		
		CurrentCount = 0;
		CurrentBasePrice = StartingPrice;
		Price = StartingPrice;
		CurrentTimer = StartingTime;
		ModifiedTime = 0;
		ValueModifier = 1;
		IsPurchased = false;
		
		CurrentLevel = Manager.GetLevel((int)CurrentCount);
		
		FireOnDataChangedEvent();
	}
	
	/// <summary>
	/// Adds one entry keyed by ObjectId to the caller's dictionary, so two generators sharing an
	/// ObjectId make Dictionary.Add throw. CurrentValue is written, but FromDictionary does not
	/// read it.
	/// </summary>
	public void ToDictionary(Dictionary<string, object> data)
	{
		Dictionary<string, object> levelUpObject = new Dictionary<string, object>();
		
		levelUpObject.Add("IsPurchased", IsPurchased);
		levelUpObject.Add("CurrentCount", m_currentCount);
		levelUpObject.Add("CurrentBasePrice", CurrentBasePrice);
		levelUpObject.Add("CurrentValue", CurrentValue);
		if (GeneratorList != null)
		{
			levelUpObject.Add("Casino", GeneratorList.Name);
		}
		levelUpObject.Add("WaitTimer", m_waitTimer);

		data.Add(ObjectId, levelUpObject);
	}
	
	/// <summary>
	/// Restores saved progress, then rebuilds the level-derived speed. ModifiedTime is zeroed, and
	/// RefreshGeneratorLevel silently reapplies each level bonus from CurrentLevel (the first level
	/// when unset) up to the level for the count. IsPurchased is restored first because
	/// CurrentCount and RefreshPrice both depend on it.
	/// </summary>
	public void FromDictionary(Dictionary<string, object> data)
	{
		object value = null;
		if (data.TryGetValue("IsPurchased", out value))
		{
			IsPurchased = Convert.ToBoolean(value);
		}
		if (data.TryGetValue("CurrentCount", out value))
		{
			CurrentCount = JSONTools.ReadDouble(value);
		}
		if (data.TryGetValue("CurrentBasePrice", out value))
		{
			CurrentBasePrice = JSONTools.ReadDouble(value);
		}
		if (data.TryGetValue("WaitTimer", out value))
		{
			m_waitTimer = JSONTools.ReadDouble(value);
		}
		
		CurrentTimer = StartingTime;
		ModifiedTime = 0;

		RefreshPrice(ClickerGameController.Instance.PurchaseMulitplier);
		// The speed upgrades that RefreshGeneratorLevel applies can restart or complete the cycle
		// and zero m_waitTimer, so the loaded progress is kept and put back.
		double waitTimer = m_waitTimer;
		RefreshGeneratorLevel(true);
		m_waitTimer = waitTimer;
		FireOnDataChangedEvent();
	}
	
	#endregion
	
	/// <summary>
	/// Earnings for a span of seconds: whole or fractional cycles times the per-cycle payout.
	/// Example: 10 seconds with a 3 second cycle is 3.33 runs, giving 3.33 payouts, or 3 without
	/// the remainder.
	/// </summary>
	public double AmountEarned(double totalSeconds, bool includeRemainder)
	{
		if(IsPurchased)
		{
			double runs = totalSeconds / CurrentTimer;
			if (includeRemainder)
			{
				return runs * ModifiedValue;
			}
			else
			{
				return (Math.Floor(runs) * ModifiedValue);
			}
		}
		
		return 0;
	}
	
	public bool IsSuperSpeed()
	{
		if(IsPurchased == false)
		{
			return false;
		}
		return (CurrentTimer < CurrencyGenerator.SliderThreshold);
	}
	
	/// <summary>
	/// Called each frame by the manager. Affordability is refreshed only while unpurchased, so
	/// after a purchase IsPurchaseable keeps its last value.
	/// </summary>
	public void Update()
	{
		if(IsPurchased == false)
		{
			IsPurchaseable = (ClickerGameController.Instance.CurrentCashTotal >= Price);
		}
		
		if(m_isPurchased == null)
		{
			IsPurchased = false;
		}
		
		if (IsPurchased)
		{
			UpdateTimers();
		}
	}
	
	/// <summary>
	/// Sums the cost of the next amount units into Price. The first unit costs CurrentBasePrice
	/// only before the first purchase, and each later unit is inflated once more. StoredPrice ends
	/// as the last unit's price, which a purchase adopts as the new base. Example: base 100,
	/// Inflation 1.1, amount 3, already purchased gives 110 + 121 + 133.1 = 364.1; unpurchased
	/// gives 100 + 110 + 121 = 331. An amount of 0 gives Price 0.
	/// </summary>
	private void RefreshPrice(int amount)
	{
		StoredPrice = CurrentBasePrice;
		
		double totalPrice = 0;
		for (int i = 0; i < amount; i++)
		{
			if(IsPurchased || i > 0)
			{
				StoredPrice *= Inflation;
			}
			
			totalPrice += StoredPrice; 
		}
		Price = totalPrice;
	}
	
	/// <summary>
	/// Applies the bonuses of each level crossed between CurrentLevel and the level for the current
	/// count. Each crossed level doubles speed and, when its Bonus exceeds 1, also applies that
	/// Bonus to its own upgrade type. Manager.GetLevel indexes by list position, so level numbers
	/// must match positions in the sorted table. A lower new level applies nothing, and silent
	/// suppresses OnLevelUp.
	/// </summary>
	private void RefreshGeneratorLevel(bool silent)
	{
		if (CurrentLevel == null)
		{
			CurrentLevel = Manager.GetLevelForCount(0);
		}
		
		GeneratorLevel newLevel = Manager.GetLevelForCount((int)CurrentCount);
		if (newLevel != null && CurrentLevel != newLevel)
		{
			for (int i = CurrentLevel.Level + 1; i <= newLevel.Level; i++)
			{
				GeneratorLevel level = Manager.GetLevel(i);
				if(level.Bonus > 1)
				{
					UpgradeTopic(level.Type, level.Bonus);
				}
				UpgradeTopic(ClickerConstants.UpgradeType.Speed, 2);
				
				if (silent == false)
				{
					FireOnLevelUpEvent(i-1, i);
				}
			}
		}
		CurrentLevel = newLevel;
	}
	#region timer methods

	/// <summary>
	/// Advances the cycle by unscaled frame time, so Time.timeScale does not slow income.
	/// </summary>
	private void UpdateTimers()
	{
		if (IsPurchased && m_timerStarted == 0f)
		{
			StartClickTimer();
		}
		
		if (m_timerStarted > 0)
		{
			m_waitTimer += Time.unscaledDeltaTime;
			
			if (m_timerStarted + m_waitTimer > m_timerEnded)
			{
				// Complete generator run
				ProgressComplete();
			}
			
			// After a completion the carried-over wait can still exceed a cycle, for example after
			// a large frame gap; it is then zeroed rather than paid.
			if (CurrentTimer - m_waitTimer < 0)
			{
				Debug.Log(string.Format("Detecting negative time, autocorrecting to 0.0: WaitTimer({0}) CurrentTimer({1})", m_waitTimer, CurrentTimer));
				m_waitTimer = 0;
			}
		}
	}
	
	/// <summary>
	/// An existing start time is kept, so only a stopped timer is stamped with the current time;
	/// the wait is cleared and the end is set one cycle later.
	/// </summary>
	private void StartClickTimer()
	{
		if (m_timerStarted == 0)
		{
			m_timerStarted = Time.realtimeSinceStartup;
		}
		
		m_waitTimer = 0;
		m_timerEnded = m_timerStarted + (float)CurrentTimer;
	}
	
	private void StopClickTimer()
	{
		m_timerStarted = 0;
		m_timerEnded = 0;
	}
	
	#endregion
	
	/// <summary>
	/// Rebases the start so that m_waitTimer seconds appear already elapsed relative to now. Time
	/// that passes between calls without Update ticking is therefore not counted.
	/// </summary>
	public void RecalculateTimers()
	{
		m_timerStarted = Time.realtimeSinceStartup - ((float)m_waitTimer);
		m_timerEnded = m_timerStarted + (float)CurrentTimer;
	}
	
	#region progress methods
	
	// This method mark the timer as 100% complete and add the cash
	private void ForceTimerComplete(bool addCash = true)
	{
		ProgressComplete(addCash);
		StopClickTimer();
	}
	
	/// <summary>
	/// Stopping and then starting clears the wait, so progress in the current cycle is dropped
	/// without payment.
	/// </summary>
	private void ForceTimerRestart()
	{
		StopClickTimer();
		StartClickTimer();
	}

	/// <summary>
	/// Pays for the current cycle. For normal cycles, a wait longer than the cycle pays one full
	/// ModifiedValue and carries the overflow into the next cycle: start 100, end 103 and wait 3.2
	/// pay once, move the start to 103, leave a wait of 0.2 and set the end to 106. A shorter wait
	/// pays the pro-rated share and starts a fresh cycle. Super-speed cycles always pay pro-rated
	/// and set the end equal to the start, so the next frame completes again and income flows every
	/// frame.
	/// </summary>
	private void ProgressComplete(bool addCash = true)
	{
		if (addCash)
		{
			float waitTimer = (float)m_waitTimer;
			float waitTimerTotal = m_timerStarted + waitTimer;
			
			if(CurrentTimer >= SliderThreshold)
			{
				if (waitTimer > (m_timerEnded - m_timerStarted))
				{
					ClickerGameController.Instance.AddCash(ModifiedValue, false);
					m_timerStarted = m_timerEnded;
					m_waitTimer = waitTimerTotal - (m_timerEnded);
					m_timerEnded += (float)CurrentTimer;
				}
				else
				{
					double amountAdded = (ModifiedValue / CurrentTimer) * waitTimer;	
					ClickerGameController.Instance.AddCash(amountAdded, false);
					m_timerStarted = waitTimerTotal;
					m_waitTimer = 0;
					m_timerEnded = m_timerStarted + (float)CurrentTimer;
				}
			}
			else
			{
				double amountAdded = (ModifiedValue / CurrentTimer) * waitTimer;
				ClickerGameController.Instance.AddCash(amountAdded, false);
				m_timerStarted = waitTimerTotal;
				m_waitTimer = 0;
				m_timerEnded = m_timerStarted;
			}
		}
		else
		{
			m_waitTimer = 0;
		}
	}
	
	#endregion
	
	#region purchase methods
	
	/// <summary>
	/// Profit multiplies ValueModifier. Speed adds log2 of value to m_modifiedTime, so a value of 2
	/// halves CurrentTimer. Other types are ignored.
	/// </summary>
	public void UpgradeTopic(ClickerConstants.UpgradeType type, double value)
	{
		switch (type)
		{
			case ClickerConstants.UpgradeType.Profit:
			{
				m_valueModifier *= value;
				FireOnDataChangedEvent();
				break;
			}
			case ClickerConstants.UpgradeType.Speed:
			{
				m_modifiedTime += Math.Log(value, 2);
				
				if (IsPurchased)
				{
					// With a shorter cycle, the elapsed wait may already cover it; then the cycle
					// is paid and stopped, and UpdateTimers restarts it. Otherwise the cycle
					// restarts and its progress is lost.
					if (m_waitTimer >= CurrentTimer)
					{
						ForceTimerComplete(true);
					}
					else
					{
						ForceTimerRestart();
					}
					
					FireOnDataChangedEvent();
				}
				break;
			}
		}
	}

	/// <summary>
	/// Undoes an upgrade by applying the reciprocal: 2 becomes 0.5, which subtracts 1 from
	/// m_modifiedTime or halves ValueModifier.
	/// </summary>
	public void DowngradeTopic(ClickerConstants.UpgradeType type, float value)
	{
		if(type == ClickerConstants.UpgradeType.Speed)
		{
			UpgradeTopic(type, 1/value);
		}
		else
		{
			UpgradeTopic(type, 1 / value);
		}
	}
	
	/// <summary>
	/// First purchase. It needs IsPurchaseable from the last Update and succeeds only when
	/// RemoveCash returns true. IsPurchased is set before RefreshPrice so the next batch's first
	/// unit is inflated. The count is raised before RefreshGeneratorLevel so that crossed levels
	/// fire OnLevelUp.
	/// </summary>
	public void Purchase()
	{
		if (IsPurchaseable)
		{
			ClickerGameController controller = ClickerGameController.Instance;
			
			if (controller.RemoveCash(Price))
			{
				IsPurchased = true;
				CurrentCount = m_currentCount + controller.PurchaseMulitplier;
				controller.LifeTimeUpgrades += controller.PurchaseMulitplier;
				CurrentBasePrice = StoredPrice;
				
				// Starts a fresh cycle from the current time.
				m_waitTimer = 0;
				RecalculateTimers();
				
				RefreshPrice(controller.PurchaseMulitplier);
				RefreshGeneratorLevel(false);
				
				FireOnPurchasedEvent();

                Achievements.AchievementManager.Instance.OnRoomBought(controller.PurchaseMulitplier);
				Achievements.AchievementManager.Instance.OnRoomStateChanged();

				Manager.UpdateNumGeneratorsUnlocked();
				InvestorManager.Instance.CalculateNewInvestors();
				controller.SaveData(false);
                ClickerAnalytics.Instance.RecordTap();
            }
		}
	}
	
	/// <summary>
	/// Buys another batch of an owned generator without the IsPurchaseable check; RemoveCash alone
	/// gates it. Unlike Purchase, it counts a saveable action.
	/// </summary>
	public void PurchaseMore()
	{
		ClickerGameController controller = ClickerGameController.Instance;
		
		if (controller.RemoveCash(Price))
		{
			CurrentCount = m_currentCount + controller.PurchaseMulitplier;
			CurrentBasePrice = StoredPrice;
			controller.LifeTimeUpgrades += controller.PurchaseMulitplier;
			
			RefreshPrice(ClickerGameController.Instance.PurchaseMulitplier);
			RefreshGeneratorLevel(false);
			
			FireOnPurchasedEvent();

			Achievements.AchievementManager.Instance.OnRoomStateChanged();
			controller.SaveableActions++;
			controller.SaveData(false);
            ClickerAnalytics.Instance.RecordTap();
		}
	}
	
	#endregion
}
