using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(Popup))]
public class WelcomeBackController : MonoBehaviour {

	#region UI NAMES

	public Button ContinueButton;
	public Text offlineTimeLabel;
	public Text earnedAmountLabel;

	#endregion

	void Awake () {
		var popup = GetComponent<Popup>();
		popup.OnEnterAnimationEnd += OnEnterAnimationEnd;
		popup.OnExitAnimationStart += OnExitAnimationStart;
	}
	void OnEnterAnimationEnd () {
		ContinueButton.gameObject.SetActive(true);
	}
	void OnExitAnimationStart () {
		ContinueButton.gameObject.SetActive(false);
		TutorialManager.Instance.WelcomeBack = false;
	}

	private static int WELCOME_BACK_TIMEOUT = 3 * 60;
	private static int WELCOME_BACK_MIN_CASH = 10;	// trigger the popup if we at least make this much money

	public void Show () {
		var gameController = ClickerGameController.Instance;
		double totalSeconds = gameController.SecondsSinceLastSave();
		double amountEarned = gameController.EarningsSinceLastSave(true);	// because we are about to show the popup, don't boost money.
		gameController.AddCash(amountEarned, true);	// again because we are about to show the popup, don't boost money.

        var tutMan = TutorialManager.Instance;

		if (totalSeconds < WELCOME_BACK_TIMEOUT || 
			amountEarned < WELCOME_BACK_MIN_CASH || 
			AdBoostManager.Instance.ShowedAd || 
            tutMan.CurrentTutorial != null || 
            !tutMan.IsComplete(Tutorial.TutorialType.CauseDoomsday) ||
            !tutMan.IsComplete(Tutorial.TutorialType.DoomsdayIntro))
		{
			// don't trigger the popup from first open
			// don't trigger if we did an ad, we're trying to make them do ads!
			AdBoostManager.Instance.ShowedAd = false;
			TutorialManager.Instance.WelcomeBack = false;
			return;
		}

        TutorialManager.Instance.WelcomeBack = true;
        Show(totalSeconds, amountEarned);
    }

	public void Show (double totalSeconds, double amountEarned) {
        string welcomeText = LocalizationManager.Instance.GetLocalizedText("Welcome_Back_Description", "You were offline for {0} and earned");
        offlineTimeLabel.SetText(string.Format(welcomeText, ClickerHelpers.DoubleToTimeLongVersion((float)totalSeconds)));
		earnedAmountLabel.text = ClickerHelpers.PrettyPrintDouble(amountEarned, 2, false);
		GetComponent<Popup> ().OpenPopup ();

		StartCoroutine (OddballManager.Instance.UpdateUserState ());

		SoundManager.Instance.PlaySoundType (ClickerSound.nufPopup, 0.35f);
	}
}
