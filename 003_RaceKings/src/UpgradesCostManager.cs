/*
 * Holds the server-supplied upgrade prices and delivery tables for cars, and fetches them through
 * a GameSparks log event. UpgradesCostManager keeps three caches: one global delivery-cost object,
 * delivery costs keyed by car class, and upgrade costs keyed by car variant.
 * GetUpgradeCarCostsRequestCoroutine fills an UpgradeCostManagerStatus from those caches and asks
 * the server only when a piece is missing, flagging which pieces it wants. Cost lookups go from
 * pack index to upgrade type to a flat stage/level array, with -1 meaning no value.
 * UpgradeDeliverySpeeds separately holds per-rarity delivery multipliers in a static list.
 */
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

/// <summary>
/// Delivery figures shared by cars of one class, built by ToObject from the response's
/// "deliveryCosts" section.
/// </summary>
public class UpgradeDeliveryCosts
{
    public string Class = null;
    public UpgradeDeliveryPackCosts Base = null;
    public UpgradeDeliveryPackCosts ProPack = null;
    public UpgradeDeliveryPackCosts TuningPack = null;

    /// <summary>
    /// Pack index 0 selects Base, 1 selects ProPack, and both 2 and 3 select TuningPack. Any other
    /// index returns -1, the same sentinel the nested lookups use for a missing entry.
    /// </summary>
    public int GetSkipCost(int pack, eUpgradeType upgradeType, int stage, int level)
    {
        switch (pack)
        {
            case 0:
                return Base.GetSkipCost(upgradeType, stage, level);
            case 1:
                return ProPack.GetSkipCost(upgradeType, stage, level);
            case 2:
            case 3:
                return TuningPack.GetSkipCost(upgradeType, stage, level);
        }
        return -1;
    }

    /// <summary>
    /// Uses the same pack mapping as GetSkipCost but returns a delivery time in minutes, or -1 for
    /// an unmapped pack.
    /// </summary>
    public int GetDeliveryTimeMinutes(int pack, eUpgradeType upgradeType, int stage, int level)
    {
        switch (pack)
        {
            case 0:
                return Base.GetDeliveryTimeMinutes(upgradeType, stage, level);
            case 1:
                return ProPack.GetDeliveryTimeMinutes(upgradeType, stage, level);
            case 2:
            case 3:
                return TuningPack.GetDeliveryTimeMinutes(upgradeType, stage, level);
        }
        return -1;
    }

    public override string ToString()
    {
        return string.Format("Class: {0}, Base: {1}, ProPack: {2}, TuningPack: {3}", Class, Base, ProPack, TuningPack);
    }
}

public class UpgradePackTypeCosts
{
    /// <summary>
    /// Flat table with three levels per stage, so stage s and level l sit at index (s - 1) * 3 + (l
    /// - 1).
    /// </summary>
    public int[] Costs = null;

    /// <summary>
    /// For example, stage 2 level 3 gives (2 - 1) * 3 + (3 - 1) = 5, so Costs[5] is returned. Any
    /// index outside the array returns -1 instead of throwing.
    /// </summary>
    public int GetCost(int stage, int level)
    {
        // Stage 1 level 0 would map to index -1. It returns -1 here directly, and the range check
        // below would also reject it.
        if (stage == 1 && level == 0)
        {
            return -1;
        }

        int ndx = (stage - 1) * 3 + (level - 1);
        if (ndx >= 0 && ndx < Costs.Length)
        {
            return Costs[ndx];
        }

        return -1;
    }

    public override string ToString()
    {
        return string.Format("Costs: {0}", Costs.Join(","));
    }
}

/// <summary>
/// One pack's purchase prices, with a separate stage/level table for each of the four upgrade
/// types. The Cost field is not consulted by GetCost.
/// </summary>
public class UpgradePackCosts
{
    public int Cost = 0;
    public UpgradePackTypeCosts Brakes = null;
    public UpgradePackTypeCosts Weight = null;
    public UpgradePackTypeCosts Handling = null;
    public UpgradePackTypeCosts Power = null;

    /// <summary>
    /// Upgrade types other than the four handled here return -1.
    /// </summary>
    public int GetCost(eUpgradeType upgradeType, int stage, int level)
    {
        switch (upgradeType)
        {
            case eUpgradeType.Braking: return Brakes.GetCost(stage, level);
            case eUpgradeType.Weight:  return Weight.GetCost(stage, level);
            case eUpgradeType.Handling: return Handling.GetCost(stage, level);
            case eUpgradeType.Power:  return Power.GetCost(stage, level);
        }
        return -1;
    }

    public override string ToString()
    {
        return string.Format("Cost: {0}, Brakes: {1}, Weight: {2}, Handling: {3}, Power: {4}", Cost, Brakes, Weight, Handling, Power);
    }
}

/// <summary>
/// Per-variant upgrade prices, built from the response's "upgradeCosts" section.
/// </summary>
public class UpgradeCosts
{
    public string        CarVariant   = null;
    public UpgradePackCosts Base         = null;
    public UpgradePackCosts ProPack      = null;
    public UpgradePackCosts TuningPack   = null;

