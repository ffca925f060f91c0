/*
 * Shows the gold total as a grouped whole number using the N0 format, filled in on enable and
 * updated on every gold change event until destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoldDisplay : MonoBehaviour
{
	public Text GoldText;
    
    public void Start()
    {
		ClickerGameController.GoldChangedEvent += OnGoldChanged;
	}

	void OnDestroy()
	{
		ClickerGameController.GoldChangedEvent -= OnGoldChanged;
	}

	void OnEnable()
	{
		OnGoldChanged(ClickerGameController.Instance.CurrentGoldTotal);
	}

	void OnGoldChanged(double newValue)
	{
		if (GoldText != null)
		{
			GoldText.SetText(newValue.ToString("N0"));
		}
	}
}
