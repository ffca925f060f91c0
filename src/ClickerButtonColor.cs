/*
 * Swaps an Image between an on and an off sprite, starting off and flipping on each
 * ChangeButtonState call.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClickerButtonColor : MonoBehaviour 
{
	public Image ButtonSprite;
	
	public Sprite OnSprite;
	
	public Sprite OffSprite;

	private bool IsOn { get; set; }
	
	// Use this for initialization
	private void Start() 
	{
		IsOn = false;
		
		Refresh();
	}
	
	public void ChangeButtonState()
	{
		// Without an Image the state is left unchanged rather than toggled unseen.
		if(ButtonSprite != null)
		{
			IsOn = !IsOn;
			
			Refresh();
		}
	}
	
	public void ForceOff()
	{
		if (ButtonSprite != null)
		{
			IsOn = false;			
			Refresh();			
		}
	}
	
	private void Refresh()
	{
		//set state of background button
		if(ButtonSprite != null)
		{
			ButtonSprite.sprite = IsOn ? OnSprite : OffSprite;
		}
	}
}
