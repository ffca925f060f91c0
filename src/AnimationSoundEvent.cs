/*
 * Plays the configured sound when an animation event calls OnAnimationComplete, and logs each
 * call.
 */
using UnityEngine;

public class AnimationSoundEvent : MonoBehaviour 
{
	public ClickerSound sound;

	public void OnAnimationComplete()
	{
		Debug.Log("OnAnimationComplete");
		SoundManager.Instance.PlaySoundType(sound);
	}
}
