/*
 * Holds one sector's builder, casino controller, locators and the index set by Initialise.
 * DebugUnlock unlocks the casino and every built room, then saves game data.
 */
using UnityEngine;

public class Sector : MonoBehaviour
{
	public SectorBuilder Builder;
	public CasinoController CasinoController;
	public Transform PresentLocator;
	public Transform PresentParticlesContainer;
	public Transform IviLocator;

	public int SectorIndex { get; private set; }

	public void Initialise(int sectorIndex)
	{
		this.SectorIndex = sectorIndex;
	}

	#region Debug
	public void DebugUnlock()
	{
		this.CasinoController.DebugUnlock();

		foreach (var room in this.Builder.Rooms)
		{
			room.Controller.DebugUnlock();
		}

		ClickerGameController.Instance.SaveData();
	}
	#endregion
}
