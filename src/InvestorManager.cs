/*
 * Keeps the share counts: the current total, the lifetime total, the amount a reset would award,
 * and snapshots taken at the last reset. It also keeps the Bonus factor, which turns these counts
 * into a modifier and a percentage. Update recomputes the pending reset award from lifetime
 * earnings every frame. AwardInvestors moves that award into the totals and takes the snapshots,
 * while OnSellShares confirms with the player before the game controller runs the reset. Setup
 * builds the upgrade list that FromDictionary later fills by position, so Setup must run first.
 * Change callbacks fire from the property setters.
 */
using UnityEngine;
using System;
using MelriLor;
using System.Collections.Generic;

public sealed class InvestorManager : MonoBehaviour
{
	static readonly double InvestorsScalar = Math.Pow(10.0, 13.0);
	const double InvestorsMultiplier = 150.0;
	const double LinearProportion = 0.1;

	public const string SellSharesAchievementId = "ACHIEVEMENT_ID_PLACEHOLDER";
	public static Action PurchaseMade;

	public DCListController listController;

	static InvestorManager _instance;
	/// <summary>
	/// Looks up the scene object on first use, and again on each access while none is found.
	/// Returns null when there is none.
	/// </summary>
	public static InvestorManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<InvestorManager>();
			}

			return _instance;
		}
	}

	double _currentInvestorTotal;
	/// <summary>
	/// The setter fires its callback on every assignment, including compound updates, loading and
	/// unchanged values.
	/// </summary>
	public double CurrentInvestorTotal
	{
		set
		{
			_currentInvestorTotal = value;

			if (OnCurrentInvestorTotalChanged != null) OnCurrentInvestorTotalChanged();
		}
		get { return _currentInvestorTotal; }
	}

	double _lifeTimeInvestorsEarned;
	public double LifeTimeInvestorsEarned
	{
		get { return _lifeTimeInvestorsEarned; }
		private set
		{ 
			_lifeTimeInvestorsEarned = value; 

			if (OnLifeTimeInvestorsChanged != null) OnLifeTimeInvestorsChanged();
		}
	}
	public double LifeTimeEarningsAtLastReset { get; private set; }
	public double LifeTimeInvestorsAtLastReset { get; private set; }

	double _investorsGainedOnRestart;
	public double InvestorsGainedOnRestart
	{
		set { _investorsGainedOnRestart = value; }
		get { return _investorsGainedOnRestart; }
	}

	double _bonus;

	/// <summary>
	/// Example: 200 shares with a Bonus of 0.02 give 4.
	/// </summary>
	public double InvestorModifier
	{
		get
		{
			return CurrentInvestorTotal * Bonus;
		}
	}

	public double Bonus
	{
		set { _bonus = value; }
		get { return _bonus; }
	}

	/// <summary>
	/// Shown as a percentage in OnSellShares. Example: 50 pending shares with a Bonus of 2 print as
	/// 100%.
	/// </summary>
	public double InvestorRestartPercent
	{
		get { return InvestorsGainedOnRestart * Bonus; }
	}

	public System.Action OnLifeTimeInvestorsChanged;
	public System.Action OnCurrentInvestorTotalChanged;

	public delegate void SharesRemoved();
	public event SharesRemoved onSharesRemoved;
	public delegate void SharesAdded();
	public event SharesAdded onSharesAdded;

	public int cellAmountToShow = 15;
	public int humansAwardedPerRoom = 1;

	List<DCListItem> m_investments = new List<DCListItem>();

	void Update()
	{
		CalculateNewInvestors();
		UpdateDisplay();
	}

	public Dictionary<string, object> ToDictionary()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();

		data.Add("CurrentInvestorTotal", CurrentInvestorTotal);
		data.Add("LifeTimeInvestorsEarned", LifeTimeInvestorsEarned);
		data.Add("InvestorsGainedOnRestart", InvestorsGainedOnRestart);
		data.Add("LifeTimeEarningsAtLastReset", LifeTimeEarningsAtLastReset);
		data.Add("LifeTimeInvestorsAtLastReset", LifeTimeInvestorsAtLastReset);

		// Upgrade states are written only when the list controller has items, and every item
		// writes into the one shared dictionary.
		if (listController != null && listController.Items != null)
		{
			List<DCListItem> items = listController.ListItems;
			Dictionary<string, object> upgradesData = new Dictionary<string, object>();
			for (int i = 0; i < items.Count; ++i)
			{
				items[i].ToDictionary(upgradesData);
			}
			data.Add("InvestorUpgrades", upgradesData);
		}

		return data;
	}

	public void FromDictionary(Dictionary<string, object> data)
	{
		object obj = null;
		// A missing key leaves that value unchanged.
		if (data.TryGetValue("CurrentInvestorTotal", out obj))
		{
			CurrentInvestorTotal = JSONTools.ReadDouble(obj);
		}
		if (data.TryGetValue("LifeTimeInvestorsEarned", out obj))
		{
			LifeTimeInvestorsEarned = JSONTools.ReadDouble(obj);
		}
		if (data.TryGetValue("InvestorsGainedOnRestart", out obj))
		{
			InvestorsGainedOnRestart = JSONTools.ReadDouble(obj);
		}
		if (data.TryGetValue("LifeTimeEarningsAtLastReset", out obj))
		{
			LifeTimeEarningsAtLastReset = JSONTools.ReadDouble(obj);
		}
		if (data.TryGetValue("LifeTimeInvestorsAtLastReset", out obj))
		{
			LifeTimeInvestorsAtLastReset = JSONTools.ReadDouble(obj);
		}
		if (data.TryGetValue("InvestorUpgrades", out obj))
		{
			// This will be an Dictionary<string, object>, where the key is the string index of the item
			// and the value is an Dictionary<string, object> of the data for that item
			Dictionary<string, object> itemsData = obj as Dictionary<string, object>;
			// The pairs are matched to m_investments by their position in the enumeration, not by
			// parsing the key. m_investments must therefore already hold at least as many entries.
			List<KeyValuePair<string, object>> itemPairs = new List<KeyValuePair<string, object>>(itemsData.Count);
			foreach (KeyValuePair<string, object> pair in itemsData)
			{
				itemPairs.Add(pair);
			}

			// Bonus is reset to the starting value before the saved purchases are replayed with
			// prePurchased set. That flag skips analytics and PurchaseMade.
			Bonus = SettingsManager.Instance.StartingInvestorBonus;
			for (int i = 0; i < itemPairs.Count; ++i)
			{
				m_investments[i].FromDictionary(itemPairs[i].Value as Dictionary<string, object>);

				if (m_investments[i].IsPurchased)
				{
					// pass true as we've gone directly in here from save data
					InvestorUpgradePurchased(m_investments[i], true);
				}
			}

			// Hides every cell, then fills cells in order with unpurchased investments. Each cell
			// starts scanning where the last one stopped, and the manual increment is needed
			// because break skips the loop's own step. Example: states Purchased, Unpurchased,
			// Purchased, Unpurchased with 3 cells. Cell 0 gets item 1 and cell 1 gets item 3. Cell
			// 2 stays hidden, and CurrentIndex becomes 4.
			int itemIndex = 0;
			for (int i = 0; i < listController.Items.Count; ++i)
			{
				((DCListObjectController)listController.Items[i]).Hide();
				for (; itemIndex < m_investments.Count; ++itemIndex)
				{
					if (m_investments[itemIndex].IsPurchased) continue;
					else
					{
						((DCListObjectController)listController.Items[i]).SetData(m_investments[itemIndex]);
						itemIndex += 1;

						break;
					}
				}
			}

			listController.CurrentIndex = itemIndex;

			SetCellsToShow();
		}
	}

	/// <summary>
	/// Each entry becomes an item whose Index is its position. Calls append, so calling twice
	/// duplicates the list. Nothing happens if the controller or the data is null.
	/// </summary>
	public void Setup(List<object> data)
	{
		if (listController != null && data != null)
		{
			for (int i = 0; i < data.Count; ++i)
			{
				Dictionary<string, object> investmentData = data[i] as Dictionary<string, object>;
				DCListItem item = new DCListItem();
				item.SetData(investmentData);
				item.Index = i;
				m_investments.Add(item);
			}

			listController.SetupListCells(m_investments);
		}
	}

	/// <summary>
	/// Clears every counter and restores the starting Bonus. The pending award is recomputed on the
	/// next Update.
	/// </summary>
	public void HardReset()
	{
		CurrentInvestorTotal = 0.0;

		InvestorsGainedOnRestart = 0.0;

		LifeTimeInvestorsEarned = 0.0;

		LifeTimeEarningsAtLastReset = 0.0;

		LifeTimeInvestorsAtLastReset = 0.0;

		Bonus = SettingsManager.Instance.StartingInvestorBonus;

		if (listController != null)
		{
			listController.ResetListCells(bringback: false);
		}
	}

	/// <summary>
	/// The analytics slot is the upgrade's 1-based position in the list and is skipped if the
	/// upgrade is not found. PurchaseMade fires only when the list controller and its items exist.
	/// </summary>
	public void InvestorUpgradePurchased(IListItem upgrade, bool prePurchased = false)
	{
		ClickerGameController.Instance.UpgradePurchased(upgrade, prePurchased);

		if (!prePurchased)
		{
			if (listController != null && listController.Items != null)
			{
				int index = listController.Items.IndexOf(upgrade);
				if (index >= 0)
				{
					ClickerAnalytics.Instance.ReportShareShopPurchase(index + 1);
				}

				if (PurchaseMade != null)
				{
					PurchaseMade();
				}
			}
		}
	}

	/// <summary>
	/// Unlike the other overload, this one reports the item's stored Index plus one and fires
	/// PurchaseMade without checking the list controller.
	/// </summary>
	public void InvestorUpgradePurchased(DCListItem upgrade, bool prePurchased = false)
	{
		ClickerGameController.Instance.UpgradePurchased(upgrade, prePurchased);

		if (!prePurchased)
		{
			ClickerAnalytics.Instance.ReportShareShopPurchase(upgrade.Index + 1);

			if (PurchaseMade != null)
			{
				PurchaseMade();
			}
		}
	}

	/// <summary>
	/// Chooses one of three dialogs, and each one's yes button calls SellShares. Below 5 pending
	/// shares the player gets a warning. At or above a quarter of the current total they get a
	/// confirmation showing the gain and the profit percent. Otherwise they get the 25% warning.
	/// Example with 100 current shares: 30 pending confirms, 20 warns.
	/// </summary>
	public void OnSellShares()
	{
		if (InvestorsGainedOnRestart < 5d)
		{
			string title = LocalizationManager.Instance.GetLocalizedText("Dialog_5_Share_Min_Title", "Gain Shares");
			string description = LocalizationManager.Instance.GetLocalizedText(
				"Dialog_5_Share_Min_Description", "You should wait until you gain atleast 5 shares before resetting.  \nReset Anyways?");

			PopupDialog.Instance.ShowYesNoDialog(title, description, null, SellShares, false, ClickerSound.critterKillVox);
		}
		else if (InvestorsGainedOnRestart >= CurrentInvestorTotal / 4d)
		{
			string title = LocalizationManager.Instance.GetLocalizedText("Dialog_Sell_Shares_Confirm_Title", "Gain Shares");
			string description = LocalizationManager.Instance.GetLocalizedText("Dialog_Sell_Shares_Confirm_Description", "You are about to gain {0} shares.  This will reset your progress, but it's worth it!");
			
			string optional = LocalizationManager.Instance.GetLocalizedText("Dialog_Sell_Shares_Percent", "Claiming will increase your profits by");
			optional = optional + " " + ClickerHelpers.PrettyPrintDouble(InvestorRestartPercent, 0, false) + "%";

			description = string.Format(description, ClickerHelpers.PrettyPrintDouble(InvestorsGainedOnRestart, 2, false).ToString());
						
			PopupDialog.Instance.ShowYesNoDialog(title, description, optional, SellShares, false, ClickerSound.critterKillVox);
		}
		else
		{
			string title = LocalizationManager.Instance.GetLocalizedText("Dialog_25_Percent_Min_Shares_Title", "Gain Shares");
			string description = LocalizationManager.Instance.GetLocalizedText(
				"Dialog_25_Percent_Min_Shares_Description", "You should wait until you gain at least 25% of your current shares before resetting.  \nReset Anyways?");

			PopupDialog.Instance.ShowYesNoDialog(title, description, null, SellShares, false, ClickerSound.critterKillVox);
		}
	}

	void SellShares()
	{
		ClickerGameController.Instance.SharesSold();

		ClickerAnalytics.Instance.ReportShareClaim();
	}

	/// <summary>
	/// Unlike HardReset, this leaves all share counts untouched.
	/// </summary>
	public void Reset()
	{
		if (listController != null)
		{
			listController.ResetListCells(bringback: false);
		}
	
		Bonus = SettingsManager.Instance.StartingInvestorBonus;
	}

	public void Refresh()
	{
		if (listController != null)
		{
			listController.Refresh();
		}
	}

	/// <summary>
	/// The snapshot is taken after adding, so LifeTimeInvestorsAtLastReset equals the new lifetime
	/// total. Example: current 100, lifetime 150 and pending 30 become 130, 180, 0, with a snapshot
	/// of 180.
	/// </summary>
	public void AwardInvestors()
	{
		ClickerAnalytics.Instance.ReportCurrencyGained(InvestorsGainedOnRestart, "RESET", "Mutants");

		CurrentInvestorTotal += InvestorsGainedOnRestart;
		LifeTimeInvestorsEarned += InvestorsGainedOnRestart;
		InvestorsGainedOnRestart = 0;
		LifeTimeEarningsAtLastReset = ClickerGameController.Instance.LifeTimeEarnings;
		LifeTimeInvestorsAtLastReset = LifeTimeInvestorsEarned;
	}

	public void CalculateNewInvestors()
	{
		// While cash is at or below the starting amount, pending shares are only unlocked games ×
		// humansAwardedPerRoom. This value overwrites the previous one and can lower it.
		if (ClickerGameController.Instance.CurrentCashTotal <= ClickerGameController.StartingCashAmount)
		{
			InvestorsGainedOnRestart = LevelUpObjectManager.Instance.GamesUnlocked * humansAwardedPerRoom;
		}
		else
		{
			// The reference is the lifetime total until the last-reset snapshot goes above 3, and
			// the snapshot after that.
			double reference = LifeTimeInvestorsAtLastReset <= 3.0 ? LifeTimeInvestorsEarned : LifeTimeInvestorsAtLastReset;

			// The gain is 150 × sqrt(lifetime earnings / 1e13) minus the reference. Example:
			// earnings of 4e13 give 300, so a reference of 100 leaves 200.
			double realtimeValue = (InvestorsMultiplier * Math.Sqrt(ClickerGameController.Instance.LifeTimeEarnings / InvestorsScalar)) - reference;

			double linearValue = (LinearProportion * reference);
			if (realtimeValue < linearValue)
			{
				// 10% more shares gives about a 21% profit increase.
				double expectedValue = InvestorsScalar * Mathd.Square((1.1 * reference) / InvestorsMultiplier);

				double progress = (ClickerGameController.Instance.LifeTimeEarnings - LifeTimeEarningsAtLastReset) /
				(expectedValue - LifeTimeEarningsAtLastReset);

				// The fallback grows linearly toward 10% of the reference as earnings move from
				// the last-reset amount toward that target. Halfway there it gives half of the
				// 10%.
				double polyValue = Mathd.Lerp(0.0, linearValue, progress);

				realtimeValue = Math.Max(realtimeValue, polyValue);
			}

			realtimeValue += (LevelUpObjectManager.Instance.GamesUnlocked * humansAwardedPerRoom);
			// In this branch the pending amount never drops below its previous value.
			InvestorsGainedOnRestart = Math.Max(InvestorsGainedOnRestart, realtimeValue);
		}
	}

	/// <summary>
	/// Adds to both totals but does not change the last-reset snapshots, and then fires
	/// onSharesAdded.
	/// </summary>
	public void AddSharesBonus(double shares)
	{
		ClickerAnalytics.Instance.ReportCurrencyGained(shares, "SHARE", "Mutants");

		CurrentInvestorTotal += shares;
		LifeTimeInvestorsEarned += shares;

		if (onSharesAdded != null) onSharesAdded();
	}

	void UpdateDisplay()
	{

	}

	/// <summary>
	/// Removing exactly the current total is allowed and leaves zero. A larger value changes
	/// nothing and returns false.
	/// </summary>
	public bool RemoveInvestors(double value)
	{
		if (CurrentInvestorTotal >= value)
		{
			CurrentInvestorTotal -= value;
			if (onSharesRemoved != null) onSharesRemoved();
			return true;
		}
		return false;
	}

	public void UpgradeInvestorBonus(IListItem upgrade)
	{
		// Cells are forced to update so that displayed profits pick up the new Bonus.
		Bonus += upgrade.Reward;

		LevelUpObjectManager.Instance.ForceCellUpdates();
	}

	/// <summary>
	/// The first cellAmountToShow unpurchased DCListObjectController items, 15 by default, are
	/// marked showable in list order. Purchased items and any beyond the limit are marked not
	/// showable. Items of other types are left untouched.
	/// </summary>
	public void SetCellsToShow()
	{
		if (listController != null && listController.Items != null)
		{
			int numItemsToShow = cellAmountToShow;

			var items = listController.Items;

			if (items != null)
			{
				for (int i = 0; i < items.Count; ++i)
				{
					if (items[i] is DCListObjectController)
					{
						DCListObjectController item = items[i] as DCListObjectController;
						if (!item.IsPurchased && numItemsToShow > 0)
						{
							item.CanBeShown = true;
							numItemsToShow--;
						}
						else
						{
							item.CanBeShown = false;
						}
					}
				}
			}
		}
	}
}
