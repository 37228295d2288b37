using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using UnityEngine;
using Xunit;

// The teams, leaderboard, rank, slam and betting tests that go through the rest of the game (ProfileManager,
// the screen stack, RaceEvent).
public partial class TeamsTests
{
    [Fact]
    public void TeamManagerTakesTheTeamFromTheServerAndKeepsItWhenAJoinFails()
    {
        ProfileManager.Reload();
        ProfileManager.PlayerProfile.UserID = "u1";
        TeamManager.Reset();
        var data = new GSRequestData("{\"teamMember\":\"t1\",\"team\":{\"Id\":\"t1\",\"Name\":\"Night Riders\",\"Message\":\"Hi\",\"AdminId\":\"u1\",\"Locked\":true,"
            + "\"Members\":[{\"id\":\"u1\",\"displayName\":\"Ann\"},{\"id\":\"u2\",\"displayName\":\"Bob\"}]}}");

        Assert.True(TeamManager.UpdateMyTeam(data, true));
        Assert.Equal("t1", TeamManager.TeamId);
        Assert.Equal("Night Riders", TeamManager.TeamName);

        TestServer.Answer("TeamJoin", "{\"teamMember\":\"t1\",\"teamIsFull\":true}");
        var result = new TeamManager.TeamResult();
        TestServer.Run(TeamManager.JoinTeam(result, "t2", string.Empty));
        GS.TestResponder = null;

        Assert.False(result.Success);
        Assert.Equal(TeamResultError.TeamIsFull, result.Error);
        Assert.Equal("t1", TeamManager.TeamId);
        Assert.Equal("Night Riders", TeamManager.TeamName);

        var left = new TeamManager.TeamLeaveResult();
        TestServer.Answer("TeamLeave", "{\"teamMember\":null,\"team\":null}");
        TestServer.Run(TeamManager.LeaveTeam(left));
        GS.TestResponder = null;

        Assert.True(left.Success);
        Assert.Equal(2, left.OldTeam.MemberCount);
        Assert.True(left.OldTeam.IsAdmin);
        Assert.True(left.OldTeam.Locked);
        Assert.False(TeamManager.IsTeamMember);
    }

    [Fact]
    public void LeaderboardManagerMergesPagesSortedWithoutDuplicates()
    {
        ProfileManager.Reload();
        ProfileManager.PlayerProfile.UserID = "b";
        var manager = new GameObject("Leaderboards").AddComponent<LeaderboardManager>();
        var raceEvent = new RaceEvent { EventName = "Weekly" };

        manager.ExtractLeaderboardDataForEvent(new GSRequestData("{\"totalEntries\":40,\"data\":["
            + "{\"rank\":3,\"userName\":\"Cid\",\"value\":300,\"userId\":\"c\"},{\"rank\":1,\"userName\":\"Ann\",\"value\":900,\"userId\":\"a\"}]}"), raceEvent);
        manager.ExtractLeaderboardDataForEvent(new GSRequestData("{\"totalEntries\":41,\"data\":["
            + "{\"rank\":2,\"userName\":\"Bob\",\"value\":500,\"userId\":\"b\"},{\"rank\":3,\"userName\":\"Cid\",\"value\":300,\"userId\":\"c\"}]}"), raceEvent);

        Assert.Equal(new[] { "Ann", "Bob", "Cid" }, manager.GetEntriesForEvent(raceEvent).Select(entry => entry.Name));
        Assert.Equal(2, manager.GetPlayerEntryForEvent(raceEvent).Rank);
        Assert.Equal(41, manager.GetTotalEntriesForEvent(raceEvent));
    }

    [Fact]
    public void RankResponseSetsTheRankAndWhichObjectivesAreAchieved()
    {
        ProfileManager.Reload();
        RankManager.Reset();
        var data = new GSRequestData("{\"playerRank\":{\"Rank\":3,\"Stage\":2,\"ObjectivesAchieved\":[5,1,0],\"ObjectivesComplete\":[true,false,false]}}");

        Assert.True(RankManager.SetRank(data, true, true));

        Assert.True(ProfileManager.PlayerProfile.Rank.Equals(3, 2));
        Assert.True(RankManager.GetObjectiveComplete(0));
        Assert.False(RankManager.GetObjectiveComplete(1));
        Assert.Equal(5, RankManager.GetObjectiveAchieved(0));
        Assert.Equal(1, RankManager.NumObjectivesAchieved());
        Assert.False(RankManager.AllObjectivesAchieved());

        Assert.False(RankManager.SetRank(new GSRequestData("{}"), false, true));
        Assert.True(ProfileManager.PlayerProfile.Rank.Equals(3, 2));
    }

