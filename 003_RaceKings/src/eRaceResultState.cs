/*
 * Lists race outcomes and the states that wait for a server or opponent response.
 */
using UnityEngine;

public enum eRaceResultState
{
    None,

    WaitingForServerResponse,

    WaitingForOpponentResponse,

    Won,

    WonOpponentFalseStart,

    Lost,

    LostFalseStart,

    /// <summary>
    /// FALSE_START is an alias for LostFalseStart, so both equal 6, and LostForfeit continues from
    /// there as 7.
    /// </summary>
    FALSE_START = LostFalseStart,

    LostForfeit,

    RaceVoid
}
