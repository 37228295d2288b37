using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using GameSparks.Api.Requests;

/// <summary>
/// Stores bonuses cached from the last GameSparks process message,
/// and provides facilities to retrieve data.
/// </summary>
public static class RaceBonusManager {
    /// <summary>
    /// The max Rank for which we have cached race bonus data.
    /// </summary>
    private const int MaxRank = 9;

    /// <summary>
    /// Bonus data, ordered by Rank.
    /// </summary>
    private static List<ServerRaceBonusData> BonusesByRankAndWager;

    /// <summary>
    /// One wager/bonus table per Rank.Stage. After caching, Bonuses is sorted ascending by Wager,
    /// and the getters rely on that order.
    /// </summary>
    private class ServerRaceBonusData {
        public int Rank;
        public int Stage;
        public List<BonusesByWager> Bonuses = new List<BonusesByWager>();
    }

    private class BonusesByWager {
        public int Wager;
        public int Bonus;
    }

    /// <summary>
    /// Caches race bonus data extraction from response script data.
    /// </summary>
    /// <param name="response"></param>
    public static void CacheRaceBonusFromResponse( GSTypedResponse response ) {
        // A null ScriptData is reported by the overload below rather than dereferenced here.
        CacheRaceBonusFromResponse( response.ScriptData );
    }

    /// <summary>
    /// Caches race bonus data extraction from response script data.
    /// </summary>
    /// <param name="responseData">High-level Race bonus data</param>
    public static void CacheRaceBonusFromResponse( GSData responseData ) {
        if ( responseData == null ) {
            // This shouldn't actually be possible, given our high-level flow, but let's assert just in case.
            Error( "The script data passed into CacheRaceBonusFromResponse was null!" );
            return;
        }

        if ( !responseData.ContainsKey( "BonusData" ) ) {
            Warn( "Can't cache race bonus data: the \"BonusData\" field doesn't exist in the response!" );
            return;
        }

        // Parse bonus data
        List<GSData> bonusData = responseData.GetGSDataList( "BonusData" );
        var serverBonusData = bonusData.ToObjectList<ServerRaceBonusData>();
        foreach ( var newBonusData in serverBonusData ) {
            // Skipping empty tables guarantees every cached table has at least one row, which
            // Last(), First() and [0] in the getters depend on. The previously cached table for
            // that rank/stage is kept.
            if ( newBonusData.Bonuses.Count == 0 ) {
                Warn( "Can't cache race bonus data for Rank {0}.{1}: the \"Bonuses\" field exists, but it's empty!",
                    newBonusData.Rank,
                    newBonusData.Stage );
                continue;
            }

            // Cache parsed bonus data
            if ( BonusesByRankAndWager == null ) {
                // Created lazily, so the getters see null until at least one non-empty table has
                // been cached.
                BonusesByRankAndWager = new List<ServerRaceBonusData>();
            }

            // Remove old rank/stage bonus data
            int index =
                BonusesByRankAndWager.FindIndex(
                    existingData => existingData.Rank == newBonusData.Rank && existingData.Stage == newBonusData.Stage );
            // Replace rather than append, so each rank/stage appears at most once and Find always
            // returns the latest table. When one response repeats a rank/stage, the last entry
            // wins.
            if ( index > -1 ) {
                BonusesByRankAndWager.RemoveAt( index );
            }

            // New data needs sorting ascending by wager, cache it
            newBonusData.Bonuses.Sort( ( a, b ) => a.Wager.CompareTo( b.Wager ) );
            BonusesByRankAndWager.Add( newBonusData );
        }
    }

    /// <summary>
    /// Asks the server for the race bonuses of the player's new level and caches them.
    /// </summary>
    public static void QueryBonusesForLevel( int level ) {
        // The request is asynchronous. The cache only changes when a response arrives without
        // errors, so a failed request leaves the old tables in place.
        new LogEventRequest()
            .SetEventKey( "RaceBonusRequest" )
            .SetEventAttribute( "Level", level )
            .Send( response => {
                if ( !response.HasErrors ) {
                    CacheRaceBonusFromResponse( response );
                }
            } );
    }

