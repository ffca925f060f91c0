using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A list cell showing one DCListItem. The purchase button (OnPurchaseCell) charges the item's
/// currency (AttemptPurchase), marks the row bought, applies it (ApplyUpgrade), plays the purchase
/// effect, saves, and then shows the list's next row. The cell is visible while its row is unbought
/// and its owner lets it be shown (CanBeShown).
/// </summary>
public class DCListObjectController : MonoBehaviour, IListItem
{
	public Text NameLabel;
	public Text DescriptionLabel;
	public Text[] CostLabels;
	public Image Icon;
	public Button PurchaseButton;
	[Tooltip("Made at the cell on a purchase and removed after PurchaseEffectDuration seconds")]
	public GameObject PurchaseEffectTemplate;
	public float PurchaseEffectDuration = 2f;

	private DCListItem m_item = new DCListItem();
	private bool m_hidden;
	private bool m_canBeShown;

	public ClickerConstants.TopicType ItemTopic { get { return m_item.ItemTopic; } }
	public ClickerConstants.UpgradeType UpgradeType { get { return m_item.UpgradeType; } }
	public ClickerConstants.CashType CashType { get { return m_item.CashType; } }
	public double Reward { get { return m_item.Reward; } }

	public double Price
	{
		get { return m_item.Price; }
		set { m_item.Price = value; }
	}

	/// <summary>
	/// A hidden cell has nothing left to sell, so it counts as bought.
	/// </summary>
	public bool IsPurchased
	{
		get { return m_hidden || m_item.IsPurchased; }
	}

	public bool CanBeShown
	{
		get { return m_canBeShown; }
		set
		{
			m_canBeShown = value;
			SetCellActivity();
		}
	}

	/// <summary>
	/// The row's 1-based place in its list, as analytics reports it.
	/// </summary>
	public int UpgradeIndex
	{
		get { return m_item.Index + 1; }
	}

	protected DCListItem Item
	{
		get { return m_item; }
	}

	public void SetData(DCListItem item)
	{
		m_item = item;
		m_hidden = false;
		LoadImage(item);
		UpdateDisplay();
		SetCellActivity();
	}

	public void SetData(Dictionary<string, object> data)
	{
		m_item = new DCListItem();
		m_item.SetData(data);
		m_hidden = false;
		LoadImage(data);
		UpdateDisplay();
		SetCellActivity();
	}

	public void Hide()
	{
		m_hidden = true;
		SetCellActivity();
	}

	public void UpdateDisplay()
	{
		if (NameLabel != null)
		{
			NameLabel.SetText(m_item.ObjectId + "_Name");
		}
		if (DescriptionLabel != null)
		{
			DescriptionLabel.SetText(m_item.ObjectId + "_Description");
		}
		if (CostLabels != null)
		{
			string cost = ClickerHelpers.PrettyPrintDouble(Price, 2, true);
			for (int i = 0; i < CostLabels.Length; i++)
			{
				CostLabels[i].text = cost;
			}
		}
	}

	protected virtual void Update()
	{
		if (PurchaseButton != null)
		{
			PurchaseButton.interactable = UpdatePurchaseable();
		}
	}

	public void OnPurchaseCell()
	{
		if (!UpdatePurchaseable() || !AttemptPurchase())
		{
			return;
		}

		bool shown = m_canBeShown;
		m_item.IsPurchased = true;
		ApplyUpgrade();
		CreatePurchaseEffect(false);

		ClickerGameController controller = ClickerGameController.Instance;
		controller.SaveableActions++;
		controller.SaveData(false);

		DCListController list = GetComponentInParent<DCListController>();
		if (list != null && list.ListItems != null)
		{
			list.FillCell(this);
			CanBeShown = shown;
		}
	}

	/// <summary>
	/// Whether the row can be bought now: unbought and affordable in its currency.
	/// </summary>
	public virtual bool UpdatePurchaseable()
	{
		return !IsPurchased && Balance() >= Price;
	}

	/// <summary>
	/// Charges the price in the item's currency; false when the balance is too low.
	/// </summary>
	public virtual bool AttemptPurchase()
	{
		switch (CashType)
		{
			case ClickerConstants.CashType.Gold:
				return ClickerGameController.Instance.RemoveGold(Price);
			case ClickerConstants.CashType.Investor:
				return InvestorManager.Instance.RemoveInvestors(Price);
			default:
				return ClickerGameController.Instance.RemoveCash(Price);
		}
	}

	protected virtual void ApplyUpgrade()
	{
		UpgradesManager.Instance.UpgradePurchased(this);
	}

	/// <summary>
	/// Plays the purchase effect on the cell, or, detached, beside the list so that it outlives
	/// the cell.
	/// </summary>
	public void CreatePurchaseEffect(bool detached)
	{
		if (PurchaseEffectTemplate != null)
		{
			GameObject effect = Instantiate(PurchaseEffectTemplate, detached ? transform.root : transform, false);
			Destroy(effect, PurchaseEffectDuration);
		}
	}

	protected virtual void LoadImage(Dictionary<string, object> data)
	{
		object image;
		if (data != null && data.TryGetValue("Image", out image))
		{
			SetIcon(image.ToString());
		}
	}

	protected virtual void LoadImage(DCListItem data)
	{
		SetIcon(data.Image);
	}

	public virtual void ToDictionary(Dictionary<string, object> data)
	{
		m_item.ToDictionary(data);
	}

	public virtual void FromDictionary(Dictionary<string, object> data)
	{
		m_item.FromDictionary(data);
	}

	private void SetIcon(string image)
	{
		if (Icon != null && !string.IsNullOrEmpty(image))
		{
			Icon.sprite = Resources.Load<Sprite>(image);
		}
	}

	private double Balance()
	{
		switch (CashType)
		{
			case ClickerConstants.CashType.Gold:
				return ClickerGameController.Instance.CurrentGoldTotal;
			case ClickerConstants.CashType.Investor:
				return InvestorManager.Instance.CurrentInvestorTotal;
			default:
				return ClickerGameController.Instance.CurrentCashTotal;
		}
	}

	private void SetCellActivity()
	{
		gameObject.SetActive(!IsPurchased && m_canBeShown);
	}
}
