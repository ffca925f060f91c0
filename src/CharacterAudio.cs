/*
 * On each click, plays a voice clip from the assigned Character, but only once the previous clip
 * has finished. It first plays up to MaxNumRandomClips random clips, capped by the random array
 * length, then the set clips in order. Counters reset once both phases are done, so the cycle
 * repeats.
 */
using UnityEngine;

/// <summary>
/// Used for voice clips, when touching a character
/// </summary>
[RequireComponent(typeof(CharacterBuilder))]
public class CharacterAudio : MonoBehaviour 
{	
	public int MaxNumRandomClips;
	public GameObject Button;
	public float Volume = 0.08f;

	public Character Character
	{
		get;
		set;
	}

	private int LastRandomClip
	{
		get;
		set;
	}

	private int RandomClipCount
	{
		get;
		set;
	}

	private int SetClipCount
	{
		get;
		set;
	}

	private AudioSource CurrentClip
	{
		get;
		set;
	}

	private void Awake()
	{
		ResetParameters();
	}
	
	public void OnClick()
	{
		if (Character != null)
		{
			if (CurrentClip == null || CurrentClip.isPlaying == false)
			{
				if (RandomClipCount < MaxNumRandomClips && RandomClipCount < Character.RandomVoiceClips.Length &&
				    Character.RandomVoiceClips.Length > 0)
				{
					// A step of 1 to Length−1 taken modulo the length never repeats the previous
					// index. For example, with length 4, last index 2 and step 3, the next index
					// is 1.
					int nextClip = Random.Range (1, Character.RandomVoiceClips.Length);
					LastRandomClip = (LastRandomClip + nextClip) % Character.RandomVoiceClips.Length;

					Play(Character.RandomVoiceClips, LastRandomClip);

					++RandomClipCount;
					if (RandomClipCount >= MaxNumRandomClips || RandomClipCount >= Character.RandomVoiceClips.Length)
					{
						// Resets only if the set clips are also used up, for example when that
						// array is empty. Otherwise the next click moves on to the set clips.
						if (SetClipCount >= Character.SetVoiceClips.Length)
						{
							ResetParameters();
						}
					}
				}
				else if (SetClipCount < Character.SetVoiceClips.Length)
				{
					Play(Character.SetVoiceClips, SetClipCount);

					++SetClipCount;
					if (SetClipCount >= Character.SetVoiceClips.Length)
					{
						ResetParameters();
					}
				}
			}
		}
	}

	public void PlayRandomClip()
	{
		// Picks any random clip without touching the click-cycle counters.
		int index = Random.Range(0, Character.RandomVoiceClips.Length);
		Play (Character.RandomVoiceClips, index);
	}

	private void Play(AudioClip[] clips, int index)
	{
		if (0 <= index && index < clips.Length)
		{
			CurrentClip = SoundManager.Instance.PlaySound (clips[index], Volume);
		}
	}

	private void ResetParameters()
	{
		LastRandomClip = 0;
		RandomClipCount = 0;
		SetClipCount = 0;
	}
}
