using System;
using System.Collections;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

// The first-time-user flow's requests to the server: the starter dealership and the first grant.
public static class FTUEServerCommands
{
    private const string EventKey = "FTUECommand";

    public static void ClearDealership(Action onDone = null)
    {
        Send("ClearDealership", response =>
        {
            if (onDone != null)
            {
                onDone();
            }
        });
    }

    public static void SetUpInitialStarterDealership()
    {
        Send("SetUpInitialStarterDealership", null);
    }

    public static IEnumerator GivePlayerInitialGrant()
    {
        bool done = false;
        Send("GivePlayerInitialGrant", response => done = true);

        while (!done)
            yield return null;
    }

    private static void Send(string action, Action<LogEventResponse> callback)
    {
        new LogEventRequest().SetEventKey(EventKey)
            .SetEventAttribute("action", action)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.FTUE_Command)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.FTUE_Command)
            .Send(response =>
            {
                if (response.HasErrors)
                {
                    Debug.LogError(Topic.FTUE, "{0} {1} failed: {2}", EventKey, action, response.Errors.JSON);
                }
                if (callback != null)
                {
                    callback(response);
                }
            });
    }
}
