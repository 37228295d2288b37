/*
 * Tracks a knockout "slam" bracket for the local player, built either from GameSparks server
 * messages or from locally generated bot entries, and runs the coroutines that join a slam and
 * start each round's race. The static constructor subscribes to match-found and script messages;
 * their handlers rebuild CurrentSlam through ProcessMessageData, keep the current round number,
 * and raise flags that callers poll. JoinSlam sends a Join event and waits for the match-found
 * message. StartSlam then loads the track, and online it also fetches real-time connection details
 * and syncs with the opponent, before GoSlam tunes the AI and starts the race. Offline,
 * CreateFakeEntries, UpdateFakeEntries and UpdateNextRoundFakeEntries build the bracket, record
 * results and advance rounds locally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;

public static class SlamManager
{
    /// <summary>
    /// Runs once, before SlamManager is first used, so the two listeners are attached only after
    /// the class has been touched; the shown code never detaches them.
    /// </summary>
    static SlamManager()
    {
        MatchFoundMessage.Listener += MatchFound;
        ScriptMessage.Listener     += GetMessage;
    }


    //------------------------------------
    // Public Enums, Classes

    public enum eQueryResult
    {
        Success,
        Failure,
        Timeout,
        TimeoutNoAI,
        Cancelled
    }
    /// <summary>
    /// Lets a coroutine report its outcome through an object the caller keeps, since iterator
    /// methods cannot have out parameters; a new instance starts at Failure.
    /// </summary>
    public class SlamQueryResult : WrappedValue<eQueryResult>
    {
        public SlamQueryResult() : base(eQueryResult.Failure) {}
    }


    //------------------------------------
    // Private Enums, Classes
    
    enum eSlamMessageType
    {
        /// <summary>
        /// SlamRequest sends these names as strings through ToString, so renaming a member changes
        /// the messageType value the server receives.
        /// </summary>
        StartRaceSuccess,
        StartRaceFailure,
        Join,
        VisualHelperSignUp,
        QueryOpponentStatus,
    }


    //------------------------------------
    // Public Vars

    public static bool HasReturnedFromRace;
    /// <summary>
    /// Reset clears HasReturnedFromRace, AwaitingRoundResult and SlamRoundFinishedMessageReceived,
    /// but not RaceError, MatchFinishedMessageReceived or VisualHelperInUse.
    /// </summary>
    public static bool AwaitingRoundResult;
    public static bool RaceError;
    public static bool SlamRoundFinishedMessageReceived;
    public static bool MatchFinishedMessageReceived;
    public static bool VisualHelperInUse;

    /// <summary>
    /// Replaced on every ProcessMessageData call and null until the first server message;
    /// DebugDisconnect reads its host or client settings.
    /// </summary>
    public static ParticipantDebugSettings DebugSettings;


    //------------------------------------
    // Private Vars

    static SlamQueryResult CurrentQueryResult;
    /// <summary>
    /// Null means no slam is in progress, which HasSlamStarted reports. Each server message
    /// replaces the whole object rather than updating it.
    /// </summary>
    static SlamData CurrentSlam;
    static RoundData CurrentRound;
    /// <summary>
    /// Set by MatchFound and polled by JoinSlam; JoinSlam clears it before sending Join.
    /// </summary>
    static bool MatchFoundMessageReceived;
    /// <summary>
    /// Set by ProcessMessageData when extraction fails, which ends JoinSlam's wait early.
    /// </summary>
    static bool SlamDataError;

    static VersusScreen VersusScreen;


    //------------------------------------
    // Public Methods


    public static void Reset()
    {
        // Clearing both CurrentSlam and CurrentQueryResult makes MatchFound ignore messages until
        // JoinSlam or StartSlam assigns a new query result. SlamDataError and DebugSettings are
        // left as they are.
        HasReturnedFromRace = false;
        AwaitingRoundResult = false;
        SlamRoundFinishedMessageReceived = false;
        CurrentQueryResult = null;
        CurrentSlam = null;
        CurrentRound = null;
        MatchFoundMessageReceived = false;
    }

    public static bool HasSlamStarted()
    {
        return CurrentSlam != null;
    }

    public static string GetSlamID()
    {
        // An empty ServerID is reported as null, so callers get null both before a slam exists and
        // when the server gave no id.
        return (CurrentSlam != null ? (String.IsNullOrEmpty(CurrentSlam.ServerID) ? null : CurrentSlam.ServerID) : null);
    }

    public static int GetCurrentRoundNumber()
    {
        // -1 means no slam; loops in this class that count down from the current round to 1 then
        // run zero times.
        return CurrentSlam != null ? CurrentSlam.CurrentRoundNum : -1;
    }

    public static bool IsFinalRound(int? round = null)
    {
        // With no argument the current round is tested; for example, with FinalRoundNum 5 it is
        // true only while CurrentRoundNum is 5. It is always false without a slam.
        return CurrentSlam != null ? (round ?? CurrentSlam.CurrentRoundNum) == CurrentSlam.FinalRoundNum : false;
    }

    public static bool PlayerWonRaceInRound(int round)
    {
        PlayerProfile profile = ProfileManager.PlayerProfile;

        List<MatchData> roundMatches = GetMatchesForRound(round);
        bool playerWon = false;
        // Scans every match of the round; matches with no winner yet are skipped, so an unfinished
        // round returns false.
        for (int i = 0; i < roundMatches.Count; i++)
        {
            if (roundMatches[i].Winner == null)
                continue;

            if (roundMatches[i].Winner.GSID == profile.UserID)
                playerWon = true;
        }
        return playerWon;
    }

    public static int GetContenderCountForRound(int round)
    {
        // Halves the field each round: with PartitionSize 32, round 1 gives 32, round 2 gives 16
        // and round 3 gives 32 / 4 = 8.
        return Mathf.RoundToInt(RaceEventManager.CurrentRaceEvent.PartitionSize / Mathf.Pow(2.0f, round - 1));
    }

    public static int GetPlayerRankInSlam()
    {
        // Offline brackets compute ranks locally from race times; online, the ranks come with the
        // server data.
        if (!SlamScreen.WantToPlayOnline)
        {
            UpdateContenderRanks();
        }

		PlayerProfile profile = ProfileManager.PlayerProfile;
        // Walks from the current round back to round 1 and returns the first entry found for the
        // player, so the latest round they appear in decides. A negative Rank means unranked and
        // is reported as PartitionSize, the last place.
        for (int currentRoundNum = GetCurrentRoundNumber(); currentRoundNum >= 1; --currentRoundNum)
        {
            List<MatchData> currentRoundMatches = GetMatchesForRound(currentRoundNum);
            foreach (MatchData match in currentRoundMatches)
            {
                if (match.Contender1 != null && match.Contender1.GSID == profile.UserID)
                {
                    return match.Contender1.Rank >= 0 ? match.Contender1.Rank : RaceEventManager.CurrentRaceEvent.PartitionSize;
                }
                else if (match.Contender2 != null && match.Contender2.GSID == profile.UserID)
                {
                    return match.Contender2.Rank >= 0 ? match.Contender2.Rank : RaceEventManager.CurrentRaceEvent.PartitionSize;
                }
            }
        }

        // Fallback estimate from the bracket size, e.g. PartitionSize 32 in round 2 gives 16.
        Debug.LogError(Topic.Slam, "Failed to get a rank from the current match data for the player");
        // failsafe
        return RaceEventManager.CurrentRaceEvent.PartitionSize / GetCurrentRoundNumber();
    }

    /// <summary>
    /// Simulates a network drop by disconnecting GameSparks and stopping the real-time session,
    /// then reconnects only if the host or client debug setting asks for it. It needs DebugSettings
    /// to be filled in and a NetworkMatchmaker in the scene, and it ends in its first step.
    /// </summary>
    public static IEnumerator DebugDisconnect()
    {
        Debug.LogWarning(Topic.Slam, "FORCED DEBUG DISCONNECT".LogRichText("magenta"));
        GS.Disconnect();
        NetworkMatchmaker matchmaker = UnityEngine.Object.FindObjectOfType<NetworkMatchmaker>();
        matchmaker.GsrtSession.Stop();

        ParticipantDebugSettings.Settings settings = NetworkManager.AreWeHost() ? DebugSettings.HostSettings : DebugSettings.ClientSettings;
        if (settings.Reconnect_After_Wait)
        {
            Debug.LogWarning(Topic.Slam,"DEBUG GAMESPARKS RECONNECTING".LogRichText("magenta"));
            NetworkManager.GSReconnectCatchExceptions();
        }

        yield break;
    }

    public static IEnumerator DebugDisconnectAfterWait(float minWait, float maxWait)
    {
        // Unity's float Random.Range includes both ends, so the wait lies between minWait and
        // maxWait seconds of accumulated frame time.
        float timer = 0.0f;
        float randomDuration = UnityEngine.Random.Range(minWait, maxWait);
        while (timer < randomDuration)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        yield return CoroutineHelper.StartCoroutine(DebugDisconnect());
    }

    /// <summary>
    /// For each round from the current one back to 1, ranks the contenders who went out there by
    /// time. Losers of finished matches, or both contenders when a finished match has no winner,
    /// are sorted slowest first. Ranks count down from the round's contender count, and tied times
    /// share a rank. Example with 4 matches and loser times 50, 40, 40, 30: the ranks are 8, 7, 7,
    /// 5.
    /// </summary>
    static void UpdateContenderRanks()
    {
        // Loop through each round starting with the current etc
        for (int currentRoundNum = GetCurrentRoundNumber(); currentRoundNum >= 1; --currentRoundNum)
        {
            List<Contender> finishedRaceContenders = new List<Contender>();

            List<MatchData> currentRoundMatches = GetMatchesForRound(currentRoundNum);
            foreach (MatchData match in currentRoundMatches)
            {
                // Only need to process if the race finished
                if (match.Finished)
                {
                    // If round is final the winning contender gets to rank 1
                    if (match.Winner != null && IsFinalRound(currentRoundNum))
                    {
                        if (match.Contender1 != null && match.Contender1.GSID == match.Winner.GSID)
                        {
                            match.Contender1.Rank = 1;
                        }
                        else if (match.Contender2 != null && match.Contender2.GSID == match.Winner.GSID)
                        {
                            match.Contender2.Rank = 1;
                        }
                    }

                    if (match.Loser != null)
                    {
                        Contender c = new Contender(match.Loser.Name, match.Loser.GSID, null);
                        // A time of zero or less counts as not finishing; MaxValue sorts it as the
                        // slowest.
                        c.Time = match.Loser.Time <= 0.0f ? float.MaxValue : match.Loser.Time;
                        finishedRaceContenders.Add(c);
                    }
                    else if (match.Winner == null)
                    {
                        Contender contender1 = new Contender(match.Contender1.Name, match.Contender1.GSID, null);
                        contender1.Time = match.Contender1.Time <= 0.0f ? float.MaxValue : match.Contender1.Time;
                        finishedRaceContenders.Add(contender1);

                        Contender contender2 = new Contender(match.Contender2.Name, match.Contender2.GSID, null);
                        contender2.Time = match.Contender2.Time <= 0.0f ? float.MaxValue : match.Contender2.Time;
                        finishedRaceContenders.Add(contender2);
                    }
                }
            }
            // Sort and rank the losers
            finishedRaceContenders.Sort(delegate(Contender a, Contender b)
            {
                // Comparing b to a sorts in descending order, so the slowest time is first and
                // gets the highest (worst) rank number.
                return b.Time.CompareTo(a.Time);    // reverse
            });
            if (finishedRaceContenders.Count == 0)
            {
                continue;
            }
            float lastContenderTime = finishedRaceContenders[0].Time;
            int numContendersWithTimeX = 0;
            // Two contenders per match, so ranking starts at the number of contenders in this
            // round.
            int rank = currentRoundMatches.Count * 2;
            for (int i = 0; i < finishedRaceContenders.Count; ++i)
            {
                // A new time moves the rank down by the size of the previous tie group and starts
                // counting a new group.
                if (lastContenderTime != finishedRaceContenders[i].Time)
                {
                    lastContenderTime = finishedRaceContenders[i].Time;
                    rank -= numContendersWithTimeX;
                    numContendersWithTimeX = 0;
                }
                finishedRaceContenders[i].Rank = rank;
                ++numContendersWithTimeX;
            }

            // Check to see if we need to assign a rank to the match's contenders
            for (int i = 0; i < currentRoundMatches.Count; ++i)
            {
                for (int j = 0; j < finishedRaceContenders.Count; ++j)
                {
                    if (currentRoundMatches[i].Contender1 != null && currentRoundMatches[i].Contender1.GSID == finishedRaceContenders[j].GSID && currentRoundMatches[i].Contender1.Rank < 0)
                    {
                        currentRoundMatches[i].Contender1.Rank = finishedRaceContenders[j].Rank;
                        continue;
                    }
                    else if (currentRoundMatches[i].Contender2 != null && currentRoundMatches[i].Contender2.GSID == finishedRaceContenders[j].GSID && currentRoundMatches[i].Contender2.Rank < 0)
                    {
                        currentRoundMatches[i].Contender2.Rank = finishedRaceContenders[j].Rank;
                        continue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Never returns null: with no slam or no data for the round it returns a new empty list, so
    /// callers can loop without checks.
    /// </summary>
    public static List<MatchData> GetMatchesForRound(int round)
    {
        if (CurrentSlam != null)
        {
            List<MatchData> matches = CurrentSlam.GetMatchesForRound(round);
            if (matches == null)
            {
                Debug.LogWarning(Topic.Slam, "There is no MatchData for round {0}", round);
                return new List<MatchData>();
            }
            return matches;
        }
        return new List<MatchData>();
    }

    /// <summary>
    /// True when the player won a finished match in the round without racing. That is either a bye,
    /// where the other side is empty, or a match whose opponent has a negative time. Example:
    /// Contender1 is the player, Contender2 is null and Winner is the player, so isBye is true and
    /// the result is true.
    /// </summary>
    public static bool ReceivedByeForRound(int round)
    {
        PlayerProfile profile = ProfileManager.PlayerProfile;

        List<MatchData> matches = GetMatchesForRound(round);
        for (int m = 0; m < matches.Count; ++m)
        {
            if (matches == null || matches[m] == null)
            {
                Debug.LogError("MatchData is null!");
                continue;
            }

            bool playerWon = matches[m].Winner != null && matches[m].Winner.GSID == profile.UserID;
            bool isMatchFinished = matches[m].Finished == true;
            bool isBye = (matches[m].Contender1 == null && matches[m].Contender2 != null && matches[m].Contender2.GSID == profile.UserID)
                      || (matches[m].Contender2 == null && matches[m].Contender1 != null && matches[m].Contender1.GSID == profile.UserID);
            bool neverPlayedRace = false;
            if (!isBye)
            {
                // Outside a bye, a negative time on the other contender marks a race that was
                // never run.
                neverPlayedRace = matches[m].Contender1 != null && matches[m].Contender1.GSID != profile.UserID && matches[m].Contender1.Time < 0.0f ||
                                  matches[m].Contender2 != null && matches[m].Contender2.GSID != profile.UserID && matches[m].Contender2.Time < 0.0f;
            }
            else
            {
                // In a bye, the winner is the player, and a negative time on them marks that no
                // race was run.
                neverPlayedRace = (matches[m].Winner.Time < 0.0f);
            }

            if (playerWon && isMatchFinished != false && (isBye || neverPlayedRace))
                return true;
        }
        return false;
    }

    public static void StartedRaceSuccessful()
    {
        // Tells the server the race started; the response is ignored.
        SlamRequest(eSlamMessageType.StartRaceSuccess, null, delegate(LogEventResponse response){});
    }

    public static void StartedRaceFailure()
    {
        // Tells the server the race failed to start; the response is ignored.
        SlamRequest(eSlamMessageType.StartRaceFailure, null, delegate(LogEventResponse response){});
    }


    /// <summary>
    /// Builds an offline slam locally. The player is Participants[0] and bots get GSIDs "0", "1"
    /// and so on. The first round pairs participants in order, so the player always races bot "0"
    /// in match 0.
    /// </summary>
    public static void CreateFakeEntries()
    {
        CurrentSlam = new SlamData();
        
        // The number of rounds is log2 of the bracket size, e.g. 32 gives 5; the rounding absorbs
        // float error.
        CurrentSlam.FinalRoundNum = Mathf.RoundToInt(Mathf.Log(RaceEventManager.CurrentRaceEvent.PartitionSize) / Mathf.Log(2.0f));

        PlayerProfile profile = ProfileManager.PlayerProfile;

        CurrentSlam.Participants = new List<Contender>();
        // Add player
        Contender player = new Contender(profile.UnfilteredPlayerName, profile.UserID, 0);
        CurrentSlam.Participants.Add(player);

        // Add bots
        List<string> allNames = FakeNameDatabase.GetAllNames();
        Shuffle.FisherYatesShuffle(allNames);

        int i;
        for (i = 0; i < RaceEventManager.CurrentRaceEvent.PartitionSize - 1; ++i)
        {
            // The modulo reuses shuffled names when there are fewer names than bot slots.
            Contender c = new Contender(allNames[i % allNames.Count], i.ToString(), 0);
            CurrentSlam.Participants.Add(c);
        }

        RoundData firstRound = new RoundData();
        firstRound.StartTime = DateTime.UtcNow.ToUnixTimestamp();
        firstRound.Matches = new List<MatchData>();
        // Half the round-1 contenders, e.g. 32 contenders make 16 matches.
        int totalMatchesInRound = GetContenderCountForRound(1) / 2;
        for (i = 0; i < totalMatchesInRound; ++i)
        {
            MatchData match = new MatchData();
            match.Contender1 = CurrentSlam.Participants[i * 2];
            match.Contender2 = CurrentSlam.Participants[i * 2 + 1];
            firstRound.Matches.Add(match);
        }
        CurrentSlam.Rounds.Add(firstRound);

        // CurrentRoundNum is not set here, so the round fetched is whatever SlamData starts with.
        CurrentRound = CurrentSlam.GetRound(CurrentSlam.CurrentRoundNum);
    }

    /// <summary>
    /// Finishes every match in the current round. The player's match takes the times and result
    /// passed in; every other match gets two random times 5% to 30% slower than the player's
    /// predicted perfect time, and the lower one wins. HasReturnedFromRace is set first, so it is
    /// set even when the method returns early.
    /// </summary>
    public static void UpdateFakeEntries(bool playerWon, float playerTime, float opponentTime, bool falseStart)
    {
        ReturningFromRace(false);

        PlayerProfile profile = ProfileManager.PlayerProfile;
        Scene scene = ObjectExtensions.FindObjectOfType<Scene>(true);
        if(scene == null)
        {
            return;
        }

        if (CurrentRound == null)
        {
            Debug.LogError(Topic.Slam, "Current round is null");
            return;
        }

        for (int m = 0; m < CurrentRound.Matches.Count; ++m)
        {
            MatchData match = CurrentRound.Matches[m];
            match.Contender1.Started = true;
            match.Contender1.Finished = true;

            match.Contender2.Started = true;
            match.Contender2.Finished = true; ;

            match.Finished = true;

            if (match.Contender1.GSID == profile.UserID)
            {
                // On a false start, the flag goes to whoever lost: the player if they lost,
                // otherwise the opponent.
                if (falseStart)
                {
                    match.Contender1.FalseStarted = !playerWon;
                    match.Contender2.FalseStarted = playerWon;
                }

                match.Contender1.Time = playerTime;
                match.Contender2.Time = opponentTime;
                match.Winner = playerWon ? match.Contender1 : match.Contender2;
                match.Loser = playerWon ? match.Contender2 : match.Contender1;
            }
            else if (match.Contender2.GSID == profile.UserID)
            {
                if (falseStart)
                {
                    match.Contender2.FalseStarted = !playerWon;
                    match.Contender1.FalseStarted = playerWon;
                }

                match.Contender2.Time = playerTime;
                match.Contender1.Time = opponentTime;
                match.Winner = playerWon ? match.Contender2 : match.Contender1;
                match.Loser = playerWon ? match.Contender1 : match.Contender2;
            }
            else
            {
                // Add some time for the two other racers
                float offset = UnityEngine.Random.Range(1.05f, 1.3f);
                match.Contender1.Time = RaceInfo.PlayerPredictedCurrentPerfectTimes.Time * offset;

                offset = UnityEngine.Random.Range(1.05f, 1.3f);
                match.Contender2.Time = RaceInfo.PlayerPredictedCurrentPerfectTimes.Time * offset;

                // On equal times Contender2 is the winner and Contender1 the loser, so Winner and
                // Loser never refer to the same contender.
                match.Winner = match.Contender1.Time < match.Contender2.Time ? match.Contender1 : match.Contender2;
                match.Loser = match.Contender1.Time < match.Contender2.Time ? match.Contender2 : match.Contender1;
            }
        }
    }

    /// <summary>
    /// Pairs the winners of matches 0 and 1, 2 and 3, and so on into a new round, e.g. 16 matches
    /// make 8, then advances. The winners are the same Contender objects, so their data carries
    /// into the next round.
    /// </summary>
    public static void UpdateNextRoundFakeEntries()
    {
        RoundData nextRound = new RoundData();
        nextRound.StartTime = DateTime.UtcNow.ToUnixTimestamp();
        nextRound.Matches = new List<MatchData>();

        List<MatchData> currentMatches = GetMatchesForRound(GetCurrentRoundNumber());
        // m starts at 1 and steps by 2, so each pass takes one adjacent pair; with an odd match
        // count the last match is left unpaired.
        for (int m = 1; m < currentMatches.Count; m += 2)
        {
            Contender contender1 = currentMatches[m - 1].Winner;
            Contender contender2 = currentMatches[m + 0].Winner;

            MatchData newMatch = new MatchData();
            newMatch.Contender1 = contender1;
            newMatch.Contender2 = contender2;
            nextRound.Matches.Add(newMatch);
        }
        CurrentSlam.Rounds.Add(nextRound);

        AdvanceRound();
    }

    public static void AdvanceRound()
    {
        if (CurrentSlam == null)
            return;

        // The round number is capped at FinalRoundNum; at the final round only CurrentRound is
        // refreshed.
        if (CurrentSlam.CurrentRoundNum < CurrentSlam.FinalRoundNum)
        {
            CurrentSlam.CurrentRoundNum++;
        }
        CurrentRound = CurrentSlam.GetRound(CurrentSlam.CurrentRoundNum);
    }

    public static void ReturningFromRace(bool raceError)
    {
        // In the shown code only Reset clears this flag.
        HasReturnedFromRace = true;
        RaceError = raceError;
    }

    /// <summary>
    /// Returns the other side of the player's match in the current round, or null if the player is
    /// not found; in a bye the empty side is returned.
    /// </summary>
    public static Contender GetPlayersCurrentOpponent()
    {
        PlayerProfile profile = ProfileManager.PlayerProfile;

        List<MatchData> matches = GetMatchesForRound(GetCurrentRoundNumber());
        for (int m = 0; m < matches.Count; ++m)
        {
            if (matches[m].Contender1.GSID == profile.UserID)
            {
                return matches[m].Contender2;
            }
            else if (matches[m].Contender2.GSID == profile.UserID)
            {
                return matches[m].Contender1;
            }
        }

        return null;
    }

    /// <summary>
    /// Loads the track, records the player's car, runs car setup and perfect-time calculation, then
    /// sends Join with the event name and waits for the match-found message. queryResult ends as
    /// Success only if the Join response has no errors and the match data arrives and extracts
    /// within 60 seconds.
    /// </summary>
    public static IEnumerator JoinSlam(MonoBehaviour coroutineHost, RaceCriteria raceCriteria, SlamManager.SlamQueryResult queryResult)
    {
        // Assigning a query result here also makes MatchFound accept messages while no slam exists
        // yet.
        CurrentQueryResult = queryResult;
        CurrentQueryResult.Set(eQueryResult.Failure);
        MatchFoundMessageReceived = false;
        SlamDataError = false;

        yield return coroutineHost.StartCoroutine(LoadTrack());

        PlayerProfile profile = ProfileManager.PlayerProfile;
        RaceInfo.PlayerCarVariantID = profile.GetActiveCar().CarInstance.Item.CarVariantID;
        RaceInfo.PlayerForcedPerformanceParams = null;
        RaceInfo.PlayerUpgradeStatus = profile.GetActiveCar().CarInstance.Status.CarUpgradeStatus;

        GameObject trackRoot = SessionManager.Instance.GetTrackRoot();
        yield return coroutineHost.StartCoroutine(RaceLoader.SetupPlayerCarCoroutine(trackRoot));
        yield return CoroutineHelper.StartCoroutine(RaceLoader.PerfectTimesCoroutine(trackRoot, raceCriteria.NumLaps, true));

        GSRequestData additionalData = new GSRequestData();
        additionalData.AddString("event", RaceEventManager.CurrentRaceEventBase.EventName);

        Debug.LogError("---SLAM MATCHMAKING WILL NEED FIXING---");

        // The callback clears this flag. When GameSparks is unavailable, SlamRequest calls back at
        // once with null, which leaves the result at Failure.
        bool processing = true;
        SlamRequest(eSlamMessageType.Join, additionalData,
                    delegate(LogEventResponse response)
                    {
                        if (response != null && !response.HasErrors)
                        {
                            CurrentQueryResult.Set(eQueryResult.Success);
                        }
                        processing = false;
                    }
        );
        while (processing)
        {
            yield return null;
        }
        if(CurrentQueryResult ==  eQueryResult.Failure)
        {
            yield break;
        }

        // Success from the Join response is reset here, so the result reflects only the
        // match-found wait from this point.
        CurrentQueryResult.Set(eQueryResult.Failure);
        float timer = 0.0f;
        // Counts frame time for up to 60 seconds, stopping early once the match-found message
        // arrives or extraction fails.
        while (!MatchFoundMessageReceived && timer < 60.0f && !SlamDataError)
        {
            timer += Time.deltaTime;
            yield return null;
        }
        // The timeout is checked first. A message that arrived but failed to extract ends in the
        // SlamDataError branch, with the result left at Failure.
        if (timer >= 60.0f)
        {
            Debug.LogWarning(Topic.Slam, "Timeout waiting for JoinedSlam callback");
            yield break;
        }
        else if (SlamDataError)
        {
            Debug.LogWarning(Topic.Slam, "Error occured extracting the slam data");
            yield break;
        }

        CurrentQueryResult.Set(eQueryResult.Success);
    }

    /// <summary>
    /// Loads the race for the current round. Online it fetches connection details, syncs with the
    /// opponent while polling whether they left, loads the opponent's car, shows the versus screen
    /// and calls GoSlam. Offline it mirrors the player's own car as the opponent. queryResult stays
    /// at Failure unless a path reaches GoSlam, or takes the status branches below.
    /// </summary>
    public static IEnumerator StartSlam(MonoBehaviour coroutineHost, RaceCriteria raceCriteria, SlamManager.SlamQueryResult queryResult)
    {
        CurrentQueryResult = queryResult;
        CurrentQueryResult.Set(eQueryResult.Failure);

        // Checked before LoadTrack so it shows whether the track was already loaded before this
        // call; if so, the player car setup and perfect times are not run again.
        bool levelAlreadyPreviously = ApplicationExtension.loadedLevelName == SessionManager.Instance.CurrentTrackData(RaceEventManager.CurrentRaceEvent).TrackName;

        yield return coroutineHost.StartCoroutine(LoadTrack());

        if (SlamScreen.WantToPlayOnline)
        {
            NetworkManager.LeaveRace(); // In case we were interrupted before in the middle of a race with the last opponent

            // That coroutine sets Success only when the match details response has no errors;
            // otherwise StartSlam stops with Failure.
            yield return coroutineHost.StartCoroutine(GetGSRTDetailsForRace(CurrentSlam, CurrentQueryResult));

            if (CurrentQueryResult != eQueryResult.Success)
            {
                yield break;
            }

            CurrentQueryResult.Set(eQueryResult.Failure);

            // Set server details for GSRT
            NetworkManager.ManuallySetGSRTDetails(CurrentSlam.OpponentID, CurrentSlam.AccessToken, CurrentSlam.Host, CurrentSlam.Port, CurrentSlam.PeerID);

            NetworkManager.SetRaceControllerToStartState();


            // Kept in a variable so this exact instance can be stopped once the data exchange
            // ends; it runs alongside the exchange.
            IEnumerator checkOpponentStatus = GetOpponentStatus(coroutineHost);
            coroutineHost.StartCoroutine(checkOpponentStatus);

            // Exchange network info and clock and wait for actual race start waiting for opponent to press go here
            GenericStatus status = new GenericStatus();
            yield return coroutineHost.StartCoroutine(NetworkManager.ExchangeDataAndClockSyncCoroutine(raceCriteria, status));

            // On any status other than Success the race is left before the polling routine is
            // stopped.
            if (status != eGenericStatus.Success)
            {
                NetworkManager.LeaveRace();
            }

            // Stop opponent status querying routine since we don't need it anymore
            coroutineHost.StopCoroutine(checkOpponentStatus);

            

            // Success loads and starts the race. Running, Fail and Timeout report TimeoutNoAI and
            // mark the race as returned. Cancel reports Cancelled. Every non-success case tells
            // the server the start failed.
            switch (status.Value)
            {
                case eGenericStatus.Success:
                    {
                        // Get the opponent MetaData so the necessary assets can be loaded
                        NetExchangeData opponentData = NetworkManager.GetExchangeData();

                        RaceInfo.OpponentName = opponentData.PlayerName;
                        RaceInfo.OpponentCarVariantID = opponentData.ActiveCarVariant;
                        RaceInfo.OpponentForcedPerformanceParams = null;
                        RaceInfo.OpponentUpgradeStatus = opponentData.CarUpgradeStatus;
                        RaceInfo.OpponentSessionRating = opponentData.SessionRating;
                        RaceInfo.OpponentPredictedTimes = new PredictedTimes(opponentData.PredictedColdLapTime, opponentData.PredictedHotLapTime, RaceInfo.CurrentTrackData.Laps);
                        RaceInfo.OpponentSessionEdge = opponentData.SessionEdge;
                        RaceInfo.OpponentAvatarID = opponentData.AvatarID;


                        GameObject trackRoot = SessionManager.Instance.GetTrackRoot();
                        Scene scene = ObjectExtensions.FindObjectOfType<Scene>(true);
                        if (!levelAlreadyPreviously)
                        {
                            yield return coroutineHost.StartCoroutine(RaceLoader.SetupPlayerCarCoroutine(trackRoot));
                            yield return coroutineHost.StartCoroutine(RaceLoader.PerfectTimesCoroutine(trackRoot, raceCriteria.NumLaps, true));
                        }

                        yield return coroutineHost.StartCoroutine(RaceLoader.SetupOpponentCarCoroutine(trackRoot));

                        yield return coroutineHost.StartCoroutine(scene.Finalize(trackRoot));

                        yield return coroutineHost.StartCoroutine(VersusScreen.LoadVersusScreenAndWaitForAnimFinish());

                        yield return coroutineHost.StartCoroutine(GoSlam(coroutineHost, queryResult));

                        // GoSlam has already set Success; this sets it again after the versus
                        // animation and race start.
                        queryResult.Set(eQueryResult.Success);
                    }
                    break;


                case eGenericStatus.Running:
                case eGenericStatus.Fail:
                case eGenericStatus.Timeout:
                    queryResult.Set(SlamManager.eQueryResult.TimeoutNoAI);
                    StartedRaceFailure();
                    HasReturnedFromRace = true;
                    break;


                case eGenericStatus.Cancel:
                    queryResult.Set(SlamManager.eQueryResult.Cancelled);
                    StartedRaceFailure();
                    break;


                default:
                    Debug.LogError(Topic.Slam, "Unrecognised findOrCreateRaceResults.Result in StartSlam");
                    StartedRaceFailure();
                    break;
            }
        }
        else
        {
            PlayerProfile profile = ProfileManager.PlayerProfile;

            // The opponent is shown with the player's own car and upgrades, and with "ERROR" as
            // the name when no opponent is found.
            RaceInfo.OpponentName = GetPlayersCurrentOpponent() != null ? GetPlayersCurrentOpponent().Name : "ERROR";
            RaceInfo.OpponentCarVariantID = profile.GetActiveCar().CarInstance.Item.CarVariantID;
            RaceInfo.OpponentForcedPerformanceParams = null;
            RaceInfo.OpponentUpgradeStatus = profile.GetActiveCar().CarInstance.Status.CarUpgradeStatus;
            RaceInfo.PlayerCarVariantID = profile.GetActiveCar().CarInstance.Item.CarVariantID;
            RaceInfo.PlayerForcedPerformanceParams = null;
            RaceInfo.PlayerUpgradeStatus = profile.GetActiveCar().CarInstance.Status.CarUpgradeStatus;

            yield return coroutineHost.StartCoroutine(VersusScreen.LoadVersusScreenAndWaitForAnimFinish());

            // The second LoadTrack finishes immediately when the level name already matches.
            yield return coroutineHost.StartCoroutine(LoadTrack());

            GameObject trackRoot = SessionManager.Instance.GetTrackRoot();
            Scene scene = ObjectExtensions.FindObjectOfType<Scene>(true);
            if (!levelAlreadyPreviously)
            {
                yield return coroutineHost.StartCoroutine(RaceLoader.SetupPlayerCarCoroutine(trackRoot));
                yield return coroutineHost.StartCoroutine(RaceLoader.PerfectTimesCoroutine(trackRoot, raceCriteria.NumLaps, true));
            }
            yield return coroutineHost.StartCoroutine(RaceLoader.SetupOpponentCarCoroutine(trackRoot));

            yield return coroutineHost.StartCoroutine(scene.Finalize(trackRoot));

            yield return coroutineHost.StartCoroutine(GoSlam(coroutineHost, queryResult));
        }

        yield break;
    }

    /// <summary>
    /// Removes any existing SlamScreen before creating a new one, so only one instance is on the
    /// screen stack.
    /// </summary>
    public static void PushSlamScreen()
    {
        // Do this regardless
        UIScreen s = ScreenManager.FindScreen<SlamScreen>();
        if (s != null)
        {
            ScreenManager.RemoveScreen(s);
        }

        ScreenManager.NewScreen<SlamScreen>();
    }

    /// <summary>
    /// Every 5 seconds, for up to 40 seconds, asks the server whether the opponent left, and leaves
    /// the race if so. A null response or missing flag counts as not left. Frames spent waiting for
    /// a response do not advance either timer, so the 40 seconds count only time between queries.
    /// </summary>
    static IEnumerator GetOpponentStatus(MonoBehaviour coroutineHost)
    {
        float timer = 0.0f;
        float localTimer = 0.0f;
        while (localTimer < 40.0f)
        {
            timer += Time.deltaTime;
            localTimer += Time.deltaTime;
            if (timer >= 5.0f)
            {
                timer = 0.0f;
                bool processing = true;
                bool opponentLeft = false;
                SlamRequest(eSlamMessageType.QueryOpponentStatus, null,
                            delegate(LogEventResponse response)
                            {
                                bool? boolean = response != null && response.ScriptData != null ? response.ScriptData.GetBoolean("opponentLeft") : null;
                                opponentLeft = boolean != null ? (bool)boolean : false;
                                processing = false;
                            }
                );
                while (processing)
                {
                    yield return null;
                }

                if (opponentLeft)
                {
                    NetworkManager.LeaveRace();
                    yield break;
                }
            }
            yield return null;
        }
    }

    static IEnumerator LoadTrack()
    {
        // Loads only when the loaded level differs from the current track; otherwise it finishes
        // in its first step.
        if (ApplicationExtension.loadedLevelName != RaceInfo.CurrentTrackData.TrackName)
        {
            yield return RaceLoader.LoadTrack(RaceInfo.CurrentTrackData.TrackName);
        }
    }

    /// <summary>
    /// Requests real-time connection details for the latest match and writes them into slamData. A
    /// missing port or peer id becomes -1. On an error the result is left untouched.
    /// </summary>
    static IEnumerator GetGSRTDetailsForRace(SlamData slamData, SlamManager.SlamQueryResult result)
    {
        string id = slamData.GetLatestMatchID();
        yield return new MatchDetailsRequest().SetMatchId(id).SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Slam_GetGSRTDetails).SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Slam_GetGSRTDetails).AwaitResponse(id,
            delegate(MatchDetailsResponse response)
            {
                if (!response.HasErrors)
                {
                    slamData.AccessToken = response.AccessToken;
                    slamData.Host = response.Host;
                    slamData.Port = response.Port != null ? (int)response.Port : -1;
                    slamData.PeerID = response.PeerId != null ? (int)response.PeerId : -1;
                    result.Set(eQueryResult.Success);
                }
            }
        );
    }

    static IEnumerator GoSlam(MonoBehaviour coroutineHost, SlamManager.SlamQueryResult queryResult)
    {
        PlayerProfile profile = ProfileManager.PlayerProfile;

        // The durability cost equals the track's lap count, and it is deducted and saved only
        // offline.
        RaceInfo.CurrentDurabilityCost = RaceInfo.CurrentTrackData.Laps;
        GameObject trackRoot = SessionManager.Instance.GetTrackRoot();

        if (!SlamScreen.WantToPlayOnline)
        {
            profile.GetActiveCar().CarInstance.Status.Durability -= RaceInfo.CurrentDurabilityCost;
            profile.Save();
        }

        // Load time for AI
        if (SlamScreen.WantToPlayOnline)
        {
            // Online, the AI is tuned to the opponent's predicted times; offline, it is tuned from
            // track and class skill with zero advantage per lap.
            yield return coroutineHost.StartCoroutine(RaceLoader.TuneAITimeForSetTimeCoroutine(trackRoot, RaceInfo.OpponentPredictedTimes, false));
        }
        else
        {
            RaceInfo.AiAdvantageInSecondsPerLap = 0.0f;
            yield return coroutineHost.StartCoroutine(RaceLoader.TuneAITimeCoroutine(trackRoot, SessionManager.Instance.TrackAndClassSkill, RaceInfo.AiAdvantageInSecondsPerLap));
        }

        yield return MemoryCleanupManager.WaitForCleanup("SlamManager.GoSlam()");

        // Success is reported before the wait for the versus animation, so a caller polling the
        // result sees it while the screen is still playing.
        queryResult.Set(eQueryResult.Success);

        // Wait for go!
        while (!VersusScreen.VersusAnimFinished)
        {
            yield return null;
        }

        VersusScreen.FadeAndRemove();

        if (SlamScreen.WantToPlayOnline)
        {
            RaceControllerResult result = new RaceControllerResult();
            // Started on the shared helper and not awaited; the race result object is not read
            // here.
            CoroutineHelper.StartCoroutine(NetworkManager.StartRace(result));
        }
    }

    /// <summary>
    /// Sends one slam event to the server with the message type, the slam id and the current round
    /// number (-1 with no slam) as attributes. If GameSparks is not available or authenticated, it
    /// calls the callback with null at once instead.
    /// </summary>
    static void SlamRequest(eSlamMessageType messageType, GSRequestData additionalData, System.Action<LogEventResponse> callback)
    {
        if (!GS.Available || !GS.Authenticated)
        {
            Debug.LogWarning("SlamRequest Failure: GS.Available {0} GS.Authenticated {1}", GS.Available, GS.Authenticated);
            if (callback != null)
                callback(null);
            return;
        }

        // Join does not use GetSlamID and always sends this fixed string.
        string slamID = messageType == eSlamMessageType.Join ? "BLANK" : GetSlamID();
        if (additionalData == null)
        {
            additionalData = new GSRequestData();
        }
        string eventKey = "SlamHandler_v095";
        new LogEventRequest().SetEventKey(eventKey).SetEventAttribute("messageType", messageType.ToString()).SetEventAttribute("slamId", slamID).SetEventAttribute("round", GetCurrentRoundNumber()).SetScriptData(additionalData).SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Slam_Handler).SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Slam_Handler).LogResponse(Topic.Slam, delegate(LogEventResponse response)
        {
            if (callback != null) 
                callback(response);
        });
    }

    static void MatchFound(MatchFoundMessage message)
    {
        // Ignored unless a slam or a query is in progress.
        if (CurrentSlam == null && CurrentQueryResult == null)
            return;

        ProcessMessageData("MatchFound", message.ScriptData);
        // Set even when extraction failed; SlamDataError tells JoinSlam which case it is.
        MatchFoundMessageReceived = true;
    }

    static void GetMessage(ScriptMessage message)
    {
        // Script messages are ignored without a slam; only the two ExtCodes below are handled, and
        // any other code is dropped.
        if (CurrentSlam == null)
            return;

        string extCode = message.ExtCode;
        switch (extCode)
        {
            case "SlamRoundFinished":
                SlamRoundFinished(message);
                break;
            case "MatchFinished":
                MatchFinished(message);
                break;
        }
    }

    static void SlamRoundFinished(ScriptMessage message)
    {
        ProcessMessageData("SlamRoundFinished", message.Data);
        SlamRoundFinishedMessageReceived = true;
    }

    static void MatchFinished(ScriptMessage message)
    {
        ProcessMessageData("MatchFinished", message.Data);
        MatchFinishedMessageReceived = true;
    }

    /// <summary>
    /// Replaces CurrentSlam with a new object filled from the message, but keeps the previous round
    /// number (1 if there was no slam), since the round only advances through AdvanceRound. Even
    /// when extraction fails, the partly filled object replaces the old one. DebugSettings is
    /// recreated every time, so a message without debugSettings resets it to defaults.
    /// </summary>
    static void ProcessMessageData(string name, GSData data)
    {
        int currentRoundNum = 1;
        if (CurrentSlam != null)
        {
            currentRoundNum = CurrentSlam.CurrentRoundNum;
        }

        CurrentSlam = new SlamData();

        SlamDataError = false;
        bool result = CurrentSlam.Extract(data);
        if (!result)
        {
            Debug.LogError(Topic.Slam, "Failed to extract all the data from {0} message", name);
            SlamDataError = true;
        }

        DebugSettings = new ParticipantDebugSettings();
        GSData debugSettingsData = data.GetGSData("debugSettings");
        if (debugSettingsData != null)
        {
            DebugSettings.Extract(debugSettingsData);
        }

        // Restored after Extract so any round value from the message is overridden by the local
        // counter.
        CurrentSlam.CurrentRoundNum = currentRoundNum;

        CurrentRound = CurrentSlam.GetRound(CurrentSlam.CurrentRoundNum);
    }
}
