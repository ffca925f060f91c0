/// <summary>
/// One row of the "GameLevels" config: the room count (xp) at which a room reaches the level, the
/// next level's count, the stars and rarity shown, and an optional bonus of an upgrade type.
/// A new GameLevel() is the level of a room before its first level.
/// </summary>
public class GameLevel
{
	public int level;
	public int starCount;
	public int xp;
	public int nextXp;
	public double bonus;
	public ClickerConstants.UpgradeType type;
	public ClickerConstants.Rarity rarity;
}
