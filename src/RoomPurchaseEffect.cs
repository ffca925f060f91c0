/*
 * Plays a tap animation under a given parent for a level-up object and relays its animation events
 * back to that object. With a rarity upgrade pending, the first finish event only clears the flag.
 * The next finish either destroys the effect or returns it to the manager's pool, so Initialise
 * must set the manager before a pooled finish.
 */
using UnityEngine;

public class RoomPurchaseEffect : MonoBehaviour
{
	public ClickerConstants.Rarity Rarity;

	private LevelUpObjectManager m_manager;
	private bool m_upgradeRarity;
	private Animator m_animator;

	public LevelupObjectController LevelupObject { get; private set; }

	public bool DestroyOnFinish { get; set; }

	public void Initialise(LevelUpObjectManager manager)
	{
		m_manager = manager;
	}

	public void Trigger(Transform parent, LevelupObjectController levelupObject, bool upgrade)
	{
		// Moves this object's parent rather than itself, so the wrapper is what gets placed and
		// later destroyed.
		transform.parent.SetParent(parent, false);
		LevelupObject = levelupObject;
		m_upgradeRarity = upgrade;

		m_animator = GetComponent<Animator>();
		if (m_animator != null)
		{
			m_animator.SetTrigger("tap");
		}
	}

	/// <summary>
	/// Puts both animator layers back to setup and clears pending triggers, so a reused effect
	/// starts clean.
	/// </summary>
	public void Reset()
	{
		if (m_animator != null)
		{
			m_animator.Play("setup", 0);
			m_animator.Play("setup", 1);
			m_animator.ResetTrigger("tap");
			m_animator.ResetTrigger("upgrade_rarity");
		}
	}

	public void OnUnlockEvent()
	{
		if (LevelupObject)
		{
			LevelupObject.OnUnlockEvent();
		}
	}

	/// <summary>
	/// With a rarity upgrade pending, it chains into the upgrade_rarity animation instead of
	/// notifying; OnRarityChangeEvent then notifies.
	/// </summary>
	public void OnUpgradeEvent()
	{
		if (m_upgradeRarity)
		{
			var animator = GetComponent<Animator>();

			if (animator != null)
			{
				animator.SetTrigger("upgrade_rarity");
			}
		}
		else if (LevelupObject)
		{
			LevelupObject.OnUpgradeEvent();
		}
	}

	public void OnRarityChangeEvent()
	{
		if (LevelupObject)
		{
			LevelupObject.OnUpgradeEvent();
		}
	}

	public void OnDestroyEvent()
	{
		Destroy(transform.parent.gameObject);
	}

	public void OnFinishEvent()
	{
		if (m_upgradeRarity)
		{
			m_upgradeRarity = false;
		}
		else
		{
			if(DestroyOnFinish)
			{
				OnDestroyEvent();
			}
			else
			{
				m_manager.ReturnEffectToPool(this);
			}
		}
	}
}
