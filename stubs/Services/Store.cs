// Stands in for the maker's billing library (MelriLor.Store) over the platform's in-app billing: the catalogue and
// sales come from the text asset "StoreCatalogue"; there is no payment service here, so every purchase is answered
// unpaid (PurchaseFailed) and a restore finds nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using MelriLor.Core;
using UnityEngine;

namespace MelriLor.Store
{
	public interface IPurchaseInformation
	{
		double GetPrice();
		string GetLocalisedPrice();
		string GetCurrencyCode();
	}

	public class CataloguePrice : IPurchaseInformation
	{
		public double Price;
		public string LocalisedPrice;
		public string CurrencyCode;

		public double GetPrice() { return Price; }
		public string GetLocalisedPrice() { return LocalisedPrice; }
		public string GetCurrencyCode() { return CurrencyCode; }
	}

	public class PricingSource
	{
		public IPurchaseInformation Pricing { get; set; }
	}

	public class StoreProduct : ScriptableObject
	{
		public string Identifier { get; set; }
		public string Category { get; set; }
		public Dictionary<string, string> Properties { get; set; }
		public SaleInformation Sale { get; set; }
		/// <summary>Pricing as the billing service reported it (here: the catalogue's, no service answers).</summary>
		public PricingSource PurchaseInformation { get; set; }
		public PricingSource DefaultPurchaseInformation { get; set; }
	}

	public class ProductCatalogue
	{
		public List<StoreProduct> Products { get; private set; }

		public ProductCatalogue(List<StoreProduct> products)
		{
			Products = products;
		}

		public StoreProduct this[int index]
		{
			get { return Products[index]; }
		}
	}

	public class SaleInformation
	{
		public string Name { get; set; }
		public int Priority { get; set; }
		public DateTime Expires { get; set; }
		public List<string> ProductsIdentifiers { get; set; }
		public Dictionary<string, object> Data { get; set; }
	}

	public class Transaction
	{
		public StoreProduct Product { get; private set; }
		public string ProductIdentifier { get; private set; }
		public string Receipt { get; private set; }

		public Dictionary<string, object> ToDictionary()
		{
			return new Dictionary<string, object> { { "ProductIdentifier", ProductIdentifier }, { "Receipt", Receipt } };
		}
	}

	public class StoreManager : Singleton<StoreManager>
	{
#pragma warning disable CS0067 // never raised: the catalogue and its sales are there from the start, and no purchase is ever paid
		public static event Action StoreUpdated;
		public static event Action<SaleInformation> SaleEnabled;
		public static event Action<Transaction> PurchaseSucceeded;
#pragma warning restore CS0067
		public static event Action<SaleInformation> SaleDisabled;
		public static event Action<string> PurchaseFailed;

		ProductCatalogue m_catalogue;
		readonly List<SaleInformation> m_activeSales = new List<SaleInformation>();

		public ProductCatalogue Catalogue
		{
			get { LoadCatalogue(); return m_catalogue; }
		}

		public List<SaleInformation> ActiveSales
		{
			get { LoadCatalogue(); return m_activeSales; }
		}

		/// <summary>There is no payment service: the purchase is answered unpaid.</summary>
		public void Purchase(StoreProduct product)
		{
			UnityEngine.Debug.Log("[Store] purchase of " + product.Identifier + ": not paid (no payment service)");
			if (PurchaseFailed != null)
			{
				PurchaseFailed("Payment not completed: no payment service is available");
			}
		}

		public void RestorePurchases()
		{
			UnityEngine.Debug.Log("[Store] restore purchases: none found");
		}

		public void FinishTransaction(Transaction transaction)
		{
			UnityEngine.Debug.Log("[Store] transaction finished: " + transaction.ProductIdentifier);
		}

		public void DisableSale(SaleInformation sale)
		{
			LoadCatalogue();
			if (!m_activeSales.Remove(sale))
			{
				return;
			}
			foreach (StoreProduct product in m_catalogue.Products)
			{
				if (product.Sale == sale)
				{
					product.Sale = null;
				}
			}
			if (SaleDisabled != null)
			{
				SaleDisabled(sale);
			}
		}

		/// <summary>Ends the sales whose time is up.</summary>
		public void RefreshSales()
		{
			foreach (SaleInformation sale in ActiveSales.ToArray())
			{
				if (sale.Expires <= DateTime.UtcNow)
				{
					DisableSale(sale);
				}
			}
		}

		void LoadCatalogue()
		{
			if (m_catalogue != null)
			{
				return;
			}

			List<StoreProduct> products = new List<StoreProduct>();
			m_catalogue = new ProductCatalogue(products);
			TextAsset asset = Resources.Load<TextAsset>("StoreCatalogue");
			if (asset == null)
			{
				UnityEngine.Debug.LogWarning("[Store] no StoreCatalogue: the catalogue is empty");
				return;
			}

			using (JsonDocument doc = JsonDocument.Parse(asset.text))
			{
				foreach (JsonElement p in doc.RootElement.GetProperty("Products").EnumerateArray())
				{
					StoreProduct product = ScriptableObject.CreateInstance<StoreProduct>();
					product.name = p.GetProperty("Identifier").GetString();
					product.Identifier = product.name;
					product.Category = p.GetProperty("Category").GetString();
					product.Properties = new Dictionary<string, string>();
					foreach (JsonProperty prop in p.GetProperty("Properties").EnumerateObject())
					{
						product.Properties[prop.Name] = prop.Value.GetString();
					}
					CataloguePrice price = new CataloguePrice
					{
						Price = p.GetProperty("Price").GetDouble(),
						LocalisedPrice = p.GetProperty("LocalisedPrice").GetString(),
						CurrencyCode = p.GetProperty("CurrencyCode").GetString()
					};
					product.PurchaseInformation = new PricingSource { Pricing = price };
					product.DefaultPurchaseInformation = new PricingSource { Pricing = price };
					products.Add(product);
				}

				foreach (JsonElement s in doc.RootElement.GetProperty("Sales").EnumerateArray())
				{
					SaleInformation sale = new SaleInformation
					{
						Name = s.GetProperty("Name").GetString(),
						Priority = s.GetProperty("Priority").GetInt32(),
						Expires = DateTime.Parse(s.GetProperty("Expires").GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal),
						ProductsIdentifiers = new List<string>(),
						Data = new Dictionary<string, object>()
					};
					foreach (JsonElement id in s.GetProperty("Products").EnumerateArray())
					{
						sale.ProductsIdentifiers.Add(id.GetString());
					}
					foreach (JsonProperty d in s.GetProperty("Data").EnumerateObject())
					{
						sale.Data[d.Name] = d.Value.ValueKind == JsonValueKind.Number ? (object)d.Value.GetDouble() : d.Value.GetString();
					}
					if (sale.Expires > DateTime.UtcNow)
					{
						m_activeSales.Add(sale);
						foreach (StoreProduct product in products)
						{
							if (sale.ProductsIdentifiers.Contains(product.Identifier) && (product.Sale == null || product.Sale.Priority < sale.Priority))
							{
								product.Sale = sale;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>Turns the store's inbox messages into sales; this stand-in has none beyond the catalogue's, so it ends expired sales.</summary>
	public class StoreMessaging : MonoBehaviour
	{
		public bool RefreshMessagesOnLogin { get; set; }
		public bool RefreshMessagesOnResume { get; set; }

		public void ProcessStoreMessages()
		{
			Singleton<StoreManager>.Instance.RefreshSales();
		}
	}
}
