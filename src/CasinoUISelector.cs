/*
 * Runs the arrows that scroll between casinos and the rocket button shown at the default position.
 * Each frame the arrows follow the scroll view's limits, and their ready highlight shows whether
 * the neighbouring casino can be bought and is not yet owned. Scrolling left past the default
 * index enters the space-base state, with a tutorial, analytics and music; scrolling right while
 * in that state returns to Earth. After any scroll the call-to-action highlights are switched off.
 * Half a second later the previous arrow and rocket button are re-checked against the default
 * index and the UnlockSpace tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CasinoUISelector : MonoBehaviour 
{
    public ItemScrollAnimation ScrollingContent;
    public DCButton PreviousButton;
    public DCButton NextButton;
    public DCButton RocketButton;

    void Start()
    {
        // The arrows are recomputed whenever one of the three tutorial types below ends.
        TutorialManager.Instance.OnTutorialEnded += OnTutorialEnded;
    }

    private void OnTutorialEnded(Tutorial t)
    {
        switch (t.Type)
        {
            // Check the CTA when the user unlocks a space base or a new environment
            case Tutorial.TutorialType.UnlockSpace:
            case Tutorial.TutorialType.GoToSpace:
            case Tutorial.TutorialType.UnlockEnvironment:
                RefreshButtonState();
                break;
        }
    }

    void OnEnable()
    {
        RefreshButtonState();
        CheckForSpaceBaseCTA();
    }

    void Update()
    {
        PreviousButton.interactable = ScrollingContent.CanScrollPrevious;
        NextButton.interactable = ScrollingContent.CanScrollNext;

        var casinos = CasinoManager.Instance.casinoControllers;
        if(casinos == null || casinos.Count == 0)
        {
            return;
        }
        // The scroll index minus DefaultIndex is used as the casino index. Example: with
        // DefaultIndex 1, CurrentIndex 3 and four casinos, previous is 1 and next is 3. At the
        // default position, previous clamps from -1 to 0.
        int maxCasinos = casinos.Count - 1;
        int prevCasindoIndex = Mathf.Clamp(ScrollingContent.CurrentIndex - ScrollingContent.DefaultIndex - 1, 0, maxCasinos);
        int nextCasindoIndex = Mathf.Clamp(ScrollingContent.CurrentIndex - ScrollingContent.DefaultIndex + 1, 0, maxCasinos);

        var prevCasino = casinos[prevCasindoIndex].Casino;
        if(prevCasino != null)
        {
            PreviousButton.ReadyEnabled = prevCasino.IsPurchaseable && !prevCasino.IsPurchased;
        }

        var nextCasino = casinos[nextCasindoIndex].Casino;
        if(nextCasino != null)
        {
            NextButton.ReadyEnabled = nextCasino.IsPurchaseable && !nextCasino.IsPurchased;
        }
    }

    void RefreshButtonState()
    {
        PreviousButton.gameObject.SetActive(true);

        TutorialManager tutorialManager = TutorialManager.Instance;
        bool unlockSpaceDone = tutorialManager.IsComplete(Tutorial.TutorialType.UnlockSpace);

        // Until UnlockSpace is complete, the previous arrow is hidden at the default position and
        // its call-to-action stays off.
        if (!unlockSpaceDone)
        {
            if (ScrollingContent.CurrentIndex == ScrollingContent.DefaultIndex)
            {
                PreviousButton.gameObject.SetActive(false);
                PreviousButton.interactable = false;
            }

            PreviousButton.CallToActionEnabled = false;
        }
        else if (ScrollingContent.CurrentIndex == ScrollingContent.DefaultIndex && unlockSpaceDone)
        {
            // Once space is unlocked, the default position still hides the previous arrow, and the
            // rocket button shown by CheckForSpaceBaseCTA takes its place.
            PreviousButton.gameObject.SetActive(false);
            CheckForSpaceBaseCTA();
        }
    }

	public void ShiftLeft()
	{
		if (ScrollingContent != null)
        {
            if (!ScrollingContent.CanScrollPrevious)
            {
                return;
            }

            // The comparison below reads CurrentIndex after this move, so a step left from the
            // default index lands below it.
            ScrollingContent.Previous();

            // Stop the CTAs momentarily while the casinos are in transition
            PreviousButton.CallToActionEnabled = false;
            NextButton.CallToActionEnabled = false;

            PreviousButton.ReadyEnabled = false;
            NextButton.ReadyEnabled = false;
            // The delay lets the transition settle before the arrows and rocket are checked again.
            StartCoroutine(CheckForSpaceBaseCTAWithDelay());

            // We only work with the Space Base when moving pass the default index
            if (ScrollingContent.CurrentIndex < ScrollingContent.DefaultIndex)
            {
                // Help the user understand what is going on
                TutorialManager.Instance.StartTutorial(Tutorial.TutorialType.GoToSpace);

                // ShiftRight undoes this state change later.
                ClickerGameController.Instance.MainState = ClickerGameController.GameMainState.SpaceBase;
                ClickerAnalytics.Instance.ReportSpaceBase(true);
                ClickerAnalytics.Instance.ReportCTAEvent(true, "Buy A Roomie", "Currency Consumption", "Premium");
                if (!OddballSocialManager.Instance.FacebookLoggedIn)
                {
                    ClickerAnalytics.Instance.ReportCTAEvent(true, "Facebook Connect", "Social", "Connect");
                }
	            MusicManager.Instance.PlaySpaceBaseTheme(true);
            }
        }
	}
	
    public void ShiftRight()
	{
		if (ScrollingContent != null)
        {
            if (!ScrollingContent.CanScrollNext)
            {
                return;
            }

            // Whether to leave the space base depends only on MainState, not on the index that
            // this step reaches.
            ScrollingContent.Next();

            // Stop the CTAs momentarily while the casinos are in transition
            PreviousButton.CallToActionEnabled = false;
            NextButton.CallToActionEnabled = false;

            PreviousButton.ReadyEnabled = false;
            NextButton.ReadyEnabled = false;
            StartCoroutine(CheckForSpaceBaseCTAWithDelay());

            // This only happens if we ware in the space base
            if (ClickerGameController.Instance.MainState == ClickerGameController.GameMainState.SpaceBase)
            {
                // Remove ourselves from the space base view
                ClickerGameController.Instance.MainState = ClickerGameController.GameMainState.Earth;
	            MusicManager.Instance.PlayMainTheme(false, false);
                ClickerAnalytics.Instance.ReportSpaceBase(false);
            }
        }
	}
	
	public void ResetToStartingPosition()
	{
        ScrollingContent.ResetPosition();
	}

    private IEnumerator CheckForSpaceBaseCTAWithDelay()
    {
        yield return new WaitForSeconds(0.5f);

        // The arrow is shown exactly when the view is off the default index. Example: CurrentIndex
        // 2 and DefaultIndex 1 give active true.
        this.PreviousButton.gameObject.SetActive(false==(this.ScrollingContent.CurrentIndex == this.ScrollingContent.DefaultIndex));
        CheckForSpaceBaseCTA();
    }

    public void CheckForSpaceBaseCTA()
    {
        TutorialManager tutorialManager = TutorialManager.Instance;
        bool unlockSpaceDone = tutorialManager.IsComplete(Tutorial.TutorialType.UnlockSpace);

        // We only work with the Space Base when moving pass the default index
        bool onDefaultIndex = this.ScrollingContent.CurrentIndex == this.ScrollingContent.DefaultIndex;
        // The rocket is shown and clickable only at the default index, and only once UnlockSpace
        // is complete.
        bool isSpaceBaseEnabled = onDefaultIndex && unlockSpaceDone;

        this.RocketButton.gameObject.SetActive(isSpaceBaseEnabled);
        this.RocketButton.interactable = isSpaceBaseEnabled;
       }
}
