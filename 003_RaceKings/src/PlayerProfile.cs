/*
 * Keeps the local player's profile: identity, currencies, keys, cars, level and XP, per-car and
 * per-event session data, and onboarding (FTUE) flags. Save turns the fields into a dictionary
 * with short keys through PopulateProfileData and writes it as JSON to a file in the persistent
 * data folder. Load reads that file back through ExtractJsonData, whose typed ExtractValueFromJSON
 * overloads fall back to a default for each key that is missing or won't parse. Onboarding flags
 * live in a local set that is mirrored to the server with setFTUEFlag and unsetFTUEFlag requests.
 * OutstandingFlagChanges counts requests still waiting for a response, and Kickback waits for it
 * to reach zero before restarting boot. The debug-panel members drive these same methods from
 * buttons and toggles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using GameSparks.Api.Responses;
using GameSparks.Core;

using UnityEngine;

/// <summary>
/// The debug panel gets the instance it shows from GetPlayerProfile, which returns
/// ProfileManager.PlayerProfile, so every debug view and button acts on that shared profile.
/// </summary>
[DebuggableClass(DebugPanelFlags.None)]
public class PlayerProfile
{
    /// <summary>
    /// Passed to Warn, Error, response logging and exception recording, so every message from this
    /// class is grouped under one topic.
    /// </summary>
    private const Topic LogTopic = Topic.ProfileManager;
    
    // -- Fields -------
    
    private static string SaveFileName = "P1SaveFile.sav";

    /// <summary>
    /// Raised just before each setFTUEFlag or unsetFTUEFlag request and lowered in that request's
    /// response handler. Kickback polls it and continues only once every pending flag request has
    /// answered.
    /// </summary>
    private int OutstandingFlagChanges;

    /// <summary>
    /// The three sets are cumulative stages. PreHubRace uses this set alone, EventFeedScreen adds
    /// the second set, and FirstHubRace adds all three. SetFlags then sets the flags in the union
    /// and unsets every other flag.
    /// </summary>
    private static readonly HashSet<eOnboardingFlag> PreHubRaceFlags = new HashSet<eOnboardingFlag>
    {
        eOnboardingFlag.PlayedFirstRace,
    };

    /// <summary>
    /// Second stage; only ever used together with PreHubRaceFlags.
    /// </summary>
    private static readonly HashSet<eOnboardingFlag> EventFeedScreenFlags = new HashSet<eOnboardingFlag>
    {
        eOnboardingFlag.ChosenName,
        eOnboardingFlag.PlayedSecondRace,
    };

    /// <summary>
    /// Third stage; only ever used together with the two earlier sets.
    /// </summary>
    private static readonly HashSet<eOnboardingFlag> FirstHubRaceFlags = new HashSet<eOnboardingFlag>
    {
        eOnboardingFlag.ChosenCar,
        eOnboardingFlag.EventFeedExplained,
    };

    // This is here so we can add extra letters/numbers when we want to make
    // two versions of the game run on a single device at the same time.
    public static string StandaloneSuffix = string.Empty;
    
    // -- Properties ---
    
    [DebugView]
    public string PlayerName = string.Empty;
    
    /// <summary>
    /// Cleared by Reset. It is not one of the keys written by PopulateProfileData, so its value
    /// does not survive a Save and Load.
    /// </summary>
    [DebugView]
    public string UnfilteredPlayerName = string.Empty;

    /// <summary>
    /// Recomputed from CohortManager on every read; nothing is stored on the profile.
    /// </summary>
    [DebugView]
    public string Cohort
    {
        get
        {
            return CohortManager.GetCohortData();
        }
    }

    /// <summary>
    /// Backing field. Reset and ExtractJsonData write it directly and so skip the setter;
    /// ExtractJsonData rebuilds AllLocalUserIDs separately from the "mids" key.
    /// </summary>
    private string UserID_ = string.Empty;
    [DebugView]
    public string UserID
    {
        get
        {
            return UserID_;
        }

        set
        {
            // Every assigned ID, including an empty string, goes into AllLocalUserIDs, so the set
            // gathers each ID this profile has held. Reassigning an ID that is already there
            // leaves the HashSet unchanged.
            UserID_ = value;
            AllLocalUserIDs.Add(value);
        }
    }

    /// <summary>
    /// Saved as one comma-joined string under "mids"; on load, empty pieces are skipped.
    /// </summary>
    public HashSet<string> AllLocalUserIDs = new HashSet<string>();
    
    [DebugView]
    public int AvatarID = 1;
    
    /// <summary>
    /// Starts at -1, which is also the value Reset and Load use when nothing is stored.
    /// </summary>
    [DebugView]
    public float BestLapTime = -1;
    
    /// <summary>
    /// Reset sets this to 0 in FTUE builds and 200 otherwise. A save file without "curc" loads as
    /// 2000.
    /// </summary>
    public long CurrentCash;
    public long CurrentPremium;
    
    /// <summary>
    /// The three key counts start at zero and are zeroed by Reset.
    /// </summary>
    public int BronzeKeys;
    public int SilverKeys;
    public int GoldKeys;
    
    [DebugView]
    public int ActiveCarIndex;
    
    [DebugView]
    public int TotalEarnings;
    
    /// <summary>
    /// Starts at -1, and Reset and Load (when the key is missing) return it to -1.
    /// </summary>
    [DebugView]
    public int LastRank = -1;
    
    /// <summary>
    /// Holds Unix seconds: HourlyBonusAvailable adds 3600 to it and compares the result with
    /// ServerClock.ServerUnixTime.
    /// </summary>
    [DebugView]
    public int LastHourlyBonus;

    [DebugView]
    public float LifetimeWinRate = 0f;

    [DebugView]
    public long LifetimeWinnings = 0;

    [DebugView]
    public long LifetimeSpend = 0;
    
    [DebugEdit()]
    public float LifetimeRealMoneySpend = 0;

    [DebugView]
    public int LifetimeEvents = 0;

    /// <summary>
    /// Can be edited in the debug panel; saved under "mrms" with a default of 0.
    /// </summary>
    [DebugEdit()]
    public int MostRecentMOTDShown = 0;

    public int HighestWagerScreenBetLevelSeen = 0;
    
    /// <summary>
    /// ShowLevelUpScreen compares this with LevelUpScreenShownLevel to decide whether a level-up
    /// has not been shown yet.
    /// </summary>
    [DebugView]
    public int Level = 1;

    [DebugView]
    public int TotalXP = 0;

    /// <summary>
    /// Saved and loaded under "ixpl" and "nxpl", defaulting to 0; nothing in this class works them
    /// out.
    /// </summary>
    public int InitialXPThisLevel = 0;
    public int TotalXPForNextLevel = 0;
    /// <summary>
    /// Starts at 1, so a new profile at level 1 shows no level-up screen.
    /// </summary>
    public int LevelUpScreenShownLevel = 1;

    [DebugEdit()]
    public int RateTheAppCount = 0;

    /// <summary>
    /// Both purchase records load as null when their keys are missing.
    /// </summary>
    public LastInAppPurchaseData LastIAPData;
    public LastCashConversionData LastConversionData;

    public string LastLadderTrackName;
    public float LastLadderTrackRating;
    public string LastLadderVariantID;
    public CarUpgradeStatus LastLadderUpgradeStatus;
    
    /// <summary>
    /// The set of prizes we were unable to credit for some reason (usually when resuming from a crash).
    /// </summary>
    public List<EventPrize> PrizesToAward = new List<EventPrize>();
    
    // -- Car Items ----
    
    [DebugView]
    public int OwnedCarSlots = 2;
    /// <summary>
    /// ActiveCarIndex indexes into this list. Load runs ValidateCars over every entry after reading
    /// it.
    /// </summary>
    public List<Car> OwnedCars = new List<Car>();
    
    // -- Store Items --

    public List<ProPackTokens> ProPacks = new List<ProPackTokens>();

    public List<CarBlueprintData> BlueprintPieces = new List<CarBlueprintData>();

    /// <summary>
    /// All the freebets the player has.  If a freebet expires or is spent it will be removed from the Profile, not rejected.  You can't re-earn your completed freebets.
    /// </summary>
    public List<FreeBetData> FreeBets = new List<FreeBetData>();
    
    // -- Sessions -----

    public Dictionary<string, LastKnownSessionData> LastKnownSessionInformation = new Dictionary<string, LastKnownSessionData>();
    /// <summary>
    /// Keyed by event name. Load replaces it wholesale, while ExtractEventGoalProgressData merges
    /// server data into it.
    /// </summary>
    public Dictionary<string, EventGoalProgressData> EventGoalProgressData = new Dictionary<string, EventGoalProgressData>();

    /// <summary>
    /// Saved under "lapd" and loaded back as a string-to-int map, defaulting to empty.
    /// </summary>
    [DebugView]
    public Dictionary<string, int> LadderProgressData = new Dictionary<string, int>();


    /// <summary>
    /// Replaced with a fresh PlayerRank by Reset; saved under "rada".
    /// </summary>
    public PlayerRank Rank = new PlayerRank();

    /// <summary>
    /// Outer key is the car's variant ID followed by its car ID, and inner key is the event name.
    /// It is not written by PopulateProfileData, so it lives only in memory.
    /// </summary>
    public Dictionary<string, Dictionary<string, SessionData>> SessionDatas = new Dictionary<string, Dictionary<string, SessionData>>();
    
    // -- Onboarding ---

    HashSet<eOnboardingFlag> OnboardingFlags = new HashSet<eOnboardingFlag>(new OnboardingFlagComparer());
    
    // -- Profile Info ---
    
    /// <summary>The class of the player; determined by the class of the cars they own.</summary>
    [DebugView]
    public CarPerformanceParams.CarClass PlayerClass
    {
        // Only cars with PercentageOwned of at least 100 count. Each visible class string is
        // parsed into the enum, and the highest enum value wins. For example, an owned B car and a
        // 60%-owned A car give B. With no fully owned car, the result is C.
        get
        {
            var retVal = CarPerformanceParams.CarClass.C;
            foreach (var car in OwnedCars)
            {
                if (car.CarInstance.Status.PercentageOwned < 100)
                {
                    continue;
                }

                var carClass = CarPerformanceParams.VisibleClass(car.CarInstance);
                // Enum.Parse throws if VisibleClass returns a string that is not an enum member
                // name.
                var playerClass = (CarPerformanceParams.CarClass)Enum.Parse(typeof(CarPerformanceParams.CarClass), carClass);
                if (playerClass > retVal)
                {
                    retVal = playerClass;
                }

                // The scan stops early at S because the loop treats S as the top class.
                if (retVal == CarPerformanceParams.CarClass.S)
                {
                    break;
                }
            }

            return retVal;
        }
    }

    public bool HourlyBonusAvailable
    {
        get
        {
            // Reads LastHourlyBonus through ProfileManager.PlayerProfile rather than this
            // instance. With a last bonus at 1000, the bonus is available once server time passes
            // 4600; at exactly 4600 it is not.
            return (ProfileManager.PlayerProfile.LastHourlyBonus + 3600) < ServerClock.ServerUnixTime;
        }
    }

    // Assumes that the session data for the CarInventoryInstance has been fully populated
    /// <summary>
    /// Checks the player's current SessionDatas to see if any event sessions started with different upgrades,
    /// but would still have the same track and variant... we call this "removing edge".  I don't know why.
    /// </summary>
    /// <returns>The name of the race event whose session was started with different upgrades, or <c>null</c> if there is none.</returns>
    /// <param name="carInventoryInstance">The car inventory instance data for the session's upgrades.</param>
    /// <param name="raceEventToEnter">The race event about to be entered.</param>
    public string WouldRaceEventChangeRemoveEdge(CarInventoryInstance carInventoryInstance, RaceEvent raceEventToEnter)
    {
        // Returns null for any missing car, status or upgrade data, or a missing event, so callers
        // treat all of these as "no conflict".
        if(carInventoryInstance == null || carInventoryInstance.Status == null || carInventoryInstance.Status.CarUpgradeStatus == null)
        {
            return null;
        }

        if(raceEventToEnter == null)
        {
            return null;
        }
        
        var currentUpgrades = carInventoryInstance.Status.CarUpgradeStatus;

        // Same key format as GetSessionData and SetSessionData, made by joining the strings with
        // no separator; for example, variant "abc" with car ID 12 gives "abc12".
        var carString = carInventoryInstance.Item.CarVariantID + carInventoryInstance.CarID.ToString();
        
        // The player doesn't have any session data for the car.
        if(!SessionDatas.ContainsKey(carString))
        {
            return null;
        }
        
        var sessionDataOfCar = SessionDatas[carString];
        
        string raceEventOfDifferingSession = null;

        // A session is reported only if it belongs to another event, began with upgrades other
        // than the current ones, and its stored session ID still matches that event's current
        // session ID. Only the first such session found in dictionary order is returned.
        foreach(var eventKeyValuePair in sessionDataOfCar)
        {
            var raceEventName = eventKeyValuePair.Key;
        
            if(raceEventName == raceEventToEnter.EventName)
            {
                continue;
            }
        
            var sessionData = eventKeyValuePair.Value;
        
            // If the upgrades match, then we don't have to worry about race edge.
            if(currentUpgrades.EqualTo(sessionData.InitialSessionCarUpgradeStatus))
            {
                continue;
            }
        
            // The player has another session that was stared using different upgrades, but that's not useful... because the upgrades do matter in some cases.
            var eventAssociatedWithSession = RaceEventManager.FindRaceEventFromName(raceEventName);
        
            // The race event isn't current (meaning the player saved the session and closed the app... used the auto-RESUME mechanic).
            if(sessionData.CurrentSessionId != SessionHelpers.CurrentSessionID(eventAssociatedWithSession))
            {
                continue;
            }

            raceEventOfDifferingSession = raceEventName;
            break;
        }
        
        return raceEventOfDifferingSession;
    }
    
    // -- Session Handling --
    
    public SessionData? GetSessionData(CarInventoryInstance carInventoryInstance, string eventName)
    {
        // Make sure we have the car saved
        var carString = carInventoryInstance.Item.CarVariantID + carInventoryInstance.CarID.ToString();
        
        // Returns null when either the car or the event has no entry. SessionData is a struct here
        // (it is used as Nullable), so callers get a copy, and changes must be written back
        // through SetSessionData.
        if (!SessionDatas.ContainsKey(carString))
        {
            return null;
        }
        
        // Return the session data for the car with this event
        var sessionDataOfCar = SessionDatas[carString];
        
        if(!sessionDataOfCar.ContainsKey(eventName))
        {
            return null;
        }
        
        return sessionDataOfCar[eventName];
    }
    
    /// <summary>
    /// Creates the car's inner dictionary the first time, then adds or overwrites the entry for the
    /// event.
    /// </summary>
    public void SetSessionData(CarInventoryInstance carInventoryInstance, string eventName, SessionData sessionData)
    {
        // Find out the ID of the car to save the session data to
        var carString = carInventoryInstance.Item.CarVariantID + carInventoryInstance.CarID.ToString();
        
        // Make sure there's a list for the car
        if (!SessionDatas.ContainsKey(carString))
        {
            SessionDatas.Add(carString, new Dictionary<string, SessionData>());
        }
        
        // Save the session data to the list
        var sessionDataOfCar = SessionDatas[carString];
        sessionDataOfCar[eventName] = sessionData;
    }

    #region Local Storage
    
    // -- Local Storage ------
    private static string GetPath()
    {
        // The file name is combined with the platform's persistent data folder, so the path is
        // fixed for each install.
        return Path.Combine(DirectoryUtils.GetPersistentDataPath(), SaveFileName);
    }

    [DebugButton("Save")]
    public void Save()
    {
        // Writes the whole profile synchronously, replacing the file. Exceptions from serialising
        // or writing are not caught here and reach the caller.
        var path = GetPath();
        Info("Saving {0}", path.Quote());

        Dictionary<string, object> data;
        PopulateProfileData(out data);
        var jsonString = LitJson.JsonMapper.ToJson(data);
        System.IO.File.WriteAllText(path, jsonString);
    }

    /// <summary>
    /// When the file is missing, the method only logs a warning and leaves every field as it was.
    /// </summary>
    public void Load()
    {
        var path = GetPath();
        if (!System.IO.File.Exists(path))
        {
            Warn("Save file {0} doesn't exist!", path.Quote());
            return;
        }

        Info("Loading {0}", path.Quote());

        var jsonString = System.IO.File.ReadAllText(path);

        // ExtractJsonData assigns fields one by one, so if it throws partway, the fields read
        // before the failure keep their loaded values and the rest keep their old ones.
        try
        {
            var data = LitJson.JsonMapper.ToObject(jsonString);
            ExtractJsonData(data);
        }
        catch (Exception e)
        {
            Debug.LogException(LogTopic, e, "while parsing saved profile JSON");
        }
    }
    
    [DebugButton("Delete Local Profile")]
    public static void Delete()
    {
        var path = GetPath();
        if (!System.IO.File.Exists(path))
        {
            Warn("No profile at {0}", path.Quote());
            return;
        }
        
        Warn("Deleting profile at {0}", path.Quote());
        System.IO.File.Delete(path);
    }
    #endregion
    
    /// <summary>
    /// Returns the listed fields to starting values and saves at once, overwriting the file. Owned
    /// cars, the other collections and the lifetime totals keep their values.
    /// </summary>
    public void Reset()
    {
        PlayerName = string.Empty;
        UnfilteredPlayerName = string.Empty;
        UserID_ = string.Empty;
        AllLocalUserIDs.Clear();
        
        // UnityEngine.Random.Range with ints excludes the upper bound, so the avatar is 1 to 20.
        AvatarID = UnityEngine.Random.Range(1, 21);
        BestLapTime = -1;
        
        // Do not remove currency from the current bank and the secret bank.
        CurrentCash = GameConfig.ContainsFtue ? 0 : 200;
        // Premium currency follows the same FTUE rule as cash: 0 with FTUE, otherwise 120.
        CurrentPremium = GameConfig.ContainsFtue ? 0 : 120;
        BronzeKeys = 0;
        SilverKeys = 0;
        GoldKeys = 0;
        
        // By resetting the current index, we do not have to change the Feature Unlocks over to Unlocked, but the screen is there for when it is no longer FTUE.
        SetActiveCarIndex(0);
        
        TotalEarnings = 0;
        LastRank = -1;
        HighestWagerScreenBetLevelSeen = 0;
        RateTheAppCount = 0;
        LastHourlyBonus = 0;
        
        OwnedCarSlots = 2;
        
        Rank = new PlayerRank();
        
        // Clears only the local set; no server request is made, so the server's flags stay as they
        // were.
        OnboardingFlags.Clear();

        // Saving last means the reset values above are the ones written to disk.
        Save();
    }
    
    /// <summary>
    /// Merges server data by event name. For an event already held, the incoming entry runs
    /// CompareAndSetFastestLapTime against the current one and then replaces it. New events are
    /// added, and events the server omits are kept.
    /// </summary>
    public void ExtractEventGoalProgressData(GSData data)
    {
        var dictionary = data.ToObject<Dictionary<string, GSData>>();
        
        foreach(var eventNameKeyFromDictionary in dictionary.Keys)
        {
            var eventGoalProgressData = dictionary[eventNameKeyFromDictionary].ToObject<EventGoalProgressData>();
            
            if (EventGoalProgressData.ContainsKey(eventNameKeyFromDictionary))
            {
                var currentProgressData = EventGoalProgressData[eventNameKeyFromDictionary];
                eventGoalProgressData.CompareAndSetFastestLapTime(currentProgressData);
                
                EventGoalProgressData[eventNameKeyFromDictionary] = eventGoalProgressData;
            }
            else
            {
                EventGoalProgressData.Add(eventNameKeyFromDictionary, eventGoalProgressData);
            }
        }
    }

    /// <summary>
    /// Replaces the local flag set with the keys of the "ftueFlags" object; the values are ignored.
    /// Names that don't parse as eOnboardingFlag are dropped. Any exception is recorded and
    /// swallowed, and if it happens after Clear the set can end up empty or partly filled.
    /// </summary>
    public void UpdateFTUEFlags(GSData scriptData)
    {
        try
        {
            var flagsScriptData = scriptData.GetGSData("ftueFlags");

            OnboardingFlags.Clear();
            foreach (var flag in flagsScriptData.BaseData.Keys)
            {
                eOnboardingFlag onboardingFlag;
                if (EnumUtils.TryParse(flag, out onboardingFlag))
                {
                    //now the clients knows about all the flags that server sends over
                    OnboardingFlags.Add(onboardingFlag);
                }
            }
        }
        catch (Exception ex)
        {
            CrashlyticsExtensions.RecordException(LogTopic, ex, "UpdateFTUEFlags()");
        }
    }

    /// <summary>
    /// Pessimistic version: the flag enters the local set only after the server confirms it. The
    /// coroutine yields each frame until the callback has run. It ends at once if
    /// IsOnboardingFlagSet already reports the flag.
    /// </summary>
    public IEnumerator<YieldInstruction> SetOnboardingFlagCoroutine(eOnboardingFlag flag)
    {
        if (IsOnboardingFlagSet(flag))
            yield break;

        var done = false;

        SetOnboardingFlag(flag, success => {
            if (success)
            {
                OnboardingFlags.Add(flag);
            }

            done = true;
        });

        while (!done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Optimistic version: the flag is added locally right after the request is sent, and the
    /// callback removes it again if the server reports an error.
    /// </summary>
    public void SetOnboardingFlag(eOnboardingFlag flag)
    {
        if (IsOnboardingFlagSet(flag))
            return;

        SetOnboardingFlag(flag, success => {
            if (!success)
            {
                //Small race condition here if other flags are being set at the same time
                //It "shouldn't" matter at this stage since if the flag is elsewhere set to the "set" state it'll get set again on the server when it actually happens
                OnboardingFlags.Remove(flag); 
            }
        });

        OnboardingFlags.Add(flag);
    }

    /// <summary>
    /// Every response lowers the outstanding count, is passed to RankManager.SetRank, and calls the
    /// callback with true when there are no errors. EventFeedEnabled responses that carry script
    /// data also update the hourly-bonus time from the server.
    /// </summary>
    void SetOnboardingFlag(eOnboardingFlag flag, Action<bool> callback)
    {
        Info("Trying to set onboarding flag: {0}", flag);

        OutstandingFlagChanges++;

        ProfileManager.Request("setFTUEFlag", false, flag.ToString()).LogResponse(LogTopic, ResponseFlags.AllowEmpty, response =>
        {
            OutstandingFlagChanges--;
            if (response.HasErrors)
            {
                Warn("Couldn't set OnboardingFlag {0}: {1}", flag, response.Errors.JSON);
            }
            if (flag == eOnboardingFlag.EventFeedEnabled && response.ScriptData != null)
            {
                //make sure hourly bonus is set to server time
                ProfileManager.UpdateLastHourlyBonus(response.ScriptData);
            }

            RankManager.SetRank(response);

            if (callback != null)
            {
                callback(!response.HasErrors);
            }
        });
    }

    /// <summary>
    /// No local change is made up front, and no IsOnboardingFlagSet check is done, so a request is
    /// always sent. The flag leaves the local set only after a successful response.
    /// </summary>
    public void UnsetOnboardingFlag(eOnboardingFlag flag)
    {
        OutstandingFlagChanges++;

        ProfileManager.Request("unsetFTUEFlag", false, flag.ToString()).LogResponse(LogTopic, ResponseFlags.AllowEmpty, response =>
        {
            OutstandingFlagChanges--;

            if (response.HasErrors)
            {
                Info("Couldn't unset OnboardingFlag {0}: {1}", flag, response.Errors.JSON);
            }
            else
            {
                //Small race condition here if other flags are being set at the same time
                //It "shouldn't" matter at this stage since if the flag is elsewhere set to the "set" state it'll get set again on the server when it actually happens
                if (OnboardingFlags.Contains(flag))
                {
                    OnboardingFlags.Remove(flag);
                }
            }
        });
    }
    
    /// <summary>
    /// True in builds without FTUE, when the flag itself is held, or when AllFTUEComplete is held.
    /// For example, a set holding only AllFTUEComplete reports every flag as set.
    /// </summary>
    public bool IsOnboardingFlagSet(eOnboardingFlag flag)
    {
        // If we don't have flags, then we should behave post-FTUE.
        return (!GameConfig.ContainsFtue || OnboardingFlags.Contains(flag) || OnboardingFlags.Contains(eOnboardingFlag.AllFTUEComplete));
    }

    #region Set FTUE flags methods
    /// <summary>
    /// For example, Level 5 with LevelUpScreenShownLevel 3 returns true until ShownLevelUpScreen
    /// records 5.
    /// </summary>
    public bool ShowLevelUpScreen()
    {
        return Level > LevelUpScreenShownLevel;
    }

    public void ShownLevelUpScreen()
    {
        // Saving right away keeps the screen from showing again after a restart.
        LevelUpScreenShownLevel = Level;
        Save();
    }

    /// <summary>
    /// AllFTUEComplete is dropped first because, while it is held, IsOnboardingFlagSet reports
    /// every flag as set and the loop would send nothing. Each missing flag is then set, and
    /// AllFTUEComplete is set last.
    /// </summary>
    public void SetAllOnboardingFlags()
    {
        // exclude checking if all ftue flags are set
        UnsetOnboardingFlag(eOnboardingFlag.AllFTUEComplete);
        // Removed locally at once because UnsetOnboardingFlag only removes the flag when its
        // response arrives.
        OnboardingFlags.Remove(eOnboardingFlag.AllFTUEComplete);
        var values = EnumUtils.GetValues<eOnboardingFlag>().Where(x => x != eOnboardingFlag.AllFTUEComplete);
        foreach (var flag in values)
        {
            if (!IsOnboardingFlagSet(flag))
            {
                // set all flags but the last 1
                SetOnboardingFlag(flag);
            }
        }
        // set the last flag to flag as all ftue complete
        SetOnboardingFlag(eOnboardingFlag.AllFTUEComplete);
    }

    /// <summary>
    /// The unset of AllFTUEComplete takes effect locally only when its response arrives. Until then
    /// the checks in this loop may still see it, so an unset request can go out for every flag.
    /// </summary>
    public void UnsetAllOnboardingFlags()
    {
        // exclude checking if all ftue flags are set
        UnsetOnboardingFlag(eOnboardingFlag.AllFTUEComplete);

        foreach (var flag in EnumUtils.GetValues<eOnboardingFlag>())
        {
            if (IsOnboardingFlagSet(flag))
            {
                UnsetOnboardingFlag(flag);
            }
        }
    }

    /// <summary>
    /// Sets the first-stage flags, unsets all others, then waits in Kickback for the requests
    /// before rebooting.
    /// </summary>
    public void PreHubRace()
    {
        SetFlags(PreHubRaceFlags);
        CoroutineHelper.StartCoroutine(Kickback());
    }

    /// <summary>
    /// Builds a new set so the shared static sets are not changed by UnionWith.
    /// </summary>
    public void EventFeedScreen()
    {
        var set = new HashSet<eOnboardingFlag>(PreHubRaceFlags);
        set.UnionWith(EventFeedScreenFlags);
        SetFlags(set);
        CoroutineHelper.StartCoroutine(Kickback());
    }

    /// <summary>
    /// Union of all three stages; like the others, it reboots only after every flag request has
    /// answered.
    /// </summary>
    public void FirstHubRace()
    {
        var set = new HashSet<eOnboardingFlag>(PreHubRaceFlags);
        set.UnionWith(EventFeedScreenFlags);
        set.UnionWith(FirstHubRaceFlags);
        SetFlags(set);
        CoroutineHelper.StartCoroutine(Kickback());
    }
    #endregion

    /// <summary>
    /// Yields each frame while flag requests are pending, then starts Boot.Kickback. This means the
    /// boot restart sees server-side flags that have already been updated.
    /// </summary>
    private IEnumerator<YieldInstruction> Kickback()
    {
        while (OutstandingFlagChanges > 0)
        {
            yield return null;
        }
        CoroutineHelper.StartCoroutine(Boot.Kickback());
    }
    
    /// <summary>
    /// Makes the flags match the given set by walking every enum value: a wanted flag is set if not
    /// reported set, and any other flag is unset if reported set. For example, wanting
    /// {PlayedFirstRace} while holding {ChosenName} sends one set request and one unset request.
    /// </summary>
    private void SetFlags(HashSet<eOnboardingFlag> flags)
    {
        foreach (var flag in EnumUtils.GetValues<eOnboardingFlag>())
        {
            if (flags.Contains(flag))
            {
                if (!IsOnboardingFlagSet(flag))
                {
                    SetOnboardingFlag(flag);
                }
            }
            else
            {
                if (IsOnboardingFlagSet(flag))
                {
                    UnsetOnboardingFlag(flag);
                }
            }
        }
	}
	
	void LogFlags()
    {
        var flags = new List<eOnboardingFlag>(OnboardingFlags);
        var strings = flags.Map(flag => flag.ToString());
        strings.Sort();
    }
    
    /// <summary>
    /// Finds a matching ProPackTokens for the specified manufacturer.
    /// </summary>
    /// <returns>The ProPackTokens for manufacturer.</returns>
    /// <param name="manufacturer">Manufacturer of the pro pack we are looking for.</param>
    public ProPackTokens GetProPackTokensForManufacturer(string manufacturer)
    {
        // Returns the first pack whose Manufacturer equals the argument exactly (ordinal string
        // comparison), or null if none matches.
        foreach (var proPackToken in ProPacks)
        {
            if (proPackToken.Manufacturer == manufacturer)
            {
                return proPackToken;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Stuffs save-worthy data into the data dictionary
    /// </summary>
    /// <param name="data">The dictionary to stuff values in.</param>
    private void PopulateProfileData(out Dictionary<string, object> data)
    {
        // Numbers are written as invariant-culture strings so the loader's string parsers read
        // them back the same way on any device locale. Lists, dictionaries and objects are stored
        // as themselves for LitJson to serialise.
        data = new Dictionary<string, object>();

        // Shorter keys to save data bandwidth and storage space, obviously
        var culture = System.Globalization.CultureInfo.InvariantCulture;
        
        // The culture argument has no effect on a string; the value is stored unchanged.
        data["plnm"] = PlayerName.ToString(culture);
        data["usid"] = UserID_.ToString(culture);
        // An empty set becomes an empty string, which the loader reads back as an empty set.
        data["mids"] = string.Join(",", AllLocalUserIDs.ToArray());
        data["avid"] = AvatarID.ToString(culture);
        data["bltm"] = BestLapTime.ToString(culture);
        data["curc"] = CurrentCash.ToString(culture);
        data["curp"] = CurrentPremium.ToString(culture);
        data["bzky"] = BronzeKeys.ToString(culture);
        data["agky"] = SilverKeys.ToString(culture);
        data["auky"] = GoldKeys.ToString(culture);
        data["acai"] = ActiveCarIndex.ToString(culture);
        data["toea"] = TotalEarnings.ToString(culture);
        data["ltwr"] = LifetimeWinRate.ToString(culture);
        data["ltwi"] = LifetimeWinnings.ToString(culture);
        data["ltsp"] = LifetimeSpend.ToString(culture);
        data["ltrm"] = LifetimeRealMoneySpend.ToString(culture);
        data["ltev"] = LifetimeEvents.ToString(culture);
        data["lara"] = LastRank.ToString(culture);
        data["lhbo"] = LastHourlyBonus.ToString(culture);
        data["mrms"] = MostRecentMOTDShown;
        data["ptoa"] = PrizesToAward;
        
        data["owcs"] = OwnedCarSlots.ToString(culture);
        data["owca"] = OwnedCars;

        data["prpa"] = ProPacks;

        data["blpr"] = BlueprintPieces;

        // All the freebets the player has.  If a freebet expires or is spent it will be removed from the Profile, not rejected.  You can't re-earn your completed freebets.
        data["frbe"] = FreeBets;

        data["lksi"] = LastKnownSessionInformation;
        
        data["egpd"] = EventGoalProgressData;

        data["lapd"] = LadderProgressData;

        // FTUE Flags need to be converted to csv string (resharper want to fix this part of the code)
        data["onbd"] = string.Join(",", OnboardingFlags.Select(x => x.ToString()).ToArray());
        data["lccd"] = LastConversionData;
        data["liap"] = LastIAPData;
        data["rada"] = Rank;
        data["hwbl"] = HighestWagerScreenBetLevelSeen;
        data["levl"] = Level;
        data["txp"] = TotalXP;
        data["ixpl"] = InitialXPThisLevel;
        data["nxpl"] = TotalXPForNextLevel;
        data["lusl"] = LevelUpScreenShownLevel;
        data["rtac"] = RateTheAppCount;
    }
    
    /// <summary>
    /// Reads each key with its own default, then validates cars, rebuilds the onboarding flags, and
    /// handles the "onco" upgrade. The order matters: the empty-garage check and
    /// UpdateActiveCarVariant need both OwnedCars and the flags to be loaded first.
    /// </summary>
    private void ExtractJsonData(LitJson.JsonData data)
    {
        ExtractValueFromJSON(data, "plnm", out PlayerName, string.Empty);
        // Written to the backing field, so the setter's addition to AllLocalUserIDs does not run;
        // the set is rebuilt from "mids" just below.
        ExtractValueFromJSON(data, "usid", out UserID_, string.Empty);

        string userIdsString;
        ExtractValueFromJSON(data, "mids", out userIdsString, string.Empty);
        // Splitting an empty string gives one empty piece, which the loop skips, so no stored IDs
        // means an empty set.
        var usersIDs = userIdsString.Split(',');
        AllLocalUserIDs.Clear();
        foreach (var userID in usersIDs)
        {
            if (string.IsNullOrEmpty(userID)) continue;
            AllLocalUserIDs.Add(userID);
        }
        
        // A profile with no stored avatar gets a new random one from 1 to 20.
        ExtractValueFromJSON(data, "avid", out AvatarID, UnityEngine.Random.Range(1, 21));
        ExtractValueFromJSON(data, "bltm", out BestLapTime, -1);
        // These defaults apply only when the key is absent: 2000 cash and 10 premium, unlike the
        // values Reset uses.
        ExtractValueFromJSON(data, "curc", out CurrentCash, 2000);
        ExtractValueFromJSON(data, "curp", out CurrentPremium, 10);
        ExtractValueFromJSON(data, "bzky", out BronzeKeys, 0);
        ExtractValueFromJSON(data, "agky", out SilverKeys, 0);
        ExtractValueFromJSON(data, "auky", out GoldKeys, 0);
        ExtractValueFromJSON(data, "acai", out ActiveCarIndex, 0);
        ExtractValueFromJSON(data, "toea", out TotalEarnings, 0);
        ExtractValueFromJSON(data, "ltwr", out LifetimeWinRate, 0);
        ExtractValueFromJSON(data, "ltwi", out LifetimeWinnings, 0);
        ExtractValueFromJSON(data, "ltsp", out LifetimeSpend, 0);
        ExtractValueFromJSON(data, "ltrm", out LifetimeRealMoneySpend, 0);
        ExtractValueFromJSON(data, "ltev", out LifetimeEvents, 0);
        ExtractValueFromJSON(data, "lara", out LastRank, -1);
        ExtractValueFromJSON(data, "lhbo", out LastHourlyBonus, 0);
        ExtractValueFromJSON(data, "mrms", out MostRecentMOTDShown, 0);
        ExtractValueFromJSON(data, "ptoa", out PrizesToAward, new List<EventPrize>());
        
        ExtractValueFromJSON(data, "owcs", out OwnedCarSlots, 2);
        ExtractValueFromJSON(data, "owca", out OwnedCars, new List<Car>());

        ExtractValueFromJSON(data, "prpa", out ProPacks, new List<ProPackTokens>());

        ExtractValueFromJSON(data, "blpr", out BlueprintPieces, new List<CarBlueprintData>());

        ExtractValueFromJSON(data, "frbe", out FreeBets, new List<FreeBetData>());

        ExtractValueFromJSON(data, "lksi", out LastKnownSessionInformation, new Dictionary<string, LastKnownSessionData>());

        ExtractValueFromJSON(data, "lapd", out LadderProgressData, new Dictionary<string, int>());
        
        ExtractValueFromJSON(data, "egpd", out EventGoalProgressData, new Dictionary<string, EventGoalProgressData>());

        ExtractValueFromJSON(data, "lccd", out LastConversionData, (LastCashConversionData)null);
        ExtractValueFromJSON(data, "liap", out LastIAPData, (LastInAppPurchaseData)null);
        
        ExtractValueFromJSON(data, "rada", out Rank, new PlayerRank());
        // Missing wager data defaults to 1 here, while Reset uses 0.
        ExtractValueFromJSON(data, "hwbl", out HighestWagerScreenBetLevelSeen, 1);
        ExtractValueFromJSON(data, "levl", out Level, 1);
        ExtractValueFromJSON(data, "txp", out TotalXP, 0);
        ExtractValueFromJSON(data, "ixpl", out InitialXPThisLevel, 0);
        ExtractValueFromJSON(data, "nxpl", out TotalXPForNextLevel, 0);
        ExtractValueFromJSON(data, "lusl", out LevelUpScreenShownLevel, 1);
        ExtractValueFromJSON(data, "rtac", out RateTheAppCount, 0);

        // Runs as soon as OwnedCars is loaded, so later steps see validated cars.
        ValidateCars();

        // Extract OnboardingFlags value
        string rawOnboardingFlagValues;
        ExtractValueFromJSON(data, "onbd", out rawOnboardingFlagValues, string.Empty);
        OnboardingFlags.Clear();
        // Unknown flag names are logged and skipped rather than failing the load.
        foreach (var flagValue in rawOnboardingFlagValues.Split(','))
        {
            if (string.IsNullOrEmpty(flagValue))
                continue;

            eOnboardingFlag flag;
            if (EnumUtils.TryParse(flagValue, out flag))
            {
                OnboardingFlags.Add(flag);
            }
            else
            {
                Warn("{0} is not a recognised onboarding flag", flagValue.Quote());
            }
        }
        
        bool updateOldProfile;
        // When "onco" holds "true" (case-insensitive), a coroutine waits for GameSparks
        // authentication and then marks every onboarding flag as set.
        ExtractValueFromJSON(data, "onco", out updateOldProfile, false);
        if (updateOldProfile)
        {
            CoroutineHelper.StartCoroutine(FixUpOldOnboardingFlag());
        }
        
        // Only logs; the profile is not repaired.
        if (OwnedCars.Count == 0 && IsOnboardingFlagSet(eOnboardingFlag.ChosenCar))
        {
            Warn("Apparently you have no cars yet, but you have chosen a car!?");
        }

        CrashlyticsPlayerData.UpdateActiveCarVariant();
    }
    
    /// <summary>
    /// Fix up any data issues in the cars.
    /// </summary>
    public void ValidateCars()
    {
        // Null entries are logged and left in the list; every other car runs its own Validate.
        foreach (var car in OwnedCars)
        {
            if (car != null)
            {
                car.Validate();
            }
            else
            {
                Error("Car null!?");
            }
        }
    }

    /// <summary>
    /// Takes in a data json and easily returns a parsed value, otherwise it gets
    /// the default value given if the key does not exist or it cannot be converted to a usable value.
    /// </summary>
    /// <returns><c>true</c>, if the value was a parsable value, <c>false</c> otherwise (in which case defaultValue would be used).</returns>
    /// <param name="data">The JSON data retrieved from the profile save.</param>
    /// <param name="key">The key in the JSON data.</param>
    /// <param name="target">Where the value is written to if the key is found and it is a valid value.</param>
    /// <param name="defaultValue">The default value used instead of the target.</param>
    private bool ExtractValueFromJSON(LitJson.JsonData data, string key, out double target, double defaultValue)
    {
        if (!DoesKeyExistInJSON(data, key))
        {
            target = defaultValue;
            return false;
        }

        string temp = (string)data[key];
        if (double.TryParse(temp, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out target))
        {
            return true;
        }
        
        target = defaultValue;
        return false;
    }
    
    private bool ExtractValueFromJSON(LitJson.JsonData data, string key, out float target, float defaultValue)
    {
        if (!DoesKeyExistInJSON(data, key))
        {
            target = defaultValue;
            return false;
        }
        
        string temp = (string)data[key];
        // Parses with the invariant culture and NumberStyles.Float, matching the invariant strings
        // written by PopulateProfileData; for example, "0.75" reads as 0.75 on any locale.
        if (float.TryParse(temp, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out target))
        {
            return true;
        }
        
        target = defaultValue;
        return false;
    }
    
    private bool ExtractValueFromJSON(LitJson.JsonData data, string key, out int target, int defaultValue)
    {
        if (!DoesKeyExistInJSON(data, key))
        {
            target = defaultValue;
            return false;
        }
        
        string temp = (string)data[key];
        // An unparseable or out-of-range string such as "12.5" or "99999999999" fails TryParse,
        // and the default is used.
        if (int.TryParse(temp, out target))
        {
            return true;
        }
        
        target = defaultValue;
        return false;
    }
    
    private bool ExtractValueFromJSON(LitJson.JsonData data, string key, out long target, long defaultValue)
    {
        if (!DoesKeyExistInJSON(data, key))
        {
            target = defaultValue;
            return false;
        }
        
        string temp = (string)data[key];
        // Same pattern for long; a value outside the long range falls back to the default.
        if (long.TryParse(temp, out target))
        {
            return true;
        }
        
        target = defaultValue;
        return false;
    }
    
    private bool ExtractValueFromJSON(LitJson.JsonData data, string key, out string target, string defaultValue)
    {
        if (!DoesKeyExistInJSON(data, key))
        {
            target = defaultValue;
            return false;
        }
        
        // No parsing is needed, so any present key counts as success.
        target = (string)data[key];
        return true;
    }
    
    private bool ExtractValueFromJSON(LitJson.JsonData data, string key, out bool target, bool defaultValue)
    {
        if (!DoesKeyExistInJSON(data, key))
        {
            target = defaultValue;
            return false;
        }
        
        string temp = (string)data[key];
        // bool.TryParse accepts "true" or "false" in any letter case; anything else gives the
        // default.
        if (bool.TryParse(temp, out target))
        {
            return true;
        }
        
        target = defaultValue;
        return false;
    }

    /// <summary>
    /// Turns the sub-node back into JSON text and maps it to List&lt;T&gt;. A mapping exception is
    /// recorded and returns false with the default still in place, and a null result also falls
    /// back to the default.
    /// </summary>
    private bool ExtractValueFromJSON<T>(LitJson.JsonData data, string key, out List<T> target, List<T> defaultValue)
    {
        target = defaultValue;
        if (!DoesKeyExistInJSON(data, key))
        {
            return false;
        }
        var jsonData = data[key].ToJson();
        try
        {
            target = LitJson.JsonMapper.ToObject<List<T>>(jsonData);
        }
        catch (Exception e)
        {
            CrashlyticsExtensions.RecordException(LogTopic, e, "ExtractValueFromJSON<T>()");
            return false;
        }

        if (target != null)
        {
            return true;
        }

        target = defaultValue;
        return false;
    }

    /// <summary>
    /// Same round trip as the list overload, mapped to Dictionary&lt;T1,T2&gt;.
    /// </summary>
    private bool ExtractValueFromJSON<T1,T2>(LitJson.JsonData data, string key, out Dictionary<T1,T2> target, Dictionary<T1,T2> defaultValue)
    {
        target = defaultValue;
        if (!DoesKeyExistInJSON(data, key))
        {
            return false;
        }
        var jsonData = data[key].ToJson();
        try
        {
            target = LitJson.JsonMapper.ToObject<Dictionary<T1, T2>>(jsonData);
        }
        catch (Exception e)
        {
            CrashlyticsExtensions.RecordException(LogTopic, e, "ExtractValueFromJSON<T1, T2>()");
            return false;
        }

        if (target != null)
        {
            return true;
        }

        target = defaultValue;
        return false;
    }
    
    /// <summary>
    /// Catch-all for object fields. Overload resolution picks the list, dictionary and scalar
    /// overloads first where they fit, which is why the null defaults above are cast to their type
    /// so that T can be inferred. A node that is present but null keeps the default.
    /// </summary>
    private bool ExtractValueFromJSON<T>(LitJson.JsonData data, string key, out T target, T defaultValue)
    {
        target = defaultValue;
        if (!DoesKeyExistInJSON(data, key))
        {
            return false;
        }
        var tempData = data[key];
        if (tempData == null)
        {
            return false;
        }
        var json = tempData.ToJson();
        try
        {
            target = LitJson.JsonMapper.ToObject<T>(json);
        }
        catch (Exception e)
        {
            CrashlyticsExtensions.RecordException(LogTopic, e, "ExtractValueFromJSON<T>()");
            return false;
        }

        if (target != null)
        {
            return true;
        }

        target = defaultValue;
        return false;
    }
    
    private bool DoesKeyExistInJSON(LitJson.JsonData data, string key)
    {
        // JsonData implements the non-generic IDictionary, whose Contains tests for a key.
        System.Collections.IDictionary dictionaryInterface = data;
        return dictionaryInterface.Contains(key);
    }

    IEnumerator<YieldInstruction> FixUpOldOnboardingFlag()
    {
        // Polls once per frame until GameSparks reports authentication, because
        // SetAllOnboardingFlags sends server requests.
        while (!GS.Authenticated)
        {
            yield return null;
        }
        SetAllOnboardingFlags();
    }
    
    public Car GetActiveCar()
    {
        // Returns null with an empty garage, so callers must handle a null car.
        if (OwnedCars.Count == 0)
        {
            return null;
        }

        // A negative index is reset to 0, and an index past the end is clamped to the last car,
        // before the list is read. For example, 3 cars with index 5 become index 2. Each
        // correction goes through SetActiveCarIndex and so notifies SessionManager.
        if (ActiveCarIndex < 0)
        {
            Warn("WAT. The active car index was less than zero. Fixing (setting to 0)...");
            SetActiveCarIndex(0);
        }

        if (ActiveCarIndex > OwnedCars.Count -1)
        {
            Warn("WAT. The active car index was greater than the number of cars the player owns.Fixing (setting to {0})...", OwnedCars.Count -1);
            SetActiveCarIndex(OwnedCars.Count -1);
        }

        return OwnedCars[ActiveCarIndex];
    }

    public void SetActiveCarIndex(int index)
    {
        // Setting the same index is a no-op, which skips the notifications below.
        if(index == ActiveCarIndex) return;
        
        // Out-of-range requests are logged and ignored, leaving the current index in place.
        if (index < 0 || index > OwnedCars.Count)
        {
            Error("Atempting to changing active car index: {0} -> {1}, but we have only {2} cars.", ActiveCarIndex, index, OwnedCars.Count);
            return;
        }
        
        Info("Changing active car index: {0} -> {1}", ActiveCarIndex, index);
        ActiveCarIndex = index;
        
        // Nothing here is saved; callers such as the debug panel call Save themselves.
        SessionManager.CarChanged();

        CrashlyticsPlayerData.UpdateActiveCarVariant();
    }

    public override string ToString()
    {
        // Calling GetActiveCar can correct an out-of-range index as a side effect, so even
        // ToString may log and notify.
        return string.Format("Active Car: {0}", (GetActiveCar() == null ? "(null)" : GetActiveCar().ToString()));
    }

    [DebugPanelClassInstance]
    static PlayerProfile GetPlayerProfile()
    {
        return ProfileManager.PlayerProfile;
    }
    
    #region DebugPanelGUI

    [DebugView]
    private string AllUserIDs_()
    {
        // Each ID is followed by ", ", including the last one.
        string list = string.Empty;
        foreach(var item in AllLocalUserIDs)
        {
            list += item;
            list += ", ";
        }
        
        return list;
    }

    /// <summary>
    /// The toggles show raw membership of the local set rather than IsOnboardingFlagSet, so a held
    /// AllFTUEComplete does not tick every box. Each toggle change sends a set or unset request,
    /// then saves.
    /// </summary>
    [DebugPanelManualGUI("Onboarding Flags")]
    void DebugPanelOnboarding()
    {
        using (new GuiHorizontal())
        {
            if (GUILayout.Button("Set all"))
            {
                SetAllOnboardingFlags();
                Save();
            }

            if (GUILayout.Button("Unset all"))
            {
                UnsetAllOnboardingFlags();
                Save();
            }

            if (GUILayout.Button("Log current"))
            {
                LogFlags();
            }

            GUILayout.FlexibleSpace();
        }
        using (new GuiHorizontal())
        {
            if (GUILayout.Button("Pre-hub Race"))
            {
                PreHubRace();
                Save();
            }

            if (GUILayout.Button("Event Feed Screen"))
            {
                EventFeedScreen();
                Save();
            }

            if (GUILayout.Button("1st Hub Race"))
            {
                FirstHubRace();
                Save();
            }

            GUILayout.FlexibleSpace();
        }

        foreach (var flag in EnumUtils.GetValues<eOnboardingFlag>().OrderBy(x => x.ToString()))
        {
            using(new GuiHorizontal(GuiAlign.Left))
            {
                var isSet = OnboardingFlags.Contains(flag);
                var newIsSet = GUILayout.Toggle(isSet, " {0}".Args(flag));
                if(isSet != newIsSet)
                {
                    if(newIsSet)
                        SetOnboardingFlag(flag);
                    else
                        UnsetOnboardingFlag(flag);
                    Save();
                }
            }
        }
    }

    [DebugButton("Synchronise Profile")]
    void ForceProfileSync()
    {
        CoroutineHelper.StartCoroutine(ProfileManager.SynchroniseProfileWithServer(eProfileData.All));
    }

    [DebugButton("Reset Hourly Bonus")]
    void ResetHourlyBonus()
    {
        MongzsAwesomeServerHacks.ResetHourlyBonus();
    }

    /// <summary>
    /// Two debug buttons share this method, and the flag picks the server request name. After all
    /// money is removed, the achievement cache is wiped and the nuke request is sent. On success
    /// the local file is deleted, the network disconnects, and the app quits a second later; on
    /// errors each one is logged and the app keeps running.
    /// </summary>
    [DebugButton("NUKE PROFILE, SKIP DRIFT TUT + FIRST RACE + NAME", true)]
    [DebugButton("NUKE PROFILE", false)]
    void NukeProfile(bool skipFTUE)
    {
        ScreenManager.RemoveAllScreens();

        CurrencyManager.RemoveAllMoney(false, success => {
            HutchSocial.Get.WipeLocalAchievementCache();
            // the server will tell us to quit the app and take us back to boot
            ProfileManager.Request(skipFTUE ? "nukeProfileSkipFtue" : "nukeProfile", false).LogResponse(LogTopic, ResponseFlags.AllowEmpty, response =>
            {
                if (response.HasErrors)
                {
                    foreach (var error in response.Errors.BaseData)
                    {
                        Error("Could not nuke profile{0}:{1}", error.Key, error.Value);
                    }   
                }
                else
                {
                    Delete();
                    NetworkManager.Disconnect();
                    DeferredAction.Invoke(1.0f, () => UnityEngine.Application.Quit());                  
                }
            });
        });
    }

    [DebugPanelManualGUI("Owned Cars")]
    void DebugPanelOwnedCars()
    {
        // The active car's panel is tinted light green.
        var activeColour = new UnityEngine.Color(0.7f, 1.0f, 0.7f);

        var count = OwnedCars.Count;
        if (count == 0)
        {
            GUILayout.Label("No owned cars!");
            return;
        }
        GUILayout.Label("{0}:".Args(count.Item("owned car")));

        for (int carIndex = 0; carIndex < count; ++carIndex)
        {
            var active = carIndex == ActiveCarIndex;
            using (new GuiColour(active ? activeColour : UnityEngine.Color.white, GuiColour.Mode.Tint))
            {
                var car = OwnedCars[carIndex];
                using (new GuiVertical(Language.Get(car.CarInstance.Item.LongName), UnityEngine.GUI.skin.window))
                {
                    UnityEngine.GUILayout.Space(10.0f);
                    DebugPanelCar(car, carIndex, active);
                }
            }
        }
    }

    /// <summary>
    /// Select is disabled for the car that is already active. Selecting updates the local index,
    /// tells the server, and saves. Delete only asks the server and replaces OwnedCars from its
    /// reply; the local index is not adjusted here, so a later GetActiveCar clamps it.
    /// </summary>
    void DebugPanelCar(Car car, int index, bool active)
    {
        using (new GuiHorizontal())
        {
            using (new GuiEnable(!active))
            {
                if (GUILayout.Button("Select Car"))
                {
                    SetActiveCarIndex(index);
                    ProfileManager.Request("setActiveIndex", false, ActiveCarIndex.ToString()).LogResponse(LogTopic, ResponseFlags.AllowEmpty);
                    Save();
                }
            }
            if (GUILayout.Button("Delete Car"))
            {
                ProfileManager.Request("deleteCarAtIndex", true, index.ToString()).LogResponse(LogTopic, response => {

                    if (!response.HasErrors)
                    {
                        ProfileManager.UpdateOwnedCars(response.ScriptData);
                    }
                });
            }
        }

        DebuggableClassRenderer.RenderObject(car.CarInstance);
    }
    #endregion

    #region Debug convenience methods

    static void Info(string format, params object[] args)
    {
    }

    /// <summary>
    /// Warn and Error forward to Debug under LogTopic, so the static members can log too.
    /// </summary>
    static void Warn(string format, params object[] args)
    {
        Debug.LogWarning(LogTopic, format, args);
    }

    static void Error(string format, params object[] args)
    {
        Debug.LogError(LogTopic, format, args);
    }
    #endregion
}
