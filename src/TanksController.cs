/*
 * Keeps the tank widgets in step with FriendCapsuleManager. Awake subscribes to its three events,
 * which set each tank's visibility, full state and fill by the capsule index the events carry, so
 * Tanks[i] stands for capsule i. A press, wired with the tank index as text, shows a countdown on
 * that tank until the next status change hides it, and opens FriendComparePopup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The friend capsule tanks: one per FriendCapsuleManager capsule, shown while a friend holds
/// it, filled as it recharges and lit when full. Pressing a tank that is still filling shows
/// the time to its next gold and the friend's comparison.
/// </summary>
public class TanksController : MonoBehaviour
{
	[Serializable]
	public class Tank
	{
		public GameObject Root;
		public Image Fill;
		public GameObject FullState;
		public Text Timer;
	}

	private static TanksController _instance;
	public static TanksController Instance
	{
		get
		{
			if (_instance == null)
			{
				// The lookup runs once and is cached; it stays null while no TanksController is in
				// the scene.
				_instance = FindObjectOfType<TanksController>();
			}
			return _instance;
		}
	}

	public Tank[] Tanks;

	void Awake()
	{
		FriendCapsuleManager manager = FriendCapsuleManager.Instance;
		manager.FriendCapsuleDataReady += OnFriendCapsuleDataReady;
		manager.OnCapsuleStatusChanged += OnCapsuleStatusChanged;
		manager.OnGoopFillerStatusChanged += OnGoopFillerStatusChanged;
	}

	private void OnFriendCapsuleDataReady(List<long> friends)
	{
		for (int i = 0; i < Tanks.Length; i++)
		{
			FriendCapsuleManager.FriendCapsule capsule = FriendCapsuleManager.Instance.GetFriendCapsule(i);
			Tanks[i].Root.SetActive(capsule != null && capsule.PCubedID != -1);
		}
	}

	private void OnCapsuleStatusChanged(int index, FriendCapsuleManager.CapsuleStatus status)
	{
		Tanks[index].Root.SetActive(status != FriendCapsuleManager.CapsuleStatus.Empty);
		Tanks[index].FullState.SetActive(status == FriendCapsuleManager.CapsuleStatus.Full);
		Tanks[index].Timer.gameObject.SetActive(false);
	}

	private void OnGoopFillerStatusChanged(int index, float filled)
	{
		Tanks[index].Fill.fillAmount = filled;
	}

	public void OnTankPressed(string id)
	{
		// The id must be the tank index in decimal, such as "2"; other text makes int.Parse throw.
		int index = int.Parse(id);
		FriendCapsuleManager.FriendCapsule capsule = FriendCapsuleManager.Instance.GetFriendCapsule(index);
		if (capsule != null)
		{
			// Clamped at zero, so a recharge time already past shows 0 rather than a negative
			// time.
			double seconds = Math.Max(capsule.NextRecharge.Subtract(DateTime.Now).TotalSeconds, 0);
			Tanks[index].Timer.text = ClickerHelpers.DoubleToTime(seconds);
			Tanks[index].Timer.gameObject.SetActive(true);
			OddballSocialManager social = OddballSocialManager.Instance;
			FriendComparePopup.Instance.ShowPopup(social.GetFriend(capsule.PCubedID), social.Player, capsule.NextRecharge);
		}
	}
}
