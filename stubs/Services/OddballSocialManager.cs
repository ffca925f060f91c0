// Stands in for the Facebook social layer of the space base: the player is logged in to Facebook while the PCubed
// account they are logged in with signed in with Facebook, and their friends are the other players on the same game
// server who signed in with Facebook, with the public state each stored there.
using System;
using System.Collections.Generic;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using MiniJsonEL;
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

	/// <summary>Raised on a Facebook login; the argument: it follows a login that was not with Facebook.</summary>
	public Action<bool> OnFBLoggedIn;

	private readonly List<long> m_friendIds = new List<long>();
	private long m_facebookUserId;
	private bool m_loggedIn;

	/// <summary>Read every frame (FriendCapsuleManager.Update), so a new Facebook login is seen at once.</summary>
	public bool FacebookLoggedIn
	{
		get
		{
			User user = CoreObjectManager.ServiceManager == null ? null : CoreObjectManager.ServiceManager.GetService<UserService>().CurrentUser;
			long facebookUserId = user != null && user.PrimaryAuthService.Type == "facebook" ? user.PCubedID : 0;
			if (facebookUserId != m_facebookUserId)
			{
				bool firstConnect = m_loggedIn && m_facebookUserId == 0;
				m_facebookUserId = facebookUserId;
				friendsData.Clear();
				m_friendIds.Clear();
				FriendsUpdated = false;
				if (facebookUserId != 0)
				{
					Player = new FacebookFriend { username = user.Name };
					RequestFriends(user);
					if (OnFBLoggedIn != null)
						OnFBLoggedIn(firstConnect);
				}
			}
			m_loggedIn = user != null;
			return facebookUserId != 0;
		}
	}

	public bool FriendsUpdated { get; private set; }
	public List<FacebookFriend> friendsData { get; } = new List<FacebookFriend>();

	/// <summary>The logged-in player as their friends see them.</summary>
	public FacebookFriend Player { get; private set; }

	public bool HasFriends()
	{
		return friendsData.Count > 0;
	}

	/// <summary>The PCubed ids of friends who play; a new list each time, as callers remove from it.</summary>
	public List<long> ValidFriendPCubedID
	{
		get { return new List<long>(m_friendIds); }
	}

	public FacebookFriend GetFriend(long pcubedID)
	{
		int index = m_friendIds.IndexOf(pcubedID);
		return index < 0 ? null : friendsData[index];
	}

	private void RequestFriends(User user)
	{
		CoreObjectManager.ServerConnection.SendRequest(new Request("/social/friends", user, r =>
		{
			IList<object> friends;
			if (!r.IsSuccessful || user.PCubedID != m_facebookUserId || !r.ResponseData.TryGetTypedValue("friends", out friends))
				return;
			foreach (IDictionary<string, object> friend in friends)
			{
				var state = Json.Deserialize((string)friend["public_state"] ?? "{}") as Dictionary<string, object>;
				m_friendIds.Add(Convert.ToInt64(friend["id"]));
				friendsData.Add(new FacebookFriend
				{
					username = (string)friend["name"],
					doomsday = Convert.ToInt32(state.ContainsKey("resets") ? state["resets"] : 0),
					mutants = Convert.ToDouble(state.ContainsKey("investors") ? state["investors"] : 0),
					lifetimeEarnings = Convert.ToDouble(state.ContainsKey("earnings") ? state["earnings"] : 0),
				});
			}
			FriendsUpdated = true;
			FriendCapsuleManager.Instance.OnPublicUserStateReceived();
		}));
	}
}
