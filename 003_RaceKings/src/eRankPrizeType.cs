using UnityEngine;

/// <summary>
/// Describes the prize a player can gain from winning a tournament
/// </summary>
public enum eRankPrizeType
{
    /// <summary>
    /// Blueprint is 0, so an unset prize type reads as Blueprint.
    /// </summary>
    Blueprint = 0,
    Cash = 1,
    Gold = 2,
}
