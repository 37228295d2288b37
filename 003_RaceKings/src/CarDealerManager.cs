/*
 * Caches the player's personal car dealer inventory from a GameSparks log event and decides when
 * asking the server again is worthwhile. GetDealerInventory runs a coroutine that either sends the
 * request or returns the cached list, depending on NextSensibleQueryTime.
 * UpdateNextSensibleQueryTime derives that time from the slots' expiry and refresh settings, and
 * ForceRefreshOfDealerList resets it so the next call queries. After a fetch the list goes to the
 * caller and a restock notification may be scheduled. ReplaceCachedCars swaps single slots in
 * place and pushes the query time forward again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;

public class CarDealerManager
{
    private const Topic LogTopic = Topic.CarDealer;

    public static readonly int MAX_DEALER_ITEMS = 12;

    public static List<DealerSlot> DealerInventory { get; private set; }

    // Gets reset every time we query for the dealer inventory
    public static int NumNewCarsInInventory { get; private set; }

    /// <summary>
    /// Unlike NumNewCarsInInventory, this can be set from outside; both are zeroed and then set to
    /// numNewCars on each successful response.
    /// </summary>
    public static int NumUnseenCarsInInventory { get; set; }

    /// <summary>
    /// Starting at the Unix epoch means the first GetDealerInventory call after launch always
    /// queries the server.
    /// </summary>
    private static DateTime NextSensibleQueryTime = DateTimeExtensions.UnixEpoch;

    public static string TimeUntilChangeString
    {
        get
        {
            TimeSpan timeDifference = NextSensibleQueryTime - ServerClock.ServerTime;
            // TimeSpan.Hours is only the hours component, so days are dropped: 1 day 3 hours gives
            // 3 hours. Once the time has passed, the components are negative and the seconds
            // branch is used.
            if (timeDifference.Hours > 0) { return timeDifference.Hours.Item("hour"); }
            if (timeDifference.Minutes > 0) { return timeDifference.Minutes.Item("minute"); }
            return timeDifference.Seconds.Item("second");
        }
    }

    public static bool InFTUEAndNotChosenCar
    {
        get
        {
            return !ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.ChosenCar);
        }
    }

    public static void GetDealerInventory(Action<List<DealerSlot>> callback)
    {
        CoroutineHelper.StartCoroutine(GetDealerInventoryCoroutine(callback));
    }

    private static IEnumerator GetDealerInventoryCoroutine(Action<List<DealerSlot>> callback)
    {
        List<DealerSlot> list = null;
        bool notChosenCar = !ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.ChosenCar);

        // While the ChosenCar onboarding flag is unset, the request is repeated at once until a
        // list arrives; otherwise at most one request is made.
        bool retry = true;
        while (retry)
        {
            if (ServerClock.ServerTime >= NextSensibleQueryTime)
            {
                const string functionName = "QueryCarDealer_v0150";
                Info("Personal Car Dealer inventory is outta date; calling: [{0}]", functionName);
                // The coroutine waits here, so list has been set by the response callback before
                // retry is evaluated.
                yield return new LogEventRequest().SetEventKey(functionName)
                    .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Dealer_GetInventory)
                    .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Dealer_GetInventory)
                    .AwaitResponse(LogTopic, response =>
                    {
                        if (response.HasErrors) // Handles the Response Errors
                        {
                            foreach (var error in response.Errors.BaseData)
                            {
	                            Error("ARG; there was an error getting the Personal Car Dealer list: {0}:{1}", error.Key, error.Value);
                            }
                        }
                        else
                        {
                            // Cleared before parsing, so a null ScriptData or a missing carList
                            // leaves both DealerInventory and list null. The error branch above
                            // leaves DealerInventory untouched but list stays null.
                            DealerInventory = null;

                            NumNewCarsInInventory = NumUnseenCarsInInventory = 0;

                            if (response.ScriptData == null)
                            {
                                Error("Script data is null for {0}", functionName);
                                return;
                            }

                            try
                            {
                                var carListJson = response.ScriptData.GetGSDataList("carList");
                                if (carListJson != null)
                                {
                                    int numNewCars = response.ScriptData.GetInt("numNewCars") ?? 0;
                                    NumNewCarsInInventory = NumUnseenCarsInInventory = numNewCars;
                                    DealerInventory = carListJson.ToObjectList<DealerSlot>();

                                    foreach (DealerSlot dealerCar in DealerInventory)
                                    {
                                        if (!dealerCar.Car.InCarPool)
                                        {
                                            Error("Yikes!? Car [{0}] put in the dealer which is not in the car pool!", dealerCar.Car.CarVariantID);
                                        }
                                    }

                                    Info("Got {0} back from [{1}] request", DealerInventory.Count.Item("car"), functionName);
                                    // Only a successful parse moves the query time, so after a
                                    // failure a past NextSensibleQueryTime stays past and the next
                                    // call queries again.
                                    UpdateNextSensibleQueryTime();
                                }

                            }
                            catch (Exception ex)
                            {
                                string errorMsg = string.Format("Failed to parse [carList] json data from: {0}()", functionName);
                                CrashlyticsExtensions.RecordException(Topic.GameSparks, ex, errorMsg);
                            }

                            list = DealerInventory;
                        }
                    });

                retry = list == null && notChosenCar;
                if (retry) { Error("Retry querying the server for a dealership list"); }
            }
            else
            {
                Info("I'm pretty sure the Personal Car Dealer inventory won't change for another {0} or so; using cached data!", TimeUntilChangeString);
                list = DealerInventory;
                retry = false;
            }
        }

        // Notifications are only scheduled when a callback is supplied.
        if (callback != null)
        {
            UpdateNotifications(list);
            callback(list);
        }
    }

    private static void UpdateNotifications(List<DealerSlot> updatedInventory)
    {
        if (updatedInventory == null)
        {
            return;
        }

        List<DealerSlot> sortedInventory = updatedInventory.ToList();
        // Sorts a copy by ascending expiry, so DealerInventory keeps its server order.
        sortedInventory.Sort((x, y) => x.Car.DealerSettings.CarDealerExpiryTime.CompareTo(y.Car.DealerSettings.CarDealerExpiryTime));
        if (sortedInventory.Count > 2)
        {
            // Skips the two earliest-expiring slots and uses the first later one still in the
            // future. With expiries -10, 5, 20 and 40 seconds from now, index 2 gives a
            // notification in 20 seconds. Fewer than three slots schedules nothing.
            for (int i = 2; i < sortedInventory.Count; i++)
            {
                DealerSlot nextToGo = sortedInventory[i];
                int secondsUntilSlotRatchets = nextToGo.Car.DealerSettings.CarDealerExpiryTime - ServerClock.ServerUnixTime;
                if (secondsUntilSlotRatchets > 0)
                {
                    HutchSingleton<NotificationsManager>.Get.SetupNewDealerStocksNotification(secondsUntilSlotRatchets);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Matches each replacement to a car slot by server slot index, then writes it into
    /// DealerInventory at that car slot's Index, so DealerInventory must be loaded and cover those
    /// indices. Replacements with no matching slot are ignored.
    /// </summary>
    public static void ReplaceCachedCars(List<CarDealerCarSlot> carSlots, List<DealerSlot> replacementList)
    {
        for (int i = 0; i < replacementList.Count; ++i)
        {
            for (int j = 0; j < carSlots.Count; j++)
            {
                if (carSlots[j].CarData.ServerSlotIndex == replacementList[i].SlotIndex)
                {
                    Info("Replacing car: {0} -> {1}", DealerInventory[carSlots[j].Index], replacementList[i]);
                    DealerInventory[carSlots[j].Index] = replacementList[i];

                    if (!replacementList[i].Car.InCarPool)
                    {
                        Error("Yikes!? Car [{0}] replaced in the dealer which is not in the car pool!", replacementList[i].Car.CarVariantID);
                    }
                    break;
                }
            }
        }
        UpdateNextSensibleQueryTime();
        Info("New stock was added while we were in the Car Dealer; not updating for at least another {0}!", TimeUntilChangeString);
    }

    private static void UpdateNextSensibleQueryTime()
    {
        // Each slot becomes worth re-querying at its expiry plus its refresh time, and the
        // earliest wins: 1000+60 and 900+300 give 1060. An empty inventory leaves int.MaxValue,
        // putting the next query far in the future.
        int closestExpirationUnix = int.MaxValue;
        foreach (DealerSlot dSlot in DealerInventory)
        {
            closestExpirationUnix = Mathf.Min(closestExpirationUnix, dSlot.Car.DealerSettings.CarDealerExpiryTime + dSlot.Car.DealerSettings.DealerTimeToRefresh);
        }

        NextSensibleQueryTime = DateTimeExtensions.FromUnixTimestamp(closestExpirationUnix);
        Info("NextSensibleQueryTime: {0}", NextSensibleQueryTime);
    }

    public static void ForceRefreshOfDealerList()
    {
        // Any time before now makes the next GetDealerInventory call query the server instead of
        // using the cache.
        CarDealerManager.NextSensibleQueryTime = DateTimeExtensions.UnixEpoch;
    }

    /// <summary>
    /// Info messages are discarded, while Warn and Error go to the Unity log under the CarDealer
    /// topic.
    /// </summary>
    static void Info(string format, params object[] args)
    {
    }

    static void Warn(string format, params object[] args)
    {
        Debug.LogWarning(LogTopic, format, args);
    }

    static void Error(string format, params object[] args)
    {
        Debug.LogError(LogTopic, format, args);
    }
}
