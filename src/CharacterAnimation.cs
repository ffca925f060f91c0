using UnityEngine;

/// <summary>
/// Used for playing an animation on a character, depending on how far in
/// the game play your progress is
/// </summary>
public class CharacterAnimation : MonoBehaviour 
{
	public Animation Animation;
	public AnimationClip DefaultClip;
	public AnimationClip UpgradeClip;

	private Room m_room;

	private ClickerConstants.Rarity CurrentRarity
	{
		get;
		set;
	}

	public void Initialise(Room room)
	{
		if (room != null)
		{
			m_room = room;
			room.RefreshRarity += RefreshRarity;
			CurrentRarity = room.GetComponent<LevelupObjectController>().CurrentGameLevel.rarity;
		}

		if (Animation != null)
		{
			if (DefaultClip != null)
			{
				Animation.AddClip(DefaultClip, DefaultClip.name);
			}

			if (UpgradeClip != null)
			{
				Animation.AddClip(UpgradeClip, UpgradeClip.name);
			}
		}
	}

	void OnDestroy()
	{
		if (m_room != null)
		{
			m_room.RefreshRarity -= RefreshRarity;
		}
	}

	void OnEnable()
	{
		if (Animation != null && DefaultClip != null)
		{
			Animation.Play(DefaultClip.name);
			RandomiseDefaultClip();
		}
	}

	public void Play()
	{
		if (Animation != null)
		{
			if (UpgradeClip != null)
			{
				Animation.Play (UpgradeClip.name);
				if (DefaultClip != null)
				{
					Animation.CrossFadeQueued(DefaultClip.name);
					RandomiseDefaultClip();
				}
			}
			else
			{
				OnEnable();
			}
		}
	}

	private void RefreshRarity(GameLevel level)
	{
		if (Animation != null && CurrentRarity != level.rarity)
		{
			CurrentRarity = level.rarity;

			if (UpgradeClip != null)
			{
				Animation.Play (UpgradeClip.name);
				if (DefaultClip != null)
				{
					Animation.CrossFadeQueued(DefaultClip.name);
					RandomiseDefaultClip();
				}
			}
			else
			{
				OnEnable();
			}
		}
	}

	/// <summary>
	/// The default clip will start playing at a random point, having
	/// the look of a nicer effect
	/// </summary>
	private void RandomiseDefaultClip()
	{
		if (Animation != null)
		{
			AnimationState state = Animation[DefaultClip.name];
			state.time = Random.Range(0f, 1f);
		}
	}	
}
