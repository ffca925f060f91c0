/*
 * Runs the in-app gold store panel. OnEnable switches off the first-time-buyer sale, attaches
 * store, sale and cloud-save handlers, asks the store to restore purchases and draws the panel
 * through Refresh, which any of those events later calls again. Refresh puts one product in the
 * top slot and the next catalogue products in three slots below, and shows either the regular
 * banner or a sale banner titled by the highest-priority active sale. OnEnable does not attach the
 * purchase handlers; they are attached only by RegisterToStoreEvents, and a successful purchase
 * credits gold, saves, finishes the transaction and reports analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor;
using MelriLor.Core;
using MelriLor.Analytics;
using MelriLor.Store;

public class IAPStoreController : MonoBehaviour
{
	/// <summary>
	/// Number of slots below the top item. Refresh indexes StoreItems from 0 up to this count minus
	/// one, so that list must hold at least this many entries.
	/// </summary>
	const int StoreItemCount = 3;

	public Transform Container;

	public List<IAPImage> Images;

	public IAPPurchaseObjectController TopStoreItem;

	/// <summary>
	/// The constructor argument sets capacity only, so the list starts with no entries.
	/// </summary>
	public List<IAPPurchaseObjectController> StoreItems = new List<IAPPurchaseObjectController>(StoreItemCount);

	public Toggle IAPStoreToggle;

	public Toggle BoostsStoreToggle;

	/// <summary>
	/// Pairs a name with a sprite; the whole Images list is handed to every SetData call in
	/// Refresh.
	/// </summary>
	List<Transaction> m_incompleteTransactions = new List<Transaction>();

	[Header("Sales Widgets")]
	public GameObject RegularBanner;
	public GameObject SalesBanner;
	public Text SalesTitle;

	[Serializable]
	public class IAPImage
	{
		public string Name;
		public Sprite Image;
	}

	SaleInformation FirstTimeBuyer { get; set; }

	/// <summary>
	/// Builds the FirstTimeBuyer sale: priority 100, which GetHighestPrioritySale prefers over any
	/// active sale with a lower priority, no expiry, a 2.0 multiplier and the title key that
	/// Refresh reads from Data["Title"]. The product list starts empty and is filled by
	/// RefreshProducts. The object is then deactivated, so the panel starts hidden.
	/// </summary>
	void Awake()
	{
		FirstTimeBuyer = new SaleInformation();
		FirstTimeBuyer.Name = "FirstTimeBuyer";
		FirstTimeBuyer.Priority = 100;
		FirstTimeBuyer.Expires = DateTime.MaxValue;
		FirstTimeBuyer.ProductsIdentifiers = new List<string>();
		FirstTimeBuyer.Data = new Dictionary<string, object>();
		FirstTimeBuyer.Data.Add("Multiplier", 2.0f);
		FirstTimeBuyer.Data.Add("Title", "Iap_hot_label");

		gameObject.SetActive(false);
	}

	void OnEnable()
	{
		// Each time the panel opens the first-time-buyer sale is switched off before the handlers
		// are attached; the explicit Refresh below redraws the panel afterwards.
		Singleton<StoreManager>.Instance.DisableSale(FirstTimeBuyer);

		StoreManager.StoreUpdated += OnStoreUpdated;
		StoreManager.SaleEnabled += OnSaleChanged;
		StoreManager.SaleDisabled += OnSaleChanged;
		SingletonInstance<CloudSaveManager>.Instance.OnCloudSaveChanged += CloudSaveChanged;

		Singleton<StoreManager>.Instance.RestorePurchases();

		Refresh();

		MusicManager.Instance.PlayMainTheme();
	}

	void OnDisable()
	{
		// Removes the same four handlers that OnEnable adds, so a hidden panel stops redrawing.
		// The purchase handlers added by RegisterToStoreEvents are not removed here.
		StoreManager.StoreUpdated -= OnStoreUpdated;
		StoreManager.SaleEnabled -= OnSaleChanged;
		StoreManager.SaleDisabled -= OnSaleChanged;
		SingletonInstance<CloudSaveManager>.Instance.OnCloudSaveChanged -= CloudSaveChanged;
	}

	/// <summary>
	/// Each call adds one more handler pair, and a second call would make one purchase credit gold
	/// twice. Call it once.
	/// </summary>
	public void RegisterToStoreEvents()
	{
		StoreManager.PurchaseSucceeded += OnPurchaseSucceeded;
		StoreManager.PurchaseFailed += OnPurchaseFailed;
	}

	void CloudSaveChanged()
	{
		Refresh();
	}

	void OnStoreUpdated()
	{
		Refresh();
		RefreshProducts();
	}

	/// <summary>
	/// Rebuilds the first-time-buyer sale's identifier list from scratch, so after each store
	/// update it names every product in the current catalogue.
	/// </summary>
	void RefreshProducts()
	{
		FirstTimeBuyer.ProductsIdentifiers.Clear();

		ProductCatalogue catalogue = Singleton<StoreManager>.Instance.Catalogue;

		for (int productIndex = 0; productIndex < catalogue.Products.Count; ++productIndex)
		{
			FirstTimeBuyer.ProductsIdentifiers.Add(catalogue[productIndex].Identifier);
		}
	}

	void OnSaleChanged(SaleInformation sale)
	{
		Refresh();
	}

	public void Refresh()
	{
		ProductCatalogue catalogue = Singleton<StoreManager>.Instance.Catalogue;

		// With an empty catalogue nothing is redrawn, and the slots and banners keep their
		// previous state.
		if (catalogue.Products.Count >= 1)
		{
			int index = 0;
			// Worked example with 5 products. A player who has not bought gold sees product 1 on
			// top and products 2, 3 and 4 in the slots (j = i + 2), so product 0 is skipped. After
			// a gold purchase the top is product 0 and the slots show products 1, 2 and 3.
			if (!ClickerGameController.Instance.HasBoughtGold && catalogue.Products.Count > 1)
			{
				index = 1;
			}

			TopStoreItem.SetData(catalogue.Products[index], Images);

			for (int i = 0; i < StoreItemCount; ++i)
			{
				IAPPurchaseObjectController item = StoreItems[i];

				int j = i + index + 1;
				// A slot whose j runs past the catalogue keeps its old data. With 3 products and
				// no gold bought, only slot 0 is set, to product 2.
				if (j < catalogue.Products.Count)
				{
					item.SetData(catalogue.Products[j], Images);
				}
			}

			var sales = Singleton<StoreManager>.Instance.ActiveSales;
			if (sales.Count > 0)
			{
				// RegularBanner is optional, but SalesBanner and SalesTitle are used without a
				// null check.
				if (RegularBanner != null)
				{
					RegularBanner.SetActive(false);
				}

				SalesBanner.SetActive(true);

				SaleInformation info = GetHighestPrioritySale(sales);
				if (info != null)
				{
					// The chosen sale must carry a "Title" entry in Data, or the lookup throws. If
					// no translation is found, the text falls back to "Sale".
					string titleKey = info.Data["Title"].ToString();
					SalesTitle.text = LocalizationManager.Instance.GetLocalizedText(titleKey, "Sale");
				}
			}
			else
			{
				if (RegularBanner != null)
				{
					RegularBanner.SetActive(true);
				}
				SalesBanner.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Uses a strict comparison, so on equal priorities the first sale enumerated is kept. Returns
	/// null for an empty sequence.
	/// </summary>
	SaleInformation GetHighestPrioritySale(IEnumerable<SaleInformation> sales)
	{
		SaleInformation highestPriority = null;
		foreach (SaleInformation info in sales)
		{
			if (highestPriority == null || info.Priority > highestPriority.Priority)
			{
				highestPriority = info;
			}
		}

		return highestPriority;
	}

	public void OnCloseClicked()
	{
		// Looks up the popup registered under this game object's name and does nothing if none is
		// found.
		Popup popup = SingletonInstance<PopupManager>.Instance.Get(gameObject.name);
		if (popup != null)
		{
			popup.ClosePopup();
		}
	}

	public void OnGoldTabClicked(bool toggle)
	{
	}

	void OnPurchaseSucceeded(Transaction transaction)
	{
		// The message popup is closed even when the purchase is not applied.
		SingletonInstance<MessagePopup>.Instance.Popup.ClosePopup();

		// When the game controller is not ready, nothing is credited and FinishTransaction is not
		// called, so the transaction stays open with the store.
		if (!ClickerGameController.Instance.GoodToGo)
		{
			return;
		}

		PurchaseItem(transaction);
	}

	void PurchaseItem(Transaction transaction)
	{
		StoreProduct product = transaction.Product;

		// The gold amount depends on both the product and the transaction's product identifier.
		double changeAmount = PremiumCurrencyStoreProduct.GetSalesAmountForProductIdentifier(product, transaction.ProductIdentifier);

		ClickerGameController.Instance.LifeTimeGoldPurchaseCount++;

		ClickerGameController gameController = ClickerGameController.Instance;
		gameController.AddGold(changeAmount);

		ClickerAnalytics.Instance.ReportCurrencyGained(changeAmount, transaction.ProductIdentifier, "Gold");

		// Only the first gold purchase sets the flag and switches off the first-time-buyer sale.
		// From then on, Refresh shows product 0 on top.
		if (!gameController.HasBoughtGold)
		{
			gameController.HasBoughtGold = true;

			if (FirstTimeBuyer != null)
			{
				Singleton<StoreManager>.Instance.DisableSale(FirstTimeBuyer);
			}
		}

		// Gold and the purchase flag are changed before SaveData, and the transaction is finished
		// only after the save, so the saved state already holds the credit.
		gameController.SaveableActions += 1;
		gameController.SaveData();

		SoundManager.Instance.PlaySoundType(ClickerSound.storePurchase, 0.175f, false, false);

		Singleton<StoreManager>.Instance.FinishTransaction(transaction);

		// do analytics...
		StoreProduct purchasedProduct = transaction.Product;
		string purchasedProductReceipt = transaction.Receipt;

		IPurchaseInformation purchase = null;

		// Prefers the product's own pricing and falls back to its default pricing. If neither
		// exists, only a debug line is logged and no purchase event is sent.
		if (purchasedProduct.PurchaseInformation.Pricing != null)
		{
			purchase = purchasedProduct.PurchaseInformation.Pricing;
		}
		else if (purchasedProduct.DefaultPurchaseInformation.Pricing != null)
		{
			purchase = purchasedProduct.DefaultPurchaseInformation.Pricing;
		}

		if (purchase == null)
		{
			Log.Debug("No pricing was available for product: " + purchasedProduct.name);
		}
		else
		{
			MelriLor.Analytics.Analytics.ProductPurchasedEvent(purchasedProduct.Identifier, purchasedProduct.Category, (float)purchase.GetPrice(), purchase.GetLocalisedPrice(), purchase.GetCurrencyCode(), false, purchasedProductReceipt, transaction.ToDictionary());
		}
	}

	void OnPurchaseFailed(string error)
	{
		// The error text is not shown; the dialog always uses the same two localization keys.
		MessagePopup.ShowErrorMessage("Dialog_PurchaseFailed", "Dialog_Title_Error");
	}

	public void SwitchToIAPStore()
	{
		// Clears the toggle group, turns this toggle on and notifies the group, so the group's
		// state matches the visible tab. Requires the toggle to belong to a group. A null toggle
		// does nothing.
		if (IAPStoreToggle != null)
		{
			IAPStoreToggle.group.SetAllTogglesOff();
			IAPStoreToggle.isOn = true;
			IAPStoreToggle.group.NotifyToggleOn(IAPStoreToggle);
		}
	}

	public void SwitchToBoostsStore()
	{
		if (BoostsStoreToggle != null)
		{
			BoostsStoreToggle.group.SetAllTogglesOff();
			BoostsStoreToggle.isOn = true;
			BoostsStoreToggle.group.NotifyToggleOn(BoostsStoreToggle);
		}
	}
}
