using System.Collections;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.RT;
using UnityEngine;

// The game's way to the server: logging in to GameSparks (NRT), matchmaking, the real-time race link (GSRT) and race results.
// The data exchange, the GSRT session listener and the dialogs are in NetworkManager.RaceLink.cs.
public static partial class NetworkManager
{
    private const float AvailableTimeout = 10.0f;

    public static class RaceResult
    {
        public const eRaceResultState Lost = eRaceResultState.Lost;
    }

    public static NetworkPanicLevers PanicLevers { get; private set; }

    private static GameObject Root;
    private static NetworkMatchmaker Matchmaker;
    private static NetworkClockSynchroniser ClockSynchroniser;
    private static NetworkRaceController RaceController;
    private static NetworkBetting Betting;

    private static bool OpponentIsBot;

    static partial void CreateRaceLink();
    static partial void DestroyRaceLink();
    static partial void ExchangeData(GenericStatus status, ref IEnumerator exchange);
    static partial void IsDataExchanged(ref bool exchanged);
    static partial void ListenToRaceProxy();

    static NetworkManager()
    {
        PanicLevers = new NetworkPanicLevers();
    }

    public static void Create()
    {
        if (Root != null)
        {
            Debug.LogError(Topic.Network, "NetworkManager already created");
            return;
        }

        Root = new GameObject("NetworkManager");
        Object.DontDestroyOnLoad(Root);
        Matchmaker = Root.AddComponent<NetworkMatchmaker>();
        ClockSynchroniser = Root.AddComponent<NetworkClockSynchroniser>();
        RaceController = Root.AddComponent<NetworkRaceController>();
        Betting = Root.AddComponent<NetworkBetting>();
        CreateRaceLink();
    }

    public static void Destroy()
    {
        Disconnect();

        if (Root != null)
        {
            Object.Destroy(Root);
        }

        DestroyRaceLink();
        Root = null;
        Matchmaker = null;
        ClockSynchroniser = null;
        RaceController = null;
        Betting = null;
    }

    public static void Disconnect()
    {
        LeaveRace();
        GS.Disconnect();
    }

    #region Status

    public static bool IsNrtConnected()
    {
        return GS.Available && GS.Authenticated;
    }

    public static bool IsRTConnected()
    {
        return Matchmaker != null && Matchmaker.IsConnected;
    }

    public static bool IsRTConnectedToRival()
    {
        return IsRTConnected() && NumRTPeers() > 1;
    }

    public static int NumRTPeers()
    {
        return Matchmaker != null ? Matchmaker.NumPeers : 0;
    }

    public static IRTSession RTSession()
    {
        return Matchmaker != null ? Matchmaker.GsrtSession : null;
    }

    public static bool AreWeHost()
    {
        return Matchmaker != null && Matchmaker.AreWeHost;
    }

    public static bool IsOpponentBot()
    {
        return OpponentIsBot;
    }

    public static void ForceIsOpponentBot(bool isBot)
    {
        OpponentIsBot = isBot;
    }

    public static string GetOpponentGSID()
    {
        return NetworkMatchmaker.GSOpponentID;
    }

    public static string DebugNrtOnlineStatus()
    {
        return string.Format("GS.Available: {0}, GS.Authenticated: {1}", GS.Available, GS.Authenticated);
    }

    public static string DebugRTSessionStatus()
    {
        return Matchmaker != null ? Matchmaker.DebugStatus() : "(no matchmaker)";
    }

    #endregion

    #region Log in

