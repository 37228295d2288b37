using System;
using System.Collections;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

// Gets both cars onto the start line over GSRT (op codes 300/301) and holds the race's result.
public class NetworkRaceController : MonoBehaviour
{
    private const float StartLineTimeout = 10.0f;
    private const string RaceResultEventKey = "RaceResultHandler";

    private enum eState
    {
        Idle,
        Start,
        Race
    }

    private eState State = eState.Idle;
    private bool OpponentOnStartLine;

    private eRaceResultState ResultState = eRaceResultState.WaitingForServerResponse;
    private float LocalTime = -1;
    private float OpponentTime = -1;
    private float OpponentAvgCornerScore = -1;

    private void Awake()
    {
        ScriptMessage.Listener += GetMessages;
    }

    private void OnDestroy()
    {
        ScriptMessage.Listener -= GetMessages;
    }

    public void SetStartState()
    {
        State = eState.Start;
        OpponentOnStartLine = false;
        ResultState = eRaceResultState.WaitingForServerResponse;
        LocalTime = -1;
        OpponentTime = -1;
        OpponentAvgCornerScore = -1;
    }

    public void SetRaceState()
    {
        State = eState.Race;
    }

    public void Leave()
    {
        State = eState.Idle;
        OpponentOnStartLine = false;
    }

    public IEnumerator StartRaceCoroutine(RaceControllerResult result)
    {
        result.Reset();

        if (NetworkManager.IsOpponentBot())
        {
            SetRaceState();
            result.Set(eRaceControllerResult.Success);
            yield break;
        }

        if (!NetworkManager.IsRTConnectedToRival())
        {
            Error("StartRace() but we have no rival: {0}", NetworkManager.DebugRTSessionStatus());
            result.Set(eRaceControllerResult.Fail);
            yield break;
        }

        GSRTHelper.SendCustomGSRTMessage(Topic.GSRT, null, NetworkCommands.RaceController.OnStartLine.Code, NetworkCommands.RaceController.OnStartLine.Readable, new uint[0]);

        GenericStatus workerStatus = new GenericStatus();
        GenericStatus timeoutStatus = new GenericStatus();
        yield return StartCoroutine(Logic.OrCoroutine(this, workerStatus, WaitForOpponentOnStartLine(workerStatus), timeoutStatus, Logic.TimeoutEnsureRivalCoroutine(timeoutStatus, StartLineTimeout)));

        result.FromStatus(workerStatus);
        if (result == eRaceControllerResult.Success)
        {
            SetRaceState();
        }
        else
        {
            Error("StartRace() failed waiting for the opponent on the start line: {0}", workerStatus);
        }
    }

    private IEnumerator WaitForOpponentOnStartLine(GenericStatus status)
    {
        while (!OpponentOnStartLine)
            yield return null;

        status.Set(eGenericStatus.Success);
    }

    public void OnReadGameSparksStream(int opCode, int sender, System.IO.Stream stream, int length)
    {
        if (opCode == NetworkCommands.RaceController.OnStartLine.Code)
        {
            OpponentOnStartLine = true;
            GSRTHelper.SendCustomGSRTMessage(Topic.GSRT, null, NetworkCommands.RaceController.OnStartLineResponse.Code, NetworkCommands.RaceController.OnStartLineResponse.Readable, new uint[0]);
        }
        else if (opCode == NetworkCommands.RaceController.OnStartLineResponse.Code)
        {
            OpponentOnStartLine = true;
        }
        else
        {
            Error("Unrecognised RaceController opCode {0} from {1}", opCode, sender);
        }
    }

    public eRaceResultState GetRaceResult(out float localTime, out float opponentTime, out float opponentAvgCornerScore)
    {
        localTime = LocalTime;
        opponentTime = OpponentTime;
        opponentAvgCornerScore = OpponentAvgCornerScore;
        return ResultState;
    }

    public void LocalPlayerFalseStarted()
    {
        ResultState = eRaceResultState.LostFalseStart;
        SendRaceResult("FalseStart", -1, -1, ServerRequestTimeouts.Race_FalseStart, ServerResponseTimeouts.Race_FalseStart);
    }

    public void BotFalseStarted()
    {
        ResultState = eRaceResultState.WonOpponentFalseStart;
    }

    public void LocalPlayerFinishedRace(float time, float avgCornerScore)
    {
        LocalTime = time;
        if (ResultState == eRaceResultState.WaitingForServerResponse)
        {
            ResultState = eRaceResultState.WaitingForOpponentResponse;
        }
        SendRaceResult("Finished", time, avgCornerScore, ServerRequestTimeouts.Race_Finished, ServerResponseTimeouts.Race_Finished);
    }

    private void SendRaceResult(string messageType, float time, float avgCornerScore, int requestTimeout, int responseTimeout)
    {
        if (State != eState.Race && State != eState.Start)
        {
            Error("Race result {0} sent outside a race (state {1})", messageType, State);
        }

        new LogEventRequest().SetEventKey(RaceResultEventKey)
            .SetEventAttribute("messageType", messageType)
            .SetEventAttribute("targetID", NetworkManager.GetOpponentGSID() ?? string.Empty)
            .SetEventAttribute("isBot", NetworkManager.IsOpponentBot() ? 1 : 0)
            .SetEventAttribute("time", time)
            .SetEventAttribute("avgCornerScore", avgCornerScore)
            .SetMaxQueueTimeInSeconds(requestTimeout)
            .SetMaxResponseTimeInSeconds(responseTimeout)
            .Send(OnRaceResultResponse);
    }

    private void OnRaceResultResponse(LogEventResponse response)
    {
        if (response.HasErrors)
        {
            Error("Race result request failed: {0}", response.Errors.JSON);
            if (ResultState == eRaceResultState.WaitingForOpponentResponse || ResultState == eRaceResultState.WaitingForServerResponse)
            {
                ResultState = eRaceResultState.RaceVoid;
            }
            return;
        }

        if (response.ScriptData != null)
        {
            ReadRaceResult(response.ScriptData);
        }
    }

    private void ReadRaceResult(GSData data)
    {
        eRaceResultState state;
        if (!Enum.TryParse(data.GetString("result") ?? string.Empty, out state))
        {
            return;
        }

        if (ResultState == eRaceResultState.LostFalseStart || ResultState == eRaceResultState.WonOpponentFalseStart)
        {
            return;
        }

        ResultState = state;
        OpponentTime = data.GetFloat("opponentTime") ?? OpponentTime;
        OpponentAvgCornerScore = data.GetFloat("opponentAvgCornerScore") ?? OpponentAvgCornerScore;
    }

    private void GetMessages(ScriptMessage message)
    {
        if (message.ExtCode == "RaceResult" && message.Data != null)
        {
            ReadRaceResult(message.Data);
        }
    }

    public static void Error(string format, params object[] args)
    {
        Debug.LogError(Topic.Network, format, args);
    }
}
