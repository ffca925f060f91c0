/*
 * Plays a configured sound through SoundManager when called, optionally randomizing its pitch.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClickerButtonSound : MonoBehaviour
{
	public ClickerSound sound;
	public float PitchRandMin;
	public float PitchRandMax;

	public void PlaySound()
	{
		AudioSource audio = SoundManager.Instance.PlaySoundType(sound, 0.15f, false, false);

		if (audio != null)
		{
			// Both bounds at zero leave pitch untouched; otherwise the offset is added to 1, so
			// bounds of -0.1 and 0.1 give pitch 0.9 to 1.1.
			if (PitchRandMin != 0f || PitchRandMax != 0f)
			{
				audio.pitch = 1f + Random.Range(PitchRandMin, PitchRandMax);
			}
		}
	}

	public void PlaySoundWhenToggled(bool enabled)
	{
		if (enabled)
		{
			PlaySound();
		}
	}
}
