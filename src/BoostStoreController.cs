/*
 * Drives the gold boost shop panel: Refresh hides every BoostShopItem, then shows and prices the
 * ones named in ShopManager's item data, hides the BoosterBoosterContainer once the 4x wheel is
 * owned, and fills in the coin cloner description. Refresh runs each time the panel is enabled and
 * again whenever localization finishes loading, through the handler added in Start and removed in
 * OnDestroy. Each Purchase method is a button handler that takes gold through the game controller,
 * applies its effect, refreshes, saves, reports analytics and plays feedback. If the gold cannot
 * be taken, it switches to the tab behind IAPStoreToggle instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BoostStoreController : MonoBehaviour
{
	/// <summary>
	/// Taken from ClickerGameController.Instance on the first Refresh, which OnEnable triggers; the
	/// Purchase methods use it without a null check, so they expect Refresh to have run already.
	/// </summary>
	private ClickerGameController m_gameController;
	
	public List<BoostShopItem> BoostItems = new List<BoostShopItem>();
	public GameObject BoosterBoosterContainer;
	public Text CoinClonerDescriptionText;
	public Toggle IAPStoreToggle;
	
	void Start()
	{
		LocalizationManager.Instance.onLocalizationLoaded += Refresh;
	}

	void OnDestroy()
	{
		LocalizationManager.Instance.onLocalizationLoaded -= Refresh;
	}


	void OnEnable()
	{
		Refresh();
	}
	
	
	void Refresh()
	{
		if (m_gameController == null)
		{
			m_gameController = ClickerGameController.Instance;
		}
		
		// Every item starts hidden, so items missing from the shop data, or listed without a Cost,
		// stay hidden after this pass.
		foreach (BoostShopItem item in BoostItems)
		{
			item.gameObject.SetActive(false);
		}
		
		List<object> data = ShopManager.Instance.Data;
		foreach (object objectData in data)
		{
			// Entries that are not string-keyed dictionaries, lack an ObjectId, or name no entry
			// in BoostItems are skipped without error.
			Dictionary<string, object> itemData = objectData as Dictionary<string, object>;
			if (itemData == null) 
				continue;
			if (itemData.ContainsKey("ObjectId"))
			{
				string objectId = itemData["ObjectId"].ToString();
				if (!string.IsNullOrEmpty(objectId))
				{
					// Matched by BoostShopItem.Name; if two items share a Name, only the first in
					// the list receives the data.
					BoostShopItem shopItem = BoostItems.Find(item => item.Name == objectId);
					if (shopItem != null)
					{
						shopItem.SetData(itemData);
						if (itemData.ContainsKey("Cost"))
						{
							double cost = JSONTools.ReadDouble(itemData["Cost"]);
							// Cost is truncated for the purchase path, while CostText is rounded
							// with group separators, e.g. 1500.7 gives Cost 1500 but "1,501" under
							// en-US formatting.
							shopItem.Cost = (int)cost;
							shopItem.CostText = cost.ToString("N0");
							
							shopItem.gameObject.SetActive(true);
						}
						
						// CanBeShown is set for every matched item, even one with no Cost that
						// stays inactive.
						shopItem.CanBeShown = true;
					}
				}
			}
		}
		
		BoosterBoosterContainer.SetActive(!m_gameController.HasBought4xWheel);
		
		string localizedDescription = LocalizationManager.Instance.GetLocalizedText("Multiplier3x_Description", "Multiplier3x_Description");
		// A total of 1 or less shows the base value alone; a larger total is added to the base, so
		// a total of 2 shows base + 2.
		double multiplierTotal = ShopManager.Instance.CoinClonerMultiplier;
		CoinClonerDescriptionText.text = string.Format(localizedDescription, 
			(multiplierTotal <= 1 ? ShopManager.CoinClonerMultiplierBase.ToString("N0") : (multiplierTotal + ShopManager.CoinClonerMultiplierBase).ToString("N0")));
	}
	
	
	public void PurchaseCoinCloner(BoostShopItem item, int goldCost, int purchaseIndex)
	{
		// RemoveGold reports whether the gold was taken, and the effect is applied only then; on
		// failure nothing changes and the player is sent to the other store.
		if (m_gameController.RemoveGold(goldCost))
		{
			ShopManager.Instance.MultiplierPurchased();
			LevelUpObjectManager.Instance.Refresh();
			Refresh();
			
			ClickerGameController.Instance.SaveableActions += 1;
			ClickerGameController.Instance.SaveData(false);

			// Analytics take a one-based slot, so purchaseIndex 0 is reported as 1.
			ClickerAnalytics.Instance.ReportGoldShopPurchase(purchaseIndex + 1);
			ClickerAnalytics.Instance.ReportCurrencySpent(goldCost, item.Name, "Gold");
			
			PlayPurchaseSound();
			item.CreatePurchaseEffect(false);
		}
		else
		{
			SwitchToIAPStore();
		}
	}
	
	
	public void PurchaseMultiMutants(BoostShopItem item, int goldCost, int purchaseIndex)
	{
		if (m_gameController.RemoveGold(goldCost))
		{
			m_gameController.InvestorsClaimed();
			Refresh();
			
			ClickerGameController.Instance.SaveableActions += 1;
			ClickerGameController.Instance.SaveData(false);
			
			ClickerAnalytics.Instance.ReportGoldShopPurchase(purchaseIndex + 1);
			ClickerAnalytics.Instance.ReportCurrencySpent(goldCost, item.Name, "Gold");
			
			PlayPurchaseSound();
			item.CreatePurchaseEffect(false);
		}
		else
		{
			SwitchToIAPStore();
		}
	}
	
	
	public void PurchaseDaySkip(BoostShopItem item, int goldCost, int purchaseIndex)
	{
		if (m_gameController.RemoveGold(goldCost))
		{
			// 604800 seconds is seven days (7 × 24 × 3600); the earnings for that span are paid
			// out as cash and shown in the welcome-back popup.
			double skipTime = 604800d;
			double skipEarnings = m_gameController.EarningsInTimePeriod(skipTime);
			m_gameController.AddCash(skipEarnings, false);
			m_gameController._clickerUIController.WelcomeBackObject.Show(skipTime, skipEarnings);
			Refresh();
			
			ClickerGameController.Instance.SaveableActions += 1;
			ClickerGameController.Instance.SaveData(false);
			
			ClickerAnalytics.Instance.ReportGoldShopPurchase(purchaseIndex + 1);
			ClickerAnalytics.Instance.ReportCurrencySpent(goldCost, item.Name, "Gold");
			
			PlayPurchaseSound();
			item.CreatePurchaseEffect(false);
		}
		else
		{
			SwitchToIAPStore();
		}
	}
	
	
	public void PurchaseBoosterBooster(BoostShopItem item, int goldCost, int purchaseIndex)
	{
		if (m_gameController.RemoveGold(goldCost))
		{
			// Set before Refresh so the container check at the end of Refresh hides it straight
			// away.
			m_gameController.HasBought4xWheel = true;
			AdBoostManager.Instance.OnBoosterPurchased();
			
			ClickerGameController.Instance.SaveableActions += 1;
			ClickerGameController.Instance.SaveData(false);
			
			Refresh();
			
			ClickerAnalytics.Instance.ReportGoldShopPurchase(purchaseIndex + 1);
			ClickerAnalytics.Instance.ReportCurrencySpent(goldCost, item.Name, "Gold");
			
			PlayPurchaseSound();
			item.CreatePurchaseEffect(true);
		}
		else
		{
			SwitchToIAPStore();
		}
	}
	
	
	private void PlayPurchaseSound()
	{
		SoundManager.Instance.PlaySoundType(ClickerSound.storePurchase, 0.2f, false, false);
	}
	
	
	private void SwitchToIAPStore()
	{
		if (IAPStoreToggle != null)
		{
			// The group is cleared, the store toggle switched on, and the group told it is active;
			// this expects IAPStoreToggle to belong to a ToggleGroup.
			IAPStoreToggle.group.SetAllTogglesOff();
			IAPStoreToggle.isOn = true;
			IAPStoreToggle.group.NotifyToggleOn(IAPStoreToggle);
		}
	}
}
