/*
 * Returns the HUD to its home view. Pressing home switches off the ad boost button and every
 * launcher button that is on by sending each a simulated click, then scrolls every casino list to
 * the top. Start collects the scroll rects once, including those on inactive objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class HomeButton : MonoBehaviour
{
	private List<SproingyScrollRect> scrolls;
	public DCToggle AdBoostIviButton;

	void Start()
	{
		scrolls = new List<SproingyScrollRect>();
		foreach (CasinoController controller in CasinoManager.Instance.casinoControllers)
		{
			SproingyScrollRect scroll = controller.GetComponentInChildren<SproingyScrollRect>(true);
			if (scroll != null)
			{
				scrolls.Add(scroll);
			}
		}
	
	}

	public void OnHomePressed()
	{
		// Deselect the adboost button, if there is one present
		if (AdBoostIviButton != null)
		{
			if (AdBoostIviButton.isOn)
			{
				AdBoostIviButton.OnPointerClick(new PointerEventData(EventSystem.current));
			}
		}


		foreach (PopupLauncher button in ClickerGameController.Instance._clickerUIController.Buttons)
		{
			if (button.Button.isOn)
			{
				button.Button.OnPointerClick(new PointerEventData(EventSystem.current));
			}
		}

		foreach(SproingyScrollRect scroll in scrolls)
		{
			// A verticalNormalizedPosition of 1 is the top of the scroll content.
			scroll.verticalNormalizedPosition = 1;
		}
	}
}
