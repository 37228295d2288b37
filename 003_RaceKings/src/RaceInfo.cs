/*
 * Holds the state of the current race in static fields that loaders and race code read and write
 * directly instead of passing along. This covers the player's and opponent's cars, controllers,
 * upgrade states and predicted times, plus opponent identity, betting values, AI tuning numbers
 * and race results. The static constructor sets sentinel defaults, such as -1 for unknown times
 * and ranks. RaceReset clears the opponent identity and forced parameters between races. A few
 * debug options and the win streak are persisted so they survive restarts.
 */
using UnityEngine;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class RaceInfo
{
	private const bool DefaultForceAiBetting = false;

	public static string PlayerCarVariantID;

	public static CarController PlayerCarController;

	public static CarPerformanceParams PlayerForcedPerformanceParams;

	public static CarUpgradeStatus PlayerUpgradeStatus;

	public static PredictedTimes PlayerPredictedCurrentPerfectTimes;

	public static PredictedTimes PlayerPredictedSessionPerfectTimes;

	public static PredictedTimes AIPredictedCurrentPerfectTimesWithUpgrades;

	public static float PlayerRaceTime;

	public static float OpponentRaceTime;

	public static float PlayerCornerAverage;

	public static float OpponentCornerAverage;

	public static eRaceResultState RaceResultState;

	public static string OpponentCarVariantID;

	public static string OpponentCarManufacturerName;

	public static string OpponentCarName;

	public static string OpponentVariantName;

	public static string OpponentBaseCarClass;

	public static string OpponentCarRarity;

	public static int OpponentRank;

	public static int OpponentStage;

	public static int AIOpponentSessionUpgradePips;

	public static CarController OpponentCarController;

	public static CarUpgradeStatus OpponentUpgradeStatus;

	public static CarPerformanceParams OpponentForcedPerformanceParams;

	public static float OpponentSessionRating;

	public static PredictedTimes OpponentPredictedTimes;

	public static float OpponentSessionEdge;

	public static CarSplineData.eLane ForcePlayerCarLane;

	private static RaceEventTrackData CurrentTrackData_;

	// Coins
	public static long CurrentBet;

	public static int InitialBet;

	public static bool FreeBet;

	public static int CurrentDurabilityCost;

	public static string OpponentName;

	public static string OpponentTeamName;

	public static int OpponentTeamPosition;

	public static int OpponentAvatarID;

	public static float AiAdvantageInSecondsPerLap;

	public static float AIStartResponseTime;

	public static float Ai_DEBUG_ONLY_ExactExpectedTime;

	public static float AiPredictedTime;

	public static float AiDitherTimePerLap;

	public static int RematchNumber;

	private static LocalSettings Settings;

	[DebugEdit]
	public static bool RecordFrameTimes;

	[DebugEdit]
	public static bool RecordAudioData;

	private static eOpponentDebugOptions _OpponentDebugOptions;

	[DebugEdit]
	public static eMatchMakeDebugOptions MatchMakeDebugOptions;

	private static bool _ForcePostRaceBettingDebugAI;

	private const string CURRENT_STREAK_KEY = "CurrentStreak";

	private static int m_CurrentStreak;

	public static RaceEventTrackData CurrentTrackData
	{
		get { return CurrentTrackData_; }
		set { CurrentTrackData_ = value; }
	}

	public static bool IsAILadderRace
	{
		// True whenever the race event manager has a current ladder race event, whatever the
		// opponent fields here hold.
		get { return RaceEventManager.CurrentLadderRaceEvent != null; }
	}

	[DebugEdit]
	public static eOpponentDebugOptions OpponentDebugOptions
	{
		get { return _OpponentDebugOptions; }
		// Each assignment also writes the value to the RaceInfo local settings and saves at once,
		// so the option persists across sessions.
		set
		{
			_OpponentDebugOptions = value;
			Settings.SetEnum("OpponentDebugOptions", value);
			Settings.Save();
		}
	}

	[DebugEdit]
	public static bool ForcePostRaceBettingDebugAI
	{
		get { return _ForcePostRaceBettingDebugAI; }
		set
		{
			_ForcePostRaceBettingDebugAI = value;
			Settings.SetBool("ForcePostRaceBettingDebugAI", value);
			Settings.Save();
		}
	}

	[DebugEdit]
	public static int CurrentStreak
	{
		get
		{
			// int.MaxValue marks the streak as not yet loaded. The first read pulls it from
			// PlayerPrefs with 0 as the default, and later reads use the cached value.
			if (m_CurrentStreak == int.MaxValue) m_CurrentStreak = PlayerPrefs.GetInt(CURRENT_STREAK_KEY, 0);
			return m_CurrentStreak;
		}
		set
		{
			m_CurrentStreak = value;
			// Writes through to PlayerPrefs on every set.
			PlayerPrefs.SetInt(CURRENT_STREAK_KEY, m_CurrentStreak);
		}
	}

	static RaceInfo()
	{
		PlayerRaceTime = -1f;
		OpponentRaceTime = -1f;
		PlayerCornerAverage = -1f;
		OpponentCornerAverage = -1f;
		RaceResultState = eRaceResultState.RaceVoid;
		OpponentRank = -1;
		OpponentStage = -1;
		AIOpponentSessionUpgradePips = 0;
		OpponentName = string.Empty;
		OpponentTeamName = string.Empty;
		OpponentTeamPosition = -1;
		OpponentAvatarID = -1;
		Ai_DEBUG_ONLY_ExactExpectedTime = 0f;
		AiPredictedTime = -1f;
		AiDitherTimePerLap = 0f;
		RematchNumber = 0;
		// Settings must exist before the two debug properties below are assigned, because their
		// setters write to it and save it.
		Settings = new LocalSettings("RaceInfo");
		m_CurrentStreak = int.MaxValue;
		// Assigning through the properties rather than the backing fields saves the loaded values
		// back to settings.
		OpponentDebugOptions = Settings.GetEnum<eOpponentDebugOptions>("OpponentDebugOptions");
		ForcePostRaceBettingDebugAI = Settings.GetBool("ForcePostRaceBettingDebugAI", DefaultForceAiBetting);
	}

	public static void RaceReset()
	{
		// Only opponent identity, rematch count, forced parameters, upgrade status and session
		// upgrade pips are cleared; race times, results and bet fields keep their values.
		PlayerForcedPerformanceParams = null;

		OpponentName = string.Empty;
		OpponentTeamName = string.Empty;
		OpponentTeamPosition = -1;
		OpponentAvatarID = -1;
		RematchNumber = 0;
		OpponentForcedPerformanceParams = null;
		OpponentUpgradeStatus = null;
		AIOpponentSessionUpgradePips = 0;
	}
}
