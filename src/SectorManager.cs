using System.Collections.Generic;

/// <summary>
/// The sectors (locations) in order; it numbers them and tells each location's purchase state:
/// a location shows once the one before it is owned, and can be bought when the cash covers it.
/// </summary>
public class SectorManager : SingletonInstance<SectorManager>
{
	public List<Sector> Sectors;

	protected override void Awake()
	{
		base.Awake();
		for (int i = 0; i < Sectors.Count; i++)
		{
			Sectors[i].Initialise(i);
		}
	}

	public CasinoController.PurchaseState GetPurchaseState(Casino casino)
	{
		if (casino.IsPurchased)
		{
			return CasinoController.PurchaseState.Purchased;
		}

		int index = Sectors.FindIndex(sector => sector.CasinoController != null && sector.CasinoController.Casino == casino);
		Casino previous = index > 0 ? Sectors[index - 1].CasinoController.Casino : null;
		bool visible = index <= 0 || (previous != null && previous.IsPurchased);

		if (casino.IsPurchaseable)
		{
			return visible ? CasinoController.PurchaseState.PurchasableVisible : CasinoController.PurchaseState.PurchasableInvisible;
		}
		return visible ? CasinoController.PurchaseState.NotPurchasableVisible : CasinoController.PurchaseState.NotPurchasableInvisible;
	}
}
