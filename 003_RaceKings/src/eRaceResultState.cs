using UnityEngine;

public enum eRaceResultState
{
    WaitingForServerResponse,

    WaitingForOpponentResponse,

    Won,

    WonOpponentFalseStart,

    Lost,

    LostFalseStart,

    LostForfeit,

    RaceVoid,

    None,

    FALSE_START
}
