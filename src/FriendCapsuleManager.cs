/*
 * Keeps up to five friend slots, each holding a friend's ID and the time its capsule next becomes
 * full, and turns them into Empty, Filling or Full states plus a fill fraction that callbacks pass
 * to the UI. Setup supplies each slot's recharge time of day, and ToDictionary and FromDictionary
 * save and restore slot contents. Slots are matched against the social manager's friend list only
 * after FromDictionary or FirstConnect and also OnPublicUserStateReceived have run, in either
 * order. Status is recomputed every frame, on a repeating timer and on network changes. Clicking a
 * full capsule grants gold, restarts its recharge and saves.
 */
using System.Collections.Generic;
using System;
using MelriLor.Core;
using UnityEngine.UI;
using UnityEngine;

public class FriendCapsuleManager : MonoBehaviour
{
	/// <summary>
	/// Time of day at which each slot's capsule becomes full, by slot; Awake fills it with zeroed
	/// entries and Setup overwrites them.
	/// </summary>
	private RechargeTime[] m_rechargeTimes = new RechargeTime[MaxNumFriends];
	/// <summary>
	/// Slot array used by every method; a PCubedID of -1 marks a free slot, set by the
	/// FriendCapsule constructor and by DeleteFriendCapsule.
	/// </summary>
	private FriendCapsule[] m_friendCapsules = new FriendCapsule[MaxNumFriends];
	private Transform[] m_friendCapsuleParticleLocators = new Transform[MaxNumFriends];

	/// <summary>
	/// Repeat interval for the timed status check started in Awake; Update also recomputes status
	/// every frame.
	/// </summary>
	private float RefreshTankIntervalInSeconds = 3000.0f;

	public class FriendCapsule
	{
		/// <summary>
		/// Last status reported for this slot, compared in DetermineCapsuleStatus so
		/// OnCapsuleStatusChanged fires only on a change; it starts at Empty, the enum default.
		/// </summary>
		public FriendCapsuleManager.CapsuleStatus state;

		public FriendCapsule()
		{
			PCubedID = -1;
		}
		public long PCubedID{get;set;}
		public System.DateTime NextRecharge{get;set;}
		public float PercentageFilled{get;set;}
	}

	public class RechargeTime
	{
		public RechargeTime()
		{
		}
		public int Hours{get;set;}
		public int Minutes{get;set;}
	}
	
	public static readonly int MaxNumFriends = 5;
	/// <summary>
	/// Used only by DebugSetAllTankFull to push NextRecharge into the past; the fill calculation
	/// uses its own 24-hour constant.
	/// </summary>
	public static readonly System.TimeSpan MaxRechargeTime =  new System.TimeSpan(24,0,0);
	private static readonly int FriendGoldGrantAmount = 1;

	public enum CapsuleStatus
	{
		Empty,
		Filling,
		Full,
	}

	public Transform FriendCapsuleParticlesContainer;
	public GameObject FriendCapsuleParticlesTemplate;
	public Action<int, CapsuleStatus> OnCapsuleStatusChanged;
	public Action<List<long>> FriendCapsuleDataReady;
	public Action<int, float> OnGoopFillerStatusChanged;
	
	private static FriendCapsuleManager s_instance;
	public static FriendCapsuleManager Instance
	{
		get
		{
			if(s_instance == null)
				s_instance = FindObjectOfType<FriendCapsuleManager>();
			return s_instance;
		}
	}

	public Transform[] FriendCapsuleParticleLocators
	{
		get{return m_friendCapsuleParticleLocators;}
	}

	/// <summary>
	/// Both flags must be set before InitialiseFriendCapsules does anything, so profile data and
	/// server data may arrive in either order.
	/// </summary>
	private bool LoadedFromProfile
	{
		get;
		set;
	}		
	private bool LoadedFromServer
	{
		get;
		set;
	}	
		
	private void Awake()
	{
		for(int i=0;i<MaxNumFriends;i++)
		{
			m_rechargeTimes[i] = new RechargeTime();
			m_friendCapsules[i] = new FriendCapsule();
		}
		NetworkState.NetworkStateChanged += NetworkStateChanged;
		// InvokeRepeating finds the method by name, so renaming DetermineCapsuleStatus breaks this
		// timer.
		InvokeRepeating("DetermineCapsuleStatus", RefreshTankIntervalInSeconds, RefreshTankIntervalInSeconds); // check things every N secs
	}

