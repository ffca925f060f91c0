/*
 * Holds the regular upgrade list built from config data and keeps it in step with the cells shown
 * by listController. Setup creates one DCListItem per entry. FromDictionary restores purchase
 * flags from a save, replays purchased upgrades as pre-purchased, and then refills the visible
 * cells with the remaining unpurchased ones; ToDictionary writes the save. Single and bulk
 * purchases both go through UpgradePurchased, which notifies the game controller and listeners and
 * reports analytics.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class UpgradesManager : MonoBehaviour
{
	private static UpgradesManager _instance = null;
	public static UpgradesManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<UpgradesManager>();
			}

			return _instance;
		}
	}
	
    /// <summary>
    /// Raised after the game controller has handled a purchase, including pre-purchased replays
    /// from a save.
    /// </summary>
    public System.Action<IListItem> OnUpgradePurchased = null;
    public DCListController listController = null;
    public int cellAmountToShow = 15;

    /// <summary>
    /// An empty or null list counts as not all purchased.
    /// </summary>
    public bool HasPurchasedAllUpgrades
    {
        get
        {
            if (m_upgrades != null && m_upgrades.Count > 0)
            {
                int count = m_upgrades.Count;
                for (int i = 0; i < count; i++)
                {
                    if (!m_upgrades[i].IsPurchased)
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }
    }

    private List<DCListItem> m_upgrades = new List<DCListItem>();

    /// <summary>
    /// Each list item adds its own entry to one shared dictionary, which is stored under
    /// RegularUpgrades.
    /// </summary>
    public Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        if (listController != null && listController.Items != null)
        {
            List<DCListItem> items = listController.ListItems;
            Dictionary<string, object> upgradesData = new Dictionary<string, object>();
            for (int i = 0; i < items.Count; i++)
            {
                items[i].ToDictionary(upgradesData);
            }

            dic.Add("RegularUpgrades", upgradesData);
        }
        return dic;
    }
    public void FromDictionary(Dictionary<string, object> data)
    {
        object temp = null;
        if (data.TryGetValue("RegularUpgrades", out temp))
        {
            Dictionary<string, object> upgradesData = temp as Dictionary<string, object>;
            // Entries are copied to a list so they can be matched to m_upgrades by position, not
            // by key; the saved order must line up with the upgrade order from Setup.
            List<KeyValuePair<string, object>> itemPairs = new List<KeyValuePair<string, object>>(upgradesData.Count);
            foreach (var item in upgradesData)
            {
                itemPairs.Add(item);
            }

            for (int i = 0; i < itemPairs.Count; i++)
            {
                m_upgrades[i].FromDictionary(itemPairs[i].Value as Dictionary<string, object>);
                if (m_upgrades[i].IsPurchased)
                {
                    // prePurchased skips analytics for upgrades restored from a save.
                    UpgradePurchased(m_upgrades[i], true);
                }
            }

            // activate the upgrades respectively
            int itemIndex = 0;
            // itemIndex is shared across cells, so each unpurchased upgrade goes to at most one
            // cell. Example: with upgrades purchased, open, purchased, open, open and two cells,
            // cell 0 gets index 1, cell 1 gets index 3, and CurrentIndex ends at 4. A cell left
            // without an upgrade stays hidden.
            for (int i = 0; i < listController.Items.Count; i++) {
                ((DCListObjectController)listController.Items [i]).Hide();
                for (; itemIndex < m_upgrades.Count; itemIndex++) {
                    if (m_upgrades [itemIndex].IsPurchased)
                        continue;

                    ((DCListObjectController)listController.Items [i]).SetData (m_upgrades [itemIndex]);
                    // Incremented here because break skips the for-loop's own increment.
                    itemIndex++;
                    break;
                }
            }

            listController.CurrentIndex = itemIndex;
            SetCellsToShow();
        }
    }
    /// <summary>
    /// Index is the upgrade's position in data; Setup adds to m_upgrades without clearing it.
    /// </summary>
    public void Setup(List<object> data)
    {
        if (listController != null && data != null)
        {
            for (int i = 0; i < data.Count; i++)
            {
				Dictionary<string, object> item = data[i] as Dictionary<string, object>;
                DCListItem itemData = new DCListItem();
                itemData.SetData(item);
                itemData.Index = i;
                m_upgrades.Add(itemData);
            }
            listController.SetupListCells(m_upgrades);
            SetCellsToShow();
        }
    }
    /// <summary>
    /// Goes through the list in order and buys each unpurchased upgrade that RemoveCash accepts, so
    /// a later, cheaper upgrade can still be bought after a pricier one fails. Example: with 100
    /// cash and prices 80, 50 and 15, the 80 and 15 upgrades are bought.
    /// </summary>
    public void PurchaseAllAvailableUpgrades()
    {
        bool anyPurchased = false;
        if (m_upgrades != null)
        {
            for (int i = 0; i < m_upgrades.Count; i++)
            {
                if (m_upgrades[i].IsPurchased) continue;
                if (ClickerGameController.Instance.RemoveCash(m_upgrades[i].Price))
                {
                    anyPurchased = true;
                    m_upgrades[i].IsPurchased = true;
                    Instance.UpgradePurchased(m_upgrades[i]);
                }
            }
        }
        // The sound, save and refresh happen once per batch, not once per upgrade.
        if (anyPurchased)
        {
            SoundManager.Instance.PlaySoundType(ClickerSound.buyUpgrade, 0.15f);
            ClickerGameController.Instance.SaveableActions++;
            ClickerGameController.Instance.SaveData(false);
            Refresh();
        }
    }
    public void Reset()
    {
        if (listController != null)
        {
            listController.ResetListCells(false);
        }
    }
    public void Refresh()
    {
        if (listController != null)
        {
            listController.Refresh();
        }
    }

    /// <summary>
    /// The game controller is told first, then the listeners. Analytics are reported only for live
    /// purchases of an upgrade found among the list cells. The report uses the UpgradeIndex when
    /// the upgrade is a DCListObjectController, and otherwise its one-based cell position.
    /// </summary>
    public void UpgradePurchased(IListItem upgrade, bool prePurchased = false)
    {
        int realUpgradeIndex = -1;
        if (upgrade is DCListObjectController)
        {
            realUpgradeIndex = (upgrade as DCListObjectController).UpgradeIndex;
        }
        ClickerGameController.Instance.UpgradePurchased(upgrade, prePurchased);
        if (OnUpgradePurchased != null)
        {
            OnUpgradePurchased(upgrade);
        }
        if (!prePurchased && listController != null && listController.Items != null)
        {
            int indexOf = listController.Items.IndexOf(upgrade);
            if (indexOf >= 0)
            {
                if (realUpgradeIndex != -1)
                {
                    // we want the real (real real at least) value to pass along
                    ClickerAnalytics.Instance.ReportUpgradeShopPurchase(realUpgradeIndex);
                }
                else
                {
                    ClickerAnalytics.Instance.ReportUpgradeShopPurchase(indexOf + 1);
                }
            }
        }
    }
    /// <summary>
    /// Marks up to cellAmountToShow unpurchased cells as showable in list order and hides the rest.
    /// Example: with 15 allowed and 20 unpurchased cells, the first 15 show; purchased cells always
    /// hide.
    /// </summary>
    public void SetCellsToShow()
    {
        if (listController != null && listController.Items != null)
        {
            int numItemsToShow = cellAmountToShow;
            var items = listController.Items;
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i] is DCListObjectController)
                    {
                        DCListObjectController controller = items[i] as DCListObjectController;
                        if (!controller.IsPurchased && numItemsToShow > 0)
                        {
                            controller.CanBeShown = true;
                            numItemsToShow--;
                        }
                        else
                        {
                            controller.CanBeShown = false;
                        }
                    }
                }
            }
        }
    }
}
