/// <summary>
/// One weighted prize in a group, with per-level cash or gold values and a blueprint or pro pack
/// class and count.
/// </summary>
public class BankBoxPrizeGroupEntry
{
	public string	FriendlyName;
	public int		Weight				= 0;
	public string	PrizeType;
	public int[]	LeveledCashValues   = null;
	public int[]	LeveledGoldValues   = null;
	public string	BlueprintOrProPackClass;
	public int		BlueprintOrProPackCount = 0;

	public BankBoxPrizeGroupEntry()
	{
		// Nothing to do here...
	}
}
