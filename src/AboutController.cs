/*
 * Drives the about panel. It shows session and lifetime earnings, total investors and a reset
 * count, refreshed every frame. Its button handlers open rating, support and more-games pages,
 * achievement and cloud-save screens, run a hard reset and close the Settings popup. When the
 * local user is not authenticated, the achievement and saved-games handlers first sign in,
 * blocking UI input until the sign-in callback runs. The support and more-games handlers check the
 * offline state before opening anything.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;


public class AboutController : MonoBehaviour
{
	public Text SessionEarnings;
	public Text LifetimeEarnings;
	public Text TotalInvestors;
	public Text TotalResets;
	/// <summary>
	/// Holds the web view from the latest more-games click; each click replaces it with a new
	/// instance.
	/// </summary>
	private WebView m_WebView;

	private void Start()
	{
		// Fills the labels before the first frame so the panel never shows empty text.
		UpdateText();
	}

	private void OnEnable()
	{
		MusicManager.Instance.PlayMainTheme(true, false);
	}

	private void Update()
	{
		// Refreshing every frame keeps the earnings labels in step with money earned while the
		// panel is open.
		UpdateText();
	}

	public void OnRateClicked()
	{
		RateGamePopup.Instance.DoRateGame();
	}

	public void OnSupportClicked()
	{
		// A true result ends the click before any URL is built or opened.
		if(ClickerHelpers.ShowErrorIfOffine())
		{
			return;
		}

		// A nonzero ID is appended as a currentid parameter, so ID 42 gives the support link
		// followed by "&currentid=42". The "&" separator relies on the support link already
		// carrying a query string.
		if(TIRPCubedManager.Instance.PCubedID != 0)
		{
			string url = string.Format("{0}&currentid={1}", Links.CustomerSupport(), TIRPCubedManager.Instance.PCubedID);
			Application.OpenURL(url);
		}
		else
		{
			string url = Links.CustomerSupport();
			Application.OpenURL(url);
		}
	}

	public void OnMoreGamesClicked()
	{
		if(ClickerHelpers.ShowErrorIfOffine())
		{
			return;
		}

		string url = Links.MoreGames();
		m_WebView = new WebView("CrossClose");
		m_WebView.Load(new Uri(url));
		m_WebView.Show();
	}

	public void OnGameCenterClicked()
	{
		// Both platform buttons share one method, which chooses the sign-in path by platform.
		ShowAcheivementsUI();
	}

	public void OnGooglePlayClicked()
	{
		ShowAcheivementsUI();
	}

	public void OnGooglePlaySavedGamesClicked()
	{
		//try to show saved games
		CloudSaveManager manager = CloudSaveManager.Instance;

		// A signed-in user goes straight to the saved-games UI; otherwise input is blocked while
		// sign-in runs.
		if(Social.localUser.authenticated)
		{
			manager.ShowUI();
		}
		else
		{
			//Try to sign in and then show
			ClickerGameController.Instance._clickerUIController.BlockInput();
			ClickerGameController.Instance.DoSocialSignIn(false, (success) =>
			{
				// Input is unblocked before checking the result, so the UI is released on both
				// success and failure.
				ClickerGameController.Instance._clickerUIController.UnblockInput();
				if(success)
				{
					manager.ShowUI();
					
				}
				else
				{
					MessagePopup.ShowErrorMessage("Dialog_SocialSignIn_GooglePlay_CloudSave", "Dialog_SocialSignIn_Title");
				}
			});
		}
	}

	private void ShowAcheivementsUI()
	{
		// Authenticated users see achievements at once, Android tries a sign-in first, and every
		// other platform gets the Game Center error with no sign-in attempt.
		if(Social.localUser.authenticated)
		{
			Social.ShowAchievementsUI();
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			//Sign in and then show
			ClickerGameController.Instance._clickerUIController.BlockInput();
			ClickerGameController.Instance.DoSocialSignIn(false, (success) =>
			{
				ClickerGameController.Instance._clickerUIController.UnblockInput();
				if(success)
				{
					Social.ShowAchievementsUI();
				}
				else
				{
					MessagePopup.ShowErrorMessage("Dialog_SocialSignIn_GooglePlay", "Dialog_SocialSignIn_Title");
				}
			});
		}
		else
		{
			MessagePopup.ShowErrorMessage("Dialog_SocialSignIn_GameCenter", "Dialog_SocialSignIn_Title");
		}
	}

	public void OnResetClicked()
	{
		ClickerGameController.Instance.HardResetGame();
	}

	public void OnCloseClicked()
	{
		// The popup is looked up by the name "Settings"; if none is found, the click does nothing.
		var popup = PopupManager.Instance.Get("Settings");
		if(popup != null)
		{
			popup.ClosePopup();
		}
	}

	private void UpdateText()
	{
		// Session earnings strip trailing zeros, while lifetime earnings use the plain labelled
		// format.
		ClickerHelpers.PrettyPrintDoubleWithLabelStrippingZeros(ClickerGameController.Instance.CurrentSessionCashTotal, SessionEarnings);
		ClickerHelpers.PrettyPrintDoubleWithLabel(ClickerGameController.Instance.LifeTimeEarnings, LifetimeEarnings);

		// The shown count is resets plus one, formatted by "N0" with group separators and no
		// decimals; 1234 resets show "1,235" in an English culture.
		TotalResets.text = (ClickerGameController.Instance.LifeTimeResets + 1).ToString("N0");
		ClickerHelpers.PrettyPrintDoubleWithLabelStrippingZeros(InvestorManager.Instance.LifeTimeInvestorsEarned, TotalInvestors, 0, false);
	}
}