    /// <summary>
    /// Gets the race bonus to pay-out for the given wager.
    /// </summary>
    /// <param name="wager"></param>
    /// <param name="rank"></param>
    /// <param name="stage"></param>
    /// <returns></returns>
    public static int GetBonusByWager( long wager, int rank = 0, int stage = 0 ) {
        if ( BonusesByRankAndWager == null ) {
            Error( "Can't get bonus for wager ${0} as BonusesByWager is null", wager );
            return 0;
        }

        if ( BonusesByRankAndWager.Count == 0 ) {
            Error( "Can't get bonus for wager ${0} as BonusesByWager is empty", wager );
            return 0;
        }

        //If Rank or Stage are 0, default to the current player profile's Rank.Rank and Rank.Stage.
        if ( rank <= 0 || stage <= 0 ) {
            rank = ProfileManager.PlayerProfile.Rank.Rank;
            stage = ProfileManager.PlayerProfile.Rank.Stage;
        }

        // There are no race bonuses (and thus record entries in BonusesByRankAndWager) above the max rank.
        if ( rank > MaxRank ) {
            Info(
                "Can't get bonus for wager ${0} as Rank {1} is greater than the max Rank of {2}",
                wager,
                rank,
                MaxRank );
            return 0;
        }

        ServerRaceBonusData bonusData =
            BonusesByRankAndWager.Find( data => data.Rank == rank && data.Stage == stage );

        if ( bonusData == null ) {
            Error( "Can't get bonus for wager ${0} as there is no bonus data for Rank {1}.{2}",
                wager,
                rank,
                stage );
            return 0;
        }

        List<BonusesByWager> wagers = bonusData.Bonuses;

        // Loop from the end of the bonus order array, because bonuses are order by wager ASC, and the
        // requested wager will then almost always match in fewer iterations
        for ( int i = wagers.Count - 1; i >= 0; i-- ) {
            BonusesByWager bonusForWager = wagers[i];

            // When player's wager is greater than or equal to the next lowest wager for this rank/stage...
            if ( wager >= bonusForWager.Wager ) {
                // ... return the bonus value
                return bonusForWager.Bonus;
            }
        }

        // Edge-case which should never happen-- if we didn't match any wager, something's funky with the sever config
        Warn(
            "WAT. Player's wager of ${0} was lower than the lowest bet level?!",
            wager );

        // Revert to the lowest bet level if we couldn't match the wager
        return wagers.First().Bonus;
    }

    /// <summary>
    /// Gets the max race bonus possible for the player's Rank/Stage.
    /// </summary>
    public static int GetMaxBonusForRank( int rank = 0, int stage = 0 ) {
        // If Rank or Stage are 0, default to the current player profile's Rank.Rank and Rank.Stage.
        if ( rank <= 0 || stage <= 0 ) {
            rank = ProfileManager.PlayerProfile.Rank.Rank;
            stage = ProfileManager.PlayerProfile.Rank.Stage;
        }

        // Int32.MaxValue is at or above every row's Wager, so this always returns the last row's
        // bonus. GetBonusByWager applies the same rank/stage defaulting.
        return GetBonusByWager( Int32.MaxValue, rank, stage );
    }

    /// <summary>
    /// Returns the lowest race wager amount which wins the max possible bonus.
    /// </summary>
    /// <remarks>This method ported from v1 BonusTable.as.</remarks>
    public static int GetDesiredBet() {
        // Returns -1 when nothing is cached, but 0 for a rank above MaxRank or a missing table, so
        // callers can tell the cases apart.
        if ( BonusesByRankAndWager == null ) {
            Error( "Null BonusesByWager table so can't retrieve desired bet." );
            return -1;
        }

        if ( BonusesByRankAndWager.Count == 0 ) {
            Warn( "Empty BonusesByWager table so cannot retrieve desired bet." );
            return -1;
        }

        int rank = ProfileManager.PlayerProfile.Rank.Rank;
        int stage = ProfileManager.PlayerProfile.Rank.Stage;

        // There are no race bonuses (and thus record entries in BonusesByRankAndWager) above the max rank.
        if ( rank > MaxRank ) {
            Info( "Can't get bonus for Rank {0} as that's greater than the max Rank of {1}", rank, MaxRank );
            return 0;
        }

        ServerRaceBonusData bonusData =
            BonusesByRankAndWager.Find( data => data.Rank == rank && data.Stage == stage );

        if ( bonusData == null ) {
            Error( "No bonus data for Rank {0}.{1} so cannot retrieve desired bet.",
                rank,
                stage );
            return 0;
        }

        List<BonusesByWager> wagerBonusList = bonusData.Bonuses;

        // The loop walks down while rows still pay the max bonus and stops at the first row that
        // pays less. With rows 10→95000, 20→100000 and 50→100000 the result is 20. If every row
        // pays the same, the result is the lowest wager.
        int desiredBet = wagerBonusList.Last().Wager;
        int maxBonus = wagerBonusList.Last().Bonus;

        for ( int i = wagerBonusList.Count - 1; i >= 0; i-- ) {
            BonusesByWager wagerBonus = wagerBonusList[i];
            if ( wagerBonus.Bonus < maxBonus ) {
                return desiredBet;
            }
            desiredBet = wagerBonus.Wager;
        }

        return desiredBet;
    }

