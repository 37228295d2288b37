using System;
using System.Collections.Generic;
using GameSparks.Core;

/// <summary>
/// A prize the server says the player has won in an event (a top-down leaderboard place, an event goal or a team prize)
/// </summary>
public class EventPrize : IComparable<EventPrize>
{
	public string EventName = string.Empty;
	public string LocalisedTextTag = string.Empty;
	public string AwardType = string.Empty;
	public int PlayerRank;
	public int TournamentIndex;
	public PrizeBand PrizeBand = new PrizeBand();

	public void Extract(GSData data)
	{
		EventName = data.GetString("EventName") ?? string.Empty;
		LocalisedTextTag = data.GetString("LocalisedTextTag") ?? string.Empty;
		AwardType = data.GetString("AwardType") ?? string.Empty;
		PlayerRank = data.GetInt("PlayerRank") ?? 0;
		TournamentIndex = data.GetInt("TournamentIndex") ?? 0;

		PrizeBand = new PrizeBand();
		GSData prizeBand = data.GetGSData("PrizeBand");
		if (prizeBand != null)
		{
			PrizeBand.Extract(prizeBand);
		}
	}

	public static bool ExtractEventPrizes(GSTypedResponse response, string field, out List<EventPrize> prizes)
	{
		prizes = new List<EventPrize>();

		if (response.ScriptData == null || !response.ScriptData.ContainsKey(field))
		{
			return false;
		}

		List<GSData> prizesData = response.ScriptData.GetGSDataList(field);
		if (prizesData == null)
		{
			return false;
		}

		foreach (GSData prizeData in prizesData)
		{
			EventPrize prize = new EventPrize();
			prize.Extract(prizeData);
			prizes.Add(prize);
		}

		return true;
	}

	public int CompareTo(EventPrize other)
	{
		int result = string.CompareOrdinal(EventName, other.EventName);
		if (result == 0)
		{
			result = TournamentIndex.CompareTo(other.TournamentIndex);
		}
		if (result == 0)
		{
			result = PlayerRank.CompareTo(other.PlayerRank);
		}
		return result;
	}
}
