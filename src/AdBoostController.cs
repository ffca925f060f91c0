/*
 * Runs the ad-boost wheel popup. The user watches a rewarded video to earn a spin, then spins the
 * pressure gauge, and the chosen zone's multiplier is passed to AdBoostManager. SpinAvailable
 * decides whether the spin or the watch-ad button is visible. While the manager's extra (drone)
 * multiplier is above 1, the watch-ad button stays visible but disabled with a drone message
 * instead. Video readiness comes from AdBoostVideoCacher events and AdvertisingManager, and the UI
 * refreshes whenever the manager's multipliers change.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using MelriLor.Core;

public class AdBoostController : MonoBehaviour
{
	#region Public Inspector Properties
	public Popup Popup;
	public PressureGauge PressureGauge; 
	public Button WatchAdButton;
	public Text WatchAdText; 
	public Text NoVideoText;
	public GameObject LoadingBar;
	public Button SpinButton;

	[Header("Upgrade Button")]
	public GameObject UpgradeButtonContainer;
	public DCButton UpgradeButton;
	#endregion

	#region Public Properties
	/// <summary>
	/// True from the spin click until the coroutine finishes, which is 6.5 seconds later.
	/// </summary>
	public bool IsSpinning { get; private set; }
	/// <summary>
	/// Set when the popup opens before the wheel has ever been spun, or after a rewarded video
	/// completes; cleared when a spin starts.
	/// </summary>
	public bool SpinAvailable { get; private set; }
	#endregion
	
	#region Unity Overrides
	void Awake() 
	{
		SpinAvailable = false;
		IsSpinning = false;

		//Registration
		Popup.OnEnterAnimationEnd += OnEnterAnimationEnd;

		// Subscribed in Awake rather than OnEnable, so these handlers also fire while the popup is
		// hidden; the video handlers check activeInHierarchy for that reason.
		AdBoostManager.Instance.onMultiplierChanged += RefreshVideoUI;
		AdBoostManager.Instance.onExtraMultiplierChanged += OnExtraMultiplierChanged;

		AdBoostVideoCacher.OnVideoReadyEvent += OnVideoReady;
		AdBoostVideoCacher.OnVideoAttemptsMaxxedEvent += OnVideoCachingFailed;

		TutorialManager.Instance.OnTutorialEnded += OnTutorialEnded;
	}

	void OnExtraMultiplierChanged()
	{
		// The looping drone sound stops once the extra multiplier falls to 1; the UI then leaves
		// the drone state and the cacher is reset.
		if(AdBoostManager.Instance.ExtraMultiplier <= 1)
		{
			SoundManager.Instance.StopSound(ClickerSound.wheelSpinCrazy);
		}
		
		RefreshUI();
		CacheVideo(true);
	}

	private void OnTutorialEnded(Tutorial tutorial)
	{
		// When the notifications tutorial ends, this popup closes and the launcher at index 1 of
		// the UI controller's Buttons is toggled off.
		if(tutorial.Type == Tutorial.TutorialType.EnableNotifications)
		{
			OnCloseClicked();
			PopupLauncher button = ClickerGameController.Instance._clickerUIController.Buttons[1];
			button.Button.isOn = false;
		}
	}

	void OnEnterAnimationEnd()
	{
		TutorialManager.Instance.StartTutorial(Tutorial.TutorialType.UsePressureGauge);
	}

	void OnEnable()
	{
		// A spin is available if the wheel has not been spun yet
		if(!AdBoostManager.Instance.HasSpunWheelOnce) 
		{
			SpinAvailable = true; 
		}

		RefreshUI();
		CacheVideo(true);

		MusicManager.Instance.PlayMusic(MusicTrackType.Wheel);

		// The drone sound plays only while an extra multiplier is active; OnDisable and
		// OnExtraMultiplierChanged stop it.
		if(AdBoostManager.Instance.ExtraMultiplier > 1)
		{
			SoundManager.Instance.PlaySoundType(ClickerSound.wheelSpinCrazy, true, 0.3f);
		}
	}

	private void CacheVideo(bool resetCacher = false)
	{
		AdBoostVideoCacher.Instance.CacheVideo(resetCacher);
	}

	void OnDisable() 
	{
		// The Instance checks keep teardown from failing when the managers are no longer
		// available.
		if(MusicManager.Instance != null && MusicManager.Instance.IsCurrentlyPlaying(MusicTrackType.Wheel))
		{
			MusicManager.Instance.PlayMainTheme(true, false);
		}

		if(SoundManager.Instance != null)
		{
			SoundManager.Instance.StopSound(ClickerSound.wheelSpinCrazy);
		}
	}

	void OnDestroy()
	{
		// The static cacher events are always removed, while the manager events are removed only
		// if each manager still exists.
		AdBoostVideoCacher.OnVideoReadyEvent -= OnVideoReady;
		AdBoostVideoCacher.OnVideoAttemptsMaxxedEvent -= OnVideoCachingFailed;

		if(AdBoostManager.Instance != null)
		{
			AdBoostManager.Instance.onMultiplierChanged -= RefreshVideoUI;
			AdBoostManager.Instance.onExtraMultiplierChanged -= OnExtraMultiplierChanged;
		}

		if(TutorialManager.Instance != null)
		{
			TutorialManager.Instance.OnTutorialEnded -= OnTutorialEnded;
		}
	}
	#endregion

	#region Private Methods
	private void OnVideoReady(bool ready)
	{
		if(gameObject.activeInHierarchy)
		{
			RefreshVideoUI();
		}
	}

	private void OnVideoCachingFailed()
	{
		if(gameObject.activeInHierarchy)
		{
			RefreshVideoUI();
			NoVideoText.SetText("AdBoost_NoVideos");
			LoadingBar.SetActive(false);
		}
	}

	private void RefreshUI()
	{
		bool isDrone = AdBoostManager.Instance.ExtraMultiplier > 1;

		// In the drone case this toggle is skipped because RefreshVideoUI hides the spin button
		// and shows the watch-ad button itself.
		if(!isDrone)
		{
			SpinButton.gameObject.SetActive(SpinAvailable);

			WatchAdButton.gameObject.SetActive(!SpinAvailable);
		}

		RefreshVideoUI();

		PressureGauge.SetWheelType();

		if(UpgradeButtonContainer != null && UpgradeButton != null)
		{
			// The upgrade button appears only after the shop screen is unlocked and the 4x wheel
			// has not been bought.
			bool show = TutorialManager.Instance.IsUnlocked(TutorialManager.Unlockable.ShopScreen) && !ClickerGameController.Instance.HasBought4xWheel;
			UpgradeButtonContainer.SetActive(show);
		}

	}

	private void RefreshVideoUI()
	{
		bool isDrone = AdBoostManager.Instance.ExtraMultiplier > 1;
		
		if(isDrone)
		{
			WatchAdButton.interactable = false;
			NoVideoText.SetText("AdBoost_Drone");
			LoadingBar.SetActive(false);
			
			SpinButton.gameObject.SetActive(false);
			WatchAdButton.gameObject.SetActive(true);
		}
		else
		{
			bool connected = NetworkState.CurrentState != NetworkState.Status.Offline;
			bool videoAvailable = AdvertisingManager.Instance.VideoAvailable;
			
			WatchAdButton.interactable = videoAvailable && connected;

			// A call-to-action event is reported on every refresh with a ready video, and the
			// button is highlighted only while no wheel multiplier is active (CurrentMultiplier
			// 1).
			if(videoAvailable && connected)
			{
				ClickerAnalytics.Instance.ReportCTAEvent(true, "Wheel IVI", "IVI", "Premium");
				(WatchAdButton as DCButton).CallToActionEnabled = AdBoostManager.Instance.CurrentMultiplier == 1;
			}
			else if(!connected)
			{
				NoVideoText.SetText("AdBoost_Offline");
				LoadingBar.SetActive(false);
			}
			else
			{
				NoVideoText.SetText("AdBoost_Ads_Unavailable");
				// When online but no video is ready, the loading bar stays on because OnVideoReady
				// may still arrive; when caching gives up, OnVideoCachingFailed hides the bar.
				LoadingBar.SetActive(true);
			}
		}
	}

	public void OnWatchAdClicked()
	{
		if(NetworkState.CurrentState == NetworkState.Status.Offline)
		{
			// The offline branch returns early, so the big-win sound is not stopped in that case.
			RefreshVideoUI();
			return;
		}
		else
		{
			WatchAdText.SetText("Wheel_AwardingSpin");
			
			if(AdvertisingManager.Instance.VideoAvailable)
			{
				ClickerAnalytics.Instance.ReportCTAEvent(false, "Wheel IVI", "IVI", "Premium");
				SpinButton.gameObject.SetActive(false);
				WatchAdButton.gameObject.SetActive(false);

				// Both buttons are hidden while the video plays, and ShowedAd stays true until
				// OnAdvertisementShown clears it.
				AdvertisingManager.Instance.ShowVideo(OnAdvertisementShown);
				AdBoostManager.Instance.ShowedAd = true;
			}
			else
			{
				CacheVideo();
			}
		}

		SoundManager.Instance.StopSound(ClickerSound.wheelBigWin);
	}

	private void OnAdvertisementShown(bool awardUser)
	{
		// A completed video grants a spin; an interrupted one shows an error and starts caching
		// another video. Either way, RefreshUI then shows the matching button.
		if(awardUser)
		{
			SpinAvailable = true;
		}
		else
		{
			MessagePopup.ShowErrorMessage("AdBoost_VideoInterruptedText", "AdBoost_VideoInterruptedTitle");
			CacheVideo();
		}

		RefreshUI();
		AdBoostManager.Instance.ShowedAd = false;
	}

	public void OnSpinClicked()
	{
		WatchAdText.text = string.Empty;
		WatchAdText.SetText(string.Empty);
		// Input is blocked and the canvas group is made non-interactable until the coroutine
		// restores both after the spin.
		ClickerGameController.Instance._clickerUIController.BlockInput();

		WatchAdText.canvas.GetComponent<CanvasGroup>().interactable = false;
		SpinButton.gameObject.SetActive(false);
		WatchAdButton.gameObject.SetActive(false);
		SpinAvailable = false;
		// Marking the wheel as spun stops OnEnable from granting the free first spin again.
		AdBoostManager.Instance.HasSpunWheelOnce = true;
		IsSpinning = true;

		ClickerAnalytics.Instance.RecordWheelSpin();

		// The next video starts caching while the wheel animates.
		CacheVideo();

		PressureGauge.StartAnimation();

		StartCoroutine(HackOnAnimationComplete());

		SoundManager.Instance.StopSound(ClickerSound.wheelBigWin);
		SoundManager.Instance.PlaySoundType(ClickerSound.wheelSpin, 0.25f);
	}

	//This is a workaround as the mask and animation do not fit together properly
	IEnumerator HackOnAnimationComplete()
	{
		// The result is applied 4.5 seconds after the click, and input is restored 2 seconds after
		// that.
		yield return new WaitForSeconds(4.5f);
		OnAnimationComplete();
		yield return new WaitForSeconds(2f);
		WatchAdText.canvas.GetComponent<CanvasGroup>().interactable = true;
		IsSpinning = false;

		ClickerGameController.Instance._clickerUIController.UnblockInput();
	}

	public void OnAnimationComplete()
	{
		// With no chosen zone the multiplier is left unchanged, but the UI still refreshes. A zone
		// with multiplier 2 makes the manager set 2 and start a new expiry timer.
		if(PressureGauge.ChosenZone != null)
		{
			int newMultiplier = PressureGauge.ChosenZone.Multiplier;
			AdBoostManager.Instance.SetMultiplier(newMultiplier);
		}
		RefreshUI();
	}

	public void OnUpgradeClicked()
	{
		ClickerGameController.Instance._clickerUIController.OpenBoostsStore();
	}

	public void OnCloseClicked()
	{
		// The popup is looked up by this GameObject's own name.
		Popup popup = PopupManager.Instance.Get(gameObject.name);
		if(popup != null) 
		{
			popup.ClosePopup();
		}
	}

	#endregion
}
