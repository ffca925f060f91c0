using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the rooms of its sector from a room template, numbered in order under RoomContainer
/// (which lies under the sector's CasinoController, whose Items they become).
/// </summary>
public class SectorBuilder : MonoBehaviour
{
	public Room RoomTemplate;
	public Transform RoomContainer;
	public int NumRooms = ClickerConstants.NumRooms;

	public List<Room> Rooms = new List<Room>();

	/// <summary>
	/// Adds the rooms still missing, up to NumRooms.
	/// </summary>
	public void Build()
	{
		Sector sector = GetComponentInParent<Sector>();
		for (int i = Rooms.Count; i < NumRooms; i++)
		{
			Room room = Instantiate(RoomTemplate, RoomContainer, false);
			room.name = RoomTemplate.name + i;
			room.Initialise(sector, i);
			Rooms.Add(room);
		}
	}
}