	/// <summary>
	/// Each entry is a dictionary with Index, Hours and Minutes. A missing Hours or Minutes
	/// defaults to 0, and an entry whose Index is missing or outside 0 to 4 is ignored. A later
	/// entry for the same index replaces an earlier one.
	/// </summary>
	public void Setup(List<object> gameData)
	{
		if(gameData == null)
			return;

		object data = null;
		for(int i=0;i<gameData.Count;i++)
		{
			var capsuleData = gameData[i] as Dictionary<string,object>;
			if(capsuleData == null)
				continue;
			int index = -1;
			int hours = 0;
			int min = 0;
			if(capsuleData.TryGetValue("Index", out data))
				index = Convert.ToInt32(data);
			if(capsuleData.TryGetValue("Hours", out data))
				hours = Convert.ToInt32(data);
			if(capsuleData.TryGetValue("Minutes", out data))
				min = Convert.ToInt32(data);
			if(0 <= index && index < MaxNumFriends)
			{
				m_rechargeTimes[index] = new RechargeTime(){Hours = hours, Minutes = min};
			}
		}
	}

	/// <summary>
	/// Stores only each slot's friend ID and next recharge time, under keys FriendCapsule0 to
	/// FriendCapsule4; state and fill are recomputed after loading.
	/// </summary>
	public Dictionary<string,object> ToDictionary()
	{
		var dict = new Dictionary<string,object>();
		for(int i=0;i<m_friendCapsules.Length;i++)
		{
			string name = string.Format("FriendCapsule{0}", i);
			var info = new Dictionary<string,object>();
			if(m_friendCapsules[i] != null)
			{
				info.Add("PCubedID", m_friendCapsules[i].PCubedID);
				info.Add("NextRecharge", m_friendCapsules[i].NextRecharge);
				dict.Add(name,info);
			}
		}
		return dict;
	}
	
	/// <summary>
	/// Reads the keys written by ToDictionary. A slot whose key is absent keeps its current values,
	/// and a missing NextRecharge becomes DateTime.MinValue, which counts as already full.
	/// NextRecharge is parsed from its string form, so either a stored DateTime or a string is
	/// read.
	/// </summary>
	public void FromDictionary(Dictionary<string, object> profile)
	{
		object data = null;
		for(int i=0;i<m_friendCapsules.Length;i++)
		{
			string name = string.Format("FriendCapsule{0}", i);
			if(profile.TryGetValue(name, out data))
			{
				object info = null;
				long pcInfo = 0;
				DateTime recharge = DateTime.MinValue;
				var capsuleData = data as Dictionary<string,object>;
				if(capsuleData.TryGetValue("PCubedID", out info))
					pcInfo = Convert.ToInt64(info);
				if(capsuleData.TryGetValue("NextRecharge", out info))
					recharge = Convert.ToDateTime(info.ToString());
				m_friendCapsules[i].PCubedID = pcInfo;
				m_friendCapsules[i].NextRecharge = recharge;
			}
		}
		LoadedFromProfile = true;
		DetermineCapsuleStatus();
		InitialiseFriendCapsules();
	}

	/// <summary>
	/// Marks the profile side as loaded without reading any saved slots, so slots are filled only
	/// from the friend list.
	/// </summary>
	public void FirstConnect()
	{
		LoadedFromProfile = true;
		InitialiseFriendCapsules();
	}
	
	public void OnPublicUserStateReceived()
	{
		LoadedFromServer = true;
		InitialiseFriendCapsules();
	}

