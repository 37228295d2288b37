/// <summary>
/// Fixed list of the allowed bet amounts, in ascending order.
/// </summary>
public static class Costs
{
	public static int[] PossibleBetValues = new int[]
	{
		25,
		100,
		500,
		2000,
		10000,
		50000,
		200000,
		1000000,
		5000000
	};
}
