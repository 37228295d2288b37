/*
 * Swaps NetExchangeData between two matched players through a GameSparks server event, with the
 * host starting and the other side answering. The host's ExchangeDataCoroutine serialises its own
 * data, sends it to the opponent, then waits until CurrentlyExchangingData drops or a timeout ends
 * the wait. Incoming ScriptMessages reach GetMessages, whose ExtCode picks the handler:
 * ExchangeData stores the sender's data and replies with our own, and ExchangeDataResponse clears
 * the flag and stores the reply. OpponentData and CurrentlyExchangingData are the state that both
 * waiting coroutines poll.
 */
using LitJson;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;
using System.Collections;
using System.Collections.Generic;

public class NetworkDataExchanger : MonoBehaviour
{
    /// <summary>
    /// Seconds passed to the timeout coroutine in both the client wait and the host exchange.
    /// </summary>
    private const float DataExchangeTimeout = 10.0f;

    /// <summary>
    /// Stays null until a message deserialises; the host clears it at the start of each exchange,
    /// and a non-null value marks the opponent's data as present.
    /// </summary>
    private NetExchangeData OpponentData = null;
    /// <summary>
    /// True only while the host waits for a reply; ExchangeDataResponse clears it even when the
    /// reply turns out unusable.
    /// </summary>
    private bool CurrentlyExchangingData = false;

    private void Awake()
    {
        // Receives every ScriptMessage; GetMessages ignores all ExtCodes except the two exchange
        // ones.
        ScriptMessage.Listener += GetMessages;
    }

    public NetExchangeData GetExchangeData()
    {
        return OpponentData;
    }

    public bool ReadyToStartRace()
    {
        return ((OpponentData != null) && (CurrentlyExchangingData == false));
    }

    public IEnumerator WaitForClientDataExchangeCoroutine(GenericStatus result)
    {
        // Set to fail first, and afterwards copied from the worker, which only reports Success
        // once readiness is seen before the timeout.
        result.ResetToFail();

        GenericStatus workerStatus = new GenericStatus();
        GenericStatus timeoutStatus = new GenericStatus();

        yield return StartCoroutine(Logic.OrCoroutine(this, workerStatus, ReadyToStartRaceClientWorkerCoroutine(workerStatus), timeoutStatus, Logic.TimeoutEnsureNrtCoroutine(timeoutStatus, DataExchangeTimeout)));

        result.Set(workerStatus.Value);
        if (result.Value != eGenericStatus.Success)
        {
            Debug.LogError(Topic.Networking, "ReadyToStartRaceClientCoroutine() failed with: {0}", result);
            yield break;
        }
    }

    private IEnumerator ReadyToStartRaceClientWorkerCoroutine(GenericStatus status)
    {
        while (ReadyToStartRace() == false)
            yield return null;

        status.Set(eGenericStatus.Success);
    }

