/*
 * A single upgrade cell that loads its name, price, reward and types from a config dictionary. It
 * shows itself only while unpurchased and allowed by CanBeShown. Each frame it compares the
 * player's cash with Price to set IsPurchaseable. A purchase takes the cash in OnPurchaseCell and
 * plays a remove animation; OnRemoveAnimationComplete then marks it purchased, updates the grid,
 * notifies UpgradesManager and saves. Purchase state is saved and restored per ObjectId.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradesObjectController : MonoBehaviour, IListItem
{
    ItemListController _ilController = null;
    bool _isPurchaseable = false;
    string _itemName;
    string _description;
    ClickerConstants.TopicType _itemTopic;
    ClickerConstants.UpgradeType _upgradeType;
    ClickerConstants.CashType _cashType;
    double _reward = 0;
    double _price = 0;
    bool _isPurchased = false;
    bool _canBeShown = false;
    /// <summary>
    /// Set while the remove animation runs, so repeat taps can't charge twice.
    /// </summary>
    bool _isRemoving = false;
    public string ObjectId { get; set; }
    public bool IsPurchaseable
    {
        get
        {
            return _isPurchaseable;
        }
        set
        {
            if (value != _isPurchaseable)
            {
                ShowPurchaseableImage(value);
            }
            _isPurchaseable = value;
        }
    }
    public string ItemName
    {
        get
        {
            // Looks up ObjectId plus _Name, falling back to the config value.
            return LocalizationManager.Instance.GetLocalizedText(ObjectId + "_Name", _itemName);
        }
        set
        {
            _itemName = value;
        }
    }
    public string Description
    {
        get
        {
            return LocalizationManager.Instance.GetLocalizedText(ObjectId + "_Description", _description);
        }
        set
        {
            _description = value;
        }
    }
    public ClickerConstants.TopicType ItemTopic
    {
        get
        {
            return _itemTopic;
        }
        set
        {
            _itemTopic = value;
        }
    }
    public ClickerConstants.UpgradeType UpgradeType
    {
        get
        {
            return _upgradeType;
        }
        set
        {
            _upgradeType = value;
        }
    }
    public ClickerConstants.CashType CashType
    {
        get
        {
            return _cashType;
        }
        set
        {
            _cashType = value;
        }
    }
    public double Reward
    {
        get
        {
            return _reward;
        }
        set
        {
            _reward = value;
        }
    }
    public double Price
    {
        get
        {
            return _price;
        }
        set
        {
            _price = value;
        }
    }
    public bool IsPurchased
    {
        get
        {
            return _isPurchased;
        }
        set
        {
            // Setting it true deactivates the GameObject, which also stops its Update from polling
            // cash.
            _isPurchased = value;
            SetCellActivity();
        }
    }
    public bool CanBeShown
    {
        get
        {
            return _canBeShown;
        }
        set
        {
            _canBeShown = value;
            SetCellActivity();
        }
    }
    
    public void SetData(Dictionary<string, object> data)
    {
        if (data != null)
        {
            if (data.ContainsKey("ObjectId"))
            {
                ObjectId = data["ObjectId"].ToString();
            }
            if (data.ContainsKey("Game"))
            {
                string val = data["Game"].ToString();
                // Enum.Parse throws when the string names no member of the enum.
                _itemTopic = (ClickerConstants.TopicType)System.Enum.Parse(typeof(ClickerConstants.TopicType), val);
            }
            if (data.ContainsKey("Type"))
            {
                _upgradeType = (ClickerConstants.UpgradeType)System.Enum.Parse(typeof(ClickerConstants.UpgradeType), data["Type"].ToString());
            }
            if (data.ContainsKey("Amount"))
            {
                _reward = JSONTools.ReadDouble(data["Amount"]);
            }
            if (data.ContainsKey("Cost"))
            {
              _price = JSONTools.ReadDouble(data["Cost"]);
            }
            if (data.ContainsKey("CashType"))
            {
                string val = data["CashType"].ToString();
                _cashType = (ClickerConstants.CashType)System.Enum.Parse(typeof(ClickerConstants.CashType), val);
            }
        }
    }
    public void ResetData()
    {
        // Shows the cell again if CanBeShown is still true.
        IsPurchased = false;
    }

    void Start()
    {
        // Expects the ItemListController two levels up in the hierarchy.
        _ilController = transform.parent.parent.GetComponent<ItemListController>();
        SetCellActivity();
    }

    void Update()
    {
        // Compares against the running cash total each frame; the setter reacts only when the
        // result changes.
        IsPurchaseable = ClickerGameController.Instance.CurrentCashTotal >= Price;
    }

    public void ToDictionary(Dictionary<string, object> data)
    {
        var dic = new Dictionary<string, object>();
        dic.Add("IsPurchased", IsPurchased);
        // Dictionary.Add throws if two cells share an ObjectId.
        data.Add(ObjectId, dic);
    }
    public void FromDictionary(Dictionary<string, object> data)
    {
        object temp = null;
        if (data.TryGetValue("IsPurchased", out temp))
        {
            IsPurchased = System.Convert.ToBoolean(temp);
            if (IsPurchased)
            {
                // Replayed as pre-purchased, so the effects apply without analytics.
                UpgradesManager.Instance.UpgradePurchased(this, true);
            }
        }
    }

    void ShowPurchaseableImage(bool show)
    {

    }

    public void OnPurchaseCell()
    {
        // The cash is taken at once; the purchase state is set only when the animation completes.
        if (!_isRemoving && ClickerGameController.Instance.RemoveCash(_price))
        {
            SoundManager.Instance.PlaySoundType(ClickerSound.buyUpgrade, 0.15f);
            Animator anim = GetComponent<Animator>();
            if (anim != null)
            {
                anim.SetTrigger("Remove");
                _isRemoving = true;
            }
        }
    }
    void SetCellActivity()
    {
        // Visible only when not purchased and CanBeShown; called from both setters and from Start.
        bool show = _isPurchased == false && CanBeShown == true;
        gameObject.SetActive(show);
    }

    public bool IsAvailableForPurchase()
    {
        return ClickerGameController.Instance.CurrentCashTotal >= Price && IsPurchased == false;
    }

    /// <summary>
    /// Finishes the purchase: setting IsPurchased hides the cell before the grid is rebuilt, and
    /// then the manager is notified and a save is written.
    /// </summary>
    public void OnRemoveAnimationComplete()
    {
        _isRemoving = false;
        IsPurchased = true;
        if(_ilController != null)
        {
            _ilController.UpdateGrid(false);
        }
        UpgradesManager.Instance.UpgradePurchased(this);
        ClickerGameController.Instance.SaveableActions++;
        ClickerGameController.Instance.SaveData(false);
    }
}