    /// <summary>
    /// Uses the same pack mapping as UpgradeDeliveryCosts: 0 Base, 1 ProPack, 2 or 3 TuningPack,
    /// otherwise -1.
    /// </summary>
    public int GetCost(int pack, eUpgradeType upgradeType, int stage, int level)
    {
        switch (pack)
        {
            case 0:
                return Base.GetCost(upgradeType, stage, level);
            case 1:
                return ProPack.GetCost(upgradeType, stage, level);
            case 2:
            case 3:
                return TuningPack.GetCost(upgradeType, stage, level);
        }
        return -1;
    }

    public override string ToString()
    {
        return string.Format("CarVariant: {0}, Base: {1}, ProPack: {2}, TuningPack: {3}", CarVariant, Base, ProPack, TuningPack);
    }
}

public class RarityDeliveryMultiplier
{
    public string Rarity;
    public float Multiplier;
}

public static class UpgradeDeliverySpeeds
{
    /// <summary>
    /// Stays null until SetMultipliersFromResponse first runs, so GetMultiplierForRarity needs that
    /// call first.
    /// </summary>
    private static List<RarityDeliveryMultiplier> Multipliers;

    /// <summary>
    /// The list is emptied before validating input, so a null data list leaves no multipliers
    /// rather than stale ones. Entries that fail to convert are recorded and skipped while the rest
    /// are kept.
    /// </summary>
    public static void SetMultipliersFromResponse(List<GSData> data)
    {
        if (Multipliers == null)
        {
            Multipliers = new List<RarityDeliveryMultiplier>();
        }
        else
        {
            Multipliers.Clear();
        }

        if (data == null)
        {
            Debug.LogError(Topic.Garage, "ARG; the data list passed into UpgradeDeliverySpeed.SetMultipliersFromResponse was null!");
            return;
        }

        foreach (GSData entryData in data)
        {
            try
            {
                RarityDeliveryMultiplier entry = entryData.ToObject<RarityDeliveryMultiplier>();
                Multipliers.Add(entry);
            }
            catch (Exception ex)
            {
                CrashlyticsExtensions.RecordException(Topic.Garage, ex, "when trying to convert delivery multiplier JSON ({0}) to a RarityDeliveryMultiplier object.", entryData.JSON);
            }
        }
    }

    /// <summary>
    /// Finds the first entry whose Rarity matches exactly by string comparison. An unknown rarity
    /// logs a warning and yields the neutral multiplier 1.
    /// </summary>
    public static float GetMultiplierForRarity(string rarity)
    {
        RarityDeliveryMultiplier theMultiplier = Multipliers.Find((entry) => { return entry.Rarity == rarity; });
        if (theMultiplier == null)
        {
            Debug.LogWarning(Topic.None, "WAT: Couldn't find cached Delivery Multiplier for rarity {0}!", rarity.Quote());
            return 1;
        }

        return theMultiplier.Multiplier;
    }
}

/// <summary>
/// Carries fetched cost objects and the success flag from the manager back to the caller. Both
/// reset paths clear all three results on top of the base reset.
/// </summary>
public class UpgradeCostManagerStatus : GenericStatus
{
    public UpgradeDeliveryGlobalCosts UpgradeDeliveryGlobalCosts = null;
    public UpgradeDeliveryCosts UpgradeDeliveryCosts = null;
    public UpgradeCosts UpgradeCosts = null; 

    public override void Reset()
    {
        base.Reset();
        UpgradeDeliveryGlobalCosts = null;
        UpgradeDeliveryCosts = null;
        UpgradeCosts = null;
    }

    public override void ResetToFail()
    {
        base.ResetToFail();
        UpgradeDeliveryGlobalCosts = null;
        UpgradeDeliveryCosts = null;
        UpgradeCosts = null;
    }
}

/// <summary>
/// Process-wide cache of cost data, so repeated requests for the same class or variant skip the
/// server.
/// </summary>
public class UpgradesCostManager : SimpleSingleton<UpgradesCostManager>
{
    private UpgradeDeliveryGlobalCosts UpgradeDeliveryGlobalCosts = null;
    public float RestorationCostMultiplier = 1.1f;

    /// <summary>
    /// Keyed by car class, matching the carClass argument of the request.
    /// </summary>
    private Dictionary<string, UpgradeDeliveryCosts> UpgradeDeliveryCosts = new Dictionary<string, UpgradeDeliveryCosts>();       
    /// <summary>
    /// Keyed by car variant, matching the carVariant argument of the request.
    /// </summary>
    private Dictionary<string, UpgradeCosts> UpgradeCosts = new Dictionary<string, UpgradeCosts>();       

