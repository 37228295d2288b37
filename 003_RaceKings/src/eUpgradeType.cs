using UnityEngine;

public enum eUpgradeType
{
    Braking, //0
    Weight, //1
    Handling, //2
    Power, //3
    /// <summary>
    /// NumUpgrades is 4, the count of members above it, so new upgrades must go before it.
    /// </summary>
    NumUpgrades, // registry of the number of Upgrades, not to be used as an actual value
}
