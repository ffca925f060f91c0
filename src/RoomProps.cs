/*
 * Shows or hides each prop by its per-rarity toggles, re-checked whenever the parent Room raises
 * RefreshRarity.
 */
using System;
using UnityEngine;

public class RoomProps : MonoBehaviour
{
	[Serializable]
	public class Prop : RoomRarityToggles
	{
		public GameObject Object;

		public void SetActive(ClickerConstants.Rarity rarity)
		{
			if (Object != null)
			{
				Object.SetActive(this.IsActive(rarity));
			}
		}
	}

	public Prop[] Props;

	Room Room { get; set; }

	/// <summary>
	/// Without a parent Room no subscription is made, so props keep their scene state.
	/// </summary>
	void Start()
	{
		Room = GetComponentInParent<Room>();

		if (Room != null)
		{
			Room.RefreshRarity += RefreshProps;
		}
	}

	public void RefreshProps(GameLevel level)
	{
		for (int i = 0; i < Props.Length; ++i)
		{
			Props[i].SetActive(level.rarity);
		}
	}
}
