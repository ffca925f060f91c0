/*
 * Unity component that owns and drives every generator. Awake builds the multiplier slots, the
 * environment lists and a flat array of 60 generators, and Update ticks the generators each frame
 * while the application has focus. Config is loaded through LoadCurrencyGeneratorData,
 * LoadGeneratorListData and LoadGameLevelData; the first also links each list to its generators
 * and back. Level data must be loaded before saved progress, since restoring a generator replays
 * level bonuses. Per-topic multipliers live here and are read by the generators on each value or
 * timer calculation, and saving uses separate dictionaries for generator progress and list
 * purchases.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MelriLor.Core;

public class CurrencyGeneratorManager : MonoBehaviour
{
	/// <summary>
	/// Found with FindObjectOfType on first access, then cached.
	/// </summary>
	private static CurrencyGeneratorManager s_instance = null;
	
	/// <summary>
	/// One multiplier set per topic, indexed by the topic's integer value.
	/// </summary>
	private GeneratorMultiplier[] m_multipliers = new GeneratorMultiplier[10];
	private CurrencyGeneratorList[] m_generatorLists = new CurrencyGeneratorList[ClickerConstants.NumEnvironments];
	/// <summary>
	/// Flat storage laid out list by list, NumRooms per list; GetGenerator computes the position.
	/// </summary>
	private CurrencyGenerator[] m_generators = new CurrencyGenerator[60];
	private List<GeneratorLevel> m_levels = new List<GeneratorLevel>();
	
	/// <summary>
	/// Stays false until OnApplicationFocus reports focus, so Update does nothing before that.
	/// </summary>
	private bool m_applicationActive = false;
	
	public Action OnMultiplierChanged;
	
	#region Properties
	
	public static CurrencyGeneratorManager Instance
	{
		get
		{
			if(s_instance == null)
			{
				s_instance = GameObject.FindObjectOfType<CurrencyGeneratorManager>();
			}
			return s_instance;
		}
	}
	
	public int NumGeneratorsUnlocked{ get; private set; }
	
	public int MaxGeneratorListPurchased{ get; private set; }
	
	#endregion
	
	
	/// <summary>
	/// Each generator subscribes to ClickerGameController in its constructor, so that controller
	/// must be reachable here.
	/// </summary>
	private void Awake()
	{
		for (int i = 0; i < m_multipliers.Length; i++)
		{
			m_multipliers[i] = new GeneratorMultiplier();
		}
		
		for (int i = 0; i < m_generatorLists.Length; i++)
		{
			m_generatorLists[i] = new CurrencyGeneratorList(this, i);
		}
		
		for (int i = 0; i < m_generators.Length; i++)
		{
			m_generators[i] = new CurrencyGenerator(this);
		}
	}
	
	private void Update()
	{
		if (m_applicationActive == false)
		{
			return;
		}
		
		UpdateNumGeneratorsUnlocked();
		
		for (int i = 0; i < m_generators.Length; i++)
		{
			if (m_generators[i] != null)
			{
				m_generators[i].Update();
			}
		}
	}
	
	/// <summary>
	/// On regaining focus, each generator's cycle is rebased to now with its elapsed wait kept.
	/// Since Update stops while the app is unfocused, that time never counts toward a cycle.
	/// </summary>
	private void OnApplicationFocus(bool focused)
	{
		Log.Debug("OnApplicationFocus: " + focused);
		m_applicationActive = focused;
		
		if (m_applicationActive == true)
		{
			for(int i = 0; i < m_generators.Length; i++)
			{
				m_generators[i].RecalculateTimers();
			}
		}
	}
	
	public void ResetData()
	{
		// Starts at 1, so the first list keeps its purchased flag.
		for (int i = 1; i < m_generatorLists.Length; i++)
		{
			m_generatorLists[i].ResetData();
		}
		
		for (int i = 0; i < m_generators.Length; i++)
		{
			m_generators[i].ResetData();
		}
		
		for (int i = 0; i < m_multipliers.Length; i++)
		{
			m_multipliers[i].Reset();
		}
		
		NumGeneratorsUnlocked = 0;
	}
	
	#region load/save data
	
	/// <summary>
	/// Row i configures generator i; extra rows are ignored, and a count mismatch is only logged.
	/// Lists and generators are then linked both ways, even when no data was given.
	/// </summary>
	public void LoadCurrencyGeneratorData(List<object> gameData)
	{
		if (gameData != null)
		{
			if (gameData.Count != m_generators.Length)
			{
				Debug.LogError("Unequal number of rows in generator game data. Expecting " + m_generators.Length + ", got " + gameData.Count);
			}
			
			for (int i = 0; i < gameData.Count; i++)
			{
				Dictionary<string, object> row = gameData[i] as Dictionary<string, object>;
				
				if (row != null && i < m_generators.Length)
				{
					m_generators[i].SetData(row);
				}
			}
		}
		
		for (int i = 0; i < m_generatorLists.Length; i++)
		{
			m_generatorLists[i].PopulateGenerators();
		}
		
		for (int i = 0; i < m_generators.Length; i++)
		{
			m_generators[i].PopulateGeneratorList();
		}
	}

	public void LoadGeneratorListData(List<object> gameData)
	{
		if (gameData != null)
		{
			if (gameData.Count != m_generatorLists.Length)
			{
				Debug.LogError("Unequal number of rows in generator list game data. Expecting " + m_generatorLists.Length + ", got " + gameData.Count);
			}

			for (int i = 0; i < m_generatorLists.Length && i < gameData.Count; i++)
			{
				Dictionary<string, object> row = gameData[i] as Dictionary<string, object>;

				if (row != null)
				{
					m_generatorLists[i].SetData(row);
				}
			}
		}
	}

	/// <summary>
	/// Appends to any existing levels, then sorts by Level so GetLevel can index by position.
	/// </summary>
	public void LoadGameLevelData(List<object> levelData)
	{
		if (levelData != null)
		{
			for (int i = 0; i < levelData.Count; i++)
			{
				Dictionary<string, object> row = levelData[i] as Dictionary<string, object>;

				if (row != null)
				{
					GeneratorLevel level = new GeneratorLevel();
					level.LoadData(row);
					m_levels.Add(level);
				}
			}
		}
		
		m_levels.Sort((GeneratorLevel a, GeneratorLevel b) => { return a.Level.CompareTo(b.Level);});
	}
	
	/// <summary>
	/// One entry per list in list order, each holding a LevelUpObjects dictionary keyed by
	/// generator ObjectId.
	/// </summary>
	public Dictionary<string, object> CurrencyGeneratorsToDictionary()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		
		List<object> generatorLists = new List<object>();
		for (int list = 0; list < m_generatorLists.Length; list++)
		{
			Dictionary<string, object> listData = new Dictionary<string, object>();

			Dictionary<string, object> generatorData = new Dictionary<string, object>();
			for(int i = 0; i < m_generatorLists[list].NumGenerators; i++)
			{
				m_generatorLists[list].GetGenerator(i).ToDictionary(generatorData);
			}
			listData.Add("LevelUpObjects", generatorData);
			
			generatorLists.Add(listData);
		}
		data.Add("CasinoObjectsData", generatorLists);
		return data;
	}
	
	public void CurrencyGeneratorsFromDictionary(Dictionary<string, object> data)
	{
		// Multipliers are cleared first, so while each generator restores its level, the Game
		// count bonus is zero and the speed factor is 1.
		for (int i = 0; i < m_multipliers.Length; i++)
		{
			m_multipliers[i].Reset();
		}
		
		object value = null;
		if(data.TryGetValue("CasinoObjectsData", out value))
		{
			List<object> generatorLists = value as List<object>;
			if(generatorLists != null)
			{
				for(int i = 0; i < generatorLists.Count; i++)
				{
					Dictionary<string, object> generatorListData = generatorLists[i] as Dictionary<string, object>;
					if(generatorListData != null)
					{
						if(generatorListData.TryGetValue("LevelUpObjects", out value))
						{
							Dictionary<string, object> generatorData = value as Dictionary<string, object>;
							if(generatorData != null)
							{
								foreach(KeyValuePair<string, object> row in generatorData)
								{
									// The i-th saved entry maps to list i; ids not found in that
									// list are skipped.
									CurrencyGenerator generator = m_generatorLists[i].GetGenerator(row.Key);
									if (generator != null)
									{
										generator.FromDictionary(row.Value as Dictionary<string, object>);
									}
								}
							}
						}
					}
				}	
			}
		}
	}
	
	/// <summary>
	/// Flags are stored as bool.ToString strings. Saving also raises MaxGeneratorListPurchased,
	/// which this method never lowers.
	/// </summary>
	public Dictionary<string, object> GeneratorListsToDictionary()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		
		List<object> generatorLists = new List<object>();
		for (int i = 0; i < m_generatorLists.Length; i++)
		{
			bool purchased = m_generatorLists[i].IsPurchased;
			generatorLists.Add(purchased.ToString());
			if(purchased)
			{
				MaxGeneratorListPurchased = Mathf.Max(MaxGeneratorListPurchased, i);
			}
		}
		data.Add("Purchased", generatorLists);
		data.Add("MaxCasinoPurchased", MaxGeneratorListPurchased);
		
		return data;
	}
	
	public void GeneratorListsFromDictionary(Dictionary<string, object> data)
	{
		object value = null;
		if(data.TryGetValue("MaxCasinoPurchased", out value))
		{
			MaxGeneratorListPurchased = Convert.ToInt32(value);
		}
		if(data.TryGetValue("Purchased", out value))
		{
			List<object> generatorLists = value as List<object>;
			for (int i = 0; i < generatorLists.Count; i++)
			{
				m_generatorLists[i].IsPurchased = Convert.ToBoolean(generatorLists[i]);
				if(m_generatorLists[i].IsPurchased)
				{
					MaxGeneratorListPurchased = Mathf.Max(MaxGeneratorListPurchased, i);
				}
			}
		}
	}
	
	#endregion

	public CurrencyGeneratorList GetGeneratorList(int i)
	{
		return m_generatorLists[i];
	}
	
	/// <summary>
	/// Example: with 10 rooms per list, sector 2 room 3 is index 23.
	/// </summary>
	public CurrencyGenerator GetGenerator(int sectorIndex, int roomIndex)
	{
		int generatorIndex = (sectorIndex * ClickerConstants.NumRooms) + roomIndex;
		return m_generators[generatorIndex];
	}
	
	public void UpdateNumGeneratorsUnlocked()
	{
		int numUnlocked = 0;
		for (int i = 0; i < m_generatorLists.Length; i++)
		{
			numUnlocked += GetNumGeneratorsUnlocked(i);
		}
		NumGeneratorsUnlocked = numUnlocked;
	}
	
	/// <summary>
	/// Counts purchased generators only in purchased lists; an out-of-range sector gives 0.
	/// </summary>
	public int GetNumGeneratorsUnlocked(int sector)
	{
		int numUnlocked = 0;
		
		if (0 <= sector && sector < m_generatorLists.Length)
		{
			CurrencyGeneratorList generatorList = m_generatorLists[sector];
			if (generatorList.IsPurchased)
			{
				for (int i = 0; i < generatorList.NumGenerators; i++)
				{
					if (generatorList.GetGenerator(i).IsPurchased)
					{
						numUnlocked++;
					}
				}
			}
		}
		
		return numUnlocked;
	}
	
	#region value methods
	
	public double AmountEarned(double totalSeconds, bool includeRemainder)
	{
		double total = 0;
		
		for (int i = 0; i < m_generators.Length; i++)
		{
			total += m_generators[i].AmountEarned(totalSeconds, includeRemainder);
		}
		
		return total;
	}

	#endregion
	
	/// <summary>
	/// Returns the first generator in flat order whose list and itself are purchased and whose
	/// level reaches the given number, or null. It needs GeneratorList linked by
	/// LoadCurrencyGeneratorData.
	/// </summary>
	public CurrencyGenerator GetCurrencyGeneratorWithLevel(int level)
	{
		for (int i = 0; i < m_generators.Length; i++)
		{
			CurrencyGeneratorList generatorList = m_generators[i].GeneratorList;
			if (generatorList.IsPurchased && m_generators[i].IsPurchased && m_generators[i].CurrentLevel.Level >= level)
			{
				return m_generators[i];
			}
		}
		
		return null;
	}
	
	public bool IsAnyGameSuperSpeed()
	{
		for(int i = 0; i < m_generators.Length; i++)
		{
			if(m_generators[i].IsPurchased && m_generators[i].IsSuperSpeed())
			{
				return true;
			}
		}
		
		return false;
	}
	
	public double TotalValuePerSecond()
	{
		double total = 0;
		for(int i = 0; i < m_generators.Length; i++)
		{
			if (m_generators[i].IsPurchased == true)
			{
				total += m_generators[i].ValuePerSecond;
			}
		}
		return total;
	}
	
	#region level methods
	
	public GeneratorLevel GetLevel(int level)
	{
		return m_levels[level];
	}
	
	/// <summary>
	/// Scans from the highest level down and returns the first level whose XP the count reaches.
	/// Example: thresholds 0, 25 and 50 with count 30 give the 25 level; a count below every
	/// threshold gets the first level. At least one level must be loaded.
	/// </summary>
	public GeneratorLevel GetLevelForCount(int count)
	{
		for (int i = m_levels.Count-1; i >= 0 ; i--)
		{
			if (count >= m_levels[i].XP)
			{
				return m_levels[i];
			}
		}
		
		return m_levels[0];
	}

	#endregion
	
	#region upgrade methods

	public void UpgradePurchased(IListItem upgrade)
	{
		SetMultipliers(upgrade.ItemTopic, upgrade.UpgradeType, upgrade.Reward);
	}
	
	/// <summary>
	/// TopicType.All applies the bonus to every slot, and OnMultiplierChanged fires once
	/// afterwards.
	/// </summary>
	private void SetMultipliers(ClickerConstants.TopicType topic, ClickerConstants.UpgradeType upgrade, double bonus)
	{
		if (topic == ClickerConstants.TopicType.All)
		{
			for (int i = 0; i < m_multipliers.Length; i++)
			{
				SetMultiplier(i, upgrade, bonus);
			}
		}
		else
		{
			SetMultiplier((int)topic, upgrade, bonus);
		}
		
		if (OnMultiplierChanged != null)
		{
			OnMultiplierChanged();
		}
	}
	
	/// <summary>
	/// Profit accumulates percentage points and Game adds flat units to the count. Speed ignores
	/// bonus and raises an exponent by 1, so each Speed upgrade doubles speed. Other types change
	/// nothing.
	/// </summary>
	private void SetMultiplier(int topic, ClickerConstants.UpgradeType upgrade, double bonus)
	{
		switch (upgrade)
		{
			case ClickerConstants.UpgradeType.Profit:
				m_multipliers[topic].Profit += bonus;
				break;
			case ClickerConstants.UpgradeType.Speed:
				m_multipliers[topic].Speed += 1;
				break;
			case ClickerConstants.UpgradeType.Game:
				m_multipliers[topic].Count += bonus;
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Speed returns 2 to the stored exponent, so three Speed upgrades give 8. Profit and Game
	/// return raw sums, and any other type returns 0.
	/// </summary>
	public double GetMultiplier(ClickerConstants.TopicType topic, ClickerConstants.UpgradeType upgrade)
	{
		if (upgrade == ClickerConstants.UpgradeType.Profit)
		{
			return m_multipliers[(int)topic].Profit;
		}
		else if (upgrade == ClickerConstants.UpgradeType.Speed)
		{
			double mod = m_multipliers[(int)topic].Speed;
			return Mathf.Pow(2, (float)mod);
		}
		else if (upgrade == ClickerConstants.UpgradeType.Game)
		{
			return m_multipliers[(int)topic].Count;
		}
		return 0;
	}
	
	#endregion
	
	#region interal data class
	
	public class GeneratorMultiplier
	{
		public double Profit { get; set; }
		
		public double Speed { get; set; }
		
		public double Count { get; set; }
		
		public void Reset()
		{
			this.Profit = 0;
			this.Speed = 0;
			this.Count = 0;
		}
	}
	
	#endregion
}
