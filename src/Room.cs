/*
 * Drives one room's visuals from its LevelupObjectController. Start subscribes to level, purchase
 * and speed events, and to the cull component's visibility change. Purchase state plays the 3D
 * active or inactive animation and raises RefreshCharacters. Rarity refreshes set idle triggers on
 * the UI animator and raise RefreshRarity for listeners such as RoomProps. A rarity change also
 * plays an upgrade animation and, except while reloading, a sound. Enabling the room or coming
 * back on screen re-applies purchase state and rarity.
 */
using MelriLor.Core;
using System;
using UnityEngine;

public class Room : MonoBehaviour
{
	#region Fields

	public Transform Locator;
	public LevelupObjectController Controller;
	public Animator AnimatorUI;
	public Transform EnvironmentOverlay;

	/// <summary>
	/// Set through Initialise and serialized, so the assignment persists with the scene.
	/// </summary>
	[SerializeField] Sector m_sector;
	[SerializeField] int m_roomIndex;

	#endregion

	#region Properties

	public Sector Sector { get { return m_sector; } }
	public int RoomIndex { get { return m_roomIndex; } }
	public Animator Animator3D { get; private set; }
	public RoomProps Props { get; private set; }
	public int NumCharacters { get; set; }

	#endregion

	#region MonoBehaviour

	/// <summary>
	/// Finds Animator3D and Props under Locator once; either stays null if absent.
	/// </summary>
	void Start()
	{
		Animator3D = Locator.GetComponentInChildren<Animator>();
		Props = Locator.GetComponentInChildren<RoomProps>();

		Controller.OnGameLevelChanged += OnGameLevelChanged;
		Controller.OnPurchaseStateChanged += OnPurchaseStateChanged;
		Controller.OnSpeedDoubled += OnSpeedDoubled;

		var cull = GetComponent<RoomCullIfOffscreen>();

		if (cull != null)
		{
			cull.OnActiveStateChanged += OnActiveStateChanged;
		}
	}

	/// <summary>
	/// Only becoming visible triggers a refresh; going off screen does nothing here.
	/// </summary>
	void OnActiveStateChanged(bool active)
	{
		if (active)
		{
			OnEnable();
		}
	}

	/// <summary>
	/// On first enable this runs before Start, so Animator3D is still null and only the character
	/// and rarity refreshes apply.
	/// </summary>
	void OnEnable()
	{
		OnPurchaseStateChanged(Controller.IsPurchased);
		RefreshRarities();
	}

	#endregion

	#region Public

	public void Initialise(Sector sector, int roomIndex)
	{
		m_sector = sector;
		m_roomIndex = roomIndex;
	}

	#endregion

	#region Helpers

	/// <summary>
	/// Idle state is always refreshed. The upgrade trigger fires only when a previous level exists
	/// and its rarity differs, and the sound is skipped while isReloading.
	/// </summary>
	void OnGameLevelChanged(GameLevel previous, GameLevel current, bool isReloading)
	{
		RefreshRarities();

		// rarity change - play animation and sound
		if (previous != null && previous != current)
		{
			if (previous.rarity != current.rarity)
			{
				AnimatorUI.SetTrigger("UpgradeRarity");

				if (!isReloading)
				{
					// The sound follows DisplayLevel's rarity; a rarity without a case, such as
					// Bronze, plays nothing.
					switch (Controller.DisplayLevel.rarity)
					{
						case ClickerConstants.Rarity.Silver: SoundManager.Instance.PlaySoundType(ClickerSound.silverUpgrade); break;
						case ClickerConstants.Rarity.Gold: SoundManager.Instance.PlaySoundType(ClickerSound.goldUpgrade); break;
						case ClickerConstants.Rarity.Platinum: SoundManager.Instance.PlaySoundType(ClickerSound.platinumUpgrade); break;
					}
				}
			}
		}
	}

	private void OnSpeedDoubled()
	{
		AnimatorUI.SetTrigger("UpgradePip");
	}

	/// <summary>
	/// Listeners run even before the UI animator is initialised; only the trigger changes are
	/// skipped then.
	/// </summary>
	public void RefreshRarities()
	{
		if (RefreshRarity != null)
		{
			RefreshRarity(Controller.DisplayLevel);
		}

		if (!AnimatorUI.isInitialized)
		{
			return;
		}

		// Each branch resets the other two idle triggers before setting its own, so only one stays
		// pending; e.g. Gold resets NoIdle and PlatinumIdle, then sets GoldIdle.
		if (Controller.DisplayLevel.rarity == ClickerConstants.Rarity.Gold)
		{
			AnimatorUI.ResetTrigger("NoIdle");
			AnimatorUI.ResetTrigger("PlatinumIdle");
			AnimatorUI.SetTrigger("GoldIdle");
		}
		else if (Controller.DisplayLevel.rarity == ClickerConstants.Rarity.Platinum)
		{
			AnimatorUI.ResetTrigger("NoIdle");
			AnimatorUI.ResetTrigger("GoldIdle");
			AnimatorUI.SetTrigger("PlatinumIdle");
		}
		else
		{
			AnimatorUI.ResetTrigger("GoldIdle");
			AnimatorUI.ResetTrigger("PlatinumIdle");
			AnimatorUI.SetTrigger("NoIdle");
		}
	}

	public Action<GameLevel> RefreshRarity;

	/// <summary>
	/// An unpurchased room skips the rarity refresh after raising RefreshCharacters.
	/// </summary>
	void OnPurchaseStateChanged(bool isPurchased)
	{
		if (Animator3D != null)
		{
			string anim = isPurchased ? "active" : "inactive";
			Animator3D.Play(anim);
		}

		if (RefreshCharacters != null)
		{
			RefreshCharacters(isPurchased);
		}

		if (isPurchased)
		{
			RefreshRarities();
		}
	}

	public Action<bool> RefreshCharacters;

	#endregion
}
