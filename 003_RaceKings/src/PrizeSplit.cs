using System.Collections.Generic;

/// <summary>
/// How a slam event's pot is shared out: the portion paid to a player who reaches Target, and any prizes on top
/// </summary>
public class PrizeSplit
{
	public int Target;
	public int PotPortion;
	public List<PrizeBand> AdditionalPrizes = new List<PrizeBand>();
}
