// Versions of the server's global team leaderboard query: the leaderboard (database) name and the event code to ask it with
public class QueryTeamGlobalLeaderboard
{
    public static readonly QueryTeamGlobalLeaderboard _1__050 = new QueryTeamGlobalLeaderboard("TeamGlobalLeaderboard", "QueryTeamGlobalLeaderboard_1_050");

    public readonly string Name;
    public readonly string Code;

    QueryTeamGlobalLeaderboard(string name, string code)
    {
        Name = name;
        Code = code;
    }
}
