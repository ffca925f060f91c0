/*
 * Groups the generators of one environment, taken by position from the manager's flat generator
 * array. It holds that environment's purchase flag and price from a config row. Purchase spends
 * cash, saves, refreshes the buy multiplier, and reports analytics and achievements.
 */
using System;
using System.Collections.Generic;

public class CurrencyGeneratorList 
{
	#region Properties
	
	public int Index { get;	private set; }
	public bool IsPurchased { get; set; }
	public bool IsPurchaseable { get { return (ClickerGameController.Instance.CurrentCashTotal >= Price); } }
	
	public string ObjectId { get; private set; }
	public double Price{ get; private set; }
	public string GooglePlayAchievement { get; private set; }
	
	public string Name { get { return this.ObjectId + "_Name"; } }
	public string Description { get { return this.ObjectId + "_Description"; } }
	
	#endregion
	
	// Holds all the CurrencyGenerators for a certain list
    private CurrencyGenerator[] m_generators = new CurrencyGenerator[ClickerConstants.NumRooms];
	
    private CurrencyGeneratorManager Manager { get; set; }

	public CurrencyGeneratorList(CurrencyGeneratorManager manager, int index)
	{
		Manager = manager;
		
		Index = index;
	}
	
	public int NumGenerators
	{
		get { return m_generators.Length; }
	}
	
	public CurrencyGenerator GetGenerator(int i)
	{
		return m_generators[i];
	}
	
	/// <summary>
	/// Matches by ObjectId and returns the first hit or null; the slots hold generators only after
	/// PopulateGenerators.
	/// </summary>
	public CurrencyGenerator GetGenerator(string objectId)
	{
		for(int i = 0; i < m_generators.Length; i++)
		{
			if (m_generators[i].ObjectId == objectId)
			{
				return m_generators[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Slot i takes manager generator Index × NumRooms + i.
	/// </summary>
	public void PopulateGenerators()
	{
		for (int i = 0; i < m_generators.Length; i++)
		{
			m_generators[i] = Manager.GetGenerator(Index, i);
		}
	}
	
	#region load/save data
	
	public void SetData(Dictionary<string, object> data)
	{
		if (data != null)
		{
			if (data.ContainsKey("ObjectId"))
			{
				ObjectId = data["ObjectId"].ToString();
			}
			if(data.ContainsKey("Cost"))
			{
				Price = Convert.ToDouble(data["Cost"]);
			}
			if(data.ContainsKey("GooglePlayAchievement"))
			{
				GooglePlayAchievement = data["GooglePlayAchievement"].ToString();
			}
		}
	}
	
	public void ResetData()
	{
		IsPurchased = false;
	}
	
	/// <summary>
	/// Analytics gets a 1-based index. The achievement goes only to environments after the first,
	/// using an Environment_ id except on Android, where the config's GooglePlayAchievement is
	/// used.
	/// </summary>
	public void Purchase()
	{
		if (IsPurchased == false && IsPurchaseable)
		{
			ClickerGameController controller = ClickerGameController.Instance;
			
			if (controller.RemoveCash(Price))
			{
				IsPurchased = true;
				controller.SaveableActions++;
				controller.SaveData(false);
				
				controller.ForceBuyMulitplierUpdate();
				
				if(Index >= 0)
				{
					ClickerAnalytics.Instance.ReportCasinoPurchase(Index+1);
				}
				if(Index > 0)
				{
					string gameCenterId = string.Format("Environment_{0}", Index);
					if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
					{
						gameCenterId = GooglePlayAchievement;
					}
					controller.ReportAchievement(gameCenterId, 100);
				}
			}
		}
	}
	
	#endregion

}
