using UnityEngine;

/// <summary>
/// Asks the player to rate the game (after a location is bought) until they have rated it,
/// here or from the settings.
/// </summary>
public class RateGamePopup : SingletonInstance<RateGamePopup>
{
	private const string RatedKey = "HasRatedGame";

	public Popup Popup;

	public void ShowRateGame()
	{
		if (PlayerPrefs.GetInt(RatedKey, 0) == 0)
		{
			Popup.OpenPopup();
		}
	}

	public void DoRateGame()
	{
		PlayerPrefs.SetInt(RatedKey, 1);
		Application.OpenURL(Links.RateGame());
		Popup.ClosePopup();
	}

	public void OnLaterClicked()
	{
		Popup.ClosePopup();
	}
}
