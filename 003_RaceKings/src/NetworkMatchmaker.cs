using System.Collections;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.RT;
using UnityEngine;

// Asks the server for an opponent and holds the GSRT session details of the match.
public class NetworkMatchmaker : MonoBehaviour
{
    private const string MatchmakingEventKey = "MatchmakingHandler";
    private const float NetworkTimeoutForRival = 10.0f;

    public static string GSOpponentID { get; private set; }

    public IRTSession GsrtSession { get; private set; }
    public IRTSessionListener SessionListener;

    private string AccessToken;
    private string Host;
    private int Port;
    private int PeerID = -1;
    private bool Ready;
    private bool Cancelled;

    public bool IsConnected
    {
        get { return GsrtSession != null && Ready; }
    }

    public int NumPeers
    {
        get { return IsConnected ? GsrtSession.ActivePeers.Count : 0; }
    }

    public bool AreWeHost
    {
        get
        {
            if (!IsConnected || PeerID < 0)
                return false;

            foreach (int peer in GsrtSession.ActivePeers)
            {
                if (peer < PeerID)
                    return false;
            }
            return true;
        }
    }

    public IEnumerator FindMatchCoroutine(RaceCriteria criteria, WrappedValue<eFindOrCreateRaceResults> result)
    {
        result.Set(eFindOrCreateRaceResults.NetworkError);
        Cancelled = false;

        bool done = false;
        LogEventResponse response = null;
        new LogEventRequest().SetEventKey(MatchmakingEventKey)
            .SetEventAttribute("betAmount", criteria.BetAmount)
            .SetEventAttribute("event", criteria.Event ?? string.Empty)
            .SetEventAttribute("track", criteria.Track ?? string.Empty)
            .SetEventAttribute("numLaps", criteria.NumLaps)
            .SetEventAttribute("aiLadderOpponentVariantID", criteria.AILadderOpponentVariantID ?? string.Empty)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Matchmake_Matchmake)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Matchmake_Matchmake)
            .Send(r =>
            {
                response = r;
                done = true;
            });

        while (!done && !Cancelled)
            yield return null;

        if (Cancelled)
        {
            result.Set(eFindOrCreateRaceResults.Cancelled);
            yield break;
        }

        if (response.HasErrors || response.ScriptData == null)
        {
            Debug.LogError(Topic.Network, "Matchmaking for {0} failed: {1}", criteria, response.HasErrors ? response.Errors.JSON : "no script data");
            yield break;
        }

        GSData data = response.ScriptData;
        if (!(data.GetBoolean("matchFound") ?? false))
        {
            result.Set(eFindOrCreateRaceResults.NoMatch);
            yield break;
        }

        SetGSRTDetails(data.GetString("opponentID"), data.GetString("accessToken"), data.GetString("host"), data.GetInt("port") ?? 0, data.GetInt("peerId") ?? -1);

        GenericStatus status = new GenericStatus();
        yield return StartCoroutine(Logic.TimeoutWaitForRTRivalCoroutine(status, NetworkTimeoutForRival));

        if (Cancelled)
        {
            result.Set(eFindOrCreateRaceResults.Cancelled);
        }
        else if (status == eGenericStatus.Success)
        {
            result.Set(eFindOrCreateRaceResults.MatchFound);
        }
        else
        {
            Debug.LogError(Topic.Network, "Matched with {0} but never reached them: {1}", GSOpponentID, NetworkManager.DebugRTSessionStatus());
            Leave();
        }
    }

    public void SetGSRTDetails(string opponentID, string accessToken, string host, int port, int peerID)
    {
        GSOpponentID = opponentID;
        AccessToken = accessToken;
        Host = host;
        Port = port;
        PeerID = peerID;

        if (GsrtSession != null)
            GsrtSession.Stop();
        Ready = false;
        GsrtSession = GameSparksRT.SessionBuilder().SetHost(host).SetPort(port).SetConnectToken(accessToken).SetListener(SessionListener).Build();
        GsrtSession.Start();
    }

    public void OnReady(bool ready)
    {
        Ready = ready;
    }

    public void Leave()
    {
        Cancelled = true;
        if (GsrtSession != null)
            GsrtSession.Stop();
        GsrtSession = null;
        Ready = false;
        GSOpponentID = null;
        AccessToken = null;
        Host = null;
        Port = 0;
        PeerID = -1;
    }

    public string DebugStatus()
    {
        return string.Format("session: {0}, ready: {1}, peers: [{2}], our peer: {3}, host: {4}:{5}, opponent: {6}",
            GsrtSession != null, Ready, GsrtSession != null ? string.Join(", ", GsrtSession.ActivePeers) : string.Empty, PeerID, Host, Port, GSOpponentID);
    }
}
