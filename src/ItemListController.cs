using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of cells: the IListItem components under this object, in hierarchy order.
/// </summary>
public class ItemListController : MonoBehaviour
{
	public enum CellType
	{
		ShopObject,
	}

	private List<IListItem> m_items;

	public List<IListItem> Items
	{
		get
		{
			if (m_items == null)
			{
				m_items = new List<IListItem>(GetComponentsInChildren<IListItem>(true));
			}
			return m_items;
		}
	}

	public virtual void Start()
	{
		UpdateGrid(false);
	}

	public virtual void Update()
	{
	}

	/// <summary>
	/// Re-reads the cells after cells were added, removed or reordered.
	/// </summary>
	public void UpdateGrid(bool animate)
	{
		m_items = null;
	}
}
