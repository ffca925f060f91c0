using MelriLor.Store;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The sale banner on the shop's HUD button: shown while any sale runs, titled by the sale of
/// the highest priority.
/// </summary>
public class ShopButtonBanner : MonoBehaviour
{
	public GameObject Banner;
	public Text Title;

	public void Refresh(SaleInformation changed)
	{
		SaleInformation top = null;
		foreach (SaleInformation sale in StoreManager.Instance.ActiveSales)
		{
			if (top == null || sale.Priority > top.Priority)
			{
				top = sale;
			}
		}

		Banner.SetActive(top != null);
		if (top != null && Title != null)
		{
			Title.text = LocalizationManager.Instance.GetLocalizedText(top.Data["Title"].ToString(), "Sale");
		}
	}
}
