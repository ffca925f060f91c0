using System;
using System.Collections.Generic;

/// <summary>
/// The data of one upgrade, perk or shop item, from a config row:
/// ObjectId, Game (topic), Type (upgrade type), Amount (reward), Cost, CashType, LockedPrice, Image.
/// Only the purchase is saved, keyed by the item's index.
/// </summary>
public class DCListItem : IListItem
{
	public string ObjectId { get; private set; }
	public ClickerConstants.TopicType ItemTopic { get; private set; }
	public ClickerConstants.UpgradeType UpgradeType { get; private set; }
	public ClickerConstants.CashType CashType { get; private set; }
	public double Reward { get; private set; }
	public double Price { get; set; }
	/// <summary>
	/// The balance the item's currency must reach before it can be bought.
	/// </summary>
	public double LockedPrice { get; private set; }
	public string Image { get; private set; }
	public bool IsPurchased { get; set; }
	public int Index { get; set; }

	public void SetData(Dictionary<string, object> data)
	{
		if (data == null)
		{
			return;
		}

		object value;
		if (data.TryGetValue("ObjectId", out value))
		{
			ObjectId = value.ToString();
		}
		if (data.TryGetValue("Game", out value))
		{
			ItemTopic = (ClickerConstants.TopicType)Enum.Parse(typeof(ClickerConstants.TopicType), value.ToString());
		}
		if (data.TryGetValue("Type", out value))
		{
			UpgradeType = (ClickerConstants.UpgradeType)Enum.Parse(typeof(ClickerConstants.UpgradeType), value.ToString());
		}
		if (data.TryGetValue("CashType", out value))
		{
			CashType = (ClickerConstants.CashType)Enum.Parse(typeof(ClickerConstants.CashType), value.ToString());
		}
		if (data.TryGetValue("Amount", out value))
		{
			Reward = JSONTools.ReadDouble(value);
		}
		if (data.TryGetValue("Cost", out value))
		{
			Price = JSONTools.ReadDouble(value);
		}
		if (data.TryGetValue("LockedPrice", out value))
		{
			LockedPrice = JSONTools.ReadDouble(value);
		}
		if (data.TryGetValue("Image", out value))
		{
			Image = value.ToString();
		}
	}

	public void ToDictionary(Dictionary<string, object> data)
	{
		Dictionary<string, object> item = new Dictionary<string, object>();
		item.Add("IsPurchased", IsPurchased);
		data.Add(Index.ToString(), item);
	}

	public void FromDictionary(Dictionary<string, object> data)
	{
		object value;
		if (data != null && data.TryGetValue("IsPurchased", out value))
		{
			IsPurchased = Convert.ToBoolean(value);
		}
	}
}
