using System.Collections.Generic;

/// <summary>
/// A "GameLevels" row for the generator model: reached at XP generators, it may bring a bonus of
/// an upgrade type.
/// </summary>
public class GeneratorLevel
{
	public int Level { get; private set; }
	public double Bonus { get; private set; }
	public ClickerConstants.UpgradeType Type { get; private set; }
	public int XP { get; private set; }

	public void LoadData(Dictionary<string, object> data)
	{
		object value;
		if (data.TryGetValue("Level", out value))
		{
			Level = JSONTools.ReadInt(value);
		}
		if (data.TryGetValue("XP", out value))
		{
			XP = JSONTools.ReadInt(value);
		}
		if (data.TryGetValue("Bonus", out value))
		{
			Bonus = JSONTools.ReadDouble(value);
		}
		if (data.TryGetValue("Type", out value))
		{
			ClickerConstants.UpgradeType type;
			if (System.Enum.TryParse(value.ToString(), out type))
			{
				Type = type;
			}
		}
	}
}
