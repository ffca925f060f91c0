/*
 * Cycles the quantity used per purchase through 1, 10 and 50, storing the chosen index in
 * PlayerPrefs (read in Start, written in OnDisable). Refresh lights the matching indicator, sets
 * the label and pushes the quantity to ClickerGameController.PurchaseMulitplier.
 */
using UnityEngine;
using UnityEngine.UI;


public class BuyMultiplierButton : MonoBehaviour
{
	public Text MultiplierLabel;
	public GameObject[] MultiplierIndicators;
	public DCButton multibuyButton;
	
	private int CurrentIndex { get; set; }
	/// <summary>
	/// CurrentIndex must stay within 0 to 2 to index BuyMultipliers, including a value restored
	/// from PlayerPrefs.
	/// </summary>
	public int CurrentMultiplier { get { return BuyMultipliers[CurrentIndex]; } }
	
	private int[] BuyMultipliers = new int[] { 1, 10, 50 };
	
	
	// Use this for initialization
	void Start()
	{
		CurrentIndex = PlayerPrefs.GetInt("BuyMultiplier", 0);
		Refresh();
	}
	
	
	void OnDisable()
	{
		PlayerPrefs.SetInt("BuyMultiplier", CurrentIndex);
	}
	
	
	public void ResetState()
	{
		CurrentIndex = 0;
		Refresh();
	}
	
	
	public void Refresh()
	{
		SetMultiButtonLights();
		MultiplierLabel.text = "+" + CurrentMultiplier.ToString();
		
		ClickerGameController.Instance.PurchaseMulitplier = CurrentMultiplier;
	}
	
	
	public void OnClick()
	{
		// Wraps 0→1→2→0, so the quantity goes 1, 10, 50 and back to 1; the first tap also clears
		// the call-to-action look.
		CurrentIndex = (CurrentIndex + 1) % BuyMultipliers.Length;
		if(multibuyButton.CallToActionEnabled)
		{
			multibuyButton.CallToActionEnabled = false;
		}
		Refresh();
	}
	
	
	private void SetMultiButtonLights()
	{
		if (MultiplierIndicators != null)
		{
			for (int i = 0; i < MultiplierIndicators.Length; i++)
			{
				// Indicator i lights only when i equals the index, so the indicators must be in
				// the same order as BuyMultipliers.
				MultiplierIndicators[i].SetActive(i == CurrentIndex);
			}
		}
	}

	public void SetMultiBuyButtonHighlighted()
	{
		multibuyButton.interactable=true;
		multibuyButton.CallToActionEnabled=true;
	}
	
	public void SetMultiBuyButtonInteractable(bool isInteractable)
	{
		multibuyButton.interactable=isInteractable;
	}
}
