#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using GameSparks.RT;


public class RaceCriteria {
    public int BetAmount;
    public string Event;
    public string Track;
    public int NumLaps;
    public string AILadderOpponentVariantID;

    public RaceCriteria( int betAmount, string eventName, string trackName,
        int numLaps ) {
        BetAmount = betAmount;
        Event = eventName;
        Track = trackName;
        NumLaps = numLaps;
    }

    public RaceCriteria( int betAmount, string eventName, string trackName,
        int numLaps, string aiLadderOpponentVariantID )
        : this( betAmount, eventName, trackName, numLaps ) {

        AILadderOpponentVariantID = aiLadderOpponentVariantID;
    }

    public override string ToString() {
        return string.Format("BetAmount = {0}; Event = {1}; Track = {2}; NumLaps = {3}; AILadderOpponentVariantID = {4}",
            BetAmount,
            ValueUtils.ToString(Event),
            ValueUtils.ToString(Track),
            NumLaps,
            ValueUtils.ToString(AILadderOpponentVariantID));
    }
}
