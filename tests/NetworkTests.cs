using System;
using System.Collections;
using UnityEngine;
using Xunit;

// The engine stand-in is one world (objects, clocks, PlayerPrefs): tests that reset or drive it must not run beside others.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class NetworkTests
{
    static bool RunToEnd(IEnumerator coroutine, int frames)
    {
        bool finished = false;
        CoroutineHelper.StartCoroutine(Then(coroutine, () => finished = true));
        for (int i = 0; i < frames && !finished; i++)
            EngineLoop.Frame(1f / 30f);
        return finished;
    }

    static IEnumerator Then(IEnumerator coroutine, Action done)
    {
        yield return CoroutineHelper.StartCoroutine(coroutine);
        done();
    }

    [Fact]
    public void StartOnlineEndsInAFailedResultWithNoServer()
    {
        EngineLoop.Reset();
        NetworkManager.Create();

        var result = new GSAuthenticationResult();
        Assert.True(RunToEnd(NetworkManager.StartOnlineCoroutine(result), 600));
        Assert.NotEqual(eGameSparksResult.Success, result.Value);
        Assert.Null(result.AuthenticationResponse);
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
        Assert.True(RunToEnd(NetworkManager.FindOrCreateRaceCoroutine(criteria, found, handleNoMatches: true, useAiIfNoMatches: true), 10));
        Assert.Equal(FindOrCreateRaceResult.Error, found.Value);
        Assert.False(NetworkManager.IsOpponentBot());

        var status = new GenericStatus();
        Assert.True(RunToEnd(NetworkManager.ExchangeDataAndClockSyncCoroutine(criteria, status), 10));
        Assert.NotEqual(eGenericStatus.Success, status.Value);

        NetworkManager.SetRaceControllerToStartState();
        var started = new RaceControllerResult();
        Assert.True(RunToEnd(NetworkManager.StartRace(started), 10));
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
        Assert.True(RunToEnd(NetworkManager.GetOpponentBetAction(action), 10));
        Assert.Equal(eOpponentBetAction.Raise, action.Action);
        Assert.Equal(2500, action.Amount);

        NetworkManager.Destroy();
    }
}
