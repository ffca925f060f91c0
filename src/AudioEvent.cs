using UnityEngine;

/// <summary>
/// One music cue: its clip, whether it loops, its volume, and optional fade curves. A curve's
/// last key time is the fade length; FadeIn rises from 0 to 1 and FadeOut falls from 1 to 0.
/// </summary>
public class AudioEvent : ScriptableObject
{
	public AudioClip Sample;
	public bool Loop;
	public float Volume = 1f;

	public bool DoFadeIn;
	public AnimationCurve FadeIn;

	public bool DoFadeOut;
	public AnimationCurve FadeOut;
}
