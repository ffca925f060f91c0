using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Store;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One gold product in the IAP store: its gold (with any sale), its price, its picture (the
/// image named as the product) and the hot-deal badge; the buy button starts the purchase.
/// </summary>
public class IAPPurchaseObjectController : MonoBehaviour
{
	public Text AmountText;
	public Text PriceText;
	public Image Icon;
	public GameObject HotDealBadge;

	private StoreProduct m_product;

	public void SetData(StoreProduct product, List<IAPStoreController.IAPImage> images)
	{
		m_product = product;
		AmountText.text = product.GetPremiumCurrency().ToString("N0");

		IPurchaseInformation pricing = product.PurchaseInformation.Pricing ?? product.DefaultPurchaseInformation.Pricing;
		PriceText.text = pricing != null ? pricing.GetLocalisedPrice() : string.Empty;

		IAPStoreController.IAPImage image = images.Find(item => item.Name == product.Identifier);
		if (Icon != null && image != null)
		{
			Icon.sprite = image.Image;
		}

		if (HotDealBadge != null)
		{
			HotDealBadge.SetActive(product.IsHotDeal());
		}
	}

	public void OnBuyClicked()
	{
		if (ClickerHelpers.ShowErrorIfOffine())
		{
			return;
		}
		Singleton<StoreManager>.Instance.Purchase(m_product);
	}
}
