using System.Collections.Generic;

/// <summary>
/// One location, from a "Casinos" config row: ObjectId, Cost, GooglePlayAchievement. Its name and
/// description are the localization keys ObjectId + "_Name" / "_Description". A location that
/// costs nothing (the first) is owned from the start.
/// </summary>
public class Casino
{
	public Casino(Dictionary<string, object> data)
	{
		object value;
		if (data.TryGetValue("ObjectId", out value))
		{
			ObjectId = value.ToString();
		}
		if (data.TryGetValue("Cost", out value))
		{
			CasinoCost = JSONTools.ReadDouble(value);
		}
		if (data.TryGetValue("GooglePlayAchievement", out value))
		{
			GooglePlayAchievement = value.ToString();
		}
		IsPurchased = CasinoCost <= 0;
	}

	public string ObjectId { get; private set; }
	public string CasinoName { get { return ObjectId + "_Name"; } }
	public string CasinoDescription { get { return ObjectId + "_Description"; } }
	public double CasinoCost { get; private set; }
	public string GooglePlayAchievement { get; private set; }
	public bool IsPurchased { get; set; }

	public bool IsPurchaseable
	{
		get { return ClickerGameController.Instance.CurrentCashTotal >= CasinoCost; }
	}
}
