/*
 * Caches leaderboard entries, each event's total entry count, a preview flag and the local
 * player's own entry, per race event, with separate maps for current events and for
 * ExpiredRaceEvent instances. Each lookup picks a map by casting the event to ExpiredRaceEvent.
 * The query coroutines send a network request with a callback, then poll a flag once per frame for
 * up to 10 seconds, and report through a WrappedValue. Incoming entries are appended, deduplicated
 * by Rank, sorted by Value, and searched for the player's UserID. GetPlayerRank packs the player's
 * rank and the total into a PlayerLeaderboardRank.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Pairs the player's rank with the total number of entries in that leaderboard; a Rank of 0 or
/// below means the player has no known position.
/// </summary>
public struct PlayerLeaderboardRank
{
    public int Rank;
    public int Count;

    public PlayerLeaderboardRank(int rank, int count)
    {
        this.Rank = rank;
        this.Count = count;
    }

    /// <summary>
    /// True only for a rank of 1 or more; GetPlayerRank returns rank 0 when the player has no
    /// entry, so this separates "no rank" from a real one.
    /// </summary>
    public bool Valid
    {
        get { return !(Rank <= 0); }
    }

    /// <summary>
    /// Formats a valid rank as "#" plus the number, e.g. Rank 12 gives "#12"; an invalid rank gives
    /// an empty string, so callers can show it without checking.
    /// </summary>
    public override string ToString()
    {
        if (!this.Valid)
        {
            return string.Empty;
        }

        return "#" + Rank;
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(obj, null))
        {
            return false;
        }

        // The type check keeps the unboxing cast from throwing when obj is some other type;
        // equality then falls to the operator, which compares both Rank and Count.
        return obj is PlayerLeaderboardRank && (PlayerLeaderboardRank)obj == this;
    }

    /// <summary>
    /// Built from the same two fields that == compares, so equal values always give equal hash
    /// codes.
    /// </summary>
    public override int GetHashCode() { return this.Rank ^ this.Count; }

    public static bool operator ==(PlayerLeaderboardRank rank1, PlayerLeaderboardRank rank2)
    {
        return rank1.Rank == rank2.Rank && rank1.Count == rank2.Count;
    }

    public static bool operator !=(PlayerLeaderboardRank rank1, PlayerLeaderboardRank rank2)
    {
        return !(rank1 == rank2);
    }
}

[PersistSubPath("Leaderboard Manager")]
public class LeaderboardManager : PersistentSingleton<LeaderboardManager>
{
    private Dictionary<RaceEventBase, List<LeaderboardEntry>> LeaderboardDict = new Dictionary<RaceEventBase, List<LeaderboardEntry>>();
    private Dictionary<ExpiredRaceEvent, List<LeaderboardEntry>> ExpiredLeaderboardDict = new Dictionary<ExpiredRaceEvent, List<LeaderboardEntry>>();
    private Dictionary<RaceEventBase, bool> LeaderboardIsPreviewDict = new Dictionary<RaceEventBase, bool>();
    private Dictionary<RaceEventBase, int> TotalEntriesDict = new Dictionary<RaceEventBase, int>();
    private Dictionary<ExpiredRaceEvent, int> ExpiredTotalEntriesDict = new Dictionary<ExpiredRaceEvent, int>();
    private Dictionary<RaceEventBase, LeaderboardEntry> PlayerLeaderboardEntryDict = new Dictionary<RaceEventBase, LeaderboardEntry>();
    private Dictionary<ExpiredRaceEvent, LeaderboardEntry> ExpiredPlayerLeaderboardEntryDict = new Dictionary<ExpiredRaceEvent, LeaderboardEntry>();

    private RaceEventBase LastRaceEventLeaderboardQueried;
    /// <summary>
    /// Starting at float.MinValue makes Time.time minus this value huge, so the first full query is
    /// never throttled.
    /// </summary>
    private float lastFullQueryTime = float.MinValue;
    /// <summary>
    /// When set, QueryEntireLeaderboard skips its requery throttle; the current-event callback sets
    /// it back to false once a response arrives.
    /// </summary>
    public bool ForceEntireLeaderboardQuery;

    /// <summary>
    /// Checks the entries map only; the totals and player-entry maps can hold keys that this map
    /// lacks, and the reverse.
    /// </summary>
    public bool HasEvent(RaceEventBase raceEvent)
    {
        var expiredEvent = raceEvent as ExpiredRaceEvent;

        // event is current
        if (expiredEvent == null)
        {
            return LeaderboardDict.Keys.Contains(raceEvent);
        }

        // event is expired
        return ExpiredLeaderboardDict.Keys.Contains(expiredEvent);
    }

    /// <summary>
    /// Returns null, after logging an error, when the event has never been filled by an extract or
    /// a query.
    /// </summary>
    public List<LeaderboardEntry> GetEntriesForEvent(RaceEventBase raceEvent)
    {
        List<LeaderboardEntry> result = null;

        var expiredEvent = raceEvent as ExpiredRaceEvent;

        // event is current
        if (expiredEvent == null)
        {
            if (!LeaderboardDict.TryGetValue(raceEvent, out result))
            {
                Debug.LogError(Topic.Leaderboard, "Could not find entry #1 for: [{0}]", raceEvent);
            }

            return result;
        }

        // event is expired
        if (!ExpiredLeaderboardDict.TryGetValue(expiredEvent, out result))
        {
            Debug.LogError(Topic.Leaderboard, "Could not find entry #1 for expired: [{0}]", expiredEvent);
        }

        return result;
    }

    /// <summary>
    /// Unlike the other getters, a missing key or a null event gives null without logging; the
    /// stored value can also be null when the player was absent from the last results.
    /// </summary>
    public LeaderboardEntry GetPlayerEntryForEvent(RaceEventBase raceEventBase)
    {
        if (raceEventBase == null)
        {
            return null;
        }

        LeaderboardEntry result;

        var expiredEvent = raceEventBase as ExpiredRaceEvent;

        // event is current
        if (expiredEvent == null)
        {
            PlayerLeaderboardEntryDict.TryGetValue(raceEventBase, out result);

            return result;
        }

        // event is expired
        ExpiredPlayerLeaderboardEntryDict.TryGetValue(expiredEvent, out result);

        return result;
    }

    /// <summary>
    /// When the key is missing, TryGetValue leaves result at 0, so 0 is returned after the error is
    /// logged.
    /// </summary>
    public int GetTotalEntriesForEvent(RaceEventBase raceEvent)
    {
        int result;

        var expiredEvent = raceEvent as ExpiredRaceEvent;

        // event is current
        if (expiredEvent == null)
        {
            if (!TotalEntriesDict.TryGetValue(raceEvent, out result))
            {
                Debug.LogError(Topic.Leaderboard, "Could not find entry #3 for: [{0}]", raceEvent);
            }

            return result;
        }

        // event is expired
        if (!ExpiredTotalEntriesDict.TryGetValue(expiredEvent, out result))
        {
            Debug.LogError(Topic.Leaderboard, "Could not find entry #3 for expired: [{0}]", expiredEvent);
        }

        return result;
    }

    /// <summary>
    /// Merges a leaderboard payload into whatever is already cached for the event rather than
    /// replacing it; the stored total comes from the server's count, not from the list length.
    /// </summary>
    public void ExtractLeaderboardDataForEvent(GameSparks.Core.GSData leaderboardData, RaceEventBase raceEventBase)
    {
        int totalEntries = 0;
        bool isPreview = false;

        List<LeaderboardEntry> results = NetworkLeaderboardManager.GetAroundMeEntriesForEventLeaderboard(leaderboardData, out totalEntries, out isPreview);

        EnsureLeaderboardKeyExistsForRaceEvent(raceEventBase);

        // AddRange appends after the existing entries, so in RemoveDuplicates an entry already
        // cached wins over a new one with the same Rank.
        LeaderboardDict[raceEventBase].AddRange(results);
        LeaderboardIsPreviewDict[raceEventBase] = isPreview;

        RemoveDuplicates(raceEventBase);
        Sort(raceEventBase);

        // Find gives null when the player is not among the merged entries, and that null is
        // stored, so GetPlayerRank then reports rank 0.
        PlayerLeaderboardEntryDict[raceEventBase] =
            LeaderboardDict[raceEventBase].Find(entry => entry.UserID == ProfileManager.PlayerProfile.UserID);

        SetTotalLeaderboardEntriesForRaceEvent(raceEventBase, totalEntries);
    }

    /// <summary>
    /// Does the same merge as ExtractLeaderboardDataForEvent, but the preview flag read from the
    /// payload is not stored for expired events.
    /// </summary>
    public void ExtractLeaderboardDataForExpiredEvent(GameSparks.Core.GSData leaderboardData, ExpiredRaceEvent expiredEvent)
    {
        int totalEntries = 0;
        bool isPreview = false; //expired events use old leaderboards, so previews and totals are all normal sized

        List<LeaderboardEntry> results = NetworkLeaderboardManager.GetAroundMeEntriesForEventLeaderboard(leaderboardData, out totalEntries, out isPreview);
        
        EnsureLeaderboardKeyExistsForExpiredRaceEvent(expiredEvent);

        ExpiredLeaderboardDict[expiredEvent].AddRange(results);

        RemoveExpiredDuplicates(expiredEvent);
        SortExpired(expiredEvent);

        ExpiredPlayerLeaderboardEntryDict[expiredEvent] =
            ExpiredLeaderboardDict[expiredEvent].Find(entry => entry.UserID == ProfileManager.PlayerProfile.UserID);

        SetTotalLeaderboardEntriesForExpiredRaceEvent(expiredEvent, totalEntries);
    }

    protected override void OnLoad()
    {
        base.OnLoad();
        // Runs after the base load, so any player entries from before the load are dropped;
        // GetPlayerRank reports rank 0, and QueryAroundMe goes to the network, until a new query
        // fills these maps.
        PlayerLeaderboardEntryDict = new Dictionary<RaceEventBase, LeaderboardEntry>(); 
        ExpiredPlayerLeaderboardEntryDict = new Dictionary<ExpiredRaceEvent, LeaderboardEntry>();
    }

    /// <summary>
    /// An event with no stored flag counts as not a preview.
    /// </summary>
    public bool LeaderboardIsPreview(RaceEventBase raceEvent)
    {
        return LeaderboardIsPreviewDict.ContainsKey(raceEvent) && LeaderboardIsPreviewDict[raceEvent];
    }

    /// <summary>
    /// Adds an empty list when the event is missing. With clearEntries set, it also empties an
    /// existing list, or replaces a null one, so that a full query replaces the cached entries
    /// instead of adding to them. Without clearEntries, an existing list is left as it is.
    /// </summary>
    private void EnsureLeaderboardKeyExistsForRaceEvent(RaceEventBase raceEvent, bool clearEntries = false)
    {
        if (raceEvent == null)
        {
            return;
        }
        if (LeaderboardDict.ContainsKey(raceEvent) == true && clearEntries != false)
        {
            if (LeaderboardDict[raceEvent] != null)
            {
                LeaderboardDict[raceEvent].Clear();
            }
            else
            {
                LeaderboardDict[raceEvent] = new List<LeaderboardEntry>();
            }
        }
        else if (LeaderboardDict.ContainsKey(raceEvent) == false)
        {
            LeaderboardDict.Add(raceEvent, new List<LeaderboardEntry>());
        }
    }

    private void EnsureLeaderboardKeyExistsForExpiredRaceEvent(ExpiredRaceEvent raceEvent, bool clearEntries = false)
    {
        if (raceEvent == null)
        {
            return;
        }
        if (ExpiredLeaderboardDict.ContainsKey(raceEvent) == true && clearEntries != false)
        {
            if (ExpiredLeaderboardDict[raceEvent] != null)
            {
                ExpiredLeaderboardDict[raceEvent].Clear();
            }
            else
            {
                ExpiredLeaderboardDict[raceEvent] = new List<LeaderboardEntry>();
            }
        }
        else if (ExpiredLeaderboardDict.ContainsKey(raceEvent) == false)
        {
            ExpiredLeaderboardDict.Add(raceEvent, new List<LeaderboardEntry>());
        }
    }

    /// <summary>
    /// Adds the key or overwrites its value, so the latest count always replaces the earlier one.
    /// </summary>
    private void SetTotalLeaderboardEntriesForRaceEvent(RaceEventBase raceEvent, int entries)
    {
        if (!TotalEntriesDict.ContainsKey(raceEvent))
        {
            TotalEntriesDict.Add(raceEvent, entries);
        }
        else
        {
            TotalEntriesDict[raceEvent] = entries;
        }
    }

    private void SetTotalLeaderboardEntriesForExpiredRaceEvent(ExpiredRaceEvent raceEvent, int entries)
    {
        if (!ExpiredTotalEntriesDict.ContainsKey(raceEvent))
        {
            ExpiredTotalEntriesDict.Add(raceEvent, entries);
        }
        else
        {
            ExpiredTotalEntriesDict[raceEvent] = entries;
        }
    }

    /// <summary>
    /// Missing totals or player entries leave their values at 0, e.g. a cached total of 340 with no
    /// player entry gives Rank 0, Count 340, which is not Valid and prints as an empty string.
    /// </summary>
    public PlayerLeaderboardRank GetPlayerRank(RaceEventBase raceEvent)
    {
        int entryCount = 0;
        int playerRank = 0;

        var expiredEvent = raceEvent as ExpiredRaceEvent;

        if (expiredEvent != null)
        {
            if (ExpiredTotalEntriesDict != null && ExpiredTotalEntriesDict.Count > 0 && ExpiredTotalEntriesDict.ContainsKey(expiredEvent))
            {
                entryCount = ExpiredTotalEntriesDict[expiredEvent];
            }

            if (ExpiredPlayerLeaderboardEntryDict.Count > 0 && ExpiredPlayerLeaderboardEntryDict.ContainsKey(expiredEvent) && ExpiredPlayerLeaderboardEntryDict[expiredEvent] != null)
            {
                playerRank = ExpiredPlayerLeaderboardEntryDict[expiredEvent].Rank;
            }
        }
        else
        {
            if (TotalEntriesDict != null && TotalEntriesDict.Count > 0 && TotalEntriesDict.ContainsKey(raceEvent))
            {
                entryCount = TotalEntriesDict[raceEvent];
            }
            if (PlayerLeaderboardEntryDict.Count > 0 && PlayerLeaderboardEntryDict.ContainsKey(raceEvent) && PlayerLeaderboardEntryDict[raceEvent] != null)
            {
                playerRank = PlayerLeaderboardEntryDict[raceEvent].Rank;
            }
        }

        return new PlayerLeaderboardRank(playerRank, entryCount);
    }

    public IEnumerator QueryEntireLeaderboard(WrappedValue<eLeaderboardQueryResult> result, RaceEventBase raceEventBase)
    {
        var raceEvent = raceEventBase as RaceEvent;
        var expiredRaceEvent = raceEventBase as ExpiredRaceEvent;

        if (raceEvent == null && expiredRaceEvent == null)
        {
            Debug.LogError(Topic.Leaderboard, "Both raceEvent and expiredRaceEvent are null?!");
            yield break;
        }

        // Throttles repeat requests for the same event: with a threshold of 30 seconds, a last
        // query at t=100 and now t=120, 20 < 30 gives Fail with no request sent; another event or
        // a forced query always goes through.
        if (!ForceEntireLeaderboardQuery && UnityEngine.Time.time - lastFullQueryTime < NetworkManager.PanicLevers.EntireLeaderboardRequeryThreshold &&
            raceEventBase == LastRaceEventLeaderboardQueried)
        {
            result.Set(eLeaderboardQueryResult.Fail);
            yield break;
        }

        // Clears the cached list before the request, so after success the list holds exactly the
        // returned top entries.
        if (expiredRaceEvent != null)
        {
            EnsureLeaderboardKeyExistsForExpiredRaceEvent(expiredRaceEvent, true);
        }
        else
        {
            EnsureLeaderboardKeyExistsForRaceEvent(raceEventBase, true);
        }

        float queryTime = 0f;
        bool working = true;

        if (raceEvent != null)
        {
            NetworkLeaderboardManager.GetTopEntriesForEventLeaderboard(raceEvent.EventName, raceEvent.PartitionSize, (List<LeaderboardEntry> results, int totalCount, bool isPreviewLeaderboard) =>
                 {
                     // Set before the results are checked, so a null response ends the wait loop
                     // without setting Success and leaves result at whatever value it had before.
                     working = false;
                     ForceEntireLeaderboardQuery = false;

                     if (results != null && LeaderboardDict.ContainsKey(raceEventBase))
                     {
                         LeaderboardDict[raceEventBase].AddRange(results);
                         LeaderboardIsPreviewDict[raceEventBase] = isPreviewLeaderboard;
                         RemoveDuplicates(raceEventBase);
                         Sort(raceEventBase);
                         result.Set(eLeaderboardQueryResult.Success);
                     }
                 });
        }
        else if (expiredRaceEvent != null)
        {
            NetworkLeaderboardManager.GetTopEntriesForEventLeaderboard(expiredRaceEvent.EventName, expiredRaceEvent.ChallengeID, expiredRaceEvent.PartitionSize, (List<LeaderboardEntry> results, int totalCount, bool isPreviewLeaderboard) => 
            {
                working = false;
                
                if (results != null && ExpiredLeaderboardDict.ContainsKey(expiredRaceEvent))
                {
                    ExpiredLeaderboardDict[expiredRaceEvent].AddRange(results);
                    RemoveExpiredDuplicates(expiredRaceEvent);
                    SortExpired(expiredRaceEvent);
                    result.Set(eLeaderboardQueryResult.Success);
                }
            });
        }

        // Adds up frame time while the callback is pending; once more than 10 seconds have passed,
        // the result becomes Timeout and the post-processing below is skipped.
        while (working)
        {
            queryTime += UnityEngine.Time.deltaTime;
            if (queryTime > 10f)
            {
                Debug.LogWarning(Topic.Leaderboard, "ARG; timed out while querying all leaderboard results!");
                result.Set(eLeaderboardQueryResult.Timeout);
                yield break;
            }

            yield return null;
        }

        // Reads the value set by the callback. Only on success are the player entry, the total and
        // the throttle timestamp updated.
        if ((eLeaderboardQueryResult)result == eLeaderboardQueryResult.Success && raceEvent != null)
        {
            PlayerLeaderboardEntryDict[raceEventBase] =
                LeaderboardDict[raceEventBase].Find(entry => entry.UserID == ProfileManager.PlayerProfile.UserID);

            // The total here is the length of the merged list, not the totalCount the server sent.
            SetTotalLeaderboardEntriesForRaceEvent(raceEventBase, LeaderboardDict[raceEventBase].Count);

            lastFullQueryTime = UnityEngine.Time.time;
            LastRaceEventLeaderboardQueried = raceEventBase;
        }
        else if ((eLeaderboardQueryResult)result == eLeaderboardQueryResult.Success && expiredRaceEvent != null)
        {
            ExpiredPlayerLeaderboardEntryDict[expiredRaceEvent] =
            ExpiredLeaderboardDict[expiredRaceEvent].Find(entry => entry.UserID == ProfileManager.PlayerProfile.UserID);

            SetTotalLeaderboardEntriesForExpiredRaceEvent(expiredRaceEvent, ExpiredLeaderboardDict[expiredRaceEvent].Count);
            
            lastFullQueryTime = UnityEngine.Time.time;
            LastRaceEventLeaderboardQueried = raceEventBase;
        }
    }

    /// <summary>
    /// Expired events report Success at once with no request. A current event that already has a
    /// player-entry key answers from the cache: Fail when the stored entry is null, Success
    /// otherwise.
    /// </summary>
    public IEnumerator QueryAroundMe(WrappedValue<eLeaderboardQueryResult> result, RaceEventBase raceEventBase)
    {
        var raceEvent = raceEventBase as RaceEvent;
        var expiredRaceEvent = raceEventBase as ExpiredRaceEvent;

        if (expiredRaceEvent != null)
        {
            result.Set(eLeaderboardQueryResult.Success);
            yield break;
        }

        if (raceEvent == null)
        {
            Debug.LogError(Topic.Leaderboard, "ARG; current event is null?!");
            yield break;
        }

        if (!PlayerLeaderboardEntryDict.ContainsKey(raceEvent))
        {
            // skip if we just requested this leaderboard moments ago
            if (UnityEngine.Time.time - lastFullQueryTime < NetworkManager.PanicLevers.AroundMeLeaderboardRequeryThreshold &&
                raceEventBase == LastRaceEventLeaderboardQueried)
            {
                result.Set(eLeaderboardQueryResult.Success);
                yield break;
            }

            EnsureLeaderboardKeyExistsForRaceEvent(raceEventBase);

            float queryTime = 0f;
            bool finished = false;
            // Passed to the network call as the around-me span; the response handling below does
            // not depend on its value.
            int range = 2;

            NetworkLeaderboardManager.GetAroundMeEntriesForEventLeaderboard(raceEvent.EventName, range,
                                                                            (List<LeaderboardEntry> results, int totalCount, bool isPreviewLeaderboard) =>
            {
                // As in the full query, a null response ends the wait without setting result.
                finished = true;

                if (results != null)
                {
                    LeaderboardIsPreviewDict[raceEventBase] = isPreviewLeaderboard;
                    result.Set(OnAroundMeResults(raceEventBase, results, totalCount));
                }
            });

            while (!finished)
            {
                queryTime += UnityEngine.Time.deltaTime;
                if (queryTime > 10f)
                {
                    result.Set(eLeaderboardQueryResult.Timeout);
                    yield break;
                }

                yield return null;
            }
        }
        else
        {
            var entry = PlayerLeaderboardEntryDict[raceEvent];
            if (entry == null)
            {
                result.Set(eLeaderboardQueryResult.Fail);
            }
            else
            {
                result.Set(eLeaderboardQueryResult.Success);
            }
        }
    }

    /// <summary>
    /// Stores the server's total, then the player's entry taken from the around-me results. The
    /// results are not merged into the cached list; they only refresh the player's own entry in it.
    /// </summary>
    private eLeaderboardQueryResult OnAroundMeResults(RaceEventBase raceEvent, List<LeaderboardEntry> results, int totalCount)
    {
        SetTotalLeaderboardEntriesForRaceEvent(raceEvent, totalCount);

        PlayerLeaderboardEntryDict[raceEvent] =
            results.Find(entry => entry.UserID == ProfileManager.PlayerProfile.UserID);

        // The null entry stays stored under this key, so later QueryAroundMe calls for the event
        // take the cached branch and return Fail without requesting again.
        if (PlayerLeaderboardEntryDict[raceEvent] == null)
        {
            Debug.LogError(Topic.Leaderboard, "Eh?! LeaderboardManager.PlayerLeaderboardEntryDict[raceEvent] is null. I hope clients are null checking this! Couldn't find the player's leaderboard entry!");
            return eLeaderboardQueryResult.Fail;
        }

        // Replaces the player's old entry in the cached list, found by UserID, so the list shows
        // the fresh rank and value; if the player is not in the list, nothing is inserted.
        int playerIndex = LeaderboardDict[raceEvent].FindIndex(x => x.UserID == PlayerLeaderboardEntryDict[raceEvent].UserID);

        if (playerIndex > -1)
        {
            LeaderboardDict[raceEvent][playerIndex] = PlayerLeaderboardEntryDict[raceEvent];
        }

        // Updates the event used by the around-me throttle, but not lastFullQueryTime.
        LastRaceEventLeaderboardQueried = raceEvent;

        return eLeaderboardQueryResult.Success;
    }

    private void Sort(RaceEventBase raceEvent)
    {
        var list = LeaderboardDict[raceEvent];
        // Orders by Value from high to low, then by Rank from low to high, e.g. (800, rank 5),
        // (500, rank 2), (500, rank 3).
        list.Sort(delegate(LeaderboardEntry x, LeaderboardEntry y)
        {
            if (x.Value > y.Value) return -1; // high to low
            if (x.Value < y.Value) return 1; // high to low

            if (x.Rank < y.Rank) return -1; // low to high
            if (x.Rank > y.Rank) return 1; // low to high
            return 0;
        });
    }

    private void SortExpired(ExpiredRaceEvent raceEvent)
    {
        var list = ExpiredLeaderboardDict[raceEvent];
        list.Sort(delegate(LeaderboardEntry x, LeaderboardEntry y)
        {
            if (x.Value > y.Value) return -1; // high to low
            if (x.Value < y.Value) return 1; // high to low

            if (x.Rank < y.Rank) return -1; // low to high
            if (x.Rank > y.Rank) return 1; // low to high
            return 0;
        });
    }

    private void RemoveDuplicates(RaceEventBase raceEvent)
    {
        // GroupBy keeps first-seen order, so the first entry for each Rank survives, e.g. ranks
        // [1,2,2,3] become [1,2,3]; a new list replaces the old one, so earlier references to the
        // old list no longer see changes.
        LeaderboardDict[raceEvent] = LeaderboardDict[raceEvent].GroupBy(entry => entry.Rank)
            .Select(grp => grp.First()).ToList();
    }

    private void RemoveExpiredDuplicates(ExpiredRaceEvent raceEvent)
    {
        ExpiredLeaderboardDict[raceEvent] = ExpiredLeaderboardDict[raceEvent].GroupBy(entry => entry.Rank)
            .Select(grp => grp.First()).ToList();
    }

    private int GetRaceCount(int elapsedTime)
    {
        return elapsedTime / 180; // 180 is 3 hours, a common race every time span
    }

    private float GetPlayerNameDelta(string name)
    {
        byte a = System.Text.Encoding.ASCII.GetBytes("a")[0];
        byte z = System.Text.Encoding.ASCII.GetBytes("z")[0];
        byte c = System.Text.Encoding.ASCII.GetBytes(name.ToLower().Substring(0, 1))[0];

        return (float)(c - a) / (float)(z - a);
    }

    private float GetPlayerPositionDelta(int index, int size)
    {
        return (float)index / (float)size;
    }

    public void Print(RaceEvent raceEvent)
    {
        List<string> lines = new List<string>();
        foreach (LeaderboardEntry entry in LeaderboardDict[raceEvent])
        {
            lines.AddFormat("#{0} {1}: ${2}", entry.Rank, entry.Name, entry.Value);
        }
    }
}
