/*
 * Reports the end of a betting series to the GameSparks server as a logged event carrying the
 * current Timestamp and the event name, then applies the server's reply on the client. Nothing is
 * sent when no race event is current or the current one is a slam. The reply handler resets
 * Timestamp, updates event goals, refreshes currency balances and enables the earn-cash
 * notification, then copies goal progress into the player profile, stopping at the first missing
 * piece.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System;

public static class NetworkBettingSeriesTracker
{
    private const string EventKey = "BettingSeriesWinningsTracker_v0100";

    /// <summary>
    /// Sent as the "timestamp" attribute; every reply, including an error reply, resets it to zero,
    /// so a later call sends zero unless it is assigned again.
    /// </summary>
    public static long Timestamp;

    static NetworkBettingSeriesTracker()
    {
    }

    public static void SeriesFinished(string eventName)
    {
        if (RaceEventManager.CurrentRaceEvent == null)
            return;

        if (RaceEventManager.CurrentRaceEvent.IsSlam)
        {
            return;            
        }

        LogEventRequest request = new LogEventRequest()
            .SetEventKey(EventKey)
            .SetEventAttribute("timestamp", Timestamp)
            .SetEventAttribute("raceEvent", eventName)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Betting_FinishSeries)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Betting_FinishSeries);

        request.LogResponse((response) =>
        {
            // Reset before the error check, so a failed or offline request also clears the
            // timestamp.
            Timestamp = 0;

            if (response.HasErrors)
            {

                // If we're offline then fine, we won't save the stats...

                return;
            }

            // Goals are updated before the ScriptData null check, so a reply without script data
            // still updates them.
            SimpleSingleton<CurrentEventPrizeManager>.Instance.UpdateCurrentEventGoals(response);

            GSData data = response.ScriptData;
            if (data == null)
            {
                Debug.LogError(Topic.Betting, "response.ScriptData is null for event {0}", EventKey.Quote());
                return;
            }
            
            CurrencyManager.UpdateBalances(data);
            Toaster.Instance.EnableNotificationType(eRankObjectiveType.EarnCash);
            
            const string k_Key = "eventGoalProgressData";
            if (data.ContainsKey(k_Key) == false)
            {
                Debug.LogWarning(Topic.Betting, "WAT: there was no {0} data in the response from event {1}", k_Key.Quote(), EventKey.Quote());
                return;
            }

            // A parse failure is recorded and not rethrown, so balances already updated from this
            // reply stay applied.
            try
            {
                PlayerProfile playerProfile = ProfileManager.PlayerProfile;
                GSData eventGoalData = data.GetGSData(k_Key);
                playerProfile.ExtractEventGoalProgressData(eventGoalData);
            }
            catch (Exception e)
            {
                string log = "failed to parse {0} data from event {1}".Args(k_Key.Quote(), EventKey.Quote());
                CrashlyticsExtensions.RecordException(Topic.Betting, e, log);
            }
        });
    }
}
