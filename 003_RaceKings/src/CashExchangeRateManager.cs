using GameSparks.Core;

// The gold-to-cash exchange rate the server sends along with the player's XP (it goes up with the level).
public static class CashExchangeRateManager
{
	public static int CashPerGold { get; private set; }

	public static void Synchronise(GSData data)
	{
		int? cashPerGold = data.GetInt("CashPerGold");
		if (cashPerGold.HasValue)
		{
			CashPerGold = cashPerGold.Value;
		}
	}
}
