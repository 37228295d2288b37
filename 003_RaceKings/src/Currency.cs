/// <summary>
/// Formats amounts of the game's currencies for display. The game's fonts draw the cash and gold icons for
/// the characters '¤' and '¦' (NotificationsManager turns them into '$' and 'G' where the fonts aren't used).
/// </summary>
public static class Currency
{
	public enum eType
	{
		Cash,
		Gold
	}

	private const string SoftIcon = "¤";
	private const string HardIcon = "¦";

	public static string Soft(long amount)
	{
		return SoftIcon + amount.WorkingToString("N0");
	}

	public static string Hard(long amount)
	{
		return HardIcon + amount.WorkingToString("N0");
	}

	public static string Crew(long points)
	{
		return points.WorkingToString("N0");
	}

	public static string ScaleSoft(long amount, bool removeZeros = false)
	{
		return SoftIcon + amount.Scale(removeZeros);
	}

	public static string ScaleHard(long amount)
	{
		return HardIcon + amount.Scale(false);
	}
}
