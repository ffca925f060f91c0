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
	
    public System.Action<IListItem> OnUpgradePurchased = null;
    public DCListController listController = null;
    public int cellAmountToShow = 15;

    public bool HasPurchasedAllUpgrades
    {
        get
        {
            if (m_investments != null && m_investments.Count > 0)
            {
                int count = m_investments.Count;
                for (int i = 0; i < count; i++)
                {
                    if (!m_investments[i].IsPurchased)
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }
    }

    private List<DCListItem> m_investments = new List<DCListItem>();

    public Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        if (listController != null && listController.Items != null)
        {
            List<DCListItem> items = listController.ListItems;
            Dictionary<string, object> list = new Dictionary<string, object>();
            for (int i = 0; i < items.Count; i++)
            {
                items[i].ToDictionary(list);
            }

            dic.Add("RegularUpgrades", list);
        }
        return dic;
    }
    public void FromDictionary(Dictionary<string, object> data)
    {
        object temp = null;
        if (data.TryGetValue("RegularUpgrades", out temp))
        {
            Dictionary<string, object> list = temp as Dictionary<string, object>;
            List<KeyValuePair<string, object>> k = new List<KeyValuePair<string, object>>(list.Count);
            foreach (var item in list)
            {
                k.Add(item);
            }

            for (int i = 0; i < k.Count; i++)
            {
                m_investments[i].FromDictionary(k[i].Value as Dictionary<string, object>);
                if (m_investments[i].IsPurchased)
                {
                    UpgradePurchased(m_investments[i], true);
                }
            }

            // activate the upgrades respectively
            int page = 0;
            for (int i = 0; i < listController.Items.Count; i++) {
                ((DCListObjectController)listController.Items [i]).Hide();
                for (; page < m_investments.Count; page++) {
                    if (m_investments [page].IsPurchased)
                        continue;

                    ((DCListObjectController)listController.Items [i]).SetData (m_investments [page]);
                    page++;
                    break;
                }
            }

            listController.CurrentIndex = page;
            SetCellsToShow();
        }
    }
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
                m_investments.Add(itemData);
            }
            listController.SetupListCells(m_investments);
            SetCellsToShow();
        }
    }
    public void PurchaseAllAvailableUpgrades()
    {
        bool anyPurchased = false;
        if (m_investments != null)
        {
            for (int i = 0; i < m_investments.Count; i++)
            {
                if (m_investments[i].IsPurchased) continue;
                if (ClickerGameController.Instance.RemoveCash(m_investments[i].Price))
                {
                    anyPurchased = true;
                    m_investments[i].IsPurchased = true;
                    Instance.UpgradePurchased(m_investments[i]);
                }
            }
        }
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
    public void SetCellsToShow()
    {
        if (listController != null && listController.Items != null)
        {
            int maxP = cellAmountToShow;
            var items = listController.Items;
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i] is DCListObjectController)
                    {
                        DCListObjectController controller = items[i] as DCListObjectController;
                        if (!controller.IsPurchased && maxP > 0)
                        {
                            controller.CanBeShown = true;
                            maxP--;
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
