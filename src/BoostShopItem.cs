/*
 * Shop entry for one boost type that hands purchases to the enclosing BoostStoreController.
 * Purchase passes the item itself, its Cost and its sibling index to the store method that matches
 * Type. RefreshCost runs on enable and fills Cost, the labels and the inherited Price for the coin
 * cloner only. Gold is taken by AttemptPurchase from Price.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor;
using System;

public class BoostShopItem : DCListObjectController
{
    public enum ItemType
    {
        CoinCloner,
        MultiMutants,
        DaySkip,
        BoosterBooster
    }

    public string Name;
    public ItemType Type;

    //Internal
    [HideInInspector]
    public int Cost = 0;

    /// <summary>
    /// Write-only; puts the same string on every label in CostLabels and does nothing when the
    /// array is null.
    /// </summary>
    public string CostText
    {
        set
        {
            if (CostLabels != null)
            {
                for (int i = 0; i < CostLabels.Length; ++i)
                {
                    CostLabels[i].text = value;
                }
            }
        }
    }

    // Use this for initialization
    void OnEnable()
    {
        RefreshCost();
    }

    public void Purchase()
    {
        // The item must sit under a BoostStoreController, because the result is used without a
        // null check.
        BoostStoreController controller = GetComponentInParent<BoostStoreController>();
        switch (Type)
        {
            case ItemType.CoinCloner:
                controller.PurchaseCoinCloner(this, Cost, transform.GetSiblingIndex());
                // Only the coin cloner re-reads its cost after buying, so its label shows the next
                // price.
                RefreshCost();
                break;
            case ItemType.MultiMutants:
                controller.PurchaseMultiMutants(this, Cost, transform.GetSiblingIndex());
                break;
            case ItemType.DaySkip:
                controller.PurchaseDaySkip(this, Cost, transform.GetSiblingIndex());
                break;
            case ItemType.BoosterBooster:
                controller.PurchaseBoosterBooster(this, Cost, transform.GetSiblingIndex());
                break;
            default:
                break;
        }
    }

    public void RefreshCost()
    {
        switch (Type)
        {
            case ItemType.CoinCloner:
                {
                    Cost = ShopManager.Instance.GetCoinClonerCost();
                    // "N0" adds group separators and no decimals; for example, 12500 becomes
                    // "12,500" in an English culture.
                    CostText = Cost.ToString("N0");
                    Price = Cost;
                }
                break;
            default:
                break;
        }
    }

    public override bool AttemptPurchase()
    {
        // Returns whatever RemoveGold reports for taking Price gold.
        return ClickerGameController.Instance.RemoveGold(Price);
    }

    public override bool UpdatePurchaseable()
    {
        return false;
    }

    protected override void ApplyUpgrade()
    {
    }

    protected override void LoadImage(Dictionary<string, object> data)
    {

    }

    protected override void LoadImage(DCListItem data)
    {
    }

    public override void ToDictionary(Dictionary<string, object> data)
    {
    }

    public override void FromDictionary(Dictionary<string, object> data)
    {
    }
}
