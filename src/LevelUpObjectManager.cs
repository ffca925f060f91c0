using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hub of the rooms: every LevelupObjectController registers here and is updated each frame.
/// It gives the "Games" config rows to the rooms (the Items of listControllers, in order), holds
/// the "GameLevels" table and the upgrade multipliers per topic, sums earnings, saves the rooms per
/// location and pools the level-up effects. CurrencyGeneratorManager is its UI-free twin.
/// </summary>
public class LevelUpObjectManager : MonoBehaviour
{
	private static LevelUpObjectManager s_instance;

	[Tooltip("The locations in order; their Items are their rooms")]
	public List<CasinoController> listControllers;
	[Tooltip("Played on a room's first purchase; none levels the room up at once")]
	public GameObject unlockEffect;
	[Tooltip("The level-up effect per ClickerConstants.Rarity; a template holds its RoomPurchaseEffect on a child")]
	public GameObject[] upgradeEffectTemplates;

	public event Action onDataUpdate;

	private readonly List<LevelupObjectController> m_controllers = new List<LevelupObjectController>();
	private readonly List<GameLevel> m_gameLevels = new List<GameLevel>();
	private Multiplier[] m_multipliers = NewMultipliers();
	private readonly Dictionary<ClickerConstants.Rarity, Stack<RoomPurchaseEffect>> m_effectPool = new Dictionary<ClickerConstants.Rarity, Stack<RoomPurchaseEffect>>();
	private bool m_isSetup;

