using UnityEngine;

/// <summary>
/// The type of race being run
/// </summary>
public enum eRaceType
{
    /// <summary>
    /// PvP is 0, so an unset eRaceType counts as PvP.
    /// </summary>
    PvP, // Played against another human
    Bot, // Played against a bot
    Ladder, // Next race in a ladder
}
