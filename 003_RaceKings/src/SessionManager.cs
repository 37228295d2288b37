/*
 * Tracks the player's current race-event session and works out a "perfect" lap-time rating for the
 * active car by timing it on a loaded track spline root. It also holds the skill values that come
 * back in server responses. Each unlocked frame, Update checks whether the session id or the track
 * has changed and calls Invalidate, which clears the ratings and the session record. UpdateSession
 * or EnsureSessionUpToDateIgnoringLock then runs the worker chain: it reloads the track root,
 * refreshes server player data and times the lap, first with the upgrades recorded at session
 * start and then with the current upgrades. A session record that has not been uploaded is stored
 * in the player profile and sent to the server, and the response marks it as uploaded. OnChanged
 * fires after invalidation and after rating or edge updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;
using LitJson;
using UnityEngine;

[DebuggableClass(DebugPanelFlags.None)]
public partial class SessionManager : SimpleSingleton<SessionManager>
{
    /// <summary>
    /// Threshold used by UpdateEdgeRating when it rejects a slower edge time. For example, with
    /// EdgePerfectRating 60.00 and a new time of 60.05, diff is -0.05; its size 0.05 is above 0.02,
    /// so it is logged as a warning rather than silently.
    /// </summary>
    public const float AcceptableDowngradeError = 0.02f;

    /// <summary>
    /// Invalidate sets this to a record holding only the session id.
    /// CalculateSessionRatingCoroutine replaces it with a filled record once the session timing
    /// succeeds.
    /// </summary>
    private SessionData? CurrentSessionData;

    /// <summary>
    /// Raw value written by the setter. Zero or below means "never set", and reads are clamped by
    /// the GlobalSkill getter.
    /// </summary>
    [DebugEdit(typeof(DebugSessionSkill))]
    private float GlobalSkill_;
	/// <summary>
	/// Raw track skill. Zero or below means unset, and the TrackSkill getter falls back to 1.0.
	/// </summary>
	[DebugEdit(typeof(DebugSessionSkill))]
	private float TrackSkill_;

	/// <summary>
	/// Raw track-and-class skill. SessionSkill falls back to it when no session skill is known.
	/// </summary>
	[DebugEdit(typeof(DebugSessionSkill))]
	private float TrackAndClassSkill_;

	/// <summary>
	/// Zero means no session skill yet. SetSessionSkill sets it, and Invalidate clears it. While it
	/// is zero, CalculateSessionRatingCoroutine starts a server data refresh.
	/// </summary>
	[DebugView]
	private float SessionSkill_ = 0.0f;

	/// <summary>
	/// Lap time from the session-start upgrades. It stays zero until a timing succeeds, and IsValid
	/// requires it to be positive.
	/// </summary>
	[DebugView]
	private float SessionPerfectRating = 0.0f;

	/// <summary>
	/// While true, Update skips invalidation and UpdateSession does nothing.
	/// EnsureSessionUpToDateIgnoringLock still runs.
	/// </summary>
	[DebugView]
	private bool Locked_;

    /// <summary>
    /// Lazily created cache that maps a track name to its "&lt;track&gt;_SplineData" prefab name.
    /// </summary>
    Dictionary<string, string> TrackRootPrefabNames = null;

    /// <summary>
    /// The single instantiated spline root. It is kept across scene loads and replaced only when
    /// the prefab name changes.
    /// </summary>
    GameObject TrackRoot = null;

    /// <summary>
    /// Lap count taken from the track data in LoadTrackRoot. TrackChanged compares against it, and
    /// the lap timer receives it.
    /// </summary>
    int TrackNumLaps = 0;

    // Don't interleave multiple slow session updated coroutines.
    bool IsSessionUpdating = false;

    /// <summary>
    /// Raised from Invalidate, from a successful CalculateSessionRatingCoroutine, and from every
    /// UpdateEdgeRating call, including rejected ones.
    /// </summary>
    public static event System.Action OnChanged;

	public bool Locked
	{
		get
		{
			return Locked_;
		}

		set
		{
			Locked_ = value;
		}
	}

    /// <summary>
    /// The perfect lap time scaled by the session skill, e.g. 60.0 * 1.05 = 63.0. It is zero after
    /// Invalidate.
    /// </summary>
    public float SessionRating
    {
        get
        {
            return SessionPerfectRating * SessionSkill;
        }
    }

    /// <summary>
    /// UpdateEdgeRating only ever lowers EdgePerfectRating, so this is zero or positive once the
    /// ratings are set. For example, 60.0 - 59.75 = 0.25, which FormatSessionEdge shows as 250
    /// milliseconds.
    /// </summary>
    public float SessionEdge
    {
        get
        {
			return SessionPerfectRating - EdgePerfectRating;
        }
    }

    /// <summary>
    /// Positive values are clamped to [0, SkillConfig.WorstSkill]. An unset value logs an error and
    /// reads as 1.0. The setter stores the raw value, so clamping happens only on read.
    /// </summary>
    public float GlobalSkill
    {
        get
        {
            if (GlobalSkill_ > 0.0f)
			{
                return Mathf.Clamp(GlobalSkill_, 0.0f, SkillConfig.WorstSkill);
			}

            Debug.LogError(Topic.Skill, "Getting GlobalSkill, but it's never been set, returning 1.0?!");
            return 1.0f;
        }
        set
        {
            GlobalSkill_ = value;
        }
    }

	/// <summary>
	/// Same read rule as GlobalSkill: clamp positive values, otherwise log and return 1.0.
	/// </summary>
	public float TrackSkill
	{
		get
		{
			if (TrackSkill_ > 0.0f)
			{
				return Mathf.Clamp(TrackSkill_, 0.0f, SkillConfig.WorstSkill);
			}

			Debug.LogError(Topic.Skill, "Getting TrackSkill, but it's never been set, returning 1.0?!");
			return 1.0f;
		}
		set
		{
			TrackSkill_ = value;
		}
	}

	/// <summary>
	/// Same read rule. SessionSkill and SetCurrentSkillStatsFromResponse use this getter as a
	/// fallback.
	/// </summary>
	public float TrackAndClassSkill
	{
		get
		{
			if (TrackAndClassSkill_ > 0.0f)
			{
				return Mathf.Clamp(TrackAndClassSkill_, 0.0f, SkillConfig.WorstSkill);
			}

			Debug.LogError(Topic.Skill, "Getting TrackAndClassSkill, but it's never been set, returning 1.0?!");
			return 1.0f;
		}

		set
		{
			TrackAndClassSkill_ = value;
		}
	}

    /// <summary>
    /// Shows the clamped session skill when one is known, otherwise "(not set)", so that log lines
    /// don't show the fallback as if it were real.
    /// </summary>
    public string SessionSkillDebugString
    {
        get
        {
            if (HasSessionSkill)
            {
                return SessionSkill.ToString();
            }
            else
            {
                return "(not set)";
            }
        }
    }

    /// <summary>
    /// Looks only at the raw session value. SessionSkill can still return a fallback while this is
    /// false.
    /// </summary>
    public bool HasSessionSkill
    {
        get
        {
            return SessionSkill_ > 0.0f;
        }
    }

    /// <summary>
    /// A positive raw value is clamped and returned. Otherwise the value falls through to
    /// TrackAndClassSkill, which may itself be the 1.0 default. The warning is skipped for ladder
    /// events.
    /// </summary>
    public float SessionSkill
    {
        get
        {
            if (SessionSkill_ > 0.0f)
            {
                return Mathf.Clamp(SessionSkill_, 0.0f, SkillConfig.WorstSkill);
            }

            if (RaceEventManager.CurrentRaceEventBase.GetType() != typeof(LadderRaceEvent))
            {
                // We have this warning here so we know when we want/need to get a session skill and don't have it yet.
                Debug.LogWarning(Topic.Skill, "Getting SessionSkill, but it's not been set for this session, assuming we will use TrackAndClassSkill: {0}?!", TrackAndClassSkill);
            }

            return TrackAndClassSkill;
        }
    }

    /// <summary>
    /// Stores the record in the profile under this car and event, then waits for the upload request
    /// only if the record is not already uploaded. A missing baseline or car stops it before
    /// anything is stored.
    /// </summary>
    IEnumerator SetSessionData(CarInventoryInstance carInstance, string eventName, SessionData sessionData)
    {
        PlayerProfile profile = ProfileManager.PlayerProfile;

        if (sessionData.InitialSessionCarUpgradeStatus == null)
        {
            Debug.LogError(Topic.Session, "Trying to cache sessionData: {0}, with null InitialSessionCarUpgradeStatus?!", sessionData);
            yield break;
        }

        if (carInstance == null)
        {
            Debug.LogError(Topic.Session, "SetSessionData() : carInstance is null!? Can't set session data: {0}", sessionData);
            yield break;
        }

        profile.SetSessionData(carInstance, eventName, sessionData);

        if (! sessionData.Uploaded)
        {
            yield return StartCoroutine(SessionStatusUpdateRequestCoroutine(carInstance, eventName, sessionData));
        }
    }

    /// <summary>
    /// Always stores the skill. A session record is created only when none exists and the current
    /// session id is valid; with -1 the skill is kept but no record is made.
    /// </summary>
    void SetSessionSkill(float skill)
    {
		int sessionId = SessionHelpers.CurrentSessionID (RaceEventManager.CurrentRaceEventBase);

        SessionSkill_ = skill;

        // Paranoia
        if (!CurrentSessionData.HasValue)
        {
            if (sessionId == -1)
            {
                Debug.LogError(Topic.Skill, "sessionId is -1, we are probably not in a race event :(");
                return;
            }

            SessionData sd = default(SessionData);
            sd.CurrentSessionId = sessionId;
            CurrentSessionData = sd;
        }
    }

    /// <summary>
    /// Null after Invalidate until a rating calculation succeeds. UpdateSessionInternal treats null
    /// as "needs timing".
    /// </summary>
    public CarUpgradeStatus InitialSessionCarUpgradeStatus
    {
        get
        {
            if (CurrentSessionData.HasValue)
            {
                return CurrentSessionData.Value.InitialSessionCarUpgradeStatus;
            }

            return null;
        }
    }

    /// <summary>
    /// The session id, which SessionEndsAt reads as the Unix timestamp of the session end. It is -1
    /// when there is no record.
    /// </summary>
    public int CurrentSessionId
    {
        get
        {
            if (CurrentSessionData.HasValue)
            {
                return CurrentSessionData.Value.CurrentSessionId;
            }

            return -1;
        }
    }

    /// <summary>
    /// Filled by SetCurrentSkillStatsFromResponse from "averageBet". It keeps its previous value
    /// when the field is absent.
    /// </summary>
    [DebugView]
    public float AverageBet { get; private set; }

    [DebugView]
    public int RaceCount { get; private set; }

    /// <summary>
    /// -1 when the "trackSkill" object has no "raceCount". It is left unchanged when the object
    /// itself is absent.
    /// </summary>
    [DebugView]
    public int TrackRaceCount { get; private set; }

    /// <summary>
    /// -1 when "classSkill" lacks "raceCount". It is left unchanged when the object is absent.
    /// </summary>
    [DebugView]
    public int TrackAndClassRaceCount { get; private set; }

    [DebugView]
    private string EventName()
    {
        return RaceEventManager.CurrentRaceEvent?.EventName;
    }

    [DebugView]
    private string SessionInfo()
    {
        return CurrentSessionData.ToString();
    }

    /// <summary>
    /// Reads the session id as seconds since the Unix epoch.
    /// </summary>
    [DebugView]
    private DateTime SessionEndsAt()
    {
        return DateTimeExtensions.FromUnixTimestamp(CurrentSessionId);
    }

    [DebugView]
    private TimeSpan SessionEndsIn()
    {
        return SessionEndsAt() - DateTime.UtcNow;
    }

    /// <summary>
    /// Fraction of the session that has passed, or -1 when the id, duration or server clock is
    /// unusable. For example, end 10000 and duration 3600 give start 6400; server time 8200 gives
    /// 1800 / 3600 = 0.5. The result is not clamped, so values outside 0 to 1 are possible.
    /// </summary>
    [DebugView]
    public float CurrentSessionProportion()
    {
		var endTime = CurrentSessionId;
        var durationSeconds = RaceEventManager.CurrentRaceEventBase == null ? 0 : RaceEventManager.CurrentRaceEventBase.SessionDurationSeconds;
		var startTime = endTime - durationSeconds;
		
		// The start-time check also rejects ids smaller than the duration, where the start would
		// come out as zero or negative.
		if (endTime <= 0 || startTime <= 0 || durationSeconds == 0 || ! ServerClock.ServerTimeValid)
			return -1;
		
		return (float)(ServerClock.ServerUnixTime - startTime) / (float)durationSeconds;
    }

	/// <summary>
	/// Lap time with the current upgrades. It starts equal to SessionPerfectRating and only
	/// decreases through UpdateEdgeRating.
	/// </summary>
	[DebugView]
	public float EdgePerfectRating { get; private set; }

    /// <summary>
    /// Set in LoadTrackRoot and compared in TrackChanged to detect a different track.
    /// </summary>
    public string TrackRootPrefabName { get; private set; }

    void Awake()
    {
        // Starts with cleared ratings and a record holding the present session id, so the first
        // UpdateSession sees a null baseline and times the lap.
        Invalidate();
    }

    /// <summary>
    /// Car, event and pro-pack changes all reset the session the same way. The next update then
    /// re-times because the baseline is null.
    /// </summary>
    public static void CarChanged()
    {
        SimpleSingleton<SessionManager>.Instance.Invalidate();
    }

    public static void RaceEventChanged()
    {
        SimpleSingleton<SessionManager>.Instance.Invalidate();
    }

    public static void ProPackFitted()
    {
        SimpleSingleton<SessionManager>.Instance.Invalidate();
    }

    /// <summary>
    /// True only after a rating calculation has stored both lap times; Invalidate zeroes them.
    /// </summary>
    public static bool IsValid()
    {
        return (SimpleSingleton<SessionManager>.Instance.EdgePerfectRating > 0) && (SimpleSingleton<SessionManager>.Instance.SessionPerfectRating > 0);
    }

    /// <summary>
    /// Clears both ratings and the session skill, and replaces the record with one holding only the
    /// current id (possibly -1). The cached track and lap count are left alone, so TrackChanged
    /// stays true until LoadTrackRoot runs.
    /// </summary>
    void Invalidate()
    {
        EdgePerfectRating = SessionPerfectRating = 0;
	    var id = SessionHelpers.CurrentSessionID(RaceEventManager.CurrentRaceEventBase);
        CurrentSessionData = new SessionData() { CurrentSessionId = id };
        SessionSkill_ = 0.0f;	// Have to make sure this is same as -1, we will query the server when we next are in a race login state.

        AnalyticsManager.OnSessionInvalidate();
        NotifyChanged();
    }

    /// <summary>
    /// A valid current id (not -1) counts as a change when the stored id is -1 or different. For
    /// example, stored -1 with current 5000 gives true; current -1 always gives false.
    /// </summary>
    private bool SessionChanged()
    {
        int id = SessionHelpers.CurrentSessionID(RaceEventManager.CurrentRaceEventBase);

        return ((CurrentSessionId == -1) || (CurrentSessionId != id)) && (id != -1);
    }

    /// <summary>
    /// Per-frame poll. It only invalidates; the slower recalculation waits for an explicit
    /// UpdateSession call.
    /// </summary>
    void Update()
    {
        // Disable recalculation if locked.
        if (Locked)
		{
			return;
		}

        if (SessionChanged() || TrackChanged())
        {
			Invalidate();
        }
    }

    public IEnumerator UpdateSession(WrappedValue<bool> result)
    {
        // May return null when there is nothing to do, so callers must check before starting it.
        return UpdateSessionInternal(result, false);
    }

    /// <summary>
    /// Waits for the player car to finish loading. Then it either waits for an update already in
    /// progress or starts one that ignores Locked.
    /// </summary>
    public IEnumerator EnsureSessionUpToDateIgnoringLock()
    {
        while (IsLapTimeCarLoading())
            yield return null;

        // It's being updated, wait for that instead.
        if (IsSessionUpdating)
        {
            int waitCount = 0;
            while (IsSessionUpdating)
            {
                waitCount++;
                // Logs every 150 frames of waiting (frames 150, 300, and so on) instead of every
                // frame.
                if (waitCount % 150 == 0)
                {
                    Debug.LogWarning(Topic.Session, "Waiting a long time for the session update to complete!");
                }

                yield return null;
            }
        }
        else
        {
            // UpdateSessionInternal returns null when none of its gates pass, so there may be
            // nothing to start.
            IEnumerator coro = UpdateSessionInternal(null, true);

            if (coro != null)
            {
                yield return StartCoroutine(coro);
            }
        }
    }

    /// <summary>
    /// Gatekeeper that returns null when locked (unless bypassed), already updating, with no usable
    /// car, or with nothing changed. Otherwise it returns the worker coroutine without starting it.
    /// result is reset only when the gates pass.
    /// </summary>
    IEnumerator UpdateSessionInternal(WrappedValue<bool> result, bool bypassLock)
    {
        if (Locked && (! bypassLock))
        {
            return null;
        }

        // Already doing it.
        if (IsSessionUpdating)
        {
            return null;
        }

        // Must have a car
        if (GetLapTimeCar() == null)
        {
            return null;
        }

        if (result != null)
        {
            result.Reset();
        }

        // The three checks are read before the worker runs Invalidate, which changes
        // CurrentSessionId and clears the baseline.
        bool sessionChanged = SessionChanged();
        bool needsTiming = (InitialSessionCarUpgradeStatus == null) && (ProfileManager.PlayerProfile.GetActiveCar() != null);  // hmmpf, resetting a car can lead to valid null from PlayerProfile. Hack bail if we need to update for this.
        bool trackChanged = TrackChanged();

        if (!sessionChanged && !needsTiming && !trackChanged)
        {
            return null;
        }

        return UpdateSessionInternal(result, sessionChanged, needsTiming, trackChanged);
    }

    /// <summary>
    /// Holds IsSessionUpdating for the whole run so that a concurrent call returns null or waits.
    /// Scenes whose names start with "Track" are skipped, but the flag is still cleared.
    /// </summary>
    IEnumerator UpdateSessionInternal(WrappedValue<bool> result, bool sessionChanged, bool needsTiming, bool trackChanged)
    {
        IsSessionUpdating = true;

        // Don't think we ever want to timer the track in Track scene.
        string sceneName = ApplicationExtension.loadedLevelName;
        if (sceneName.StartsWith("Track"))   // (-:
        {
            Debug.LogWarning(Topic.Session, "Refusing to recalculate session info while in scene {0}", sceneName.Quote());
        }
        else
        {
			// Read before Invalidate so the assert can confirm that Invalidate stored the same id.
			int currentSessionId = SessionHelpers.CurrentSessionID(RaceEventManager.CurrentRaceEventBase);
	        if (sessionChanged || trackChanged)
		        Invalidate();
		        
		    Debug.Assert(currentSessionId == CurrentSessionId, "oops!");
		        
            // Must come before the rating calculation, because lap timing uses GetTrackRoot and
            // TrackNumLaps.
            LoadTrackRoot(RaceEventManager.CurrentRaceEventBase);

            // Waited on here, unlike the fire-and-forget refresh inside
            // CalculateSessionRatingCoroutine.
            yield return StartCoroutine(RaceEventManager.UpdateServerPlayerDataForRaceEvent(new GenericStatus(), RaceEventManager.CurrentRaceEventBase));     // paranoia
            yield return StartCoroutine(CalculateSessionRatingCoroutine(result));
        }

        IsSessionUpdating = false;
    }

    /// <summary>
    /// Converts seconds to whole milliseconds, rounding down, and adds the localized abbreviation.
    /// For example, 0.25 gives "250"; -0.0005 gives floor(-0.5) = -1.
    /// </summary>
    public static string FormatSessionEdge(float sessionEdge)
    {
        return string.Format("{0}{1}",
                             (int) Math.Floor((sessionEdge * 1000f)),
                             Language.Get("TEXT_MILLISECONDS_ABBREVIATION"));
    }

    public static string SessionEdgeText()
    {
        return FormatSessionEdge(SimpleSingleton<SessionManager>.Instance.SessionEdge);
    }

    public static string MysteryEdgeText()
    {
        return "???";
    }

    /// <summary>
    /// Localized edge label and formatted edge value, joined by a space.
    /// </summary>
    public static string SessionEdgeTextWithLabel()
    {
        return "{0} {1}".Args(
            Language.Get("TEXT_UPGRADES_SCREEN_EDGE"),
            SessionEdgeText());
    }

	/// <summary>
	/// Two decimals in the current culture, e.g. 63.456 gives "63.46".
	/// </summary>
	public static string FormatSessionRating(float rating)
	{
        return rating.ToString("F2");
	}

    public static string SessionRatingText()
    {
        return FormatSessionRating(SimpleSingleton<SessionManager>.Instance.SessionRating);
    }

    /// <summary>
    /// Checks the current event's track and lap count vs the cached ones
    /// </summary>
    /// <returns><c>true</c> if the track or lap count is changed, <c>false</c> otherwise.</returns>
    private bool TrackChanged()
    {
        // A missing or expired event never counts as a change. Otherwise the lap count is compared
        // first, then the prefab name for the track of the current session.
        RaceEventBase rewBase = RaceEventManager.CurrentRaceEventBase;

        if (rewBase == null || rewBase.GetType() == typeof(ExpiredRaceEvent))
        {
            return false;
        }

        RaceEventTrackData tnd = CurrentTrackData(rewBase);

        if (TrackNumLaps != tnd.Laps)
        {
            return true;
        }

        string newRootName = MakeTrackRootPrefabName(tnd.TrackName);

        if (TrackRootPrefabName != newRootName)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Memoizes the name per track, so repeated per-frame calls reuse the cached string.
    /// </summary>
    private string MakeTrackRootPrefabName(string trackName)
    {
        if (TrackRootPrefabNames == null)
        {
            TrackRootPrefabNames = new Dictionary<string, string>();
        }

        string newRootName = string.Empty;

        if (!TrackRootPrefabNames.TryGetValue(trackName, out newRootName))
        {
            TrackRootPrefabNames[trackName] = newRootName = trackName + "_SplineData";
        }

        return newRootName;
    }

    // Executive decision: never kill track root. This is only used for pre-computing race positions, which will
    // be the same for all scenes for this event/car/config settings.
    public void LoadTrackRoot(RaceEventBase raceEvent)
    {
        // The lap count is refreshed on every call. The prefab is replaced only when its name
        // differs, and the name is stored before loading, so TrackChanged sees the new name even
        // if Resources.Load finds nothing.
        RaceEventTrackData tnd = CurrentTrackData(raceEvent);
        TrackNumLaps = tnd.Laps;

        string newRootName = MakeTrackRootPrefabName(tnd.TrackName);

        if (newRootName != TrackRootPrefabName)
        {
            TrackRootPrefabName = newRootName;

            // Destroy existing TrackRoot if we have one
            if (TrackRoot != null)
            {
                UnityEngine.Object.Destroy(TrackRoot);
            }

            UnityEngine.Object prefab = Resources.Load(TrackRootPrefabName);

            if (prefab != null)
            {
                TrackRoot = UnityEngine.Object.Instantiate(prefab) as GameObject;
                // Keeps the spline root alive across scene loads, so only a track change replaces
                // it.
                UnityEngine.Object.DontDestroyOnLoad(TrackRoot);
            }
        }
    }

    public GameObject GetTrackRoot()
    {
        // Callers need LoadTrackRoot to have run and found a prefab first.
        Debug.Assert(TrackRoot != null, "TrackRoot can't be null!");
        return TrackRoot;
    }

    /// <summary>
    /// Builds this session's record and times the lap with the session-start upgrades to set both
    /// ratings. If the current upgrades differ, it times again with them to improve the edge. It
    /// then starts the upload and signals success. Any early exit leaves result in its reset state
    /// and the ratings unchanged.
    /// </summary>
    IEnumerator CalculateSessionRatingCoroutine(WrappedValue<bool> result)
    {
        #region Paranoid Guard Code
        int sessionId = SessionHelpers.CurrentSessionID(RaceEventManager.CurrentRaceEventBase);
        // Guards against the event's session moving on since the last Invalidate; timing against a
        // stale id would mislabel the record.
        if (sessionId != CurrentSessionId)
        {
            AnalyticsManager.OnSessionIdMismatch(CurrentSessionId, sessionId);
            Debug.LogError(Topic.Session, "Session ID mismatch: {0} != {1}", sessionId, CurrentSessionId);
            yield break;
        }
        #endregion

        if (result != null)
        {
            result.Reset();
        }

        // Have to have a activePlayer.
        PlayerProfile profile = ProfileManager.PlayerProfile;
        if (profile == null)
        {
            Debug.LogError(Topic.Session, "Can not calculate session rating as player profile is null!");
            yield break;
        }

        Car activeCar = profile.GetActiveCar();
        if (activeCar == null)
        {
            Debug.LogError(Topic.Session, "Can not calculate session rating as there is no active car!");
            yield break;
        }

        SessionData sessionData = default(SessionData);

        string eventName = RaceEventManager.CurrentRaceEventBase.EventName;
        CarInventoryInstance CarInstance = activeCar.CarInstance;

        // After Invalidate the record has an id but no baseline. Its baseline and upload flag are
        // taken from the profile's record when that record belongs to this session; otherwise the
        // current upgrades are recorded as the baseline.
        if (CurrentSessionData.HasValue && CurrentSessionData.Value.InitialSessionCarUpgradeStatus == null)
        {
            sessionData = CurrentSessionData.Value;
            SessionData? sessionDt = profile.GetSessionData(CarInstance, eventName);
            if (sessionDt.HasValue && (sessionDt.Value.CurrentSessionId == CurrentSessionId))
            {
                sessionData.InitialSessionCarUpgradeStatus = sessionDt.Value.InitialSessionCarUpgradeStatus;
                sessionData.Uploaded = sessionDt.Value.Uploaded;
            }
            else
            {
                sessionData.InitialSessionCarUpgradeStatus = CarInstance.Status.CarUpgradeStatus.Copy();
            }
        }
        else
        {
            // The record already has a baseline. The profile record is used whole when its id
            // matches, otherwise a fresh record is built that is not yet uploaded.
            SessionData? sessionDt = profile.GetSessionData(CarInstance, eventName);
            if (sessionDt.HasValue && (sessionDt.Value.CurrentSessionId == CurrentSessionId))
            {
                sessionData = sessionDt.Value;
            }
            else
            {
                // Decl defaults above:
                // bool Uploaded = false
                sessionData.InitialSessionCarUpgradeStatus = CarInstance.Status.CarUpgradeStatus.Copy();
            }
        }
        // Makes sure the stored and uploaded record carries this session's id in every branch.
        sessionData.CurrentSessionId = CurrentSessionId;

	    CarPhysics carPhysics = GetLapTimeCar();

        // IF we will be needing to calc the session skill from the server, kick off an asynchronous update to gather player
        // ladder, track etc setting.
        if (carPhysics && RaceEventManager.CurrentRaceEventName != null)
        {
            // Only when the session skill is unknown. It is started without waiting, so it runs
            // alongside the timing below.
            if (SessionSkill_ == 0.0f)
            {
                StartCoroutine(RaceEventManager.UpdateServerPlayerDataForRaceEvent(new GenericStatus(), RaceEventManager.CurrentRaceEventBase));
            }
        }

        LapCalculationResult lapResult = new LapCalculationResult();
        yield return StartCoroutine(CalculateLapTimeCoroutine(lapResult, sessionData.InitialSessionCarUpgradeStatus, carPhysics));

        float sessionRatingTime = lapResult.Time;
        // A time of zero or less is the lap timer's failure code.
        if (sessionRatingTime <= 0f)
        {
            yield break;
        }

        SessionPerfectRating = sessionRatingTime;
        // The edge starts equal to the session rating and is lowered only by a faster
        // current-upgrade time.
        EdgePerfectRating = SessionPerfectRating;

        // Stored only after a successful timing, so the baseline becomes non-null here and later
        // updates stop reporting needsTiming.
        CurrentSessionData = sessionData;

        // If the current car upgrades are different to the original when this session started, then the EdgeRating
        // will need to be recalculated (otherwise EdgeRating == SessionRating).
        if (!sessionData.InitialSessionCarUpgradeStatus.EqualTo(CarInstance.Status.CarUpgradeStatus))
        {
            lapResult.Reset();
            yield return StartCoroutine(CalculateLapTimeCoroutine(lapResult, CarInstance.Status.CarUpgradeStatus, carPhysics));
            float edgeRatingTime = lapResult.Time;
            if (edgeRatingTime > 0f)
            {
                // UpdateEdgeRating accepts this only if it is faster than the session time.
                UpdateEdgeRating(edgeRatingTime);
            }
        }

        // Ladder events are not uploaded. The upload runs without waiting, so result is set before
        // the server replies.
        if ((!sessionData.Uploaded) && (RaceEventManager.CurrentRaceEventBase.GetType() != typeof(LadderRaceEvent)))
        {
            StartCoroutine(SetSessionData(CarInstance, eventName, sessionData));
        }

        if (result != null)
        {
            result.Set(true);
        }

        NotifyChanged();
    }

    public bool IsLapTimeCarLoading()
    {
        return CarLoader.GetCarLoading(CarLoader.eSlot.Player);
    }

    /// <summary>
    /// Returns null while the player car loads, when it is missing, or when it is inactive.
    /// Otherwise it returns its CarPhysics component.
    /// </summary>
    private CarPhysics GetLapTimeCar()
    {
        if (CarLoader.GetCarLoading(CarLoader.eSlot.Player))
        {
            return null;
        }

        GameObject car = CarLoader.GetCar(CarLoader.eSlot.Player);

        if (car == null)
        {
            return null;
        }
        else if (!car.activeInHierarchy)
        {
            Debug.LogWarning(Topic.Session, "Not returning car as it's inactive");
            return null;
        }

        return car.GetComponent<CarPhysics>();
    }

    /// <summary>
    /// Times the given car on the current track root for TrackNumLaps using the given upgrade
    /// status, and writes into result. A missing car or object leaves result untouched.
    /// </summary>
    IEnumerator CalculateLapTimeCoroutine(LapCalculationResult result, CarUpgradeStatus carUpgradeStatus, CarPhysics carPhysics)
    {
        if (carPhysics == null)
        {
            Debug.LogError(Topic.Session, "Could not find car to calculate session rating, probably waiting for async load?!");
            yield break;
        }

        if (carPhysics.gameObject == null)
        {
            Debug.LogError(Topic.Session, "carPhysics object for session timing has a null gameObject!? Bailing on timing.");
            yield break;
        }

        LapTimer lapTimer = new LapTimer(carPhysics.gameObject, GetTrackRoot());

        yield return StartCoroutine(lapTimer.TimeTheTrackPerfectCoroutine(result, carUpgradeStatus, TrackNumLaps));

        // Paranoi debug.
        PredictedTimes predTims = default(PredictedTimes);
        // predTims exists only for the error log below.
        predTims.FromLapCalculationResult(result);

        if (result.Time <= 0) // zero is error code
        {
            Debug.LogError(Topic.Session, "Session manager: can't predict session times!? For {1}. Details: {2}",
                           predTims, TrackRootPrefabName, result);
        }
    }

    /// <summary>
    /// Resolves the player car when called and returns the enumerator unstarted; the caller must
    /// start it.
    /// </summary>
    public IEnumerator CalculateLapTimeCoroutine(LapCalculationResult result, CarUpgradeStatus carUpgradeStatus)
    {
        CarPhysics carPhysics = GetLapTimeCar();
        return CalculateLapTimeCoroutine(result, carUpgradeStatus, carPhysics);
    }

    // Assume rating is better (lower) than current rating. Sanity check it.
    public void UpdateEdgeRating(float edgeRating)
    {
        // Only strictly faster times are accepted. An equal or slower time is logged and dropped,
        // but listeners are still notified.
        if (edgeRating < EdgePerfectRating)
        {
            Debug.Log(Severity.None, Topic.Session, "Updating edge rating from {0} to {1}", EdgePerfectRating, edgeRating);
            EdgePerfectRating = edgeRating;
        }
        else
        {
            // what would our new skill be, if not?
            float diff = EdgePerfectRating - edgeRating; // Negative if worse
            // For example, with the current value 60.00 and a new time of 60.01, diff is -0.01,
            // which is within 0.02, so it is logged without a warning.
            Debug.Log(Mathf.Abs(diff) > AcceptableDowngradeError ? Severity.Warning : Severity.None, Topic.Session, "Disallowing negative Edge update of {0}", diff);
        }

        // Notify that something's changed.
        NotifyChanged();
    }

    private void NotifyChanged()
    {
        if (OnChanged != null)
        {
            OnChanged();
        }
    }

    /// <summary>
    /// Sends a GameSparks log event with the car variant, car id, event name and the record as
    /// JSON. On a reply without errors, it marks the in-memory and profile copies uploaded only if
    /// each still matches the sent record, so a record replaced meanwhile stays pending. Error
    /// replies are ignored.
    /// </summary>
    private IEnumerator SessionStatusUpdateRequestCoroutine(CarInventoryInstance carInventoryInstance, string eventName, SessionData sessionData)
    {
        const string eventKey = "SessionStatusUpdateRequest";
		
        yield return new LogEventRequest().SetEventKey(eventKey)
												.SetEventAttribute("carVariant",              carInventoryInstance.Item.CarVariantID)
												.SetEventAttribute("carVariantDiscriminator", carInventoryInstance.CarID)
												.SetEventAttribute("eventName",               eventName)
                                                .SetEventAttribute("sessionData",             new GSRequestData(JsonMapper.ToJson(sessionData)))
                                                .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Session_UpdateStatus)
                                                .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Session_UpdateStatus)
                                                .AwaitResponse(Topic.Session, ResponseFlags.AllowEmpty, response =>
        {
            if (response.HasErrors)
            {
                return;
            }
			else
			{
                try
                {
                    // Checked at reply time because Invalidate or a new calculation may have
                    // replaced the record while the request was pending.
                    if (CurrentSessionData.HasValue && CurrentSessionData.Value.EqualTo(sessionData))
                    {
                        sessionData.Uploaded = true;
                        CurrentSessionData = sessionData;
                    }

                    PlayerProfile profile = ProfileManager.PlayerProfile;

                    SessionData? profileSessionData = profile.GetSessionData(carInventoryInstance, eventName);
                    if (profileSessionData.HasValue && profileSessionData.Value.EqualTo(sessionData))
                    {
                        // SessionData is a struct, so the flag is set on a local copy and written
                        // back to the profile.
                        SessionData cp = profileSessionData.Value;
                        cp.Uploaded = true;
                        profile.SetSessionData(carInventoryInstance, eventName, cp);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions in the response handler are recorded rather than allowed to
                    // escape the callback.
                    CrashlyticsExtensions.RecordException(Topic.Session, e, "{0}()", eventKey);
                }
			}
        });
    }

    /// <summary>
    /// Reads "skill", "trackSkill", "classSkill", "raceCount" and "averageBet". Missing skills fall
    /// back along the chain class ← track ← global, and missing top-level fields keep their
    /// previous values. Returns false when a top-level field is absent, except in ladder events,
    /// where absence is accepted.
    /// </summary>
    public bool SetCurrentSkillStatsFromResponse(GSData data)
    {
        if (data == null)
        {
            Debug.LogError(Topic.Session, "SetCurrentSkillStatsFromResponse() passed null data!?");
            return false;
        }

		bool isLadderEvent = RaceEventManager.CurrentRaceEventBase != null && RaceEventManager.CurrentRaceEventBase.GetType() == typeof(LadderRaceEvent);

		bool ret = true;

        // Can return empty object -- in which case default skills
        // SKILL:
        float? serverSkill = data.GetFloat("skill");
        if (serverSkill.HasValue)
        {
            GlobalSkill = serverSkill.Value;
        }
		else if (! isLadderEvent)
		{
			ret = false;
			Debug.LogError(Topic.Skill, "[skill] is not present in the server response");
		}

        // track skill info:
        GSData trackSkillDt = data.GetGSData("trackSkill");
        if (trackSkillDt != null)
        {
            float? trkSkill = trackSkillDt.GetFloat("skill");
            if (trkSkill.HasValue)
            {
                TrackSkill = trkSkill.Value;
            }
            else
            {
                // Goes through the getter, so the fallback is the clamped global skill or 1.0 if
                // that was never set.
                TrackSkill = GlobalSkill;
            }

            int? trkRaceCd = trackSkillDt.GetInt("raceCount");
            if (trkRaceCd.HasValue)
            {
                TrackRaceCount = (int) trkRaceCd.Value;
            }
            else
            {
                TrackRaceCount = -1;
            }
        }
        else
        {
            // With no track object at all, TrackRaceCount keeps its previous value.
            TrackSkill = GlobalSkill;
        }

        // trackAndClass skill info:
        GSData trackAndClassDt = data.GetGSData("classSkill");
        if (trackAndClassDt != null)
        {
            float? trackAndClassSkill = trackAndClassDt.GetFloat("skill");
            if (trackAndClassSkill.HasValue)
            {
                TrackAndClassSkill_ = trackAndClassSkill.Value;
            }
            else
            {
                TrackAndClassSkill = TrackSkill;
            }

            int? trackAndClassRaceCd = trackAndClassDt.GetInt("raceCount");
            if (trackAndClassRaceCd.HasValue)
            {
                TrackAndClassRaceCount = (int) trackAndClassRaceCd.Value;
            }
            else
            {
                TrackAndClassRaceCount = -1;
            }
        }
        else
        {
            // Reads TrackSkill after it has been set above, so this order is needed for the
            // fallback chain.
            TrackAndClassSkill = TrackSkill;
        }

        int? raceCd = data.GetInt("raceCount");
        if (raceCd.HasValue)
        {
            RaceCount = (int) raceCd.Value;
        }
		else if (! isLadderEvent)
		{
			ret = false;
			Debug.LogError(Topic.Skill, "[raceCount] is not present in the server response");
		}

        float? avBet = data.GetFloat("averageBet");
        if (avBet.HasValue)
        {
            AverageBet = avBet.Value;
        }
		else if (! isLadderEvent)
		{
			ret = false;
			Debug.LogError(Topic.Skill, "[averageBet] is not present in the server response");
		}

		return ret;
    }

    /// <summary>
    /// Reads the skill fields from the response's ScriptData.
    /// </summary>
    public bool SetCurrentSkillStatsFromResponse(GameSparks.Core.GSTypedResponse response)
    {
        return SetCurrentSkillStatsFromResponse(response.ScriptData);
    }

    /// <summary>
    /// Accepts the server's session skill only when its end time matches the local session id, or
    /// when no local session is known. For example, local 5000 with server 5000 is stored; server
    /// 8600 is logged and discarded. Returns true only when stored.
    /// </summary>
    public bool SetSessionSkillFromResponse(GSData data, string eventName)
    {
        if (data == null)
        {
            Debug.LogError(Topic.Session, "SetSessionSkillFromResponse() passed null data!?");
            return false;
        }

        int? sessionEndTime = data.GetInt("sessionEndTime");
        float? sessionSkill = data.GetFloat("sessionSkill");

        if (sessionSkill.HasValue && sessionEndTime.HasValue)
        {
            if (sessionEndTime.Value == CurrentSessionId || (CurrentSessionId == -1))
            {
                SetSessionSkill(sessionSkill.Value);
                return true;
            }
            else
            {
                Debug.LogError(Topic.Skill, "Network session end time: [{0}] != [{1}] - local session end time. Discarding network value [{2}], leaving SessionSkill at: [{3}] for: [{4}]",
                    sessionEndTime, CurrentSessionId, sessionSkill, SessionSkillDebugString, eventName);
            }
        }
        else if (RaceEventManager.CurrentRaceEventBase.GetType() != typeof(LadderRaceEvent)) // do we have data?
        {
            Debug.LogError(Topic.Skill, "We do not have sessionEndTime [{0}] and sessionSkill [{1}] from the server", sessionEndTime, sessionSkill);
        }

        return false;
    }

    public bool SetSessionSkillFromResponse(GameSparks.Core.GSTypedResponse response, string eventName)
    {
        // Reads the session skill fields from the response's ScriptData.
        return SetSessionSkillFromResponse(response.ScriptData, eventName);
    }
    
    
    /// Returns the RaceEventTrackData to for the given race event and current session.
    /// This function should always be used to avoid track inconsistencies caused due to not specifying the correct session id.
    public RaceEventTrackData CurrentTrackData(RaceEventBase raceEvent)
    {
        // With no session id, the current server time is used instead, so the track is chosen by
        // the present time rather than by the session.
        int id = (CurrentSessionId == -1) ? ServerClock.ServerUnixTime : CurrentSessionId;
        RaceEventTrackData retVal = SessionHelpers.CurrentTrackData(raceEvent, id);
        
        if (CurrentSessionId == -1)
        {
            Debug.LogWarning("AAARGH CurrentSessionId: {0} (use time fallback) gives track: {1}; spline: {2}; event: {3}", CurrentSessionId, ValueUtils.ToString(retVal.TrackName), ValueUtils.ToString(TrackRootPrefabName), ValueUtils.ToString(raceEvent));
        }
        
        return retVal;
    }
}
