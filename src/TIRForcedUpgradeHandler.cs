using MelriLor.PCubed.AppIntegration;
using UnityEngine;

/// <summary>
/// Gives the server's forced-upgrade prompt the game's own words once the strings are loaded.
/// </summary>
public static class TIRForcedUpgradeHandler
{
	public static void OnLocalizationLoaded()
	{
		ForceUpgradeHandler handler = Object.FindObjectOfType<ForceUpgradeHandler>();
		if (handler != null)
		{
			LocalizationManager localization = LocalizationManager.Instance;
			handler.Title = localization.GetLocalizedText("ForceUpgrade_Title", "Update Required");
			handler.Body = localization.GetLocalizedText("ForceUpgrade_Body", "A new version of the game is available. Please update to keep playing.");
			handler.Button = localization.GetLocalizedText("ForceUpgrade_Button", "Update");
		}
	}
}
