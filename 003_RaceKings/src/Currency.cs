/// <summary>
/// Formats amounts of the game's currencies for display: soft currency (cash), hard currency (gold) and crew points
/// </summary>
public static class Currency
{
	public enum eType
	{
		Cash,
		Gold
	}

	private const string SoftSymbol = "$";

	public static string Soft(long amount)
	{
		return SoftSymbol + amount.ToString("N0");
	}

	public static string Hard(long amount)
	{
		return amount.ToString("N0");
	}

	public static string Crew(long points)
	{
		return points.ToString("N0");
	}

	public static string ScaleSoft(long amount, bool withSymbol = false)
	{
		return withSymbol ? SoftSymbol + Scale(amount) : Scale(amount);
	}

	public static string ScaleHard(long amount)
	{
		return Scale(amount);
	}

	private static string Scale(long amount)
	{
		if (amount >= 1000000 || amount <= -1000000)
		{
			return (amount / 100000 / 10.0).ToString("0.#") + "M";
		}

		if (amount >= 1000 || amount <= -1000)
		{
			return (amount / 100 / 10.0).ToString("0.#") + "K";
		}

		return amount.ToString();
	}
}