    public IEnumerator ExchangeDataCoroutine(GenericStatus result)
    {
        // Only the host starts an exchange; on the other side this returns without touching
        // result.
        if (NetworkManager.AreWeHost() == false)
            yield break;

        // A second call during a running exchange is refused, also leaving result untouched.
        if (CurrentlyExchangingData)
        {
            Debug.LogError(Topic.Networking, "We are already exchanging data, wtf?!");
            yield break;
        }

        // Clearing the old data means a later success can only come from this exchange's reply.
        OpponentData = null;
        CurrentlyExchangingData = true;

        // Serialise data
        object[] serialisedData = null;
        bool success = NetExchangeData.Serialise(out serialisedData);
        if (success == false)
        {
            Debug.LogError(Topic.Networking, "Failed to serialise NetExchangeData");
            CurrentlyExchangingData = false;
            result.ResetToFail();
            yield break;
        }

        string jsonData = JsonMapper.ToJson(serialisedData);

        string targetID = string.Empty;
        // Get the other guy
        NetworkMatchmaker matchmaker = GameObject.FindObjectOfType<NetworkMatchmaker>();
        // Without a matchmaker, targetID stays empty and the request is still sent.
        if (matchmaker != null)
        {
            targetID = NetworkManager.GetOpponentGSID();
        }
        else
        {
            Debug.LogError(Topic.Networking, "No matchmaker found");
        }

        // Send data
        string eventKey = "ExchangeDataHandler";
        // The reply to this request carries no opponent data; the exchange completes only when an
        // ExchangeDataResponse message arrives.
        new LogEventRequest().SetEventKey(eventKey)
            .SetEventAttribute("messageType", "ExchangeData")
            .SetEventAttribute("targetID", targetID)
            .SetEventAttribute("exchangeData", jsonData)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.DataExchange_Handler)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.DataExchange_Handler)
            .LogResponse(Topic.Networking, "#1", ResponseFlags.AllowEmpty);

        GenericStatus workerStatus = new GenericStatus();
        GenericStatus timeoutStatus = new GenericStatus();

        yield return StartCoroutine(Logic.OrCoroutine(this, workerStatus, WaitUntilDataExchangeDone(workerStatus), timeoutStatus, Logic.TimeoutEnsureNrtCoroutine(timeoutStatus, DataExchangeTimeout)));

        if (ParticipantDebugSettings.DisconnectDuringClockSynch())
        {
            StartCoroutine(SlamManager.DebugDisconnectAfterWait(0.5f, 1f));
        }

        // Cleanup
        CurrentlyExchangingData = false;

        // The flag was cleared just above, so a timed-out exchange does not block the next call;
        // result is Success only when the worker saw OpponentData arrive.
        result.Set(workerStatus.Value);
        if (result.Value != eGenericStatus.Success)
        {
            Debug.LogError(Topic.Networking, "Data Exchange failed with: {0}", result);
            yield break;
        }
    }

    private IEnumerator WaitUntilDataExchangeDone(GenericStatus status)
    {
        while (CurrentlyExchangingData)
            yield return null;

        // The flag also drops when a reply is rejected, so the null check separates a usable reply
        // from a failed one.
        if (OpponentData != null)
            status.Set(eGenericStatus.Success);
        else
            status.ResetToFail();
    }

    /// <summary>
    /// The senderID is needed to address the reply; any missing field or failed deserialise returns
    /// before replying, leaving the host to time out.
    /// </summary>
    private void ReceiveExchangeDataFromHost(IDictionary<string, object> data)
    {
        // Sender
        if (data.ContainsKey("senderID") == false)
        {
            Debug.LogError(Topic.Networking, "There is no \"senderID\" in the message data");
            return;
        }
        string senderID = data["senderID"].ToString();

        // exchangeData
        if (data.ContainsKey("exchangeData") == false)
        {
            Debug.LogError(Topic.Networking, "There is no \"exchangeData\" in the message data");
            return;
        }
        string exchangeData = data["exchangeData"].ToString();

        // Now cast back to the contained data items
        object[] deserialisedData = LitJson.JsonMapper.ToObject<object[]>(exchangeData);
        var data_ = NetExchangeData.Deserialise(deserialisedData);
        if (data_ == null)
        {
            Debug.LogError(Topic.Networking, "Failed to deserialise NetExchangeData");
            return;
        }
        else
        {
            OpponentData = data_;
            SocialManager.Get.RequestFacebookOpponentAvatar(OpponentData.FBUserID);
        }

        // The reply is sent only after the host's data is stored.
        SendExchangeDataResponse(senderID);
    }

    /// <summary>
    /// Answers the original sender with our own data; a serialise failure only logs, and the host
    /// then times out.
    /// </summary>
    private void SendExchangeDataResponse(string targetID)
    {
        // Serialise data
        object[] serialisedData = null;
        bool success = NetExchangeData.Serialise(out serialisedData);
        if (success == false)
        {
            Debug.LogError(Topic.Networking, "Failed to serialise NetExchangeData");
            return;
        }
        string jsonData = JsonMapper.ToJson(serialisedData);

        string eventKey = "ExchangeDataHandler";
        new LogEventRequest().SetEventKey(eventKey)
            .SetEventAttribute("messageType", "ExchangeDataResponse")
            .SetEventAttribute("targetID", targetID)
            .SetEventAttribute("exchangeData", jsonData)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.DataExchange_Handler)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.DataExchange_Handler)
            .LogResponse(Topic.Networking, "#2", ResponseFlags.AllowEmpty);
    }

    private void ExchangeDataResponse(IDictionary<string, object> data)
    {
        // Cleared before any check so the host's wait loop always ends; if this message is then
        // rejected, OpponentData stays null and WaitUntilDataExchangeDone reports fail.
        CurrentlyExchangingData = false;

        if (NetworkManager.IsNrtConnected() == false)
        {
            Debug.LogError("Receiving ExchangeDataResponse but we're not online");
            return;
        }

        // Now cast back to the contained data items
        string exchangeData = null;

        if (data.ContainsKey("exchangeData"))
        {
            exchangeData = data["exchangeData"].ToString();
        }
        else
        {
            Debug.LogError(Topic.Networking, "There is no \"exchangeData\" in the message data");
            return;
        }

        // Now cast back to the contained data items
        object[] deserialisedData = LitJson.JsonMapper.ToObject<object[]>(exchangeData);
        var data_ = NetExchangeData.Deserialise(deserialisedData);
        if (data_ == null)
        {
            Debug.LogError("Failed to deserialise NetExchangeData");
            return;
        }
        else
        {
            // With the flag already false, storing the data makes ReadyToStartRace return true.
            OpponentData = data_;
            SocialManager.Get.RequestFacebookOpponentAvatar(OpponentData.FBUserID);
        }
    }

    private void GetMessages(ScriptMessage message)
    {
        string extCode = message.ExtCode;
        switch (extCode)
        {
            case "ExchangeData": ReceiveExchangeDataFromHost(message.Data.BaseData); break;
            case "ExchangeDataResponse": ExchangeDataResponse(message.Data.BaseData); break;
        }
    }
}