	/// <summary>
	/// Runs in three passes: it frees slots whose friend is no longer valid, drops friends that
	/// already hold a slot from validFriends, then gives each remaining friend the first free slot.
	/// If more than five friends are valid, the extras get no slot.
	/// </summary>
	private void InitialiseFriendCapsules()
	{
		if(!LoadedFromProfile || !LoadedFromServer)
			return;

		List<long> validFriends = OddballSocialManager.Instance.ValidFriendPCubedID;
		if(validFriends == null)
			throw new System.ArgumentNullException("validFriends");
		Log.Debug("FB:validFriends: begin with" + validFriends.Count.ToString());
		for(int i=0;i<m_friendCapsules.Length;i++)
		{
			if(m_friendCapsules[i].PCubedID == -1)
				continue;
			if(!validFriends.Contains(m_friendCapsules[i].PCubedID))
				DeleteFriendCapsule(i);
		}
		// add all new friends
		for(int i=0;i<m_friendCapsules.Length;i++)
		{
			if(m_friendCapsules[i].PCubedID == -1)
				continue;
			if(validFriends.Contains(m_friendCapsules[i].PCubedID))
			{
				Log.Debug("FB:Remove : "  +m_friendCapsules[i].PCubedID);
				validFriends.Remove(m_friendCapsules[i].PCubedID);
			}
		}

		foreach(long pcubedID in validFriends)
		{
			Log.Debug("FB:valid Friends: " + pcubedID.ToString());
			AddNewFriendCapsule(pcubedID);
		}

		DetermineCapsuleStatus();
		var capsuleFriendIDs = new List<long>();
		for(int i=0;i<MaxNumFriends;i++)
		{
			if(m_friendCapsules[i].PCubedID != -1)
				capsuleFriendIDs.Add(m_friendCapsules[i].PCubedID);
		}
		// Reports the IDs of occupied slots in slot order.
		FriendCapsuleDataReady(capsuleFriendIDs);

	}

	/// <summary>
	/// A new capsule starts filling towards this slot's next recharge time of day.
	/// </summary>
	private void AddNewFriendCapsule(long pcubedID)
	{
		for(int i=0;i<m_friendCapsules.Length;i++)
		{
			if(m_friendCapsules[i].PCubedID == -1)
			{
				m_friendCapsules[i].PCubedID = pcubedID;
				m_friendCapsules[i].NextRecharge  = GetNextRecharge(i, System.DateTime.Now);
				m_friendCapsules[i].PercentageFilled = 0;
				return;
			}
		}
	}

	public FriendCapsule GetFriendCapsule(int index)
	{
		if(index < 0 || index >= m_friendCapsules.Length)
			return null;
		return m_friendCapsules[index];
	}

	private void DeleteFriendCapsule(int index)
	{
		if(index < 0 || index >= m_friendCapsules.Length)
			return;
		m_friendCapsules[index].PCubedID = -1;
		m_friendCapsules[index].NextRecharge = System.DateTime.MinValue;
	}

	/// <summary>
	/// Returns the slot's recharge time of day today if it is still ahead of current, otherwise the
	/// same time tomorrow. For a 09:30 slot, 08:00 gives 09:30 today and 14:00 gives 09:30
	/// tomorrow.
	/// </summary>
	private DateTime GetNextRecharge(int index, DateTime current)
	{
		RechargeTime time = m_rechargeTimes[index];
		if(time != null)
		{
			DateTime dayStart = current.Subtract(new System.TimeSpan(current.Hour,current.Minute,current.Second));
			DateTime rechargeToday = dayStart.Add(new System.TimeSpan(0,time.Hours,time.Minutes,0));

			DateTime rechargeTomorrow = dayStart.Add(new System.TimeSpan(1,time.Hours,time.Minutes,0));
			if(rechargeToday > current)
			{
				return rechargeToday;
			}
			else
			{
				return rechargeTomorrow;
			}
		}
		else
			return System.DateTime.Now;
	}

	/// <summary>
	/// Restarts the slot's recharge, counted from now; an index out of range is ignored.
	/// </summary>
	public void RegenerateRechargeTime(int index)
	{
		if(index < 0 || index >= m_friendCapsules.Length)
			return;
		m_friendCapsules[index].NextRecharge  = GetNextRecharge(index, System.DateTime.Now);
	}

	private void Update()
	{
		DetermineCapsuleStatus();
	}

	/// <summary>
	/// Going offline forces every slot to Empty and notifies listeners. DetermineCapsuleStatus
	/// returns early while offline, so these states stay until the network comes back and status is
	/// recomputed here.
	/// </summary>
	private void NetworkStateChanged(NetworkState.Status status)
	{
		if(status == NetworkState.Status.Offline)
		{
			for(int i=0;i<m_friendCapsules.Length;i++)
			{
				m_friendCapsules[i].state = CapsuleStatus.Empty;
				OnCapsuleStatusChanged(i, CapsuleStatus.Empty);
			}
		}
		else
		{
			DetermineCapsuleStatus();
		}
	}

