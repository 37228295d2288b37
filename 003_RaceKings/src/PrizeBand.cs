using System.Collections.Generic;
using GameSparks.Core;

/// <summary>
/// A goal of a race event (or a leaderboard position to reach) and the prizes it wins
/// </summary>
public class PrizeBand
{
	public string Goal = string.Empty;
	public string GoalTarget = string.Empty;
	public string GoalTarget2 = string.Empty;
	public string GoalTarget3 = string.Empty;
	public string TrackName;
	public List<PrizeBandPrize> Prizes = new List<PrizeBandPrize>();
	public bool ShowInList = true;

	public void Extract(GSData data)
	{
		Goal = data.GetString("Goal") ?? string.Empty;
		GoalTarget = data.GetString("GoalTarget") ?? string.Empty;
		GoalTarget2 = data.GetString("GoalTarget2") ?? string.Empty;
		GoalTarget3 = data.GetString("GoalTarget3") ?? string.Empty;
		TrackName = data.GetString("TrackName");
		Prizes = ExtractBands(data.GetGSDataList("Prizes"));
		ShowInList = data.GetBoolean("ShowInList") ?? true;
	}

	public static List<PrizeBandPrize> ExtractBands(List<GSData> data)
	{
		List<PrizeBandPrize> prizes = new List<PrizeBandPrize>();

		if (data == null)
		{
			return prizes;
		}

		foreach (GSData prizeData in data)
		{
			PrizeBandPrize prize = new PrizeBandPrize();
			prize.Extract(prizeData);
			prizes.Add(prize);
		}

		return prizes;
	}

	public static bool Equal(PrizeBand a, PrizeBand b)
	{
		if (a == null || b == null)
		{
			return a == b;
		}

		return a.Goal == b.Goal && a.GoalTarget == b.GoalTarget && a.GoalTarget2 == b.GoalTarget2 && a.GoalTarget3 == b.GoalTarget3 && a.TrackName == b.TrackName;
	}
}