    /// <summary>
    /// Callers start this as a coroutine, then read status once it completes. Success either comes
    /// straight from the caches or from a server round trip whose results are then cached.
    /// </summary>
    public System.Collections.IEnumerator GetUpgradeCarCostsRequestCoroutine(UpgradeCostManagerStatus status, string carVariant, string carClass)
    {
        status.UpgradeDeliveryGlobalCosts = UpgradeDeliveryGlobalCosts;
        // TryGetValue writes null into the status field when the key is absent. A null field later
        // tells the server that this piece is wanted.
        UpgradeDeliveryCosts.TryGetValue(carClass, out status.UpgradeDeliveryCosts);
        UpgradeCosts.TryGetValue(carVariant, out status.UpgradeCosts);
        if (status.UpgradeDeliveryGlobalCosts != null && status.UpgradeDeliveryCosts != null && status.UpgradeCosts != null)
        {
            status.Set(eGenericStatus.Success);
            yield break;
        }

        // Waits for the server request; status still holds any cached pieces, so the response only
        // needs to supply the missing ones.
        yield return StartCoroutine(UpgradeCarCostsRequestCoroutine(status, carVariant, carClass));

        // Caches are updated only on success, so partial or failed responses never enter them. The
        // global costs are shared by all cars, so they are replaced as a whole.
        if (status == eGenericStatus.Success)
        {
            UpgradeDeliveryGlobalCosts = status.UpgradeDeliveryGlobalCosts;
            UpgradeDeliveryCosts[carClass] = status.UpgradeDeliveryCosts;
            UpgradeCosts[carVariant] = status.UpgradeCosts;
        }
    }

    private System.Collections.Generic.IEnumerator<UnityEngine.YieldInstruction> UpgradeCarCostsRequestCoroutine(UpgradeCostManagerStatus status, string carVariant, string carClass)
    {
        // Fail is set first, so every early return in the response callback (errors, null
        // ScriptData, or still-missing pieces) leaves the status as Fail.
        status.Set(eGenericStatus.Fail);
        
        const string EventKey = "UpgradeCarCostsRequest";
        // Each want flag is sent as the string form of a bool, "True" when the matching status
        // field is still null.
        return new GameSparks.Api.Requests.LogEventRequest()
            .SetEventKey(EventKey)
            .SetEventAttribute("carVariant", carVariant)
            .SetEventAttribute("carClass", carClass)
            .SetEventAttribute("wantDeliveryCosts", (status.UpgradeDeliveryCosts == null).ToString())
            .SetEventAttribute("wantUpgradeCosts", (status.UpgradeCosts == null).ToString())
            .SetEventAttribute("wantGlobalCosts", (status.UpgradeDeliveryGlobalCosts == null).ToString())
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Upgrades_GetCosts)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Upgrades_GetCosts)
            .AwaitResponse(Topic.Garage, ResponseFlags.ShowOverlay,
                (response) =>
                {
                    // An error response returns with the status left at Fail.
                    if (response.HasErrors)
                        return;

                    GSData data = response.ScriptData;
                    if (data == null)
                    {
                        Debug.LogError(Topic.Garage, "response.ScriptData is null but it shouldn't be, there is probably a problem with the server-side script");
                        return;
                    }

                    // globalCosts data is shared for all cars.
                    GSData globalCostsData = data.GetGSData("globalCosts");
                    // Each section overwrites the status only when present, so cached values
                    // passed in survive a response that omits that section.
                    if (globalCostsData != null)
                    {
                        status.UpgradeDeliveryGlobalCosts = globalCostsData.ToObject<UpgradeDeliveryGlobalCosts>();
                    }

                    // deliveryCosts data is for cars of the same class.
                    GSData deliveryCostsData = data.GetGSData("deliveryCosts");
                    if (deliveryCostsData != null)
                    {
                        status.UpgradeDeliveryCosts = deliveryCostsData.ToObject<UpgradeDeliveryCosts>();
                    }

                    // upgradeCosts are unique for each car.
                    GSData upgradeCostsData = data.GetGSData("upgradeCosts");
                    if (upgradeCostsData != null)
                    {
                        status.UpgradeCosts = upgradeCostsData.ToObject<UpgradeCosts>();
                    }

                    // Strict check before setting success result.
                    if (status.UpgradeDeliveryGlobalCosts != null && status.UpgradeCosts != null && status.UpgradeDeliveryCosts != null)
                    {
                        status.Set(eGenericStatus.Success);
                    }
                    else
                    {
                        // Logs which of the three pieces is still null, leaving the status at
                        // Fail.
                        Debug.LogWarning(Topic.Garage, "status.UpgradeDeliveryGlobalCosts is [{0}]", status.UpgradeDeliveryGlobalCosts == null ? "(null)" : status.UpgradeDeliveryGlobalCosts.ToString());
                        Debug.LogWarning(Topic.Garage, "status.UpgradeCosts is [{0}]", status.UpgradeCosts == null ? "(null)" : status.UpgradeCosts.ToString());
                        Debug.LogWarning(Topic.Garage, "status.UpgradeDeliveryCosts is [{0}]", status.UpgradeDeliveryCosts == null ? "(null)" : status.UpgradeDeliveryCosts.ToString());
                    }
                }
            );
    }
}
