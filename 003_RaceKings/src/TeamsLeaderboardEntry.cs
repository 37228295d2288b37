using GameSparks.Core;
using System;

public class TeamsLeaderboardEntry
{
    public int Rank;
    public string TeamId;
    public string TeamName;
    public long Score;
    public int NumMembers;

    public TeamsLeaderboardEntry()
    {
        TeamName = String.Empty;
    }

    public static TeamsLeaderboardEntry FromServer(GSData leaderboardData)
    {
        var entry = new TeamsLeaderboardEntry();

        entry.Rank = leaderboardData.GetInt("rank") ?? 0;
        entry.TeamId = leaderboardData.GetString("teamId") ?? String.Empty;
        entry.TeamName = leaderboardData.GetString("teamName") ?? String.Empty;
        StringExtensions.RemoveSurrogatePairs(ref entry.TeamName);
        entry.Score = leaderboardData.GetLong("score") ?? 0L;
        entry.NumMembers = leaderboardData.GetInt("numMembers") ?? 0;

        return entry;
    }
}
