/*
 * Drives one shop list cell. SetData fills it from a server row, it exposes a localized name and
 * description, and on every frame it compares the player's money or gold with the price to update
 * IsPurchaseable. OnPurchase, when the item is affordable, picks one of four offers by ObjectId
 * and opens a yes/no PopupDialog. On confirmation the callback applies the effect, and then
 * PurchaseReceipt takes the price from the matching currency and reports the cell's list position
 * to analytics. Nothing is charged until the player confirms, and any other ObjectId only logs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ShopObjectController : MonoBehaviour, IListItem
{
    // IListItem implementation
    private ItemListController _listController;
    private bool _isPurchaseable;
    /// <summary>
    /// ShowPurchaseableImage runs only when the value changes, so the per-frame assignment from
    /// Update does not call it repeatedly; the first false assignment does not call it either.
    /// </summary>
    public bool IsPurchaseable 
    {
        get 
        { 
            return _isPurchaseable; 
        }
        set 
        {
            bool changed = value != _isPurchaseable;
            if (changed)
            {
                ShowPurchaseableImage(value);
            }

            _isPurchaseable = value;
        }
    }

    public string ObjectId { get; set; }

    private string _itemName;
    public string ItemName
    {
        get
        {
            // The key is ObjectId plus "_Name", for example "TimeWarp7_Name", so ObjectId needs to
            // be set first; a null ObjectId yields just "_Name".
            return LocalizationManager.Instance.GetLocalizedText(ObjectId + "_Name", _itemName);
        }
        set
        {
            _itemName = value;
        }
    }

    private string _description;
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

    private ClickerConstants.TopicType _itemTopic;
    public ClickerConstants.TopicType ItemTopic
    {
        get { return _itemTopic; }
        set { _itemTopic = value; }
    }

    private ClickerConstants.UpgradeType _upgradeType;
    public ClickerConstants.UpgradeType UpgradeType
    {
        get { return _upgradeType; }
        set { _upgradeType = value; }
    }

    private ClickerConstants.CashType _cashType;
    public ClickerConstants.CashType CashType
    {
        get { return _cashType; }
        set { _cashType = value; }
    }

    private double _reward;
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

    private double _price;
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

    private bool _isPurchased;
    public bool IsPurchased 
    {
        get { return _isPurchased; } 
        set { _isPurchased = value; } 
    }

    /// <summary>
    /// Keys that are absent leave earlier values in place, and the name and description are not set
    /// here. Enum.Parse is case-sensitive in this form and throws an ArgumentException for a name
    /// that is not in the enum, so "Game", "Type" and "CashType" must match enum member names
    /// exactly.
    /// </summary>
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
                string itemTopic = data["Game"].ToString();
                _itemTopic = (ClickerConstants.TopicType)Enum.Parse(typeof(ClickerConstants.TopicType), itemTopic);
            }

            if (data.ContainsKey("Type"))
            {
                string upgradeType = data["Type"].ToString();
                _upgradeType = (ClickerConstants.UpgradeType)Enum.Parse(typeof(ClickerConstants.UpgradeType), upgradeType);
            }

            // Amount fills the reward and Cost fills the price that Update and PurchaseReceipt
            // compare and charge.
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
                string cashType = data["CashType"].ToString();
                _cashType = (ClickerConstants.CashType)Enum.Parse(typeof(ClickerConstants.CashType), cashType);
            }
        }
    }

    public void ResetData() {}

    /// <summary>
    /// The entry is keyed by ObjectId with an empty dictionary as its value. Dictionary.Add throws
    /// if that key is already present and throws ArgumentNullException if ObjectId is null.
    /// </summary>
    public void ToDictionary(Dictionary<string, object> data) 
    {
        var currentPurchaseTag = new Dictionary<string, object>
        {
            
        };
        
        data.Add(this.ObjectId, currentPurchaseTag);
    }

    public void FromDictionary(Dictionary<string, object> data) 
    {
        
    }

    // Use this for initialization
    void Start () 
    {
	
	}
	
    // Update is called once per frame
    void Update () 
    {
        // The comparison uses >=, so a balance exactly equal to the price counts as affordable. A
        // cash type other than Money or Gold leaves IsPurchaseable unchanged.
        if (_cashType == ClickerConstants.CashType.Money)
        {
            IsPurchaseable = ClickerGameController.Instance.CurrentCashTotal >= _price;
        }

        if (_cashType == ClickerConstants.CashType.Gold)
        {
            IsPurchaseable = ClickerGameController.Instance.CurrentGoldTotal >= _price;
        }
    }   

    public void OnPurchase()
    {
        // This uses the value computed in the most recent Update.
        if (!IsPurchaseable)
        {
            MelriLor.Core.Log.Debug("Can't purchase: " + _itemName);
            return;
        }

        MelriLor.Core.Log.Debug("Purchasing " + _itemName);
        
        // perform purchase
        ClickerGameController cgc = ClickerGameController.Instance;

        if (ObjectId.Equals("InvestorClaim"))
        {            
            // The callback captures this local, so the amount shown in the dialog is the same one
            // passed to the animation on confirmation.
            double investorsGained = InvestorManager.Instance.InvestorsGainedOnRestart;
            
            string title =          LocalizationManager.Instance.GetLocalizedText("Dialog_Shares_Claimed_Title", "Claim Shares");
            string message = 		LocalizationManager.Instance.GetLocalizedText("Dialog_Do_You_Want", "Are you sure you want to purchase");
            string message2 =		LocalizationManager.Instance.GetLocalizedText("Dialog_Shares_Claimed_Description", "{0} shares without resetting?");
            message2 = String.Format(message2, ClickerHelpers.PrettyPrintDouble(investorsGained, 2, false).ToString());

            // Passing false hides the girl image, and buyUpgrade replaces the default Yes sound
            // for this dialog.
            PopupDialog.Instance.ShowYesNoDialog(title, message, message2, delegate {
				ShopManager.Instance.StartSharesAnimation(investorsGained);
                cgc.InvestorsClaimed();
                PurchaseReceipt();
            }, false, ClickerSound.buyUpgrade);
        } 
        else if (ObjectId.Equals("TimeWarp7"))
        {
            // 60 * 60 * 24 * 7 = 604800, the number of seconds in seven days.
            double earnings = cgc.EarningsInTimePeriod(60 * 60 * 24 * 7);
            
            string message = 		LocalizationManager.Instance.GetLocalizedText("Dialog_Do_You_Want", "Are you sure you want to purchase");
            string title =		    LocalizationManager.Instance.GetLocalizedText("Dialog_7_Day_Skip_Title", "7 Day Skip");
            string message2 =		LocalizationManager.Instance.GetLocalizedText("Dialog_7_Day_Skip_Description", "7 day skip and earn ${0}?");
            message2 = String.Format(message2, ClickerHelpers.PrettyPrintDouble(earnings, 2, false).ToString());

			PopupDialog.Instance.ShowYesNoDialog(title, message, message2, 
            delegate {
                cgc.AddCash(earnings, false);
                ShopManager.Instance.StartDaySkipAnimation(earnings);
                PurchaseReceipt();
            }, false, ClickerSound.buyUpgrade);
        } 
        else if( ObjectId.Equals("Multiplier3x") ) 
        {
            string message = 		LocalizationManager.Instance.GetLocalizedText("Dialog_Do_You_Want", "Are you sure you want to purchase");
            string title = 		    LocalizationManager.Instance.GetLocalizedText("Dialog_Multiplier_Title", "Multiplier");
            string message2 = 		LocalizationManager.Instance.GetLocalizedText("Dialog_Multiplier_Description", "+3x profit Multiplier?");

			PopupDialog.Instance.ShowYesNoDialog(title, message, message2, 
            delegate {
                ShopManager.Instance.MultiplierPurchased();
                ShopManager.Instance.StartMultiplierAnimation();
                PurchaseReceipt();
            }, false, ClickerSound.buyUpgrade);
        }
        else if (ObjectId.Equals("Wheel4x"))
        {
            string message = 		LocalizationManager.Instance.GetLocalizedText("Dialog_Do_You_Want", "Are you sure you want to purchase");
            string title = 		    LocalizationManager.Instance.GetLocalizedText("Dialog_Wheel4x_Title", "4x Wheel");
            string message2 = 		LocalizationManager.Instance.GetLocalizedText("Dialog_Wheel4x_Description", "improved wheel mulitpliers?");

            PopupDialog.Instance.ShowYesNoDialog(title, message, message2, 
            delegate {
                ClickerGameController.Instance.HasBought4xWheel = true;
                ShopManager.Instance.StartWheelAnimation();
                PurchaseReceipt();
            }, false, ClickerSound.buyUpgrade);
        }
    }

    /// <summary>
    /// Charges whichever currency matches _cashType; any other cash type removes nothing but still
    /// reports to analytics.
    /// </summary>
    private void PurchaseReceipt()
    {
        ClickerGameController cgc = ClickerGameController.Instance;
        
        if (_cashType == ClickerConstants.CashType.Money)
        {
            cgc.RemoveCash(_price);
        }
        
        if (_cashType == ClickerConstants.CashType.Gold)
        {
            cgc.RemoveGold(_price);
        }

        // find the index in the list so we can send to analytics, for us offset by 1 so we can compare with Gold purchases
        ItemListController controller = ShopManager.Instance.listController;
        // For example, the third cell (index 2) reports 3; a cell not found in Items gets -1 and
        // is not reported.
        if( controller != null && controller.Items != null ) {
            int index = ShopManager.Instance.listController.Items.IndexOf(this);
            if( index >= 0 )
                ClickerAnalytics.Instance.ReportGoldShopPurchase(index+1);
        }
    }

    void ShowPurchaseableImage(bool show) {
    }

}