	public void DetermineCapsuleStatus()
	{
		// While offline or not logged in to Facebook, the last reported states are kept.
		if(NetworkState.CurrentState == NetworkState.Status.Offline || !OddballSocialManager.Instance.FacebookLoggedIn)
        return;

		for(int i=0;i<m_friendCapsules.Length;i++)
		{
			Log.Debug("FB:DetermineCapsuleStatus:" + i.ToString());
			CapsuleStatus status = CapsuleStatus.Full;
			if(m_friendCapsules[i].PCubedID == -1)
			{
				status = CapsuleStatus.Empty;
			}
			else if(m_friendCapsules[i].NextRecharge > System.DateTime.Now)
			{
				status = CapsuleStatus.Filling;
				// Fill assumes a 24-hour cycle. With 6 hours left, hours is 18 and the fraction is
				// 0.75; just after a reset, with about 24 hours left, it is near 0.
				double hours = 24f - (m_friendCapsules[i].NextRecharge - System.DateTime.Now).TotalHours ;
				float percentage = (float)hours / 24.0f;
				m_friendCapsules[i].PercentageFilled = percentage;
				Log.Debug("FB: Friend Capsule " + i.ToString() + " fill rate at : " + percentage.ToString());
				OnGoopFillerStatusChanged(i, percentage);

			}
			else
			{
				// A recharge time that has passed counts as Full and is reported as a fully filled
				// gauge.
				OnGoopFillerStatusChanged(i, 1.0f);
			}

			if(status != m_friendCapsules[i].state)
			{
				Log.Debug("FB: Friend Capsule " + i.ToString() + " Next Charge at : " + m_friendCapsules[i].NextRecharge.ToString());
				Log.Debug("FB: Friend Capsule Status : " + status);
			    m_friendCapsules[i].state = status;
			    if(OnCapsuleStatusChanged != null)
			        OnCapsuleStatusChanged(i, status);				
			}
		}
	}

	/// <summary>
	/// The id is the slot index as text, and a string that does not parse leaves index 0. A full
	/// capsule grants FriendGoldGrantAmount gold, restarts its recharge, refreshes status and
	/// saves. A capsule that is still filling passes the click to the tank controller instead.
	/// </summary>
	public void OnTankClicked(string id)
	{
		Log.Debug("FB: FriendCapsuleManager - On Tank Clicked : " + id);
		int index = -1;
		int.TryParse(id, out index);
		if(m_friendCapsules[index].PCubedID == -1 || NetworkState.CurrentState == MelriLor.Core.NetworkState.Status.Offline)
			return;

		if(m_friendCapsules[index].NextRecharge <= System.DateTime.Now)
		{
			CreateFriendCapsuleParticles(index,FriendGoldGrantAmount);
			m_friendCapsules[index].NextRecharge = GetNextRecharge(index, System.DateTime.Now);
			var gameController = ClickerGameController.Instance;
			gameController.AddGold(FriendGoldGrantAmount);
			ClickerAnalytics.Instance.ReportCurrencyGained(FriendGoldGrantAmount, "FRIEND","Gold");
			DetermineCapsuleStatus();
			gameController.SaveableActions++;
			gameController.SaveData(false);
		}
		else
		{
			TanksController.Instance.OnTankPressed(id);
		}
	}

	private void CreateFriendCapsuleParticles(int index, int amount)
	{
		GameObject obj = Instantiate (FriendCapsuleParticlesTemplate);
		// Parenting to the locator without keeping world position places the object at the
		// locator's origin. Reparenting to the container while keeping world position leaves it at
		// that spot on screen, now under the shared container.
		obj.transform.SetParent(FriendCapsuleParticleLocators [index], false);
		obj.transform.SetParent(FriendCapsuleParticlesContainer, true);
		obj.transform.localScale = Vector3.one;
		Text txt = obj.GetComponentInChildren<Text> (true);
		if (txt != null)
			txt.text = "+" + amount.ToString ("N0") + " " + LocalizationManager.Instance.GetLocalizedText ("Fairie_GoldBonus", "Gold");
	}

	/// <summary>
	/// Sets every slot's recharge 24 hours in the past so occupied slots read Full; free slots stay
	/// Empty.
	/// </summary>
	public void DebugSetAllTankFull()
	{
		for(int i=0;i<MaxNumFriends;i++)
		{
			m_friendCapsules[i].NextRecharge = System.DateTime.Now - MaxRechargeTime;
		}
		DetermineCapsuleStatus();
	}
}