    /// <summary>
    /// Gets the first valid wager from the Rank/Stage wager/bonus table such that the received bonus is
    /// lower than the max possible bonus.
    /// For example, if wager $10 has a bonus of $95,000 but the max bonus is $100,000, the fall-back bet amount
    /// will be $10.
    /// </summary>
    /// <remarks>This method ported from v1 BonusTable.as</remarks>
    public static int GetFallbackBet() {
        if ( BonusesByRankAndWager == null ) {
            Error( "Null BonusesByWager table so can't retrieve fallback bet." );
            return -1;
        }

        if ( BonusesByRankAndWager.Count == 0 ) {
            Warn( "Empty BonusesByWager table so cannot retrieve fallback bet." );
            return -1;
        }

        int rank = ProfileManager.PlayerProfile.Rank.Rank;
        int stage = ProfileManager.PlayerProfile.Rank.Stage;

        // There are no race bonuses (and thus record entries in BonusesByRankAndWager) above the max rank.
        if ( rank > MaxRank ) {
            Info(
                "Can't get fallback bet for Rank {0} as that's greater than the max Rank of {1}",
                rank,
                MaxRank );
            return 0;
        }

        ServerRaceBonusData bonusData =
            BonusesByRankAndWager.Find( data => data.Rank == rank && data.Stage == stage );

        if ( bonusData == null ) {
            Error( "No bonus data for Rank {0}.{1} so cannot retrieve fallback bet.",
                rank,
                stage );
            return 0;
        }

        List<BonusesByWager> wagerBonusList = bonusData.Bonuses;

        // Result is the highest-wager row paying less than the last row's bonus. With rows
        // 10→95000 and 20→100000 it returns 10. When all bonuses match, it returns the lowest
        // wager.
        int maxBonus = wagerBonusList.Last().Bonus;

        for ( int i = wagerBonusList.Count - 1; i >= 0; i-- ) {
            BonusesByWager wagerBonus = wagerBonusList[i];
            if ( wagerBonus.Bonus < maxBonus ) {
                return wagerBonus.Wager;
            }
        }

        Info( "BonusesByWager table contains all the same bonus values so fallback bet is lowest bet ($" + wagerBonusList[0].Wager + ")" );
        return wagerBonusList[0].Wager;
    }

    /// <summary>
    /// Gets the first valid win bonus from the Rank/Stage wager/bonus table such that the received bonus is
    /// lower than the max possible bonus.
    /// For example, if wager $10 has a bonus of $95,000 but the max bonus is $100,000, the fall-back bet bonus
    /// will be $95,000.
    /// </summary>
    /// <remarks>This method ported from v1 BonusTable.as</remarks>
    public static int GetFallbackBonus() {
        if ( BonusesByRankAndWager == null ) {
            Error( "Null BonusesByWager table so can't retrieve fallback bonus." );
            return -1;
        }

        if ( BonusesByRankAndWager.Count == 0 ) {
            Warn( "Empty BonusesByWager table so cannot retrieve fallback bonus." );
            return -1;
        }

        int rank = ProfileManager.PlayerProfile.Rank.Rank;
        int stage = ProfileManager.PlayerProfile.Rank.Stage;

        // There are no race bonuses (and thus record entries in BonusesByRankAndWager) above the max rank.
        if ( rank > MaxRank ) {
            Info( "Can't get fallback bonus for Rank {0}.{1} as that's greater than the max Rank of {2}",
                rank,
                stage,
                MaxRank );
            return 0;
        }

        ServerRaceBonusData bonusData =
            BonusesByRankAndWager.Find( data => data.Rank == rank && data.Stage == stage );

        if ( bonusData == null ) {
            Error( "No bonus data for Rank {0}.{1} so cannot retrieve fallback bonus.",
                rank,
                stage );
            return 0;
        }

        List<BonusesByWager> wagerBonusList = bonusData.Bonuses;

        // Same scan as GetFallbackBet, but it returns the bonus. With rows 10→95000 and 20→100000
        // it returns 95000.
        int maxBonus = wagerBonusList.Last().Bonus;

        for ( int i = wagerBonusList.Count - 1; i >= 0; i-- ) {
            BonusesByWager wagerBonus = wagerBonusList[i];
            if ( wagerBonus.Bonus < maxBonus ) {
                return wagerBonus.Bonus;
            }
        }

        Warn( "BonusesByWager table contains all the same bonus values so fallback bonus is this value ($" + wagerBonusList[0].Bonus + ")" );
        return wagerBonusList[0].Bonus;
    }
        #region Logging methods
    private const Topic LogTopic = Topic.RaceBonusManager;

    /// <summary>
    /// The body is empty, so messages routed through Info produce no output, unlike Warn and Error.
    /// </summary>
    private static void Info( string format, params object[] args ) {
    }

    private static void Warn( string format, params object[] args ) {
        // ReSharper disable once ExplicitCallerInfoArgument
        Debug.LogWarning( LogTopic, format, args );
    }

    private static void Error( string format, params object[] args ) {
        // ReSharper disable once ExplicitCallerInfoArgument
        Debug.LogError( LogTopic, format, args );
    }
    #endregion
}
