/*
 * Plays DefaultAnimation on the Animator each time the object is enabled; skips when either one is
 * unset.
 */
using MelriLor.Core;
using UnityEngine;

public class EnvironmentAnimation : MonoBehaviour
{
	public Animator Animator;
	public string DefaultAnimation;

	private void OnEnable()
	{
		if (Animator != null && !string.IsNullOrEmpty(DefaultAnimation))
		{
			Animator.Play(DefaultAnimation);
		}
	}
}
