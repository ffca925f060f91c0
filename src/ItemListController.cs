using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of cells: the IListItem components under this object, in hierarchy order, plus the
/// cells made from CellTemplates for rows beyond them.
/// </summary>
public class ItemListController : MonoBehaviour
{
	public enum CellType
	{
		ShopObject,
	}

	[Tooltip("A cell template per CellType, for rows beyond the cells already in the list")]
	public GameObject[] CellTemplates;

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

	/// <summary>
	/// Adds a cell made from the template of the type; null when the type has no template.
	/// </summary>
	protected IListItem CreateCell(CellType type)
	{
		int index = (int)type;
		if (CellTemplates == null || index >= CellTemplates.Length || CellTemplates[index] == null)
		{
			return null;
		}

		GameObject cell = Instantiate(CellTemplates[index], transform, false);
		IListItem item = cell.GetComponent<IListItem>();
		Items.Add(item);
		return item;
	}
}