    public static IEnumerator StartOnlineCoroutine(GSAuthenticationResult result)
    {
        result.Reset();

        float timer = 0f;
        while (!GS.Available)
        {
            timer += Time.unscaledDeltaTime;
            if (timer >= AvailableTimeout)
            {
                Debug.LogError(Topic.GameSparks, "GameSparks wasn't available after {0}s: {1}", AvailableTimeout, DebugNrtOnlineStatus());
                yield break;
            }
            yield return null;
        }

        bool done = false;
        AuthenticationResponse response = null;
        new DeviceAuthenticationRequest()
            .SetDeviceId(SystemInfo.deviceUniqueIdentifier)
            .SetDeviceOS(Application.platform.ToString())
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Auth_Authentication)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Auth_Authentication)
            .Send(r =>
            {
                response = r;
                done = true;
            });

        while (!done)
            yield return null;

        if (response.HasErrors)
        {
            Debug.LogError(Topic.GameSparks, "Device authentication failed: {0}", response.Errors.JSON);
            yield break;
        }

        ProfileManager.PlayerProfile.UserID = response.UserId;
        ProfileManager.PlayerProfile.Save();
        XPManager.StartListening();

        result.Set(eGameSparksResult.Success, response);
    }

    #endregion

    #region Matchmaking

    public static IEnumerator FindOrCreateRaceCoroutine(RaceCriteria raceCriteria, WrappedValue<FindOrCreateRaceResult> result, bool handleNoMatches, bool useAiIfNoMatches = false)
    {
        result.Set(FindOrCreateRaceResult.Error);
        OpponentIsBot = false;

        if (!IsNrtConnected() || Matchmaker == null)
        {
            Debug.LogError(Topic.Network, "FindOrCreateRace() while offline: {0}", DebugNrtOnlineStatus());
            yield break;
        }

        bool forceAI;
        if ((PanicLevers.ForceAIEvents.TryGetValue(raceCriteria.Event ?? string.Empty, out forceAI) && forceAI) || Random.value < PanicLevers.ChanceOfAIMatchmake)
        {
            OpponentIsBot = true;
            result.Set(FindOrCreateRaceResult.UseAi);
            yield break;
        }

        WrappedValue<eFindOrCreateRaceResults> matchResult = new WrappedValue<eFindOrCreateRaceResults>();
        do
        {
            yield return Matchmaker.StartCoroutine(Matchmaker.FindMatchCoroutine(raceCriteria, matchResult));
        }
        while (matchResult == eFindOrCreateRaceResults.NoMatch && !handleNoMatches);

        switch (matchResult.Value)
        {
            case eFindOrCreateRaceResults.MatchFound:
                result.Set(FindOrCreateRaceResult.FoundHuman);
                break;

            case eFindOrCreateRaceResults.NoMatch:
                if (useAiIfNoMatches)
                {
                    OpponentIsBot = true;
                    result.Set(FindOrCreateRaceResult.UseAi);
                }
                break;

            case eFindOrCreateRaceResults.Cancelled:
                result.Set(FindOrCreateRaceResult.Cancelled);
                break;

            default:
                Debug.LogError(Topic.Network, "FindOrCreateRace() failed with {0}", matchResult);
                break;
        }
    }

    public static void ManuallySetGSRTDetails(string opponentID, string accessToken, string host, int port, int peerID)
    {
        OpponentIsBot = false;
        Matchmaker.SetGSRTDetails(opponentID, accessToken, host, port, peerID);
    }

    public static IEnumerator ExchangeDataAndClockSyncCoroutine(RaceCriteria raceCriteria, GenericStatus status)
    {
        status.ResetToFail();

        if (!IsRTConnectedToRival())
        {
            Debug.LogError(Topic.Network, "ExchangeDataAndClockSync({0}) without a rival: {1}", raceCriteria, DebugRTSessionStatus());
            yield break;
        }

        GenericStatus exchangeStatus = new GenericStatus();
        IEnumerator exchange = null;
        ExchangeData(exchangeStatus, ref exchange);
        if (exchange != null)
        {
            yield return ClockSynchroniser.StartCoroutine(exchange);
            if (exchangeStatus != eGenericStatus.Success)
            {
                status.Set(exchangeStatus.Value);
                yield break;
            }
        }

        GenericStatus clockStatus = new GenericStatus();
        if (AreWeHost())
            yield return ClockSynchroniser.StartCoroutine(ClockSynchroniser.StartClockSyncCoroutine(clockStatus));
        else
            yield return ClockSynchroniser.StartCoroutine(ClockSynchroniser.WaitForClockSyncCoroutine(clockStatus));

        status.Set(clockStatus.Value);
    }

    public static IEnumerator StartClockSyncCoroutine(GenericStatus status)
    {
        if (ClockSynchroniser == null)
        {
            status.Set(eGenericStatus.Fail);
            yield break;
        }

        yield return ClockSynchroniser.StartCoroutine(ClockSynchroniser.StartClockSyncCoroutine(status));
    }

    public static void LeaveRace()
    {
        if (Betting != null && IsRTConnectedToRival())
            Betting.CancelBettingViaGameSparks();

        OpponentIsBot = false;

        if (Matchmaker != null)
            Matchmaker.Leave();
        if (RaceController != null)
            RaceController.Leave();
    }

    #endregion

    #region Race

    public static void SetRaceControllerToStartState()
    {
        RaceController.SetStartState();
    }

    public static void SetRaceControllerToRaceState()
    {
        RaceController.SetRaceState();
    }

    public static bool ReadyToStartRace(bool logIfNotReady = false)
    {
        bool ready = IsOpponentBot();
        if (!ready && IsRTConnectedToRival())
        {
            ready = true;
            IsDataExchanged(ref ready);
        }
        if (!ready && logIfNotReady)
        {
            Debug.LogWarning(Topic.Network, "Not ready to start the race: {0}", DebugRTSessionStatus());
        }
        return ready;
    }

    public static IEnumerator StartRace(RaceControllerResult result)
    {
        if (RaceController == null)
        {
            result.Set(eRaceControllerResult.Fail);
            yield break;
        }

        ListenToRaceProxy();
        yield return RaceController.StartCoroutine(RaceController.StartRaceCoroutine(result));
    }

    public static void LocalPlayerFinishedRace(float time, float avgCornerScore, Component localPlayerCar)
    {
        Debug.Log(Severity.Info, Topic.Network, "{0} finished in {1}s, average corner score {2}", localPlayerCar != null ? localPlayerCar.name : "(no car)", time, avgCornerScore);
        RaceController.LocalPlayerFinishedRace(time, avgCornerScore);
    }

    public static void LocalPlayerFalseStarted()
    {
        RaceController.LocalPlayerFalseStarted();
    }

    public static void BotFalseStarted()
    {
        RaceController.BotFalseStarted();
    }

    public static eRaceResultState GetRaceResult()
    {
        float localTime, opponentTime, opponentAvgCornerScore;
        return GetRaceResult(out localTime, out opponentTime, out opponentAvgCornerScore);
    }

    public static eRaceResultState GetRaceResult(out float localTime, out float opponentTime, out float opponentAvgCornerScore)
    {
        if (RaceController == null)
        {
            localTime = opponentTime = opponentAvgCornerScore = -1;
            return eRaceResultState.RaceVoid;
        }

        return RaceController.GetRaceResult(out localTime, out opponentTime, out opponentAvgCornerScore);
    }

    #endregion

    #region Betting

    public static void StartBetting()
    {
        Betting.ResetBetting();
        Betting.StartBettingViaGameSparks();
    }

    public static void CancelBetting()
    {
        Betting.CancelBettingViaGameSparks();
    }

    public static void InvokeBetAction(eOpponentBetAction action, long localPotContribution = 0)
    {
        Betting.InvokeBetAction(action, localPotContribution);
    }

    public static IEnumerator GetOpponentBetAction(OpponentBetActionResult opponentAction)
    {
        yield return Betting.StartCoroutine(Betting.GetOpponentBetActionViaGameSparks(opponentAction));
    }

    public static IEnumerator GetOpponentRematchAction(StartBettingResults startBettingResults)
    {
        yield return Betting.StartCoroutine(Betting.WaitForOpponentRematchDecisionViaGameSparks(startBettingResults));
    }

    #endregion
}
