/*
 * Collects game and device state into flat string name/value payloads and forwards them to
 * HutchAnalytics, always with EAnalyticsProvider.k_eNone. Gameplay, store, team and network code
 * call the public On* methods. Most of these go through Send, which pairs alternating name and
 * value arguments, and read current values through private string properties that format numbers
 * with the invariant culture. Static fields carry state from one call to the next: skill and
 * streak snapshots taken in OnRaceStart, the rematch and bet sequence built between
 * OnRematchRequest and the next race start, start reaction times, fitted-upgrade counts, and FTUE
 * corner data set by other code. Awake and OnApplicationPause keep PlayerPrefs markers that detect
 * an unclean exit, and Awake resends a race payload that was stored at race start but never
 * completed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using System.Linq;
using System.Text;

/// <summary>
/// Apart from Awake and OnApplicationPause, every member is static, so callers use
/// AnalyticsManager.OnX directly and all tracking state is shared across the whole app rather than
/// held per instance.
/// </summary>
public class AnalyticsManager : HutchSingleton<AnalyticsManager>
{
	/// <summary>
	/// InvariantFormat uses this culture, so decimals in payload values keep '.' whatever the
	/// device locale is. For example, 1.5 with {0:F2} is sent as 1.50 rather than 1,50.
	/// </summary>
	private static System.Globalization.CultureInfo	invarCulture	= System.Globalization.CultureInfo.InvariantCulture;
	
	/// <summary>
	/// PlayerPrefs key for the UTC install time that Awake writes on first run. DaysSinceInstall
	/// subtracts that time from now.
	/// </summary>
	private const string k_sInstallDateTimeKey = "InstallDateTime";
	/// <summary>
	/// PlayerPrefs key for the JSON race payload saved in OnRaceStart. OnRaceComplete deletes it,
	/// so if it is still present at the next Awake, the race never reached completion and the
	/// payload is sent as a crashed race.
	/// </summary>
	private const string k_sRaceCrashPayloadKey = "RaceCrashPayload";
	/// <summary>
	/// The stored race payload carries its event name under this key through the JSON round trip.
	/// ProcessRaceCrashPayload removes it again before logging, so it never appears as a payload
	/// field.
	/// </summary>
	private const string k_sAnalyticsEventNameKey = "AnalyticsEventName";
	/// <summary>
	/// PlayerPrefs marker that is set while the app runs in the foreground and deleted on pause. If
	/// Awake still finds it, the previous run ended without a pause, and OnCrashed reports that.
	/// The stored text is also read back as CrashType.
	/// </summary>
	private const string k_sAppOpenKey = "AppOpen";
	/// <summary>
	/// PlayerPrefs key for the persistent crash counter, incremented by OnCrashed and reported as
	/// CrashCount in DoUserUpdate.
	/// </summary>
	private const string k_sCrashCountKey = "CrashCount";
	
	/// <summary>
	/// Awake fills this from PlayerPrefs or from the current UTC time. Before Awake runs it holds
	/// default(DateTime), which would make DaysSinceInstall very large.
	/// </summary>
	private static DateTime m_installDateTime;
	/// <summary>
	/// Streak captured from RaceInfo.CurrentStreak at race start, so the race-complete payload
	/// reports the streak as it stood before this race changed it. Non-negative values mean wins
	/// and negative values mean losses (see ResultStreakPrevious).
	/// </summary>
	private static int m_preRaceStreak = 0;
	/// <summary>
	/// Track-and-class skill snapshot from OnRaceStart, sent as SkillBefore. It stays at -1 until
	/// the first race start, which SkillBefore formats as -100.00000.
	/// </summary>
	private static float m_preRaceSkill = -1.0f;
	/// <summary>
	/// Global skill snapshot from OnRaceStart, sent as GlobalSkillBefore. It has the same -1
	/// default as the track-and-class snapshot.
	/// </summary>
	private static float m_preRaceGlobalSkill = -1.0f;
	/// <summary>
	/// Number of raises within the current rematch negotiation. OnRematchRequest resets it to 0,
	/// OnBetRaise increments it, and the Rematch event sends it as RaiseCount.
	/// </summary>
	private static int m_rematchRaises = 0;
	/// <summary>
	/// Rematch requests within the current match. OnNewMatchBet zeroes it and OnRematchRequest
	/// increments it. Any value above 0 makes OnRaceStart send a Rematch event before Race.Start.
	/// </summary>
	private static int m_rematchCount = 0;
	/// <summary>
	/// Written only on the first raise after a reset, so later raises in the same negotiation never
	/// change who is reported as RaiseInitiator.
	/// </summary>
	private static bool m_isRaiseInitiatorLocal = false;
	/// <summary>
	/// Dot-joined codes for bet actions in the current negotiation. For example, a local raise
	/// followed by a rival match gives PR.RM. OnRematchRequest clears it, and the Rematch event
	/// sends it as RaiseSequence.
	/// </summary>
	private static string m_betSequence = string.Empty;
	/// <summary>
	/// Empty before the first bet action and "." after it, so separators appear only between codes
	/// and never at the start of the sequence.
	/// </summary>
	private static string m_betSeqPrefix = string.Empty;
	
	/// <summary>
	/// Local and rival start reaction times, set by OnRaceStartReactionLocal and
	/// OnRaceStartReactionRival. OnRaceStart zeroes both, so a side that never reports stays at 0
	/// in StartReaction and StartReactionDiff.
	/// </summary>
	private static float m_localRaceStartTime = 0;
	private static float m_rivalRaceStartTime = 0;
	
	/// <summary>
	/// Lets the Connection.Up event report the same backgrounded flag as the Connection.Down event
	/// before it. OnConnectionUp clears the flag after sending.
	/// </summary>
	private static bool m_appWasBackgrounded = false;
	
	/// <summary>
	/// Counts Upgrade.Fit events since the last OnSessionInvalidate. EdgePlayer.Pips reports this
	/// count.
	/// </summary>
	private static int m_playerFittedUpgradesThisSession = 0;
	
	/// <summary>
	/// The FTUE corner fields are public so other code can fill them in before calling
	/// OnFTUECorner. OnTutorialStart resets FTUECornerNumber to 0, and each FTUE.Corner event
	/// advances it.
	/// </summary>
	public static int FTUECornerNumber = 0;
	public static bool FTUECornerHandBrakeUsed = false;
	public static float FTUECornerEntryAngle = 0.0f;
	public static UIDriftPercentage.eFeedbackState FTUECornerEntryFeedback = UIDriftPercentage.eFeedbackState.NONE;
	public static int FTUECornerThrottleTapCount = 0;
	
	/// <summary>
	/// Returns the races tracked since the last rank-up, truncated to int, or -1 when the profile
	/// rank or its tracking data is missing.
	/// </summary>
	public static int GetNumRacesSinceLastRankup()
	{
		PlayerRank rank = ProfileManager.PlayerProfile.Rank;
		return rank != null && rank.Tracking != null? (int)rank.Tracking.Races : -1;
	}
	
	/// <summary>
	/// Any negative count, which includes the -1 sentinel from GetNumRacesSinceLastRankup, becomes
	/// "Unknown". A count of 0 or more is printed as it is.
	/// </summary>
	public static string GetNumRacesSinceLastRankupString(int numRacesSinceLastRankup)
	{
		return numRacesSinceLastRankup >= 0? numRacesSinceLastRankup.ToString() : "Unknown";
	}
	
	/// <summary>
	/// Sends a full snapshot of profile, economy, device quality and garage slot values as a user
	/// update. Every property is evaluated at call time, including CarsOwned, which walks the whole
	/// owned-car list through MakeCarsOwned.
	/// </summary>
	public static void DoUserUpdate()
	{
		var userUpdate = new Dictionary<string, string>()
		{
			{ "Skill", Skill },
			{ "RankRational", RankRational },
			{ "LifeTimeWinnings", LifeTimeWinnings },
			{ "LifeTimeGoldEarned", LifeTimeGoldEarned },
			{ "GoldBalance", GoldBalance },
			{ "CashBalance", CashBalance },
			{ "AvBetSize", AvBetSize },
			{ "LifeTimeRaces", LifeTimeRaces },
			{ "WinRate", WinRate },
			{ "CarsOwned", CarsOwned },
			{ "LifeTimeEvents", LifeTimeEvents },
			{ "LifeTimeRacesPerEvent", LifeTimeRacesPerEvent },
			{ "LifeTimeSpend", LifeTimeSpend },
			{ "DaysSinceInstall", DaysSinceInstall },
			{ "BronzeKeysHeld", BronzeKeysHeld },
			{ "SilverKeysHeld", SilverKeysHeld },
			{ "GoldKeysHeld", GoldKeysHeld },
			{ "PlayerName", PlayerName },
			{ "CrashCount", CrashCount },
			
			// Device Quality data:
			{ "DeviceBits", DeviceBits } ,
			{ "DeviceBoard", DeviceBoard },
			{ "DeviceCpuCount", DeviceCpuCount },
			{ "DeviceCpuFrequency", DeviceCpuFrequency },
			{ "DeviceGpuMemory", DeviceGpuMemory },
			{ "DeviceGpuModel", DeviceGpuModel },
			{ "DeviceGpuShaderLevel", DeviceGpuShaderLevel },
			{ "DeviceGpuVendor", DeviceGpuVendor },
			{ "DeviceManufacturer", DeviceManufacturer },
			{ "DeviceMemory", DeviceMemory },
			{ "DeviceModel", DeviceModel },
			{ "DeviceOsVersion", DeviceOsVersion },
			{ "DeviceScreenDpi", DeviceScreenDpi },
			{ "DeviceScreenHeight", DeviceScreenHeight },
			{ "DeviceScreenWidth", DeviceScreenWidth },
			{ "DeviceSoc", DeviceSoc },
			{ "QualityScreenScale", QualityScreenScale },
			{ "QualityShaderLod", QualityShaderLod },
			{ "QualityEnvLod", QualityEnvLod },
			{ "QualityCarLod", QualityCarLod },
			{ "QualityVSyncCount", QualityVSyncCount },
			
			// Slot data
			{ "SlotsTotal", SlotsTotal },
			{ "SlotsFree", SlotsFree },
		};
		HutchAnalytics.LogUserUpdate(userUpdate, HutchAnalytics.EAnalyticsProvider.k_eNone);
	}

	/// <summary>
	/// Builds the race-complete dictionary used both by OnRaceComplete and by
	/// StoreRaceCrashPayload, so a finished race and a crashed race report the same keys. When
	/// StoreRaceCrashPayload calls it at race start, result fields such as Time, RaceWon and
	/// EndCondition reflect the state before the finish.
	/// </summary>
	private static Dictionary<string, string> MakeRaceCompletePayload()
	{
		var raceComplete = new Dictionary<string, string>()
		{
			{ "SkillThisRace", SkillThisRace },
			{ "SkillPercent", SkillPercent },
			{ "SkillBefore", SkillBefore },
			{ "SkillAfter", SkillAfter },
			{ "GlobalSkillBefore", GlobalSkillBefore },
			{ "GlobalSkillAfter", GlobalSkillAfter },
			{ "RankRational", RankRational },
			{ "PerfectCornersRatio", PerfectCornersRatio },
			{ "PerfectEntriesRatio", PerfectEntriesRatio },
			{ "PerfectDriftsRatio", PerfectDriftsRatio },
			{ "PerfectExitsRatio", PerfectExitsRatio },
			{ "TrackID", TrackID },
			{ "RaceWon", RaceWon },
			{ "Upgrades", Upgrades },
			{ "AverageBet", AverageBet },
			{ "Bet", Bet },
			{ "RacesCompleted", RacesCompleted },
			{ "RacesCompletedTrackAndClass", RacesCompletedTrackAndClass },
			{ "Time", Time },
			{ "PredictedTime", PredictedTime },
			{ "RivalTime", RivalTime },
			{ "PerfectTime", PerfectTime },
			{ "TimeDiffPerfect", TimeDiffPerfect },
			{ "TimeDiffRival", TimeDiffRival },
			{ "Car", Car },
			{ "Car.Rival", CarRival },
			{ "CarClass", CarClass },
			{ "Rarity", Rarity },
			{ "Variant", Variant },
			{ "OpponentType", OpponentType },
			{ "OpponentRankRational", OpponentRankRational },
			{ "EdgeRival.Pips", EdgeRivalPips },
			{ "EdgePlayer.Pips", EdgePlayerPips },
			{ "RematchCount", RematchCount },
			{ "Pot", Pot },
			{ "ResultStreakPrevious", ResultStreakPrevious },
			{ "FrameRateAverage", FrameRateAverage },
			{ "FrameRateMin", FrameRateMin },
			{ "FrameRateMax", FrameRateMax },
			{ "EventID", EventID },
			{ "StartReaction", StartReaction },
			{ "StartReactionDiff", StartReactionDiff },
			{ "TimeDiffRivalFine", TimeDiffRivalFine },
			{ "TimeDiffSessionRating", TimeDiffSessionRating },
			{ "TimeDiffRivalSessionRating2", TimeDiffRivalSessionRating2 },
			{ "TimeDiffPredicted", TimeDiffPredicted },
			{ "EdgePlayer", EdgePlayer },
			{ "EdgeRival", EdgeRival },
			{ "RivalTimeDiffDesired", RivalTimeDiffDesired },
			{ "EndCondition", EndCondition },
			{ "Role", NetworkRole },
			{ "AIAdditionalTime", AIAdditionalTime },
			{ "GoldBalance", GoldBalance },
			{ "CashBalance", CashBalance },
			{ "Rarity.Rival", RaceInfo.OpponentCarRarity},
		};
		return raceComplete;
	}
	
	/// <summary>
	/// Awake subscribes this method to SelreMex.IncentivePerformed, so its parameter list must keep
	/// matching that event. RankRational is read when the reward arrives.
	/// </summary>
	public static void OnAdWatch2Earn(string sReward, int nQuantity)
	{
		Send("Ad.Watch2Earn",
			"RewardType", sReward,
			"RewardValue", nQuantity,
			"RankRational", RankRational);
	}
	
	/// <summary>
	/// Logs directly instead of through Send so that the whole set travels as one comma-joined Ids
	/// value. An empty set produces an empty string.
	/// </summary>
	public static void OnAllLocalUserIds(HashSet<string> ids)
	{
		// This is predominantly intended for iOS players who move device and find they're logged in
		// as the wrong ID for the device, or just want to interrogate available IDs.
		HutchAnalytics.LogWithPayload("Flow.AllLocalUserIds", new Dictionary<string, string>{ {"Ids", string.Join(",", ids.ToArray())} },
			HutchAnalytics.EAnalyticsProvider.k_eNone);
	}
	
	/// <summary>
	/// One of several FirstAfterExchange and FirstAfterPurchase events that share the ItemType and
	/// Item keys. Here Item is the bet amount, and the exchanged gold and cash come from the
	/// caller.
	/// </summary>
	public static void OnBetAfterExchange(int amount, long goldExchanged, long cashExchanged)
	{
		Send("FirstAfterExchange",
			"ItemType", "Bet",
			"Item", amount,
			"GoldExchanged", goldExchanged,
			"CashExchanged", cashExchanged);
	}
	
	/// <summary>
	/// ConnectionType is read at call time, so it shows the network the player was on when the bet
	/// was chosen.
	/// </summary>
	public static void OnBetChosen(int betSelected, string eventName)
	{
		Send("BetChosen",
			"Bet", betSelected,
			"EventName", eventName,
			"ConnectionType", ConnectionType);
	}
	
	/// <summary>
	/// Adds PH to the bet sequence for a local hold or RH for a rival hold, with a dot separator
	/// after the first code.
	/// </summary>
	public static void OnBetHold(bool local)
	{
		m_betSequence += m_betSeqPrefix + (local? "PH" : "RH");
		m_betSeqPrefix = ".";
	}
	
	/// <summary>
	/// Adds PM to the bet sequence for a local match or RM for a rival match, with the same
	/// separator handling as OnBetHold.
	/// </summary>
	public static void OnBetMatch(bool local)
	{
		m_betSequence += m_betSeqPrefix + (local? "PM" : "RM");
		m_betSeqPrefix = ".";
	}
	
	/// <summary>
	/// Counts the raise. On the first raise since OnRematchRequest, it also records whether the
	/// local player raised. It then adds PR for a local raise or RR for a rival raise to the
	/// sequence.
	/// </summary>
	public static void OnBetRaise(bool local)
	{
		m_rematchRaises++;
		if (m_rematchRaises == 1)
			m_isRaiseInitiatorLocal = local;
		m_betSequence += m_betSeqPrefix + (local? "PR" : "RR");
		m_betSeqPrefix = ".";
	}
	
	/// <summary>
	/// FirstAfterPurchase variant for blueprints. Item is the car id, and the IAP cost and size are
	/// passed through unchanged.
	/// </summary>
	public static void OnBlueprintPurchaseAfterIAP(string carId, string iapCost, int iapSize)
	{
		Send("FirstAfterPurchase",
			"ItemType", "Blueprint",
			"Item", carId,
			"IAPcost", iapCost,
			"IAPsize", iapSize );
	}
	/// <summary>
	/// Sends the same keys as OnBlueprintBuyStart under the Complete event name.
	/// </summary>
	public static void OnBlueprintBuyComplete(
		string carClass,
		string carId,
		int percentageOwned,
		int blueprintsTotal,
		int blueprintsRemaining,
		int blueprintsCost,
		int blueprintSlotCost,
		int blueprintsTotalCost)
	{
		Send("BlueprintBuy.Complete",
			"CarClass", carClass,
			"CarID", carId,
			"PercentOwned", percentageOwned,
			"BlueprintsTotal", blueprintsTotal,
			"BlueprintsRemaining", blueprintsRemaining,
			"BlueprintsCost", blueprintsCost,
			"BlueprintSlotCost", blueprintSlotCost,	// Can be -1 if slot didn't exist
			"BlueprintTotalCost", blueprintsTotalCost);
	}
	
	/// <summary>
	/// Blueprint purchase start. The cost fields come from the caller, and the slot cost may be -1,
	/// as the comment inside notes.
	/// </summary>
	public static void OnBlueprintBuyStart(
		string carClass,
		string carId,
		int percentageOwned,
		int blueprintsTotal,
		int blueprintsRemaining,
		int blueprintsCost,
		int blueprintSlotCost,
		int blueprintsTotalCost)
	{
		Send("BlueprintBuy.Start",
			"CarClass", carClass,
			"CarID", carId,
			"PercentOwned", percentageOwned,
			"BlueprintsTotal", blueprintsTotal,
			"BlueprintsRemaining", blueprintsRemaining,
			"BlueprintsCost", blueprintsCost,
			"BlueprintSlotCost", blueprintSlotCost,	// Can be -1 if slot didn't exist
			"BlueprintTotalCost", blueprintsTotalCost);
	}
	
	/// <summary>
	/// Logs a blueprint won for the given car.
	/// </summary>
	public static void OnBlueprintWin(string carId)
	{
		Send("BlueprintWin", "CarID", carId);
	}
	
	/// <summary>
	/// Logs completion of a blueprint win for the given car.
	/// </summary>
	public static void OnBlueprintWinComplete(string carId)
	{
		Send("BlueprintWin.Complete", "CarID", carId);
	}
	
	public static void OnBootLogosShown()
	{
		Send("Flow.Logos");
	}
		
	/// <summary>
	/// Here Item is a MakeCarStatus string for the bought car. For example, a car with one pack
	/// fitted gives class.pro.no.name.
	/// </summary>
	public static void OnCarPurchaseAfterIAP(CarInventoryInstance carInstance, string iapCost, int iapSize)
	{
		Send("FirstAfterPurchase",
			"ItemType", "Car",
			"Item", MakeCarStatus(carInstance),
			"IAPcost", iapCost,
			"IAPsize", iapSize );
	}
	/// <summary>
	/// When installs is true, PurchaseType is sent as Installments; otherwise it is sent as Normal.
	/// </summary>
	public static void OnCarPurchaseComplete(string clss, string id, string rare, string price, bool installs=false)
	{
		Send("CarPurchase.Complete",
			"CarClass", clss,
			"CarID", id,
			"Rarity", rare,
			"Price", price,
			"PurchaseType", installs? "Installments" : "Normal",
			"RankRational", RankRational);
	}
	
	/// <summary>
	/// nPercOwned defaults to 0 when the caller does not pass it.
	/// </summary>
	public static void OnCarPurchaseReserve(string clss, string id, string rare, string price, int nPercOwned = 0)
	{
		Send("CarPurchase.Reserve",
			"CarClass", clss,
			"CarID", id,
			"Rarity", rare,
			"Price", price,
			"PercentageOwned", nPercOwned,
			"RankRational", RankRational);
	}
	
	public static void OnCarPurchaseStart(string clss, string id, string rare, string price, string afford)
	{
		Send("CarPurchase.Start",
			"CarClass", clss,
			"CarID", id,
			"Rarity", rare,
			"Price", price,
			"Affordable", afford,
			"RankRational", RankRational);
	}
	
	/// <summary>
	/// The car is described with MakeCarStatus. The slot counts are read from the profile at call
	/// time, so whether they still include the sold car depends on when the caller removes it.
	/// </summary>
	public static void OnCarSellComplete(Car car, string clss, string rare, string value)
	{
		Send("Car.Sell.Complete",
			"CarClass", clss,
			"Car", MakeCarStatus(car.CarInstance),
			"Rarity", rare,
			"Value", value,
			"SlotsTotal", SlotsTotal,
			"SlotsFree", SlotsFree,
			"RankRational", RankRational);
	}
	
	public static void OnCarSellStart(Car car, string clss, string rare, string value)
	{
		Send("Car.Sell.Start",
			"CarClass", clss,
			"Car", MakeCarStatus(car.CarInstance),
			"Rarity", rare,
			"Value", value,
			"SlotsTotal", SlotsTotal,
			"SlotsFree", SlotsFree,
			"RankRational", RankRational);
	}
	
	/// <summary>
	/// The flag is stored before sending, so this event and the later Connection.Up both report the
	/// same backgrounded state. OnlineInitialised appears only on the Down event.
	/// </summary>
	public static void OnConnectionDown(int timeShown, bool wasAppBackgrounded)
	{
		m_appWasBackgrounded = wasAppBackgrounded;
		Send("Connection.Down",
			"TimeShown", timeShown,
			"ConnectionType", ConnectionType,
			"GameSparksRT", GameSparksRT,
			"GameSparksNRT", GameSparksNRT,
			"NetworkClockStatus", NetworkClockStatus,
			"Backgrounded", m_appWasBackgrounded,
			"OnlineInitialised", Boot.OnlineInitialised);
	}
	
	public static void OnConnectionUp(int timeShown)
	{
		Send("Connection.Up",
			"TimeShown", timeShown,
			"ConnectionType", ConnectionType,
			"GameSparksRT", GameSparksRT,
			"GameSparksNRT", GameSparksNRT,
			"NetworkClockStatus", NetworkClockStatus,
			"Backgrounded", m_appWasBackgrounded);
		// Cleared after sending, so a later Connection.Up without a new Connection.Down reports
		// false.
		m_appWasBackgrounded = false;
	}
	
	/// <summary>
	/// Awake calls this when the open marker is still set from the last run. CrashType reads that
	/// marker's text before Awake overwrites it, and the persistent crash counter goes up by one.
	/// </summary>
	public static void OnCrashed()
	{
		Send("Crashed", "CrashType", CrashType);
		// No Save call here. When this is called from Awake, the PlayerPrefs.Save at the end of
		// Awake writes the new count.
		PlayerPrefs.SetInt(k_sCrashCountKey, PlayerPrefs.GetInt(k_sCrashCountKey, 0) + 1);
	}

	public static void OnCurrencyCapReached()
	{
		Send("OnCurrencyCapReached",
			"RankRational", RankRational);
	}
	
	/// <summary>
	/// The balances are read at call time, after the conversion, while the exchanged amounts come
	/// from the caller.
	/// </summary>
	public static void OnCurrencyConversionComplete(long goldExchanged, long cashExchanged)
	{
		Send("Conversion.Complete",
			"GoldExchanged", goldExchanged,
			"GoldBalance", GoldBalance,
			"CashExchanged", cashExchanged,
			"CashBalance", CashBalance,
			"RankRational", RankRational);
	}
	
	/// <summary>
	/// Logs that a conversion amount was set, with no payload.
	/// </summary>
	public static void OnCurrencyConversionSet()
	{
		Send("Conversion.Set");
	}
	
	/// <summary>
	/// Balances before the conversion, for comparison with Conversion.Complete.
	/// </summary>
	public static void OnCurrencyConversionStart()
	{
		Send("Conversion.Start",
			"RankRational", RankRational,
			"GoldBalance", GoldBalance,
			"CashBalance", CashBalance
			);
	}
	
	/// <summary>
	/// Logs a dealer view with the player's current rational rank.
	/// </summary>
	public static void OnDealerView()
	{
		Send("DealerView", "RankRational", RankRational);
	}
	
	/// <summary>
	/// Records that the player entered the given event.
	/// </summary>
	public static void OnEnterEvent(string eventId)
	{
		Send("EnterEvent",
			"EventID", eventId);
	}
	
	/// <summary>
	/// Adds connection, realtime, non-realtime and server clock status to the displayed message,
	/// the same diagnostic set used by OnServerErrorReceived.
	/// </summary>
	public static void OnErrorMessageDisplayed(string message)
	{
		Send("Message.Error",
			"Message", message,
			"ConnectionType", ConnectionType,
			"GameSparksRT", GameSparksRT,
			"GameSparksNRT", GameSparksNRT,
			"NetworkClockStatus", NetworkClockStatus);
	}
	
	/// <summary>
	/// The payload carries the prize number and the prize list as the caller formatted them.
	/// </summary>
	public static void OnEventPrizeScreen(int prizeNumber, string eventName, string prizeList)
	{
		Send("Flow.PrizeAwardScreen", "PrizeNumber", prizeNumber, "Prizes", prizeList);
	}
	
	/// <summary>
	/// Here Item is the amount of gold exchanged.
	/// </summary>
	public static void OnExchangeAfterIAP(long goldExchanged, string iapCost, int iapSize)
	{
		Send("FirstAfterPurchase",
			"ItemType", "Exchange",
			"Item", goldExchanged,
			"IAPcost", iapCost,
			"IAPsize", iapSize );
	}
	
	/// <summary>
	/// Here Item is the car status string followed by the upcoming service number. For example, a
	/// car with two services done gives status.3.
	/// </summary>
	public static void OnExpediteServiceAfterIAP(CarInventoryInstance carInstance, string iapCost, int iapSize)
	{
		Send("FirstAfterPurchase",
			"ItemType", "ExpediteService",
			"Item", String.Format("{0}.{1}", MakeCarStatus(carInstance), ServiceNumber),
			"IAPcost", iapCost,
			"IAPsize", iapSize);
	}
	
	/// <summary>
	/// UpgradeType comes from MakeCarUpgradeType. For example, pack 1, stage 2, level 1 gives
	/// Pro-type-2.1, where type is the enum name. The active car's class and id are read at call
	/// time.
	/// </summary>
	public static void OnExpediteUpgrade(eUpgradeType type, int pack, int stage, int lvl, int cost) 
	{
		Send("ExpediteUpgrade",
			"UpgradeType", MakeCarUpgradeType(type, pack, stage, lvl),
			"RankRational", RankRational,
			"CarClass", CarClass,
			"CarID", CarID);
	}
	
	/// <summary>
	/// Uses the same upgrade type string as OnExpediteUpgrade, sent as Item under
	/// FirstAfterPurchase.
	/// </summary>
	public static void OnExpediteUpgradeAfterIAP(eUpgradeType type, int pack, int stage, int lvl, string iapCost, int iapSize) 
	{
		Send("FirstAfterPurchase",
			"ItemType", "ExpediteUpgrade",
			"Item", MakeCarUpgradeType(type, pack, stage, lvl),
			"IAPcost", iapCost,
			"IAPsize", iapSize);
	}
	
	/// <summary>
	/// Success is sent as the bool's ToString text, True or False.
	/// </summary>
	public static void OnFacebookLogin(bool success)
	{
		Send("Facebook.Login",
			"Success", success);
	}
	
	public static void OnFacebookLogout()
	{
		Send("Facebook.Logout");
	}
	
	/// <summary>
	/// Reads the FTUE corner fields, the drift zone score and the frame-rate statistics, then
	/// increments FTUECornerNumber. The event therefore carries the number from before the
	/// increment, and the next corner gets the next number.
	/// </summary>
	public static void OnFTUECorner()
	{
		Send("FTUE.Corner",
			"Number", Number,
			"Score", Score,
			"HandBrakeUsed", HandBrakeUsed,
			"EntryAngle", EntryAngle,
			"EntryAngleType", EntryAngleType,
			"GoodCorners", GoodCorners,
			"FrameRateAverage", FrameRateAverage,
			"FrameRateMin", FrameRateMin,
			"FrameRateMax", FrameRateMax,
			"ThrottleTapCount", ThrottleTapCount
			);
		FTUECornerNumber++;
	}
	
	/// <summary>
	/// Records which car variant was picked during the FTUE.
	/// </summary>
	public static void OnFTUECarChosen(string variant)
	{
		Send("FTUE.CarChosen",
			"CarVariant", variant
			);
	}
	
	/// <summary>
	/// Logs an FTUE message text.
	/// </summary>
	public static void OnFTUEMessage(string msg)
	{
		Send("FTUE.Message", "Message", msg);
	}
	
	/// <summary>
	/// The drift threshold goes through Send, so it is formatted with ToString in the current
	/// culture.
	/// </summary>
	public static void OnFTUEThresholds(float drift)
	{
		Send("FTUE.Thresholds", "DriftThreshold", drift);
	}
	
	/// <summary>
	/// Every prize field is converted to text by Send, and a null field becomes an empty string.
	/// The balances and rank are read after the prize has been created.
	/// </summary>
	public static void OnGacha(BankBoxPrize prize)
	{
		Send("Gacha", 
			"GachaType", prize.BoxType, 
			"PrizeType", prize.PrizeType, 
			"PrizeValue",  prize.PrizeValue, 
			"PrizeValue2", prize.PrizeValue2, 
			"PrizeValue3", prize.PrizeValue3, 
			"PrizeValue4", prize.PrizeValue4, 
			"PrizeValue5", prize.PrizeValue5, 
			"PrizeValue6", prize.PrizeValue6, 
			"PrizeExpiry", prize.PrizeExpiry, 
			"Weight", prize.Weight, 
			"GoldBalance", GoldBalance,
		    "CashBalance", CashBalance,
			"RankRational", RankRational);
	}
	
	/// <summary>
	/// Logs that the sign-in reported as complete has finished.
	/// </summary>
	public static void OnGSLoginComplete()
	{
		Send("Flow.SignInGameSparks");
	}
	
	/// <summary>
	/// Logs the failed sign-in along with the reason given by the caller.
	/// </summary>
	public static void OnGSLoginFailed(string reason)
	{
		Send("Flow.SignInGameSparksFailed",
			"Reason", reason);
	}
	
	/// <summary>
	/// Prize type and amount arrive already formatted as strings.
	/// </summary>
	public static void OnHourlyBonusCollect(string pType, string pAmount)
	{
		Send("HourlyBonusCollect", "PrizeType", pType, "PrizeAmount", pAmount);
	}
	
	/// <summary>
	/// Logs the location where ZalnoviaTV was opened.
	/// </summary>
	public static void OnZalnoviaTV(string location)
	{
		Send("ZalnoviaTV", "Location", location);
	}
	
	/// <summary>
	/// Sends the same device quality set as DoUserUpdate, plus balances and rank, when the IAP
	/// manager starts.
	/// </summary>
	public static void OnIAPManagerStart()
	{
		Send("Flow.IAP",
			// Device quality data:
			"DeviceBits", DeviceBits,
			"DeviceBoard", DeviceBoard,
			"DeviceCpuCount", DeviceCpuCount,
			"DeviceCpuFrequency", DeviceCpuFrequency,
			"DeviceGpuMemory", DeviceGpuMemory,
			"DeviceGpuModel", DeviceGpuModel,
			"DeviceGpuShaderLevel", DeviceGpuShaderLevel,
			"DeviceGpuVendor", DeviceGpuVendor,
			"DeviceManufacturer", DeviceManufacturer,
			"DeviceMemory", DeviceMemory,
			"DeviceModel", DeviceModel,
			"DeviceOsVersion", DeviceOsVersion,
			"DeviceScreenDpi", DeviceScreenDpi,
			"DeviceScreenHeight", DeviceScreenHeight,
			"DeviceScreenWidth", DeviceScreenWidth,
			"DeviceSoc", DeviceSoc,
			"QualityScreenScale", QualityScreenScale,
			"QualityShaderLod", QualityShaderLod,
			"QualityEnvLod", QualityEnvLod,
			"QualityCarLod", QualityCarLod,
			"QualityVSyncCount", QualityVSyncCount,
			"GoldBalance", GoldBalance,
			"CashBalance", CashBalance,
			"RankRational", RankRational);
			
	}
	
	/// <summary>
	/// Logs the location where KTPlay was opened.
	/// </summary>
	public static void OnKTPlay(string location)
	{
		Send("KTPlay", "Location", location);
	}
	
	/// <summary>
	/// IsHost and BotRace are sent as True or False from the NetworkManager queries at call time.
	/// </summary>
	public static void OnMatchmakingResult(string result)
	{
		Send("Flow.MatchmakingEnd",
			"Type", result,
			"IsHost", IsHost,
			"BotRace", BotRace);
	}
	
	/// <summary>
	/// Records whether the name was entered automatically.
	/// </summary>
	public static void OnNameEntry(bool auto)
	{
		Send("Flow.NameEntry",
			"Auto", auto);
	}
	
	/// <summary>
	/// Starts counting for a new match. The rematch count goes back to 0, so the next OnRaceStart
	/// sends no Rematch event.
	/// </summary>
	public static void OnNewMatchBet()
	{
		m_rematchCount = 0;
	}
	
	/// <summary>
	/// Reports the pack fitted to the active car through PackType, for example Base, Pro or Tuning.
	/// </summary>
	public static void OnPackFit()
	{
		Send("Pack.Fit",
			"RankRational", RankRational,
			"CarClass", CarClass,
			"CarID", CarID,
			"PackType", PackType);
	}
	
	/// <summary>
	/// This overload sends only TuneType: Power when tuneType is 3 and Handling for any other
	/// value.
	/// </summary>
	public static void OnPackFit(int tuneType)
	{
		Send("Pack.Fit",
			// Not attempting to handle this generically; this will be a temporary metric for testing purposes after short testflight
			"TuneType", tuneType != 3? "Handling" : "Power");
	}
	
	/// <summary>
	/// CollectMethod is UIPress when the player collected the prize and AutoEventExpired otherwise.
	/// The awarded amounts come from the prize data, and the balances are read after the award.
	/// </summary>
	public static void OnProgressPrizeCollect(string type, string target, EventPrizeManager.PrizeAnalyticsData data, string eventID, bool collectedByUser)
	{
		Send("ProgressPrizeCollect",
			"GoalType", type,
			"GoalValue", target,
			"EventID", eventID,
			"GoldAwarded", data.GoldAwarded,
			"GoldBalance", GoldBalance,
			"CashAwarded", data.CashAwarded,
			"CashBalance", CashBalance,
			"XPAwarded", data.XpAwarded,
			"CarPartsAwarded", data.CarPartsAwarded,
			"GachaAwarded", data.GachaAwarded,
			"CollectMethod", collectedByUser ? "UIPress" : "AutoEventExpired",
			"RankRational", RankRational);
	}
	
	/// <summary>
	/// Logs how long the race button took to appear.
	/// </summary>
	public static void OnRaceButtonShown(float time)
	{
		Send("Flow.RaceButton",
			"Time", time);
	}
	
	/// <summary>
	/// Sends the finished race payload. FinishPosted is set to True, the opponent data status is
	/// added, and the visual finish delta is given to three decimals. The stored crash copy is then
	/// deleted, so the next Awake does not resend this race as crashed.
	/// </summary>
	public static void OnRaceComplete(CarController opponentCar, float visualDelta)
	{
		var raceComplete = MakeRaceCompletePayload();
		raceComplete.Add("FinishPosted", "True");
		raceComplete.Add("OpponentStatus", OpponentStatus(opponentCar));
		raceComplete.Add("VisualDelta",InvariantFormat("{0:F3}", visualDelta));
		HutchAnalytics.LogWithPayload("Race.Complete", raceComplete, HutchAnalytics.EAnalyticsProvider.k_eNone);

		PlayerPrefs.DeleteKey(k_sRaceCrashPayloadKey);
	}

	/// <summary>
	/// Called at race start. It snapshots skill and streak for the Before fields, clears the start
	/// reaction times, sends a pending Rematch event, sends Race.Start, and finally stores a crash
	/// copy of the race payload.
	/// </summary>
	public static void OnRaceStart()
	{
		m_preRaceSkill = SimpleSingleton<SessionManager>.Instance.TrackAndClassSkill;
		m_preRaceGlobalSkill = SimpleSingleton<SessionManager>.Instance.GlobalSkill;
		m_preRaceStreak = RaceInfo.CurrentStreak;
		m_localRaceStartTime = m_rivalRaceStartTime = 0.0f;
		
		// A count above zero means OnRematchRequest ran since the last OnNewMatchBet, so the
		// Rematch event reports the raises and bet sequence of the negotiation that led to this
		// race.
		if (m_rematchCount > 0)
			OnRematch();

		// TimeDiffRivalForecast is 0.00 against a bot. CurrencyHeld and CashBalance are both the
		// current cash.
		Send("Race.Start",
			"Bet", Bet,
			"RankRational", RankRational,
			"CurrencyHeld", CashBalance,
			"LifeTimeWinnings", LifeTimeWinnings,
			"EdgePlayer", EdgePlayer,
			"TimeDiffRivalForecast", TimeDiffRivalForecast,
			"ResultStreakPrevious", ResultStreakPrevious,
			"OpponentType", OpponentType,
			"OpponentRankRational", OpponentRankRational,
			"EdgeRival.Pips", EdgeRivalPips,
			"EdgePlayer.Pips", EdgePlayerPips,
			"TrackID", TrackID,
			"ConnectionType", ConnectionType,
			"GoldBalance", GoldBalance,
			"CashBalance", CashBalance);

		// Stored after the snapshots are taken, so the crash copy carries this race's SkillBefore
		// and ResultStreakPrevious values, with EndCondition overwritten to Crashed.
		StoreRaceCrashPayload();
	}
	
	/// <summary>
	/// Reported as StartReaction and used in StartReactionDiff in the race-complete payload.
	/// </summary>
	public static void OnRaceStartReactionLocal(float fStartTime)
	{
		m_localRaceStartTime = fStartTime;
	}
	
	/// <summary>
	/// Only used as the subtrahend in StartReactionDiff.
	/// </summary>
	public static void OnRaceStartReactionRival(float fStartTime)
	{
		m_rivalRaceStartTime = fStartTime;
	}
	
	/// <summary>
	/// RacesSinceLastRankup uses the caller's count, and any negative count is shown as Unknown.
	/// </summary>
	public static void OnRankClaim(int numRacesSinceLastRankup)
	{
		Send("RankClaim",
			"RankRational", RankRational,
			"RacesCompleteToDate", RacesCompleted,
			"RacesSinceLastRankup", GetNumRacesSinceLastRankupString(numRacesSinceLastRankup));
	}
	
	/// <summary>
	/// Unlike OnRankClaim, this reads the races since the last rank-up from the profile at call
	/// time.
	/// </summary>
	public static void OnRankObjective(int objectivesCompleted, eRankObjectiveType type)
	{
		Send("RankObjective",
			"RankRational", RankRational,
			"RacesCompleteToDate", RacesCompleted,
			"Objectives", InvariantFormat("{0}", objectivesCompleted),
			"ObjectiveType", type.ToString(),
			"RacesSinceLastRankup", RacesSinceLastRankup);
	}
	
	/// <summary>
	/// The awarded amounts come from the prize data, and the achieved rank comes from the caller.
	/// </summary>
	public static void OnRankPrizeCollect(string eID, string rank, EventPrizeManager.PrizeAnalyticsData data)
	{
		Send("RankPrizeCollect",
			"RankAchieved", rank,
			"RankRational", RankRational,
			"EventID", eID,
			"GoldAwarded", data.GoldAwarded,
			"CashAwarded", data.CashAwarded,
			"XPAwarded", data.XpAwarded,
			"CarPartsAwarded", data.CarPartsAwarded,
			"GachaAwarded", data.GachaAwarded);
	}
	
	/// <summary>
	/// Called from OnRaceStart when a rematch is pending. It reports the rematch count, the raise
	/// count, the initiator, the bet sequence, opponent details and the rival's id.
	/// </summary>
	public static void OnRematch()
	{
		Send("Rematch",
			"RematchCount", RematchCount,
			"RaiseCount", RaiseCount,
			"RaiseInitiator", RaiseInitiator,
			"RaiseSequence", RaiseSequence,
			"OpponentType", OpponentType,
			"OpponentRankRational", OpponentRankRational,
			"EdgeRival.Pips", EdgeRivalPips,
			"EdgePlayer.Pips", EdgePlayerPips,
			"RivalID", RivalID);
	}
	
	/// <summary>
	/// Starts a new negotiation round. It counts the rematch and clears the raises and bet
	/// sequence, so the next Rematch event only covers actions after this call.
	/// </summary>
	public static void OnRematchRequest()
	{
		m_rematchCount++;
		m_rematchRaises = 0;
		m_betSequence = string.Empty;
		m_betSeqPrefix = string.Empty;
	}
	
	/// <summary>
	/// The car and service number are read from the active car at call time.
	/// </summary>
	public static void OnRestore(int cost)
	{
		Send("Restore",
			"Cost", cost,
			"Car", Car,
			"ServiceNumber", ServiceNumber);
	}
	
	/// <summary>
	/// Logs the error text that caused a fallback to the hub.
	/// </summary>
	public static void OnReturnedToHub(string error)
	{
		Send("Flow.HubFallback", "Error", error);
	}
	
	/// <summary>
	/// Here Item uses the same car status and service number format as OnExpediteServiceAfterIAP.
	/// </summary>
	public static void OnServiceAfterExchange(CarInventoryInstance carInstance, long goldExchanged, long cashExchanged)
	{
		Send("FirstAfterExchange",
			"ItemType", "Service",
			"Item", String.Format("{0}.{1}", MakeCarStatus(carInstance), ServiceNumber),
			"GoldExchanged", goldExchanged,
			"CashExchanged", cashExchanged);
	}
	
	/// <summary>
	/// Sends the failing request name and message together with connection and clock diagnostics.
	/// </summary>
	public static void OnServerErrorReceived(string request, string message)
	{
		Send("Server.Error",
			"Message", message,
			"Request", request,
			"ConnectionType", ConnectionType,
			"GameSparksRT", GameSparksRT,
			"GameSparksNRT", GameSparksNRT,
			"NetworkClockStatus", NetworkClockStatus);
	}
	
	/// <summary>
	/// Affordability is cash divided by the current service cost to two decimals. For example, 1500
	/// cash against a cost of 1000 gives 1.50.
	/// </summary>
	public static void OnServiceNeeded()
	{
		Send("Service.Needed",
			"Class", CarClass,
			"Car", Car,
			"ServiceNumber", ServiceNumber,
			"CashBalance", CashBalance,
			"ServiceCost", ServiceCost,
			"Affordability", ServiceAffordability);
	}
	/// <summary>
	/// The actual cost is passed in and may differ from the ServiceCost sent in Service.Needed.
	/// </summary>
	public static void OnServiceStarted(int nActualCost)
	{
		Send("Service.Started",
			"ServiceCost", nActualCost,
			"Class", CarClass,
			"Car", Car,
			"ServiceNumber", ServiceNumber);
	}
	
	/// <summary>
	/// Sends the server clock status and Unix time next to the local Unix time, so the two clocks
	/// can be compared when the session ids differ.
	/// </summary>
	public static void OnSessionIdMismatch(int local, int remote)
	{
		Send("SessionIdMismatch",
			"LocalSessionId", local,
			"RemoteSessionId", remote,
			"NetworkClockStatus", NetworkClockStatus,
			"NetworkClockTime", NetworkClockTime,
			"LocalClockTime", LocalClockTime);
	}
	
	/// <summary>
	/// Resets the count reported as EdgePlayer.Pips.
	/// </summary>
	public static void OnSessionInvalidate()
	{
		m_playerFittedUpgradesThisSession = 0;
	}
	
	/// <summary>
	/// Here Item is the slot cost as text.
	/// </summary>
	public static void OnSlotPurchaseAfterIAP(int cost, string iapCost, int iapSize)
	{
		Send("FirstAfterPurchase",
			"ItemType", "Slot",
			"Item", cost.ToString(),
			"IAPcost", iapCost,
			"IAPsize", iapSize );
	}
	
	/// <summary>
	/// Slot counts are read after the purchase.
	/// </summary>
	public static void OnSlotPurchaseComplete(int cost)
	{
		Send("Slot.Buy.Complete",
			"Cost", cost.ToString(),
			"SlotsTotal", SlotsTotal,
			"SlotsFree", SlotsFree,
			"RankRational", RankRational);
	}
	
	/// <summary>
	/// Slot counts are read before the purchase.
	/// </summary>
	public static void OnSlotPurchaseStart(int cost)
	{
		Send("Slot.Buy.Start",
			"Cost", cost.ToString(),
			"SlotsTotal", SlotsTotal,
			"SlotsFree", SlotsFree,
			"RankRational", RankRational);
	}
	
	/// <summary>
	/// TrackRating is sent unformatted, so Send converts it with ToString in the current culture.
	/// </summary>
	public static void OnStartMatchmaking(int bet, string eventName)
	{
		Send("Flow.MatchmakingStart",
			"TrackRating", SimpleSingleton<SessionManager>.Instance.SessionRating,
			"Bet", bet,
			"EventName", eventName,
			"RankRational", RankRational);
	}
	
	/// <summary>
	/// Called from OnPurchaseComplete. ResultStreak gives the current streak as Win.N or Lost.N.
	/// </summary>
	public static void OnStorePurchaseComplete(string type, string amount, string id, string price)
	{
		Send("StorePurchase.Complete",
			"Type", type,
			"Amount", amount,
			"ID", id,
			"Price", price,
			"RankRational", RankRational,
			"GoldBalance", GoldBalance,
			"CashBalance", CashBalance,
			"ResultStreak", ResultStreak);
	}
	
	/// <summary>
	/// Called from OnPurchaseStart, with the same fields as the Complete event.
	/// </summary>
	public static void OnStorePurchaseStart(string type, string amount, string id, string price)
	{
		Send("StorePurchase.Start",
			"Type", type,
			"Amount", amount,
			"ID", id,
			"Price", price,
			"RankRational", RankRational,
			"GoldBalance", GoldBalance,
			"CashBalance", CashBalance,
			"ResultStreak", ResultStreak);
	}
	
	// Sent it if we switch to preview backends - needed because preview can talk to server backend
	public static void OnSwitchedToPreviewServers()
	{
		// Logs the switch to preview servers with no payload.
		Send ("Flow.SwitchedToPreviewServers");
	}

	/// <summary>
	/// There is no Item key here, unlike the other FirstAfterPurchase events.
	/// </summary>
	public static void OnTeamCreateAfterIAP(string iapCost, int iapSize)
	{
		Send("FirstAfterPurchase",
			"ItemType", "TeamCreation",
			"IAPcost", iapCost,
			"IAPsize", iapSize );
	}

	/// <summary>
	/// Sends the created team's name.
	/// </summary>
	public static void OnTeamCreateComplete(Team team)
	{
		Send("Team.Create.Complete",
			"RankRational", RankRational,
			"TeamName", team.Name );
	}
	
	/// <summary>
	/// Logs the start of team creation with the player's rational rank.
	/// </summary>
	public static void OnTeamCreateStart()
	{
		Send("Team.Create.Start",
			"RankRational", RankRational );
	}
		
	/// <summary>
	/// The average rank is sent with two invariant decimals, and the counts are sent as plain
	/// integers.
	/// </summary>
	public static void OnTeamIntraBoard(int memberCount, int myPosition, float averageRank)
	{
		Send("TeamIntraBoard",
			"RankRational", RankRational,
			"Members", memberCount.ToString(),
			"RankIntra", myPosition.ToString(),
			"RankTeamAverage", InvariantFormat("{0:F2}", averageRank));
	}
	
	/// <summary>
	/// TeamMemberCount is MemberCount minus one. For example, a team reporting 5 members is sent as
	/// 4.
	/// </summary>
	public static void OnTeamJoin(Team team)
	{
		Send("Team.Join",
			"RankRational", RankRational,
			"TeamName", team.Name,
			"TeamID", team.Id,
			"TeamMemberCount", team.MemberCount - 1 );
	}

	/// <summary>
	/// LastActive is the number of whole days since the kicked member's last post, rounded down, so
	/// 2.7 days gives 2. Their rational rank needs both rank and stage. Either value falls back to
	/// a fixed "not posted" text when the data is missing.
	/// </summary>
	public static void OnTeamKick(string userId, DateTime? lastPostTime, int? playerRank, int? playerStage)
	{
		string lastActive = "unknown, not posted this tournament";
		if(lastPostTime.HasValue)
		{
			lastActive = ((int)Math.Floor((DateTime.UtcNow - lastPostTime.Value).TotalDays)).ToString();
		}
		string rankRational = "unknown, not posted this tournament";
		if(playerRank.HasValue && playerStage.HasValue)
		{
			rankRational = InvariantFormat("{0:F2}",RationalRank(playerRank.Value, playerStage.Value));
		}
		Send("Team.Kick", 
			"RankRational", RankRational,
			"RankRational.Kicked", rankRational,
			"LastActive.Kicked", lastActive,
			"PlayerID.Kicked", userId);

	}

	/// <summary>
	/// TeamPosition comes from the team's IsAdmin flag, and LeaveReason separates a kick from
	/// leaving by choice.
	/// </summary>
	public static void OnTeamLeave(Team team, bool kicked)
	{
		Send("Team.Leave",
			"TeamPosition", team.IsAdmin ? "admin" : "member",
			"RankRational", RankRational,
			"TeamName", team.Name,
			"TeamID", team.Id,
			"TeamMemberCount", team.MemberCount - 1,
			"LeaveReason", kicked? "Kicked" : "Player" );
	}

	/// <summary>
	/// Logs the edited team message text.
	/// </summary>
	public static void OnTeamMessageEdit(string message)
	{
		Send("Team.MessageEdit",
			"Message", message,
			"RankRational", RankRational
			);
	}

	/// <summary>
	/// Sends the team's position on the teams board.
	/// </summary>
	public static void OnTeamsBoard(int teamPosition)
	{
		Send("TeamsBoard",
			"RankRational", RankRational,
			"RankInter", teamPosition);
	}

	/// <summary>
	/// Logs a tap on the teams map icon.
	/// </summary>
	public static void OnTeamsClickOnMapIcon()
	{
		Send("Teams.MapIcon");
	}

	/// <summary>
	/// An empty or null search term is logged as (blank).
	/// </summary>
	public static void OnTeamSearch(string searchTerm)
	{
		Send("Team.Search",
			"Search", !String.IsNullOrEmpty(searchTerm) ? searchTerm : "(blank)",
			"RankRational", RankRational);
	}

	public static void OnTeamsRequestMoreInfo()
	{
		// Logs a request for more information about teams.
		Send("Teams.MoreInfo");
	}
	
	/// <summary>
	/// Logs how long the title screen was shown.
	/// </summary>
	public static void OnTitleScreenWait(float time)
	{
		Send("Flow.Title",
			"Time", time);
	}
	
	/// <summary>
	/// Skill is this race's skill percent, or None when there is no finish time. The frame-rate
	/// figures cover the FPSLogger interval. Afterwards it also calls
	/// HutchAnalytics.LogTutorialComplete.
	/// </summary>
	public static void OnTutorialComplete()
	{
		// Not sure if ZalnoviaAnalytics provides anything unique, but we can call this too...
		Send("TutorialComplete",
			"Skill", SkillPercent,
			// Since we don't need to know skill at the millisecond of race completion, average lap skillgroup and any difference between it and race score skillgroup would be useful
			"Skillgroup", Skillgroup_Race,
			"Laps", Laps,
			"FrameRateAverage", FrameRateAverage,
			"FrameRateMin", FrameRateMin,
			"FrameRateMax", FrameRateMax);
		HutchAnalytics.LogTutorialComplete(HutchAnalytics.EAnalyticsProvider.k_eNone);
	}
	
	/// <summary>
	/// Lap skill and its band come from the current lap time against the predicted perfect hot lap.
	/// </summary>
	public static void OnTutorialLap()
	{
		Send("TutorialLap",
			"Skill", Skill_Lap,
			"Skillgroup", Skillgroup_Lap);
	}
	
	/// <summary>
	/// Resets the corner numbering, so FTUE.Corner events during this tutorial count from 0.
	/// </summary>
	public static void OnTutorialStart()
	{
		Send("TutorialStart");
		FTUECornerNumber = 0;
	}
	
	/// <summary>
	/// Sends the old and new dither values both signed and absolute, together with the unclamped
	/// error and unclamped time from the caller.
	/// </summary>
	public static void OnUpdateAIDitherTimePerLap(float oldAdditionalTime, float newAdditionalTime, float unclampedErrorPerLap, float unclampedAdditionalTime)
	{
		Send("AIDitherTimePerLap",
			"old", oldAdditionalTime,
			"new", newAdditionalTime,
			"absOld", Mathf.Abs(oldAdditionalTime),
			"absNew", Mathf.Abs(newAdditionalTime),
			"unclampedError", unclampedErrorPerLap,
		    "unclampedTime", unclampedAdditionalTime
			);
	}
	
	/// <summary>
	/// CurrencyHeld adds the cost back to the current cash, while CurrencyLeft is the current cash.
	/// For example, 900 cash after a cost of 100 is reported as 1000 held and 900 left.
	/// </summary>
	public static void OnUpgrade(eUpgradeType type, int pack, int stage, int lvl, int cost) 
	{
		Send("Upgrade",
			"CurrencyHeld", (ProfileManager.PlayerProfile.CurrentCash + cost).ToString(),
			"UpgradeType", MakeCarUpgradeType(type, pack, stage, lvl),
			"Cost", cost,
			"CurrencyLeft", CashBalance,
			"RankRational", RankRational,
			"CarClass", CarClass,
			"CarID", CarID);
	}
	
	/// <summary>
	/// Here Item is the MakeCarUpgradeType string for the upgrade that followed the exchange.
	/// </summary>
	public static void OnUpgradeAfterExchange(eUpgradeType type, int pack, int stage, int lvl, long goldExchanged, long cashExchanged)
	{
		Send("FirstAfterExchange",
			"ItemType", "Upgrade",
			"Item", MakeCarUpgradeType(type, pack, stage, lvl),
			"GoldExchanged", goldExchanged,
			"CashExchanged", cashExchanged );
	}
	
	/// <summary>
	/// SessionPercent is the session proportion times 100, rounded to the nearest integer, so 0.456
	/// gives 46. After sending, the fit is counted for EdgePlayer.Pips.
	/// </summary>
	public static void OnUpgradeFit(eUpgradeType type, int pack, int stage, int lvl) 
	{
		Send("Upgrade.Fit",
			"UpgradeType", MakeCarUpgradeType(type, pack, stage, lvl),
			"CarID", CarID,
			"CarClass", CarClass,
			"SessionPercent", InvariantFormat("{0}", Mathf.RoundToInt(SimpleSingleton<SessionManager>.Instance.CurrentSessionProportion() * 100)));
		m_playerFittedUpgradesThisSession++;
	}
	
	/// <summary>
	/// Sends the same keys as OnUpsellBuyStart under the Complete event name.
	/// </summary>
	public static void OnUpsellBuyComplete(string carId, string carClass, int cost)
	{
		Send("UpsellBuy.Complete",
			"CarID", carId,
			"CarClass", carClass,
			"Cost", cost);
	}
	
	/// <summary>
	/// Upsell purchase start with the car, its class and the cost.
	/// </summary>
	public static void OnUpsellBuyStart(string carId, string carClass, int cost)
	{
		Send("UpsellBuy.Start",
			"CarID", carId,
			"CarClass", carClass,
			"Cost", cost);
	}
	
	/// <summary>
	/// Logs the message text shown to the user.
	/// </summary>
	public static void OnUserMessageDisplayed(string message)
	{
		Send("Message.UserMessage",
			"Message", message);
	}
	
	/// <summary>
	/// Role is Host or Client. OpponentType here uses only the bot check, unlike the OpponentType
	/// property, which also checks the realtime connection.
	/// </summary>
	public static void OnVersusScreen()
	{
		Send("Flow.Versus",
			"Role", NetworkRole,
			"OpponentType", NetworkManager.IsOpponentBot()? "AI" : "Player" );
	}
	
	/// <summary>
	/// Logs which social service the game is waiting on.
	/// </summary>
	public static void OnWaitingForSocialSignIn(string service)
	{
		Send("Flow.SignInSocial",
			"Service", service);
	}
	
	//=============================================================================
	// INTERNALS
	//=============================================================================
	
	void Awake()
	{
		// Create the analytics backend
		HutchSingleton<HutchAnalytics>.Create();
		
		// Start an analytics session
		HutchAnalytics.StartSession();
		
		// Subscribes the static handlers to ad reward and store purchase events for the rest of
		// the app's lifetime.
		SelreMex.IncentivePerformed += OnAdWatch2Earn;
		
		// Watch for store requests
		HutchSingleton<ZalnoviaStore>.Get.PurchaseStart += OnPurchaseStart;
		HutchSingleton<ZalnoviaStore>.Get.PurchaseComplete += OnPurchaseComplete;
		
		// Extract time for analytics
		if (PlayerPrefs.HasKey (k_sInstallDateTimeKey))
		{
			// The install time is stored with DateTime.ToString in the current culture and read
			// back with TryParse.
			var dateString = PlayerPrefs.GetString (k_sInstallDateTimeKey, DateTime.UtcNow.ToString ());
			// If parsing fails, for example after a locale change, the install time restarts at
			// now and is rewritten. DaysSinceInstall then counts from 0 again.
			if (!DateTime.TryParse (dateString, out m_installDateTime))
			{
				m_installDateTime = DateTime.UtcNow;
				PlayerPrefs.SetString (k_sInstallDateTimeKey, m_installDateTime.ToString ());
			}
		}
		else
		{
			// First run: record now as the install time.
			m_installDateTime = DateTime.UtcNow;
			PlayerPrefs.SetString (k_sInstallDateTimeKey, m_installDateTime.ToString ());
		}
		
		// A leftover race payload means a race started but OnRaceComplete never ran. It is sent
		// now with FinishPosted False.
		if (PlayerPrefs.HasKey(k_sRaceCrashPayloadKey))
		{
			ProcessRaceCrashPayload();
		}
		
		// The open marker is only removed on pause, so finding it here means the previous run
		// ended while in the foreground. That run is reported as a crash.
		if (PlayerPrefs.HasKey(k_sAppOpenKey))
		{
			OnCrashed();
		}
		// The marker for this run is set only after the check. Save then persists it together with
		// any crash count or install time written above.
		PlayerPrefs.SetString(k_sAppOpenKey, "General");
		PlayerPrefs.Save();
	}
	
	void OnApplicationPause(bool bPaused)
	{
		// Pausing removes the marker and saves at once, so a kill while in the background is not
		// counted as a crash. Resuming sets the marker again.
		if (bPaused)
		{
			PlayerPrefs.DeleteKey(k_sAppOpenKey);
			PlayerPrefs.Save();
		}
		else
		{
			PlayerPrefs.SetString(k_sAppOpenKey, "General");
			PlayerPrefs.Save();
		}
	}

	// args are alternating names and values. Used as is to satisfy ZalnoviaAnalytics.
	private static void Send(string sEventName, params object[] args)
	{
		// Arguments are read in pairs, name then value. For example, Send(e, "A", 1, "B", null)
		// logs {A: "1", B: ""}. A trailing name without a value is dropped. Values are converted
		// with ToString in the current culture, and a repeated name makes Dictionary.Add throw.
		if (args.Length > 0)
		{
			var dict = new Dictionary<string, string>();
			string name = null;
			// Convert whatever to strings, assuming convertible params are convertible
			for (int i = 0; i < args.Length; ++i)
			{
				// While name is null, the next argument is treated as a name. A null name argument
				// becomes an empty string rather than null, so the pairs stay aligned.
				if (name == null)
					name = null == args[i]? string.Empty : args[i].ToString();
				else
				{
					string value = null == args[i]? string.Empty : args[i].ToString();
					dict.Add(name, value);
					name = null;
				}
			}
			
			// With no arguments at all, the event is logged without a payload.
			HutchAnalytics.LogWithPayload(sEventName, dict, HutchAnalytics.EAnalyticsProvider.k_eNone);
		}
		else
			HutchAnalytics.LogWithPayload(sEventName, HutchAnalytics.EAnalyticsProvider.k_eNone);
	}
	
	/// <summary>
	/// Integer division that returns 0 for a zero divisor instead of throwing. It truncates, so 7
	/// and 2 give 3.
	/// </summary>
	private static int SafeDivideInt(int a, int b)
	{
		return b != 0 ? a / b : 0;
	}
	/// <summary>
	/// Float division that also returns 0 for a zero divisor.
	/// </summary>
	private static float SafeDivideFloat(float a, float b)
	{
		return b != 0.0f ? a / b: 0.0f;
	}
	
	/// <summary>
	/// Saves a race-complete payload as JSON at race start, with EndCondition set to Crashed and
	/// the event name embedded. It calls Save at once so the data survives a hard exit before
	/// OnRaceComplete can delete it.
	/// </summary>
	private static void StoreRaceCrashPayload()
	{
		var raceComplete = MakeRaceCompletePayload();
		raceComplete["EndCondition"] = "Crashed";
		
		// For when we process it
		var eventName = "Race.Complete";
		raceComplete[k_sAnalyticsEventNameKey] = eventName;
		
		var raceCompleteAsJson = JsonMapper.ToJson(raceComplete);
		PlayerPrefs.SetString(k_sRaceCrashPayloadKey, raceCompleteAsJson);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Reads the stored JSON back and sets FinishPosted to False. It logs the payload under the
	/// embedded event name, or under Race.Complete.CrashNoEventName if that key is missing, then
	/// deletes and saves so the payload is sent only once.
	/// </summary>
	private static void ProcessRaceCrashPayload()
	{
		var json = PlayerPrefs.GetString(k_sRaceCrashPayloadKey, null);
		var raceComplete = JsonMapper.ToObject<Dictionary<string, string>>(json);

		raceComplete["FinishPosted"] = "False";

		string eventName;
		if (raceComplete.TryGetValue(k_sAnalyticsEventNameKey, out eventName))
		{
			raceComplete.Remove(k_sAnalyticsEventNameKey);
		}
		else
		{
			eventName = "Race.Complete.CrashNoEventName";
		}
		
		HutchAnalytics.LogWithPayload(eventName, raceComplete, HutchAnalytics.EAnalyticsProvider.k_eNone);
		
		PlayerPrefs.DeleteKey(k_sRaceCrashPayloadKey);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Splits seconds into days, hours, minutes, whole seconds and hundredths. For example, 3725.5
	/// gives 0:01:02 with the default format. A custom format can use {3} and {4} for seconds and
	/// hundredths.
	/// </summary>
	private static string MakeTimeString(float fSeconds, string sFormat = "{0}:{1:D2}:{2:D2}")
	{
		int days = (int)(fSeconds / (60f * 60f * 24f));
		fSeconds -= (days * 60f * 60f * 24);
		
		int hours = (int)(fSeconds / (60f * 60f));
		fSeconds -= (hours * 60f * 60f);
		
		int mins = (int)(fSeconds / 60f);
		fSeconds -= (mins * 60f);
		
		int secs = (int)fSeconds;
		int hseconds = (int)((fSeconds - secs) * 100);
		
		string result = string.Format(sFormat, days, hours, mins, secs, hseconds);
		
		return result;
	}
	
	/// <summary>
	/// Uses the model's class and the item's short name, together with this instance's upgrade
	/// status.
	/// </summary>
	private static string MakeCarStatus(CarInventoryInstance carInstance)
	{
		return MakeCarStatus(carInstance.Item.ModelData.Class, carInstance.Item.ShortName, carInstance.Status.CarUpgradeStatus);
	}
	
	/// <summary>
	/// Produces class, pack flags and name joined by dots. PackFitted 0 gives class.nul.no.name, 1
	/// gives class.pro.no.name, and 2 or more gives class.pro.tp.name.
	/// </summary>
	private static string MakeCarStatus(string carClass, string carName, CarUpgradeStatus carStatus)
	{
		return string.Format("{0}.{1}.{2}.{3}",
			carClass,
			carStatus.PackFitted > 0 ? "pro" : "nul",
			carStatus.PackFitted > 1 ? "tp" : "no",
			carName);
	}
	
	private static string MakeCarPackFitted(CarInventoryInstance carInstance)
	{
		return MakeCarPackFitted(carInstance.Status.CarUpgradeStatus.PackFitted);
	}
	
	/// <summary>
	/// Pack 1 gives Pro, packs 2 and 3 both give Tuning, and any other value, including 0, gives
	/// Base.
	/// </summary>
	private static string MakeCarPackFitted(int pack)
	{
		switch (pack)
		{
			case 1:
				return "Pro";
			case 2:
				return "Tuning"; // For some reason tune and pack must create same string
			case 3:
				return "Tuning"; // For some reason tune and pack must create same string
			default:
				return "Base";
		}
	}
	
	/// <summary>
	/// Joins the variant id and the car id with no separator.
	/// </summary>
	private static string MakeCarID(CarInventoryInstance carInstance)
	{
		return carInstance.Item.CarVariantID + carInstance.CarID;
	}

	/// <summary>
	/// Joins the short name and the variant id with no separator.
	/// </summary>
	private static string MakeCarVariant(CarInventoryInstance carInstance)
	{
		return carInstance.Item.ShortName + carInstance.Item.CarVariantID;
	}
	
	/// <summary>
	/// Gives pack name, enum type, stage and level. For example, pack 2, stage 3, level 1 gives
	/// Tuning-type-3.1.
	/// </summary>
	private static string MakeCarUpgradeType(eUpgradeType type, int pack, int stage, int level)
	{
		return string.Format("{0}-{1}-{2}.{3}", MakeCarPackFitted(pack), type, stage, level);
	}
		
	/// <summary>
	/// Each of the four categories adds (stage - 1) * 3 + level, so stage 2, level 1 adds 4. Pack 1
	/// adds 33 more, and packs 2 or 3 add 64 more in total (33 + 33 - 2).
	/// </summary>
	private static string MakeCarUpgradeCount(CarUpgradeStatus carStatus)
	{
		int count = 0;
		count += (carStatus.PowerStage - 1) * 3 + carStatus.PowerLevel;
		count += (carStatus.WeightStage - 1) * 3 + carStatus.WeightLevel;
		count += (carStatus.HandlingStage - 1) * 3 + carStatus.HandlingLevel;
		count += (carStatus.BrakingStage - 1) * 3 + carStatus.BrakingLevel;
		if (carStatus.PackFitted >= 1)
		{
			count += 33;
			if (carStatus.PackFitted == 2 || carStatus.PackFitted == 3)
			{
				count += 33;
				count -= 2;
			}
		}
		return count.ToString();
	}
	
	/// <summary>
	/// Builds class.name:count entries joined by '-', one per distinct class and short name, in
	/// order of first appearance. For example, two A.x cars and one B.y give A.x:2-B.y:1. A car
	/// without model data is counted under the class "unknown".
	/// </summary>
	private static string MakeCarsOwned()
	{
		var ownedCars = new StringBuilder();
		var cars = ProfileManager.PlayerProfile.OwnedCars;
		var counts = new int[cars.Count];
		for (int i = 0; i < cars.Count; ++i)
		{
			// Two loops here, one would be easy but we will admit all instances of each car in a fixed order: [0, car-with-that-id)
			counts[i] = 0;
			// For car i, the inner loop looks for the first earlier car with the same class and
			// name. counts[j] is incremented there, so only first occurrences end with a count
			// above 0. If no match is found, j reaches i and the car counts itself. The work grows
			// with the square of the garage size.
			string classi = cars[i].CarInstance.Item.ModelData == null ? "unknown" : cars[i].CarInstance.Item.ModelData.Class;
			int j = 0;
			for (; j < i; ++j)
			{
				string classj = cars[j].CarInstance.Item.ModelData == null ? "unknown" : cars[j].CarInstance.Item.ModelData.Class;
				if (classi == classj && cars[j].CarInstance.Item.ShortName == cars[i].CarInstance.Item.ShortName)
					break;
			}
			counts[j]++;
		} // Counts now contains all counts and N at index i gives the count for car i, or 0 if car i is a duplicate
		
		// The second pass writes an entry only for first occurrences, which are the indexes with a
		// nonzero count.
		for (int i = 0; i < cars.Count; ++i)
		{
			if (counts[i] > 0)
			{
				if (0 < ownedCars.Length)
					ownedCars.Append("-");
				ownedCars.Append(cars[i].CarInstance.Item.ModelData == null ? "unknown" : cars[i].CarInstance.Item.ModelData.Class);
				ownedCars.Append(".");
				ownedCars.Append(cars[i].CarInstance.Item.ShortName);
				ownedCars.Append(":");
				ownedCars.Append(counts[i]);
			}
		}
		return ownedCars.ToString();
	}
	
	/// <summary>
	/// Gives Not Applicable when there is no opponent or the opponent is not human. Otherwise it
	/// reports whether the opponent's network proxy has received data.
	/// </summary>
	private static string OpponentStatus(CarController opponentCar)
	{
		return opponentCar == null || !opponentCar.HumanPlayer? "Not Applicable" : 
			(opponentCar.Networking.NetProxy.HasReceivedData? "True" : "False");
	}
	
	/// <summary>
	/// Current lap time divided by the predicted perfect hot lap, or 0 while there is no lap time.
	/// For example, 66 s against 60 s gives 1.1, so values above 1 are slower than perfect.
	/// </summary>
	private static float PlayerLapSkill()
	{
		return (RaceInfo.PlayerCarController.CurrentLapTime == 0.0f)? 0.0f : (RaceInfo.PlayerCarController.CurrentLapTime / RaceInfo.PlayerPredictedCurrentPerfectTimes.HotLap);
	}
	
	/// <summary>
	/// Race finish time divided by the predicted perfect race time, or 0 until a finish time
	/// exists. The Skill* properties turn a value of 0 or below into None.
	/// </summary>
	private static float PlayerRaceSkill()
	{
		return (RaceInfo.PlayerCarController.RaceCompleteTime == 0.0f)? 0.0f : (RaceInfo.PlayerCarController.RaceCompleteTime / RaceInfo.PlayerPredictedCurrentPerfectTimes.Time);
	}
	
	/// <summary>
	/// Maps the four special result states to their labels. Every other state, including a normal
	/// win or loss, gives Complete.
	/// </summary>
	private static string RaceEndCondition(eRaceResultState resultState)
	{
		return resultState == eRaceResultState.LostFalseStart? "FalseStart" :
			(resultState == eRaceResultState.WonOpponentFalseStart? "FalseStartRival" :
			(resultState == eRaceResultState.RaceVoid? "Disconnected" :
			(resultState == eRaceResultState.LostForfeit? "Abandoned" : "Complete")));
	}
	
	/// <summary>
	/// Products without a reward or a reference price in IAPManager are ignored. Otherwise -Offer
	/// is appended to the reward name when an offer is active, and StorePurchase.Start is sent.
	/// </summary>
	private static void OnPurchaseStart(string sProductId)
	{
		string rewardName;
		int rewardAmount;
		
		bool ok = HutchSingleton<IAPManager>.Get.GetIAPReward(sProductId, out rewardName, out rewardAmount);
		if (!ok)
			return;	// Not one of ours
			
		string referencePriceString;
		ok = HutchSingleton<IAPManager>.Get.GetIAPReferencePrice(sProductId, out referencePriceString);
		if (!ok)
			return;	// Again, not one of ours?
			
		bool isOffer = HutchSingleton<IAPManager>.Get.GetIAPIsOfferActiveNow(sProductId);
		string offerString = (isOffer)? "-Offer" : string.Empty;
		
		OnStorePurchaseStart(rewardName + offerString, rewardAmount.ToString(), sProductId, referencePriceString);
	}
	
	/// <summary>
	/// Restores, where bIsActualSale is false, are skipped before any lookup. The same reward and
	/// price checks then apply as at purchase start.
	/// </summary>
	private static void OnPurchaseComplete(string sProductId, bool bIsActualSale)
	{
		// We don't care about restoration
		if (!bIsActualSale)
			return;

		string rewardName;
		int rewardAmount;
		
		bool ok = HutchSingleton<IAPManager>.Get.GetIAPReward(sProductId, out rewardName, out rewardAmount);
		if (!ok)
			return;	// Not one of ours
			
		string referencePriceString;
		ok = HutchSingleton<IAPManager>.Get.GetIAPReferencePrice(sProductId, out referencePriceString);
		if (!ok)
			return;	// Again, not one of ours?
			
		// Whether an offer is active is checked again at completion time rather than carried over
		// from the start.
		bool isOffer = HutchSingleton<IAPManager>.Get.GetIAPIsOfferActiveNow(sProductId);
		string offerString = (isOffer)? "-Offer" : string.Empty;
			
		OnStorePurchaseComplete(rewardName + offerString, rewardAmount.ToString(), sProductId, referencePriceString);
	}
	
//=============================================================================
// PROPERTIES
//=============================================================================
	
	private static string AIAdditionalTime
	{
		// AI dither time per lap, to four decimals.
		get { return InvariantFormat("{0:F4}", RaceInfo.AiDitherTimePerLap); }
	}
	
	private static string AvBetSize
	{
		// This is unknowable because ever single bet matters in computing individual averages.
		// There is an average bet per event on the server, though (accessible via SessionData.AverageBet)
		get { return InvariantFormat("{0:F0}", -1f); }
	}
	
	private static string AverageBet
	{
		// Session average bet, rounded to a whole number.
		get { return InvariantFormat("{0:F0}", SimpleSingleton<SessionManager>.Instance.AverageBet); }
	}
	
	private static string Bet
	{
		// Current bet, converted with ToString.
		get { return RaceInfo.CurrentBet.ToString(); }
	}
	
	private static string BotRace
	{
		get { return NetworkManager.IsOpponentBot().ToString(); }
	}
	
	private static string BronzeKeysHeld
	{
		get { return ProfileManager.PlayerProfile.BronzeKeys.ToString(); }
	}
	
	private static string Car
	{
		// Gives the text "null" when no car is active. CarClass, CarID, PackType, Rarity,
		// ServiceNumber and Variant use the same guard.
		get { return ProfileManager.PlayerProfile.GetActiveCar() == null ? "null" : MakeCarStatus(ProfileManager.PlayerProfile.GetActiveCar().CarInstance); }
	}
	
	private static string CarRival
	{
		// Builds the rival car's status from the class, name and upgrade status stored in
		// RaceInfo.
		get { return MakeCarStatus(RaceInfo.OpponentBaseCarClass, RaceInfo.OpponentCarName, RaceInfo.OpponentUpgradeStatus); }
	}
	
	private static string CarClass
	{
		get { return ProfileManager.PlayerProfile.GetActiveCar() == null ? "null" : ProfileManager.PlayerProfile.GetActiveCar().CarInstance.Item.ModelData.Class; }
	}
	
	private static string CarID
	{
		get { return ProfileManager.PlayerProfile.GetActiveCar() == null ? "null" : MakeCarID(ProfileManager.PlayerProfile.GetActiveCar().CarInstance); }
	}
	
	private static string CarsOwned
	{
		get { return MakeCarsOwned(); }
	}
	
	private static string CashBalance
	{
		get { return ProfileManager.PlayerProfile.CurrentCash.ToString(); }
	}
	
	private static string ConnectionType
	{
		// Carrier data gives Cellular. Any other reachability, including no connection at all,
		// gives WiFi.
		get { return Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork? "Cellular" : "WiFi"; }
	}

	private static string CrashCount
	{
		// Persistent crash count. It is 0 when no crash has been recorded.
		get { return PlayerPrefs.GetInt(k_sCrashCountKey, 0).ToString(); }
	}

	private static string CrashType
	{
		// Text left in the open marker, which this code always writes as General. It gives Unknown
		// if the marker is absent.
		get { return PlayerPrefs.GetString(k_sAppOpenKey, "Unknown"); }
	}
	
	private static string DeviceBits
	{
		get { return DeviceQuality.Bits.ToString();  }
	}
	
	private static string DeviceBoard
	{
		get { return DeviceQuality.Board;  }
	}
	
	private static string DeviceCpuCount
	{
		get { return DeviceQuality.CpuCount.ToString();  }
	}
	
	private static string DeviceCpuFrequency
	{
		get { return DeviceQuality.CpuFrequency.ToString();  }
	}
	
	private static string DeviceGpuMemory
	{
		get { return DeviceQuality.GpuMemory.ToString();  }
	}
	
	private static string DeviceGpuModel
	{
		get { return DeviceQuality.GpuModel;  }
	}
	
	private static string DeviceGpuShaderLevel
	{
		get { return DeviceQuality.GpuShaderLevel.ToString();  }
	}
	
	private static string DeviceGpuVendor
	{
		get { return DeviceQuality.GpuVendor;  }
	}
	
	private static string DeviceManufacturer
	{
		get { return DeviceQuality.Manufacturer;  }
	}
	
	private static string DeviceMemory
	{
		get { return DeviceQuality.Memory.ToString();  }
	}
	
	private static string DeviceModel
	{
		get { return DeviceQuality.Model;  }
	}
	
	private static string DeviceOsVersion
	{
		get { return DeviceQuality.OsVersion;  }
	}
	
	private static string DeviceScreenDpi
	{
		// The round-trip format R keeps the full float precision of the DPI.
		get { return InvariantFormat("{0:R}", DeviceQuality.ScreenDpi);  }
	}
	
	private static string DeviceScreenHeight
	{
		get { return DeviceQuality.FullScreenHeight.ToString();  }
	}
	
	private static string DeviceScreenWidth
	{
		get { return DeviceQuality.FullScreenWidth.ToString();  }
	}
	
	private static string DeviceSoc
	{
		get { return DeviceQuality.Soc;  }
	}
	
	private static string DaysSinceInstall
	{
		// Whole days since install. TimeSpan.Days truncates, so 1.9 days reads as 1.
		get { return (DateTime.UtcNow - m_installDateTime).Days.ToString(); }
	}
	
	private static string EdgePlayer
	{
		// Player's session edge, to one decimal.
		get { return InvariantFormat("{0:F1}", SimpleSingleton<SessionManager>.Instance.SessionEdge); }
	}
	
	private static string EdgeRival
	{
		get {return InvariantFormat("{0:F1}", RaceInfo.OpponentSessionEdge); }
	}
	
	private static string EndCondition
	{
		// Maps RaceInfo.RaceResultState through RaceEndCondition.
		get { return RaceEndCondition(RaceInfo.RaceResultState); }
	}
	
	private static string EntryAngle
	{
		// FTUE corner entry angle, to two decimals.
		get { return InvariantFormat("{0:F2}", FTUECornerEntryAngle); }
	}
	
	private static string EntryAngleType
	{
		get { return FTUECornerEntryFeedback.ToString(); }
	}
	
	private static string ThrottleTapCount
	{
		get { return FTUECornerThrottleTapCount.ToString(); }
	}
	
	private static string EventID
	{
		get { return RaceEventManager.CurrentRaceEventName;	}
	}
	
	private static string FrameRateAverage
	{
		// Average frame rate over the FPSLogger interval, with no decimals. The Max and Min
		// properties below use the same interval.
		get { return InvariantFormat("{0:F0}", SingletonBehaviour<FPSLogger>.Instance.IntervalAverageFPS); }
	}
	
	private static string FrameRateMax
	{
		get { return InvariantFormat("{0:F0}", SingletonBehaviour<FPSLogger>.Instance.IntervalMaxFPS); }
	}
	
	private static string FrameRateMin
	{
		get { return InvariantFormat("{0:F0}", SingletonBehaviour<FPSLogger>.Instance.IntervalMinFPS); }
	}
	
	private static string GoldBalance
	{
		get { return ProfileManager.PlayerProfile.CurrentPremium.ToString(); }
	}
	
	private static string GoldKeysHeld
	{
		get { return ProfileManager.PlayerProfile.GoldKeys.ToString(); }
	}

	private static string GoodCorners
	{
		// Good corner count taken from OnboardingLogic.
		get { return OnboardingLogic.Instance.TotalGoodCornerCount.ToString(); }
	}
	
	private static string GameSparksRT
	{
		get { return NetworkManager.DebugRTSessionStatus(); }
	}

	private static string GameSparksNRT
	{
		get { return NetworkManager.DebugNrtOnlineStatus(); }
	}
	
	private static string HandBrakeUsed
	{
		get { return FTUECornerHandBrakeUsed? "Y" : "N"; }
	}
	
	private static string IsHost
	{
		get { return NetworkManager.AreWeHost().ToString(); }
	}
	
	private static string Laps
	{
		get { return RaceInfo.PlayerCarController.LapCount.ToString(); }
	}
	
	private static string LifeTimeEvents
	{
		get { return ProfileManager.PlayerProfile.LifetimeEvents.ToString(); }
	}
	
	private static string LifeTimeGoldEarned
	{
		get { return ProfileManager.PlayerProfile.TotalEarnings.ToString(); }
	}
	
	private static string LifeTimeRaces
	{
		get { return RacesCompleted; }
	}
	
	private static string LifeTimeRacesPerEvent
	{
		// Session race count divided by lifetime events, as an integer. It gives 0 when there are
		// no lifetime events.
		get { return SafeDivideInt(SimpleSingleton<SessionManager>.Instance.RaceCount, ProfileManager.PlayerProfile.LifetimeEvents).ToString(); }
	}
	
	private static string LifeTimeSpend
	{
		get { return ProfileManager.PlayerProfile.LifetimeSpend.ToString(); }
	}
	
	private static string LifeTimeWinnings
	{
		get { return ProfileManager.PlayerProfile.LifetimeWinnings.ToString(); }
	}
	
	private static string LocalClockTime
	{
		get { return DateTimeExtensions.UnixUtcNow().ToString(); }
	}
	
	private static string NetworkRole
	{
		get { return NetworkManager.AreWeHost()? "Host" : "Client"; }
	}
	
	private static string Number
	{
		get { return FTUECornerNumber.ToString(); }
	}
	
	private static bool IsAI
	{
		// The opponent counts as AI when there is no realtime connection to a rival or the
		// opponent is a bot. This decides EdgeRivalPips, OpponentRankRational, OpponentType and
		// the session rating differences.
		get { return !NetworkManager.IsRTConnectedToRival() || NetworkManager.IsOpponentBot(); }
	}

	private static string EdgeRivalPips
	{
		// Against AI this gives the AI opponent's session upgrade pips. Against a player it gives
		// the literal Player.
		get { return IsAI? InvariantFormat("{0}", RaceInfo.AIOpponentSessionUpgradePips) : "Player"; }
	}
	
	private static string EdgePlayerPips
	{
		get { return m_playerFittedUpgradesThisSession.ToString();	}
	}
	
	private static string OpponentRankRational
	{
		// Against a player this gives the opponent's rank plus a third per stage above 1, with no
		// rounding applied.
		get { return IsAI? "AI" : InvariantFormat("{0}", RationalRank(RaceInfo.OpponentRank, RaceInfo.OpponentStage)); }
	}
	
	private static string OpponentType
	{
		get { return (IsAI)? "AI" : "Player"; }
	}
	
	private static string PackType
	{
		// Pack name for the active car, as given by MakeCarPackFitted.
		get { return ProfileManager.PlayerProfile.GetActiveCar() == null ? "null" : MakeCarPackFitted(ProfileManager.PlayerProfile.GetActiveCar().CarInstance); }
	}
	
	private static string PerfectCornersRatio
	{
		get { return RaceInfo.PlayerCarController.PerfectCornersRatio(); }
	}
	
	private static string PerfectEntriesRatio
	{
		get { return RaceInfo.PlayerCarController.PerfectEntriesRatio(); }
	}
	
	private static string PerfectDriftsRatio
	{
		get { return RaceInfo.PlayerCarController.PerfectDriftsRatio(); }
	}
	
	private static string PerfectExitsRatio
	{
		get { return RaceInfo.PlayerCarController.PerfectExitsRatio(); }
	}
	
	private static string PerfectTime
	{
		get { return InvariantFormat("{0:F2}", RaceInfo.PlayerPredictedCurrentPerfectTimes.Time); }
	}
	
	private static string RankRational
	{
		// Two decimals. For example, a converted rank 4 at stage 3 gives 4.67.
		get { return InvariantFormat("{0:F2}", RationalRank(ProfileManager.PlayerProfile.Rank)); }
	}
	
	private static string RacesSinceLastRankup
	{
		get { return GetNumRacesSinceLastRankupString(GetNumRacesSinceLastRankup()); }
	}
	
	private static string PlayerName
	{
		get { return ProfileManager.PlayerProfile.UnfilteredPlayerName; }
	}
	
	private static string Pot
	{
		// Pot is twice the bet. The multiplier is 2L, so the product is computed as a long.
		get { return (RaceInfo.CurrentBet * 2L).ToString(); }
	}
	
	private static string PredictedTime
	{
		// Perfect race time scaled by the track-and-class skill. For example, 60 × 1.05 gives
		// 63.00.
		get { return InvariantFormat("{0:F2}", RaceInfo.PlayerPredictedCurrentPerfectTimes.Time * SimpleSingleton<SessionManager>.Instance.TrackAndClassSkill); }
	}
	
    private static string QualityParticleScale
    {
        get { return DeviceQuality.ParticleResolutionScale.ToString(); }
    }
	
    private static string QualitySceneScale
    {
        get { return DeviceQuality.SceneCameraResolutionScale.ToString(); }
    }
   
    private static string QualityScreenScale
    {
        get { return InvariantFormat("{0:R}", DeviceQuality.ScreenResolutionScale); }
    }
	
    private static string QualityShaderLod
    {
        get { return DeviceQuality.ShaderLod.ToString(); }
    }
	
    private static string QualityEnvLod
    {
        get { return DeviceQuality.EnvLod.ToString(); }
    }
	
    private static string QualityCarLod
    {
        get { return DeviceQuality.CarLod.ToString(); }
    }
	
    private static string QualityVSyncCount
    {
        get { return DeviceQuality.VSyncCount.ToString(); }
    }
	
	private static string RacesCompleted
	{
		get { return SimpleSingleton<SessionManager>.Instance.RaceCount.ToString(); }
	}
	
	private static string RacesCompletedTrackAndClass
	{
		get { return SimpleSingleton<SessionManager>.Instance.TrackAndClassRaceCount.ToString(); }
	}
	
	private static bool RaceWonBool
	{
		// A win by the opponent's false start counts as a win, just like a normal win.
		get { return RaceInfo.RaceResultState == eRaceResultState.Won || RaceInfo.RaceResultState == eRaceResultState.WonOpponentFalseStart; }
	}
	
	private static string RaceWon
	{
		get { return RaceWonBool? "True" : "False"; }
	}
	
	private static string Rarity
	{
		get { return ProfileManager.PlayerProfile.GetActiveCar() == null ? "null" : ProfileManager.PlayerProfile.GetActiveCar().CarInstance.Item.Rarity; }
	}
	
	private static string RaiseCount
	{
		get { return m_rematchRaises.ToString(); }
	}
	
	private static string RaiseInitiator
	{
		// Reports Player when the first raise of the negotiation was local, and Rival otherwise.
		get { return m_isRaiseInitiatorLocal? "Player" : "Rival"; }
	}
	
	private static string RaiseSequence
	{
		get { return m_betSequence; }
	}
	
	private static string RematchCount
	{
		get { return m_rematchCount.ToString(); }
	}
	
	private static string ResultStreak
	{
		// A streak of 3 gives Win.3 and -2 gives Lost.2. Zero gives Win.0.
		get { return (RaceInfo.CurrentStreak >= 0)? "Win." + RaceInfo.CurrentStreak : "Lost." + (-RaceInfo.CurrentStreak); }
	}
	
	private static string ResultStreakPrevious
	{
		// Same format as ResultStreak, but uses the snapshot taken at race start.
		get { return (m_preRaceStreak >= 0)? "Win." + m_preRaceStreak : "Lost." + (-m_preRaceStreak); }
	}

	private static string RivalID
	{
		// Opponent id taken from NetworkMatchmaker.
		get { return NetworkMatchmaker.GSOpponentID; }
	}
	
	private static string RivalTime
	{
		// A negative opponent time returns error text instead of a number.
		get { if (RaceInfo.OpponentRaceTime < 0.0f) { return("Error: OpponentRaceTime < 0"); } return InvariantFormat("{0:F2}", RaceInfo.OpponentRaceTime); }
	}
	
	/// <summary>
	/// How far the opponent's actual time is from the time it was expected to take. For a bot the
	/// expected time is AiPredictedTime. Otherwise it is the opponent's predicted time plus the
	/// per-lap dither times the lap count, so 60 + 0.2 × 3 gives 60.6, and a 61.0 finish gives
	/// 0.4000. A negative input gives error text.
	/// </summary>
	private static string RivalTimeDiffDesired
	{
		get 
		{
			if (RaceInfo.OpponentRaceTime < 0.0f) { return("Error: OpponentRaceTime < 0"); }
			if (NetworkManager.IsOpponentBot())
			{
				float predictedAiRaceTime = RaceInfo.AiPredictedTime;
				if (predictedAiRaceTime < 0.0f) { return("Error: RaceInfo.AiPredictedTime < 0"); }
				return InvariantFormat("{0:F4}", RaceInfo.OpponentRaceTime - predictedAiRaceTime);
			}
			else
			{
				PredictedTimes predictedTimes = RaceInfo.OpponentPredictedTimes;
				if (predictedTimes.Time < 0.0f) { return("Error: OpponentPredictedTimes < 0"); }
				float predictedRaceTime = predictedTimes.Time + RaceInfo.AiDitherTimePerLap * predictedTimes.NumLaps;
				return InvariantFormat("{0:F4}", RaceInfo.OpponentRaceTime - predictedRaceTime);
			}
		}
	}
	
    private static string Score
    {
        // Current drift zone score from the UI, to two decimals.
        get { return InvariantFormat("{0:F2}", UI.Instance.DriftPercentage.CurrentDriftZoneScore); }
    }
	
	private static string SlotsFree
	{
		// Owned slots minus owned cars. It can only go below zero if the profile holds more cars
		// than slots.
		get { return (ProfileManager.PlayerProfile.OwnedCarSlots - ProfileManager.PlayerProfile.OwnedCars.Count).ToString(); }
	}
	
	private static string SlotsTotal
	{
		get { return ProfileManager.PlayerProfile.OwnedCarSlots.ToString(); }
	}
	
	private static string NetworkClockStatus
	{
		get { return ServerClock.ServerTimeValid.ToString(); }
	}
	
	private static string NetworkClockTime
	{
		get { return ServerClock.ServerUnixTime.ToString(); }
	}
	
	private static string ServiceNumber
	{
		// Number of the next service: services done plus one.
		get { return ProfileManager.PlayerProfile.GetActiveCar() == null ? "null" : (ProfileManager.PlayerProfile.GetActiveCar().CarInstance.Status.NumServicesDone + 1).ToString(); }
	}
	
	private static string ServiceCost
	{
		get { return ServicingScreen.GetCurrentServiceCashCost().ToString();	}
	}
	
	private static string ServiceAffordability
	{
		get { return InvariantFormat("{0:F2}", (float)(ProfileManager.PlayerProfile.CurrentCash) / (float)(ServicingScreen.GetCurrentServiceCashCost()));	}
	}
	
	private static string SilverKeysHeld
	{
		get { return ProfileManager.PlayerProfile.SilverKeys.ToString(); }
	}
	
	private static string Skill
	{
		// Track-and-class skill as a percentage, to three decimals.
		get { return InvariantFormat("{0:F3}", SimpleSingleton<SessionManager>.Instance.TrackAndClassSkill * 100); }
	}
	
	private static string Skill_Lap
	{
		get { return InvariantFormat("{0:F3}", PlayerLapSkill() * 100); }
	}
	
	private static string Skillgroup
	{
		// Rounds the skill up to the next tenth and scales it to a percentage band. For example,
		// 1.03 gives ceil(10.3) = 11, which becomes 110.
		get { return InvariantFormat("{0:F0}", Mathf.Ceil(SimpleSingleton<SessionManager>.Instance.TrackAndClassSkill * 10) * 10); }
	}
	
	private static string Skillgroup_Lap
	{
		// Same banding applied to the current lap skill. A lap skill of 0 gives 0.
		get { return InvariantFormat("{0:F0}", Mathf.Ceil(PlayerLapSkill() * 10) * 10); }
	}
	
	private static string Skillgroup_Race
	{
		// Same banding applied to the race skill, or None when there is no finish time.
		get { float race = PlayerRaceSkill(); return race <= 0.0f ? "None" : InvariantFormat("{0:F0}", Mathf.Ceil(race * 10) * 10); }
	}
	
	private static string SkillThisRace
	{
		// Race skill as a percentage to five decimals. SkillPercent below gives the same value to
		// three decimals.
		get { float race = PlayerRaceSkill(); return race <= 0.0f ? "None" : InvariantFormat("{0:F5}", race * 100); }
	}
	
	private static string SkillPercent
	{
		get { float race = PlayerRaceSkill(); return race <= 0.0f ? "None" : InvariantFormat("{0:F3}", race * 100); }
	}
	
	private static string SkillBefore
	{
		// SkillBefore reads the race-start snapshot, while SkillAfter reads the live value after
		// the race.
		get { return InvariantFormat("{0:F5}", m_preRaceSkill * 100); }
	}
	
	private static string SkillAfter
	{
		get { return InvariantFormat("{0:F5}", SimpleSingleton<SessionManager>.Instance.TrackAndClassSkill * 100); }
	}
	
	private static string GlobalSkillBefore
	{
		get { return InvariantFormat("{0:F5}", m_preRaceGlobalSkill * 100); }
	}
	
	private static string GlobalSkillAfter
	{
		get { return InvariantFormat("{0:F5}", SimpleSingleton<SessionManager>.Instance.GlobalSkill * 100); }
	}
	
	private static string StartReaction
	{
		get { return InvariantFormat("{0:F3}", m_localRaceStartTime); }
	}
	
	private static string StartReactionDiff
	{
		// Local start reaction minus the rival's, so a positive value means the local time was
		// larger.
		get { return InvariantFormat("{0:F3}", m_localRaceStartTime - m_rivalRaceStartTime); }
	}
	
	private static string Time
	{
		get { return InvariantFormat("{0:F2}", RaceInfo.PlayerRaceTime); }
	}
	
	private static string TimeDiffPerfect
	{
		// Player time minus perfect time, so a positive value means slower than perfect.
		get { return InvariantFormat("{0:F2}", RaceInfo.PlayerRaceTime - RaceInfo.PlayerPredictedCurrentPerfectTimes.Time); }
	}
	
	private static string TimeDiffPredicted
	{
		// Player's predicted time minus the opponent's predicted time. It is the same calculation
		// as TimeDiffRivalForecast but has no bot check and uses three decimals.
		get { return InvariantFormat("{0:F3}", (RaceInfo.PlayerPredictedCurrentPerfectTimes.Time * SimpleSingleton<SessionManager>.Instance.TrackAndClassSkill) - RaceInfo.OpponentPredictedTimes.Time); }
	}
	
	private static string TimeDiffRival
	{
		get { return InvariantFormat("{0:F2}", RaceInfo.PlayerRaceTime - RaceInfo.OpponentRaceTime); }
	}
	
	private static string TimeDiffRivalFine
	{
		get { return InvariantFormat("{0:F4}", RaceInfo.PlayerRaceTime - RaceInfo.OpponentRaceTime); }
	}
	
	private static string TimeDiffRivalForecast
	{
		// Gives 0.00 against a bot. Otherwise, for example, 60 × 1.02 - 60.5 gives 0.70.
		get { return InvariantFormat("{0:F2}", NetworkManager.IsOpponentBot()? 0.0f : (RaceInfo.PlayerPredictedCurrentPerfectTimes.Time * SimpleSingleton<SessionManager>.Instance.TrackAndClassSkill) - RaceInfo.OpponentPredictedTimes.Time); }
	}
	
	private static string TimeDiffSessionRating
	{
		// Like TimeDiffPredicted, but based on the player's session perfect times. It gives AI
		// when IsAI is true.
		get { return IsAI? "AI" : InvariantFormat("{0:F3}", (RaceInfo.PlayerPredictedSessionPerfectTimes.Time * SimpleSingleton<SessionManager>.Instance.TrackAndClassSkill) - RaceInfo.OpponentPredictedTimes.Time); }
	}
	
	private static string TimeDiffRivalSessionRating2
	{
		// Player session rating minus the opponent's session rating. It gives AI when IsAI is
		// true.
		get { return IsAI? "AI" : InvariantFormat("{0:F3}", (SimpleSingleton<SessionManager>.Instance.SessionRating) - RaceInfo.OpponentSessionRating); }
	}
	
	private static string TrackID
	{
		// Current track name.
		get { return RaceInfo.CurrentTrackData.TrackName; }
	}
	
	private static string Upgrades
	{
		// Upgrade count from the player's upgrade status stored in RaceInfo for this race.
		get { return MakeCarUpgradeCount( RaceInfo.PlayerUpgradeStatus ); }
	}
	
	private static string Variant
	{
		// Short name plus variant id for the active car.
		get { return ProfileManager.PlayerProfile.GetActiveCar() == null ? "null" : MakeCarVariant(ProfileManager.PlayerProfile.GetActiveCar().CarInstance); }
	}
	
	private static string WinRate
	{
		// LifetimeWinRate is 0.0 > 1.0, so express it as a percentage
		get { return InvariantFormat("{0:F1}", ProfileManager.PlayerProfile.LifetimeWinRate * 100f); }
	}
	
//=============================================================================
// HELPERS
//=============================================================================
	
	private static float RationalRank(PlayerRank rank)
	{
		// Converts the profile rank to race-king rank and stage before combining them.
		return RationalRank(rank.RankToRaceKing(), rank.StageToRaceKing());
	}
	
	public static float RationalRank(int rank, int stage)
	{
		// Each stage above 1 adds a third. For example, rank 5 at stage 2 gives 5.333, and at
		// stage 3 gives 5.667.
		return rank + (stage - 1.0f) / 3.0f;
	}

	private static string InvariantFormat(string format, params object[] args)
	{
		// Every formatted payload number goes through here, so decimals and separators do not
		// depend on the device culture.
		return String.Format(invarCulture, format, args);
	}
}
