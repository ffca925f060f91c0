/*
 * Listens to the sibling TutorialManager's start and end events. When the CauseDoomsday tutorial
 * starts, it opens the doomsday popup. It subscribes in Awake, so the manager's events raised
 * before then are not seen.
 */
using System;
using MelriLor.Core;
using UnityEngine;

[RequireComponent(typeof(TutorialManager))]
public class TutorialEventHandler : MonoBehaviour
{
	private TutorialManager Manager { get; set; }

	private void Awake()
	{
		Manager = GetComponent<TutorialManager>();
		Manager.OnTutorialStarted += OnTutorialStarted;
		Manager.OnTutorialEnded += OnTutorialEnded;
	}

	private void OnTutorialStarted(Tutorial tutorial)
	{
		switch (tutorial.Type)
		{
		case Tutorial.TutorialType.CauseDoomsday:
			{
				ShowNUFDoomsdayScreen();
			}
			break;
		}
	}

	private void OnTutorialEnded(Tutorial tutorial)
	{
	}

	private void ShowNUFDoomsdayScreen()
	{
		ClickerGameController.Instance._clickerUIController.OpenDoomsdayPopup();
	}
}
