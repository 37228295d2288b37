/// <summary>
/// How hard the next ladder race looks for the player's car; the value is the number of lit pips
/// </summary>
public enum eDifficulty
{
	NotAvailable,
	Easy,
	Medium,
	Hard,
	Extreme,
	None
}
