/*
 * Forwards environment-swap and completion calls to the assigned DoomsdayScreenController, which
 * must be set before either call.
 */
using UnityEngine;
using MelriLor.Core;

public class ApocalypseEffect : MonoBehaviour
{
	public DoomsdayScreenController Controller { get; set; }

	public void SwapEnvironments()
	{
		Controller.SwapEnvironments();
	}

	public void OnAnimationComplete()
	{
		Controller.OnDoomsdayAnimationComplete();
	}
}
