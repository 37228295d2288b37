using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

// Event leaderboard queries: the top of a leaderboard, or the entries around the player.
public static class NetworkLeaderboardManager
{
    private const string LeaderboardEventKey = "LeaderboardHandler";
    private const string LeaderboardFromChallengeEventKey = "LeaderboardHandlerFromChallengeID";

    public static void GetTopEntriesForEventLeaderboard(string eventName, int partitionSize, Action<List<LeaderboardEntry>, int, bool> callback)
    {
        new LogEventRequest().SetEventKey(LeaderboardEventKey)
            .SetEventAttribute("messageType", "GetTopEntries")
            .SetEventAttribute("eventName", eventName)
            .SetEventAttribute("entryCount", partitionSize)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Lead_Handler)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Lead_Handler)
            .Send(response => OnLeaderboardResponse(response, callback));
    }

    public static void GetTopEntriesForEventLeaderboard(string eventName, string challengeID, int partitionSize, Action<List<LeaderboardEntry>, int, bool> callback)
    {
        new LogEventRequest().SetEventKey(LeaderboardFromChallengeEventKey)
            .SetEventAttribute("messageType", "GetTopEntries")
            .SetEventAttribute("eventName", eventName)
            .SetEventAttribute("challengeID", challengeID)
            .SetEventAttribute("entryCount", partitionSize)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Lead_HandlerFromChallengeID)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Lead_HandlerFromChallengeID)
            .Send(response => OnLeaderboardResponse(response, callback));
    }

    public static void GetAroundMeEntriesForEventLeaderboard(string eventName, int range, Action<List<LeaderboardEntry>, int, bool> callback)
    {
        new LogEventRequest().SetEventKey(LeaderboardEventKey)
            .SetEventAttribute("messageType", "GetAroundMeEntries")
            .SetEventAttribute("eventName", eventName)
            .SetEventAttribute("range", range)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Lead_GetPositionsAroundMe)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Lead_GetPositionsAroundMe)
            .Send(response => OnLeaderboardResponse(response, callback));
    }

    public static List<LeaderboardEntry> GetAroundMeEntriesForEventLeaderboard(GSData leaderboardData, out int totalEntries, out bool isPreview)
    {
        totalEntries = leaderboardData.GetInt("totalEntries") ?? 0;
        isPreview = leaderboardData.GetBoolean("isPreview") ?? false;

        List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
        List<GSData> list = leaderboardData.GetGSDataList("data");
        if (list != null)
        {
            foreach (GSData data in list)
            {
                entries.Add(new LeaderboardEntry
                {
                    Rank = data.GetInt("rank") ?? 0,
                    Name = data.GetString("userName"),
                    Value = data.GetFloat("value") ?? 0f,
                    UserID = data.GetString("userId"),
                    Victories = data.GetInt("victories") ?? 0,
                    Races = data.GetInt("races") ?? 0,
                    TeamName = data.GetString("teamName"),
                    LastSeasonTeamRank = data.GetInt("lastSeasonTeamRank") ?? 0,
                    LastSeasonTotalEntries = data.GetInt("lastSeasonTotalEntries") ?? 0,
                    facebookId = data.GetString("facebookId"),
                    playerRank = data.GetInt("playerRank") ?? 0,
                    playerStage = data.GetInt("playerStage") ?? 0,
                });
            }
        }
        return entries;
    }

    private static void OnLeaderboardResponse(LogEventResponse response, Action<List<LeaderboardEntry>, int, bool> callback)
    {
        GSData leaderboard = response.HasErrors || response.ScriptData == null ? null : response.ScriptData.GetGSData("leaderboard");
        if (leaderboard == null)
        {
            Debug.LogError(Topic.Leaderboard, "Leaderboard query failed: {0}", response.HasErrors ? response.Errors.JSON : "no leaderboard data");
            callback(null, 0, false);
            return;
        }

        int totalEntries;
        bool isPreview;
        List<LeaderboardEntry> entries = GetAroundMeEntriesForEventLeaderboard(leaderboard, out totalEntries, out isPreview);
        callback(entries, totalEntries, isPreview);
    }
}
