/*
 * Shows a modal reward popup for an inbox message, filling its title and body, showing only the
 * currency rows with positive amounts, and blocking the caller's coroutine until the popup starts
 * its exit animation. Awake hooks that animation event to set Closed, which ShowModalPopup resets
 * on each call.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DCInboxPopup : MonoBehaviour
{
	public Popup Popup;
	public Text TitleText;
	public string DefaultTitleText;
	public Text MessageText;
	public string DefaultMessageText;
	public Text SoftCurrencyText, PremiumCurrencyText, MutantText;
	public GameObject SoftCurrencyContainer, PremiumCurrencyContainer, MutantContainer;
	
	#region Private Variables
	bool Closed { get; set; }
	#endregion
	
	#region Monobehaviour Functions
	void Awake()
	{
		Popup.OnExitAnimationStart += OnExitAnimationStart;
	}
	
	#endregion
	
	#region Public Functions
	public IEnumerator ShowModalPopup(string title, string message, double softCurrency, int premiumCurrency, double mutants)
	{
		// Reset on each call so that a later popup waits for its own close and not a previous one.
		Closed = false;
		
		SetDefaultText(TitleText, title, DefaultTitleText);
		SetDefaultText(MessageText, message, DefaultMessageText);
		
		SoftCurrencyContainer.SetActive(softCurrency > 0);
		ClickerHelpers.PrettyPrintDoubleWithLabelStrippingZeros(softCurrency, SoftCurrencyText, 2, false);
		
		PremiumCurrencyContainer.SetActive(premiumCurrency > 0);
		// Formatted with group separators and no decimals, so 1500 becomes "1,500" under an
		// English culture.
		PremiumCurrencyText.SetText(premiumCurrency.ToString("N0"));
		
		MutantContainer.SetActive(mutants > 0);
		ClickerHelpers.PrettyPrintDoubleWithLabelStrippingZeros(mutants, MutantText, 2, false);
		
		Popup.OpenPopup();
		
		// Popup blocks the app from any input, must be closed before we can continue.
		yield return new WaitUntil(() => { return Closed; });
	}
	#endregion
	
	#region Private Functions
	void SetDefaultText(Text text, string messageText, string defaultText)
	{
		// A null or empty message text falls back to the inspector-set default.
		if(string.IsNullOrEmpty(messageText))
		{
			text.SetText(defaultText);
		}
		else
		{
			text.SetText(messageText);
		}
	}
	#endregion
	
	#region Event Handlers
	void OnExitAnimationStart()
	{
		Closed = true;
	}
	#endregion
}
