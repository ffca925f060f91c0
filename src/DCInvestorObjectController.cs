/// <summary>
/// A share-perk cell: bought with mutants once the player holds LockedPrice of them.
/// </summary>
public class DCInvestorObjectController : DCListObjectController
{
	public double LockedPrice
	{
		get { return Item.LockedPrice; }
	}

	public override bool UpdatePurchaseable()
	{
		return base.UpdatePurchaseable() && InvestorManager.Instance.CurrentInvestorTotal >= LockedPrice;
	}

	protected override void ApplyUpgrade()
	{
		InvestorManager.Instance.InvestorUpgradePurchased(this);
	}
}
