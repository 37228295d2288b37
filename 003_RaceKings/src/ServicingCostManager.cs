/*
 * Fetches and caches servicing cost tables from the game server through a GameSparks log event.
 * Callers run GetServiceCarCostsRequestCoroutine with a status object, and the cached global and
 * per-model costs are copied into it first. Only if either part is missing is the server asked,
 * and then only for the missing part. The response callback fills the status and marks it Success
 * only when both parts are present, and the manager then caches them. ServicingModelCosts serves
 * per-service values indexed by service number, with fallbacks for bad indexes or empty lists.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ServicingCostManager : SimpleSingleton<ServicingCostManager>
{
    /// <summary>
    /// Shared by every car model and replaced whenever a request succeeds.
    /// </summary>
    private ServicingGlobalCosts ServicingGlobalCosts = null;
    /// <summary>
    /// Per-model cost tables keyed by the carModel string passed to the request; an entry is added
    /// or overwritten only after a successful request.
    /// </summary>
    private Dictionary<string, ServicingModelCosts> ServicingModelCosts = new Dictionary<string, ServicingModelCosts>();

    // Interface =======================================================================================================

    public IEnumerator GetServiceCarCostsRequestCoroutine(
        ServicingCostManagerStatus status,
        string carModel
    )
    {
        // Check if we've already got the cost data we need. If so just return the data and leave.

        status.ServicingGlobalCosts = ServicingGlobalCosts;
        // TryGetValue writes null into the status when the model isn't cached, and the request
        // later reads that null to decide whether to ask for model costs.
        ServicingModelCosts.TryGetValue(carModel, out status.ServicingModelCosts);
        if (
            status.ServicingGlobalCosts != null &&
            status.ServicingModelCosts  != null)
        {
            status.Set(eGenericStatus.Success);
            yield break;
        }

        // Ask the server for the cost data, we might be waiting a few seconds.
      
        yield return StartCoroutine(ServiceCarCostsRequestCoroutine(
            status,
            carModel));
        
        // If it ends well, cache the cost data.

        if (status == eGenericStatus.Success)
        {
            // The status holds the cached part alongside the freshly fetched one, so writing both
            // back is harmless for the part that was already cached.
            ServicingGlobalCosts           = status.ServicingGlobalCosts;
            ServicingModelCosts[carModel] = status.ServicingModelCosts;
        }
    }

    // Implementation ------------------------------------------------------------------------------------------------

    private IEnumerator<UnityEngine.YieldInstruction> ServiceCarCostsRequestCoroutine(
        ServicingCostManagerStatus status,
        string carModel)
    {
        // Starts as Fail so every early return in the callback below (server errors, missing
        // script data, a missing cost block) leaves the request failed.
        status.Set(eGenericStatus.Fail);

        string key = "ServiceCarCosts";

        // The want flags are bool.ToString() values, "True" or "False", and are true only for
        // parts the caller didn't already copy from the cache; e.g. with global costs cached but
        // not this model, wantGlobalCosts is "False" and wantModelCosts is "True".
        return new LogEventRequest()
            .SetEventKey(key)
            .SetEventAttribute("carModel", carModel)
            .SetEventAttribute("wantModelCosts", (status.ServicingModelCosts == null).ToString())
            .SetEventAttribute("wantGlobalCosts", (status.ServicingGlobalCosts == null).ToString())
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Servicing_GetCost)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Servicing_GetCost)
            .AwaitResponse(ResponseFlags.ShowOverlay, (LogEventResponse response) =>
            {
                if (response.HasErrors)
                {
                    return;
                }

                var data = response.ScriptData;
                if (data == null)
                {
                    Debug.LogError(Topic.Servicing, "response.ScriptData is null but it shouldn't be, there is probably a problem with the server-side script");
                    return;
                }

                // Each cost block is optional in the response, since a part that wasn't asked for
                // may be absent; an absent block keeps whatever the status already held.
                var servicingGlobalCosts = data.GetGSData("globalCosts");
                if (servicingGlobalCosts != null)
                {
                    status.ServicingGlobalCosts = servicingGlobalCosts.ToObject<ServicingGlobalCosts>();
                }

                var servicingModelCosts = data.GetGSData("modelCosts");
                if (servicingModelCosts != null)
                {
                    status.ServicingModelCosts = servicingModelCosts.ToObject<ServicingModelCosts>();
                }

                // Success needs both parts, whether they came from the cache or from this
                // response; otherwise both values are logged to show which one is missing.
                if (
                    status.ServicingGlobalCosts != null &&
                    status.ServicingModelCosts  != null)
                {
                    status.Set(eGenericStatus.Success);
                }
                else
                {
                    Debug.LogWarning(Topic.Servicing,
                        "status.ServicingGlobalCosts is [{0}]",
                        status.ServicingGlobalCosts == null ? "(null)" : status.ServicingGlobalCosts.ToString());
                    Debug.LogWarning(Topic.Servicing,
                        "status.ServicingModelCosts is [{0}]",
                        status.ServicingModelCosts == null ? "(null)" : status.ServicingModelCosts.ToString());
                }
            });
    }
}

/// <summary>
/// Global servicing values shared across car models, read from the response's globalCosts block.
/// </summary>
public class ServicingGlobalCosts
{
    public int AdSavesDeliveryMinutes { get; private set; }
    public int ExpediteFreeMinutesRemaining { get; private set; }
    public int ServiceTimeToExpediteCost { get; private set; }

    public override string ToString()
    {
        return string.Format("AdSavesDeliveryMinutes: {0}, ExpediteFreeMinutesRemaining: {1}, ServiceTimeToExpediteCost: {2}",
        AdSavesDeliveryMinutes, ExpediteFreeMinutesRemaining, ServiceTimeToExpediteCost);
    }
}

/// <summary>
/// Per-model servicing tables read from the modelCosts block; each list is indexed by service
/// number and read through a getter that routes through GetServicingItem.
/// </summary>
public class ServicingModelCosts
{
    public string CarModel { get; private set; }

    public int LapsGainedFromWatchingVideo       { get; private set; }
    public int LapsGainedFromWatchingVideoProPack { get; private set; }
    public int MinutesBetweenVideoWatch          { get; private set; }
    public int MinutesBetweenVideoWatchProPack    { get; private set; }

    /// <summary>
    /// The lists are private, so they are only read through the getters below, which never index
    /// out of range.
    /// </summary>
    [JsonInclude]
    private List<int> LapsBeforeService;
    [JsonInclude]
    private List<int> LapsBeforeServiceProPack;

    [JsonInclude]
    private List<int> ServicingCostsS1;
    [JsonInclude]
    private List<int> ServicingCostsS2;
    [JsonInclude]
    private List<int> ServicingCostsS3;

    [JsonInclude]
    private List<int> ServicingCostsProPackS1;
    [JsonInclude]
    private List<int> ServicingCostsProPackS2;
    [JsonInclude]
    private List<int> ServicingCostsProPackS3;

    [JsonInclude]
    private List<int> ServicingTimes;
    [JsonInclude]
    private List<int> ServicingTimesProPack;

    public int GetLapsBeforeService(int service)
    {
        // Lap getters fall back to 0, while cost and time getters fall back to -1 on bad input.
        return GetServicingItem(LapsBeforeService, service, 0, "LapsBeforeService");
    }

    public int GetLapsBeforeServiceProPack(int service)
    {
        return GetServicingItem(LapsBeforeServiceProPack, service, 0, "LapsBeforeServiceProPack");
    }

    public int GetServicingCostsS1(int service)
    {
        return GetServicingItem(ServicingCostsS1, service, -1, "ServicingCostsS1");
    }

    public int GetServicingCostsS2(int service)
    {
        return GetServicingItem(ServicingCostsS2, service, -1, "ServicingCostsS2");
    }

    public int GetServicingCostsS3(int service)
    {
        return GetServicingItem(ServicingCostsS3, service, -1, "ServicingCostsS3");
    }

    public int GetServicingCostsProPackS1(int service)
    {
        return GetServicingItem(ServicingCostsProPackS1, service, -1, "ServicingCostsProPackS1");
    }

    public int GetServicingCostsProPackS2(int service)
    {
        return GetServicingItem(ServicingCostsProPackS2, service, -1, "ServicingCostsProPackS2");
    }

    public int GetServicingCostsProPackS3(int service)
    {
        return GetServicingItem(ServicingCostsProPackS3, service, -1, "ServicingCostsProPackS3");
    }

    public int GetServicingTimesMinutes(int service)
    {
        return GetServicingItem(ServicingTimes, service, -1, "ServicingTimes");
    }

    public int GetServicingTimesProPackMinutes(int service)
    {
        return GetServicingItem(ServicingTimesProPack, service, -1, "ServicingTimesProPack");
    }

    /// <summary>
    /// Returns collection[service] when in range and the last entry for any higher service, so the
    /// final value repeats for every later service; e.g. with [10, 20, 30], service 1 gives 20 and
    /// service 5 gives 30. Negative services and null or empty lists log an error and give
    /// defaultValue.
    /// </summary>
    private static int GetServicingItem(List<int> collection, int service, int defaultValue, string debugInfo)
    {
        if (service < 0)
        {
            Debug.LogError(Topic.Servicing, "Can't access [{0}] for a negative service: {1}", 
                debugInfo, service);
            return defaultValue;
        }

        if (
            collection == null ||
            collection.Count == 0)
        {
            Debug.LogError(Topic.Servicing, "Can't access [{0}] as no data!", 
                debugInfo);
            return defaultValue;
        }

        if (service < collection.Count)
        {
            return collection[service];
        }

        return collection.Last();
    }

    public override string ToString()
    {
        // Serialises the whole object to JSON, which is what the warning log prints when a request
        // comes back incomplete.
        return LitJson.JsonMapper.ToJson(this);
    }
}
