/*
 * Builds a share image from an apocalypse's layered sprites, a randomly picked environment and two
 * localized captions, then asks the share manager for a screenshot of it. Captions are rebuilt
 * whenever localization loads. Share sends whatever Populate last stored.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

using MelriLor.Core;

public class SocialSharePanel : MonoBehaviour
{
	public Text DoomsdayCountText;
	public Text MutantCountText;	
	public Image BackgroundLayer;
	public Image ApocalypseBehindLayer;
	public Image EnvironmentLayer;
	public Image ApocalypseLayer;
	public List<SocialShareData> Environments;

	private SocialShareData m_apocalypseData;
	private SocialShareData m_environmentData;
	private int m_apocalypseIndex;
    private string m_doomsdayText;
    private string m_mutantText;

	/// <summary>
	/// This handler is removed in OnDestroy, so a destroyed panel is not refreshed.
	/// </summary>
	private void Awake()
	{
		LocalizationManager.Instance.onLocalizationLoaded += RefreshText;
	}

	private void OnDestroy()
	{
		LocalizationManager.Instance.onLocalizationLoaded -= RefreshText;
	}

	private void RefreshText()
	{
        // The doomsday number is lifetime resets plus one, so with no resets the default text
        // reads Doomsday #1.
        m_doomsdayText = string.Format(LocalizationManager.Instance.GetLocalizedText("Social_Doomsdays", "Doomsday #{0}" ),
            (ClickerGameController.Instance.LifeTimeResets + 1).ToString("N0")
            );

		m_mutantText = string.Format(LocalizationManager.Instance.GetLocalizedText("Social_Mutants", "{0} Mutants!"),
            ClickerHelpers.PrettyPrintDoubleWithLabelStrippingZeros(InvestorManager.Instance.LifeTimeInvestorsEarned, 0, false)
        );

		DoomsdayCountText.text = m_doomsdayText;
		MutantCountText.text = m_mutantText;
	}
	
	public void Populate(ApocalypseDataManager.ApocalypseData data)
	{
		if(data != null)
		{
			m_apocalypseData = data.LoadedShareData;
			m_apocalypseIndex = data.Index;
			// A new random environment is chosen on every Populate call.
			m_environmentData = Environments.GetRandom();
			RefreshText();

			BackgroundLayer.sprite = m_apocalypseData.BackgroundLayer;
			EnvironmentLayer.sprite = m_environmentData.EnvironmentLayer;
			ApocalypseBehindLayer.sprite = m_apocalypseData.BehindApocalypseLayer;
			ApocalypseLayer.sprite = m_apocalypseData.ApocalypseLayer;

			// Layers without a sprite are hidden rather than drawn blank.
			BackgroundLayer.enabled = BackgroundLayer.sprite != null;
			EnvironmentLayer.enabled = EnvironmentLayer.sprite != null;
			ApocalypseBehindLayer.enabled = ApocalypseBehindLayer.sprite != null;
			ApocalypseLayer.enabled = ApocalypseLayer.sprite != null;
		}
		else
		{
			// With null data the sprites are cleared, but the index and environment from the
			// previous call are kept.
			m_apocalypseData = null;
			BackgroundLayer.sprite = null;
			EnvironmentLayer.sprite = null;
			ApocalypseBehindLayer.sprite = null;
			ApocalypseLayer.sprite = null;
		}
		
		
	}



	public void Share()
	{

		// The screenshot is requested before the storage permission is checked. Analytics and
		// closing the panel happen only when permission is granted; otherwise an error popup is
		// shown.
		SocialShareManager.Instance.SetSharedApocalypseIndex(m_apocalypseIndex);
		SocialShareManager.Instance.DoSocialScreenshot(m_apocalypseData,m_environmentData, m_doomsdayText,m_mutantText);
		if(!RequestAndroidPermissions.CheckPermissions( new []{"android.permission.WRITE_EXTERNAL_STORAGE"}))
		{
			MessagePopup.ShowErrorMessage("ExternalWriteStorage_Permissions_Popup_Text", "Button_Share");
		}
		else
		{
			ClickerAnalytics.Instance.ReportSocialShare(m_apocalypseIndex, "UNKNOWN");
			GetComponentInParent<DoomsdayScreenController>().CloseSharePanel();
		}
	}
	
}
