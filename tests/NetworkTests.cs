using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;
using Xunit;

// The engine stand-in is one world (objects, clocks, PlayerPrefs): tests that reset or drive it must not run beside others.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class NetworkTests
{
    [Fact]
    public void StartOnlineEndsInAFailedResultWithNoServerOrARefusal()
    {
        EngineLoop.Reset();
        NetworkManager.Create();

        var result = new GSAuthenticationResult();
        Assert.True(TestServer.Run(NetworkManager.StartOnlineCoroutine(result), 600));
        Assert.NotEqual(eGameSparksResult.Success, result.Value);
        Assert.Null(result.AuthenticationResponse);
        Assert.False(NetworkManager.IsNrtConnected());

        GS.TestResponder = request => new GSRequestData("{\"@class\":\".AuthenticationResponse\",\"error\":{\"DETAILS\":\"UNRECOGNISED\"}}");
        Assert.True(TestServer.Run(NetworkManager.StartOnlineCoroutine(result)));
        GS.TestResponder = null;
        Assert.NotEqual(eGameSparksResult.Success, result.Value);
        Assert.False(NetworkManager.IsNrtConnected());

        NetworkManager.Destroy();
    }

    [Fact]
    public void MatchmakingAndRaceStartFailCleanlyWithNoServer()
    {
        EngineLoop.Reset();
        NetworkManager.Create();

        var found = new WrappedValue<FindOrCreateRaceResult>(FindOrCreateRaceResult.FoundHuman);
        var criteria = new RaceCriteria(100, "Event", "Track", 2);
        Assert.True(TestServer.Run(NetworkManager.FindOrCreateRaceCoroutine(criteria, found, handleNoMatches: true, useAiIfNoMatches: true), 10));
        Assert.Equal(FindOrCreateRaceResult.Error, found.Value);
        Assert.False(NetworkManager.IsOpponentBot());

        var status = new GenericStatus();
        Assert.True(TestServer.Run(NetworkManager.ExchangeDataAndClockSyncCoroutine(criteria, status), 10));
        Assert.NotEqual(eGenericStatus.Success, status.Value);

        NetworkManager.SetRaceControllerToStartState();
        var started = new RaceControllerResult();
        Assert.True(TestServer.Run(NetworkManager.StartRace(started), 10));
        Assert.Equal(eRaceControllerResult.Fail, started.Value);

        NetworkManager.LeaveRace();
        NetworkManager.Destroy();
    }

    [Fact]
    public void AnOpponentsBetActionPacketIsReadIntoTheirAction()
    {
        EngineLoop.Reset();
        NetworkManager.Create();

        // Op code 401 as NetworkBetting.InvokeBetAction writes it: the pot contribution, then the action.
        var bytes = new byte[8];
        BytesConverter.ToBytes.Convert(bytes, 0, 2500);
        BytesConverter.ToBytes.Convert(bytes, NetworkCommands.Betting.BetAction.DataSizes[0], (int)eOpponentBetAction.Raise);
        UnityEngine.Object.FindObjectOfType<NetworkBetting>().OnReadGameSparksStream(NetworkCommands.Betting.BetAction.Code, 2, new System.IO.MemoryStream(bytes), bytes.Length);

        var action = new OpponentBetActionResult();
        Assert.True(TestServer.Run(NetworkManager.GetOpponentBetAction(action), 10));
        Assert.Equal(eOpponentBetAction.Raise, action.Action);
        Assert.Equal(2500, action.Amount);

        NetworkManager.Destroy();
    }

    [Fact]
    public void ARaceResultFromTheServerGivesTheOutcomeAndTheOpponentsTime()
    {
        EngineLoop.Reset();
        NetworkManager.Create();
        GS.TestResponder = request => (string)request.BaseData["eventKey"] != "RaceResultHandler" ? null
            : new GSData(GSJson.From("{\"scriptData\": {\"result\": \"Won\", \"opponentTime\": 61.5, \"opponentAvgCornerScore\": 0.75}}") as IDictionary<string, object>);
        try
        {
            NetworkManager.SetRaceControllerToStartState();
            NetworkManager.ForceIsOpponentBot(true);
            var started = new RaceControllerResult();
            Assert.True(TestServer.Run(NetworkManager.StartRace(started), 10));
            Assert.Equal(eRaceControllerResult.Success, started.Value);

            NetworkManager.LocalPlayerFinishedRace(60.25f, 0.5f, null);
            EngineLoop.Frame(1f / 30f);
            float ourTime, opponentTime, opponentAvgCornerScore;
            Assert.Equal(eRaceResultState.Won, NetworkManager.GetRaceResult(out ourTime, out opponentTime, out opponentAvgCornerScore));
            Assert.Equal(60.25f, ourTime);
            Assert.Equal(61.5f, opponentTime);
            Assert.Equal(0.75f, opponentAvgCornerScore);
        }
        finally
        {
            GS.TestResponder = null;
            NetworkManager.Destroy();
        }
    }

    [Fact]
    public void ALeaderboardAnswerIsReadIntoEntries()
    {
        List<LeaderboardEntry> entries = null;
        int total = 0;
        bool preview = true;
        GS.TestResponder = request => new GSData(GSJson.From("{\"scriptData\": {\"leaderboard\": {\"totalEntries\": 240, \"isPreview\": false, \"data\": ["
            + "{\"rank\": 1, \"userName\": \"Ace\", \"userId\": \"u1\", \"value\": 1200.5, \"victories\": 9, \"races\": 12},"
            + "{\"rank\": 2, \"userName\": \"Bo\", \"userId\": \"u2\", \"value\": 980, \"teamName\": \"Kings\"}]}}}") as IDictionary<string, object>);
        try
        {
            NetworkLeaderboardManager.GetTopEntriesForEventLeaderboard("Event", 50, (results, count, isPreview) =>
            {
                entries = results;
                total = count;
                preview = isPreview;
            });
            EngineLoop.Frame(1f / 30f);
        }
        finally
        {
            GS.TestResponder = null;
        }

        Assert.Equal(240, total);
        Assert.False(preview);
        Assert.Equal(2, entries.Count);
        Assert.Equal("Ace", entries[0].Name);
        Assert.Equal(1200.5f, entries[0].Value);
        Assert.Equal(9, entries[0].Victories);
        Assert.Equal("Kings", entries[1].TeamName);

        NetworkLeaderboardManager.GetTopEntriesForEventLeaderboard("Event", 50, (results, count, isPreview) => entries = results);
        EngineLoop.Frame(1f / 30f);
        Assert.Null(entries);
    }

    [Fact]
    public void AnExpiredEventsWholeLeaderboardIsReadIntoItsEntries()
    {
        EngineLoop.Reset();
        NetworkManager.Create();
        var leaderboards = PersistentSingleton<LeaderboardManager>.Create();
        var expired = new ExpiredRaceEvent { EventName = "WeekendA", ChallengeID = "c1", PartitionSize = 50 };
        var result = new WrappedValue<eLeaderboardQueryResult>();
        GS.TestResponder = request => new GSData(GSJson.From("{\"scriptData\": {\"leaderboard\": {\"totalEntries\": 2, \"data\": ["
            + "{\"rank\": 1, \"userName\": \"Ace\", \"userId\": \"u1\", \"value\": 1200}, {\"rank\": 2, \"userName\": \"Bo\", \"userId\": \"u2\", \"value\": 980}]}}}") as IDictionary<string, object>);
        try
        {
            Assert.True(TestServer.Run(leaderboards.QueryEntireLeaderboard(result, expired)));
        }
        finally
        {
            GS.TestResponder = null;
            NetworkManager.Destroy();
        }

        Assert.Equal(eLeaderboardQueryResult.Success, result.Value);
        Assert.Equal(2, leaderboards.GetEntriesForEvent(expired).Count);
    }
}
