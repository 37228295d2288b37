using UnityEngine;

/// <summary>
/// Describes how the winner of a prize is determined
/// </summary>
[System.Serializable]
public enum eRaceEventType
{
    /// <summary>
    /// Earnings is 0, the default for an unset field of this type.
    /// </summary>
    Earnings,
    Time
}
