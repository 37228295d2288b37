/*
 * Runs the first-time-user tutorial on the race track as a per-frame state machine. It works in
 * one of three modes, chosen from the loaded scene and the player's profile: a solo drift and
 * handbrake lesson with endless laps, a two-lap race against a set opponent, or throttle reminders
 * only. Each frame, Update first advances four ChangeMonitor edge detectors (corner, brake line,
 * throttle, handbrake), then runs the active mode's switch on TutorialState, which moves on
 * through SetState. SetState and SetSubState look up an Inspector-built HudState for the new state
 * and apply its time pause, control owner, button and thumb hints, objective text and objects to
 * fade in. Sub-states lay stay-in-blue and throttle feedback over the main state's HUD and hand
 * the HUD back when they clear.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

[DebuggableClass(DebugPanelFlags.None)]
public class OnboardingLogic : MonoBehaviour
{
    #region Enums

    /// <summary>
    /// Selected in SetSceneParameters: Part1 is the solo lesson with no opponent and 999 laps,
    /// Part2 the race against the configured opponent, Part3 the reminder-only mode used outside
    /// the tutorial scene for players below rank 2.
    /// </summary>
    public enum OnboardingMode
    {
        Part1,
        Part2,
        Part3
    }

    /// <summary>
    /// States for both the main TutorialState and the overlaid TutorialSubState. HudState.State
    /// stores one of these in serialized Inspector data, and Unity serializes enums by their
    /// integer value, so the explicit numbers below fix the values that existing HudState entries
    /// refer to.
    /// </summary>
    public enum OnboardingState
    {
        Loading,                        // Allows User to watch the car rolling round.

        Test,

        AIControlSecondStraight,
        AIControlFirstCorner,

        OnStraight,                     // We're on a straight - encourage the user to "hold" the throttle. 

        ExplainDrifting,                // Explain to the user that the corner will be drifted by the AI 
        PlayerBlueZoneTooSlow,          // User has entered the corner too early.
        PlayerBlueZoneTooFast,          // User has entered the corner too late.

        Drifting,                       // AI is drifting - watching their performance at entering the blue zone.

        WaitingForFullThrottle,         // Explain to the user that pressing the throttle continually will mean faster speed.

        PlayerLetGoOfThrottle,          // The user performed badly at entering the corner.
        ApproachingHandbrakeExplain,    // Explains to the user when they need to press the handbrake button
        ExplainHandbrake,               // Explain to the user only the handbrake must be used in this way
        /// <summary>
        /// Pinned to 22, which leaves 13 to 21 unused. Every later member counts on from here
        /// unless it is pinned as well.
        /// </summary>
        CompleteScreen = 22,
        Complete,

        AIControlFirstStraight,

#region MP State Machine - copied from the CarAIController as this is the same logic
        /// <summary>
        /// Value 25. SetSubState treats it as "no overlay", and CurrentOnboardingState returns it
        /// when no instance exists.
        /// </summary>
        None,

        IntroCams,

        WaitForHandbrake = 27,
        WaitForThrottle,
        PlayerReleasedHandbrakeEarly,

        // Used for multiplayer - can't control what happens before the green light
        WaitForGreenLight,
        FalseStart,
        ReleaseHandbrakeNow,
        JustLaunched,
        WaitingForThrottle,
        NotAccelerating,
        Racing,
        Won,
        Lost,
#endregion
        
        WaitingForHandbrakeCornerStart = 41,
        CheckForGoodHandbrake,
        WaitForNextBrakeLine,
        WaitToLeaveCorner,
    }

    public enum ThumbState
    {
        Off,
        Tapping,
        Held
    }
    #endregion Enums

    #region Public
    [DebugPanelClassInstance]
    public static OnboardingLogic Instance { get; private set; }

    /// <summary>
    /// While true, WaitForOfflineFTUE keeps any coroutine that waits on it looping frame by frame.
    /// </summary>
    public static bool RunningOfflineFTUE { get; set; }
    /// <summary>
    /// Stored in PlayerPrefs as an integer, so it persists across sessions; any non-zero stored
    /// value reads back as true.
    /// </summary>
    public static bool OfflineFTUEProfileSyncPending
    {
        get
        {
            return PlayerPrefs.GetInt ("OfflineFTUEProfileSyncPending", 0) != 0;
        }
        set
        {
            PlayerPrefs.SetInt ("OfflineFTUEProfileSyncPending", value ? 1 : 0);
        }
    }

    // For testing the FTUE milestone achievements.
    public int TotalGoodCornerCount { get; private set; }
    #endregion Public

    #region Private

    private const Topic LogTopic = Topic.Tutorial;

    /// <summary>
    /// Main tutorial state. Written through SetState, except in SetSceneParameters, which sets
    /// Racing directly for Part3 without applying a HUD state.
    /// </summary>
    [DebugView]
    private OnboardingState TutorialState;

    public GameObject OnboardingUI;
    public UnityEngine.UI.Text TargetScoreDisplay;
    public TextLocalised Objective;   // The objective text    
    [SerializeField] private GameObject ThrottleTap;
    [SerializeField] private GameObject ThrottleHold;
    [SerializeField] private GameObject BrakeHold;

    public int TimesToBeatTargetScore = 3;

    public OnboardingMode CurrentOnboardingMode = OnboardingMode.Part1;
    [SerializeField] private bool showThumbs;
    [SerializeField] private bool pauseInFirstDrift = true;

    #region Part 1

    /// <summary>
    /// Corner score a drift must reach or exceed to count as good in the Drifting state. It is also
    /// reported to analytics and passed as the formatted objective parameter.
    /// </summary>
    public static float DriftPassScore = 8f;
    [SerializeField] private Color HandbrakeMessageColor;
    /// <summary>
    /// Added back after subtracting the zone's perfect handbrake offset, so the car is held
    /// slightly past the ideal handbrake point when the handbrake is explained.
    /// </summary>
    [SerializeField] private float HandbrakeLineOffset = 0.65f;
    #endregion

    #region Part 2

    public CarPerformanceParams FTUECarPerformanceParams;
    public CarPerformanceParams FTUEOpponentPerformanceParams;
    public float FirstRaceOpponentTime = 46f;
    public string FTUECarVariant = "ToyotaGT86_Stock_A/Blue";
    public string FTUEOpponentVariant = "Subaru_Impreza_WRX_STI_2015/Blue1";

    #endregion
    #region Part 3

    #endregion
    /// <summary>
    /// The time scale restored on unpause. Loading and Part2 Loading re-capture it after Testdroid
    /// speed-up, so unpausing returns to the sped-up rate rather than a fixed 1.
    /// </summary>
    private float OriginalTimeScale;
    #region Hud

    [SerializeField] private float FadeSpeed = 0.33f;

    /// <summary>
    /// Final bar height reached by RevealLetterboxing and the starting height for HideLetterboxing.
    /// Awake instead starts Part1 with 320-unit bars.
    /// </summary>
    [SerializeField] private float LetterboxSize = 90f;

    public GameObject Part1;
    public GameObject Part2;

    [SerializeField]
    private List<HudState> Part1HudStates;
    [SerializeField]
    private List<HudState> Part2HudStates;
    [SerializeField]
    private List<HudState> Part3HudStates;

    /// <summary>
    /// One of the three per-mode lists, assigned in SetSceneParameters. The UpdateState lookup
    /// searches only this list, so a state with no matching entry leaves the HUD unchanged.
    /// </summary>
    private List<HudState> HudStates;
    private HudState CurrentHudState;
    #endregion

    #region Part 1

    // Letterboxes
    [SerializeField] private Image TopBar;
    [SerializeField] private Image BottomBar;
    [SerializeField] private Image FadeBar;

    [SerializeField] private GameObject CheckboxRoot;
    [SerializeField] private GameObject ThrottleMessage;
    /// <summary>
    /// Used only in ExplainDrifting. Speed is in radians per second of unscaled state time, scale
    /// is the needle swing either side of 70, and the offset shifts the throttle-down hint ahead of
    /// the needle phase.
    /// </summary>
    [SerializeField] private float FTUE_NeedleBounceSpeed = 6f;
    [SerializeField] private float FTUE_NeedleBounceScale = 12f;
    [SerializeField] private float FTUE_NeedleBounceThrottleDownOffset = 1f;
    /// <summary>
    /// Taken in Awake from the first object of the sixth Part1 HUD state and moved under the boost
    /// drift meter. It is no longer a child of this object, which is why OnDestroy destroys it by
    /// hand.
    /// </summary>
    [HideInInspector]
    public Transform KeepInBlueObject;
    [SerializeField] private Image HandbrakeOnLine;
    /// <summary>
    /// Latches so the handbrake line pops in once per approach in WaitForNextBrakeLine; it clears
    /// only when the car reports no next drift zone.
    /// </summary>
    private bool SeenHandbrakeOnLine;
    /// <summary>
    /// Anchored Y positions for the handbrake line. The lower value is used once the checkboxes are
    /// on screen, so the line doesn't overlap them.
    /// </summary>
    [SerializeField] private float HandbrakeOnLineInitialHeight = 430f;
    [SerializeField] private float HandbrakeOnLineHeightWithTicks = 370f;

    /// <summary>
    /// True while the explanatory HUD object is showing instead of the plain objective and
    /// checkboxes. Several states swap the two and flip this flag so the swap happens only once.
    /// </summary>
    [DebugView] private bool ExplainAtCorner = true;
    /// <summary>
    /// Leaky counter for EnsureThrottlePressed: it grows while the throttle is up and drains while
    /// it is down, never going below zero.
    /// </summary>
    private float ThrottleReleaseTime;
    private int DriftZonesDone;
    private bool InDriftZone;
    private bool JustFinishedDriftZone;

    /// <summary>
    /// Localisation keys indexed by good-drift count minus one, with both banner lines of a message
    /// in each row. The second and third rows share their first key.
    /// </summary>
    private string[,] CornerMessages = new string[,] { { "TEXT_FTUE_BEATEN_TARGET_ONCE_LINE_1", "TEXT_FTUE_BEATEN_TARGET_ONCE_LINE_2" }, { "TEXT_FTUE_BEATEN_TARGET_TWICE_LINE_1", "TEXT_FTUE_BEATEN_TARGET_TWICE_LINE_2" }, { "TEXT_FTUE_BEATEN_TARGET_TWICE_LINE_1", "TEXT_CONGRATULATIONS" } };
    #endregion
    #region HUD Peices and States
    public enum ControlState
    {
        Off,
        Flashing,
        Default
    }

    public enum HudControlState
    {
        Off,
        Flashing,
        Default
    }

    public enum HudThumbState
    {
        Off,
        Tapping,
        Held
    }

    /// <summary>
    /// One Inspector entry per OnboardingState describing the whole HUD for that state. UpdateState
    /// applies every field each time the state is entered.
    /// </summary>
    [Serializable]
    public class HudState
    {
        public OnboardingState State;
        public bool HumanControl = true;
        public bool Paused;
        public bool Vignetted;
        public HudControlState Throttle = HudControlState.Default;
        public HudControlState Handbrake = HudControlState.Default;
        public HudThumbState RightThumb;
        public HudThumbState LeftThumb;
        public bool SetObjectiveText;
        public string ObjectiveText = string.Empty;
        public List<GameObject> ShowObjects;
    }
    #endregion

    #region Part 2

    private float StartLineHandbrakeHoldTime;
    private float StartLineThrottleHoldTime;
    private float PostLaunchThrottleReleaseTime;

    #endregion

    #region Part 3

    #endregion 

    #region Generic members
    /// <summary>
    /// Counted in unscaled time in Update and reset by SetState or SetSubState, so they keep
    /// running while a HUD state has set the time scale to zero.
    /// </summary>
    private float TimeSinceEnteringState;
    private float TimeSinceEnteringSubState;

    [DebugView]
    private OnboardingState TutorialSubState = OnboardingState.None;

    private bool UIDisabled;
    private bool OldThrottleState;

    // How many corners we've missed because we didn't press the handbrake.
    private int MissedHandbrakeCorners;

    /// <summary>
    /// Collected once in Awake. The first GoodDriftCount boxes are ticked whenever the count is
    /// redrawn.
    /// </summary>
    private Checkbox[] Checkboxes;

    private Scene CurrentScene;

    private CarController PlayerCarController;
    private CarController AICarController;

    // For calculating corner average.
    [DebugView]
    private float CornerScoreTotal; // Total score of corners seen so far.
    [DebugView]
    private int CornerScoreCount;   // No. corners seen so far.
    [DebugView]
    private int GoodDriftCount;     // Pretty good performance drifting at target score.
    [DebugView]
    private int BadDriftCount;      // Pretty bad performance drifting at target score.
    [DebugView]
    public bool CornerExplained = false;  // Have we explained to the user how the coloured lines/targets are shown in the corner?
    [DebugView]
    private bool DriftsComplete = false;    // True if we've completed the drifting sections.

    #endregion

    #endregion Private

    #region Private methods

    /// <summary>
    /// Edge detector over a boolean probe. Each Update samples the probe once, and the Has* flags
    /// hold only for the frame in which the sampled value changed.
    /// </summary>
    private class ChangeMonitor
    {
        public delegate bool ChangeDelegate();

        private ChangeDelegate MonitorFunction;

        public bool IsSet { get; private set; }

        public bool HasChanged { get; private set; }

        public bool HasJustSet { get; private set; }

        public bool HasJustUnset { get; private set; }

        /// <summary>
        /// Scaled and unscaled time since the last change; both start at zero when the monitor is
        /// built. The scaled value stops growing while time is paused.
        /// </summary>
        public float TimeSinceChange { get; private set; }

        public float UnscaledTimeSinceChange { get; private set; }
        
        public ChangeMonitor(ChangeDelegate monitorFunction, bool initialValue = false)
        {
            MonitorFunction = monitorFunction;
            IsSet = initialValue;
            HasChanged = false;
            HasJustSet = false;
            HasJustUnset = false;
        }

        /// <summary>
        /// Must run once per frame before the state logic reads the flags. Example: the probe
        /// returns false, true, true on three calls; HasJustSet is true on the second call only,
        /// and TimeSinceChange is reset there and grows again on the third.
        /// </summary>
        public void Update()
        {
            bool value = MonitorFunction();
            HasChanged = value != IsSet;
            IsSet = value;
            HasJustSet = HasChanged && IsSet;
            HasJustUnset = HasChanged && !IsSet;
            TimeSinceChange += Time.deltaTime;
            UnscaledTimeSinceChange += Time.unscaledDeltaTime;
            if (HasChanged)
            {
                TimeSinceChange = 0f;
                UnscaledTimeSinceChange = 0f;
            }
        }
    }

    /// <summary>
    /// Built in Awake with lambdas that dereference PlayerCarController, so Update advances them
    /// only after a player car has been found.
    /// </summary>
    private ChangeMonitor CornerMonitor;
    private ChangeMonitor BrakeLineMonitor;
    private ChangeMonitor ThrottleMonitor;
    private ChangeMonitor HandbrakeMonitor;

    /// <summary>
    /// Mean score over every corner counted in Drifting and WaitForNextBrakeLine. For example, a
    /// total of 27 over 3 corners gives 9.
    /// </summary>
    [DebugView]
    private float CornerScoreAverage
    {
        get
        {
            return CornerScoreTotal / CornerScoreCount;
        }
    }

    #region Monobehaviour

    /// <summary>
    /// Registers the singleton and captures the starting time scale. Then, if a Scene exists, it
    /// chooses the mode and HUD list, hides the tutorial part roots and hint objects, builds the
    /// monitors and sets up the letterbox canvas.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        OriginalTimeScale = Time.timeScale;

        CurrentScene = FindObjectOfType<Scene>();
        if (CurrentScene != null)
        {
            SetSceneParameters();
        }

        if (Part1 != null)
        {
            foreach (Transform child in Part1.transform.GetChildren())
            {
                child.gameObject.SetActive(false);
            }
        }

        if (Part2 != null)
        {
            foreach (Transform child in Part2.transform.GetChildren())
            {
                child.gameObject.SetActive(false);
            }
        }

        TargetScoreDisplay.gameObject.SetActive(false);
        Objective.gameObject.SetActive(false);

        SetThrottleTapVisible(false);
        SetThrottleHoldVisible(false);
        SetBrakeHoldVisible(false);

        // True while the player car reports it is inside a drift zone; the state machine uses its
        // edges as corner entry and corner exit.
        CornerMonitor = new ChangeMonitor(() => { return PlayerCarController.CurrentDriftZone != null; }, false);
        BrakeLineMonitor = new ChangeMonitor(() => 
            {
                var driftZone = PlayerCarController.NextDriftZone;
                if (driftZone == null)
                {
                    return false;
                }
                // Spline distance from the car forward to the next zone's first segment, passed
                // through ModSplineDist. Example: a zone starting at 500 with the car at 480 gives
                // 20, and the probe turns true once that drops below the zone's
                // HandbrakePerfectLineOffset, say 25.
                var dist = PlayerCarController.SplineData.ModSplineDist(driftZone.FirstSegment.Distance - PlayerCarController.SplineDistance);
                return dist < driftZone.HandbrakePerfectLineOffset;
            }, false);
        ThrottleMonitor = new ChangeMonitor(() => { return PlayerCarController.Inputs.Throttle; }, false);
        HandbrakeMonitor = new ChangeMonitor(() => { return PlayerCarController.Inputs.Handbrake; }, false);

        // Part1 opens with 320-unit bars on top and bottom, which RevealLetterboxing later
        // shrinks; the other modes start with no bars.
        if (CurrentOnboardingMode == OnboardingMode.Part1)
        {
            SetLetterboxSize (320f, 0f);
        }
        else
        {
            SetLetterboxSize (0f, 0f);
        }

        // Places the letterbox canvas on the screen manager's camera at plane distance zero.
        Canvas canvas = TopBar.canvas;
        if (canvas != null)
        {
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = ScreenManager.ScreenManagerCamera;
            canvas.planeDistance = 0f;
        }

        Checkboxes = CheckboxRoot.GetComponentsInChildren<Checkbox>();
        var parent = UI.Instance.DriftPercentage.BoostDriftMeter.transform;
        // Depends on Part1HudStates having at least six entries, the sixth with at least one
        // object. The object is reparented into the drift meter without keeping world position, so
        // it lays out relative to the meter.
        KeepInBlueObject = Part1HudStates[5].ShowObjects[0].transform;
        KeepInBlueObject.SetParent(parent, false);

        HandbrakeOnLine.enabled = false;
    }

    /// <summary>
    /// Destroys the reparented KeepInBlueObject, which would otherwise outlive this component under
    /// the drift meter. It clears the singleton only if this object still holds it, so a newer
    /// instance is left in place.
    /// </summary>
    private void OnDestroy()
    {
        if (KeepInBlueObject != null)
        {
            Destroy(KeepInBlueObject.gameObject);
        }

        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Resolves a state to its HudState by taking the first entry in HudStates with that State;
    /// with no entry, nothing changes.
    /// </summary>
    private void UpdateState(OnboardingState newState, bool hideOldObjects = true)
    {
        var state = HudStates.FirstOrDefault(x => x.State == newState);
        if (state != null)
        {
            UpdateState(state, hideOldObjects);
        }
    }

    /// <summary>
    /// Fades out the previous state's objects unless hideOldObjects is false, as for sub-state
    /// overlays, and then applies every field of the new HudState in turn.
    /// </summary>
    private void UpdateState(HudState newState, bool hideOldObjects = true)
    {
        if (hideOldObjects && CurrentHudState != null)
        {
            foreach (var item in CurrentHudState.ShowObjects)
            {
                item.gameObject.CrossFadeAlpha(0f, FadeSpeed, true, true);
            }
        }

        CurrentHudState = newState;
        // CurrentHudState is replaced before this check, so a null state clears the current HUD
        // reference after the old objects fade.
        if (newState == null)
        {
            return;
        }

        // Pausing here sets the time scale to zero for the whole game; later logic that must keep
        // moving relies on unscaled timers.
        SetTimePaused(newState.Paused);
        EnableHumanControl(newState.HumanControl);

        if (newState.Vignetted)
        {
            SetVignetteGrey();
        }
        else
        {
            SetVignetteBlack();
        }

        ShowThrottle(newState.Throttle != HudControlState.Off);
        FlashThrottle(newState.Throttle == HudControlState.Flashing);
        ShowBrake(newState.Handbrake != HudControlState.Off);
        FlashBrake(newState.Handbrake == HudControlState.Flashing);
        SetThrottleHoldVisible(newState.RightThumb == HudThumbState.Held);
        SetThrottleTapVisible(newState.RightThumb == HudThumbState.Tapping);
        SetBrakeHoldVisible(newState.LeftThumb == HudThumbState.Held);

        // The objective changes only when the HUD state asks for it: an empty text fades the
        // objective out, and otherwise the text is replaced and faded in.
        if (newState.SetObjectiveText)
        {
            if (string.IsNullOrEmpty(newState.ObjectiveText))
            {
                Objective.gameObject.CrossFadeAlpha(0f, FadeSpeed, true, true);
            }
            else
            {
                Objective.text = newState.ObjectiveText;
                Objective.gameObject.CrossFadeAlpha(1f, FadeSpeed, true, true);
            }            
        }

        foreach (var item in newState.ShowObjects)
        {
            item.CrossFadeAlpha(1f, FadeSpeed, true, true);
        }
    }

    /// <summary>
    /// Resets both timers before applying the HUD, so state-age checks such as "more than 2 seconds
    /// in OnStraight" count from this call.
    /// </summary>
    private void SetState(OnboardingState state)
    {
        Info ("{0} from {1} to {2}", "STATE CHANGE".LogRichText (Color.cyan), TutorialState, state);

        TimeSinceEnteringState = 0f;
        TimeSinceEnteringSubState = 0f;

        TutorialState = state;

        UpdateState(TutorialState);
    }

    /// <summary>
    /// Overlays a feedback state on the current main state. Repeat calls with the same sub-state do
    /// nothing, so callers may call this every frame.
    /// </summary>
    private void SetSubState(OnboardingState subState)
    {
        if (subState == TutorialSubState) { return; }

        // Once the network race result is pending, won or lost, no overlay is allowed. The HUD for
        // None is applied and the method returns without recording a new TutorialSubState.
        eRaceResultState gameState = NetworkManager.GetRaceResult();
        bool invalidSubstateForMulti = gameState == eRaceResultState.WaitingForOpponentResponse || gameState == eRaceResultState.Won || gameState == eRaceResultState.Lost;

        if (invalidSubstateForMulti)
        {
            subState = OnboardingState.None;
            UpdateState(subState);
            return;
        }

        // Clearing an overlay re-applies the main state's HUD, which also restores its pause flag;
        // a pause set by the overlay is lifted when the main state's entry is not paused.
        if (subState == OnboardingState.None)
        {
            if(TutorialSubState != OnboardingState.None)
            {
                UpdateState(TutorialState);
            }
        }
        else
        {
            // The overlay's HUD is applied without fading the main state's objects, so both stay
            // on screen.
            UpdateState(subState, hideOldObjects: false);
        }

        Info ("{0} from {1} to {2}", "SUBSTATE CHANGE".LogRichText (Color.blue), TutorialSubState, subState);

        TutorialSubState = subState;
        TimeSinceEnteringSubState = 0f;
    }

    private delegate bool BoolFunction();

    /// <summary>
    /// Yields one frame at a time until the condition is true, and ends at once if it already
    /// holds.
    /// </summary>
    private IEnumerator WaitFor(BoolFunction condition)
    {
        while (!condition())
        {
            yield return null;
        }
    }

    #region Conditions

    #region Part1
    private bool PlayerControllerReady()
    {
        return PlayerCarController != null;
    }

    private bool InDriftPerfectZone()
    {
        return PlayerCarController.InDriftPerfectZone (IncludeGreatZone: true);
    }

    /// <summary>
    /// Under means neither inside the perfect band, counted without the great zone, nor over it.
    /// Over means outside the band on the high side.
    /// </summary>
    private bool UnderDriftPerfectZone()
    {
        return !PlayerCarController.InDriftPerfectZone(IncludeGreatZone:false) && !PlayerCarController.OverDriftPerfectZone();
    }

    private bool OverDriftPerfectZone()
    {
        return !PlayerCarController.InDriftPerfectZone(IncludeGreatZone:false) && PlayerCarController.OverDriftPerfectZone();
    }

    private int LapCount()
    {
        return PlayerCarController.LapCount;
    }

    private float LastDriftScore()
    {
        return UI.Instance.DriftPercentage.LastDriftZoneScore;
    }

    /// <summary>
    /// Only acts if some screen is open. It waits half a second, fades the top screen's CanvasGroup
    /// over one second, then waits 1.1 seconds so the fade has finished before the screen is
    /// removed. WaitForSeconds counts scaled time.
    /// </summary>
    private IEnumerator FadeOutIntroScreen()
    {
        if (ScreenManager.ScreenCount > 0)
        {
            yield return new WaitForSeconds(0.5f);

            UIScreen topScreen = ScreenManager.TopScreen;
            var cvGroup = topScreen.GetComponent<CanvasGroup>();
            if (cvGroup != null)
            {
                cvGroup.CrossFadeAlpha (0f, 1f, true);
            }
            
            yield return new WaitForSeconds(1.1f);

            ScreenManager.RemoveScreen(topScreen);
        }
    }

    /// <summary>
    /// Pops the handbrake line in or fades it out over a quarter second of unscaled time (four
    /// times unscaled delta per frame), so it animates while the game is paused. Showing exits
    /// early if the line is already on, and hiding exits if it is off or still below full alpha.
    /// </summary>
    private IEnumerator ShowHandbrakeOnLine(bool show, float height)
    {
        if (show)
        {
            if (HandbrakeOnLine.enabled) { yield break; }
            // The first call sets the position and enables the line before its first yield, so
            // later calls in the same state see it enabled and return immediately.
            var pos = HandbrakeOnLine.rectTransform.anchoredPosition;
            pos.y = height;
            HandbrakeOnLine.rectTransform.anchoredPosition = pos;
            HandbrakeOnLine.enabled = true;
        }
        else if (!HandbrakeOnLine.enabled || HandbrakeOnLine.color.a < 1f) { yield break; }

        float time = 0f;
        while (time < 1f)
        {
            time = Mathf.Min(time + Time.unscaledDeltaTime * 4f, 1f);
            var alpha = show ? time : 1f - time;
            HandbrakeOnLine.color = new Color(1f, 1f, 1f, alpha);
            var scale = 1f;
            if (show)
            {
                // Overshoot on show: at time 0.25 the scale is about 0.60, at 0.5 it is 1.5, and
                // it settles back to 1 at time 1.
                scale = Mathf.Sin(time * Mathf.PI) * 0.5f + time;
            }
            else
            {
                scale = 1f - time;
            }
            HandbrakeOnLine.transform.localScale = new Vector3(scale, scale, scale);
            yield return null;
        }
        if (!show)
        {
            HandbrakeOnLine.enabled = false;
        }
    }

    #endregion

#endregion

    #region Player Control States

    private void EnableHumanControl(bool humanControl)
    {
        // Overwrite human control, we need playback cars to react to changes in input!
        if (Testdroid.Enabled)
        {
            // Under Testdroid the car is never handed to the player; the requested flag only
            // decides whether its HUD is force-updated.
            RaceInfo.PlayerCarController.ForceUpdateHUD = humanControl;
            humanControl = false;
        }

        // Calls SetHumanPlayer only when control actually changes, since UpdateState calls this on
        // every state change.
        if (humanControl != PlayerCarController.GetHumanPlayer())
        {
            PlayerCarController.SetHumanPlayer(humanControl);
        }
    }

    private void TurnOffAIFalseStarts()
    {
        PlayerCarController.AIFalseStartsEnabled = false;
    }

    #endregion

    #region Hud States

    private void ShowThrottle(bool visible)
    {
        UI.Instance.Accelerator.gameObject.SetActive(visible);
        UI.Instance.AcceleratorHit.gameObject.SetActive(visible);
    }

    private void FlashThrottle(bool flashing)
    {
        PlayerCarController.FlashThrottle = flashing;
    }

    /// <summary>
    /// Once the drift section is complete, the brake button and its hit area stay visible whatever
    /// the HUD state asks.
    /// </summary>
    private void ShowBrake(bool visible)
    {
        // Don't show the brake during the corner competition
        UI.Instance.Brake.gameObject.SetActive(visible || DriftsComplete);
        UI.Instance.BrakeHit.gameObject.SetActive(visible || DriftsComplete);
    }

    private void FlashBrake(bool flashing)
    {
        PlayerCarController.ShouldFlashBrake = flashing;
    }

    private void SetVignetteGrey()
    {
        UI.Instance.SetVignette(new Color(0.0f, 0.0f, 0.0f, 0.65f), 0.75f, 1f, 0.85f, -0.65f, 0.6f, 1f);
    }

    /// <summary>
    /// Pausing records the current time scale only while it is above zero, so a second pause cannot
    /// overwrite the saved rate with 0. Example: at scale 1, pause saves 1 and sets 0, a second
    /// pause keeps 1, and unpause restores 1.
    /// </summary>
    private void SetTimePaused(bool paused)
    {
        float timeScale = 0f;

        // Pausing
        if (paused)
        {
            OriginalTimeScale = Time.timeScale > 0f ? Time.timeScale : OriginalTimeScale;
        }
        else // Unpausing
        {
            Debug.Assert(OriginalTimeScale > 0f, "oops!");
            timeScale = OriginalTimeScale;
        }

        // Audio fade and logging fire only on a real change, which makes repeated per-frame calls
        // harmless.
        if (Time.timeScale != timeScale)
        {
            Time.timeScale = timeScale;
            AudioManager.FadeRaceSfx(paused ? AudioFadeType.Out : AudioFadeType.In);
            Info("{0} time (OriginalTimeScale = {1})", paused ? "Paused" : "Unpaused", OriginalTimeScale);
        }
    }

    private void SetVignetteBlack()
    {
    }

    /// <summary>
    /// Each thumb hint shows only when both the caller asks for it and showThumbs is set.
    /// </summary>
    private void SetThrottleTapVisible(bool visible)
    {
        ThrottleTap.SetActive(visible && showThumbs);
    }

    private void SetThrottleHoldVisible(bool visible)
    {
        ThrottleHold.SetActive(visible && showThumbs);
    }

    private void SetBrakeHoldVisible(bool visible)
    {
        BrakeHold.SetActive(visible && showThumbs);
    }

    #endregion

    #region Mode Specific Methods

    /// <summary>
    /// Picks the tutorial mode and HUD list from the scene and the profile's onboarding flags, and
    /// writes the car and opponent setup into RaceInfo for the race about to load.
    /// </summary>
    private void SetSceneParameters()
    {
        string scene = Scene.GetHighLodSceneName(ApplicationExtension.loadedLevelName);
        const string ftueSceneName = "TrackTrainyardFTUE";
        
        // Outside the tutorial scene, rank 2 or above deactivates this object, so Update never
        // runs. Lower ranks get Part3, with its state set straight to Racing.
        if(scene !=  ftueSceneName)
        {
            //TrainYard might have been loaded from the restore screen for a player in normal rank
            int playerRank = ProfileManager.PlayerProfile.Rank.Rank;
            if(playerRank >= 2)
            {
                Info("Disabling FTUE stuff as we're finished with it (and we're in scene {0}, not {1}", scene.Quote(), ftueSceneName.Quote());
                gameObject.SetActive(false);
            }
            else
            {
                Info("FTUE part 3 - just throttle reminders");
                CurrentOnboardingMode = OnboardingMode.Part3;
                HudStates = Part3HudStates;
                TutorialState = OnboardingState.Racing;
            }
        }
        else
        {
            // Both tutorial races force the tutorial car, its performance parameters and a fresh
            // upgrade status, so results don't depend on the player's garage.
            RaceInfo.PlayerCarVariantID = this.FTUECarVariant;
            RaceInfo.PlayerForcedPerformanceParams = FTUECarPerformanceParams;
            RaceInfo.PlayerUpgradeStatus = new CarUpgradeStatus();           

            // First race not yet played: Part1, with no opponent and a track entry of 999 laps, so
            // the lesson never runs out of laps before it completes.
            if (!ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.PlayedFirstRace))
            {
                Info("999 laps (in FTUE part 1)");
                CurrentOnboardingMode = OnboardingMode.Part1;

                RaceInfo.OpponentCarVariantID = string.Empty;

                // Set up the FTUE track with an endless lap count
                RaceEventTrackData track = new RaceEventTrackData();
                track.TrackName = Scene.GetHighLodSceneName(ApplicationExtension.loadedLevelName);
                track.Laps = 999;

                RaceInfo.CurrentTrackData = track;
                HudStates = Part1HudStates;
                UI.Instance.Enable(true);
            }
            else if (!ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.PlayedSecondRace))
            {
                Info("2 laps (in FTUE part 2)");

                // Second race not yet played: Part2, against the configured opponent car with
                // forced performance, a fresh upgrade status, a fixed avatar and the localised
                // mentor name. The race UI starts disabled and is turned on by EnableUI in Part2
                // Loading.
                CurrentOnboardingMode = OnboardingMode.Part2;
                RaceInfo.OpponentCarVariantID = this.FTUEOpponentVariant;
                RaceInfo.OpponentForcedPerformanceParams = FTUEOpponentPerformanceParams;
                RaceInfo.OpponentUpgradeStatus = new CarUpgradeStatus();
                RaceInfo.OpponentAvatarID = 21;
                RaceInfo.OpponentName = Language.Get("TEXT_MENTOR_NAME");
                HudStates = Part2HudStates;
                if (UI.Instance != null)
                {
                    UI.Instance.Enable(false);
                }
            }
            else
            {
                // Both flags set: only an error is reported, and no mode or HUD list is chosen
                // here.
                Error("WAT; the user's already done the first two parts of the Onboarding and shouldn't even be in the EventFTUE scene: [{0}]!", scene);
            }
        }
    }
    #endregion

    /// <summary>
    /// Hides the pedals, their hit areas, the traffic lights and all drift feedback messages.
    /// Part1's Update calls it once, guarded by UIDisabled.
    /// </summary>
    private void DisableUI()
    {
        UI.Instance.Brake.gameObject.SetActive(false);
        UI.Instance.BrakeHit.gameObject.SetActive(false);
        UI.Instance.Accelerator.gameObject.SetActive(false);
        UI.Instance.AcceleratorHit.gameObject.SetActive(false);
        UI.Instance.TrafficLightsAnimator.gameObject.SetActive(false);
        UI.Instance.DriftPercentage.MessagesEnabled = UIDriftPercentage.eFeedbackState.NONE;
        UIDisabled = true;
    }

    /// <summary>
    /// Shows the same pieces again and allows every drift feedback message; Part2 Loading calls it
    /// once both cars exist.
    /// </summary>
    private void EnableUI()
    {
        UI.Instance.Brake.gameObject.SetActive(true);
        UI.Instance.BrakeHit.gameObject.SetActive(true);
        UI.Instance.Accelerator.gameObject.SetActive(true);
        UI.Instance.AcceleratorHit.gameObject.SetActive(true);
        UI.Instance.TrafficLightsAnimator.gameObject.SetActive(true);
        UI.Instance.DriftPercentage.MessagesEnabled = UIDriftPercentage.eFeedbackState.ALL;
        UIDisabled = true;
    }

    /// <summary>
    /// Advances timers and monitors first, so every HasJust flag the state logic reads reflects
    /// this frame. Until the cars are found, each mode only keeps trying to find them.
    /// </summary>
    private void Update()
    {
        if (PlayerCarController != null)
        {
            // Unscaled, so state timeouts keep running while a HUD state has paused time.
            TimeSinceEnteringState += Time.unscaledDeltaTime;
            TimeSinceEnteringSubState += Time.unscaledDeltaTime;
            CornerMonitor.Update();
            BrakeLineMonitor.Update();
            ThrottleMonitor.Update();
            HandbrakeMonitor.Update();
        }

        switch (CurrentOnboardingMode)
        {
            case OnboardingMode.Part1:
                if (PlayerCarController != null) //If an instance of the player has been created
                {
                    if (!UIDisabled)
                    {
                        DisableUI();
                    }
                    UpdateOnboardingPart1();
                }
                else //If not, get the current player object
                {
                    // Part1 takes the first CarController found in the scene, since that mode has
                    // no opponent car.
                    PlayerCarController = FindObjectOfType<CarController>();
                }
                break;

            case OnboardingMode.Part2:
                
                if (PlayerCarController != null && AICarController != null)
                {
                    UpdateOnboardingPart2();
                }
                else
                {
                    // Part2 needs both cars, and reads each slot only after CarLoader reports it
                    // has finished loading. The part 2 logic starts only once both controllers are
                    // set.
                    if (!CarLoader.GetCarLoading(CarLoader.eSlot.Player))
                    {
                        GameObject player = CarLoader.GetCar(CarLoader.eSlot.Player);
                        if (player != null)
                        {
                            PlayerCarController = player.GetComponent<CarController>();
                        }
                    }

                    if (!CarLoader.GetCarLoading(CarLoader.eSlot.Opponent))
                    {
                        GameObject oppoent = CarLoader.GetCar(CarLoader.eSlot.Opponent);
                        if (oppoent != null)
                        {
                            AICarController = oppoent.GetComponent<CarController>();
                        }
                    }
                }
                break;

            case OnboardingMode.Part3:

                if (PlayerCarController != null)
                {
                    UpdateOnboardingPart3();
                }
                else
                {
                    if (!CarLoader.GetCarLoading(CarLoader.eSlot.Player))
                    {
                        GameObject player = CarLoader.GetCar(CarLoader.eSlot.Player);
                        if (player != null)
                        {
                            PlayerCarController = player.GetComponent<CarController>();
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Overlays too-slow or too-fast drift feedback while the car is in a corner. A wrong input
    /// also freezes time when pauseInFirstDrift is set, and the overlay clears half an unscaled
    /// second after the input is right.
    /// </summary>
    private void ShowStayInBlueMessages()
    {
        if (Testdroid.Enabled)
        {
            return;
        }
        // Leaving the corner, or the drift feedback system being busy, clears any overlay at once.
        if (!CornerMonitor.IsSet || UI.Instance.DriftPercentage.FeedbackSystemBusy)
        {
            SetSubState(OnboardingState.None);
        }
        else if (UnderDriftPerfectZone() && !ThrottleMonitor.IsSet)
        {
            // Too slow is below the blue band with the throttle up. The repeat calls each frame do
            // nothing, because SetSubState ignores the same sub-state.
            SetSubState(OnboardingState.PlayerBlueZoneTooSlow);
            if (pauseInFirstDrift)
            {
                SetTimePaused(true);
            }
        }
        else if (OverDriftPerfectZone() && ThrottleMonitor.IsSet)
        {
            // Too fast is above the band with the throttle held.
            SetSubState(OnboardingState.PlayerBlueZoneTooFast);
            if (pauseInFirstDrift)
            {
                SetTimePaused(true);
            }
        }
        else if (TimeSinceEnteringSubState > 0.5f)
        {
            // Reached when no fault holds. Example: while paused as too slow, the player presses
            // the throttle, and 0.5 unscaled seconds later the overlay clears and the main state's
            // HUD resumes time.
            SetSubState(OnboardingState.None);
        }
    }

    /// <summary>
    /// Fades in the throttle reminder once the throttle has been up for over 2 scaled seconds, and
    /// fades it out on the frame the throttle is pressed again.
    /// </summary>
    private void ShowThrottleMessage()
    {
        if (Testdroid.Enabled)
        {
            return;
        }
        var missedThrottle = !ThrottleMonitor.IsSet && ThrottleMonitor.TimeSinceChange > 2f;
        if (missedThrottle && !ThrottleMessage.activeSelf)
        {
            ThrottleMessage.CrossFadeAlpha(1f, FadeSpeed, true, true);
        }
        if (!missedThrottle && ThrottleMonitor.HasJustSet)
        {
            ThrottleMessage.CrossFadeAlpha(0f, FadeSpeed, true, true);
        }
    }

    /// <summary>
    /// Raises PlayerLetGoOfThrottle once the leaky release counter reaches the duration, ignoring
    /// the first half second of a state. Example with duration 1: 1.5 s released gives 1.5, then
    /// 0.7 s held drains it to 0.8.
    /// </summary>
    private void EnsureThrottlePressed(float duration)
    {
        if (Testdroid.Enabled)
        {
            return;
        }
        if (!ThrottleMonitor.IsSet)
        {
            ThrottleReleaseTime += Time.deltaTime;
        }
        else
        {
            ThrottleReleaseTime = Mathf.Max(0f, ThrottleReleaseTime - Time.deltaTime);
        }
        if (ThrottleReleaseTime >= duration && TimeSinceEnteringState > 0.5f)
        {
            SetSubState(OnboardingState.PlayerLetGoOfThrottle);
        }
    }

    //All states to do with tutorial, explaining drift zones, targets, drifting etc.
    private void UpdateOnboardingPart1()
    {
        //Full throttle until targets must be beaten

        switch (TutorialState)
        {
            //STATE 1: Loading, watch car roll round the track for a bit
            case OnboardingState.Loading:

                // Holds player input off and waits while the splash screen is up; everything below
                // runs once, on the first frame without it.
                if (PlayerControllerReady())
                {
                    // Disable player input
                    PlayerCarController.Inputs.enabled = false;

                    // Wait for the splash screen to go
                    if (ScreenManager.FindScreen<SplashScreen>())
                    {
                        break;
                    }

                    // Testdroid speed up
                    Testdroid.EnableSpeedUp();
                   
                    // Captured after the Testdroid speed-up, so later unpauses restore the sped-up
                    // rate.
                    OriginalTimeScale = Time.timeScale;
                    AudioManager.FadeRaceSfx(AudioFadeType.In);

                    if (ScreenManager.FindScreen<SplashScreen>())
                    {
                        StartCoroutine(FadeOutIntroScreen());
                    }
                    else if (CurrentOnboardingMode == OnboardingMode.Part1)
                    {
                        // Shrinks the 320-unit opening bars to LetterboxSize while fading the
                        // middle bar out.
                        StartCoroutine(RevealLetterboxing());
                    }

                    // Turn off false starts for AI
                    TurnOffAIFalseStarts();

                    // Hand control to the AI
                    EnableHumanControl(false);

                    // Restore player input
                    PlayerCarController.Inputs.enabled = true;

                    // The next thing we're going to do is wait for the corner - first corner in the AI.
                    SetState(OnboardingState.AIControlFirstStraight);

                    // Notify analytics of the tutorial starting
                    AnalyticsManager.OnTutorialStart();

                    // Set while the car is still in the pre-handbrake part of the lesson; it is
                    // cleared when the car reaches the handbrake line and set again if the
                    // handbrake has to be re-explained.
                    PlayerCarController.FTUEBeforeHandbrake = true;

                    AnalyticsManager.OnFTUEThresholds(DriftPassScore);

                    // Holds vsync at 1 for the lesson; CompleteScreen sets the device's normal
                    // value again.
                    DeviceQuality.SetVSyncCount(1);
                    SingletonBehaviour<FPSLogger>.Instance.ResetInterval();
                }

                break;



        
            // Reports corner and brake-line edges through Info and changes no state.
            case OnboardingState.Test:
                if (CornerMonitor.HasJustSet)
                {
                    Info("Just {0}", "Entered Corner".RichText("magenta"));
                }
                if (CornerMonitor.HasJustUnset)
                {
                    Info("Just {0}", "Left Corner".RichText("magenta"));
                }
                if (BrakeLineMonitor.HasJustSet)
                {
                    Info("Just hit {0}", "Brake Line".RichText("magenta"));
                }                
                break;


            // The AI drives the whole first lap segment: the brake line marks the first corner's
            // approach, and leaving that corner starts the second straight and schedules the bars
            // to retract four seconds later.
            case OnboardingState.AIControlFirstStraight:
                if (BrakeLineMonitor.HasJustSet)
                {
                    SetState(OnboardingState.AIControlFirstCorner);
                }
                break;


            case OnboardingState.AIControlFirstCorner:
                if (CornerMonitor.HasJustUnset)
                {
                    SetState(OnboardingState.AIControlSecondStraight);
                    StartCoroutine(HideLetterboxing());
                }
                break;


            // Entering the second corner starts the drift lesson. The meter is shown without the
            // corner score, and both drift counts and the explanation flags are reset.
            case OnboardingState.AIControlSecondStraight:
                if (CornerMonitor.HasJustSet)
                {
                    SetState(OnboardingState.ExplainDrifting);

                    UI.Instance.DriftPercentage.BoostDriftMeter.Show(true, true);
                    UI.Instance.DriftPercentage.ShowCornerScore = false;
                    GoodDriftCount = 0;
                    BadDriftCount = 0;
                    CornerExplained = false;
                    ExplainAtCorner = true;
                }
                break;


            case OnboardingState.ExplainDrifting:
                // When the explanation is already done, the lesson goes straight to Drifting. The
                // early return also skips the missed-handbrake tally at the end of this method for
                // this frame.
                if (!ExplainAtCorner)
                {
                    SetState(OnboardingState.Drifting);

                    AudioManager.FadeRaceSfx(AudioFadeType.In);
                    PlayerCarController.ShowThrottleDown = false;
                    return;
                }
                else {
                    // The target is oscillating in a particular way at this point; we need to explain what's going on with it.
                    UI.Instance.DriftPercentage.OverrideNeedle = true;
                    // The needle sweeps around 70 by FTUE_NeedleBounceScale. At state time 0 the
                    // sine is -1, so with the default scale of 12 the needle starts at 58 and
                    // peaks at 82, once per cycle of about 1.05 seconds at speed 6.
                    float osc = Mathf.Sin(((TimeSinceEnteringState * FTUE_NeedleBounceSpeed) - (Mathf.PI / 2f)));
                    UI.Instance.DriftPercentage.BoostDriftMeter.SetNeedlePosition((osc * FTUE_NeedleBounceScale) + 70f);
                    // The throttle-down hint is on for half of each cycle, the half where the
                    // phase plus the offset, taken modulo two pi, is below pi. The default offset
                    // of 1 radian moves the hint ahead of the needle.
                    PlayerCarController.ShowThrottleDown = ((((TimeSinceEnteringState * FTUE_NeedleBounceSpeed) - (Mathf.PI / 2f)) + FTUE_NeedleBounceThrottleDownOffset) % (Mathf.PI * 2f)) < Mathf.PI;
                    
                    // Leaves after the throttle is pressed and at least one unscaled second has
                    // passed, so a throttle already held on entry can't skip the explanation
                    // instantly.
                    if (ThrottleMonitor.IsSet || Testdroid.Enabled) {
                        if (TimeSinceEnteringState > 1f)
                        {
                            SetState(OnboardingState.Drifting);    
                            PlayerCarController.ShowThrottleDown = false;
                            UI.Instance.DriftPercentage.ShowCornerScore = true;
                            UI.Instance.DriftPercentage.OverrideNeedle = false;

                            // GoodDriftCount is above zero only when the lesson is being
                            // re-explained after repeated bad drifts, so the checkboxes return and
                            // the explanation is not shown again.
                            if (GoodDriftCount > 0)
                            {
                                CheckboxRoot.CrossFadeAlpha(1f, FadeSpeed, true, true);
                                ExplainAtCorner = false;
                            }
                        }
                    }
                }
                break;


            // Scores a corner on the frame the car is no longer in it, while
            // ShowStayInBlueMessages coaches during the drift.
            case OnboardingState.Drifting:

                if (CornerMonitor.IsSet)
                {
                    ShowStayInBlueMessages();                    
                }
                else {
                    // User's just passed through the drift zone.
                    object[] formatParams = new object[] { DriftPassScore.ToString("F1") };

                    // The first corner after an explanation is never scored: it only fills the
                    // objective's pass-score parameter and marks the corner as explained.
                    if (CornerExplained)
                    {
                        // Good when the zone score is at least DriftPassScore. With the default 8,
                        // a 7.9 counts as bad and an 8.0 as good. Either way the score feeds the
                        // average.
                        bool goodDrift = UI.Instance.DriftPercentage.CurrentDriftZoneScore >= DriftPassScore;

                        CornerScoreTotal += UI.Instance.DriftPercentage.CurrentDriftZoneScore;
                        CornerScoreCount++;

                        if (goodDrift)
                        {
                            GoodDriftCount++;
                            TotalGoodCornerCount++;
                            if (GoodDriftCount < 3 || !DriftsComplete)
                            {
                                // Ticks the first GoodDriftCount checkboxes, and on each pass
                                // shows the message row for the current count.
                                for (int i = 0; i < GoodDriftCount; i++)
                                {
                                    RaceInfo.PlayerCarController.AugmentedHudController.ShowAugmentedHud("Generic", AugmentedHud.eType.FTUE, new BaseAugmentedHudData
                                        {
                                            Line1 = Language.Get(CornerMessages[GoodDriftCount - 1, 0]),
                                            Line2 = Language.Get(CornerMessages[GoodDriftCount - 1, 1])
                                        }
                                    );
                                    Checkboxes[i].Checked = true;
                                }
                            }
                        }
                        else
                        {
                            BadDriftCount++;
                        }
                    }
                    else
                    {
                        Objective.Parameters = formatParams;
                        CornerExplained = true;
                    }

                    // The third good drift ends the drift section. The next state is the handbrake
                    // lesson in auto-accelerate control mode and the completion screen otherwise.
                    if (GoodDriftCount > 2)
                    {
                        GoodDriftCount = 0;
                        BadDriftCount = 0;
                        SetState(CarController.ControlMode == CarController.eControlMode.AUTOACCELERATE ? OnboardingState.ApproachingHandbrakeExplain : OnboardingState.CompleteScreen);
                        DriftsComplete = true;
                    }
                    else
                    {
                        SetState(OnboardingState.OnStraight);
                        ThrottleMessage.SetActive(false);
                        // Entering OnStraight made its HUD current, so ShowObjects[0] is that
                        // state's explanatory object, which receives the pass score or is hidden
                        // depending on ExplainAtCorner.
                        if (ExplainAtCorner)
                        {
                            var textLocalised = CurrentHudState.ShowObjects[0].transform.GetComponentInChildren<TextLocalised>();
                            textLocalised.Parameters = formatParams;
                            Objective.gameObject.SetActive(false);
                        }
                        else
                        {
                            CurrentHudState.ShowObjects[0].SetActive(false);
                        }
                        
                    }
                    AnalyticsManager.OnFTUECorner();
                }
                break;


            case OnboardingState.OnStraight:
                ShowThrottleMessage();
                // After two unscaled seconds on the straight, the explanation gives way to the
                // objective and the refreshed checkboxes, once.
                if (TimeSinceEnteringState > 2f && ExplainAtCorner)
                {
                    CurrentHudState.ShowObjects[0].SetActive(false);
                    Objective.gameObject.CrossFadeAlpha(1f, FadeSpeed, true, true);
                    if (!CheckboxRoot.activeSelf)
                    {
                        CheckboxRoot.CrossFadeAlpha(1f, FadeSpeed, true, true);
                        for (int i = 0; i < Checkboxes.Length; i++)
                        {
                            Checkboxes[i].Checked = i < GoodDriftCount;
                        }
                    }
                    ExplainAtCorner = false;
                }

                // Before the drift section is finished, the car pulls its own handbrake at the
                // brake line, so the player only manages the throttle.
                if (BrakeLineMonitor.HasJustSet && !DriftsComplete)
                {
                    PlayerCarController.FakeHandbrake();
                }

                // So, we're on a straight and we have a history of drifting at target performance.
                // If the next corner they drift too slow, express your dissatisfaction.
                // If they drift too fast, express your dissatisfaction
                // If they beat the target, congratulate them.
                if (CornerMonitor.HasJustSet)
                {
                    // More than two bad drifts, counted since the last reset, send the player back
                    // to the explanation with the meter's score hidden and race audio faded.
                    // Otherwise the next corner is just drifted.
                    if (BadDriftCount > 2)
                    {
                        ExplainAtCorner = true;
                        BadDriftCount = 0;
                        CheckboxRoot.CrossFadeAlpha(0f, FadeSpeed, true, true);
                        Objective.gameObject.CrossFadeAlpha(0f, FadeSpeed, true, true);
                        UI.Instance.DriftPercentage.ShowCornerScore = false;
                        SetState(OnboardingState.ExplainDrifting);
                        AudioManager.FadeRaceSfx(AudioFadeType.Out);
                    }
                    else
                    {
                        SetState(OnboardingState.Drifting);
                    }

                    UI.Instance.DriftPercentage.BoostDriftMeter.Show(true, true);
                }
                break;

            #region Player Semi Autodrives for the First Straight
            case OnboardingState.WaitingForFullThrottle:
                break;

            case OnboardingState.PlayerLetGoOfThrottle:
                if (!CornerMonitor.IsSet)
                {
                    SetState(OnboardingState.WaitingForFullThrottle);
                }
                break;

            // Drives the car to a stop at the handbrake line and explains the handbrake there. If
            // three seconds pass first, the explanatory object is used instead of the checkboxes.
            case OnboardingState.ApproachingHandbrakeExplain:
                ShowThrottleMessage();
                if (TimeSinceEnteringState > 3f && !ExplainAtCorner)
                {
                    CheckboxRoot.CrossFadeAlpha(0f, FadeSpeed, true, true);
                    CornerExplained = false;
                    ExplainAtCorner = true;
                }

                // We're seeking out the handbrake line now
                var driftZone = PlayerCarController.NextDriftZone;
                if (driftZone != null)
                {
                    // Stop point is the zone start minus its perfect handbrake offset plus
                    // HandbrakeLineOffset. Example: zone at 500, perfect offset 25 and the default
                    // 0.65 give 475.65, passed through ModSplineDist.
                    PlayerCarController.FTUEStopAtSplineDistance = PlayerCarController.SplineData.ModSplineDist(driftZone.FirstSegment.Distance - driftZone.HandbrakePerfectLineOffset + HandbrakeLineOffset);
                }

                // Re-hidden every frame because ShowBrake leaves the brake visible once
                // DriftsComplete is true.
                UI.Instance.Brake.gameObject.SetActive(false);
                UI.Instance.BrakeHit.gameObject.SetActive(false);

                // Have we arrived at the handbrake line?
                if (PlayerCarController.SplineDistance == PlayerCarController.FTUEStopAtSplineDistance)
                {
                    // Yes
                    SetState(OnboardingState.ExplainHandbrake);
                    if (!CheckboxRoot.activeSelf)
                    {
                        CheckboxRoot.CrossFadeAlpha(0f, FadeSpeed, true, true);
                    }
                    Objective.gameObject.CrossFadeAlpha(0f, FadeSpeed, true, true);
                    PlayerCarController.FTUEBeforeHandbrake = false;
                    if (ThrottleMessage.activeSelf)
                    {
                        ThrottleMessage.CrossFadeAlpha(0f, FadeSpeed, true, true);
                    }
                }
                // Corners passed while seeking the line are still reported to analytics.
                if (CornerMonitor.HasJustUnset)
                {
                    AnalyticsManager.OnFTUECorner();
                }
                break;


            // If the car arrived before the three-second swap set ExplainAtCorner, the explanation
            // is skipped and the next corner entry is judged directly.
            case OnboardingState.ExplainHandbrake:
                if (!ExplainAtCorner)
                {
                    SetState(OnboardingState.CheckForGoodHandbrake);
                    AudioManager.FadeRaceSfx(AudioFadeType.In);
                    return;
                }
                else
                {
                    // Started every frame, but only the first call animates, because the line is
                    // enabled before that coroutine first yields.
                    StartCoroutine(ShowHandbrakeOnLine(true, HandbrakeOnLineInitialHeight));
                    
                    if (HandbrakeMonitor.IsSet || Testdroid.Enabled)
                    {
                        // Needs the handbrake held with at least half an unscaled second in the
                        // state. It then unlocks the handbrake feedback messages, hides the line,
                        // and clears the stop distance set while approaching.
                        if (TimeSinceEnteringState >= 0.5f)
                        {
                            // They've pressed it
                            UI.Instance.DriftPercentage.MessagesEnabled |=
                                UIDriftPercentage.eFeedbackState.HANDBRAKE_TOO_EARLY
                                | UIDriftPercentage.eFeedbackState.HANDBRAKE_PERFECT
                                | UIDriftPercentage.eFeedbackState.HANDBRAKE_TOO_LATE
                                | UIDriftPercentage.eFeedbackState.HANDBRAKE_NONE;
                            SetState(OnboardingState.WaitToLeaveCorner);
                            CheckboxRoot.CrossFadeAlpha(0f, FadeSpeed, true, true);
                            StartCoroutine(ShowHandbrakeOnLine(false, 0f));
                            PlayerCarController.FTUEStopAtSplineDistance = 0f;
                        }
                    }
                }
                break;

            // On leaving the explained corner, the HUD moves on to waiting for the next corner,
            // and the throttle reminder and the current explanatory or objective text are hidden.
            case OnboardingState.WaitToLeaveCorner:
                ShowStayInBlueMessages();

                if (CornerMonitor.HasJustUnset)
                {
                    SetState(OnboardingState.WaitingForHandbrakeCornerStart);
                    ThrottleMessage.SetActive(false);
                    if (!ExplainAtCorner)
                    {
                        CurrentHudState.ShowObjects[0].SetActive(false);
                    }
                    else
                    {
                        Objective.gameObject.SetActive(false);
                    }
                    AnalyticsManager.OnFTUECorner();
                }
                break;

            #endregion

            #region Player drives full corners aided by hudpieces

            // Showing of the handbrake sign is delayed slightly so the checkboxes arrive first.
            // The line itself appears a further 0.25 s later, and pressing the handbrake or
            // entering the corner hides it.
            case OnboardingState.WaitingForHandbrakeCornerStart:
                // Showing of the handbrake sign is delayed slightly as this allows the user 
                // to catch the checkboxes coming in which helps add context to the message as well.
                if (ExplainAtCorner && TimeSinceEnteringState > 3f)
                {
                    CurrentHudState.ShowObjects[0].CrossFadeAlpha(0f, FadeSpeed, true, true);
                    Objective.gameObject.CrossFadeAlpha(1f, FadeSpeed, true, true);
                    for (int i = 0; i < Checkboxes.Length; i++)
                    {
                        Checkboxes[i].Checked = i < GoodDriftCount;
                    }
                    CheckboxRoot.CrossFadeAlpha(1f, FadeSpeed, true, true);
                    ExplainAtCorner = false;
                    DeferredAction.Invoke(0.25f, () => { StartCoroutine(ShowHandbrakeOnLine(true, HandbrakeOnLineHeightWithTicks)); });
                }
                if (HandbrakeMonitor.HasJustSet)
                {
                    StartCoroutine(ShowHandbrakeOnLine(false, 0f));
                }
                ShowThrottleMessage();
                if (CornerMonitor.HasJustSet)
                {
                    SetState(OnboardingState.CheckForGoodHandbrake);
                    StartCoroutine(ShowHandbrakeOnLine(false, 0f));
                }
                break;


            // Runs once per corner entry. It judges the handbrake by whether the last banner
            // message was the perfect-handbrake one, redraws the checkboxes, and then either waits
            // for the next corner or, on the third bad attempt, re-explains the handbrake from the
            // approach.
            case OnboardingState.CheckForGoodHandbrake:
                // Did we manage to get that handbrake drift perfect?
                if (UI.Instance.BannerMessages.LastBannerMessage == BannerMessages.eMessage.HANDBRAKE_PERFECT)
                {
                    GoodDriftCount++;
                    TotalGoodCornerCount++;
                }
                else
                {
                    BadDriftCount++;
                }

                for (int i = 0; i < Checkboxes.Length; i++)
                {
                    Checkboxes[i].Checked = i < GoodDriftCount;
                }

                if (BadDriftCount < 3)
                {
                    SetState(OnboardingState.WaitForNextBrakeLine);
                }
                else
                {
                    BadDriftCount = 0;
                    PlayerCarController.FTUEBeforeHandbrake = true;
                    SetState(OnboardingState.ApproachingHandbrakeExplain);
                }
                break;

            // After three perfect handbrakes, leaving the corner moves to the completion screen;
            // every exited corner also feeds the score average.
            case OnboardingState.WaitForNextBrakeLine:
                // Wait til we've left the corner, if we get all three handbrakes then we're done
                ShowStayInBlueMessages();

                if (CornerMonitor.HasJustUnset)
                {
                    if (GoodDriftCount > 2)
                    {
                        SetState(OnboardingState.CompleteScreen);
                    }

                    CornerScoreTotal += UI.Instance.DriftPercentage.CurrentDriftZoneScore;
                    CornerScoreCount++;

                    AnalyticsManager.OnFTUECorner();
                }

                var handbrakeDriftZone = PlayerCarController.NextDriftZone;
                if (handbrakeDriftZone != null)
                {
                    var nextZoneDist = PlayerCarController.SplineData.ModSplineDist(handbrakeDriftZone.FirstSegment.Distance - PlayerCarController.SplineDistance);
                    // Pops the handbrake line in once when the next zone starts within 120 spline
                    // units.
                    if (nextZoneDist < 120f && !SeenHandbrakeOnLine)
                    {
                        SeenHandbrakeOnLine = true;
                        StartCoroutine(ShowHandbrakeOnLine(true, HandbrakeOnLineHeightWithTicks));
                    }
                }
                else
                {
                    SeenHandbrakeOnLine = false;
                }

                if (HandbrakeMonitor.HasJustSet)
                {
                    StartCoroutine(ShowHandbrakeOnLine(false, 0f));
                }

                if (CornerMonitor.HasJustSet)
                {
                    SetState(OnboardingState.CheckForGoodHandbrake);
                    StartCoroutine(ShowHandbrakeOnLine(false, 0f));
                }             
                if(!CornerMonitor.IsSet)
                {
                    ShowThrottleMessage();
                }
                break;

            // Runs for one frame. It hides the checkboxes, opens the completion screen with a
            // starting skill, fades the drift meter, shows a toast and restores the device's
            // vsync, then moves to Complete.
            case OnboardingState.CompleteScreen:
                CheckboxRoot.CrossFadeAlpha(0f, FadeSpeed, true, true);
                // Better corners give a lower value: an average of 9 with a multiplier of 0.5
                // gives 1.1 + 1 × 0.5 = 1.6, and Min caps the result at SkillConfig.WorstSkill.
                float skill = 1.1f + ((10f - CornerScoreAverage) *SkillConfig.FTUECornerMul);
                skill = Mathf.Min(skill, SkillConfig.WorstSkill);
                ScreenManager.RemoveAllScreens();
                ScreenManager.NewScreen<TutorialCompleteScreen>();
                TutorialCompleteScreen.FtueInitialSkill = skill;
                UI.Instance.DriftPercentage.BoostDriftMeter.Show(false, false);
                UI.Instance.DriftPercentage.FadeAll();
                Toaster.Instance.Notify(Language.Get("TEXT_FTUE_OBJECTIVE_LEARN_TO_DRIFT"), 0f, 1f);
                DeviceQuality.SetVSyncCount(DeviceQuality.Get60Fps() ? 1 : 2);
                DeviceQuality.CaptureAverageRaceFPS();
                SetState(OnboardingState.Complete);
                break;

            #endregion

            #region After Part 1
            case OnboardingState.Complete:
                break;
            #endregion
        }

        // Counts corner exits since the handbrake was last held; holding the handbrake resets it
        // to zero.
        if (CornerMonitor.HasJustUnset)
        {
            MissedHandbrakeCorners++;
        }
        if (HandbrakeMonitor.IsSet)
        {
            MissedHandbrakeCorners = 0;
        }
    }

    /// <summary>
    /// Race against the opponent: it waits for the intro cameras and the start lights, follows the
    /// car's race state through the launch, and then gives stay-in-blue and throttle feedback until
    /// the finish.
    /// </summary>
    private void UpdateOnboardingPart2()
    {
        switch (TutorialState)
        {
            case OnboardingState.Loading:
                // Starts once both cars exist and the intro cameras have begun. It turns off AI
                // false starts on both cars, restores the race UI and captures the time scale
                // after any Testdroid speed-up.
                if (PlayerCarController != null && AICarController != null && CurrentScene.IntroCamsStarted)
                {
                    StartCoroutine(FadeOutIntroScreen());
                    PlayerCarController.AIFalseStartsEnabled = false;
                    AICarController.AIFalseStartsEnabled = false;
                    EnableUI();
                    Testdroid.EnableSpeedUp();
                    OriginalTimeScale = Time.timeScale;
                    SetState(OnboardingState.IntroCams);
                    UI.Instance.TrafficLightsAnimator.gameObject.SetActive(true);
                }
                break;

            case OnboardingState.IntroCams:
                if (CurrentScene.IntroCamsFinished)
                {
                    PlayerCarController.AIFalseStartsEnabled = false;
                    UI.Instance.ReactionTimes.Reset();
                    SetState(OnboardingState.WaitForGreenLight);
                }
                break;

            // Handbrake must stay down for over 0.2 unscaled seconds in a row; releasing it resets
            // the count.
            case OnboardingState.WaitForHandbrake:
            case OnboardingState.PlayerReleasedHandbrakeEarly:

                // Wait til player holds the handbrake briefly
                if (PlayerCarController.Inputs.Handbrake)
                {
                    StartLineHandbrakeHoldTime += Time.unscaledDeltaTime;
                }
                else
                {
                    StartLineHandbrakeHoldTime = 0f;
                }

                if (StartLineHandbrakeHoldTime > 0.2f)
                {
                    StartLineHandbrakeHoldTime = 0f;
                    SetState(OnboardingState.WaitForThrottle);
                }

                break;

            // Waits until the car itself reports that it is racing.
            case OnboardingState.WaitForThrottle:
                // Wait til we start racing
                // We know the race has actually started when the player starts moving at this point - trust me
                if (PlayerCarController.RaceState == CarController.eRaceState.Racing)
                {
                    SetState(OnboardingState.JustLaunched);
                }

                break;

            #region player is responsible for 3 corners

            case OnboardingState.WaitForGreenLight:
                #region Fade Out Object if Active

                // Fades the state's first HUD object out two unscaled seconds after entering,
                // through its CanvasGroup if it has one, or by deactivating it otherwise.
                if (CurrentHudState.ShowObjects.Count > 0)
                {
                    GameObject objectToFadeOut = CurrentHudState.ShowObjects[0];

                    if (objectToFadeOut != null)
                    {
                        // Fade out object after waiting time
                        if ((TimeSinceEnteringState > 2f) && objectToFadeOut.activeSelf)
                        {
                            var cvGroup = objectToFadeOut.GetComponent<CanvasGroup>();
                            if(cvGroup != null)
                            {
                                cvGroup.CrossFadeAlpha (0f, FadeSpeed, true, true);
                            }
                            else
                            {
                                objectToFadeOut.SetActive(false);
                            }
                        }
                    }
                }
                #endregion Fade Out Object if Active
                #region State Based Code

                #region Player Already Released Handbrake or Managed To Hold It
                // Follows the car's own start sequence rather than the lights: ready to launch,
                // already racing, and a fault each map to their tutorial state.
                if (PlayerCarController.RaceState == CarController.eRaceState.WaitForLaunch)
                {
                    SetState(OnboardingState.WaitForThrottle);
                }
                #endregion

                #region Already Racing
                if (PlayerCarController.RaceState == CarController.eRaceState.Racing)
                {
                    SetState(OnboardingState.JustLaunched);
                }
#endregion

                #region False Start
                if (PlayerCarController.RaceState == CarController.eRaceState.Fault)
                {
                    SetState(OnboardingState.FalseStart);
                }
                #endregion
                #endregion State Based Code
                break;

            case OnboardingState.FalseStart:
                break;

            case OnboardingState.ReleaseHandbrakeNow:
                if (PlayerCarController.RaceState == CarController.eRaceState.Racing)
                {
                    SetState(OnboardingState.JustLaunched);
                }

                // Counts time with neither pedal held, without resetting when one is pressed; over
                // 0.4 s, outside Testdroid, it asks for the throttle.
                if (!PlayerCarController.Inputs.Throttle && !PlayerCarController.Inputs.Handbrake)
                {
                    PostLaunchThrottleReleaseTime += Time.unscaledDeltaTime;
                }
                // Wait til we get a little bit of forward motion
                if (PostLaunchThrottleReleaseTime > 0.4f && !Testdroid.Enabled)
                {
                    PostLaunchThrottleReleaseTime = 0f;
                    SetState(OnboardingState.WaitingForThrottle);
                }
                break;

            // Two unscaled seconds after launch the race proper starts. If, before that, the
            // throttle has been up for over half a second in total, the player is asked to hold it
            // again.
            case OnboardingState.JustLaunched:
                // Give user the opportunity to press (and hold!) the throttle before we set her away
                if (!PlayerCarController.Inputs.Throttle)
                {
                    // Never reset when the throttle is pressed, so short releases add up across
                    // re-entries until the threshold clears it.
                    PostLaunchThrottleReleaseTime += Time.unscaledDeltaTime;
                }
                if (PostLaunchThrottleReleaseTime > 0.5f && !Testdroid.Enabled)
                {
                    PostLaunchThrottleReleaseTime = 0f;
                    SetState(OnboardingState.WaitingForThrottle);
                }
                if (TimeSinceEnteringState >= 2f)
                {
                    SetState(OnboardingState.Racing);
                }
                break;

            // Pressing the throttle returns to JustLaunched, which restarts its two-second window.
            case OnboardingState.WaitingForThrottle:
                if (PlayerCarController.Inputs.Throttle)
                {
                    SetState(OnboardingState.JustLaunched);
                }
                break;

            // Coaches drift entry in corners, and reminds about the throttle on straights only
            // while racing and not finished. After the finish the reminder fades out.
            case OnboardingState.Racing:
                ShowStayInBlueMessages();
                if (!CornerMonitor.IsSet && PlayerCarController.RaceState == CarController.eRaceState.Racing && !PlayerCarController.RaceFinished)
                {
                    ShowThrottleMessage();
                }
                if (PlayerCarController.RaceFinished)
                {
                    ThrottleMessage.CrossFadeAlpha(0f, FadeSpeed, true, true);
                }
                break;

                #endregion
        }
    }

    /// <summary>
    /// Bar height 0 disables both bars. The middle fade bar spans what is left of a 640-unit
    /// height: bars of 90 leave 460, and bars of 320 leave 0.
    /// </summary>
    private void SetLetterboxSize(float size, float fadeBarOpacity)
    {
        bool visible = size != 0f;

        TopBar.enabled = visible;
        BottomBar.enabled = visible;
        TopBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
        BottomBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);

        FadeBar.enabled = (fadeBarOpacity != 0f);
        if (FadeBar.enabled)
        {
            FadeBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 640f - size * 2f);
            FadeBar.color = new Color(0f, 0f, 0f, fadeBarOpacity);

        }
    }

    /// <summary>
    /// Over two scaled seconds the bars ease from 320 down to LetterboxSize, while the fade bar's
    /// alpha falls linearly to zero over 2.5 seconds. At one second, for example, the alpha is 0.6.
    /// </summary>
    private IEnumerator RevealLetterboxing()
    {
        float lb = 0f;

        do
        {
            lb += Time.deltaTime;

            float size = EasingFunctions.CubicEaseOut(Mathf.Min(lb / 2f, 1f));
            float fadeAlpha = Mathf.Min(1f - lb / 2.5f,1f);

            SetLetterboxSize(Mathf.Lerp(320f, LetterboxSize, size), fadeAlpha);
            yield return null;
        } while (lb < 2.5f);
    }

    /// <summary>
    /// Grows the bars from nothing to LetterboxSize over one scaled second with a sine ease-out.
    /// </summary>
    private IEnumerator ShowLetterboxing()
    {
        const float duration = 1f;
        float lb = 0;

        do
        {
            lb = Mathf.Min(lb + Time.deltaTime / duration, 1f);

            float size = EasingFunctions.SineEaseOut(lb);

            SetLetterboxSize(size * LetterboxSize, 0f);

            yield return null;
        } while (lb < 1f);
    }

    /// <summary>
    /// After four scaled seconds, shrinks the bars linearly to zero over one second; at zero,
    /// SetLetterboxSize disables them.
    /// </summary>
    private IEnumerator HideLetterboxing()
    {
        yield return new WaitForSeconds(4f);

        const float duration = 1f;
        float lb = 1f;

        do
        {
            lb = Mathf.Max(lb - Time.deltaTime / duration, 0f);

            float size = lb;

            SetLetterboxSize(size * LetterboxSize, 0f);

            yield return null;
        } while (lb > 0f);
    }

    /// <summary>
    /// Same feedback as Part2's Racing state, run every frame with no states of its own.
    /// </summary>
    private void UpdateOnboardingPart3()
    {
        ShowStayInBlueMessages();
        if (!CornerMonitor.IsSet && PlayerCarController.RaceState == CarController.eRaceState.Racing && !PlayerCarController.RaceFinished)
        {
            ShowThrottleMessage();
        }
        if (PlayerCarController.RaceFinished)
        {
            ThrottleMessage.CrossFadeAlpha(0f, FadeSpeed, true, true);
        }
    }

    #endregion

    #endregion Private methods

    #region Public methods

    public static bool IsOnBoardingLogicPresent()
    {
        return Instance != null;
    }

    /// <summary>
    /// These queries return false when no instance exists, so callers can use them in any scene.
    /// </summary>
    public static bool IsDriftTutorial()
    {
        return Instance != null && Instance.CurrentOnboardingMode == OnboardingMode.Part1;
    }

    public static bool IsTutorialOpponentRace()
    {
        return Instance != null && Instance.CurrentOnboardingMode == OnboardingMode.Part2;
    }

    public static bool IsHandHoldingPhase()
    {
        return Instance != null && Instance.CurrentOnboardingMode == OnboardingMode.Part3;
    }
    public static OnboardingState CurrentOnboardingState()
    {
        if(Instance == null)
        {
            return OnboardingState.None;
        }
        return Instance.TutorialState;
    }

    /// <summary>
    /// Logs one warning, then yields each frame until RunningOfflineFTUE is cleared; it ends at
    /// once if the flag is already false.
    /// </summary>
    public static IEnumerator WaitForOfflineFTUE(string waitingMethod)
    {
        if(RunningOfflineFTUE)
        {
            Warn ("{0} waiting for offline FTUE to finish", waitingMethod);
            while (RunningOfflineFTUE)
            {
                yield return null;
            }
        }
    }

    #endregion

    #region Logging

    private static void Info (string format, params object[] args)
    {
    }

    private static void Warn (string format, params object[] args)
    {
        Debug.LogWarning (Topic.Tutorial, format, args);
    }

    private static void Error (string format, params object[] args)
    {
        Debug.LogError (Topic.Tutorial, format, args);
    }

    #endregion
}
