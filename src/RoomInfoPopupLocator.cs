/*
 * Creates at most one popup as a child and shows it for Controller. Hiding plays the exit clip and
 * destroys the popup once that clip's length has passed.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoomInfoPopupLocator : MonoBehaviour
{
	public GameObject PopupTemplate;
	public LevelupObjectController Controller;

	public RoomInfoPopup Popup { get; set; }

	public void ShowPopup()
	{
		if (Popup == null)
		{
			var go = Instantiate(PopupTemplate);
			go.transform.SetParent(transform, false);

			Popup = go.GetComponent<RoomInfoPopup>();
			Popup.Show(Controller);
		}
	}

	public void HidePopup()
	{
		if (Popup != null)
		{
			Popup.Hide();
			Destroy(Popup.gameObject, Popup.Animation["forcetouch_box_exit"].length);
			Popup = null;
		}
	}

	/// <summary>
	/// Destroys every child, not only the popup, and clears the reference so the next ShowPopup
	/// builds a new one.
	/// </summary>
	private void OnDisable()
	{
		var toDelete = new List<GameObject>();

		for (int i = 0; i < transform.childCount; ++i)
		{
			toDelete.Add(transform.GetChild(i).gameObject);
		}

		for (int i = 0; i < toDelete.Count; ++i)
		{
			Destroy(toDelete[i]);
		}

		Popup = null;
	}
}
