/*
 * Maps server Unix time to 1-based tournament numbers and maps those numbers back to end times.
 * The first three end times come from a server response, or from the built-in values until a
 * response is applied. Each later tournament lasts a fixed four weeks after the third, so both
 * directions extend past the third end time by arithmetic. GetCurrentTournament reads ServerClock,
 * and the previous and end-date helpers build on it.
 */
using GameSparks.Core;
using System;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class TournamentUtilities
{
    [DebugView]
    private const long TournamentLength = 4*7*24*3600L; // 4 weeks

    [DebugView]
    private static long FirstTournamentEndTime = 4638902400L;
    [DebugView]
    private static long SecondTournamentEndTime = 4638902401L;
    [DebugView]
    private static long ThirdTournamentEndTime = 4638902402L;

    [DebugView]
    public static bool HasTournamentEndDataFromServer { get; private set; }    
    
    /// <summary>
    /// Each key is applied on its own, so a partial response still updates the fields it contains
    /// while returning false. HasTournamentEndDataFromServer is set only when all three keys are
    /// present, and a later failure does not clear it.
    /// </summary>
    public static bool SetTournamentEndTimesFromResponse(GSData scriptData)
    {
        bool t_Success = true;

        var t_FirstEnd = scriptData.GetLong("firstTournamentEndTime");

        if (t_FirstEnd.HasValue)
            FirstTournamentEndTime = t_FirstEnd.Value;
        else
        {
            Debug.LogError(Topic.User, "firstTournamentEndTime was missing from response!?");
            t_Success = false;
        }

        var t_SecondEnd = scriptData.GetLong("secondTournamentEndTime");

        if (t_SecondEnd.HasValue)
            SecondTournamentEndTime = t_SecondEnd.Value;
        else
        {
            Debug.LogError(Topic.User, "secondTournamentEndTime was missing from response!?");
            t_Success = false;
        }

        var t_ThirdEnd = scriptData.GetLong("thirdTournamentEndTime");

        if (t_ThirdEnd.HasValue)
            ThirdTournamentEndTime = t_ThirdEnd.Value;
        else
        {
            Debug.LogError(Topic.User, "thirdTournamentEndTime was missing from response!?");
            t_Success = false;
        }
        
        if (t_Success)
            HasTournamentEndDataFromServer = true;

        return t_Success;
    }

    public static int GetPreviousTournament()
    {
        var t_Current = GetCurrentTournament();
        // At the first tournament this falls through, returning 0 with a warning instead of a
        // valid index.
        if (t_Current > GetFirstTournament())
            return t_Current - 1;

        // Tournaments are 1-based
        int t_Ret = GetFirstTournament() - 1;

        Debug.LogWarning(Topic.User, "No previous tournament for returning: {0}", t_Ret);

        return t_Ret;
    }
    
    [DebugView]
    public static int GetCurrentTournament()
    {
        return TournamentIndexFromTime(ServerClock.ServerUnixTime);
    }

    public static int GetFirstTournament()
    {
        return 1;
    }

    public static double GetTournamentEndDate(int tournamentIndex)
    {
        // Any index of 1 or less maps to the first end time, so the 0 from GetPreviousTournament
        // gives the first tournament's end.
        if (tournamentIndex <= 1)
        {
            return FirstTournamentEndTime;
        }
        else if (tournamentIndex == 2)
        {
            return SecondTournamentEndTime;
        }
        else
        {
            // Tournament 5, for example, ends two lengths after the third: ThirdTournamentEndTime
            // + 2 * 2,419,200 seconds.
            return ThirdTournamentEndTime + (tournamentIndex - 3) * TournamentLength;
        }
    }

    public static double GetCurrentTournamentEndDate()
    {
        var t_CurrentTournamentIndex = GetCurrentTournament();
        return GetTournamentEndDate(t_CurrentTournamentIndex);
    }

    private static int TournamentIndexFromTime(long time)
    {
        // Tournaments are 1-based

        if (time <= FirstTournamentEndTime)
        {
            return 1;
        }
        else if (time <= SecondTournamentEndTime)
        {
            return 2;
        }
        else if (time <= ThirdTournamentEndTime)
        {
            return 3;
        }
        else
        {
            // Comparisons are inclusive, so each end time belongs to its own tournament. Ceiling
            // keeps that rule past the third: one second after the third end gives 4, exactly one
            // length after gives 4, and one second more gives 5, matching GetTournamentEndDate.
            return 3 + (int)Math.Ceiling(((double)(time - ThirdTournamentEndTime)) / (double)TournamentLength);
        }
    }
}
