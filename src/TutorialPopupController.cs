/*
 * Drives the tutorial speech popup. ShowUI stores a completion callback and then either closes the
 * popup, for a null part, or sets the text, shows one expression object, opens the popup and plays
 * a sound. The popup's animation events run the stored callback when the enter or exit animation
 * ends. They also enable the tap-to-continue button after TapToContinueDelay, and a tap forwards
 * to TutorialManager to advance the current tutorial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Popup))]
public class TutorialPopupController : MonoBehaviour
{
	public Text Text;
	public Image[] EvolutionStates;
	public GameObject[] ExpressionStates;
	public GameObject TapToContinueVisual;
	public GameObject TapToContinueButton;
	public float TapToContinueDelay;

	private Action OnAnimationCompleteHandler { get; set; }

	private void Awake()
	{
		var popup = GetComponent<Popup>();
		popup.OnEnterAnimationEnd += OnEnterAnimationEnd;
		popup.OnReopenAnimationStart += OnReopenAnimationStart;
		popup.OnReopenAnimationEnd += OnReopenAnimationEnd;
		popup.OnExitAnimationEnd += OnExitAnimationEnd;
	}

	private void OnEnterAnimationEnd()
	{
		if (OnAnimationCompleteHandler != null)
		{
			OnAnimationCompleteHandler();
		}
		StartCoroutine(ShowTapToContinue());
	}

	private IEnumerator ShowTapToContinue()
	{
		TapToContinueButton.SetActive(true);
		// The button is shown but cannot be pressed during the delay, so an early tap cannot skip
		// the text.
		TapToContinueButton.GetComponent<Button>().interactable = false;
		yield return new WaitForSeconds(TapToContinueDelay);

		TapToContinueVisual.SetActive(true);
		TapToContinueButton.GetComponent<Button>().interactable = true;
	}

	private void OnReopenAnimationStart()
	{
		TapToContinueVisual.SetActive(false);
		TapToContinueButton.SetActive(true);
		TapToContinueButton.GetComponent<Button>().interactable = false;
	}

	private void OnReopenAnimationEnd()
	{
		StartCoroutine(ShowTapToContinue());
	}

	private void OnExitAnimationEnd()
	{
		if (OnAnimationCompleteHandler != null)
		{
			OnAnimationCompleteHandler();
		}
		TapToContinueVisual.SetActive(false);
		TapToContinueButton.SetActive(false);
	}

	public void OnTutorialButtonClicked()
	{
		TutorialManager.Instance.OnTutorialButtonClicked();
	}

	public void ShowUI(Tutorial.TutorialPart tutorialPart, Action onComplete)
	{
		// Every call replaces the callback, so a close sent with a null callback runs nothing when
		// the exit animation ends.
		OnAnimationCompleteHandler = onComplete;
		if (tutorialPart == null)
		{
			gameObject.GetComponent<Popup>().ClosePopup();
		} else
		{
			Text.SetText(tutorialPart.TextKey);
			int expressionIndex = (int) tutorialPart.FacialExpression;
			// Only the entry whose index equals the enum value is active. For example, Manic (1)
			// shows only ExpressionStates[1], and an array too short for the value shows none.
			for (int i = 0; i < ExpressionStates.Length; i++)
			{
				bool active = i == expressionIndex;
				ExpressionStates [i].SetActive(active);
			}
			gameObject.GetComponent<Popup>().OpenPopup();					
			SoundManager.Instance.PlaySoundType(ClickerSound.nufPopup, 0.35f);
		}
	}
}
