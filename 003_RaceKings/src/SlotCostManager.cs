/*
 * Fetches the slot cost table from the server once per session and caches it on a persistent
 * singleton for later lookups. Callers run GetSlotCostsCoroutine with a status object, which
 * starts at Fail and becomes Success from the cache or from a valid response. GetCostOfSlot and
 * MinCarsBeforeShowingPurchasableSlot return -1 until the data has loaded.
 */
using UnityEngine;
using System.Collections;
using GameSparks.Core;
using GameSparks.Api.Responses;
using System.Collections.Generic;
using GameSparks.Api.Requests;

/// <summary>
/// Singleton that fetches + caches the SlotCosts data from the server.
/// </summary>
public class SlotCostManager : PersistentSingleton<SlotCostManager>
{
    SlotCosts slotCosts;
    GenericStatus lastStatus;

    public int MinCarsBeforeShowingPurchasableSlot { get { return (slotCosts != null ? slotCosts.MinCarsBeforeShowingPurchasableSlot : -1); } }

    public IEnumerator GetSlotCostsCoroutine(GenericStatus status)
    {
        status.Set(eGenericStatus.Fail);
        // Once data is cached, later calls return Success at once without a request.
        if (slotCosts != null || (lastStatus != null && lastStatus == eGenericStatus.Success))
        {
            status.Set(eGenericStatus.Success);
            yield break;
        }

        // The coroutine waits here until the response is handled; an error response or a missing
        // SlotCostData key leaves the status at Fail.
        yield return new GameSparks.Api.Requests.LogEventRequest()
            .SetEventKey("SlotCostsRequest")
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.MyCars_GetSlotCost)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.MyCars_GetSlotCost)
            .AwaitResponse(response =>
            {
                if (response.HasErrors)
                    return;
                var data = response.ScriptData.GetGSData("SlotCostData");
                if (data == null)
                {
                    Debug.LogError(Topic.Economy, "ARG; There was no SlotCostData key in the SlotCostsRequest response!");
                    return;
                }

                slotCosts = data.ToObject<SlotCosts>();
                status.Set(eGenericStatus.Success);
            });

        // The caller's status object is kept, so its result decides whether later calls are served
        // from the cache.
        lastStatus = status;
    }

    // If slot number is beyond what we have costs for, just re-use the last cost.
    public int GetCostOfSlot(int slotNumber)
    {
        if (slotCosts == null)
        {
            Debug.LogError(Topic.Economy, "ARG; Can't get cost of slot {0}; we don't have the slot cost data from the server yet!", slotNumber);
            return -1;
        }

        // With FreeSlots 2 and costs [100,200,300], slot 3 gives index 0 and costs 100, slot 7
        // gives min(4,2)=2 and costs 300, and slot 2 or lower is free.
        int costInd = Mathf.Min(slotNumber - slotCosts.FreeSlots - 1, slotCosts.CarSlotCosts.Length - 1);
        return (slotNumber > slotCosts.FreeSlots) ? slotCosts.CarSlotCosts[costInd] : 0;
    }
}

public class SlotCosts
{
    public int MinCarsBeforeShowingPurchasableSlot;
    public int FreeSlots;
    public int[] CarSlotCosts;
}
