/*
 * Holds one list item's data behind the IListItem properties, plus an ObjectId. SetData reads the
 * id and parses the "Game" string into a topic value. The purchased flag is saved into and
 * restored from a nested entry keyed by ObjectId, and ResetData clears it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CasinoObjectController : MonoBehaviour, IListItem {

    #region IListItem implementation

    private string _itemName;
    public string ItemName
    {
        get
        {
            return _itemName;
        }
        set
        {
            _itemName = value;
        }
    }

    private ClickerConstants.TopicType _itemTopic;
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

    private ClickerConstants.UpgradeType _upgradeType;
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
    private ClickerConstants.CashType _cashType;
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
        get
        {
            return _isPurchased;
        }
        set
        {
            _isPurchased = value;
        }
    }

    #endregion

    public string ObjectId { get; set; }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void SetData(Dictionary<string, object> data)
    {
        if(data != null)
        {
            // A key that is missing leaves the current value in place.
            if(data.ContainsKey("ObjectId"))
            {
                ObjectId = data["ObjectId"].ToString();
            }
            if(data.ContainsKey("Game"))
            {
                string game = data["Game"].ToString();
                // Enum.Parse matches names case-sensitively here and throws if the string names no
                // TopicType member.
                _itemTopic = (ClickerConstants.TopicType)Enum.Parse(typeof(ClickerConstants.TopicType), game);
            }
        }
    }

    public void ResetData()
    {
        // Only the purchased flag is reset; the id, topic, price and reward keep their values.
        IsPurchased = false;
    }

    public void ToDictionary(Dictionary<string,object> data)
    {
        Dictionary<string,object> entry = new Dictionary<string, object>();
        entry.Add("IsPurchased", IsPurchased);
        // Dictionary.Add throws if ObjectId is already a key or is null, so each object needs its
        // own non-null id.
        data.Add(ObjectId, entry);
    }

    /// <summary>
    /// Expects the nested entry that ToDictionary wrote, not the outer dictionary; if "IsPurchased"
    /// is absent the flag keeps its value.
    /// </summary>
    public void FromDictionary(Dictionary<string,object> data)
    {
        object outData = null;
        if(data.TryGetValue("IsPurchased", out outData))
        {
            IsPurchased = Convert.ToBoolean(outData);
        }
    }
}
