/*
 * Turns a set of nodes on or off depending on whether this rect overlaps its parent canvas in
 * world space, and raises OnActiveStateChanged on each change. The canvas rect is captured on the
 * first LateUpdate and reused after that. The room rect is recomputed every frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RoomCullIfOffscreen : MonoBehaviour
{
	public GameObject[] Nodes;
	public Action<bool> OnActiveStateChanged;

	public Rect? Canvas { get; private set; }
	public RectTransform Transform { get; private set;  }
	/// <summary>
	/// Null until the first check, so the first frame always applies a state and reports it.
	/// </summary>
	bool? Active { get; set; }

	Vector3[] m_corners = new Vector3[4];

	private void Awake()
	{
		Transform = transform as RectTransform;
	}

	private void LateUpdate()
	{
		if (!Canvas.HasValue)
		{
			var canvas = GetComponentInParent<Canvas>();
			Canvas = CornersToRect((canvas.transform as RectTransform));
		}

		if (Canvas.HasValue)
		{
			var canvasRect = Canvas.Value;
			var roomRect = CornersToRect(Transform);

			var active = canvasRect.Overlaps(roomRect);

			if (!Active.HasValue || Active != active)
			{
				Active = active;

				for (int i = 0; i < Nodes.Length; ++i)
				{
					Nodes[i].SetActive(active);
				}

				if (OnActiveStateChanged != null)
				{
					OnActiveStateChanged(active);
				}
			}
		}
	}

	/// <summary>
	/// Builds an axis-aligned rect from the min and max of the four world corners, so a rotated
	/// rect is covered by its extents; the corner buffer is reused each call.
	/// </summary>
	Rect CornersToRect(RectTransform rt)
	{
		rt.GetWorldCorners(m_corners);

		return new Rect()
		{
			xMax = Mathf.Max(m_corners[0].x, m_corners[1].x, m_corners[2].x, m_corners[3].x),
			yMax = Mathf.Max(m_corners[0].y, m_corners[1].y, m_corners[2].y, m_corners[3].y),
			xMin = Mathf.Min(m_corners[0].x, m_corners[1].x, m_corners[2].x, m_corners[3].x),
			yMin = Mathf.Min(m_corners[0].y, m_corners[1].y, m_corners[2].y, m_corners[3].y),
		};
	}
}
