using System.Collections.Generic;

/// <summary>
/// A list of a few DCListObjectController cells fed from a longer list of rows (ListItems): each
/// cell shows an unpurchased row, and a cell whose row is bought takes the next one (CurrentIndex).
/// </summary>
public class DCListController : ItemListController
{
	public List<DCListItem> ListItems { get; private set; }

	/// <summary>
	/// The next row a freed cell takes.
	/// </summary>
	public int CurrentIndex { get; set; }

	public void SetupListCells(List<DCListItem> items)
	{
		ListItems = items;
		CurrentIndex = 0;
		foreach (IListItem cell in Items)
		{
			FillCell((DCListObjectController)cell);
		}
	}

	/// <summary>
	/// Gives row i to cell i; the scene builds a cell of the type for each row.
	/// </summary>
	public void SetupListCells(List<object> data, CellType cellType)
	{
		for (int i = 0; i < data.Count; i++)
		{
			Items[i].SetData(data[i] as Dictionary<string, object>);
		}
	}

	/// <summary>
	/// Unbuys every row and refills the cells from the first. With bringback the cells show at
	/// once; otherwise they wait for the owner's SetCellsToShow.
	/// </summary>
	public void ResetListCells(bool bringback)
	{
		if (ListItems == null)
		{
			return;
		}

		foreach (DCListItem item in ListItems)
		{
			item.IsPurchased = false;
		}

		CurrentIndex = 0;
		foreach (IListItem cell in Items)
		{
			DCListObjectController controller = (DCListObjectController)cell;
			FillCell(controller);
			if (bringback)
			{
				controller.CanBeShown = true;
			}
		}
	}

	public void Refresh()
	{
		foreach (IListItem cell in Items)
		{
			DCListObjectController controller = cell as DCListObjectController;
			if (controller != null)
			{
				controller.UpdateDisplay();
			}
		}
	}

	/// <summary>
	/// Puts the next unpurchased row into the cell, or hides it when there is none left.
	/// </summary>
	public void FillCell(DCListObjectController cell)
	{
		while (CurrentIndex < ListItems.Count && ListItems[CurrentIndex].IsPurchased)
		{
			CurrentIndex++;
		}

		if (CurrentIndex < ListItems.Count)
		{
			cell.SetData(ListItems[CurrentIndex]);
			CurrentIndex++;
		}
		else
		{
			cell.Hide();
		}
	}
}
