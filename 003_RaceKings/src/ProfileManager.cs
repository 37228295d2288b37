/*
 * Holds the one PlayerProfile for the game and copies server data into it. The static constructor
 * creates and loads the profile, and Reload can replace it later. SynchroniseProfileWithServer is
 * a coroutine: it builds a request naming the sections wanted, waits for the reply and for the
 * offline first-time flow, and then passes each section present in the reply's script data to its
 * Update method before saving. Most Update methods catch and record their own exceptions, so one
 * bad section does not block the others. Some of them save the profile themselves, while others
 * leave saving to the caller.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using UnityEngine;

public static class ProfileManager
{
    /// <summary>
    /// The single profile instance. It is only replaced by Reload, and every Update method writes
    /// into it.
    /// </summary>
    private static PlayerProfile playerProfile;

    static ProfileManager()
    {
        // Loads the profile the first time any member of the class is used.
        Reload();
    }

    public static void Reload()
    {
        playerProfile = new PlayerProfile();
        playerProfile.Load();
    }

    /// <summary>
    /// Becomes true only after a sync that requested every section (eProfileData.All) has been
    /// applied without an exception.
    /// </summary>
    public static bool HasSyncedFromServer { get; private set; }
    
    public static void Save()
    {
        PlayerProfile.Save();
    }

    /// <summary>
    /// A null profile is logged but still returned, so callers get null and no exception from here.
    /// </summary>
    public static PlayerProfile PlayerProfile
    {
        get
        {
            if (playerProfile == null)
            {
                Debug.LogWarning(Topic.ProfileManager, "Player profile is null!");
            }

            return playerProfile;
        }
    }

    public static bool IsOnboardingFlagSet(eOnboardingFlag flag)
    {
        return PlayerProfile.IsOnboardingFlagSet(flag);
    }

    /// <summary>
    /// A "durability" key holding no integer keeps the active car's current durability. Without the
    /// key, nothing changes.
    /// </summary>
    public static void UpdateDurability(GSData data)
    {
        if(data == null)
        {
            return;
        }

        if (data.ContainsKey("durability"))
        {
            int durability = (int)(data.GetInt("durability") == null ? playerProfile.GetActiveCar().CarInstance.Status.Durability : data.GetInt("durability"));

            playerProfile.GetActiveCar().CarInstance.Status.Durability = durability;
        }
    }

    public static void UpdateLifetimeWinRate(GSData data)
    {
        if(data == null)
        {
            Debug.LogWarning(Topic.ProfileManager, "Null script data updating race stats");
            return;
        }

        string key = "lifetimeWinRate";
        // A missing or non-float value leaves the stored win rate unchanged.
        var winRate = data.GetFloat(key);
        if(winRate == null)
        {
            Debug.LogWarning(Topic.ProfileManager, "No {0} in script data updating race stats", key.Quote());
            return;
        }
        playerProfile.LifetimeWinRate = winRate.Value;
    }

    public static void UpdateActiveIndex(GSData data)
    {
        if(data.ContainsKey("activeIndex"))
        {
            // A key that holds no integer selects car index 0.
            var index = (int)(data.GetInt("activeIndex") == null ? 0 : data.GetInt("activeIndex"));

            PlayerProfile.SetActiveCarIndex(index);
        }
    }

    /// <summary>
    /// A missing key keeps the old value, while a key holding no number stores zero. The profile is
    /// saved even when data is null.
    /// </summary>
    public static void UpdateLifetimeCurrencyStats(GSData data)
    {
        if(data != null)
        {
            if (data.ContainsKey("lifetimeWinnings"))
            {
                var winnings = (long)(data.GetLong("lifetimeWinnings") == null ? 0 : data.GetLong("lifetimeWinnings"));
                playerProfile.LifetimeWinnings = winnings;
            }

            if (data.ContainsKey("lifetimeSpend"))
            {
                var spent = (long)(data.GetLong("lifetimeSpend") == null ? 0 : data.GetLong("lifetimeSpend"));
                playerProfile.LifetimeSpend = spent;
            }

            if (data.ContainsKey("lifetimeRealMoneySpend"))
            {
                var realMoneySpent = (float)(data.GetFloat("lifetimeRealMoneySpend") == null ? 0 : data.GetFloat("lifetimeRealMoneySpend"));
                playerProfile.LifetimeRealMoneySpend = realMoneySpent;
            }
        }

        playerProfile.Save();
    }

    public static void UpdateLifetimeEventsStats(GSData data)
    {
        if(data != null && data.ContainsKey("lifetimeEvents"))
        {
            var events = (int)(data.GetInt("lifetimeEvents") == null ? 0 : data.GetInt("lifetimeEvents"));
            playerProfile.LifetimeEvents = events;
        }
    }

    /// <summary>
    /// Returns premium currency when the flag is true, otherwise cash.
    /// </summary>
    public static long Balance(bool premiumCurrency)
    {
        if(premiumCurrency)
        {
            return playerProfile.CurrentPremium;
        }
        else
        {
            return playerProfile.CurrentCash;
        }
    }

    /// <summary>
    /// The old balance is read and logged before it is overwritten, so the log sees both values.
    /// The currency flag also chooses which crash-report player field is refreshed.
    /// </summary>
    public static void SetBalance(long newBalance, bool premiumCurrency)
    {
        //Report the balance change
        CurrencyManager.LogBalanceChange(Balance(premiumCurrency), newBalance, premiumCurrency);

        if (premiumCurrency)
        {
            playerProfile.CurrentPremium = newBalance;
            CrashlyticsPlayerData.UpdateGold();
        }
        else
        {
            playerProfile.CurrentCash = newBalance;
            CrashlyticsPlayerData.UpdateCash();
        }
    }

    #region Profile 2.0

    /// <summary>
    /// Builds a message type from the requested flags, asks the server, and applies every section
    /// of the reply that is present.
    /// </summary>
    public static IEnumerator SynchroniseProfileWithServer(eProfileData dataToSynchronise)
    {
        string messageType = string.Empty;
        bool returnsCarList = false;
        //Send all?
        if((dataToSynchronise & eProfileData.All) == eProfileData.All)
        {
            messageType = eProfileData.All.ToString();
            returnsCarList = true;
        }
        //.. nope, find what the player requested
        else
        {
            // Each enum value whose bits are all set in the request is appended with a "|"
            // delimiter. None is zero and would match every request, so it is skipped. For
            // example, OwnedCars plus one other flag gives "OwnedCars|Other" in enum value order,
            // and sets returnsCarList.
            foreach(Enum eflag in Enum.GetValues(typeof(eProfileData)))
            {
                eProfileData flag = (eProfileData)eflag;
                if((dataToSynchronise & flag) == flag && flag != eProfileData.None)
                {
                    messageType += string.Format("{0}|", flag.ToString());
                    if(flag == eProfileData.OwnedCars)
                    {
                        returnsCarList = true;
                    }
                }
            }

            //Remove any trailing delimiter
            if(messageType.Length > 0 && messageType[messageType.Length-1] == '|')
            {
                messageType = messageType.Substring(0, messageType.Length - 1);
            }
        }

        // An empty request, such as None alone, ends the coroutine without a server call.
        if (messageType == string.Empty)
        {
            Debug.LogWarning(Topic.ProfileManager, "No valid profile data options were selected for synchronising");
            yield break;
        }

        // Server call
        LogEventResponse response = null;
        // The coroutine stays suspended here until the response callback has stored the reply.
        yield return Request(messageType, returnsCarList).AwaitResponse(Topic.ProfileManager, incomingResponse =>
        {
            response = incomingResponse;
        });

        if (response.HasErrors)
        {
            yield break;
        }

        // Waits for the offline first-time flow to finish before any reply data is written into
        // the profile.
        yield return CoroutineHelper.StartCoroutine(OnboardingLogic.WaitForOfflineFTUE("ProfileManager.SynchroniseProfileWithServer response"));

        // One outer catch covers the whole dispatch. An exception from a method without its own
        // handler, such as UpdateFTUEFlags or UpdateAchievements, skips every later section, the
        // balance update and the HasSyncedFromServer flag.
        try
        {
            GSData scriptData = response.ScriptData;
            // Slots are applied before cars, and both before the active index, so the index is set
            // against the newly loaded car list.
            if (scriptData.ContainsKey("slots"))
            {
                UpdateCarSlots(scriptData);
            }
            
            if (scriptData.ContainsKey("playerCars"))
            {
                UpdateOwnedCars(scriptData);
            }

            if (scriptData.ContainsKey("activeIndex"))
            {
                try
                {
                    var activeIndex = scriptData.GetInt("activeIndex");
                    if (activeIndex != null)
                    {
                        playerProfile.SetActiveCarIndex(activeIndex.Value);
                    }
                    else
                    {
                        Debug.LogError(Topic.ProfileManager, "Failed to get \"activeIndex\" data when synchronising player profile with server");
                    }
                }
                catch (Exception ex)
                {
                    CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "updating the active car index");
                }
            }

            if (scriptData.ContainsKey("ftueFlags"))
            {
                UpdateFTUEFlags(scriptData);
            }

            if (scriptData.ContainsKey("bankBoxKeys"))
            {
                UpdateBankBoxKeys(scriptData);
            }

            if (scriptData.ContainsKey("proPacks"))
            {
                UpdateProPackTokens(scriptData);
            }

            if (scriptData.ContainsKey("blueprints"))
            {
                UpdateBlueprintPieces(scriptData);
            }

            if (scriptData.ContainsKey("freeBets"))
            {
                UpdateFreeBets(scriptData);
            }

            if (scriptData.ContainsKey("sessionState"))
            {
                UpdateSessionState(scriptData);
            }

            if (scriptData.ContainsKey("eventGoalProgressData"))
            {
                UpdateEventGoalProgressData(scriptData);
            }

            if (scriptData.ContainsKey("ladderProgressData"))
            {
                UpdateLadderProgressData(scriptData);
            }

            if (scriptData.ContainsKey("displayName"))
            {
                UpdateDisplayName(scriptData);
            }

            if (scriptData.ContainsKey("achievements"))
            {
                UpdateAchievements(scriptData);
            }

            // Balances are passed the whole script data on every successful sync, whichever
            // sections were requested.
            CurrencyManager.UpdateBalances(scriptData);

            //Did we have to just sync from server?
            //.. which currently means we're sending all
            if((dataToSynchronise & eProfileData.All) == eProfileData.All)
            {
                HasSyncedFromServer = true;
            }
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "SynchroniseProfileWithServer() response");
        }

        // Reached on every path that got a reply without errors, including one where the dispatch
        // threw.
        playerProfile.Save();
    }

    /// <summary>
    /// Always sends four parameters: missing ones become "BLANK", and anything past the fourth is
    /// only warned about and dropped. Requests that return the car list get the longer response
    /// timeout.
    /// </summary>
    public static LogEventRequest Request(string messageType, bool returnsCarList, params string[] parameters)
    {
        //Server is expecting a LogEvent to encapsulate the messages requested
        string eventName = "PlayerProfileHandler_1_040";
        if (parameters.Length > 4)
        {
            Debug.LogWarning(Topic.ProfileManager, "PlayerProfileRequest only supports up to 4 parameters currently, but you're trying to send {0}", parameters.Length);
        }

        //Create the new request
        LogEventRequest request = new LogEventRequest().SetEventKey(eventName)
                            .SetEventAttribute("messageType", messageType)
                            .SetEventAttribute("params1", parameters.Length < 1 ? "BLANK" : parameters[0])
                            .SetEventAttribute("params2", parameters.Length < 2 ? "BLANK" : parameters[1])
                            .SetEventAttribute("params3", parameters.Length < 3 ? "BLANK" : parameters[2])
                            .SetEventAttribute("params4", parameters.Length < 4 ? "BLANK" : parameters[3])
                            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.PlayerProf_Request)
                            .SetMaxResponseTimeInSeconds(returnsCarList ? ServerResponseTimeouts.PlayerProf_RequestWithCars : ServerResponseTimeouts.PlayerProf_Request);

        return request;
    }

    /// <summary>
    /// A car matches only when both its car ID and its variant ID equal those of the instance. Cars
    /// without an instance are skipped, and null is returned when nothing matches.
    /// </summary>
    private static Car FindCar(List<Car> cars, CarInventoryInstance matchMe)
    {
        foreach(Car c in cars)
        {
            if(c.CarInstance != null && c.CarInstance.CarID == matchMe.CarID && c.CarInstance.Item.CarVariantID == matchMe.Item.CarVariantID)
            {
                return c;
            }
        }

        return null;
    }

    /// <summary>
    /// A "slots" value that holds no integer is logged, and the old slot count is kept.
    /// </summary>
    public static void UpdateCarSlots(GSData scriptData)
    {
        try
        {
            if (!scriptData.ContainsKey("slots"))
            {
                return;
            }

            var slots = scriptData.GetInt("slots");
            if (slots != null)
            {
                playerProfile.OwnedCarSlots = slots.Value;
            }
            else
            {
                Debug.LogError(Topic.ProfileManager, "Failed to get \"slots\" data when synchronising player profile with server");
            }
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "updating slots");
        }
    }

    /// <summary>
    /// Builds a complete new list and assigns it only after the loop, so an exception partway
    /// through leaves the previous owned cars in place.
    /// </summary>
    public static void UpdateOwnedCars(GSData scriptData)
    {
        try
        {
            List<Car> cars = new List<Car>();
            if(scriptData == null) return;
            if (!scriptData.ContainsKey("playerCars")) return;
            List<GSData> rawCars = null;

            rawCars = scriptData.GetGSDataList("playerCars");
            List<CarInventoryInstance> carInstances = rawCars.ToObjectList<CarInventoryInstance>();

            foreach (CarInventoryInstance carInstance in carInstances)
            {
                //Bundle the car in a Car.cs class
                Car car = new Car(carInstance);

                //Car was null?  Car will be null if we're using a new variant id and Car.cs failed to populate because we're out of date
                //.. so skip for now
                if (car == null)
                {
                    continue;
                }
                //Did the server return a null CarUpgradeStatus?
                if (car.CarInstance.Status.CarUpgradeStatus == null)
                {
                    //Create a default one
                    Debug.LogError(Topic.ProfileManager, "Car [{0}:{1}] has no upgrade status, applying", carInstance.Item.CarVariantID, carInstance.CarID);
                    car.CarInstance.Status.CarUpgradeStatus = new CarUpgradeStatus();
                }

                //Did the server return a null CarUpgradeStatusDeliveries?
                if (car.CarInstance.Status.CarUpgradeStatusDeliveries == null)
                {
                    //Create a default one
                    Debug.LogError(Topic.ProfileManager, "Car [{0}:{1}] has no upgrade status deliveries, applying", carInstance.Item.CarVariantID, carInstance.CarID);
                    car.CarInstance.Status.CarUpgradeStatusDeliveries = new CarUpgradeStatusDeliveries();
                }

                cars.Add(car);
            }
            // Replaces the whole owned list, so a car missing from the reply is no longer owned.
            // ValidateCars then runs on the new list.
            playerProfile.OwnedCars = cars;

            playerProfile.ValidateCars();
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "UpdateOwnedCars()");
        }
    }

    /// <summary>
    /// Adds or replaces a single car from the "playerCar" object. It does not save, because the
    /// caller saves.
    /// </summary>
    public static void UpdateOwnedCar(GSData scriptData)
    {
        if(!scriptData.ContainsKey("playerCar"))
        {
            return;
        }

        GSData gsCarData = scriptData.GetGSData("playerCar");
        if(gsCarData == null)
        {
            Debug.LogError(Topic.ProfileManager, "\"playerCar\" isn't GSData (so an is an undefined car?)");
            return;
        }

        CarInventoryInstance carInstance = null;
        try
        {
            carInstance = gsCarData.ToObject<CarInventoryInstance>();
        }
        catch(Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "Failed to parse GSData to CarInventoryItem in UpdateOwnedCar()");
            return;
        }

        Car car = new Car(carInstance);
        if(car == null)
        {
            return;
        }
        //Validate that we have all the required data
        car.Validate();

        //Does the player own this car?
        int carIdx = playerProfile.OwnedCars.FindIndex(x => { return x.CarInstance.CarID == carInstance.CarID && x.CarInstance.Item.CarVariantID == carInstance.Item.CarVariantID; });
        if (carIdx == -1)
        {
			// With free slots the car is appended. Otherwise it is inserted at the last slot
			// index: with 5 slots and 5 cars it lands at index 4, and the previous fifth car moves
			// to index 5.
			if (playerProfile.OwnedCars.Count < playerProfile.OwnedCarSlots)
			{
				playerProfile.OwnedCars.Add(car);
			}
			else
			{
				playerProfile.OwnedCars.Insert(playerProfile.OwnedCarSlots - 1, car);
			}
        }
        else
        {
            playerProfile.OwnedCars[carIdx] = car;
        }

        //No need to save playerprofile blanket save, caller saves
    }

    static void UpdateFTUEFlags(GSData scriptData)
    {
        playerProfile.UpdateFTUEFlags(scriptData);
    }

    /// <summary>
    /// Each key tier missing from the reply keeps the player's current amount.
    /// </summary>
    public static void UpdateBankBoxKeys(GSData scriptData)
    {
        try
        {
            if (!scriptData.ContainsKey("bankBoxKeys"))
                return;

            GSData bankBoxKeys = scriptData.GetGSData("bankBoxKeys");

            if (bankBoxKeys == null)
            {
                Debug.LogWarning(Topic.ProfileManager, "WAT: The \"bankBoxKeys\" field in the player's private data doesn't exist!");
                return;
            }

            // All three new amounts are read before any is assigned. If a present key holds no
            // integer, .Value throws, and the catch leaves all three counts unchanged.
            int newBronzeAmount = bankBoxKeys.ContainsKey("bronze") ? (int)bankBoxKeys.GetInt("bronze").Value : playerProfile.BronzeKeys;
            int newSilverAmount = bankBoxKeys.ContainsKey("silver") ? (int)bankBoxKeys.GetInt("silver").Value : playerProfile.SilverKeys;
            int newGoldAmount = bankBoxKeys.ContainsKey("gold") ? (int)bankBoxKeys.GetInt("gold").Value : playerProfile.GoldKeys;

            UpdateKeyAmount("Bronze Keys", playerProfile.BronzeKeys, newBronzeAmount, "red");
            UpdateKeyAmount("Silver Keys", playerProfile.SilverKeys, newSilverAmount, "white");
            UpdateKeyAmount("Gold Keys", playerProfile.GoldKeys, newGoldAmount, "yellow");

            playerProfile.BronzeKeys = newBronzeAmount;
            playerProfile.SilverKeys = newSilverAmount;
            playerProfile.GoldKeys = newGoldAmount;

            playerProfile.Save();
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "UpdateBankBoxKeys()");
        }
    }

    /// <summary>
    /// A missing "hourlyBonusTs" keeps the old timestamp, while a present one is stored and saved
    /// at once.
    /// </summary>
    public static void UpdateLastHourlyBonus(GSData scriptData)
    {
        try
        {
            var newHourlyBonus = scriptData.GetInt("hourlyBonusTs");

            if (newHourlyBonus == null)
            {
                Debug.LogWarning(Topic.ProfileManager, "'hourlyBonusTs' missing from response!");
                return;
            }

            playerProfile.LastHourlyBonus = newHourlyBonus.Value;
            playerProfile.Save();
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "UpdateLastHourlyBonus()");
        }
    }

    private static void UpdateKeyAmount(string keyName, int oldAmount, int newAmount, string color)
    {
    }

    /// <summary>
    /// A missing "proPacks" list leaves the tokens as they are. Otherwise the whole list is
    /// replaced, and the upgrades screen is flagged to redraw its token display.
    /// </summary>
    public static void UpdateProPackTokens(GSData scriptData)
    {
        try
        {
            List<GSData> proPacks = scriptData.GetGSDataList("proPacks");
            if (proPacks == null) return;

            playerProfile.ProPacks = proPacks.ToObjectList<ProPackTokens>();

            // hack to force update the ui's pro pack tokens rendering
            UpgradesScreen.ForceUpdateScreen = true;
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "UpdateProPacks()");
        }
    }

    /// <summary>
    /// Replaces every blueprint piece when the list is present, and otherwise leaves the pieces
    /// unchanged.
    /// </summary>
    public static void UpdateBlueprintPieces(GSData scriptData)
    {
        try
        {
            List<GSData> blueprintPieces = scriptData.GetGSDataList("blueprints");

            if (blueprintPieces == null)
            {
                return;
            }

            playerProfile.BlueprintPieces = blueprintPieces.ToObjectList<CarBlueprintData>();
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "UpdateBlueprintPieces()");
        }
    }

    /// <summary>
    /// Replaces all free bets when the list is present. A missing list is logged and leaves the
    /// bets unchanged.
    /// </summary>
    static void UpdateFreeBets(GSData scriptData)
    {
        try
        {
            List<GSData> freeBets = scriptData.GetGSDataList("freeBets");

            if (freeBets == null)
            {
                Debug.LogWarning(Topic.ProfileManager, "WAT: The \"freeBets\" field in the player's private data doesn't exist!");
                return;
            }

            playerProfile.FreeBets = freeBets.ToObjectList<FreeBetData>();
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "UpdateFreeBets()");
        }
    }

    public static void UpdateSessionState(GSData scriptData)
    {
        try
        {
            if (!scriptData.ContainsKey("sessionState"))
                return;

            GSData sessionState = scriptData.GetGSData("sessionState");

            if (sessionState == null)
            {
                Debug.LogWarning(Topic.ProfileManager, "WAT: The \"sessionState\" field in the player's private data doesn't exist!");
                return;
            }

            // The reply is a map of event to a map of mode key to session data, and it replaces
            // all stored sessions.
            playerProfile.SessionDatas = sessionState.ToObject<Dictionary<string, Dictionary<string, SessionData>>>();

            //Set these ones as server uploaded
            foreach (var eventModes in playerProfile.SessionDatas)
            {
                // The keys are copied into a list first so that each entry can be written back by
                // key without enumerating the same dictionary that is being written.
                List<string> eventModeKeys = eventModes.Value.Keys.ToList();

                foreach (var eventModeKey in eventModeKeys)
                {
                    SessionData d = eventModes.Value[eventModeKey];
                    // Sessions that came from the server are marked as uploaded. Any stored
                    // starting upgrade status is validated.
                    d.Uploaded = true;

                    // Validate and maybe force repair sessions
                    if (d.InitialSessionCarUpgradeStatus != null)
                        d.InitialSessionCarUpgradeStatus.Validate();

                    // Writing the entry back keeps these changes even if SessionData is a value
                    // type, where d is a copy.
                    eventModes.Value[eventModeKey] = d;
                }
            }
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "UpdateSessionState()");
        }
    }

    static void UpdateEventGoalProgressData(GSData scriptData)
    {
        try
        {
            GSData eventGoalProgressData = scriptData.GetGSData("eventGoalProgressData");

            if (eventGoalProgressData == null)
            {
                Debug.LogWarning(Topic.ProfileManager, "WAT: The \"eventGoalProgressData\" field in the player's private data doesn't exist!");
                return;
            }

            // The parsing of the progress data is left to the profile.
            playerProfile.ExtractEventGoalProgressData(eventGoalProgressData);
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "UpdateEventGoalProgressData()");
        }
    }

    public static void UpdateLadderProgressData(GSData scriptData)
    {
        try
        {
            if(!scriptData.ContainsKey("ladderProgressData"))
            {
                return;
            }

            GSData ladderProgressData = scriptData.GetGSData("ladderProgressData");
            if(ladderProgressData == null)
            {
                Debug.LogWarning(Topic.ProfileManager, "WAT: The \"ladderProgressData\" field in the player's private data was null!");
                return;
            }
            // Replaces the whole ladder progress map with the reply's key-to-integer map.
            playerProfile.LadderProgressData = ladderProgressData.ToObject<Dictionary<string, int>>();
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "UpdateLadderProgressData()");
        }
    }

    /// <summary>
    /// If "displayName" is missing, the method returns before the unfiltered name is touched.
    /// </summary>
    public static void UpdateDisplayName(GSData scriptData)
    {
        try
        {
            string newName = scriptData.GetString("displayName");

            if (newName == null)
            {
                Debug.LogWarning(Topic.ProfileManagerVerbose, "WAT: The [displayName] field in the player's private data doesn't exist!");
                return;
            }

            playerProfile.PlayerName = newName;
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManagerVerbose, ex, "UpdateDisplayName()");
        }

        // default value of unfiltered display name to display name
        playerProfile.UnfilteredPlayerName = playerProfile.PlayerName;

        if (scriptData.ContainsKey("unfilteredDisplayName"))
        {
            try
            {
                string unfiltered = scriptData.GetString("unfilteredDisplayName");

                if (unfiltered == null)
                {
                    Debug.LogWarning(Topic.ProfileManagerVerbose, "WAT: The [unfilteredDisplayName] field in the player's private data doesn't exist!");
                    return;
                }

                playerProfile.UnfilteredPlayerName = unfiltered;
            }
            catch (Exception ex)
            {
                CrashlyticsExtensions.RecordException(Topic.ProfileManagerVerbose, ex, "UpdateDisplayName()");
            }
        }
    }

    /// <summary>
    /// Only the keys of the "achievements" object are passed on, as the list of achievement names.
    /// Their values are ignored.
    /// </summary>
    public static void UpdateAchievements(GSData scriptData)
    {
        GSData achieves = scriptData.GetGSData("achievements");
        if (achieves == null)
        {
            Debug.LogError(Topic.Achievement, "Expecting achievements array, but got nothing");
            return;
        }

        HutchSingleton<AchievementsManager>.Get.SetAchievements(achieves.BaseData.Keys.ToArray());
    }

    /// <summary>
    /// Reads "carActiveIndex", unlike the "activeIndex" key used by UpdateActiveIndex and the sync.
    /// A missing value leaves the active car unchanged.
    /// </summary>
    public static void UpdateCarActiveIndex(GSData scriptData)
    {
        try
        {
            int? newIndex = scriptData.GetInt("carActiveIndex");
            
            if (newIndex != null)
            {
                playerProfile.SetActiveCarIndex(newIndex.Value);
            }
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(Topic.ProfileManager, ex, "UpdateCarActiveIndex()");
        }
    }
    #endregion
}