    [Fact]
    public void ARankUpdateAtTheSameStageIsStoredWithoutRankMetadata()
    {
        ProfileManager.Reload();
        RankManager.Reset();
        RankManager.SetRank(new GSRequestData("{\"playerRank\":{\"Rank\":3,\"Stage\":2,\"ObjectivesAchieved\":[1,0,0]}}"), true, true);

        Assert.True(RankManager.SetRank(new GSRequestData("{\"playerRank\":{\"Rank\":3,\"Stage\":2,\"ObjectivesAchieved\":[2,0,0]}}"), true));
        Assert.Equal(2, RankManager.GetObjectiveAchieved(0));
    }

    [Fact]
    public void SlamDataGivesTheMatchesOfARound()
    {
        var data = new GSRequestData("{\"slamId\":\"s1\",\"slamData\":{\"CurrentRound\":2,\"FinalRound\":3,\"ParticipantsCount\":8,\"Rounds\":["
            + "{\"StartTime\":100,\"Matches\":[{\"MatchID\":\"m1\",\"Finished\":true,\"Contender1\":{\"id\":\"a\",\"displayName\":\"Ann\",\"rank\":1},"
            + "\"Contender2\":{\"id\":\"b\",\"displayName\":\"Bob\",\"rank\":2},\"Winner\":{\"id\":\"a\",\"displayName\":\"Ann\"}}]},"
            + "{\"StartTime\":200,\"Matches\":[{\"MatchID\":\"m2\",\"Contender1\":{\"id\":\"a\",\"displayName\":\"Ann\"},\"Contender2\":{\"id\":\"c\",\"displayName\":\"Cid\"}}]}]}}");
        var slam = new SlamData();

        Assert.True(slam.Extract(data));

        Assert.Equal("s1", slam.ServerID);
        Assert.Equal(2, slam.CurrentRoundNum);
        Assert.Equal(3, slam.FinalRoundNum);
        MatchData first = slam.GetMatchesForRound(1).Single();
        Assert.Equal("m1", first.MatchID);
        Assert.True(first.Finished);
        Assert.Equal("Ann", first.Winner.Name);
        Assert.Equal(2, first.Contender2.Rank);
        MatchData second = slam.GetMatchesForRound(2).Single();
        Assert.Equal("Cid", second.Contender2.Name);
        Assert.False(second.Finished);
        Assert.Equal(-1, second.Contender1.Rank);
        Assert.Null(slam.GetMatchesForRound(3));
    }

    [Fact]
    public void BettingAIPassesWhenNoRematchIsLeftAndMatchesInDebug()
    {
        EngineLoop.Reset();
        ProfileManager.Reload();
        RaceInfo.RematchNumber = 2;
        Assert.Equal(BettingScreenAI.eOpponentChoice.Pass, DecideOnFirstTurn());

        RaceInfo.ForcePostRaceBettingDebugAI = true;
        try
        {
            Assert.Equal(BettingScreenAI.eOpponentChoice.Match, DecideOnFirstTurn());
        }
        finally
        {
            RaceInfo.ForcePostRaceBettingDebugAI = false;
            RaceInfo.RematchNumber = 0;
        }
    }

    static BettingScreenAI.eOpponentChoice DecideOnFirstTurn()
    {
        var go = new GameObject("Betting");
        var screen = go.AddComponent<BettingScreen>();
        var ai = go.AddComponent<BettingScreenAI>();
        EngineLoop.Frame(1f / 30f);

        screen.State = BettingScreen.eScreenState.WaitingForOpponent;
        ai.UpdateSituation(0, 1000, 2000, 4000, false);
        ai.StartAI();
        for (int i = 0; i < 300 && ai.AIChoice == BettingScreenAI.eOpponentChoice.Undecided; i++)
        {
            EngineLoop.Frame(1f / 30f);
        }
        ai.StopAI();
        Object.Destroy(go);
        return ai.AIChoice;
    }
}
