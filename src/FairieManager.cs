using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spawns the flying presents (cash, mutants or gold, as the tutorials unlock them) and the IVI
/// drone in the sector on screen, gives their prizes, and shows the prize particles. The
/// "Fairie" config rows are "Setting"/"Value" pairs: IVI_DRONE_MULTIPLIER, IVI_DRONE_DURATION
/// and IVI_DRONE_COOLDOWN (seconds), PRESENT_INTERVAL_MIN/MAX and PRESENT_ALIVE_TIME (seconds),
/// PRESENT_CASH_SECONDS (seconds of income), PRESENT_MUTANT_PERCENT (of the current mutants),
/// PRESENT_GOLD_AMOUNT, and PRESENT_CASH/MUTANT/GOLD_PROPORTION (the odds of each prize).
/// </summary>
public class FairieManager : MonoBehaviour
{
	private static FairieManager _instance;
	public static FairieManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<FairieManager>();
			}
			return _instance;
		}
	}

	public FairiePresent PresentTemplate;
	public IVIPresent DroneTemplate;
	[Tooltip("Particles by prize: Cash, Shares, Gold, Video; each shows its text in a child Text")]
	public GameObject[] ParticlesTemplates;
	public float ParticlesLifetime = 2f;

	public int IVIDroneMultiplierValue { get; private set; }
	public int IVIDroneMultiplierDuration { get; private set; }
	public int IVIDroneCooldownSeconds { get; private set; }

	private float m_presentIntervalMin = 60f;
	private float m_presentIntervalMax = 180f;
	private float m_presentAliveTime = 15f;
	private double m_cashSeconds = 60;
	private double m_mutantPercent = 0.01;
	private int m_goldAmount = 1;
	private float m_cashProportion = 80f;
	private float m_mutantProportion = 15f;
	private float m_goldProportion = 5f;

	private readonly List<FairiePresent> m_presents = new List<FairiePresent>();
	private IVIPresent m_drone;
	private float m_nextPresentTime = -1f;

	void Awake()
	{
		IVIDroneMultiplierValue = 2;
		IVIDroneMultiplierDuration = 300;
		IVIDroneCooldownSeconds = 1800;
	}

	public void LoadFromParse(List<object> data)
	{
		foreach (object row in data)
		{
			var item = row as Dictionary<string, object>;
			object setting, value;
			if (item == null || !item.TryGetValue("Setting", out setting) || !item.TryGetValue("Value", out value))
			{
				continue;
			}

			switch (setting.ToString())
			{
			case "IVI_DRONE_MULTIPLIER": IVIDroneMultiplierValue = JSONTools.ReadInt(value); break;
			case "IVI_DRONE_DURATION": IVIDroneMultiplierDuration = JSONTools.ReadInt(value); break;
			case "IVI_DRONE_COOLDOWN": IVIDroneCooldownSeconds = JSONTools.ReadInt(value); break;
			case "PRESENT_INTERVAL_MIN": m_presentIntervalMin = JSONTools.ReadFloat(value); break;
			case "PRESENT_INTERVAL_MAX": m_presentIntervalMax = JSONTools.ReadFloat(value); break;
			case "PRESENT_ALIVE_TIME": m_presentAliveTime = JSONTools.ReadFloat(value); break;
			case "PRESENT_CASH_SECONDS": m_cashSeconds = JSONTools.ReadDouble(value); break;
			case "PRESENT_MUTANT_PERCENT": m_mutantPercent = JSONTools.ReadDouble(value) / 100.0; break;
			case "PRESENT_GOLD_AMOUNT": m_goldAmount = JSONTools.ReadInt(value); break;
			case "PRESENT_CASH_PROPORTION": m_cashProportion = JSONTools.ReadFloat(value); break;
			case "PRESENT_MUTANT_PROPORTION": m_mutantProportion = JSONTools.ReadFloat(value); break;
			case "PRESENT_GOLD_PROPORTION": m_goldProportion = JSONTools.ReadFloat(value); break;
			}
		}
	}

	void Update()
	{
		ClickerGameController game = ClickerGameController.Instance;
		int sector = CurrentSector();
		if (!game.GoodToGo || sector < 0)
		{
			return;
		}

		if (m_nextPresentTime < 0f)
		{
			ScheduleNextPresent();
		}
		else if (Time.time >= m_nextPresentTime)
		{
			ScheduleNextPresent();
			ClickerConstants.Prize prize = ChoosePrize(sector);
			if (prize != ClickerConstants.Prize.None && !m_presents.Exists(present => present != m_drone))
			{
				SpawnPresent(prize, sector, m_presentAliveTime);
			}
		}

		if (m_drone == null && DroneTemplate != null
		    && DateTime.Now >= game.IVIDroneNextSeen
		    && AdBoostManager.Instance.ExtraMultiplier <= 1
		    && TutorialManager.Instance.IsUnlocked(TutorialManager.Unlockable.PressureGaugeScreen)
		    && SingletonInstance<AdvertisingManager>.Instance.VideoAvailable)
		{
			m_drone = Instantiate(DroneTemplate);
			m_drone.Prize = ClickerConstants.Prize.Video;
			m_drone.gameObject.SetActive(true);
			m_presents.Add(m_drone);
			m_drone.Initialise(this, sector, 0f);
		}
	}

	/// <summary>
	/// The location on screen (the selector's index past its default), or -1 in the space base.
	/// </summary>
	private int CurrentSector()
	{
		CasinoUISelector selector = ClickerGameController.Instance.arrowSelector;
		int index = selector.ScrollingContent.CurrentIndex - selector.ScrollingContent.DefaultIndex;
		return index < SingletonInstance<SectorManager>.Instance.Sectors.Count ? index : -1;
	}

	private void ScheduleNextPresent()
	{
		m_nextPresentTime = Time.time + UnityEngine.Random.Range(m_presentIntervalMin, m_presentIntervalMax);
	}

	/// <summary>
	/// A prize from those the tutorials have unlocked, by their proportions; the sector's
	/// oddball perk adds to the gold chance. None when no present is unlocked.
	/// </summary>
	private ClickerConstants.Prize ChoosePrize(int sector)
	{
		TutorialManager tutorials = TutorialManager.Instance;
		OddballPerksManager.SectorPerk perk = OddballManager.Instance.PerksManager.GetSectorPerk(sector);

		var chance = new ProportionChance<ClickerConstants.Prize>();
		if (tutorials.IsUnlocked(TutorialManager.Unlockable.PresentsWithCoins))
		{
			chance.Add(ClickerConstants.Prize.Cash, m_cashProportion);
		}
		if (tutorials.IsUnlocked(TutorialManager.Unlockable.PresentsWithShares))
		{
			chance.Add(ClickerConstants.Prize.Shares, m_mutantProportion);
		}
		if (tutorials.IsUnlocked(TutorialManager.Unlockable.PresentsWithGold))
		{
			chance.Add(ClickerConstants.Prize.Gold, m_goldProportion + perk.GoldChanceAmount);
		}
		return chance.GetRandom(ClickerConstants.Prize.None);
	}

	private void SpawnPresent(ClickerConstants.Prize prize, int sector, float aliveTime)
	{
		FairiePresent present = Instantiate(PresentTemplate);
		present.Prize = prize;
		present.gameObject.SetActive(true);
		m_presents.Add(present);
		present.Initialise(this, sector, aliveTime);
	}

	/// <summary>
	/// The present the Presents1 tutorial points at: cash, and it stays until tapped.
	/// </summary>
	public void CreatePresentForNUF()
	{
		SpawnPresent(ClickerConstants.Prize.Cash, Mathf.Max(CurrentSector(), 0), float.MaxValue);
	}

	/// <summary>
	/// Cash is seconds of income, mutants a share of the current ones (at least one), each
	/// raised by the sector's oddball drop perk; gold is a fixed amount.
	/// </summary>
	public void AwardPrize(FairiePresent present)
	{
		ClickerGameController game = ClickerGameController.Instance;
		OddballPerksManager.SectorPerk perk = OddballManager.Instance.PerksManager.GetSectorPerk(present.SectorIndex);
		LocalizationManager localization = LocalizationManager.Instance;
		string description = string.Empty;

		switch (present.Prize)
		{
		case ClickerConstants.Prize.Cash:
			{
				double cash = LevelUpObjectManager.Instance.TotalValuePerSecondForAllGames() * m_cashSeconds * (1 + perk.CoinDropAmount);
				game.AddCash(cash);
				description = "+" + ClickerHelpers.PrettyPrintDouble(cash, 2, false) + " " + localization.GetLocalizedText("Fairie_CashBonus", "Cash");
			}
			break;
		case ClickerConstants.Prize.Shares:
			{
				double mutants = Math.Max(InvestorManager.Instance.CurrentInvestorTotal * m_mutantPercent, 1) * (1 + perk.MutantDropAmount);
				InvestorManager.Instance.AddSharesBonus(mutants);
				description = "+" + ClickerHelpers.PrettyPrintDouble(mutants, 0, false) + " " + localization.GetLocalizedText("Fairie_SharesBonus", "Mutants");
			}
			break;
		case ClickerConstants.Prize.Gold:
			{
				game.AddGold(m_goldAmount);
				ClickerAnalytics.Instance.ReportCurrencyGained(m_goldAmount, "FAIRIE", "Gold");
				description = "+" + m_goldAmount.ToString("N0") + " " + localization.GetLocalizedText("Fairie_GoldBonus", "Gold");
			}
			break;
		}

		CreateParticles(present.Prize, present.ParticlesLocator, present.SectorIndex, description);

		game.SaveableActions++;
		game.SaveData(false);
	}

	public void CreateParticles(ClickerConstants.Prize prize, Transform locator, int sectorIndex, string description)
	{
		GameObject obj = Instantiate(ParticlesTemplates[(int)prize]);
		obj.transform.SetParent(locator, false);
		obj.transform.SetParent(SingletonInstance<SectorManager>.Instance.Sectors[sectorIndex].PresentParticlesContainer, true);
		obj.SetActive(true);

		Text text = obj.GetComponentInChildren<Text>(true);
		if (text != null)
		{
			text.text = description;
		}
		Destroy(obj, ParticlesLifetime);
	}

	public void OnPresentRemoved(FairiePresent present)
	{
		m_presents.Remove(present);
		if (present == m_drone)
		{
			m_drone = null;
		}
	}

	/// <summary>
	/// Clears every present and the drone, and starts the present timer again.
	/// </summary>
	public void StopFairieMode()
	{
		foreach (FairiePresent present in new List<FairiePresent>(m_presents))
		{
			present.KillNoAnimation();
		}
		m_nextPresentTime = -1f;
	}
}
