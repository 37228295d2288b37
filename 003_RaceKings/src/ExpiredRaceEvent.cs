/*
 * Fills an expired race event from GSData: first the scalar fields, then its schedule and top
 * prize bands, and finally any leaderboard data, which goes to LeaderboardManager together with
 * this event.
 */
using System.Collections.Generic;
using GameSparks.Core;

public class ExpiredRaceEvent : RaceEventBase
{
	public string ChallengeID;
	
	public void Extract(GSData data)
	{
		ChallengeID = data.GetString("ChallengeID");
		EventName = data.GetString("EventName");
		LocalisedTextTag = data.GetString("LocalisedTextTag");
		EventDescriptionLocTag = data.GetString("EventDescriptionLocTag");
		// A missing PartitionSize becomes 0.
		PartitionSize = data.GetInt("PartitionSize") ?? 0;
		AssetBundle = data.GetString("AssetBundle");

		GSData schedule = data.GetGSData("Schedule");
		if (schedule != null)
		{
			Schedule.Extract(schedule);
		}

		// Prize bands are appended to TopPrizes. A missing Schedule or TopPrizes entry leaves that
		// part as it was.
		List<GSData> topPrizes = data.GetGSDataList("TopPrizes");
		if (topPrizes != null)
		{
			for(int prizeCount = 0; prizeCount < topPrizes.Count; ++prizeCount)
			{
				PrizeBand prize = new PrizeBand();
				prize.Extract(topPrizes[prizeCount]);
				TopPrizes.Add(prize);
			}
		}

		GSData leaderboard = data.GetGSData("Leaderboard");
		if (leaderboard != null)
		{
			LeaderboardManager.Instance.ExtractLeaderboardDataForExpiredEvent(leaderboard, this);
		}
	}
}
