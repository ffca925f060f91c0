/*
 * Asks MusicManager to play Track, either on enable or on ButtonPress depending on TriggerEvent,
 * and passes Continue as continuePrevious. It does nothing when no manager exists.
 */
using UnityEngine;

public class MusicTrigger : MonoBehaviour 
{
	public enum Trigger
	{
		OnEnable,
		OnButtonPressed,
	}

	public MusicTrackType Track;
	public Trigger TriggerEvent;
	public bool Continue;

	void OnEnable()
	{
		if (TriggerEvent == Trigger.OnEnable)
		{
			DoAction();
		}
	}

	public void ButtonPress()
	{
		if (TriggerEvent == Trigger.OnButtonPressed)
		{
			DoAction();
		}
	}

	private void DoAction()
	{
		MusicManager musicManager = MusicManager.Instance;
		if (musicManager != null)
		{
			musicManager.PlayMusic(Track, Continue);
		}
	}
}
