// Stands in for the Facebook social layer of the space base: no Facebook here, so the player is not logged in
// and has no friends.
using System;
using System.Collections.Generic;
using UnityEngine;

public class OddballSocialManager
{
	public class FacebookFriend
	{
		public string username;
		public double lifetimeEarnings;
		public int doomsday;
		public double mutants;
		public Texture2D icon;
	}

	public static OddballSocialManager Instance { get; } = new OddballSocialManager();

	/// <summary>Raised on a Facebook login (the argument: first connect); never, as no login happens.</summary>
	public Action<bool> OnFBLoggedIn;

	public bool FacebookLoggedIn { get { return false; } }
	public bool FriendsUpdated { get { return false; } }
	public List<FacebookFriend> friendsData { get; } = new List<FacebookFriend>();

	public bool HasFriends()
	{
		return friendsData.Count > 0;
	}

	/// <summary>The PCubed ids of friends who play; a new list each time, as callers remove from it.</summary>
	public List<long> ValidFriendPCubedID
	{
		get { return new List<long>(); }
	}
}
