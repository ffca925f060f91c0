/// <summary>
/// The outside pages the game opens.
/// </summary>
public static class Links
{
	public static string CustomerSupport()
	{
		return "https://support.game.example/contact?app=doomsday";
	}

	public static string MoreGames()
	{
		return "https://games.example/more";
	}

	public static string RateGame()
	{
		return "https://store.game.example/apps/details?id=doomsday";
	}
}
