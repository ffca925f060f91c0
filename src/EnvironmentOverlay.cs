/*
 * Keeps only the overlay at the given sector index and destroys all others; an out-of-range index
 * destroys them all.
 */
using MelriLor.Core;
using UnityEngine;

public class EnvironmentOverlay : MonoBehaviour
{
	public GameObject[] Overlays;

	public void Build(int sectorIndex)
	{
		for (int i = 0; i < Overlays.Length; ++i)
		{
			if (i != sectorIndex)
			{
				ClickerHelpers.DestroyObject(Overlays[i]);
			}
		}
	}
}
