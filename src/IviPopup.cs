/*
 * Runs the drone video-reward popup. ShowIviPopup fills the text with the current multiplier and
 * duration, then opens the popup. WatchVideoClick checks connectivity, blocks input and asks the
 * advertising manager for a video. OnVideoWatched closes the popup, unblocks input, ends the
 * linked IVIPresent and sets the drone's next-seen time from the cooldown. A rewarded watch grants
 * ExtraMultiplier for Seconds; otherwise, as with OnLaterPressed, one saveable action is counted
 * and the game saves. The drone character is hidden while the MessagePopup opens and shown again
 * after it closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using MelriLor.Core;

public class IviPopup : SingletonInstance<IviPopup>
{
	public Popup Popup;
	public GameObject DroneCharacter;
	public Text DroneText;

	private int ExtraMultiplier
	{
		// Base drone multiplier plus the perk bonus; e.g. 3 plus 2 gives 5.
		get { return FairieManager.Instance.IVIDroneMultiplierValue + OddballManager.Instance.PerksManager.GetDroneMultiplierBonus(); }
	}

	private int Seconds
	{
		get { return FairieManager.Instance.IVIDroneMultiplierDuration; }
	}

    /// <summary>
    /// Set through SetIviPresent and cleared when the video result arrives or Later is pressed.
    /// </summary>
    IVIPresent m_present;
	void Start()
	{
		SingletonInstance<MessagePopup>.Instance.Popup.OnEnterAnimationStart += OnEnterAnimationStart;
		SingletonInstance<MessagePopup>.Instance.Popup.OnExitAnimationEnd += OnExitAnimationEnd;
	}

	void OnEnterAnimationStart()
	{
		DroneCharacter.SetActive(false);
	}

	void OnExitAnimationEnd()
	{
		DroneCharacter.SetActive(true);
	}

	private void OnVideoWatched(bool awardUser)
	{
		Log.Debug("watched" +awardUser);
		Popup.ClosePopup();
		ClickerGameController.Instance._clickerUIController.UnblockInput();

        // Tells the present whether a reward was given before killing it, then drops the reference
        // so it is handled once.
        if(m_present!=null)
        {
            m_present.ShowSuperchargerText = awardUser;
            m_present.SetState(IVIState.Kill);
            m_present = null;
        }

		var gameController = ClickerGameController.Instance;
		// The cooldown starts from now whether or not the user was rewarded.
		gameController.IVIDroneNextSeen = System.DateTime.Now.AddSeconds(FairieManager.Instance.IVIDroneCooldownSeconds);

		if (awardUser)
		{
			AdBoostManager.Instance.SetExtraMultiplier(ExtraMultiplier, Seconds);
		}
		else
		{
			gameController.SaveableActions++;
			gameController.SaveData(false);
		}
	}

    public void SetIviPresent(IVIPresent present)
    {
        m_present = present;
    }

	public void ShowIviPopup()
	{
		if(DroneText!=null)
		{
			var format = LocalizationManager.Instance.GetLocalizedText("Video_Drone_Text", "Human! I will boost your Supercharger to <color=#ffdd16>{0}x</color> for <color=#ffdd16>{1}s</color> by watching my video! ");
			// {0} receives the multiplier and {1} the duration in seconds.
			var displayText = string.Format(format, ExtraMultiplier, Seconds);
			DroneText.SetText(displayText);
		}

        Popup.OpenPopup();
		SoundManager.Instance.PlaySoundType(ClickerSound.dronePopup, 0.2f, false, false);
	}

	public void WatchVideoClick()
	{
		// When offline the helper shows its error and no video or block is started.
		if (ClickerHelpers.ShowErrorIfOffine())
		{
			return;
		}

        if (m_present != null)
        {
            m_present.OnVideoWatchStart();
        }

		ClickerAnalytics.Instance.ReportCTAEvent(false, "Drone IVI", "IVI", "Premium");
		ClickerGameController.Instance._clickerUIController.BlockInput();
		SingletonInstance<AdvertisingManager>.Instance.ShowVideo(OnVideoWatched);
	}

    IEnumerator DebugWatchVideo()
    {
        yield return new WaitForSeconds(3);
        OnVideoWatched(true);
    }

	public void OnLaterPressed()
	{
        if(m_present!=null)
        {
            // Declining sends the present to Leaving instead of Kill.
            m_present.SetState(IVIState.Leaving);
            m_present = null;
        }

		Popup.ClosePopup();
        m_present = null;

		var gameController = ClickerGameController.Instance;
		gameController.IVIDroneNextSeen = System.DateTime.Now.AddSeconds(FairieManager.Instance.IVIDroneCooldownSeconds);

		gameController.SaveableActions++;
		gameController.SaveData(false);
	}
}
