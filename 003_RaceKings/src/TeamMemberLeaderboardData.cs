/*
 * Turns GameSparks leaderboard rows into TeamMemberLeaderboardEntry objects and reduces them to
 * TeamMemberBasics. FromServer reads each field by key and replaces a missing value with an empty
 * string or zero. It strips surrogate pairs from the user name and parses the post time in a fixed
 * UTC minute format, falling back to DateTime.MinValue.
 */
using GameSparks.Core;
using System;
using System.Globalization;

public class TeamMemberBasics
{
    public string UserId;
    public string UserName;
    /// <summary>
    /// The constructors leave these nullable fields null; FromLeaderboardEntry fills them from the
    /// entry's non-nullable values.
    /// </summary>
    public DateTime? LastPostTime;
    public int? PlayerRank;
    public int? PlayerStage;

    public TeamMemberBasics()
    {
        UserName = String.Empty;
    }

    public TeamMemberBasics(string userId, string userName)
    {
        UserId = userId;
        UserName = userName;
    }

    public static TeamMemberBasics FromLeaderboardEntry(TeamMemberLeaderboardEntry leaderboardEntry)
    {
        var member = new TeamMemberBasics();
        member.UserId = leaderboardEntry.UserId;
        member.UserName = leaderboardEntry.UserName;
        member.LastPostTime = leaderboardEntry.LastPostTime;
        member.PlayerRank = leaderboardEntry.PlayerRank;
        member.PlayerStage = leaderboardEntry.PlayerStage;

        return member;
    }
}

public class TeamMemberLeaderboardEntry
{
    /// <summary>
    /// The T and Z are literals and the format has no seconds field, so a string carrying seconds
    /// fails to parse and becomes MinValue.
    /// </summary>
    private const string TimeFormat = "yyyy-MM-dd'T'HH:mm'Z'";

    public string UserId;
    public int Rank;
    public long Score;
    public string UserName;
    public DateTime LastPostTime;
    public string FacebookId;
    public int PlayerRank;
    public int PlayerStage;

    public TeamMemberLeaderboardEntry()
    {
        UserName = String.Empty;
    }

    public static TeamMemberLeaderboardEntry FromServer(GSData leaderboardData)
    {
        var entry = new TeamMemberLeaderboardEntry();

        entry.UserId = leaderboardData.GetString("userId") ?? String.Empty;
        entry.Rank = leaderboardData.GetInt("rank") ?? 0;
        entry.Score = leaderboardData.GetLong("score") ?? 0L;
        entry.UserName = leaderboardData.GetString("userName") ?? String.Empty;
        // The name is passed by ref so that the cleaned value replaces the field.
        StringExtensions.RemoveSurrogatePairs(ref entry.UserName);
        entry.LastPostTime = ParseTime(leaderboardData.GetString("when"));
        entry.FacebookId = leaderboardData.GetString("facebookId") ?? String.Empty;
        entry.PlayerRank = leaderboardData.GetInt("playerRank") ?? 0;
        entry.PlayerStage = leaderboardData.GetInt("playerStage") ?? 0;

        return entry;
    }

    private static DateTime ParseTime(string time)
    {
        DateTime result;

        // AssumeUniversal together with AdjustToUniversal keeps the result in UTC with Kind Utc
        // instead of converting it to local time. Null, empty or malformed input gives
        // DateTime.MinValue.
        if (String.IsNullOrEmpty(time) || !DateTime.TryParseExact(time, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out result))
        {
            result = DateTime.MinValue;
        }

        return result;
    }
}
