/*
 * Four inspector flags map each rarity to shown or hidden; IsActive picks the flag for a rarity
 * and treats any other value as hidden.
 */
using System;
using UnityEngine;

[Serializable]
public class RoomRarityToggles
{
	public bool ActiveOnBronze;
	public bool ActiveOnSilver;
	public bool ActiveOnGold;
	public bool ActiveOnPlatinum;

	public bool IsActive(ClickerConstants.Rarity rarity)
	{
		switch (rarity)
		{
			case ClickerConstants.Rarity.Bronze: return ActiveOnBronze;
			case ClickerConstants.Rarity.Silver: return ActiveOnSilver;
			case ClickerConstants.Rarity.Gold: return ActiveOnGold;
			case ClickerConstants.Rarity.Platinum: return ActiveOnPlatinum;
			default: return false;
		}
	}
}
