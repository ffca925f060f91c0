using System.Collections.Generic;

/// <summary>
/// A purchasable entry of a list (room, upgrade, perk, shop item), set from a config row.
/// </summary>
public interface IListItem
{
	ClickerConstants.TopicType ItemTopic { get; }
	ClickerConstants.UpgradeType UpgradeType { get; }
	double Reward { get; }
	double Price { get; }
	bool IsPurchased { get; }

	void SetData(Dictionary<string, object> data);
}
