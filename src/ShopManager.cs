/*
 * Tracks the shop's coin cloner state, a profit multiplier and a purchase count, which
 * ToDictionary and FromDictionary save and restore. SetupCoinCloner builds a sorted price ladder
 * from server rows, GetCoinClonerCost reads the next price from it, and MultiplierPurchased raises
 * the multiplier and the count after a buy. Every multiplier change goes through a setter that
 * keeps it at 1 or above and raises onMultiplierChanged.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class ShopManager : MonoBehaviour {
	
	// Coin Cloner
	public static readonly double CoinClonerMultiplierBase = 2;
	/// <summary>
	/// Used only to convert the older MultipliersPurchased save format.
	/// </summary>
	public static readonly double OldCoinClonerMultiplierBase = 3;

	public delegate void MultiplierChanged();
	/// <summary>
	/// Raised on every assignment to CoinClonerMultiplier, even when the value does not change.
	/// </summary>
	public event MultiplierChanged onMultiplierChanged;

	public class CoinClonerCost {
		public int NumCoinCloners {
			get; set;
		}
		public int Cost {
			get; set;
		}
	}

	private static ShopManager _instance;
	public static ShopManager Instance {
		get { 
			if (_instance == null) {
				_instance = FindObjectOfType<ShopManager>();
			}
			return _instance; 
		}
	}
	
	public DCListController listController;
	public IAPStoreController iapController;
	private double m_coinClonerMultiplier = 1;
	public double CoinClonerMultiplier {
		get {
			return m_coinClonerMultiplier;
		}
		private set {
			// For example, a loaded 0.5 is stored as 1.
			m_coinClonerMultiplier = Mathd.Max(value, 1f); // if it goes below one bad things happen
			if (onMultiplierChanged != null) {
				onMultiplierChanged();
			}
		}
	}
	public int NumCoinCloners {
		get;
		private set;
	}
	public List<object> Data {
		get;
		private set;
	}
	public List<CoinClonerCost> CoinClonerCosts {
		get;
		private set;
	}
	
	public Dictionary<string, object> ToDictionary () {
		return new Dictionary<string, object>() {
			{"CoinClonerMultiplier",CoinClonerMultiplier},
			{"NumCoinCloners",NumCoinCloners}
		};
	}

	public void FromDictionary(Dictionary<string, object> data) {
		object value;
		if (data.TryGetValue("CoinClonerMultiplier", out value)) {
			CoinClonerMultiplier = JSONTools.ReadDouble(value);
		}
		if (data.TryGetValue("NumCoinCloners", out value)) {
			NumCoinCloners = JSONTools.ReadInt(value);
		}
		// check for previous format and convert it if needed
		if (data.TryGetValue("MultipliersPurchased", out value)) {
			double oldMultipliersPurchased = JSONTools.ReadDouble(value);
			CoinClonerMultiplier = oldMultipliersPurchased*OldCoinClonerMultiplierBase;
			NumCoinCloners = (int)oldMultipliersPurchased;
		}
		// moving on...
		LevelUpObjectManager.Instance.Refresh();
	}

	void Awake()
	{
		if (iapController != null)
		{
            iapController.RegisterToStoreEvents();
		}
		// Created here and never cleared, so each SetupCoinCloner call appends to the same list.
		CoinClonerCosts = new List<CoinClonerCost>();
	}

	public void Reset()
	{
		CoinClonerMultiplier = 1;
		NumCoinCloners = 1;
	}

	public void Setup(List<object> gameData)
	{
		Data = gameData;

		listController.SetupListCells(gameData, ItemListController.CellType.ShopObject);
	}

	// go find the special data for the CoinCloner_VI object, Cost, max x's, etc and setup the stored list
	public void SetupCoinCloner(List<object> gameData) {
		if(gameData != null) {
			object value;
			for (int i = 0; i < gameData.Count; i++) {
				Dictionary<string, object> currentItem = gameData[i] as Dictionary<string, object>;

				if (currentItem != null)
				{
					// A row without NumMultipliers keeps the -1 sentinel and is skipped; a missing
					// Cost becomes 0.
					int numCoinCloners = -1;
					int cost = 0;
					if(currentItem.TryGetValue("NumMultipliers", out value)) {
						numCoinCloners = Convert.ToInt32(value);
					}
					if(currentItem.TryGetValue("Cost", out value)) {
						cost = Convert.ToInt32(value);
					}
					if (numCoinCloners != -1) {
						CoinClonerCost costObj = new CoinClonerCost ();
						costObj.NumCoinCloners = numCoinCloners;
						costObj.Cost = cost;
						CoinClonerCosts.Add (costObj);
					}
				}
			}

			// resort because it comes from Parse in a different order using Items.IndexOf gives the wrong answers
			CoinClonerCosts.Sort( delegate(CoinClonerCost a, CoinClonerCost b) {
				// Sorts ascending by cloner count, the order that GetCoinClonerCost's scan relies
				// on.
				return (a.NumCoinCloners).CompareTo(b.NumCoinCloners);
			});
		}
	}

	// find the cost for the next purchase in the CoinCloner chain. At end of file returns max cost
	public int GetCoinClonerCost() {

		// Example ladder (1:100), (2:200), (4:500). A count of 1 stops at i=1 and returns 100; a
		// count of 3 stops at i=2 and returns 200; a count of 4 or more falls through to the last
		// cost, 500. An empty ladder returns 0.
		for(int i=1; i<CoinClonerCosts.Count; ++i) {
			if(NumCoinCloners < CoinClonerCosts[i].NumCoinCloners) {
				return CoinClonerCosts[i-1].Cost;
			}
		}
		if (CoinClonerCosts.Count > 0) {
			return CoinClonerCosts.Last ().Cost;
		} else {
			return 0;
		}
	}

	public void MultiplierPurchased() {
		// update stored stuff
		if(CoinClonerMultiplier <= 1) {  // create case
			CoinClonerMultiplier = CoinClonerMultiplierBase;
		} else {
			CoinClonerMultiplier += CoinClonerMultiplierBase;  // append case
		}
		NumCoinCloners++;
	}

    public void StartDaySkipAnimation(double amount)
    {
    }

    public void StartMultiplierAnimation()
    {
    }

    public void StartWheelAnimation()
    {
    }

    public void StartSharesAnimation(double amount)
    {
    }

}
