/*
 * Extension methods that read premium currency amounts and the hot-deal flag from a StoreProduct's
 * properties. Sale amounts are scaled and rounded to the nearest ten.
 */
using System;
using MelriLor.Store;
using UnityEngine;

public static class PremiumCurrencyStoreProduct
{
	public static int GetRegularAmount(this StoreProduct product)
	{
		// Stays 0 for a null product or an unparsable "Amount" value.
		int regularAmount = 0;
		
		if(product != null)
		{
			string amountString = product.Properties["Amount"];
			int.TryParse(amountString, out regularAmount);
		}
		
		return regularAmount;
	}
	
	public static int GetSalesAmount(this StoreProduct product)
	{
		float regularAmount = GetRegularAmount(product);
		
		if(product != null)
		{
			if (product.Sale != null)
			{
                	string amountString = product.Sale.Data["Multiplier"].ToString();
               	 	float amountMod;

                	if (float.TryParse(amountString, out amountMod))
                    	regularAmount *= amountMod;
			}
		}
		
		// Rounds to the nearest ten. For example, 100 times 1.33 is 133, which becomes 13.3, then
		// 13, then 130.
		return RoundToInt(Mathf.Round(regularAmount) / 10f) * 10;
	}

	public static int GetSalesAmountForProductIdentifier(this StoreProduct product, string productIdentifier)
	{
		float regularAmount = GetRegularAmount(product);

		// The first matching substring wins, so an identifier containing both "first" and "50" is
		// doubled.
		if (productIdentifier.Contains("first"))
			regularAmount *= 2;
		else if (productIdentifier.Contains("20"))
			regularAmount *= 1.2f;
		else if (productIdentifier.Contains("33"))
			regularAmount *= 1.33f;
		else if (productIdentifier.Contains("50"))
			regularAmount *= 1.5f;
		
		return RoundToInt(Mathf.Round(regularAmount) / 10f) * 10;
	}
	
	public static int GetPremiumCurrency(this StoreProduct product)
	{
		return product.GetSalesAmount();
	}
	
	public static bool IsHotDeal(this StoreProduct product)
	{
		int isHotDealAsInt = 0;
		
		if(product != null)
		{
			string isHotDealString = product.Properties["HotDeal"];
			int.TryParse(isHotDealString, out isHotDealAsInt);
		}
		
		return isHotDealAsInt != 0;
	}
	
	private static int RoundToInt(float f)
    {
        // Adds 0.5 and floors, so halves round up. For example, 12.5 gives 13.
        return (int)System.Math.Floor(f + 0.5f);
    }
}
