/*
 * Caches server-quoted prices for finishing car blueprints the player has partly collected.
 * GetBlueprintCostsCoroutine scans the profile's blueprints and keeps those at or above the
 * purchase threshold whose cost isn't cached yet. It sends them in one event request and appends
 * the returned costs to the cache. GetCostToComplete reads the cache by variant ID and
 * missing-piece count, and CorrectCacheEntry overwrites a cached price. The static threshold
 * helpers decide which blueprints are fetched and which lookup misses are warned about.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;

/// <summary>
/// One cached quote, where PiecesRequired holds the pieces still missing (required minus held), not
/// the blueprint's total; together with VariantID it forms the cache key.
/// </summary>
public class BlueprintCost
{
    public string VariantID;
    public int PiecesRequired;
    public int Cost;
}

public class BlueprintCostManager : PersistentSingleton<BlueprintCostManager>
{
    /// <summary>
    /// Fraction of a blueprint's total pieces the player must hold before it can be bought, shared
    /// by every caller of the static helpers.
    /// </summary>
    public static float PercentageOfBlueprintRequiredToPurchase = 0.5f;
    
    /// <summary>
    /// Entries are only appended or repriced, never removed, so one variant can hold an entry for
    /// each missing-piece count that was quoted.
    /// </summary>
    private List<BlueprintCost> CachedBlueprintCosts = new List<BlueprintCost>();

    public IEnumerator GetBlueprintCostsCoroutine(GenericStatus status)
    {
        // Starts as Fail, so a caller polling status sees failure until the coroutine reaches its
        // end.
        status.Set(eGenericStatus.Fail);

        PlayerProfile PlayerProfile = ProfileManager.PlayerProfile;
        List<CarBlueprintData> PlayerBlueprints = PlayerProfile.BlueprintPieces;

        Dictionary<string, int> VariantIDToPiecesRequired = new Dictionary<string, int>();
        foreach (CarBlueprintData BlueprintData in PlayerBlueprints)
        {
            if (!DoesPlayerQualifyForBlueprintPurchase(BlueprintData))
            {
                continue;
            }

            // Missing pieces: for example, 10 required and 6 held gives 4. This count is both the
            // value sent and half of the cache key.
            int PiecesRequired = BlueprintData.PiecesRequired - BlueprintData.Pieces;
            int CachedEntryIndex = CachedBlueprintCosts.FindIndex(
                delegate(BlueprintCost cacheEntry)
                {
                    return cacheEntry.VariantID == BlueprintData.CarVariant.CarVariantID && cacheEntry.PiecesRequired == PiecesRequired;
                }
            );

            // A quote already cached for this exact shortfall needs no new request.
            if (CachedEntryIndex > -1)
            {
                continue;
            }

            // Add throws if a second qualifying profile entry carries the same variant ID.
            VariantIDToPiecesRequired.Add(BlueprintData.CarVariant.CarVariantID, PiecesRequired);
        }

        // With nothing to quote, no request is sent and the coroutine goes straight to Success.
        if (VariantIDToPiecesRequired.Count > 0)
        {
            // Serialised as one JSON object whose keys are variant IDs and whose values are the
            // missing counts.
            string VariantJson = LitJson.JsonMapper.ToJson(VariantIDToPiecesRequired);
            string EventKey = "BlueprintCostRequest";

            var Task = new LogEventRequest()
                .SetEventKey(EventKey)
                .SetEventAttribute("variants", new GSRequestData(VariantJson))
                .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.MyCars_GetBlueprintCost)
                .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.MyCars_GetBlueprintCost)
                .AwaitResponse((response) =>
                {
                    // On a server error the cache is left unchanged.
                    if (response.HasErrors)
                    {
                        return;
                    }
                    
                    List<GSData> BlueprintCostsData = response.ScriptData.GetGSDataList("blueprintCosts");
                    // Each item in blueprintCosts is mapped onto a BlueprintCost and appended.
                    CachedBlueprintCosts.AddRange(BlueprintCostsData.ToObjectList<BlueprintCost>());
                });

            yield return Task;
        }

        status.Set(eGenericStatus.Success);
    }

    public int GetCostToComplete(string variantID, int piecesRequired)
    {
        BlueprintCost blueprintCost = CachedBlueprintCosts.Find(
            delegate(BlueprintCost entry)
            {
                return variantID == entry.VariantID && piecesRequired == entry.PiecesRequired;
            }
        );

        if (blueprintCost != null)
        {
            return blueprintCost.Cost;
        }

        PlayerProfile PlayerProfile = ProfileManager.PlayerProfile;
        List<CarBlueprintData> PlayerBlueprints = PlayerProfile.BlueprintPieces;
        CarBlueprintData PlayerBlueprintData = PlayerBlueprints.Find(
            delegate(CarBlueprintData profileBlueprint)
            {
                return profileBlueprint.CarVariant.CarVariantID == variantID;
            }
        );

        // A miss only warns when the player holds a blueprint for this variant that meets the
        // threshold, which is one the fetch would have quoted; other misses return -1 silently.
        if (PlayerBlueprintData != null && DoesPlayerQualifyForBlueprintPurchase(PlayerBlueprintData))
        {
            Debug.LogWarning(Topic.GarageLoadout, "Couldn't find a cached blueprint cost with VariantID of {0} and PiecesRequired of {1}!", variantID, piecesRequired);
        }

        // -1 means no known cost.
        return -1;
    }

    public void CorrectCacheEntry(string variantID, int piecesRequired, int newPrice)
    {
        int blueprintEntryIndex = CachedBlueprintCosts.FindIndex(
            delegate(BlueprintCost entry)
            {
                return variantID == entry.VariantID && piecesRequired == entry.PiecesRequired;
            }
        );

        // Only the first match is repriced; a missing entry is logged, not created.
        if (blueprintEntryIndex > -1)
        {
            BlueprintCost cost = CachedBlueprintCosts[blueprintEntryIndex];
            cost.Cost = newPrice;
            CachedBlueprintCosts[blueprintEntryIndex] = cost;
        }
        else
        {
            Debug.LogWarning(Topic.GarageLoadout, "Can't correct cache entry containing VariantID of {0} and PiecesRequired of {1} because it doesn't exist!", variantID, piecesRequired);
        }
    }

    public static int GetBlueprintsRequiredToQualifyForPurchase(CarBlueprintData blueprint)
    {
        // Rounds up: 7 required × 0.5 = 3.5 gives 4, and 10 required gives 5.
        return Mathf.CeilToInt(blueprint.PiecesRequired * PercentageOfBlueprintRequiredToPurchase);
    }

    public static bool DoesPlayerQualifyForBlueprintPurchase(CarBlueprintData blueprint)
    {
        // With 7 required, 4 held qualifies and 3 does not.
        return blueprint.Pieces >= GetBlueprintsRequiredToQualifyForPurchase(blueprint);
    }
}
