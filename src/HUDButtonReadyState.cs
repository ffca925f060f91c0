/*
 * Turns on the ready highlight of a HUD DCToggle when its area has something to act on: a free ad
 * boost, an affordable room upgrade, a worthwhile doomsday or affordable investor, or an
 * affordable gold item or active sale. Update re-checks every 0.5 s through m_timer. Each upgrade
 * purchase adds WaitTime to the timer, so the check runs on the next frame. Sale changes refresh
 * GoldBoosts buttons at once, together with any parent ShopButtonBanner.
 */
using MelriLor.Core;
using MelriLor.Store;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(DCToggle))]
public class HUDButtonReadyState : MonoBehaviour
{
	private const float WaitTime = 0.5f;

	public enum ReadyTypes
	{
		AdBoost,
		RoomUpgrades,
		Mutants,
		GoldBoosts,
	}

	public ReadyTypes ReadyType;

	private DCToggle m_button;
	private float m_timer;

    private void Awake()
    {
        StoreManager.SaleEnabled += OnSaleStatusChanged;
        StoreManager.SaleDisabled += OnSaleStatusChanged;
    }

    private void OnDestroy()
    {
        StoreManager.SaleEnabled -= OnSaleStatusChanged;
        StoreManager.SaleDisabled -= OnSaleStatusChanged;

        if (UpgradesManager.Instance != null)
        {
            UpgradesManager.Instance.OnUpgradePurchased -= OnUpgradePurchased;
        }
    }

    private void Start()
    {
		m_button = GetComponent<DCToggle>();
        UpgradesManager.Instance.OnUpgradePurchased += OnUpgradePurchased;
	}

    private void OnUpgradePurchased(IListItem upgrade)
    {
        // The timer is never negative, so adding WaitTime brings it to at least 0.5 and the next
        // Update refreshes without waiting.
        m_timer += WaitTime;
    }

    void OnSaleStatusChanged(SaleInformation info)
    {
        if (ReadyType == ReadyTypes.GoldBoosts)
        {
            Refresh();

            ShopButtonBanner banner = GetComponentInParent<ShopButtonBanner>();
            if (banner != null)
            {
                banner.Refresh(info);
            }
        }
    }

    void Update()
	{
		m_timer += Time.deltaTime;
		if (m_timer < WaitTime)
		{
			return;
		}

		m_timer = 0;

        Refresh();
	}

	private void Refresh()
	{
		// Starting from the current value means a type outside the switch keeps its existing
		// state.
		bool isReady = m_button.ReadyEnabled;

		switch (ReadyType)
		{
			case ReadyTypes.AdBoost:
                // The ad boost is ready only when no boost multiplier is active (it equals 1) and
                // a video is available.
                isReady = (AdBoostManager.Instance.CurrentMultiplier == 1) && SingletonInstance<AdvertisingManager>.Instance.VideoAvailable;
				break;

			case ReadyTypes.RoomUpgrades:
				isReady = IsAnyPurchasable(UpgradesManager.Instance.listController.ListItems, ClickerGameController.Instance.CurrentCashTotal);
				break;

			case ReadyTypes.Mutants:
				InvestorManager manager = InvestorManager.Instance;
				// A doomsday is ready when the gain is at least 1 and at least 25% of the current
				// total. With 0 mutants a gain of 1 qualifies; with 40 mutants the gain must reach
				// 10.
				isReady = ((manager.InvestorsGainedOnRestart >= 1) && (manager.InvestorsGainedOnRestart >= manager.CurrentInvestorTotal * 0.25f));
				isReady |= IsAnyInvestorPurchasable(manager.listController.Items, manager.CurrentInvestorTotal);
				break;

			case ReadyTypes.GoldBoosts:
				isReady = IsAnyPurchasable(ShopManager.Instance.listController.Items, ClickerGameController.Instance.CurrentGoldTotal);
                isReady |= (StoreManager.Instance.ActiveSales.Count > 0);
                break;

			default:
				break;
		}

		m_button.ReadyEnabled = isReady;
	}

	private bool IsAnyPurchasable(List<DCListItem> items, double currency)
	{
		if (items == null || items.Count == 0)
		{
			return false;
		}

		foreach (DCListItem item in items)
		{
			if (!item.IsPurchased && item.Price <= currency)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// This overload refreshes each BoostShopItem's cost before comparing, so stale prices are not
	/// used.
	/// </summary>
	private bool IsAnyPurchasable(List<IListItem> items, double currency)
	{
		if (items == null || items.Count == 0)
		{
			return false;
		}

		foreach (IListItem item in items)
		{
			BoostShopItem cashBoost = item as BoostShopItem;
			if (cashBoost != null)
			{
				cashBoost.RefreshCost();
			}

			if (!item.IsPurchased && item.Price <= currency)
			{
				return true;
			}
		}

		return false;
	}

	private bool IsAnyInvestorPurchasable(List<IListItem> items, double currency)
	{
		if (items == null || items.Count == 0)
		{
			return false;
		}

		foreach(IListItem item in items)
		{
			// This is a hard cast, so every item must be a DCInvestorObjectController. Both the
			// locked price and the price must be within the currency.
			DCInvestorObjectController listItem = (DCInvestorObjectController)item;
			if (!listItem.IsPurchased && listItem.LockedPrice <= currency && listItem.Price <= currency)
			{
				return true;
			}
		}

		return false;
	}
}