	public static LevelUpObjectManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType<LevelUpObjectManager>();
			}
			return s_instance;
		}
	}

	/// <summary>
	/// The number of rooms bought, as of the last UpdateTotalGames.
	/// </summary>
	public int GamesUnlocked { get; private set; }

	private void Update()
	{
		if (!m_isSetup)
		{
			return;
		}

		for (int i = 0; i < m_controllers.Count; i++)
		{
			m_controllers[i].UpdateController();
		}
	}

	public void Register(LevelupObjectController controller)
	{
		if (!m_controllers.Contains(controller))
		{
			m_controllers.Add(controller);
		}
	}

	/// <summary>
	/// The rooms of every location, location by location.
	/// </summary>
	private IEnumerable<LevelupObjectController> Rooms()
	{
		if (listControllers == null)
		{
			yield break;
		}
		foreach (CasinoController casino in listControllers)
		{
			foreach (IListItem item in casino.Items)
			{
				yield return (LevelupObjectController)item;
			}
		}
	}

	#region config

	/// <summary>
	/// Row i of "Games" goes to room i, counting the rooms location by location.
	/// </summary>
	public void Setup(List<object> gameData)
	{
		int row = 0;
		foreach (LevelupObjectController room in Rooms())
		{
			room.SetData(gameData[row++] as Dictionary<string, object>);
		}
		m_isSetup = true;
	}

	/// <summary>
	/// Rows of "GameLevels": Level, XP (the room count that reaches it), Stars, Rarity, Bonus, Type.
	/// A level's nextXp is the XP of the level after it.
	/// </summary>
	public void SetupGameLevels(List<object> levelData)
	{
		m_gameLevels.Clear();
		foreach (object row in levelData)
		{
			m_gameLevels.Add(ReadGameLevel(row as Dictionary<string, object>));
		}

		m_gameLevels.Sort((GameLevel a, GameLevel b) => a.level.CompareTo(b.level));
		for (int i = 0; i < m_gameLevels.Count; i++)
		{
			m_gameLevels[i].nextXp = i + 1 < m_gameLevels.Count ? m_gameLevels[i + 1].xp : m_gameLevels[i].xp;
		}
	}

	private static GameLevel ReadGameLevel(Dictionary<string, object> data)
	{
		GameLevel level = new GameLevel();
		object value;
		if (data.TryGetValue("Level", out value))
		{
			level.level = JSONTools.ReadInt(value);
		}
		if (data.TryGetValue("XP", out value))
		{
			level.xp = JSONTools.ReadInt(value);
		}
		if (data.TryGetValue("Stars", out value))
		{
			level.starCount = JSONTools.ReadInt(value);
		}
		if (data.TryGetValue("Bonus", out value))
		{
			level.bonus = JSONTools.ReadDouble(value);
		}
		if (data.TryGetValue("Type", out value))
		{
			level.type = (ClickerConstants.UpgradeType)Enum.Parse(typeof(ClickerConstants.UpgradeType), value.ToString());
		}
		if (data.TryGetValue("Rarity", out value))
		{
			level.rarity = (ClickerConstants.Rarity)Enum.Parse(typeof(ClickerConstants.Rarity), value.ToString());
		}
		return level;
	}

	/// <summary>
	/// The levels above current that a room with count rooms has reached, lowest first.
	/// </summary>
	public List<GameLevel> GetGameLevel(int count, GameLevel current)
	{
		List<GameLevel> levels = new List<GameLevel>();
		foreach (GameLevel level in m_gameLevels)
		{
			if (level.level > current.level && level.xp <= count)
			{
				levels.Add(level);
			}
		}
		return levels;
	}

	/// <summary>
	/// Every level a room with count rooms has reached, lowest first; never empty.
	/// </summary>
	public List<GameLevel> GetAllGameLevels(int count)
	{
		List<GameLevel> levels = new List<GameLevel>();
		foreach (GameLevel level in m_gameLevels)
		{
			if (level.xp <= count)
			{
				levels.Add(level);
			}
		}
		if (levels.Count == 0)
		{
			levels.Add(m_gameLevels.Count > 0 ? m_gameLevels[0] : new GameLevel());
		}
		return levels;
	}

	#endregion

	#region upgrades

	/// <summary>
	/// Profit: the percent bought for the topic (0 for none). Speed: the factor 2^n of the n speed
	/// upgrades bought. Game: the extra rooms bought.
	/// </summary>
	public double GetMultiplierForTypes(ClickerConstants.TopicType topic, ClickerConstants.UpgradeType type)
	{
		Multiplier multiplier = m_multipliers[(int)topic];
		switch (type)
		{
			case ClickerConstants.UpgradeType.Profit:
				return multiplier.Profit;
			case ClickerConstants.UpgradeType.Speed:
				return Math.Pow(2, multiplier.Speed);
			case ClickerConstants.UpgradeType.Game:
				return multiplier.Count;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Adds the upgrade's reward to its topic (every topic for All). A speed upgrade restarts the
	/// running timers on the new speed, keeping the time already run.
	/// </summary>
	public void UpgradePurchased(IListItem upgrade)
	{
		for (int i = 0; i < m_multipliers.Length; i++)
		{
			if (upgrade.ItemTopic == ClickerConstants.TopicType.All || (int)upgrade.ItemTopic == i)
			{
				m_multipliers[i].Add(upgrade.UpgradeType, upgrade.Reward);
			}
		}

		if (upgrade.UpgradeType == ClickerConstants.UpgradeType.Speed)
		{
			foreach (LevelupObjectController room in Rooms())
			{
				if (room.IsPurchased)
				{
					room.RecalculateTimers();
				}
			}
		}
		ForceCellUpdates();
	}

	/// <summary>
	/// Redraws every room's figures.
	/// </summary>
	public void ForceCellUpdates()
	{
		if (onDataUpdate != null)
		{
			onDataUpdate();
		}
	}

	/// <summary>
	/// Redraws every room, names included.
	/// </summary>
	public void Refresh()
	{
		foreach (LevelupObjectController room in Rooms())
		{
			room.Refresh();
		}
	}

	/// <summary>
	/// The doomsday reset: every room unbought and every upgrade gone.
	/// </summary>
	public void Reset()
	{
		ResetMultipliers();
		foreach (LevelupObjectController room in Rooms())
		{
			room.ResetData();
		}
		GamesUnlocked = 0;
		ForceCellUpdates();
	}

	private void ResetMultipliers()
	{
		m_multipliers = NewMultipliers();
	}

	/// <summary>
	/// One per topic; the upgrades for All go to each.
	/// </summary>
	private static Multiplier[] NewMultipliers()
	{
		Multiplier[] multipliers = new Multiplier[(int)ClickerConstants.TopicType.All];
		for (int i = 0; i < multipliers.Length; i++)
		{
			multipliers[i] = new Multiplier();
		}
		return multipliers;
	}

	#endregion

	#region save/load

	/// <summary>
	/// { "CasinoObjectsData": [ per location: { "LevelUpObjects": { ObjectId: room data } } ] }
	/// </summary>
	public Dictionary<string, object> ToDictionary()
	{
		List<object> casinos = new List<object>();
		foreach (CasinoController casino in listControllers)
		{
			Dictionary<string, object> rooms = new Dictionary<string, object>();
			foreach (IListItem item in casino.Items)
			{
				((LevelupObjectController)item).ToDictionary(rooms);
			}

			Dictionary<string, object> casinoData = new Dictionary<string, object>();
			casinoData.Add("LevelUpObjects", rooms);
			casinos.Add(casinoData);
		}

		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("CasinoObjectsData", casinos);
		return data;
	}

	/// <summary>
	/// Loads the rooms saved by ToDictionary. The upgrade multipliers start again from none: the
	/// upgrade lists load after this and apply their purchases again.
	/// </summary>
	public void FromDictionary(Dictionary<string, object> data)
	{
		ResetMultipliers();

		object value;
		List<object> casinos = data["CasinoObjectsData"] as List<object>;
		for (int i = 0; i < casinos.Count; i++)
		{
			Dictionary<string, object> casinoData = casinos[i] as Dictionary<string, object>;
			Dictionary<string, object> rooms = casinoData["LevelUpObjects"] as Dictionary<string, object>;
			foreach (IListItem item in listControllers[i].Items)
			{
				LevelupObjectController room = (LevelupObjectController)item;
				if (rooms.TryGetValue(room.ObjectId, out value))
				{
					room.FromDictionary(value as Dictionary<string, object>);
				}
			}
		}

		UpdateTotalGames();
	}

	#endregion

	#region counts and earnings

	public void UpdateTotalGames()
	{
		GamesUnlocked = GetNumGamesUnlocked();
	}

	public int GetNumGamesUnlocked()
	{
		int count = 0;
		foreach (LevelupObjectController room in Rooms())
		{
			if (room.IsPurchased)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// The rooms bought in every room, added up.
	/// </summary>
	public double GetObjectControllerTotalCount()
	{
		double total = 0;
		foreach (LevelupObjectController room in Rooms())
		{
			total += room.CurrentCount;
		}
		return total;
	}

	/// <summary>
	/// The first bought room at level or above, or null.
	/// </summary>
	public LevelupObjectController GetObjectControllerWithLevel(int level)
	{
		foreach (LevelupObjectController room in Rooms())
		{
			if (room.IsPurchased && room.CurrentGameLevel.level >= level)
			{
				return room;
			}
		}
		return null;
	}

	/// <summary>
	/// What every room pays in the seconds: whole payouts only, or with includeRemainder the part
	/// of the payout under way as well.
	/// </summary>
	public double AmountEarned(double seconds, bool includeRemainder = false)
	{
		double total = 0;
		foreach (LevelupObjectController room in Rooms())
		{
			total += room.AmountEarned(seconds, includeRemainder);
		}
		return total;
	}

	public double TotalValuePerSecondForAllGames()
	{
		double total = 0;
		foreach (LevelupObjectController room in Rooms())
		{
			if (room.IsPurchased)
			{
				total += room.ValuePerSecond;
			}
		}
		return total;
	}

	public bool IsAnyGameSuperSpeed()
	{
		foreach (LevelupObjectController room in Rooms())
		{
			if (room.IsPurchased && room.IsSuperSpeed())
			{
				return true;
			}
		}
		return false;
	}

	#endregion

	#region effects

	/// <summary>
	/// Plays the level-up effect of the rarity at parent for the room, from the pool or made from
	/// its template; null when the rarity has no template.
	/// </summary>
	public RoomPurchaseEffect PlayRoomUpgradeEffect(Transform parent, LevelupObjectController room, ClickerConstants.Rarity rarity, bool upgradeRarity)
	{
		int index = (int)rarity;
		if (upgradeEffectTemplates == null || index >= upgradeEffectTemplates.Length || upgradeEffectTemplates[index] == null)
		{
			return null;
		}

		RoomPurchaseEffect effect = null;
		Stack<RoomPurchaseEffect> pool;
		if (m_effectPool.TryGetValue(rarity, out pool))
		{
			while (effect == null && pool.Count > 0)
			{
				effect = pool.Pop();
			}
		}
		if (effect == null)
		{
			GameObject instance = Instantiate(upgradeEffectTemplates[index]);
			effect = instance.GetComponentInChildren<RoomPurchaseEffect>(true);
			effect.Rarity = rarity;
			effect.Initialise(this);
		}

		effect.transform.parent.gameObject.SetActive(true);
		effect.Trigger(parent, room, upgradeRarity);
		return effect;
	}

	/// <summary>
	/// Takes a finished effect back: reset, hidden under the manager until played again.
	/// </summary>
	public void ReturnEffectToPool(RoomPurchaseEffect effect)
	{
		effect.Reset();
		Transform root = effect.transform.parent;
		root.SetParent(transform, false);
		root.gameObject.SetActive(false);

		Stack<RoomPurchaseEffect> pool;
		if (!m_effectPool.TryGetValue(effect.Rarity, out pool))
		{
			pool = new Stack<RoomPurchaseEffect>();
			m_effectPool.Add(effect.Rarity, pool);
		}
		pool.Push(effect);
	}

	#endregion

	private class Multiplier
	{
		public double Profit;
		public double Speed;
		public double Count;

		public void Add(ClickerConstants.UpgradeType type, double reward)
		{
			switch (type)
			{
				case ClickerConstants.UpgradeType.Profit:
					Profit += reward;
					break;
				case ClickerConstants.UpgradeType.Speed:
					Speed += 1;
					break;
				case ClickerConstants.UpgradeType.Game:
					Count += reward;
					break;
			}
		}
	}
}
