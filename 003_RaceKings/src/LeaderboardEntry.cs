/// <summary>
/// Plain data holder for one leaderboard row: rank, name, score value, race counts, team standing
/// and player rank and stage, with no logic.
/// </summary>
public class LeaderboardEntry
{
    public int Rank;
    public string Name;
    public float Value;
    public string UserID;
    public int Victories;
    public int Races;
    public string TeamName;
    public int LastSeasonTeamRank;
    public int LastSeasonTotalEntries;
    public string facebookId;
    public int playerRank;
    public int playerStage;
}
