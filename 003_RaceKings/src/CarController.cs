/*
 * Simulates one car on a track spline with an arcade drift model, for the human player, AI cars
 * and network opponents, and feeds the results to audio, visuals, the HUD and rank objectives.
 * Create adds the component and Init wires it to its sibling components and puts it on the start
 * line. Each FixedUpdate runs the same fixed order of stages: race state, speed, spline distance,
 * spline info, drift angle, wheels, audio, world angle, pose, forces, lap timing and ground
 * probes. Update then draws the results once per frame. Position is a distance along the spline
 * plus a drift angle relative to the spline heading, and world pose is derived from these two.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Per-car race state. The fixed-step stages write most fields and the per-frame code in Update
/// only reads them, so changing a field from outside between steps changes where the next step
/// starts.
/// </summary>
[System.Serializable]
[DebuggableClass(DebugPanelFlags.None)]
public class CarController : ReloadableBehaviour
{
    /// <summary>
    /// Race phases. This class itself only moves the car from Countdown to Fault on a false start
    /// and from WaitForLaunch to Racing at launch; callers set the other phases. Speed and
    /// wheel-spin physics act only in Racing and Fault.
    /// </summary>
    public enum eRaceState
    {
        Intro,
        WaitingForRemote,
        Countdown,
        Fault,
        WaitForLaunch,
        Racing
    }

    /// <summary>
    /// Names the branch UpdateCarSpeed took on the latest step, for inspection; nothing in the
    /// simulation reads it back.
    /// </summary>
    public enum eCarDebugDrivingState
    {
        None,
        StraightInAirAccelerate,
        StraightInAirBrake,
        StraightAccelerate,
        StraightBrake,
        DriftPreApex,
        DriftPostApex,
        DriftInAir,
        NotRacing
    }

    /// <summary>
    /// Handbrake modes, read by UpdateHandbrakeEnabled and HandbrakeOn. Auto latches the handbrake
    /// for the human near the next corner. Digital latches on a press until the angle or speed
    /// release fires. Analogue follows the button. AnalogueAlways keeps the button enabled
    /// everywhere. AUTOACCELERATE has no branch in either method, so HandbrakeEnabled keeps its
    /// last value.
    /// </summary>
    public enum eControlMode
    {
        HandbrakeAuto,
        HandbrakeDigital,
        HandbrakeAnalogue,
        HandbrakeAnalogueAlways,
        AUTOACCELERATE
    }

    /// <summary>
    /// Launch grade set in UpdateGameState from the time spent waiting for launch; only Perfect
    /// counts toward the perfect-start objectives.
    /// </summary>
    public enum eStartQuality
    {
        None,
        Perfect,
        OK,
        Poor
    }

    /// <summary>
    /// Bounds in seconds for CalculateRandomAIStartResponseTime. AIFastestResponse is also the
    /// small distance past the start line where the car is held while waiting for launch.
    /// </summary>
    private const float AIFastestResponse = 0.01f;
    private const float AISlowestResponse = 0.25f;

    /// <summary>
    /// Static, so one setting applies to every car at once.
    /// </summary>
    [DebugEdit(null)]
    public static eControlMode ControlMode = eControlMode.HandbrakeDigital;
    /// <summary>
    /// Profiler slot, registered by the first Init in the process and shared by all instances; -1
    /// means not registered yet.
    /// </summary>
    static int ProfilerId = -1;
    /// <summary>
    /// Only used when OverrideAiFalseStarts is set. Otherwise Init rolls a fixed 5% chance and then
    /// clears the fault anyway.
    /// </summary>
    [Range(0f, 1f)]
    [DebugEdit(null)]
    public static float AIFalseStartChance = 1f;
    [DebugEdit(null)]
    public static bool PlayerFalseStarts = true;
    [DebugEdit(null)]
    public static bool OverrideAiFalseStarts;
    /// <summary>
    /// Every loaded controller. Added in OnFirstLoad and removed in OnDestroy, so the debug panel
    /// can list them.
    /// </summary>
    [DebugPanelClassInstance]
    static List<CarController> Instances = new List<CarController>();

    eRaceState _RaceState;
    /// <summary>
    /// Quarter of the lap (0 to 3) the car has reached. It only steps up by one, so a lap counts
    /// only after the car passes through all four quarters in order.
    /// </summary>
    int LapQuadrant;
    /// <summary>
    /// Entry and drift results of the last corner, kept until OnCornerExitComplete combines them
    /// with the exit result.
    /// </summary>
    bool LastEntryPerfect;
    bool LastDriftPerfect;
    /// <summary>
    /// Three separate copies of the previous drift zone, each updated at its own point so that each
    /// can see its own change of zone. This one is for the speed logic.
    /// </summary>
    DriftZone LastFrameDriftZone;
    /// <summary>
    /// Updated only in UpdateSplineInfoFromSplineDistance, to detect zone changes for checkpoints
    /// and corner scores.
    /// </summary>
    DriftZone LastDriftZoneForCornerScores;
    /// <summary>
    /// Updated in UpdateDriftHUD once per frame, to detect the first frame inside a new zone.
    /// </summary>
    DriftZone LastDriftZoneForHUD;
    public bool OpponentCar;
    /// <summary>
    /// Local-space point whose z is midway between the front wheels. Pose code shifts the body so
    /// this point sits on the spline or lane point.
    /// </summary>
    public Vector3 LocalSplineAnchor;
    /// <summary>
    /// Wheel local positions with y set to zero, used to place ground probes around the spline
    /// point.
    /// </summary>
    Vector3[] LocalSplineWheelAnchors;
    public Vector3[] WorldWheelPositions;
    public bool FTUEBeforeHandbrake;
    eStartQuality StartQuality;
    [DebugView]
    int FixedUpdatesThisFrame;
    int UpdateCount;
    float SplineTF;
    public float SpeedMS;
    public float SpeedMPH;
    /// <summary>
    /// Speed that follows SpeedMPH with damping; used to drop the HUD drift needle smoothly at low
    /// speed.
    /// </summary>
    float SpeedMPHDampedForNeedleDropOff;
    /// <summary>
    /// Distance at the start of the current fixed step; lap crossing compares it with the new
    /// distance.
    /// </summary>
    float LastSplineDistance;
    /// <summary>
    /// Distance at the end of the previous Update, so HUD scoring counts the distance covered
    /// between rendered frames.
    /// </summary>
    float LastUpdateSplineDistance;
    public float SplineDistance;
    public float SplineSegmentFraction;
    public Vector3 SplinePos;
    /// <summary>
    /// Data of the current drift zone at the car's distance. On straights Angle is set to zero, so
    /// TargetDriftAngle becomes 0.
    /// </summary>
    DriftZoneData DriftZoneData;
    /// <summary>
    /// Speed cap taken on entering a zone (lower of the entry limit and current speed), and the
    /// distance where the pre-apex speed ramp starts.
    /// </summary>
    float DriftZoneMaxSpeedMS;
    float DriftZoneMaxSpeedStartDist;
    float SplineAngle;
    float WorldAngle;
    float WorldAngVel;
    public float VisualDriftAngle;
    /// <summary>
    /// Separate needle angle and velocity, simulated while the car exits a zone. HUD and scoring
    /// read the needle while the real drift angle is free to relax.
    /// </summary>
    float DriftZoneExitNeedleAngle;
    float DriftZoneExitNeedleAngVel;
    /// <summary>
    /// Extra visual front-wheel angle while the handbrake is held; it eases in and out in
    /// UpdateCarPos.
    /// </summary>
    float HandbrakeWheelTurnInAngle;
    /// <summary>
    /// Current drift angle limits. Each step they move toward their target limits with damping, so
    /// a tighter limit applies gradually.
    /// </summary>
    float MinDriftAngle;
    float MaxDriftAngle;
    /// <summary>
    /// Seconds of nonzero drift force, capped by the upgrade maximum and decaying when force stops.
    /// It scales steering force through an upgrade curve.
    /// </summary>
    float SteeringHeldTime;
    /// <summary>
    /// Overcook slowdown on straights. It follows a falling penalty at once but a rising one only
    /// with damping.
    /// </summary>
    float DampedOvercookSpeedPenalty;
    bool InstantChauffeur;
    /// <summary>
    /// Set on reload. The next line crossing then still counts the lap but records no lap time,
    /// because the lap timer did not cover a full lap.
    /// </summary>
    bool BogusCurrentLapTimes;
    float Rpm;
    float WheelSpeedMS;
    float SpringDamping;
    /// <summary>
    /// Straight-zone timers: throttle release time in a drift zone, and the human's throttle-off
    /// time and total time on the current straight. Both straight timers are zeroed inside zones.
    /// </summary>
    float TimeSinceThrottle;
    bool LastInputThrottle;
    float ThrottleOffTimeThisStraight;
    float TotalTimeThisStraight;
    /// <summary>
    /// Throttle pedal graphic position, 0 for up to 1 for fully pressed.
    /// </summary>
    float ThrottleGfxDownPosition;
    /// <summary>
    /// Handbrake latch used by HandbrakeOn. It stays set until HandbrakeOn releases it by angle,
    /// speed, mode or zone.
    /// </summary>
    bool DigitalHandbraking;
    bool LastFrameDigitalHandbraking;
    /// <summary>
    /// True while the next handbrake press on a straight may still trigger the predicted entry
    /// feedback. Each frame inside a zone sets it again.
    /// </summary>
    bool WaitingForHandbrakeFeedback;
    float HandbrakeTimer;
    /// <summary>
    /// AI throttle for audio, HUD and wheels in a drift zone. It flips on random intervals to sound
    /// like throttle work.
    /// </summary>
    bool AIAudioDriftZoneThrottle;
    float AIAudioDriftZoneThrottleTimer;
    bool LaySkidmarks;
    bool MovedFirstHandbrakeLine;
    /// <summary>
    /// Corner score parts. DriftZoneScore is the distance covered in the PERFECT state and
    /// MaxDriftZoneScore is all distance covered in the zone. Their ratio times ten is a 0 to 10
    /// corner score.
    /// </summary>
    float DriftZoneScore;
    float MaxDriftZoneScore;
    float CumulativeDriftZoneScore;
    /// <summary>
    /// Pose computed in the fixed step. It goes onto the transform either at once or later in
    /// VisualUpdate on cheap-physics devices.
    /// </summary>
    Quaternion CarRotation;
    Vector3 CarPosition;
    [DebugView]
    float TimeDelta;
    /// <summary>
    /// FixedUpdateCount value when VisualUpdate last ran.
    /// </summary>
    int LastVisualUpdate;
    bool LastFrameExhaustFlameEmit;
    CornerExitParams CornerExitParams;
    bool HandbrakeEnabled;
    /// <summary>
    /// Whether this AI car false-starts during the countdown; decided once in Init.
    /// </summary>
    bool AIFault;
    /// <summary>
    /// True only inside MinimalFixedUpdate, so lap handling can skip analytics there.
    /// </summary>
    bool MinimalUpdate;
    Scene Scene;
    [System.NonSerialized]
    public bool InOnboardingTestScene;

    /// <summary>
    /// Delegates bound once in Init, so CallTimer can time each stage without allocating a new
    /// delegate every step.
    /// </summary>
    System.Action<float, int> NetworkingDoFixedUpdateDelegate;
    System.Action UpdateGameStateDelegate;
    System.Action UpdateCarSpeedDelegate;
    System.Action UpdateWheelSpeedDelegate;
    System.Action UpdateAudioDelegate;
    System.Action UpdateCarSplineDistanceDelegate;
    System.Action UpdateSplineInfoFromSplineDistanceDelegate;
    System.Action UpdateCarDriftAngleDelegate;
    System.Action UpdateCarWorldAngleDelegate;
    System.Action UpdateCarPosDelegate;
    System.Action<WheelCollider[], float, float, float> UpdateVisualWheelsDelegate;
    System.Action UpdateCarSmokeDelegate;
    System.Action ClampSteerAngleDelegate;
    System.Action<Vector3, float, float, bool> UpdateCarForcesDelegate;
    System.Action CorrectPhysicsCarDeltasDelegate;
    System.Action<Vector3, float, float> UpdateVisualBodyRollDelegate;
    System.Action UpdateLapInfoDelegate;
    System.Func<int, Vector3> CarPositionFromSplineDelegate;
    System.Action<Vector3[]> UpdateIsInAirDelegate;
    System.Action UpdateDriftHUDDelegate;
    System.Action UpdateLightingDelegate;
    System.Action UpdateExhaustFlamesDelegate;
    System.Action<bool, bool, bool> UpdateLightsDelegate;
    System.Action SetCarPositionDelegate;

    /// <summary>
    /// Working values of the drift-zone speed calculation, public for inspection.
    /// </summary>
    public eCarDebugDrivingState CarDebugDrivingState;
    public float MaxDriftZoneSpeedMS;
    public float TargetDriftAngleSpeedMul;
    public float DriftSpeed;
    public float DriftZoneAngleError;
    public float ScaledDriftZoneAngleError;
    public float DriftAngleUsedForSpeed;
    /// <summary>
    /// Lets the first nonzero AI steering force clear the drift angle and PID state exactly once.
    /// </summary>
    bool DriftAngleResetDone;
    /// <summary>
    /// PID state for the AI steering: the decaying integral and the previous error.
    /// </summary>
    public float IntegralWrongness;
    public float LastWrongness;

    public bool AIFalseStartsEnabled = true;
    /// <summary>
    /// Countdown animator value below which a faulting AI car false-starts. The default is 1; Init
    /// rerolls it to a small value for faulting cars.
    /// </summary>
    float AIFaultTime = 1f;
    public float swerveDistStraights = 10f;
    public float swerveDistCorners = 3f;
    public float maxCombinedAngles = 140f;
    public float straightsCloseness = 0.8f;
    [SerializeField]
    float flashTime = 0.25f;

    /// <summary>
    /// While OverrideCar is set, speed is zero and distance and drift angle come from the override
    /// values. While it is clear those values mirror live state, so turning it on resumes from
    /// where the car is.
    /// </summary>
    public bool OverrideCar { get; set; }
    public float OverrideSplineDistance { get; set; }
    public float OverrideDriftAngle { get; set; }
    public float OverrideFrontWheelSpeed { get; set; }
    public float OverrideRearWheelSpeed { get; set; }

    public CarVisuals Visuals { get; private set; }
    public CarInputs Inputs { get; private set; }
    public CarParams Params { get; private set; }
    public CarSplineData SplineData { get; private set; }
    public CarNetworking Networking { get; private set; }
    public CarUpgrades Upgrades { get; private set; }
    public CarAudio Audio { get; private set; }
    public CarPhysics Physics { get; private set; }

    /// <summary>
    /// Passes the force-on-ground flag straight to the physics component.
    /// </summary>
    public void SetForceOnGround(bool state)
    {
        Physics.SetForceOnGround(state);
    }

    /// <summary>
    /// Entering WaitForLaunch clears the random seed and step counters, so every car starts its
    /// random sequence and step count at the same point. Setting the current state again resets
    /// nothing.
    /// </summary>
    public eRaceState RaceState
    {
        get { return _RaceState; }
        set
        {
            if (value != _RaceState)
            {
                if (value == eRaceState.WaitForLaunch)
                {
                    RandomSeed = 0;
                    FixedUpdateCount = 0;
                    LastVisualUpdate = 0;
                }
            }

            _RaceState = value;
        }
    }

    public int LapCount { get; set; }
    public bool RaceFinished { get; set; }
    public float LastLapTime { get; private set; }
    /// <summary>
    /// Race time recorded on each change of drift zone after the first zone entry.
    /// </summary>
    public List<float> CheckpointTimes { get; private set; }
    public float BestLapTime { get; private set; }
    public float CurrentLapTime { get; private set; }
    /// <summary>
    /// Sum of the first two lap times only.
    /// </summary>
    public float PlayerSkillTime { get; private set; }
    public float CumulativeLapTime { get; private set; }
    public float RaceCompleteTime { get; private set; }

    /// <summary>
    /// Total time of completed laps plus the running lap.
    /// </summary>
    public float RaceTime { get { return CumulativeLapTime + CurrentLapTime; } }


    /// <summary>
    /// Per-race corner counts: perfect entries, drifts, exits, and corners with all three perfect.
    /// </summary>
    public int TotalCorners { get; set; }
    public int PerfectCorners { get; set; }
    public int PerfectEntries { get; set; }
    public int PerfectDrifts { get; set; }
    public int PerfectExits { get; set; }

    /// <summary>
    /// Rank objective progress loaded from the profile. Totals only grow; streaks drop to zero on a
    /// miss. Neither changes once it reaches the objective's Count.
    /// </summary>
    public int PerfectStartsTotal { get; set; }
    public int PerfectEntriesTotal { get; set; }
    public int PerfectDriftsTotal { get; set; }
    public int PerfectExitsTotal { get; set; }
    public int PerfectCornersTotal { get; set; }

    public int PerfectStartsStreak { get; set; }
    public int PerfectEntriesStreak { get; set; }
    public int PerfectDriftsStreak { get; set; }
    public int PerfectExitsStreak { get; set; }
    public int PerfectCornersStreak { get; set; }

    /// <summary>
    /// Index of the matching rank objective, or -1 when there is none. With -1, every objective
    /// check stops before RankData is read.
    /// </summary>
    int PerfectStartsTotalObjectiveIndex = -1;
    int PerfectEntriesTotalObjectiveIndex = -1;
    int PerfectDriftsTotalObjectiveIndex = -1;
    int PerfectExitsTotalObjectiveIndex = -1;
    int PerfectCornersTotalObjectiveIndex = -1;

    int PerfectStartsStreakObjectiveIndex = -1;
    int PerfectEntriesStreakObjectiveIndex = -1;
    int PerfectDriftsStreakObjectiveIndex = -1;
    int PerfectExitsStreakObjectiveIndex = -1;
    int PerfectCornersStreakObjectiveIndex = -1;

    public AugmentedHudController AugmentedHudController;

    /// <summary>
    /// Combines a corner's exit result with the stored entry and drift results. Per-race counters
    /// always update; objective counters update only below their target and raise a toast on
    /// change. For example, a corner streak of 3 with target 5 and a poor exit falls to 0, and the
    /// toast goes from 3/5 to 0/5.
    /// </summary>
    public void OnCornerExitComplete(bool exitPerfect)
    {
        TotalCorners++;

        if (exitPerfect)
        {
            PerfectExits++;
        }

        if (LastEntryPerfect && LastDriftPerfect && exitPerfect)
        {
            PerfectCorners++;
        }

        if(exitPerfect && PerfectExitsTotalObjectiveIndex != -1 && PerfectExitsTotal < RankData.Objectives[PerfectExitsTotalObjectiveIndex].Count)
        {
            PerfectExitsTotal++;
            ShowToasterNotification(PerfectExitsTotalObjectiveIndex, PerfectExitsTotal - 1, PerfectExitsTotal);
        }

        if(PerfectExitsStreakObjectiveIndex != -1 && PerfectExitsStreak < RankData.Objectives[PerfectExitsStreakObjectiveIndex].Count)
        {
            int oldPerfectExitsStreak = PerfectExitsStreak;
            PerfectExitsStreak = exitPerfect ? PerfectExitsStreak + 1 : 0;
            ShowToasterNotification(PerfectExitsStreakObjectiveIndex, oldPerfectExitsStreak, PerfectExitsStreak);
        }

        if (LastEntryPerfect && LastDriftPerfect && exitPerfect && PerfectCornersTotalObjectiveIndex != -1 && PerfectCornersTotal < RankData.Objectives[PerfectCornersTotalObjectiveIndex].Count)
        {
            PerfectCornersTotal++;
            ShowToasterNotification(PerfectCornersTotalObjectiveIndex, PerfectCornersTotal - 1, PerfectCornersTotal);
        }

        if(PerfectCornersStreakObjectiveIndex != -1 && PerfectCornersStreak < RankData.Objectives[PerfectCornersStreakObjectiveIndex].Count)
        {
            int oldPerfectCornersStreak = PerfectCornersStreak;
            PerfectCornersStreak = LastEntryPerfect && LastDriftPerfect && exitPerfect ? PerfectCornersStreak + 1 : 0;
            ShowToasterNotification(PerfectCornersStreakObjectiveIndex, oldPerfectCornersStreak, PerfectCornersStreak);
        }
    }

    public string PerfectCornersRatio()
    {
        // Float division, so 3 perfect of 4 corners gives "0.75". With no corners, 0f/0 is NaN and
        // the string shows it.
        return ((float)PerfectCorners / TotalCorners).ToString("F2");
    }

    public string PerfectEntriesRatio()
    {
        return ((float)PerfectEntries / TotalCorners).ToString("F2");

    }

    public string PerfectDriftsRatio()
    {
        return ((float)PerfectDrifts / TotalCorners).ToString("F2");

    }

    public string PerfectExitsRatio()
    {
        return ((float)PerfectExits / TotalCorners).ToString("F2");

    }

    /// <summary>
    /// Count of fixed steps spent waiting for launch or racing.
    /// </summary>
    public int RaceFrame { get; private set; }

    public float TotalCornerScore { get; set; }
    public int PlayerNum { get; set; }
    public DriftZone CurrentDriftZone { get; private set; }
    public DriftZone NextDriftZone { get; private set; }
    /// <summary>
    /// Human-controlled and not driven by the network as the opponent's car.
    /// </summary>
    public bool IsLocalPlayer { get { return HumanPlayer && (Networking == null || !Networking.IsNetworkOpponentCar()); } }
    public Bounds LocalBounds { get; private set; }
    public float TimeAfterLaunch { get; private set; }
    public bool Braking { get; private set; }
    public bool ShowThrottleDown { get; set; }
    public bool FlashThrottle { get; set; }
    public bool ShouldFlashBrake { get; set; }
    public float TrackWidth { get; private set; }
    public float TrackWidthScale { get; private set; }
    public float FTUEStopAtSplineDistance { get; set; }
    public bool AIHandbraking { get; private set; }
    public int FixedUpdateCount { get; private set; }
    public int RandomSeed { get; private set; }

    public CurvySplineSegment SplineSegment { get; private set; }
    public Vector3 SplineLook { get; private set; }
    public Vector3 SplineRight { get; private set; }
    public float TargetDriftAngle { get; private set; }
    public float DriftAngle { get; private set; }
    public float DriftAngVel { get; private set; }

    public bool HumanPlayer { get; private set; }
    public bool ForceUpdateHUD { get; set; }

    public float DriftForce { get; private set; }
    public float WheelSpin { get; private set; }
    public float DriftZoneWobbleTimer { get; private set; }
    public bool DriftZoneExiting { get; private set; }
    public float AIStartResponseTime { get; private set; }
    public bool TrackTiming { get; private set; }

    public float WheelSpinToTyreSmokeRatio = 0.01f;
    public float WheelSpinToTyreSmokeAlphaCurve = 0.5f;
    public float DriftTyreSmokeMinEmitAngle = 30.0f;
    public float DriftTyreSmokeMaxEmitAngle = 80.0f;
    public float DriftTyreSmokeFadeSpeed = 30.0f;
    public float DriftTyreSmokeMaxDensityWheel = 1.0f;
    public float DriftTyreSmokeMaxDensityTrail = 1.0f;
    public float DriftTyreSmokeMaxDensityStartLine;
    public float DriftTyreSmokeFadeStartDist = 50.0f;
    public float DriftTyreSmokeFadeEndDist = 70.0f;

    public float ThrottleGfxDownAngle = 40.0f;
    public float ThrottleGfxDownDuration = 0.1f;
    public float ThrottleGfxDownGlowOpacity = 0.75f;

    public float AIAudioDriftZoneThrottleTimeMin = 0.1f;
    public float AIAudioDriftZoneThrottleTimeMax = 0.5f;

    /// <summary>
    /// Adds the controller to the object and runs Init. The object must already hold the physics,
    /// visuals, input and params components that Init fetches.
    /// </summary>
    public static CarController Create(GameObject go, CarPerformanceParams performanceParamsOverride,
        CarUpgradeStatus carUpgradeStatus, GameObject trackRoot, CarSplineData.eLane lane,
        float aiStartResponseTime, bool isHuman, bool trackTiming)
    {
        CarController controller = go.AddComponent<CarController>();
        controller.Init(trackRoot, performanceParamsOverride, carUpgradeStatus, lane, aiStartResponseTime, isHuman, trackTiming);
        return controller;
    }

    /// <summary>
    /// Order matters here. Sibling components come first, delegates bind to them, spline data is
    /// set up before the start distance is read, parameter overrides come before upgrades, and
    /// ground probes are placed before the air check starts.
    /// </summary>
    void Init(GameObject trackRoot, CarPerformanceParams performanceParamsOverride, CarUpgradeStatus carUpgradeStatus,
        CarSplineData.eLane lane, float aiStartResponseTime, bool isHuman, bool trackTiming)
    {
        // Register the profiler timing only once per process.
        if (ProfilerId < 0)
        {
            ProfilerId = FrameTimerReport.AddCustomTiming("CarController", new Color(0f, 1f, 1f));
        }

        TrackTiming = trackTiming;

        Physics = gameObject.GetComponent<CarPhysics>();
        Visuals = gameObject.GetComponent<CarVisuals>();
        Inputs = gameObject.GetComponent<CarInputs>();
        Params = gameObject.GetComponent<CarParams>();
        WorldWheelPositions = new Vector3[Physics.WheelColliders.Length];

        // Bind each stage once, so FixedUpdate and Update reuse the same delegate objects.
        UpdateGameStateDelegate = UpdateGameState;
        UpdateCarSpeedDelegate = UpdateCarSpeed;
        UpdateWheelSpeedDelegate = UpdateWheelSpeed;
        UpdateAudioDelegate = UpdateAudio;
        UpdateCarSplineDistanceDelegate = UpdateCarSplineDistance;
        UpdateSplineInfoFromSplineDistanceDelegate = UpdateSplineInfoFromSplineDistance;
        UpdateCarDriftAngleDelegate = UpdateCarDriftAngle;
        UpdateCarWorldAngleDelegate = UpdateCarWorldAngle;
        UpdateCarPosDelegate = UpdateCarPos;
        UpdateVisualWheelsDelegate = Visuals.UpdateVisualWheels;
        UpdateCarSmokeDelegate = UpdateCarSmoke;
        ClampSteerAngleDelegate = ClampSteerAngle;
        UpdateCarForcesDelegate = Physics.UpdateCarForces;
        CorrectPhysicsCarDeltasDelegate = Physics.CorrectPhysicsCarDeltas;
        UpdateVisualBodyRollDelegate = Visuals.UpdateBodyRoll;
        UpdateLapInfoDelegate = UpdateLapInfo;
        CarPositionFromSplineDelegate = CarPositionFromSpline;
        UpdateIsInAirDelegate = Physics.UpdateIsInAir;
        UpdateDriftHUDDelegate = UpdateDriftHUD;
        UpdateLightingDelegate = UpdateLighting;
        UpdateExhaustFlamesDelegate = UpdateExhaustFlames;
        UpdateLightsDelegate = Visuals.UpdateLights;
        SetCarPositionDelegate = SetCarPosition;

        // Logs the current track's name when no track root is given.
        if (trackRoot == null)
        {
            string trackName = SimpleSingleton<SessionManager>.Instance.CurrentTrackData(RaceEventManager.CurrentRaceEvent).TrackName;
            Debug.LogError(Topic.Cars, "ARG; Couldn't find the root of track {0}! Either the scene doesn't exist, or it's missing from your build settings.", RaceEventManager.CurrentRaceEvent == null ? "(null track)" : trackName);
        }

        HumanPlayer = isHuman;
        // For the human, publishes the input component to the drift UI.
        SetupStaticVariables();

        Inputs.SetHumanPlayer(HumanPlayer);
        Visuals.Init(Params.Global, Params.Performance);
        Visuals.UpdateVisualWheels(Physics.WheelColliders, 0f, 0f, 0f);

        SplineData = gameObject.GetOrAddComponent<CarSplineData>();
        CurvySpline curvySpline = trackRoot.GetComponentInChildren<CurvySpline>();
        DriftZones driftZones = new DriftZones(trackRoot);
        StartLine startLine = StartLine.GetStartLine(trackRoot, HumanPlayer ? 0 : 1);
        TrackWidths trackWidths = new TrackWidths(trackRoot);
        SplineData.Init(curvySpline, startLine, lane, driftZones, trackWidths);

        // Timing runs get no networking component, so Networking stays null and every networking
        // call is skipped.
        if (!trackTiming)
        {
            Networking = gameObject.GetOrAddComponent<CarNetworking>();
            NetworkingDoFixedUpdateDelegate = Networking.DoFixedUpdate;
        }

        // The override must be in place before Upgrades.Init, which derives its values from
        // Params.
        if (performanceParamsOverride != null)
        {
            Params.Performance = performanceParamsOverride;
        }

        Upgrades = gameObject.GetOrAddComponent<CarUpgrades>();
        Upgrades.Init(Params, carUpgradeStatus);

        // Audio exists only outside timing runs, for the human or on devices that are not
        // low-memory. Otherwise Audio stays null and every audio call is guarded.
        bool isRecordingCar = !trackTiming && (HumanPlayer || !DeviceQuality.LowMemoryDevice());
        if (isRecordingCar)
        {
            Audio = RaceInfo.RecordAudioData
                ? gameObject.GetOrAddComponent<RecordingCarAudio>()
                : gameObject.GetOrAddComponent<CarAudio>();

            SFX.Car audioSourceCar = HumanPlayer ? SFX.Car.Player_Car : SFX.Car.Opponent_Car;

            // The folder name is combined with itself. Humans get the "_Dry" variant and others
            // "_Wet", for example "Engine1/Engine1" and "Engine1/Engine1_Dry" with the platform
            // separator.
            string engineAudioPath = GetEngineAudioPath();
            string engineADrySoundName = Path.Combine(engineAudioPath, engineAudioPath);
            string engineADrySoundAltName = Path.Combine(engineAudioPath, engineAudioPath) + (!HumanPlayer ? "_Wet" : "_Dry");

            Audio.Init(audioSourceCar, engineADrySoundName, engineADrySoundAltName, Visuals.VisualBodyTransform, Upgrades.GearDuration, Upgrades.GearSpeedsMS, HumanPlayer);
        }

        Physics.Init(Params.Global);

        // Only z is set. The anchor's x and y stay zero, so the anchor lies on the car's centre
        // line.
        LocalSplineAnchor.z = (Physics.WheelColliders[CarWheel.FrontLeft].transform.localPosition.z +
                              Physics.WheelColliders[CarWheel.FrontRight].transform.localPosition.z) * 0.5f;

        LocalSplineWheelAnchors = new Vector3[CarWheel.Count];
        for (int i = 0; i < LocalSplineWheelAnchors.Length; i++)
        {
            LocalSplineWheelAnchors[i] = Physics.WheelColliders[i].transform.localPosition;
            LocalSplineWheelAnchors[i].y = 0;
        }

        SetAIStartResponseTime(aiStartResponseTime);

        // First a 5% roll, or AIFalseStartChance when overriding. The checks below clear it for
        // class "C" active cars, for AI ladder races, and whenever the override is off. A fault
        // survives only with OverrideAiFalseStarts set outside ladder races.
        AIFault = Random.Range(0.0f, 1.0f) < (CarController.OverrideAiFalseStarts ? AIFalseStartChance : 0.05f);
        if (ProfileManager.PlayerProfile.GetActiveCar() != null
            && ProfileManager.PlayerProfile.GetActiveCar().CarInstance != null
            && ProfileManager.PlayerProfile.GetActiveCar().CarInstance.Item != null
            && ProfileManager.PlayerProfile.GetActiveCar().CarInstance.Item.ModelData != null
            && ProfileManager.PlayerProfile.GetActiveCar().CarInstance.Item.ModelData.Class == "C"
            && !CarController.OverrideAiFalseStarts)
        {
            AIFault = false;
        }

        if (AIFault)
        {
            AIFaultTime = UnityEngine.Random.Range(0.017f, 0.025f);
        }

        if (RaceInfo.IsAILadderRace)
        {
            AIFault = false;
        }

        if (!CarController.OverrideAiFalseStarts)
        {
            AIFault = false;
        }

        CheckpointTimes = new List<float>();
        LocalBounds = Visuals.LocalBodyBounds;
        Visuals.UpdateTyreSmoke(0.0f, 0.0f, 0.0f);

        // Start on the start line if there is one, otherwise at distance zero. All three distances
        // match, so no movement or lap crossing is seen on the first step.
        if (SplineData.StartLine)
        {
            SplineDistance = LastSplineDistance = LastUpdateSplineDistance= SplineData.StartLine.Distance;
        }
        else
        {
            SplineDistance = LastSplineDistance = LastUpdateSplineDistance = 0;
        }

        // Spline heading must be known before the rotation is set from it.
        UpdateSplineInfoFromSplineDistance();
        // Set both angles the same, so UpdateCarWorldAngle starts with no gap to close.
        InitRotation(SplineAngle);

        HandbrakeWheelTurnInAngle = 0;

        SpeedMS = 0.0f;
        SpeedMPH = 0.0f;

        LapCount = 0;
        
        LastLapTime = 0.0f;
        CurrentLapTime = 0.0f;
        PlayerSkillTime = 0.0f;
        CumulativeLapTime = 0.0f;
        
        RaceCompleteTime = 0.0f;
        WaitingForHandbrakeFeedback = true;

        ResetLapTimes();

        // Ground probes start at their spline positions so the first air check has valid points.
        for (int i = 0; i < CarWheel.Count; i++)
        {
            WorldWheelPositions[i] = CarPositionFromSpline(i);
        }

        Physics.InitIsInAir(WorldWheelPositions);
        // Intro is not WaitForLaunch, so this assignment resets no seed or counters.
        RaceState = eRaceState.Intro;

        HandbrakeEnabled = true;

        CarPerformanceParams.CarClass carClass = Params.Performance.VisibleClass(Upgrades.CarUpgradeStatus);
        CornerExitParams = Params.Global.GetCornerExitParams(carClass);

        // Only the human outside timing runs loads objectives. For others RankData stays null and
        // every index stays -1.
        if (HumanPlayer && !TrackTiming)
        {

            GetRankObjectives();
        }
    }

    RankData RankData;

    /// <summary>
    /// Scans the current rank's objectives. For each race-performance or streak type it stores the
    /// index and seeds the counter with the profile's achieved count at that index. If a type
    /// appears twice the later index wins. Missing rank data logs and leaves every index at -1.
    /// </summary>
    void GetRankObjectives()
    {
        PlayerRank playerRank = ProfileManager.PlayerProfile.Rank;

        RankData = RankManager.GetCurrentRankData();

        if (RankData == null)
        {
            Debug.LogError(Topic.Bay, "Can't find rank data for {0}!", playerRank);
            return;
        }

        for (int i = 0; i < RankData.Objectives.Count; i++)
        {
            BaseRankObjective objective = RankData.Objectives[i];

            if (objective.Type == eRankObjectiveType.RacePerformance)
            {
                RankRacePerformanceObjective performanceObjective = objective as RankRacePerformanceObjective;

                switch (performanceObjective.PerformanceType)
                {
                    case eRankRacePerformanceType.Start:
                        PerfectStartsTotalObjectiveIndex = i;
                        PerfectStartsTotal = playerRank.ObjectivesAchieved[i];
                        break;

                    case eRankRacePerformanceType.Entry:
                        PerfectEntriesTotalObjectiveIndex = i;
                        PerfectEntriesTotal = playerRank.ObjectivesAchieved[i];
                        break;

                    case eRankRacePerformanceType.Drift:
                        PerfectDriftsTotalObjectiveIndex = i;
                        PerfectDriftsTotal = playerRank.ObjectivesAchieved[i];
                        break;

                    case eRankRacePerformanceType.Exit:
                        PerfectExitsTotalObjectiveIndex = i;
                        PerfectExitsTotal = playerRank.ObjectivesAchieved[i];
                        break;

                    case eRankRacePerformanceType.Corner:
                        PerfectCornersTotalObjectiveIndex = i;
                        PerfectCornersTotal = playerRank.ObjectivesAchieved[i];
                        break;

                    default:
                        Debug.LogError("{0} isn't an expected RacePerformance type",
                            performanceObjective.PerformanceType);
                        break;
                }
            }
            else if (objective.Type == eRankObjectiveType.RacePerformanceStreak)
            {
                RankRacePerformanceObjective performanceObjective = objective as RankRacePerformanceObjective;

                switch (performanceObjective.PerformanceType)
                {
                    case eRankRacePerformanceType.Start:
                        PerfectStartsStreakObjectiveIndex = i;
                        PerfectStartsStreak = playerRank.ObjectivesAchieved[i];
                        break;

                    case eRankRacePerformanceType.Entry:
                        PerfectEntriesStreakObjectiveIndex = i;
                        PerfectEntriesStreak = playerRank.ObjectivesAchieved[i];
                        break;

                    case eRankRacePerformanceType.Drift:
                        PerfectDriftsStreakObjectiveIndex = i;
                        PerfectDriftsStreak = playerRank.ObjectivesAchieved[i];
                        break;

                    case eRankRacePerformanceType.Exit:
                        PerfectExitsStreakObjectiveIndex = i;
                        PerfectExitsStreak = playerRank.ObjectivesAchieved[i];
                        break;

                    case eRankRacePerformanceType.Corner:
                        PerfectCornersStreakObjectiveIndex = i;
                        PerfectCornersStreak = playerRank.ObjectivesAchieved[i];
                        break;

                    default:
                        Debug.LogError("{0} isn't an expected RacePerformanceStreak type",
                            performanceObjective.PerformanceType);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Checks the lower-cased object name for any fixed name fragment. The first match selects the
    /// V8 engine folder; anything else gets the generic engine folder.
    /// </summary>
    string GetEngineAudioPath()
    {
        string[] v8s = { "bmw_m4", "ford_gt40_1964", "ford_gt_2006", "ford_mustang_gt", "ford_mustang_mach1", "mercedes_c63_amg", "mercedes_benz_amg_gt" };
        string goName = gameObject.name.ToLower();

        foreach (var v8 in v8s)
        {
            if (goName.Contains(v8))
                return "EngineV8";
        }

        return "Engine1";
    }

    /// <summary>
    /// A negative value is logged and ignored, so the previous time stays (zero if none was ever
    /// set).
    /// </summary>
    public void SetAIStartResponseTime(float aiStartResponseTime)
    {
        if (aiStartResponseTime < 0)
        {
            Debug.LogError(Topic.Cars, "Trying to set a negative AI response time: {0}, ignoring!", aiStartResponseTime);
            return;
        }

        AIStartResponseTime = aiStartResponseTime;
    }


    /// <summary>
    /// Draws from Unity's shared Random state between 0.01 and 0.25 seconds; it is not tied to any
    /// car's seed.
    /// </summary>
    public static float CalculateRandomAIStartResponseTime()
    {
        return Random.Range(AIFastestResponse, AISlowestResponse);
    }

    /// <summary>
    /// Fixed reaction time of 0.13 seconds.
    /// </summary>
    public static float CalculateTypicalStartResponseTime()
    {
        return 0.130f;
    }

    /// <summary>
    /// Loads and spawns the debug prefab from Resources, for the human player only.
    /// </summary>
    private void InitDebugUI()
    {
        if (HumanPlayer)
        {
            Object debug = Resources.Load("CarControllerDebug");
            Instantiate(debug, Vector3.zero, Quaternion.identity);
        }
    }

    /// <summary>
    /// Aligns the world heading with the spline so the car starts with no visual drift and no
    /// turning.
    /// </summary>
    public void InitRotation(float angle)
    {
        SplineAngle = WorldAngle = angle;
    }

    /// <summary>
    /// First load registers the instance and trusts the lap timer; a reload marks it untrusted for
    /// one crossing and republishes static UI links.
    /// </summary>
    protected override void OnFirstLoad()
    {
        Instances.Add(this);
        BogusCurrentLapTimes = false;
        ResetLapTimes();
    }

    protected override void OnReload()
    {
        BogusCurrentLapTimes = true;
        ResetLapTimes();
        SetupStaticVariables();
    }

    void OnDestroy()
    {
        Instances.Remove(this);
    }

    void ResetLapTimes()
    {
        LastLapTime = 0.0f;
        BestLapTime = 0.0f;
    }

    /// <summary>
    /// Static UI link, so the last human car to set it wins.
    /// </summary>
    void SetupStaticVariables()
    {
        if (HumanPlayer)
        {
            UIDriftPercentage.Inputs = Inputs;
        }
    }

    /// <summary>
    /// Runs only the state-advancing stages, leaving out networking, audio, handbrake enabling,
    /// pose, forces and body roll. It still counts the step and uses the car's own seed, so its
    /// random draws match those of the full stages.
    /// </summary>
    public void MinimalFixedUpdate()
    {
        MinimalUpdate = true;

        FixedUpdateCount++;

        // Swap in this car's seed and save it back afterwards. Each car's random sequence then
        // depends only on its own draws, not on the order cars update.
        int oldState = UnityEngine.Random.seed;
        UnityEngine.Random.seed = RandomSeed;

        UpdateGameState();
        UpdateCarSpeed();
        UpdateCarSplineDistance();
        UpdateSplineInfoFromSplineDistance();
        UpdateCarDriftAngle();
        UpdateWheelSpeed();
        UpdateCarWorldAngle();
        UpdateLapInfo();

        for (int i = 0; i < CarWheel.Count; i++)
        {
            WorldWheelPositions[i] = CarPositionFromSpline(i);
        }

        Physics.UpdateIsInAir(WorldWheelPositions);

        RandomSeed = UnityEngine.Random.seed;
        UnityEngine.Random.seed = oldState;

        MinimalUpdate = false;
    }

    bool IsInAir()
    {
        return Physics.IsInAir;
    }

    /// <summary>
    /// The stage order is a dependency chain. Each stage reads values that the stages before it set
    /// this step, for example the handbrake check needs this step's drift zone.
    /// </summary>
    public void FixedUpdate()
    {
        PhaseTimer.FixedUpdateStart("CarController");

        FixedUpdateCount++;
        // Inside FixedUpdate Time.deltaTime is the fixed step, which Update adds back per frame.
        TimeDelta -= Time.deltaTime;

        int oldState = UnityEngine.Random.seed;
        UnityEngine.Random.seed = RandomSeed;

        int profilerToken = FrameTimer.StartCustom(ProfilerId);

        // Networking gets the spline length and race frame before any local stage runs.
        if (Networking != null)
        {
            CallTimer.Call(NetworkingDoFixedUpdateDelegate, SplineData.Spline.Length, RaceFrame);
        }

        CallTimer.Call(UpdateGameStateDelegate);
        CallTimer.Call(UpdateCarSpeedDelegate);
        CallTimer.Call(UpdateCarSplineDistanceDelegate);
        CallTimer.Call(UpdateSplineInfoFromSplineDistanceDelegate);
        // Depends on CurrentDriftZone, which the stage before it just set.
        UpdateHandbrakeEnabled();
        CallTimer.Call(UpdateCarDriftAngleDelegate);
        // Runs after the drift angle stage, which decides whether the car is exiting a zone.
        UpdateDriftZoneExitNeedle();
        CallTimer.Call(UpdateWheelSpeedDelegate);
        CallTimer.Call(UpdateAudioDelegate);
        CallTimer.Call(UpdateCarWorldAngleDelegate);
        CallTimer.Call(UpdateCarPosDelegate);
        // Air state for the forces comes from visual wheel contacts, not the physics probe flag.
        bool isInAir = Visuals.NumWheelsOnGround == 0;
        CallTimer.Call(UpdateCarForcesDelegate, SplineLook, SpeedMS, WorldAngle, isInAir);

        // Costly corrections run every step only on full-physics devices. Cheap devices do them at
        // most once per rendered frame in VisualUpdate.
        if (!DeviceQuality.CheapCarPhysics)
        {
            CallTimer.Call(CorrectPhysicsCarDeltasDelegate);
            CallTimer.Call(UpdateVisualBodyRollDelegate, SplineLook, SpeedMS, WorldAngle);
        }

        // Lap timing must follow the distance update so that the previous and new distances belong
        // to this step.
        CallTimer.Call(UpdateLapInfoDelegate);

        // Probe points are refreshed last so the next step's air checks see this step's pose.
        for (int i = 0; i < CarWheel.Count; i++)
        {
            WorldWheelPositions[i] = CallTimer<Vector3>.Call(CarPositionFromSplineDelegate, i);
        }

        CallTimer.Call(UpdateIsInAirDelegate, WorldWheelPositions);

        FrameTimer.StopCustom(profilerToken);

        RandomSeed = UnityEngine.Random.seed;
        UnityEngine.Random.seed = oldState;

        PhaseTimer.FixedUpdateStop("CarController");
    }

    void Update()
    {
        PhaseTimer.UpdateStart("CarController");

        UpdateCount++;

        TimeDelta += Time.deltaTime;

        // Runs the visual pass only on frames that follow at least one fixed step; other frames
        // would only repeat the same pose.
        FixedUpdatesThisFrame = FixedUpdateCount - LastVisualUpdate;

        if (LastVisualUpdate < FixedUpdateCount)
        {
            VisualUpdate();
            LastVisualUpdate = FixedUpdateCount;
        }

        // Override wheel speeds are given in mph and converted to m/s; otherwise the front wheels
        // turn at car speed and the rears at wheel speed.
        float frontWheelSpeed = OverrideCar ? OverrideFrontWheelSpeed * MathUtils.MPH2MS : SpeedMS;
        float rearWheelSpeed = OverrideCar ? OverrideRearWheelSpeed * MathUtils.MPH2MS : WheelSpeedMS;

        CallTimer.Call(UpdateVisualWheelsDelegate, Physics.WheelColliders, frontWheelSpeed, rearWheelSpeed, 0f);
        CallTimer.Call(UpdateCarSmokeDelegate);
        CallTimer.Call(ClampSteerAngleDelegate);

        if (HumanPlayer)
        {
            UpdateHandbrakeSigns();
        }

        CallTimer.Call(UpdateDriftHUDDelegate);
        CallTimer.Call(UpdateLightingDelegate);
        CallTimer.Call(UpdateExhaustFlamesDelegate);
        CallTimer.Call(UpdateLightsDelegate, Braking, true, false);

        // Copies the UI scoring curve every frame.
        if (UI.Instance.DriftPercentage != null)
        {
            ScoringCurve = UI.Instance.DriftPercentage.ScoringCurve;
        }

        // Stored at the end of the frame so the next frame's HUD can measure the distance covered
        // since this one.
        LastUpdateSplineDistance = SplineDistance;
        LastFrameDigitalHandbraking = DigitalHandbraking;

        PhaseTimer.UpdateStop("CarController");
    }

    /// <summary>
    /// Cheap-physics path: applies the pose and body roll once per rendered frame. The physics
    /// correction runs on odd frames for the local player and on even frames for other cars, so the
    /// two never share a frame.
    /// </summary>
    void VisualUpdate()
    {
        if (DeviceQuality.CheapCarPhysics)
        {
            CallTimer.Call(SetCarPositionDelegate);

            if (IsLocalPlayer ^ ((Time.frameCount & 1) == 0))
            {
                CallTimer.Call(CorrectPhysicsCarDeltasDelegate);
            }

            CallTimer.Call(UpdateVisualBodyRollDelegate, SplineLook, SpeedMS, WorldAngle);
        }
    }

    /// <summary>
    /// Writes the cached pose to the physics transform, rotation first and position second.
    /// </summary>
    void SetCarPosition()
    {
        Quaternion rotation = new Quaternion();
        Vector3 position = new Vector3();

        rotation = CarRotation;
        position = CarPosition;

        CallTimer.Push("setting CarControllerTransform rotation");
        Physics.CarControllerTransform.rotation = rotation;
        CallTimer.Pop("setting CarControllerTransform rotation");
        CallTimer.Push("setting CarControllerTransform position");
        Physics.CarControllerTransform.position = position;
        CallTimer.Pop("setting CarControllerTransform position");
    }

    /// <summary>
    /// Turns each corner's handbrake line, gantry and signs on when the corner start is within its
    /// switch-on distance ahead. A corner just passed wraps to nearly a full lap away and turns
    /// off. For example, with a 1000 m lap, a corner at 100 and the car at 950, the gap is 150.
    /// Zones with no line or a zero distance are left alone.
    /// </summary>
    void UpdateHandbrakeSigns()
    {
        for (int i = 0; i < SplineData.DriftZones.Zones.Length; i++)
        {
            DriftZone driftZone = SplineData.DriftZones.Zones[i];

            if (driftZone.HandbrakeLine == null || driftZone.HandbrakeSignSwitchOnDist == 0.0f)
            {
                continue;
            }

            float splineDistanceDiff = SplineData.ModSplineDist(driftZone.FirstSegment.Distance - SplineDistance);
            bool active = splineDistanceDiff <= driftZone.HandbrakeSignSwitchOnDist;
            driftZone.HandbrakeLine.enabled = active;
            driftZone.HandbrakeGantry.enabled = active;
            driftZone.HandbrakeSignLeft.enabled = active;
            driftZone.HandbrakeSignRight.enabled = active;
        }

        // On the first frame in the first drift zone, when the HUD has not yet recorded any zone,
        // moves that zone's line objects back by the first-corner offset once. The flag also makes
        // HandbrakeOn switch to the normal line offset.
        if (!MovedFirstHandbrakeLine && LastDriftZoneForHUD == null && CurrentDriftZone != null && CurrentDriftZone.HandbrakeFirstCornerRenderOffset != Vector3.zero)
        {
            CurrentDriftZone.HandbrakeLine.transform.position -= CurrentDriftZone.HandbrakeFirstCornerRenderOffset;
            CurrentDriftZone.HandbrakeGantry.transform.position -= CurrentDriftZone.HandbrakeFirstCornerRenderOffset;
            CurrentDriftZone.HandbrakeSignLeft.transform.position -= CurrentDriftZone.HandbrakeFirstCornerRenderOffset;
            CurrentDriftZone.HandbrakeSignRight.transform.position -= CurrentDriftZone.HandbrakeFirstCornerRenderOffset;
            MovedFirstHandbrakeLine = true;
        }
    }

    /// <summary>
    /// Digital and Analogue allow the button only on straights after the start; Auto never allows
    /// it; AnalogueAlways always does.
    /// </summary>
    void UpdateHandbrakeEnabled()
    {
        switch (ControlMode)
        {
            case eControlMode.HandbrakeAuto: HandbrakeEnabled = false; break;
            case eControlMode.HandbrakeAnalogueAlways: HandbrakeEnabled = true; break;
            case eControlMode.HandbrakeDigital:
            case eControlMode.HandbrakeAnalogue: HandbrakeEnabled = CurrentDriftZone == null && !OnStartLine(); break;
        }
    }

    /// <summary>
    /// AI flames follow the same throttle rule as AI wheels. Human flames show with throttle and no
    /// handbrake, or while revving on the start line.
    /// </summary>
    void UpdateExhaustFlames()
    {
        bool flamesState = false;

        if (!HumanPlayer)
        {
            flamesState = (RaceState == eRaceState.Countdown ||
                 (CurrentDriftZone == null && RaceState == eRaceState.Racing) ||
                 DriftForce != 0);
        }
        else
        {
            flamesState = (Inputs.Throttle && !HandbrakeOn()) || StartLineRevving();
        }

        bool emitExhaustFlames = Visuals.UpdateExhaustFlames(flamesState);

        if (Audio != null)
        {
            // A backfire may play on the frame emission starts while the flame state is off, with
            // a 20% chance drawn from the shared Random state.
            if (!flamesState && emitExhaustFlames && !LastFrameExhaustFlameEmit)
            {
                if (Random.Range(0.0f, 1.0f) < 0.2f)
                {
                    Audio.PlayBackfire();
                }
            }

            LastFrameExhaustFlameEmit = emitExhaustFlames;
        }
    }

    /// <summary>
    /// Computes three smoke intensities in 0..1 and fades them with camera distance. Skid marks and
    /// wheel-spin audio follow from the front channels.
    /// </summary>
    void UpdateCarSmoke()
    {
        float leftFrontIntensity = 0.0f;
        float rightFrontIntensity = 0.0f;
        float rearIntensity = 0.0f;

        if (!IsInAir())
        {
            bool handbrakeOn = (!HumanPlayer ? AIHandbraking : HandbrakeOn());

            // Handbraking above 1 mph fills the rear and right-front channels fully, since
            // Min(speed, 1) is then 1.
            if (handbrakeOn && SpeedMPH >= 1.0f)
            {
                rearIntensity = rightFrontIntensity = Mathf.Min(SpeedMPH, 1.0f);
            }
            else
            {
                // Wheel-spin smoke: spin times ratio, capped at 1, then raised to the curve power.
                // For example, spin 50 m/s with ratio 0.01 and curve 0.5 gives 0.5^0.5 ≈ 0.71.
                leftFrontIntensity = Mathf.Pow(Mathf.Min(WheelSpin * WheelSpinToTyreSmokeRatio, 1), WheelSpinToTyreSmokeAlphaCurve);

                if (RaceState == eRaceState.Racing)
                {
                    float absDriftAngle = Mathf.Abs(DriftAngle);
                    // Drift smoke ramps from the min to the max emit angle and fades below the
                    // fade speed. For example, 55° between 30 and 80 gives 0.5, and 15 mph over 30
                    // halves it to 0.25.
                    float driftMul = Mathf.Clamp01((absDriftAngle - DriftTyreSmokeMinEmitAngle) / (DriftTyreSmokeMaxEmitAngle - DriftTyreSmokeMinEmitAngle));
                    driftMul *= Mathf.Min(SpeedMPH / DriftTyreSmokeFadeSpeed, 1);

                    leftFrontIntensity = Mathf.Max(leftFrontIntensity, driftMul * DriftTyreSmokeMaxDensityStartLine);
                    rightFrontIntensity = Mathf.Max(rightFrontIntensity, driftMul * DriftTyreSmokeMaxDensityWheel);
                    rearIntensity = Mathf.Max(rearIntensity, driftMul * DriftTyreSmokeMaxDensityTrail);
                }
            }

            if (Camera.main != null)
            {
                // Plain distance to the main camera. Smoke fades out linearly between the start
                // and end distances; for example, 60 m between 50 and 70 gives 0.5.
                float distanceSqrToCam = Vector3.Magnitude(Physics.CarControllerTransform.position - Camera.main.transform.position);
                float alphaMul = 1.0f - Mathf.Clamp01((distanceSqrToCam - DriftTyreSmokeFadeStartDist) / (DriftTyreSmokeFadeEndDist - DriftTyreSmokeFadeStartDist));

                leftFrontIntensity *= alphaMul;
                rightFrontIntensity *= alphaMul;
                rearIntensity *= alphaMul;
            }
        }

        Visuals.UpdateTyreSmoke(leftFrontIntensity, rightFrontIntensity, rearIntensity);
        // Skid marks need the car on the ground and either front channel at 0.1 or more.
        LaySkidmarks = !IsInAir() && (leftFrontIntensity >= 0.1f || rightFrontIntensity >= 0.1f);

        if (Audio != null)
        {
            Audio.SetWheelSpin(LaySkidmarks);
        }
    }

    /// <summary>
    /// Handles launch, false starts and the human's lazy scene lookup, depending on the race phase.
    /// </summary>
    void UpdateGameState()
    {
        if (RaceState == eRaceState.WaitForLaunch)
        {
            if (HumanPlayer)
            {
                // Launch needs throttle without the handbrake, except in Auto mode. CurrentLapTime
                // counts only during WaitForLaunch and Racing, so at this point it is the reaction
                // time since waiting began.
                if (Inputs.Throttle)
                {
                    if (!Inputs.Handbrake || ControlMode == eControlMode.HandbrakeAuto)
                    {
                        RaceState = eRaceState.Racing;

                        // At or below the perfect limit counts as Perfect, then at or below the OK
                        // limit as OK, otherwise Poor. After the first lap every launch counts as
                        // Poor.
                        if (CurrentLapTime <= Params.Global.PerfectStartPressTimeLimit && LapCount == 0)
                        {
                            StartQuality = eStartQuality.Perfect;
                        }
                        else if (CurrentLapTime <= Params.Global.OkStartPressTimeLimit && LapCount == 0)
                        {
                            StartQuality = eStartQuality.OK;
                        }
                        else
                        {
                            StartQuality = eStartQuality.Poor;
                        }

                        UI.Instance.DriftPercentage.ShowStartFeedback(StartQuality);
                        UI.Instance.ReactionTimes.SetReactionTimeAndSend(CurrentLapTime);

                        AnalyticsManager.OnRaceStartReactionLocal(CurrentLapTime);

                        if (StartQuality == eStartQuality.Perfect && PerfectStartsTotalObjectiveIndex != -1 && PerfectStartsTotal < RankData.Objectives[PerfectStartsTotalObjectiveIndex].Count)
                        {
                            PerfectStartsTotal++;
                            ShowToasterNotification(PerfectStartsTotalObjectiveIndex, PerfectStartsTotal - 1, PerfectStartsTotal);
                        }

                        // Streak grows on a perfect start and resets to zero otherwise.
                        if(PerfectStartsStreakObjectiveIndex != -1 && PerfectStartsStreak < RankData.Objectives[PerfectStartsStreakObjectiveIndex].Count)
                        {
                            int oldPerfectStartsStreak = PerfectStartsStreak;
                            PerfectStartsStreak = StartQuality != eStartQuality.Perfect ? 0 : PerfectStartsStreak + 1;
                            ShowToasterNotification(PerfectStartsStreakObjectiveIndex, oldPerfectStartsStreak, PerfectStartsStreak);
                        }


                    }
                }
            }
            else if (NetworkManager.IsRTConnectedToRival() && !NetworkManager.IsOpponentBot() && !TrackTiming)
            {
                if (Networking != null && Networking.HasOpponentLaunched())
                {
                    RaceState = eRaceState.Racing;
                }
            }
            else if (CurrentLapTime >= AIStartResponseTime && LapCount == 0)
            {
                RaceState = eRaceState.Racing;

                if (CurrentLapTime < Params.Global.OkStartPressAITimeLimit && LapCount == 0)
                {
                    StartQuality = eStartQuality.OK;
                }
                string startInfo = string.Format("start dt: {0}, ai mul: {1}, count: {2}:{3}, dist: {4}, ang: {5}, InAir? {6}, {7} mph", CurrentLapTime, AIDriftAngleErrorMultiplier(), UpdateCount, FixedUpdateCount, SplineDistance, DriftAngle, IsInAir(), SpeedMPH);

                // While the AI drives for the local player, its reaction is reported as the local
                // reaction; otherwise as the rival's.
                if (InstantChauffeur)
                {
                    if (!TrackTiming)
                    {
                        UI.Instance.ReactionTimes.SetReactionTimeAndSend(CurrentLapTime);
                        AnalyticsManager.OnRaceStartReactionLocal(CurrentLapTime);
                    }
                }
                else if (!TrackTiming)
                {
                    UI.Instance.ReactionTimes.SetOpponentReactionTime(CurrentLapTime);
                    AnalyticsManager.OnRaceStartReactionRival(CurrentLapTime);
                }
            }
        }
        else if (RaceState == eRaceState.Countdown)
        {
            if (HumanPlayer)
            {
                if (PlayerFalseStarts)
                {
                    if (Inputs.Throttle && (!Inputs.Handbrake || ControlMode == eControlMode.HandbrakeAuto))
                    {
                        if (UI.Instance.TrafficLightsAnimator.GetFloat("Countdown") < 1.0f)
                        {
                            RaceState = eRaceState.Fault;
                        }
                    }
                }
            }
            else
            {
                // Only a bot opponent with a fault rolled in Init false-starts, and only once the
                // Countdown value drops below AIFaultTime.
                if (NetworkManager.IsOpponentBot() && AIFalseStartsEnabled && AIFault)
                {
                    if (UI.Instance.TrafficLightsAnimator.GetFloat("Countdown") < AIFaultTime)
                    {
                        RaceState = eRaceState.Fault;
                    }
                }
            }
        }
        else if (RaceState == eRaceState.Racing)
        {
            if (HumanPlayer)
            {
                if (!TrackTiming)
                {
                    // Looks the scene up once and keeps it.
                    if (Scene == null)
                    {
                        Scene = UnityEngine.Object.FindObjectOfType<Scene>();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Advances lap time by the fixed step and counts laps when the car passes from the last
    /// quarter into the first. The step's time is split at the line in proportion to distance.
    /// </summary>
    void UpdateLapInfo()
    {
        if (RaceState != eRaceState.Racing && RaceState != eRaceState.WaitForLaunch)
        {
            return;
        }

        if (RaceState == eRaceState.Racing)
        {
            TimeAfterLaunch += Time.fixedDeltaTime;
        }

        float startLineDistance = SplineData.StartLine != null ? SplineData.StartLine.Distance : 0;
        float currentLapDistance = SplineData.ModSplineDist(SplineDistance - startLineDistance);
        float lastLapDistance = SplineData.ModSplineDist(LastSplineDistance - startLineDistance);
        // Distance into the lap is in [0, length), so this is 0 to 3. For example, 600 m of a 1000
        // m lap is quarter 2.
        int currentLapQuadrant = (int)((currentLapDistance / SplineData.Spline.Length) * 4.0f);

        // Only advance to the next quarter, so driving backwards or a jump of more than one
        // quarter in one step does not move it.
        if (currentLapQuadrant == LapQuadrant + 1)
        {
            LapQuadrant++;
        }

        RaceFrame++;
        bool crossingLine = (LapQuadrant == 3 && currentLapQuadrant == 0);

        if (crossingLine)
        {
            LapQuadrant = 0;

            float next = currentLapDistance; // distance into the next lap
            float last = SplineData.Spline.Length - lastLapDistance; // distance left in the last lap
            float newLapT;

            // For example, with a 1000 m lap, last at 990 and now at 5: last = 10 and next = 5.
            // The old lap gets 10/15 of a 0.02 s step (0.0133 s) and the new lap starts with
            // 0.0067 s.
            if (next >= 0 && last >= 0 && next + last > 0)
            {
                float weight = last / (last + next); // split the fixed update in two, proportionately between these two segments 
                float lastLapT = Time.fixedDeltaTime * weight;
                newLapT = Time.fixedDeltaTime - lastLapT;

                CurrentLapTime += lastLapT;
            }
            else
            {
                newLapT = 0;
                Debug.LogError(Topic.Cars, "new lap, something wrong distance: last lap [{0}] this lap [{1}]. HumanPlayer? [{2}]",
                    last, next, HumanPlayer);
                CurrentLapTime += Time.fixedDeltaTime;
            }

            // After a reload the lap still counts, but no lap, best or cumulative time is recorded
            // for it.
            if (!BogusCurrentLapTimes)
            {
                LastLapTime = CurrentLapTime;

                // LapCount is still the finished lap's index here, so only the first two laps add
                // to the skill time.
                if (LapCount < 2)
                {
                    PlayerSkillTime += CurrentLapTime;
                }
                CumulativeLapTime += CurrentLapTime;

                // The first recorded lap sets the best lap because BestLapTime starts at 0. A
                // better lap also lowers the profile best.
                if (LastLapTime < BestLapTime || BestLapTime == 0)
                {
                    BestLapTime = LastLapTime;

                    if (BestLapTime < RaceController.ProfileBestLapTime)
                    {
                        RaceController.ProfileBestLapTime = BestLapTime;
                    }
                }
            }

            BogusCurrentLapTimes = false;

            if (OnboardingLogic.IsDriftTutorial() && !MinimalUpdate)
            {
                AnalyticsManager.OnTutorialLap();
            }

            CurrentLapTime = newLapT;
            LapCount++;

            // Finishing is marked only outside timing runs, when the lap count reaches the track's
            // lap count; the finish time is the cumulative lap time.
            if (RaceInfo.CurrentTrackData != null && LapCount == RaceInfo.CurrentTrackData.Laps && !TrackTiming)
            {
                RaceFinished = true;

                RaceCompleteTime = CumulativeLapTime;
            }
        }
        else
        {
            CurrentLapTime += Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Moves SpeedMS by one fixed step. Drift zones follow a capped target that depends on the
    /// drift angle; straights accelerate or brake toward the next zone's entry speed. Outside
    /// Racing and Fault the speed is left unchanged.
    /// </summary>
    void UpdateCarSpeed()
    {
        if (RaceState != eRaceState.Racing && RaceState != eRaceState.Fault)
        {
            CarDebugDrivingState = eCarDebugDrivingState.NotRacing;
            return;
        }

        if (OverrideCar)
        {
            SpeedMS = SpeedMPH = 0;
            return;
        }

        // On the first step in a zone, the ramp starts at the lower of the entry limit and the
        // current speed, measured from the zone's first segment.
        bool dzTransition = LastFrameDriftZone == null && CurrentDriftZone != null;

        if (dzTransition)
        {
            float maxEntrySpeed = GetDriftZoneEntrySpeedMS(CurrentDriftZone);
            DriftZoneMaxSpeedMS = Mathf.Min(maxEntrySpeed, SpeedMS);

            if (SpeedMS > maxEntrySpeed)
            {
                float brakingForce = GetStraightZoneBrakingForce();
            }

            DriftZoneMaxSpeedStartDist = CurrentDriftZone.FirstSegment.Distance;
        }

        if (CurrentDriftZone != null)
        {
            // In the air inside a zone, speed carries over unchanged.
            if (IsInAir())
            {
                CarDebugDrivingState = eCarDebugDrivingState.DriftInAir;
                return;
            }

            Braking = false;
            MaxDriftZoneSpeedMS = 0;

            // The apex counts as passed when the wrapped distance to it exceeds half a lap. For
            // example, with a 1000 m lap, the apex at 500 and the car at 510, the distance wraps
            // to 990 and the car is post-apex.
            float driftZoneApex = SplineData.ModSplineDist(CurrentDriftZone.FirstSegment.Distance + CurrentDriftZone.ApexOffset);
            float distToApex = SplineData.ModSplineDist(driftZoneApex - SplineDistance);
            bool postApex = distToApex > SplineData.Spline.Length * 0.5f;

            if (postApex)
            {
                CarDebugDrivingState = eCarDebugDrivingState.DriftPostApex;
                float apexMaxSpeed = CurrentDriftZone.ApexMaxExitSpeed;
                MaxDriftZoneSpeedMS = apexMaxSpeed * Upgrades.DriftZoneSpeedScale * MathUtils.MPH2MS;
            }
            else
            {
                CarDebugDrivingState = eCarDebugDrivingState.DriftPreApex;
                float apexMaxSpeed = CurrentDriftZone.ApexSpeed;
                float rampMaxSpeed = apexMaxSpeed * Upgrades.DriftZoneSpeedScale * MathUtils.MPH2MS;

                // Before the apex the cap blends from the entry cap to the apex speed by progress
                // to the apex. It is then limited to the current speed but never below the apex
                // speed. For example, entry 30, apex 20 and halfway give 25; at 28 m/s that stays
                // 25, and at 18 m/s it becomes 20.
                float distFromStart = SplineData.ModSplineDist(SplineDistance - DriftZoneMaxSpeedStartDist);
                float distZoneApex = SplineData.ModSplineDist(driftZoneApex - DriftZoneMaxSpeedStartDist);

                float frac = distFromStart / distZoneApex;
                MaxDriftZoneSpeedMS = Mathf.Lerp(DriftZoneMaxSpeedMS, rampMaxSpeed, frac);
                MaxDriftZoneSpeedMS = Mathf.Min(MaxDriftZoneSpeedMS, SpeedMS);
                MaxDriftZoneSpeedMS = Mathf.Max(MaxDriftZoneSpeedMS, rampMaxSpeed);
            }

            // While exiting, speed follows the exit needle instead of the real drift angle.
            DriftAngleUsedForSpeed = !DriftZoneExiting ? DriftAngle : DriftZoneExitNeedleAngle;

            TargetDriftAngleSpeedMul = GetTargetDriftAngleSpeedMul(DriftAngleUsedForSpeed, TargetDriftAngle);

            float targetSpeed = MaxDriftZoneSpeedMS * TargetDriftAngleSpeedMul;

            if (Inputs.Throttle)
            {
                TimeSinceThrottle = 0;
            }
            else
            {
                TimeSinceThrottle += Time.fixedDeltaTime;
            }

            // The AI always keeps throttle. The human keeps it if throttle was released within
            // speed times the persist time and the handbrake is off; for example, 40 mph times
            // 0.01 gives 0.4 s.
            bool persistThrottle = (!HumanPlayer || (TimeSinceThrottle <= SpeedMPH * Params.Global.DriftSpeedToThrottlePersistTime) && !HandbrakeOn());

            if (HumanPlayer)
            {
                // Analytics: taps reset on zone entry and each new throttle press adds one.
                if (LastFrameDriftZone == null)
                {
                    AnalyticsManager.FTUECornerThrottleTapCount = 0;
                }

                if (Inputs.Throttle && !LastInputThrottle)
                {
                    AnalyticsManager.FTUECornerThrottleTapCount++;
                }

                LastInputThrottle = Inputs.Throttle;
            }

            DriftSpeed = 0;

            // Accelerate toward the target if below it and throttle persists; otherwise brake,
            // stopping at the target when throttle persists or at zero when it does not.
            if (targetSpeed > SpeedMS && persistThrottle)
            {
                DriftSpeed = SpeedMS + Upgrades.DriftZoneAccelerationForce * Time.fixedDeltaTime;
                DriftSpeed = Mathf.Min(DriftSpeed, targetSpeed);
            }
            else
            {
                DriftSpeed = SpeedMS - Upgrades.DriftZoneBrakingForce * Time.fixedDeltaTime;
                DriftSpeed = Mathf.Max(DriftSpeed, persistThrottle ? targetSpeed : 0);
            }

            // At or beyond the blend angle the drift result alone sets speed.
            if (Mathf.Abs(DriftAngle) >= Params.Global.DriftSpeedBlendAngle)
            {
                SpeedMS = DriftSpeed; //NOTE(7/4/14): Sharp drift, ignore the speed cap.
            }
            else
            {
                // Below the blend angle, an alternative straight-style speed is mixed in by
                // |angle| / blend angle; for example, 15° with a 30° blend angle takes half of
                // each.
                float otherSpeedMS = 0;

                // Above the target the alternative becomes the larger of DriftSpeed and the
                // target, and Braking is flagged for audio and lights.
                if (SpeedMS > targetSpeed)
                {
                    float brakingForce = GetStraightZoneBrakingForce();
                    otherSpeedMS = SpeedMS - brakingForce * Time.fixedDeltaTime;
                    otherSpeedMS = Mathf.Max(DriftSpeed, targetSpeed);
                    Braking = true;
                }
                else
                {
                    float throttle = HumanPlayer && !Inputs.Throttle ? 0 : 1.0f;
                    otherSpeedMS = UpdateStraightZoneSpeed(SpeedMS, throttle, HandbrakeOn());
                }

                DriftSpeed = Mathf.Max(DriftSpeed, otherSpeedMS);
                float driftAngBlend = Mathf.Min(Mathf.Abs(DriftAngle) / Params.Global.DriftSpeedBlendAngle, 1.0f);
                SpeedMS = Mathf.Lerp(otherSpeedMS, DriftSpeed, driftAngBlend);
            }

            // Before the apex the ramp cap is enforced again after blending.
            if (!postApex)
            {
                SpeedMS = Mathf.Min(SpeedMS, MaxDriftZoneSpeedMS);
            }
        }
        else
        {
            // With no next zone there is nothing to brake for, so speed is left as it is this
            // step.
            if (NextDriftZone == null)
            {
                Debug.LogWarning(Topic.Cars, "Failed to find next drift zone!  Tell Alex!");
                return;
            }

            // Leaving a zone clears the brake flag so the new straight starts accelerating.
            if (LastFrameDriftZone != null)
            {
                Braking = false;
            }

            // The brake decision latches. Once set, it holds until the speed falls below the entry
            // speed or the car enters and leaves a zone.
            bool throttle = !HumanPlayer || Inputs.Throttle;
            if (!Braking)
            {
                Braking = BrakeThisFrame(SplineDistance, SpeedMS, throttle, HandbrakeOn(), NextDriftZone);
            }

            CarDebugDrivingState = Braking ? eCarDebugDrivingState.StraightBrake : eCarDebugDrivingState.StraightAccelerate;

            float maxEntrySpeed = GetDriftZoneEntrySpeedMS(NextDriftZone);

            if (!Braking)
            {
                if (IsInAir())
                {
                    CarDebugDrivingState = eCarDebugDrivingState.StraightInAirAccelerate;
                    return;
                }

                float throttleAmount = 1.0f;

                if (!throttle)
                {
                    // Without throttle, auto-throttle stays full for AutoThrottleFullDuration,
                    // then fades over the fade time, and is scaled down at low speed. For example,
                    // full 1 s, fade 0.5 s and 1.25 s on the straight give 0.5.
                    float keepAutoThrottle = Mathf.Clamp01(1.0f - (TotalTimeThisStraight - CornerExitParams.AutoThrottleFullDuration) / CornerExitParams.AutoThrottleFadeDuration);
                    float speedMul = Mathf.Min(SpeedMPH / CornerExitParams.AutoThrottleFullEffectSpeed, 1.0f);
                    throttleAmount = CornerExitParams.AutoThrottleAmount * keepAutoThrottle * speedMul;
                }

                SpeedMS = UpdateStraightZoneSpeed(SpeedMS, throttleAmount, HandbrakeOn());
            }
            else
            {
                // Brake toward the entry speed without going below it; already being slower ends
                // the braking.
                if (SpeedMS > maxEntrySpeed)
                {
                    SpeedMS -= GetStraightZoneBrakingForce() * Time.fixedDeltaTime;
                    SpeedMS = Mathf.Max(SpeedMS, maxEntrySpeed);
                }
                else if (SpeedMS < maxEntrySpeed) // braking in straight zone do not accelerate
                {
                    Braking = false;
                }

                if (IsInAir())
                {
                    CarDebugDrivingState = eCarDebugDrivingState.StraightInAirBrake;
                    return;
                }
            }

            // Slowdown on straights from leftover drift angle, taken from a curve over |angle|.
            float apexFloorSpeedMultiplier = Params.Performance.StraightZoneOvercookBrakingForce.Evaluate(Mathf.Abs(DriftAngle));

            if (apexFloorSpeedMultiplier < DampedOvercookSpeedPenalty)
            {
                DampedOvercookSpeedPenalty = apexFloorSpeedMultiplier;
            }
            else
            {
                DampedOvercookSpeedPenalty += (apexFloorSpeedMultiplier - DampedOvercookSpeedPenalty) * Params.Performance.OvercookDamping * Time.fixedDeltaTime;
            }

            SpeedMS -= DampedOvercookSpeedPenalty * Time.fixedDeltaTime;

            SpeedMS = Mathf.Max(SpeedMS, 0);
        }

        SpeedMPH = SpeedMS * MathUtils.MS2MPH;

        if (Audio != null)
        {
            Audio.SetCarSpeed(SpeedMS);
        }
    }

    /// <summary>
    /// Predicts whether braking must start now. It takes off the distance the car would cover this
    /// step, then counts braking distance back up from the entry speed to the current speed. For
    /// example, 20 to 30 m/s at 10 m/s² with 0.02 s steps takes 50 steps and about 25 m, so braking
    /// starts once less than 25 m remain.
    /// </summary>
    bool BrakeThisFrame(float splineDistance, float speedMS, bool throttle, bool handbrake, DriftZone nextDriftZone)
    {
        // A finished race always brakes.
        if(RaceFinished)
        {
            return true;
        }

        float distToDriftZone = nextDriftZone.FirstSegment.Distance - splineDistance;
        distToDriftZone = SplineData.ModSplineDist(distToDriftZone);
        float forceUpdateHUDSpeedMul = UpdateStraightZoneSpeed(speedMS, !throttle ? 0.0f : 1.0f, handbrake);
        distToDriftZone -= forceUpdateHUDSpeedMul * Time.fixedDeltaTime;

        if (distToDriftZone < 0.0f)
        {
            distToDriftZone = 0.0f;
        }

        float maxEntrySpeed = GetDriftZoneEntrySpeedMS(nextDriftZone);
        float brakingForce = GetStraightZoneBrakingForce();
        float speed = maxEntrySpeed;
        float distCoveredByBraking = 0.0f;
        float timeStep = Time.fixedDeltaTime;

        // If the car is already at or below the entry speed, the loop never runs and the result is
        // false. The loop also stops as soon as the braking distance passes the remaining
        // distance.
        while (speed < speedMS && distCoveredByBraking < distToDriftZone)
        {
            speed += brakingForce * timeStep;
            distCoveredByBraking += speed * timeStep;
        }

        return (distCoveredByBraking > distToDriftZone);
    }

    /// <summary>
    /// A non-negative global value wins. Otherwise the car's own value is used, and a negative car
    /// value means 1.
    /// </summary>
    float AIDriftAngleErrorMultiplier()
    {
        if (CarUpgrades.GlobalAIDriftAngleErrorMultiplier >= 0.0f)
        {
            return CarUpgrades.GlobalAIDriftAngleErrorMultiplier;
        }
        else
        {
            if (Upgrades.AIDriftAngleErrorMultiplier < 0.0f)
            {
                return 1.0f;
            }
            else
            {
                return Upgrades.AIDriftAngleErrorMultiplier;
            }
        }
    }

    /// <summary>
    /// Signs the error so that positive means more rotation toward the corner than the target. For
    /// example, target -40 and angle -50 give +10. The AI's error is scaled, then a curve maps it
    /// to a speed factor capped at 1.
    /// </summary>
    float GetTargetDriftAngleSpeedMul(float driftAngle, float targetDriftAngle)
    {
        if (targetDriftAngle >= 0.0f)
        {
            DriftZoneAngleError = driftAngle - targetDriftAngle;
        }
        else
        {
            DriftZoneAngleError = targetDriftAngle - driftAngle;
        }

        ScaledDriftZoneAngleError = DriftZoneAngleError;

        if (!HumanPlayer)
        {
            ScaledDriftZoneAngleError *= AIDriftAngleErrorMultiplier();
        }

        float speedMul = Upgrades.DriftZoneAngleToSpeedMultiplier.Evaluate(ScaledDriftZoneAngleError);
        speedMul = Mathf.Min(speedMul, 1.0f);
        return speedMul;
    }

    /// <summary>
    /// Written each step by UpdateWheelSpeed: the share of grip left at the current drift angle.
    /// </summary>
    float DriftAngleTraction = 1.0f;


    /// <summary>
    /// Models driven-wheel speed, RPM and spin. Grip is cos of the drift angle capped at 90°, for
    /// example 0.5 at 60°, and zero while revving at the start. Lost grip lets wheels spin up on
    /// throttle or spin down off it. Near full grip the wheels follow road speed.
    /// </summary>
    void UpdateWheelSpeed()
    {
        bool startLineRevving = StartLineRevving();
        bool throttle = false;
        bool handbrake = false;
        if (HumanPlayer)
        {
            throttle = Inputs.Throttle || startLineRevving;
            handbrake = HandbrakeOn() && !startLineRevving;
        }
        else
        {
            // AI "throttle" follows race state and the AI audio toggle in zones; it has no real
            // input.
            throttle = RaceState == eRaceState.Countdown ||
                 (CurrentDriftZone == null && RaceState == eRaceState.Racing) ||
                 AIAudioDriftZoneThrottle;
            handbrake = AIHandbraking;
        }

        // Converts m/s to RPM; RPM equals wheel speed in mph divided by the gearing.
        float toRpm = 1.0f / (Params.Global.Gearing * MathUtils.MPH2MS);

        DriftAngleTraction = !startLineRevving ? Mathf.Cos(Mathf.Min(Mathf.Abs(DriftAngle), 90) * Mathf.Deg2Rad) : 0.0f;

        if (throttle)
        {
            if (RaceState == eRaceState.Racing || RaceState == eRaceState.Fault)
            {
                // Below WheelSpinMaxSpeed on throttle, grip scales down further with speed; for
                // example, 10 mph of 20 halves it.
                if (SpeedMPH < Params.Global.WheelSpinMaxSpeed)
                {
                    DriftAngleTraction *= SpeedMPH / Params.Global.WheelSpinMaxSpeed;
                }
            }
        }

        if (handbrake)
        {
            // Handbrake lock: wheel speed falls by a fixed fraction of itself per second.
            WheelSpeedMS -= WheelSpeedMS * Params.Global.HandbrakeWheelLockSpeed * Time.fixedDeltaTime;
        }
        else
        {
            float realSpeed = SpeedMS * DriftAngleTraction;

            float change = (1.0f - DriftAngleTraction) * Params.Global.WheelSpinForce * Time.fixedDeltaTime;

            if (throttle)
            {
                WheelSpeedMS += change;
                WheelSpeedMS = Mathf.Min(WheelSpeedMS, Params.Global.MaxRevs / toRpm);
            }
            else
            {
                // Off throttle the wheels slow twice as fast but never below road speed times
                // grip.
                WheelSpeedMS -= change * 2.0f;
                WheelSpeedMS = Mathf.Max(WheelSpeedMS, realSpeed);
            }

            float halfTractionGfxTime = .9f;

            // At 0.9 grip or more the wheels snap to road speed; below that they close the gap in
            // proportion to grip / 0.9.
            if (DriftAngleTraction >= halfTractionGfxTime)
            {
                WheelSpeedMS = realSpeed;
            }
            else
            {
                float blend = DriftAngleTraction / halfTractionGfxTime;
                WheelSpeedMS += (realSpeed - WheelSpeedMS) * blend * Params.Global.TractionGainSpeed * Time.fixedDeltaTime;
            }
        }

        Rpm = WheelSpeedMS * toRpm;
        // Spin is only the excess of wheel speed over car speed, never negative.
        WheelSpin = Mathf.Max(WheelSpeedMS - SpeedMS, 0);
    }

    #region AUDIO
    /// <summary>
    /// Picks the engine audio state from start line, straight or drift context and throttle. Cars
    /// without audio return before drawing any random number, so only cars with audio draw from
    /// their seed here.
    /// </summary>
    void UpdateAudio()
    {
        if (Audio == null)
        {
            return;
        }

        bool throttle = false;

        if (HumanPlayer)
        {
            throttle = (Inputs.Throttle && !RaceFinished) || StartLineRevving();
        }
        else
        {
            // AI throttle in a zone flips on random intervals between the min and max times; on
            // straights the timer resets, so the next zone flips at once. Time.deltaTime here is
            // the fixed step.
            bool onDriftZone = (CurrentDriftZone != null || DriftForce != 0);

            if (!onDriftZone)
            {
                AIAudioDriftZoneThrottleTimer = 0;
            }
            else
            {
                AIAudioDriftZoneThrottleTimer -= Time.deltaTime;

                if (AIAudioDriftZoneThrottleTimer <= 0)
                {
                    AIAudioDriftZoneThrottle = !AIAudioDriftZoneThrottle;
                    AIAudioDriftZoneThrottleTimer = Random.Range(AIAudioDriftZoneThrottleTimeMin, AIAudioDriftZoneThrottleTimeMax);
                }
            }

            throttle = (RaceState == eRaceState.Countdown ||
                 (!onDriftZone && RaceState == eRaceState.Racing) ||
                 AIAudioDriftZoneThrottle) && !RaceFinished;
        }

        // During the countdown, while StartLineRevving is false, no audio state is set.
        if (StartLineRevving())
        {
            if (throttle)
            {
                Audio.UpdateState(CarAudio.eState.StartLineThrottle);
            }
            else
            {
                Audio.UpdateState(CarAudio.eState.StartLineNoThrottle);
            }
        }
        else if (!OnStartLine())
        {
            bool tooLittleDrift = !InDriftPerfectZone(false) && !OverDriftPerfectZone();
            // A straight with the handbrake held counts as drifting for audio.
            bool straightZone = CurrentDriftZone == null && !HandbrakeOn();

            if (straightZone)
            {
                if (throttle && !Braking)
                {
                    Audio.UpdateState(CarAudio.eState.StraightZoneThrottle);
                }
                else if (Braking)
                {
                    Audio.UpdateState(CarAudio.eState.StraightZoneComeToStop);
                }
                else
                {
                    Audio.UpdateState(CarAudio.eState.StraightZoneNoThrottle);
                }
            }
            else if (throttle)
            {
                Audio.UpdateState(CarAudio.eState.DriftZoneThrottle);
            }
            else if (tooLittleDrift)
            {
                Audio.UpdateState(CarAudio.eState.DriftZoneTooLittle);
            }
            else
            {
                Audio.UpdateState(CarAudio.eState.DriftZoneNoThrottle);
            }
        }

        // Plays on the handbrake latch's rising edge. The previous value is stored once per
        // Update, so the edge is per frame.
        if (!LastFrameDigitalHandbraking && DigitalHandbraking)
        {
            Audio.PlayHandbrake();
        }

        if (HumanPlayer)
        {
            Audio.SetGoodDrift(InDriftPerfectZone(false));
        }
    }
    #endregion

    public bool LayingSkidmarks()
    {
        return LaySkidmarks;
    }


    /// <summary>
    /// Advances distance by speed times the step and wraps it into the lap. The car is held just
    /// past the start line while waiting for launch and snapped to the tutorial stop point.
    /// Networking may correct both distance and speed.
    /// </summary>
    void UpdateCarSplineDistance()
    {
        LastSplineDistance = SplineDistance;

        // The override distance is wrapped and used directly, with no speed applied.
        if (OverrideCar)
        {
            OverrideSplineDistance = SplineData.ModSplineDist(OverrideSplineDistance);
            SplineDistance = OverrideSplineDistance;
        }
        else
        {
            OverrideSplineDistance = SplineDistance;

            float oldDistance = SplineDistance;
            SplineDistance += SpeedMS * Time.fixedDeltaTime;

            if (RaceState == eRaceState.WaitForLaunch)
            {
                SplineDistance = SplineData.StartLine.Distance + AIFastestResponse;
            }

            // Zero means no tutorial stop. Within 10 m past the stop point the car snaps there and
            // the transform moves at once; a car before the point wraps to nearly a full lap and
            // does not snap.
            if (FTUEStopAtSplineDistance != 0.0f)
            {
                float distFromStop = SplineData.ModSplineDist(SplineDistance - FTUEStopAtSplineDistance);

                if (distFromStop <= 10.0f)
                {
                    SplineDistance = FTUEStopAtSplineDistance;
                    UpdateSplineInfoFromSplineDistance();
                    Quaternion tempRot;
                    Vector3 posOffsPos = CarPositionFromSplineOffset(out tempRot);

                    Physics.CarControllerTransform.position = posOffsPos;
                    Physics.CarControllerTransform.rotation = tempRot;
                }
            }

            if (Networking != null)
            {
                Networking.UpdateCarSplineDistance(SplineData, oldDistance, ref SplineDistance, ref SpeedMS);
            }
        }

        SplineDistance = SplineData.ModSplineDist(SplineDistance);
    }

    /// <summary>
    /// Works out the drift zone, segment, smoothed position and heading from the distance, then
    /// does corner scoring on zone changes and straight timers.
    /// </summary>
    void UpdateSplineInfoFromSplineDistance()
    {
        LastFrameDriftZone = CurrentDriftZone;
        CurrentDriftZone = SplineData.DriftZones.GetDriftZone(SplineDistance);

        // Inside a zone there is no next zone. On a straight the target angle is zero and the next
        // zone is found.
        if (CurrentDriftZone != null)
        {
            DriftZoneData = CurrentDriftZone.GetDriftZoneData(SplineDistance);
            NextDriftZone = null;
        }
        else
        {
            DriftZoneData.Angle = 0.0f;
            NextDriftZone = SplineData.DriftZones.GetNextDriftZone(SplineDistance);
        }

        SplineTF = SplineData.Spline.DistanceToTF(SplineDistance);
        SplineSegment = SplineData.Spline.TFToSegment(SplineTF, out SplineSegmentFraction);

        Vector3 dir;
        SplineData.GetSmoothedSplineInfo(SplineDistance, out SplinePos, out dir);
        SplineLook = dir;
        // Right is the heading turned 90° clockwise about up; for example, heading (0,0,1) gives
        // right (1,0,0).
        SplineRight = new Vector3(SplineLook.z, 0, -SplineLook.x);

        // Heading in degrees: 0 along +z and 90 along +x.
        SplineAngle = Mathf.Atan2(SplineLook.x, SplineLook.z) * Mathf.Rad2Deg;


        // The first zone entry of the race is stored without a checkpoint, so checkpoints start
        // from the first zone change after it.
        if (LastDriftZoneForCornerScores == null && CurrentDriftZone != null)
        {
            LastDriftZoneForCornerScores = CurrentDriftZone;
        }

        if (LastDriftZoneForCornerScores != CurrentDriftZone)
        {
            CheckpointTimes.Add(RaceTime);

            LastDriftZoneForCornerScores = CurrentDriftZone;

            // Scores only when the zone being left had covered distance, and only before the final
            // lap count. MaxDriftZoneScore is reset at each exit and grows only inside zones, so
            // entering from a straight skips this block. For example, 80 m perfect of 100 m gives
            // 8.
            if (MaxDriftZoneScore > 0 && LapCount < RaceInfo.CurrentTrackData.Laps)
            {
                float driftZoneScore = DriftZoneScore / MaxDriftZoneScore * 10.0f;
                TotalCornerScore += driftZoneScore;

                DriftZoneScore = 0.0f;
                MaxDriftZoneScore = 0.0f;
                CumulativeDriftZoneScore = 0.0f;

                if (HumanPlayer)
                {
                    // A perfect drift needs a score of 10, meaning all distance in the zone was
                    // PERFECT.
                    LastDriftPerfect = driftZoneScore >= 10;

                    if (LastDriftPerfect)
                    {
                        PerfectDrifts++;
                    }

                    // Objectives pass at 10, except in the tutorial's drifting stage. There the
                    // onboarding pass score applies once the corner is explained, and 999 (never
                    // reached) before that.
                    float DriftPass = 10.0f;

                    if(OnboardingLogic.IsDriftTutorial() && OnboardingLogic.CurrentOnboardingState() == OnboardingLogic.OnboardingState.Drifting)
                    {
                        DriftPass = OnboardingLogic.Instance.CornerExplained ? OnboardingLogic.DriftPassScore : 999;
                    }

                    bool passed = driftZoneScore >= DriftPass;

                    if(passed && PerfectDriftsTotalObjectiveIndex != -1 && PerfectDriftsTotal < RankData.Objectives[PerfectDriftsTotalObjectiveIndex].Count)
                    {
                        PerfectDriftsTotal++;
                        ShowToasterNotification(PerfectDriftsTotalObjectiveIndex, PerfectDriftsTotal - 1, PerfectDriftsTotal);
                    }
                    
                    if(PerfectDriftsStreakObjectiveIndex != -1 && PerfectDriftsStreak < RankData.Objectives[PerfectDriftsStreakObjectiveIndex].Count)
                    {
                        int oldPerfectDriftsStreak = PerfectDriftsStreak;
                        PerfectDriftsStreak = !passed ? 0 : PerfectDriftsStreak + 1;
                        ShowToasterNotification(PerfectDriftsStreakObjectiveIndex, oldPerfectDriftsStreak, PerfectDriftsStreak);
                    }


                }
            }
        }

        // Straight timers add frame time on straights and reset inside zones.
        if (CurrentDriftZone == null)
        {
            if(HumanPlayer && !Inputs.Throttle)
            {
                ThrottleOffTimeThisStraight += Time.deltaTime;
            }

            TotalTimeThisStraight += Time.deltaTime;
        }
        else
        {
            ThrottleOffTimeThisStraight = 0;
            TotalTimeThisStraight = 0;
        }
    }

    Vector3 CarPositionFromSpline(int wheel)
    {
        Quaternion tempRot;
        return CarPositionFromSpline(out tempRot, wheel);
    }

    /// <summary>
    /// Ground probe for one wheel. It takes the spline point at ground height and adds the
    /// anchor-to-wheel offset rotated by the world heading, with no lane offset.
    /// </summary>
    Vector3 CarPositionFromSpline(out Quaternion rotation, int wheel)
    {
        rotation = Quaternion.Euler(0f, WorldAngle, 0f);
        Vector3 splinePos = new Vector3(SplinePos.x, 0f, SplinePos.z);

        splinePos += rotation * (LocalSplineWheelAnchors[wheel] - LocalSplineAnchor);
        return splinePos;
    }

    Vector3 CarPositionFromSplineOffset()
    {
        Quaternion tempRot;
        return CarPositionFromSplineOffset(out tempRot);
    }

    /// <summary>
    /// Body position. It takes the spline point, shifts it sideways by track width for the left or
    /// right lane, then moves it so the anchor point, not the origin, lands on it.
    /// </summary>
    Vector3 CarPositionFromSplineOffset(out Quaternion rotation)
    {
        rotation = Quaternion.Euler(0.0f, WorldAngle, 0.0f);
        Vector3 splinePos = new Vector3(SplinePos.x, 0, SplinePos.z);

        if (SplineData.Lane == CarSplineData.eLane.Left || SplineData.Lane == CarSplineData.eLane.Right)
        {
            TrackWidth = SplineData.TrackWidths.GetWidth(SplineDistance);

            CarController other = !HumanPlayer ? RaceInfo.PlayerCarController : RaceInfo.OpponentCarController;

            if (other != null)
            {
                // Gap to the other car, wrapped to within half a lap; for example, on a 1000 m
                // lap, the other at 10 and this car at 990 gives +20, not -980.
                float diff = other.SplineDistance - SplineDistance;
                float halfLength = SplineData.Spline.Length * 0.5f;

                if (diff > halfLength)
                {
                    diff -= SplineData.Spline.Length;
                }
                else if (diff < -halfLength)
                {
                    diff += SplineData.Spline.Length;
                }

                // The scale method returns 1 for every input, so the width is unchanged.
                TrackWidthScale = GetTrackWidthScale(diff, DriftAngle, other.DriftAngle, SpeedMPH, other.SpeedMPH);
                TrackWidth *= TrackWidthScale;
            }

            bool right = SplineData.Lane == CarSplineData.eLane.Right;
            float laneWidthOffset = !right ? -TrackWidth : TrackWidth;
            splinePos += SplineRight * laneWidthOffset;
        }

        splinePos -= (rotation * LocalSplineAnchor);

        return splinePos;
    }

    /// <summary>
    /// Eases the visual handbrake turn-in toward a target that follows the corner direction and
    /// speed, or releases it. It then stores the new pose, applied at once unless cheap physics
    /// defers it to VisualUpdate.
    /// </summary>
    void UpdateCarPos()
    {
        if (HandbrakeOn())
        {
            // On a straight the turn-in follows the coming corner's direction.
            DriftZone driftZone = CurrentDriftZone ?? NextDriftZone;
            float dir = Mathf.Sign(driftZone.FirstSegment.Angle);
            float mul = Mathf.Min(SpeedMPH / Params.Global.HandbrakeWheelTurnInFadeSpeed, 1.0f);
            float HandbrakeAngleMax = (Params.Global.HandbrakeWheelTurnInAngle * mul * dir);
            HandbrakeWheelTurnInAngle += (HandbrakeAngleMax - HandbrakeWheelTurnInAngle) * Params.Global.HandbrakeWheelTurnInDamping * Time.deltaTime;
        }
        else
        {
            HandbrakeWheelTurnInAngle -= HandbrakeWheelTurnInAngle * Params.Global.HandbrakeWheelTurnInReleaseDamping * Time.deltaTime;
        }

        CarPosition = CarPositionFromSplineOffset(out CarRotation);

        if (!DeviceQuality.CheapCarPhysics)
        {
            CallTimer.Call(SetCarPositionDelegate);
        }
    }

    /// <summary>
    /// Computes drift feedback each frame, adds to corner scores, judges entries, handles handbrake
    /// timing feedback and drives the pedal hints. Scoring runs for every car; the drawing parts
    /// run only for the human or when ForceUpdateHUD is set.
    /// </summary>
    void UpdateDriftHUD()
    {
        // Despite the name, true whenever the car is inside a zone.
        bool dzTransition = CurrentDriftZone != null;
        bool inDriftZone = dzTransition;
        float targetDriftAngle = TargetDriftAngle;

        bool dzDidTransition = (CurrentDriftZone != null && CurrentDriftZone != LastDriftZoneForHUD);
        LastDriftZoneForHUD = CurrentDriftZone;

        // Just before a corner, within the handbrake line offset, the HUD already treats the car
        // as in the zone and uses the coming corner's angle.
        if (!dzTransition)
        {
            float distToNext = SplineData.ModSplineDist(NextDriftZone.FirstSegment.Distance - SplineDistance);

            if (distToNext < NextDriftZone.HandbrakePerfectLineOffset)
            {
                inDriftZone = true;
                targetDriftAngle = NextDriftZone.FirstSegment.Angle;
            }
        }

        float driftAndSigned = !DriftZoneExiting ? DriftAngle : DriftZoneExitNeedleAngle; // -180 to +180
        // Signs the angle so rotation toward the corner is positive and the other way is zero. For
        // example, target -40 and drift -52 give 52, and drift +5 gives 0.
        float driftAngle = Mathf.Max(driftAndSigned * Mathf.Sign(targetDriftAngle), 0);    // 0 to 180
        float targetAngle = Mathf.Abs(targetDriftAngle);

        // Band edges are the target plus upgrade offsets; for example, with target 40 and offsets
        // -10, -5 and +10 the bands start at 30, 35 and 50.
        float minGreatAngle = targetAngle + Upgrades.DriftZoneGreatAngleStart;
        float minPerfectAngle = targetAngle + Upgrades.DriftZonePerfectAngleStart;
        float maxPerfectAngle = targetAngle + Upgrades.DriftZonePerfectAngleEnd;

        UIDriftPercentage.eFeedbackState feedbackState = UIDriftPercentage.eFeedbackState.NONE;

        bool throttle = Inputs.Throttle;
        bool handbrake = HandbrakeOn();

        if (ForceUpdateHUD && !HumanPlayer)
        {
            throttle = throttle || !dzTransition || AIAudioDriftZoneThrottle;
            handbrake = handbrake || AIHandbraking;
        }

        if (dzTransition)
        {
            // Too slow for full handbrake strength shows ACCELERATE. Otherwise the angle picks the
            // band: under great, USE_HANDBRAKE only on throttle; then great; perfect up to the
            // end; LESS_GAS beyond.
            if (SpeedMPH < Params.Global.HandbrakeMaxStrengthSpeed)
            {
                feedbackState = UIDriftPercentage.eFeedbackState.ACCELERATE;
                Visuals.EnablePerfectTrails(false);
            }
            else
            {
                if (driftAngle < minGreatAngle)
                {
                    if (throttle)
                    {
                        feedbackState = UIDriftPercentage.eFeedbackState.USE_HANDBRAKE;
                    }
                }
                else if (driftAngle < minPerfectAngle)
                {
                    feedbackState = UIDriftPercentage.eFeedbackState.GREAT;
                    Visuals.EnablePerfectTrails(false);
                }
                else if (driftAngle <= maxPerfectAngle)
                {
                    feedbackState = UIDriftPercentage.eFeedbackState.PERFECT;
                }
                else
                {
                    feedbackState = UIDriftPercentage.eFeedbackState.LESS_GAS;
                    Visuals.EnablePerfectTrails(false);
                }
            }

            // In Digital and Analogue modes the button is disabled in zones, so asking for it
            // becomes ACCELERATE.
            if (feedbackState == UIDriftPercentage.eFeedbackState.USE_HANDBRAKE && !HandbrakeEnabled)
            {
                feedbackState = UIDriftPercentage.eFeedbackState.ACCELERATE;
            }
        }
        else if (!throttle && !handbrake && RaceState == eRaceState.Racing)
        {
            feedbackState = UIDriftPercentage.eFeedbackState.ACCELERATE;
        }

        // Distance since the last frame, wrapped so crossing the lap end stays small and positive.
        float distTravelled = SplineData.ModSplineDist(SplineDistance - LastUpdateSplineDistance);

        if (CurrentDriftZone != null)
        {
            float driftZoneLength = SplineData.ModSplineDist(CurrentDriftZone.LastSegment.Distance - CurrentDriftZone.FirstSegment.Distance);
            CumulativeDriftZoneScore = DriftZoneScore / driftZoneLength;

            // Every metre in the zone adds to the maximum, and only PERFECT metres add to the
            // score.
            MaxDriftZoneScore += distTravelled;

            if (feedbackState == UIDriftPercentage.eFeedbackState.PERFECT)
            {
                DriftZoneScore += distTravelled;
            }
        }

        if (!HumanPlayer && !ForceUpdateHUD)
        {
            return;
        }

        // Below the drop speed the needle scales down, following a damped speed so it falls
        // smoothly.
        SpeedMPHDampedForNeedleDropOff += (SpeedMPH - SpeedMPHDampedForNeedleDropOff) * Params.Global.DriftNeedleDropSpeedDamping * Time.fixedDeltaTime;
        driftAngle *= Mathf.Min(SpeedMPHDampedForNeedleDropOff / Params.Global.DriftNeedleDropSpeed, 1.0f);

        UIDriftPercentage.eFeedbackState message = UIDriftPercentage.eFeedbackState.NONE;
        message = UI.Instance.DriftPercentage.UpdateStats(feedbackState, dzTransition, inDriftZone, driftAngle,
            minGreatAngle, minPerfectAngle, maxPerfectAngle, DriftZoneScore / MaxDriftZoneScore * 10, CumulativeDriftZoneScore * 10, ThrottleOffTimeThisStraight);

        if (message == UIDriftPercentage.eFeedbackState.PERFECT_CORNER)
        {
            Visuals.EnablePerfectTrails(true);
        }

        // The first frame in a new zone judges the entry, using the needle angle after the speed
        // drop-off.
        if (dzDidTransition)
        {
            AnalyticsManager.FTUECornerEntryAngle = driftAngle;

            LastEntryPerfect = driftAngle >= minPerfectAngle && driftAngle <= maxPerfectAngle;

            if (LastEntryPerfect)
            {
                PerfectEntries++;
            }
        }

        if (dzTransition)
        {
            // Entering a zone while still waiting means no qualifying handbrake press happened.
            // That shows the missed banner when enabled, and resets the entries streak with a
            // toast from its old value.
            if (dzDidTransition && WaitingForHandbrakeFeedback && ControlMode != eControlMode.HandbrakeAuto)
            {
                if (UI.Instance.DriftPercentage.MessageEnabled(UIDriftPercentage.eFeedbackState.HANDBRAKE_NONE))
                {
                    UI.Instance.BannerMessages.PlayMessage(BannerMessages.eMessage.HANDBRAKE_MISSED, true);

                    AnalyticsManager.FTUECornerEntryFeedback = UIDriftPercentage.eFeedbackState.HANDBRAKE_NONE;
                    AnalyticsManager.FTUECornerHandBrakeUsed = false;
                    Visuals.EnablePerfectTrails(false);
                }

                ShowToasterNotification(PerfectEntriesStreakObjectiveIndex, PerfectEntriesStreak, 0);
                PerfectEntriesStreak = 0;
            }

            // Set on every frame in a zone so the next straight waits for a press again.
            WaitingForHandbrakeFeedback = true;
        }
        else if (WaitingForHandbrakeFeedback)
        {
            // Only the frame the handbrake latch first comes on counts, close enough to the
            // corner's line, and not in Auto mode. The coroutine then predicts the entry and shows
            // the result.
            if (handbrake && !LastFrameDigitalHandbraking && RaceState == eRaceState.Racing && ControlMode != eControlMode.HandbrakeAuto)
            {
                float distToDriftZone = SplineData.ModSplineDist(NextDriftZone.FirstSegment.Distance - SplineDistance);

                if (distToDriftZone < NextDriftZone.HandbrakePerfectLineOffset + Params.Global.HandbrakeLineFeedbackLimitOffset)
                {
                    WaitingForHandbrakeFeedback = false;

                    if (UI.Instance.DriftPercentage.MessageEnabled(UIDriftPercentage.eFeedbackState.HANDBRAKE_PERFECT))
                    {
                        StartCoroutine(ShowHandbrakeFeedback());
                    }
                }
            }
        }

        // Flash phase from rounded unscaled time: with 0.25 s, times in about [0.125, 0.375) round
        // to 1 and show.
        bool flash = Mathf.RoundToInt(Time.unscaledTime / flashTime) % 2 == 1;
        // Each hint stays visible unless it is being asked for or forced to flash, and then it
        // follows the flash phase.
        bool showAcceleratorHint = feedbackState != UIDriftPercentage.eFeedbackState.ACCELERATE && !FlashThrottle ? true : flash;
        bool showHandbrakeHint = (HandbrakeEnabled && (feedbackState != UIDriftPercentage.eFeedbackState.USE_HANDBRAKE && !ShouldFlashBrake ? true : flash));

        bool acceleratorDown = throttle || ShowThrottleDown;

        if (acceleratorDown)
        {
            // The pedal moves fully in ThrottleGfxDownDuration of unscaled time; its height is
            // width times cos(position × angle), for example cos 40° ≈ 0.77 when fully down.
            ThrottleGfxDownPosition = Mathf.Min(ThrottleGfxDownPosition + (Time.unscaledDeltaTime / ThrottleGfxDownDuration), 1.0f);
        }
        else
        {
            ThrottleGfxDownPosition = Mathf.Max(ThrottleGfxDownPosition - (Time.unscaledDeltaTime / ThrottleGfxDownDuration), 0.0f);
        }

        Vector3 scale = UI.Instance.Accelerator.transform.localScale;
        scale.y = scale.x * Mathf.Cos(ThrottleGfxDownPosition * ThrottleGfxDownAngle * Mathf.Deg2Rad);

        UI.Instance.Accelerator.enabled = showAcceleratorHint;
        if (UI.Instance.Accelerator.enabled)
        {
            UI.Instance.Accelerator.transform.localScale = scale;
        }

        UI.Instance.AcceleratorHit.enabled = showAcceleratorHint && ThrottleGfxDownPosition != 0;
        if (UI.Instance.AcceleratorHit.enabled)
        {
            UI.Instance.AcceleratorHit.transform.localScale = scale;
            UI.Instance.AcceleratorHit.color = new Color(1f, 1f, 1f, ThrottleGfxDownPosition * ThrottleGfxDownGlowOpacity);
        }

        // Only one of the idle and pressed handbrake graphics shows, by handbrake state.
        UI.Instance.Brake.enabled = handbrake ? false : showHandbrakeHint;
        UI.Instance.BrakeHit.enabled = !handbrake ? false : showHandbrakeHint;

        UI.Instance.DebugInfo.UpdateDriftZoneAccuracy(driftAngle, targetAngle, minGreatAngle, minPerfectAngle, maxPerfectAngle, distTravelled, SplineData.DriftZones.GetDriftZone(SplineDistance));

        UI.Instance.DebugInfo.UpdateDebugRevs(false, Rpm);
    }

    /// <summary>
    /// AI steering force toward the corner angle, using a PID on the drift angle and a lookahead.
    /// It also sets AIHandbraking and scales the force by speed, angle curves and handbrake time.
    /// </summary>
    float GetAIDriftForce()
    {
        // Looks ahead one second of travel; for example, 30 m/s looks 30 m ahead.
        float splineDistOffset = 30.0f * SpeedMS / 30.0f;
        float distance = SplineData.ModSplineDist(SplineDistance + splineDistOffset);

        float driftAngle = 0.0f;
        DriftZone driftLookaheadDZ = SplineData.DriftZones.GetDriftZone(distance);

        if (driftLookaheadDZ != null)
        {
            DriftZoneData driftLookaheadData = driftLookaheadDZ.GetDriftZoneData(distance);
            driftAngle = driftLookaheadData.Angle;
        }

        // After the finish the AI aims at 175° in the current or coming corner's direction.
        if (RaceFinished)
        {
            driftAngle = 175 * Mathf.Sign((CurrentDriftZone ?? NextDriftZone).FirstSegment.Angle);
        }

        float targetDriftAngleSign = Mathf.Sign(TargetDriftAngle);
        float lookAheadDriftAngleSign = Mathf.Sign(driftAngle);
        float combinedAngle = TargetDriftAngle;

        // With matching signs (Mathf.Sign(0) is 1) the larger magnitude wins. With opposite signs
        // the lookahead angle replaces the target only when the target is zero.
        if (targetDriftAngleSign == lookAheadDriftAngleSign)
        {
            combinedAngle = targetDriftAngleSign * Mathf.Max(Mathf.Abs(combinedAngle), Mathf.Abs(driftAngle));
        }
        else if (driftAngle != 0)
        {
            if (TargetDriftAngle == 0.0f)
            {
                combinedAngle = driftAngle;
            }
        }

        float AIForce = 0.0f;

        if (false == DriftZoneExiting && combinedAngle != 0)
        {
            AIForce = SteerToFollowSpline(combinedAngle);
        }

        // When its HUD is shown, the AI waits for the corner's handbrake line before turning on a
        // straight, as the player would.
        if (ForceUpdateHUD)
        {
            bool inDZ = CurrentDriftZone != null;

            if (!inDZ)
            {
                float distance2 = SplineData.ModSplineDist(NextDriftZone.FirstSegment.Distance - SplineDistance);

                if (distance2 > NextDriftZone.HandbrakePerfectLineOffset)
                {
                    AIForce = 0;
                    combinedAngle = 0;
                }
            }
        }

        AIForce = Mathf.Clamp(AIForce, -1.0f, 1.0f);
        // Force is clamped to ±1 and ramps in up to 20 mph; Lerp clamps its factor, so 10 mph
        // gives half.
        AIForce = Mathf.Lerp(0, AIForce, SpeedMPH / 20);

        // Below 30° the force grows with handbrake time like a handbrake pull; above it an angle
        // curve shapes it and the timer restarts.
        if (Mathf.Abs(DriftAngle) < 30.0f)
        {
            HandbrakeTimer += Time.fixedDeltaTime;
            float handbrakeForceMul = Params.Global.TimeToHandbrakeForce.Evaluate(HandbrakeTimer);
            AIForce *= Upgrades.HandbrakeForce * handbrakeForceMul;
        }
        else
        {
            HandbrakeTimer = 0;
            AIForce *= Params.Global.AngleToSteeringForce.Evaluate(Mathf.Abs(DriftAngle));
        }

        // The AI counts as handbraking whenever it turns on a straight.
        AIHandbraking = combinedAngle != 0.0f && CurrentDriftZone == null;

        // The first nonzero force clears any drift built up before the AI took control, together
        // with the PID history.
        if (!DriftAngleResetDone)
        {
            if (AIForce != 0)
            {
                DriftAngleResetDone = true;
                IntegralWrongness = 0;
                LastWrongness = 0;
                DriftAngle = 0.0f;
                DriftAngVel = 0.0f;
            }
        }

        return AIForce;
    }


    /// <summary>
    /// PID controller: proportional on the error, integral with per-step decay by IntegralMul, and
    /// derivative from the change since the last step. For example, error 10 after 8 at 0.02 s
    /// steps gives a rate of 100 per second.
    /// </summary>
    float SteerToFollowSpline(float targetDriftAngle)
    {
        float driftAngle = MathUtils.EnsureAngleWithin180Degrees(targetDriftAngle, 0);          // make sure the spline aiming advice is conventionally signed
        float errorSigned = driftAngle - DriftAngle;                                            // error between desired angle and actual angle
        float errorChangeRate = (errorSigned - LastWrongness) / Time.fixedDeltaTime;            // delta error per second
        LastWrongness = errorSigned;
        IntegralWrongness = IntegralWrongness * Params.Global.IntegralMul + errorSigned * Time.fixedDeltaTime;

        float aiForce = IntegralWrongness * Params.Global.SteerIntegralConstant +               // integral (past):     gets rid of steady state error (away from drifting straight)
            errorSigned * Params.Global.SteerProportionalConstant +                              // proportional (now):  decides how aggressive we are at following the spline
            errorChangeRate * Params.Global.SteerDerivativeConstant;                            // derivative (future): decides how much we look at the rate of change of error

        return aiForce;
    }

    /// <summary>
    /// Advances the exit needle for the human while exiting a zone. It copies the drift angle
    /// physics: throttle force, hold-time scaling, spring, clamps and limits, with no handbrake
    /// force.
    /// </summary>
    void UpdateDriftZoneExitNeedle()
    {
        if (!DriftZoneExiting)
        {
            return;
        }

        if (!HumanPlayer)
        {
            return;
        }


        float force = 0.0f;

        if (Inputs.Throttle)
        {
            force = Mathf.Sign(TargetDriftAngle) * Params.Global.AngleToSteeringForce.Evaluate(Mathf.Abs(DriftZoneExitNeedleAngle));
            float steeringSpeedMul = Mathf.Clamp01((SpeedMPH - Params.Global.DriftSteerMinSpeed) / (Params.Global.DriftSteerMaxSpeed - Params.Global.DriftSteerMinSpeed));

            force *= steeringSpeedMul;
        }

        force *= Upgrades.GetInputTimeToSteeringForce(SteeringHeldTime);
        DriftZoneExitNeedleAngVel += force * Time.fixedDeltaTime;

        DriftZoneExitNeedleAngVel = UpdateDriftAngleSpring(DriftZoneExitNeedleAngle, DriftZoneExitNeedleAngVel);
        DriftZoneExitNeedleAngVel = Mathf.Clamp(DriftZoneExitNeedleAngVel, -Params.Global.DriftAngVelMax, Params.Global.DriftAngVelMax);

        DriftZoneExitNeedleAngle += DriftZoneExitNeedleAngVel * Time.fixedDeltaTime;
        DriftZoneExitNeedleAngle = Mathf.Clamp(DriftZoneExitNeedleAngle, MinDriftAngle, MaxDriftAngle);

        if (DriftZoneExitNeedleAngle > 0.0f)
        {
            DriftZoneExitNeedleAngVel = Mathf.Min(DriftZoneExitNeedleAngVel, MaxDriftAngle - DriftZoneExitNeedleAngle);
        }
        else
        {
            DriftZoneExitNeedleAngVel = Mathf.Max(DriftZoneExitNeedleAngVel, MinDriftAngle - DriftZoneExitNeedleAngle);
        }
    }

    /// <summary>
    /// Copied from the drift UI each frame by Update.
    /// </summary>
    public AnimationCurve ScoringCurve;

    /// <summary>
    /// Advances the drift angle by one step. It starts exits, applies handbrake, throttle or AI
    /// force, springs and wobbles, damps and clamps the result, and lets networking adjust it.
    /// </summary>
    void UpdateCarDriftAngle()
    {
        // Cleared each step. Only the AI force calculation sets it again, and only with the car on
        // the ground.
        AIHandbraking = false;

        if (OverrideCar)
        {
            DriftAngVel = 0.0f;
            DriftAngle = OverrideDriftAngle;
            return;
        }
        else
        {
            OverrideDriftAngle = DriftAngle;
        }

        if (HumanPlayer)
        {
            if (HandbrakeOn())
            {
                HandbrakeTimer += Time.fixedDeltaTime;
            }
            else
            {
                HandbrakeTimer = 0;
            }
        }

        // Zero on straights, because the spline info stage zeroes the zone angle there.
        TargetDriftAngle = DriftZoneData.Angle;

        if (CurrentDriftZone != null)
        {
            if (!DriftZoneExiting)
            {
                // Exit starts when the rest of the zone is shorter than speed times a scale. The
                // scale shrinks with overcook: for example, target 40, perfect end 10, overcook
                // max 20 and angle 60 give (70−60)/20 = 0.5. The needle then starts from the
                // current angle and velocity.
                float lengthLeft = SplineData.ModSplineDist(CurrentDriftZone.LastSegment.Distance - SplineDistance);
                float maxDistLeft = SpeedMPH * Params.Global.DriftZoneExitSpeedScale;
                float currentDriftAngle = Mathf.Abs(DriftAngle);
                float overcookAngleMax = Mathf.Abs(TargetDriftAngle) + Upgrades.DriftZonePerfectAngleEnd + Params.Global.DriftZoneExitOvercookAngleMax;
                float dzMul = Mathf.Clamp01((overcookAngleMax - currentDriftAngle) / Params.Global.DriftZoneExitOvercookAngleMax);
                maxDistLeft *= dzMul;

                if (lengthLeft < maxDistLeft)
                {
                    DriftZoneExiting = true;
                    DriftZoneExitNeedleAngle = DriftAngle;
                    DriftZoneExitNeedleAngVel = DriftAngVel;
                }
            }
        }
        else
        {
            DriftZoneExiting = false;
        }

        DriftForce = 0.0f;

        if (!IsInAir())
        {
            if (HumanPlayer)
            {
                // No human drift force during the countdown or while waiting for launch.
                bool driftingAndInteractable = RaceState != eRaceState.Countdown && RaceState != eRaceState.WaitForLaunch;

                if (driftingAndInteractable)
                {
                    if (CurrentDriftZone == null)
                    {
                        if (HandbrakeOn())
                        {
                            // The handbrake on a straight rotates the car toward the coming
                            // corner.
                            DriftForce = Mathf.Sign(NextDriftZone.FirstSegment.Angle) * GetHandbrakeDriftForce(SpeedMPH, HandbrakeTimer);
                        }
                    }
                    else
                    {
                        if (HandbrakeOn())
                        {
                            DriftForce = Mathf.Sign(TargetDriftAngle) * GetHandbrakeDriftForce(SpeedMPH, HandbrakeTimer);
                        }
                        else if (Inputs.Throttle)
                        {
                            DriftForce = Mathf.Sign(TargetDriftAngle) * Params.Global.AngleToSteeringForce.Evaluate(Mathf.Abs(DriftAngle));

                            float steeringSpeedMul = Mathf.Clamp01((SpeedMPH - Params.Global.DriftSteerMinSpeed) / (Params.Global.DriftSteerMaxSpeed - Params.Global.DriftSteerMinSpeed));
                            DriftForce *= steeringSpeedMul;

                            // While exiting, throttle no longer adds rotation.
                            if (DriftZoneExiting)
                            {
                                DriftForce = 0.0f;
                            }
                        }
                    }

                    // The onboarding test scene allows no negative drift force.
                    if (InOnboardingTestScene)
                    {
                        DriftForce = Mathf.Max(DriftForce, 0.0f);
                    }
                }
            }
            else
            {
                DriftForce = GetAIDriftForce();
            }

            if (DriftForce != 0)
            {
                SteeringHeldTime += Time.fixedDeltaTime;
                SteeringHeldTime = System.Math.Min(SteeringHeldTime, Upgrades.TimeToSteeringForceMaxTime);
            }
            else
            {
                SteeringHeldTime -= Time.fixedDeltaTime * Params.Performance.InputTimeReleaseSpeed;
                SteeringHeldTime = Mathf.Max(SteeringHeldTime, 0);
            }

            // Handbrake force is not scaled by how long steering was held.
            if (!HandbrakeOn())
            {
                DriftForce *= Upgrades.GetInputTimeToSteeringForce(SteeringHeldTime);
            }

            DriftAngVel += DriftForce * Time.fixedDeltaTime;

            DriftAngVel = UpdateDriftAngleSpring(DriftAngle, DriftAngVel);


            // Start line: random kicks scaled by wheel spin, biased toward the current angle.
            // Straights: kicks fade with angle and are biased back toward zero. Zones: timed kicks
            // scaled by |angle|, with the sign set by step parity. All draws use the car's seed.
            if (OnStartLine())
            {
                float startLineWobbleMul = WheelSpin * Params.Performance.StartLineWobbleScale * Time.fixedDeltaTime;
                float rand = Mathf.Clamp(DriftAngle * Params.Performance.StartLineWobbleDriftAngleBias, -1.0f, 1.0f) * startLineWobbleMul;
                DriftAngVel += Random.Range(-startLineWobbleMul + rand, startLineWobbleMul + rand);
            }
            else if (CurrentDriftZone == null)
            {
                float straightWobbleMul = 1.0f - Mathf.Min(Mathf.Abs(DriftAngle) / Params.Performance.StraightZoneWobbleMaxDriftAngle, 1.0f);
                straightWobbleMul = WheelSpin * straightWobbleMul * Params.Performance.StraightZoneWobbleScale * Time.fixedDeltaTime;
                float rand = Mathf.Clamp(-DriftAngle * Params.Performance.StartLineWobbleDriftAngleBias, -1.0f, 1.0f) * straightWobbleMul;
                DriftAngVel += Random.Range(-straightWobbleMul + rand, straightWobbleMul + rand);
            }
            else
            {
                DriftZoneWobbleTimer -= Time.fixedDeltaTime;

                if (DriftZoneWobbleTimer <= 0)
                {
                    DriftZoneWobbleTimer = Random.Range(Upgrades.DriftZoneWobbleIntervalMin, Upgrades.DriftZoneWobbleIntervalMax);
                    float wobbleDelta = Random.Range(Upgrades.DriftZoneWobbleScaleMin, Upgrades.DriftZoneWobbleScaleMax);

                    if ((FixedUpdateCount % 2) == 0)
                    {
                        wobbleDelta *= -1;
                    }

                    DriftAngVel += Mathf.Abs(DriftAngle) * wobbleDelta;
                }
            }
        }

        if (Networking != null)
        {
            DriftAngVel = Networking.UpdateCarDriftAngVel(DriftAngVel);
        }

        // Force or low speed resets the damping, so it builds again from zero on the next free
        // swing.
        if (DriftForce != 0.0f || SpeedMPH < Params.Global.SpringDampingResetSpeed)
        {
            SpringDamping = 0.0f;
        }

        // While the angle moves away from zero, damping grows over time so the swing outward dies
        // down.
        if (DriftAngVel * DriftAngle > 0.0f)
        {
            DriftAngVel *= 1.0f - Mathf.Min(SpringDamping * Time.fixedDeltaTime, 1.0f);
            SpringDamping += (SpeedMPH * Params.Performance.SpringDampingSpeedGain + Params.Performance.SpringDampingMinGain) * Time.fixedDeltaTime;
        }

        // Off throttle, on the handbrake or on the start line, extra damping eases in as speed
        // falls below the low-speed limit.
        if (!Inputs.Throttle || HandbrakeOn() || OnStartLine())
        {
            float lowSpeedMul = Mathf.Clamp01((Params.Global.LowSpeedSpringDampingMaxSpeed - SpeedMPH) / Params.Global.LowSpeedSpringDampingMaxSpeed);
            float addDampingMul = EasingFunctions.SineEaseIn(lowSpeedMul);
            DriftAngVel *= 1f - addDampingMul * Params.Global.LowSpeedSpringDamping * Time.fixedDeltaTime;
        }

        DriftAngVel = Mathf.Clamp(DriftAngVel, -Params.Global.DriftAngVelMax, Params.Global.DriftAngVelMax);
        DriftAngle += DriftAngVel * Time.fixedDeltaTime;

        if (Networking != null)
        {
            DriftAngle = Networking.UpdateCarDriftAngle(DriftAngle);
        }

        // Applies the moving angle limits last, after networking changes.
        ClampDriftAngleToMax();
    }

    /// <summary>
    /// Returns the velocity after the spring pull toward zero. Tension comes from the zone or
    /// straight curve, is raised on straights when returning to centre, and is softened at low
    /// speed off throttle or on the handbrake.
    /// </summary>
    float UpdateDriftAngleSpring(float driftAngle, float driftAngVel)
    {
        float tension = 0;

        if (CurrentDriftZone != null)
        {
            tension = Upgrades.GetDriftZoneSpringTension(driftAngle);
        }
        else
        {
            tension = Params.Performance.StraightZoneAngleToSpringTension.Evaluate(Mathf.Abs(driftAngle));
        }

        if (CurrentDriftZone == null && driftAngVel * driftAngle < 0.0f)
        {
            tension *= Params.Performance.StraightZoneSpringBackTension;
        }

        float springMul = 1.0f;

        if (!Inputs.Throttle || HandbrakeOn())
        {
            float springSpeedMul = Mathf.Clamp01(SpeedMPH / Params.Global.FullSpringTensionSpeed);
            springMul = EasingFunctions.SineEaseOut(springSpeedMul);
        }

        // Velocity minus angle × tension × softening × step; it reads state but changes none.
        return driftAngVel - driftAngle * tension * springMul * Time.fixedDeltaTime;
    }

    /// <summary>
    /// Clamps the angle to limits that move gradually toward their targets. In zones the limits are
    /// asymmetric: up to the throttle or handbrake maximum toward the corner and a small wrong-way
    /// amount away from it. On straights they are symmetric.
    /// </summary>
    void ClampDriftAngleToMax()
    {
        float targetMinDriftAngle = 0;
        float targetMaxDriftAngle = 0;
        bool throttle = Inputs.Throttle && !HandbrakeOn();
        float driftZoneMaxTargetSideAngle = !throttle ? Params.Global.DriftZoneMaxHandbrakeAngle : Params.Global.DriftZoneMaxThrottleAngle;

        if (CurrentDriftZone != null)
        {
            // For example, a positive target gives [−wrong-way, max toward target]; a negative
            // target mirrors it.
            if (TargetDriftAngle >= 0)
            {
                targetMinDriftAngle = -Params.Global.DriftZoneMaxWrongWayAngle;
                targetMaxDriftAngle = driftZoneMaxTargetSideAngle;
            }
            else
            {
                targetMinDriftAngle = -driftZoneMaxTargetSideAngle;
                targetMaxDriftAngle = Params.Global.DriftZoneMaxWrongWayAngle;
            }
        }
        else
        {
            targetMinDriftAngle = -Params.Global.StraightZoneMaxAngle;
            targetMaxDriftAngle = Params.Global.StraightZoneMaxAngle;
        }

        MinDriftAngle += (targetMinDriftAngle - MinDriftAngle) * Params.Global.MaxAngleDamping * Time.fixedDeltaTime;
        MaxDriftAngle += (targetMaxDriftAngle - MaxDriftAngle) * Params.Global.MaxAngleDamping * Time.fixedDeltaTime;

        DriftAngle = Mathf.Clamp(DriftAngle, MinDriftAngle, MaxDriftAngle);

        //NOTE(6/29/14): Don't try to drift back into the "max" angle after having wild ride back to it.
        if (DriftAngle > 0.0f)
        {
            DriftAngVel = Mathf.Min(DriftAngVel, MaxDriftAngle - DriftAngle);
        }
        else
        {
            DriftAngVel = Mathf.Max(DriftAngVel, MinDriftAngle - DriftAngle);
        }
    }

    /// <summary>
    /// Turns the world heading toward spline heading plus drift angle, with fixed angular
    /// acceleration capped at a max rate. When turning toward the target, the rate is also capped
    /// by gap × damping, so it slows as the gap closes.
    /// </summary>
    void UpdateCarWorldAngle()
    {
        float splineAngle = SplineAngle;
        float newWorldAngle = splineAngle + DriftAngle;
        // Made comparable with WorldAngle through the helper before the direction test.
        newWorldAngle = MathUtils.EnsureAngleWithin180Degrees(newWorldAngle, WorldAngle);

        if (newWorldAngle > WorldAngle)
        {
            WorldAngVel += Params.Global.WorldAngVelForce * Time.fixedDeltaTime;
        }
        else if (newWorldAngle < WorldAngle)
        {
            WorldAngVel -= Params.Global.WorldAngVelForce * Time.fixedDeltaTime;
        }

        WorldAngVel = Mathf.Clamp(WorldAngVel, -Params.Global.WorldAngVelMax, Params.Global.WorldAngVelMax);

        float worldAngleDiff = newWorldAngle - WorldAngle;

        if (worldAngleDiff * WorldAngVel > 0.0f)
        {
            float worldAngVelAddMul = worldAngleDiff * Params.Global.WorldAngVelDamping * Time.fixedDeltaTime;

            if (worldAngleDiff < 0.0f)
            {
                WorldAngVel = Mathf.Max(WorldAngVel, worldAngVelAddMul);
            }
            else
            {
                WorldAngVel = Mathf.Min(WorldAngVel, worldAngVelAddMul);
            }
        }

        WorldAngle += WorldAngVel * Time.fixedDeltaTime;
        // Keeps the heading inside (−360, 360); C# % keeps the sign.
        WorldAngle %= 360;

        // Drift as the player sees it, from the smoothed heading rather than the simulated angle.
        VisualDriftAngle = WorldAngle - SplineAngle;
        VisualDriftAngle = MathUtils.EnsureAngleWithin180Degrees(VisualDriftAngle, 0);
    }

    public bool GetHumanPlayer()
    {
        return HumanPlayer;
    }

    public void SetInstantChauffeur(bool state)
    {
        InstantChauffeur = state;
    }

    /// <summary>
    /// Switches human or AI control, informs the input component, and returns the previous setting.
    /// </summary>
    public bool SetHumanPlayer(bool humanPlayer)
    {
        bool prev = HumanPlayer;
        HumanPlayer = humanPlayer;
        Inputs.SetHumanPlayer(HumanPlayer);

        return prev;
    }

    /// <summary>
    /// Checks whether the needle is in the perfect band, or the great-plus-perfect band by default.
    /// Bands are mirrored for left corners; for example, target −40 with start 5 and end 15 gives
    /// [−55, −45]. Outside zones the result is false.
    /// </summary>
    public bool InDriftPerfectZone(bool IncludeGreatZone = true)
    {
        float driftAngle = !DriftZoneExiting ? DriftAngle : DriftZoneExitNeedleAngle;
        if (CurrentDriftZone == null)
        {
            return false;
        }

        float minPerfectAngle = 0.0f;
        float maxPerfectAngle = 0.0f;

        if (TargetDriftAngle >= 0f)
        {
            float minAngleStart = !IncludeGreatZone ? Upgrades.DriftZonePerfectAngleStart : Upgrades.DriftZoneGreatAngleStart;
            minPerfectAngle = TargetDriftAngle + minAngleStart;
            maxPerfectAngle = TargetDriftAngle + Upgrades.DriftZonePerfectAngleEnd;
        }
        else
        {
            float minAngleStart = !IncludeGreatZone ? Upgrades.DriftZonePerfectAngleStart : Upgrades.DriftZoneGreatAngleStart;
            minPerfectAngle = TargetDriftAngle - Upgrades.DriftZonePerfectAngleEnd;
            maxPerfectAngle = TargetDriftAngle - minAngleStart;
        }

        return (driftAngle >= minPerfectAngle && driftAngle <= maxPerfectAngle);
    }

    /// <summary>
    /// True when the needle is past the perfect band's outer end toward the corner; false outside
    /// zones.
    /// </summary>
    public bool OverDriftPerfectZone()
    {
        float driftAngle = !DriftZoneExiting ? DriftAngle : DriftZoneExitNeedleAngle;
        if (CurrentDriftZone == null)
        {
            return false;
        }

        float maxPerfectAngle = 0.0f;
        if (TargetDriftAngle >= 0.0f)
        {
            maxPerfectAngle = TargetDriftAngle + Upgrades.DriftZonePerfectAngleEnd;
            return (driftAngle > maxPerfectAngle);
        }
        else
        {
            maxPerfectAngle = TargetDriftAngle - Upgrades.DriftZonePerfectAngleEnd;
            return (driftAngle < maxPerfectAngle);
        }
    }

    /// <summary>
    /// Interpolated spline lighting and nearby reflection probes for the body centre, only on
    /// tracks with lighting data.
    /// </summary>
    void UpdateLighting()
    {
        if (SplineData.Lighting != null)
        {
            Vector3 visualBodyCentre = Visuals.GetVisualBodyCentre();

            InterpolatedSplineLightingNode node = SplineData.Lighting.GetInterpolatedLighting(SplineDistance, visualBodyCentre);
            ActiveReflectionCubemaps cubemaps = ReflectionCubemaps.GetActiveReflections(visualBodyCentre);

            Visuals.UpdateLighting(node, cubemaps);
        }
    }

    /// <summary>
    /// One step of straight speed. Drag always applies and speed never goes below zero; throttle
    /// adds acceleration plus the drag back, scaled by handbrake and throttle, then capped at max
    /// speed. For example, 20 m/s, drag 2, acceleration 5, full throttle and 0.02 s give 20.1.
    /// </summary>
    float UpdateStraightZoneSpeed(float speedMS, float throttle, bool handbrake)
    {
        float newSpeedMS = speedMS - Params.Performance.StraightZoneDragForce * Time.fixedDeltaTime;
        newSpeedMS = Mathf.Max(newSpeedMS, 0);

        if (throttle != 0.0f)
        {
            float speedMPH = speedMS * MathUtils.MS2MPH;
            float accelerationForce = GetStraightZoneAccelerationForce(speedMPH);
            accelerationForce += Params.Performance.StraightZoneDragForce;
            accelerationForce *= GetAccelerationForceScaleFromHandbrake(speedMPH, handbrake);
            accelerationForce *= throttle;
            newSpeedMS += accelerationForce * Time.fixedDeltaTime;
            newSpeedMS = Mathf.Min(newSpeedMS, Upgrades.MaxSpeedMS);
        }

        return newSpeedMS;
    }

    public float GetStraightZoneAccelerationForce(float speedMPH)
    {
        float accelerationForce = Upgrades.GetStraightZoneAccelerationForce(speedMPH);

        // Capped at 60 mph gained per second, about 26.8 m/s².
        accelerationForce = Mathf.Min(accelerationForce, MathUtils.MPH2MS * 60.0f);

        return accelerationForce;
    }

    public float GetStraightZoneBrakingForce()
    {
        return Upgrades.BrakingForce;
    }

    /// <summary>
    /// The zone's entry limit in mph, scaled by the upgrade and converted to m/s.
    /// </summary>
    public float GetDriftZoneEntrySpeedMS(DriftZone dz)
    {
        return dz.ApexMaxEntrySpeed* Upgrades.DriftZoneSpeedScale * MathUtils.MPH2MS;
    }

    /// <summary>
    /// Handbrake rotation force: an eased speed factor between the min and max strength speeds,
    /// times the held-time curve, times the upgrade force.
    /// </summary>
    float GetHandbrakeDriftForce(float speedMPH, float handbrakeHeldTime)
    {
        float speedMul = Mathf.Clamp01((speedMPH - Params.Global.HandbrakeMinStrengthSpeed) / (Params.Global.HandbrakeMaxStrengthSpeed - Params.Global.HandbrakeMinStrengthSpeed));
        float speedForce = EasingFunctions.SineEaseInOut(speedMul);
        float timeMul = Params.Global.TimeToHandbrakeForce.Evaluate(handbrakeHeldTime);
        return Upgrades.HandbrakeForce * speedForce * timeMul;
    }

    float GetAccelerationForceScaleFromHandbrake(float speedMPH, bool handbrake)
    {
        // The handbrake cuts acceleration: none at or below the min strength speed, rising to full
        // at the max.
        return !handbrake ? 1.0f : Mathf.Clamp01((speedMPH - Params.Global.HandbrakeMinStrengthSpeed) / (Params.Global.HandbrakeMaxStrengthSpeed - Params.Global.HandbrakeMinStrengthSpeed));
    }

    /// <summary>
    /// Turns the visual front wheels by the spline-relative heading plus handbrake turn-in, limited
    /// to the max visual angle.
    /// </summary>
    public void ClampSteerAngle()
    {
        float splineDriftAngle = GetSplineDriftAngle(SplineAngle, WorldAngle);
        splineDriftAngle += HandbrakeWheelTurnInAngle;
        splineDriftAngle = Mathf.Clamp(splineDriftAngle, -Params.Global.MaxVisualCarFrontWheelAngle, Params.Global.MaxVisualCarFrontWheelAngle);
        Physics.WheelColliders[CarWheel.FrontLeft].steerAngle = splineDriftAngle;
        Physics.WheelColliders[CarWheel.FrontRight].steerAngle = splineDriftAngle;
    }

    /// <summary>
    /// Wraps once into [−180, 180]; for example, 190 becomes −170. Inputs more than 540° apart are
    /// not fully wrapped.
    /// </summary>
    public float GetSplineDriftAngle(float splineAngle, float carAngle)
    {
        float splineDriftAngle = splineAngle - carAngle;

        if (splineDriftAngle > 180.0f)
        {
            splineDriftAngle -= 360.0f;
        }
        else if (splineDriftAngle < -180.0f)
        {
            splineDriftAngle += 360.0f;
        }

        return splineDriftAngle;
    }

    public float GetCurrentLapDistance()
    {
        float startLineDistance = SplineData.StartLine != null ? SplineData.StartLine.Distance : 0;
        float currentLapDistance = SplineData.ModSplineDist(SplineDistance - startLineDistance);

        return currentLapDistance;
    }

    /// <summary>
    /// Completed laps times lap length plus distance into this lap. LapCount changes at the
    /// crossing, so the total stays continuous.
    /// </summary>
    public float CalculateTotalRaceDistance()
    {
        float lapsDist = LapCount * SplineData.Spline.Length;
        return lapsDist + GetCurrentLapDistance();
    }

    public float CalculateDistanceTo(CarController other)
    {
        // Positive when this car is ahead.
        return CalculateTotalRaceDistance() - other.CalculateTotalRaceDistance();
    }

    /// <summary>
    /// Sets the latch; the next HandbrakeOn call may release it by angle, speed or mode.
    /// </summary>
    public void FakeHandbrake()
    {
        DigitalHandbraking = true;
    }

    /// <summary>
    /// Returns whether the handbrake acts and updates the digital latch each call. Many stages call
    /// it per step, and repeat calls in the same step can change the latch after a release.
    /// </summary>
    public bool HandbrakeOn()
    {
        // The button counts only where enabled and not blocked by the tutorial.
        bool handbrakeButtonDown = Inputs.Handbrake && HandbrakeEnabled && !FTUEBeforeHandbrake;

        if (ControlMode == eControlMode.HandbrakeDigital)
        {
            // Digital mode: a press latches and the latch survives release of the button; a
            // disabled handbrake clears it.
            if (HandbrakeEnabled)
            {
                if (handbrakeButtonDown)
                {
                    DigitalHandbraking = true;
                }
            }
            else
            {
                DigitalHandbraking = false;
            }
        }
        else if (ControlMode == eControlMode.HandbrakeAuto)
        {
            if (CurrentDriftZone == null)
            {
                if (HumanPlayer)
                {
                    // Auto mode uses the first-corner line offset until that line has moved or the
                    // offset is zero, then the normal offset.
                    float handbrakePerfectLineOffset = MovedFirstHandbrakeLine || NextDriftZone.HandbrakePerfectLineFirstCornerOffset == 0.0f
                        ? NextDriftZone.HandbrakePerfectLineOffset
                        : NextDriftZone.HandbrakePerfectLineFirstCornerOffset;
                    float distToNext = SplineData.ModSplineDist(NextDriftZone.FirstSegment.Distance - SplineDistance);

                    if (distToNext < handbrakePerfectLineOffset)
                    {
                        DigitalHandbraking = true;
                    }
                }
            }
            else
            {
                DigitalHandbraking = false;
            }
        }

        // The latch releases once the drift is big enough or the car is slow enough.
        if (DigitalHandbraking)
        {
            // Handbrake digital release
            if (Mathf.Abs(DriftAngle) >= Params.Global.HandbrakeDigitalReleaseAngle ||
                SpeedMPH <= Params.Global.HandbrakeDigitalReleaseSpeed)
            {
                DigitalHandbraking = false;
            }
        }

        // After the finish the latch is forced on.
        if (RaceFinished)
        {
            DigitalHandbraking = true;
        }

        return (handbrakeButtonDown || DigitalHandbraking);
    }

    /// <summary>
    /// Steps from a standstill at the current distance on full throttle. It stops once inside the
    /// zone's range or at the brake point, then measures how far a handbrake pull travels before
    /// reaching the target angle. At the brake point it uses the entry speed and the distance left
    /// as acceleration distance.
    /// </summary>
    public float CalcFirstCornerHandbrakeLineOffset(DriftZone driftZone, float targetAng)
    {
        float distance = SplineDistance;
        float speedMS = 0.0f;
        float timeStep = Time.fixedDeltaTime;

        while (true)
        {
            speedMS = UpdateStraightZoneSpeed(speedMS, 1.0f, false);
            distance += speedMS * timeStep;
            distance = SplineData.ModSplineDist(distance);

            if (distance >= driftZone.FirstSegment.Distance && distance <= driftZone.LastSegment.Distance)
            {
                float zoneSecs = CalcHandbrakeLineOffset(speedMS, targetAng, 0.0f);

                return zoneSecs;
            }
            else if (BrakeThisFrame(distance, speedMS, true, false, driftZone))
            {
                float maxEntrySpeed = GetDriftZoneEntrySpeedMS(driftZone);
                float speedDifference = SplineData.ModSplineDist(driftZone.FirstSegment.Distance - distance);

                float zoneSecs = CalcHandbrakeLineOffset(maxEntrySpeed, targetAng, speedDifference);
                return zoneSecs;
            }
        }
    }


    /// <summary>
    /// Simulates a handbrake pull: acceleration until driftDist exceeds brakingDist, then braking.
    /// It uses the straight spring with no spring-back factor or damping, and stops when the angle
    /// reaches the target. It returns the distance covered, interpolated between the last two
    /// steps. For example, 38° at 20 m and 42° at 21 m with target 40 give 20.5 m.
    /// </summary>
    public float CalcHandbrakeLineOffset(float speedMS, float targetAng,
        float brakingDist)
    {
        float driftAngle = 0.0f;
        float driftAngVel = 0.0f;
        float handbrakeTime = 0.0f;
        float driftDist = 0.0f;
        float lastDriftAngle = 0.0f;
        float lastDriftDist = 0.0f;
        float timeStep = Time.fixedDeltaTime;

        while (driftAngle < targetAng)
        {
            lastDriftAngle = driftAngle;
            lastDriftDist = driftDist;

            bool braking = driftDist > brakingDist;

            if (braking)
            {
                speedMS -= GetStraightZoneBrakingForce() * timeStep;
                speedMS = Mathf.Max(speedMS, 0);
            }
            else
            {
                speedMS += GetStraightZoneAccelerationForce(speedMS * MathUtils.MS2MPH) * timeStep;
            }

            float speedMPH = speedMS * MathUtils.MS2MPH;
            driftDist += speedMS * timeStep;
            handbrakeTime += timeStep;

            float driftForce = GetHandbrakeDriftForce(speedMPH, handbrakeTime);
            driftAngVel += driftForce * timeStep;

            float tension = Params.Performance.StraightZoneAngleToSpringTension.Evaluate(driftAngle);
            driftAngVel -= driftAngle * tension * timeStep;

            driftAngVel = Mathf.Clamp(driftAngVel, -Params.Global.DriftAngVelMax, Params.Global.DriftAngVelMax);
            driftAngle += driftAngVel * timeStep;

            driftAngle = Mathf.Min(driftAngle, Params.Global.StraightZoneMaxAngle);
            driftAngVel = Mathf.Min(driftAngVel, Params.Global.StraightZoneMaxAngle - driftAngle);
        }

        // linear approximation of where the angle crosses the target
        float crossingFraction = (targetAng - lastDriftAngle) / (driftAngle - lastDriftAngle);
        driftDist = Mathf.Lerp(lastDriftDist, driftDist, crossingFraction);

        return driftDist;
    }

    /// <summary>
    /// Predicts from a copy of the car's state whether the handbrake press just made will enter the
    /// coming corner late, perfectly or early. It then shows the banner and updates entry
    /// objectives. It works in time slices and changes no live physics state.
    /// </summary>
    IEnumerator ShowHandbrakeFeedback()
    {
        Stopwatch timer = Stopwatch.StartNew();

        // Ticks in 0.1 ms; the loops yield a frame whenever that much wall time has passed since
        // the last yield.
        long yieldFreq = Stopwatch.Frequency / 10000;
        long nextYieldTicks = yieldFreq;
        int frameCount = 1;

        float speedMS = SpeedMS;
        float speedMPH = SpeedMPH;
        float driftAng = DriftAngle;
        float driftAngVel = DriftAngVel;
        bool braking = Braking;
        bool throttle = !HumanPlayer || Inputs.Throttle;
        float splineDistance = SplineDistance;
        float driftZoneEntrySpeedMS = GetDriftZoneEntrySpeedMS(NextDriftZone);
        float dt = Time.fixedDeltaTime;
        float distToDriftZone = SplineData.ModSplineDist(NextDriftZone.FirstSegment.Distance - SplineDistance);
        float springDamping = SpringDamping;
        float dampedOvercookSpeedPenalty = DampedOvercookSpeedPenalty;
        float targetDriftAngle = Mathf.Abs(NextDriftZone.FirstSegment.Angle);
        float perfectAngleEnd = targetDriftAngle + Upgrades.DriftZonePerfectAngleEnd;
        bool handbrake = true;
        float handbrakeTime = 0.0f;
        int count = 0;

        // Flips signs so the simulation always rotates toward positive angles, whatever the
        // corner's direction.
        driftAng *= Mathf.Sign(NextDriftZone.FirstSegment.Angle);
        driftAngVel *= Mathf.Sign(NextDriftZone.FirstSegment.Angle);

        while (distToDriftZone > 0.0f)
        {
            if (timer.ElapsedTicks > nextYieldTicks)
            {
                yield return null;
                frameCount++;
                nextYieldTicks = timer.ElapsedTicks + yieldFreq;
            }

            // Already past the perfect end: a negative velocity skips the second loop, and the
            // entry is reported as early.
            if (driftAng > perfectAngleEnd)
            {
                driftAngVel = -1.0f;
                break; // No need to simulate anymore as we're already past where we need to be and the drifting code can take care of it
            }

            // Too slow for the handbrake to act, or over 100 steps: the prediction gives up and
            // waiting starts again, so a later press can retry or the zone entry reports a missed
            // handbrake.
            if (speedMPH < Params.Global.HandbrakeMinStrengthSpeed) // will never be perfect (or in the zone maybe), so show the message as soon as possible
            {
                WaitingForHandbrakeFeedback = true;

                yield break;
            }

            if (count >= 100)
            {
                WaitingForHandbrakeFeedback = true;

                yield break;
            }

            count++;

            if (NextDriftZone == null)
            {
                Debug.LogError(Topic.Cars, "NextDriftZone is null in ShowHandbrakeFeedback?!");
            }

            // Same brake-point, straight speed and overcook rules as UpdateCarSpeed, applied to
            // the copied values.
            if (!braking && NextDriftZone != null)
            {
                braking = BrakeThisFrame(splineDistance, speedMS, throttle, true, NextDriftZone);
            }

            if (!braking)
            {
                speedMS = UpdateStraightZoneSpeed(speedMS, !throttle ? 0.0f : 1.0f, true);
            }
            else
            {
                if (speedMS > driftZoneEntrySpeedMS)
                {
                    speedMS -= GetStraightZoneBrakingForce() * dt;
                    speedMS = Mathf.Max(speedMS, driftZoneEntrySpeedMS);
                }
                else if (speedMS < driftZoneEntrySpeedMS) // braking in straight zone do not accelerate
                {
                    braking = false;
                }
            }

            float overcookSpeedPenalty = Params.Performance.StraightZoneOvercookBrakingForce.Evaluate(driftAng);

            if (overcookSpeedPenalty < dampedOvercookSpeedPenalty)
            {
                dampedOvercookSpeedPenalty = overcookSpeedPenalty;
            }
            else
            {
                dampedOvercookSpeedPenalty += (overcookSpeedPenalty - dampedOvercookSpeedPenalty) * Params.Performance.OvercookDamping * dt;
            }

            speedMS -= dampedOvercookSpeedPenalty * dt;
            speedMS = Mathf.Max(speedMS, 0.0f);

            speedMPH = speedMS * MathUtils.MS2MPH;

            splineDistance += speedMS * dt;
            splineDistance = SplineData.ModSplineDist(splineDistance);
            distToDriftZone -= speedMS * dt;

            // Same speed release as the digital latch in HandbrakeOn.
            if (handbrake && speedMPH <= Params.Global.HandbrakeDigitalReleaseSpeed)
            {
                handbrake = false;
            }

            if (handbrake)
            {
                handbrakeTime += dt;
                float driftForce = GetHandbrakeDriftForce(speedMPH, handbrakeTime);
                driftAngVel += driftForce * dt;
            }

            float springTensionFromAngle = Params.Performance.StraightZoneAngleToSpringTension.Evaluate(driftAng);

            if (driftAngVel * driftAng < 0.0f)
            {
                springTensionFromAngle *= Params.Performance.StraightZoneSpringBackTension;
            }

            driftAngVel -= driftAng * springTensionFromAngle * dt;

            if (handbrake)
            {
                springDamping = 0.0f;
            }

            if (driftAngVel * driftAng > 0.0f)
            {
                driftAngVel *= 1.0f - Mathf.Min(springDamping * dt, 1.0f);
                springDamping += (speedMPH * Params.Performance.SpringDampingSpeedGain + Params.Performance.SpringDampingMinGain) * dt;
            }

            driftAngVel = Mathf.Min(driftAngVel, Params.Global.DriftAngVelMax);
            driftAng += driftAngVel * dt;

            driftAng = Mathf.Min(driftAng, Params.Global.StraightZoneMaxAngle);
            driftAngVel = Mathf.Min(driftAngVel, Params.Global.StraightZoneMaxAngle - driftAng);
        }

        float driftZoneEntryAng = driftAng;

        float maxDriftAngle = Params.Global.StraightZoneMaxAngle;

        // Inside the zone the angle keeps rising under zone spring and damping until its velocity
        // stops. That peak is the car's highest entry angle, while the limit relaxes toward the
        // zone handbrake max as in ClampDriftAngleToMax.
        while (driftAngVel > 0.0f)
        {
            if (timer.ElapsedTicks > nextYieldTicks)
            {
                yield return null;
                frameCount++;
                nextYieldTicks = timer.ElapsedTicks + yieldFreq;
            }

            float springTensionFromAngle = Upgrades.GetDriftZoneSpringTension(driftAng);
            driftAngVel -= driftAng * springTensionFromAngle * dt;
            driftAngVel *= 1.0f - Mathf.Min(springDamping * Time.fixedDeltaTime, 1.0f);
            springDamping += (speedMPH * Params.Performance.SpringDampingSpeedGain + Params.Performance.SpringDampingMinGain) * dt;
            driftAngVel = Mathf.Min(driftAngVel, Params.Global.DriftAngVelMax);
            driftAng += driftAngVel * Time.fixedDeltaTime;
            maxDriftAngle += (Params.Global.DriftZoneMaxHandbrakeAngle - maxDriftAngle) * Params.Global.MaxAngleDamping * dt;
            driftAng = Mathf.Min(driftAng, maxDriftAngle);
            driftAngVel = Mathf.Min(driftAngVel, maxDriftAngle - driftAng);
        }

        bool perfectEntry = false;

        // Entry angle below the perfect start counts as late; otherwise a peak within the perfect
        // end counts as perfect; any larger peak counts as early.
        if (driftZoneEntryAng < targetDriftAngle + Upgrades.DriftZonePerfectAngleStart)
        {
            UI.Instance.BannerMessages.PlayMessage(BannerMessages.eMessage.HANDBRAKE_LATE, true);

            AnalyticsManager.FTUECornerEntryFeedback = UIDriftPercentage.eFeedbackState.HANDBRAKE_TOO_LATE;
            AnalyticsManager.FTUECornerHandBrakeUsed = true;
            Visuals.EnablePerfectTrails(false);
        }
        else if (driftAng <= targetDriftAngle + Upgrades.DriftZonePerfectAngleEnd)
        {
            UI.Instance.BannerMessages.PlayMessage(BannerMessages.eMessage.HANDBRAKE_PERFECT, true);
            AnalyticsManager.FTUECornerEntryFeedback = UIDriftPercentage.eFeedbackState.HANDBRAKE_PERFECT;
            AnalyticsManager.FTUECornerHandBrakeUsed = true;
            perfectEntry = true;
        }
        else
        {
            UI.Instance.BannerMessages.PlayMessage(BannerMessages.eMessage.HANDBRAKE_EARLY, true);

            AnalyticsManager.FTUECornerEntryFeedback = UIDriftPercentage.eFeedbackState.HANDBRAKE_TOO_EARLY;
            AnalyticsManager.FTUECornerHandBrakeUsed = true;
            Visuals.EnablePerfectTrails(false);
        }

        // In the drift tutorial, objectives only count in the two handbrake stages.
        bool wrongPartOfDriftTutorial = OnboardingLogic.IsDriftTutorial() && OnboardingLogic.CurrentOnboardingState() != OnboardingLogic.OnboardingState.WaitingForHandbrakeCornerStart && (OnboardingLogic.CurrentOnboardingState() != OnboardingLogic.OnboardingState.WaitForNextBrakeLine);
        if(!wrongPartOfDriftTutorial)
        {
            if(perfectEntry && PerfectEntriesTotalObjectiveIndex != -1 && PerfectEntriesTotal < RankData.Objectives[PerfectEntriesTotalObjectiveIndex].Count)
            {
                PerfectEntriesTotal++;
                ShowToasterNotification(PerfectEntriesTotalObjectiveIndex, PerfectEntriesTotal - 1, PerfectEntriesTotal);
            }

            if(PerfectEntriesStreakObjectiveIndex != -1 && PerfectEntriesStreak < RankData.Objectives[PerfectEntriesStreakObjectiveIndex].Count)
            {
                int oldPerfectEntriesStreak = PerfectEntriesStreak;
                PerfectEntriesStreak = perfectEntry ? PerfectEntriesStreak + 1 : 0;
                ShowToasterNotification(PerfectEntriesStreakObjectiveIndex, oldPerfectEntriesStreak, PerfectEntriesStreak);
            }
        }

    }

    /// <summary>
    /// Shows progress only when the count changes, as fractions of the target; for example, 2 to 3
    /// of 5 shows 0.4 to 0.6.
    /// </summary>
    void ShowToasterNotification(int objIndex, int oldCount, int newCount)
    {
        if(oldCount != newCount)
        {
            BaseRankObjective objective = RankData.Objectives[objIndex];
            Toaster.Instance.Notify(objective.LocalisedText, (float)oldCount / objective.Count, (float)newCount / objective.Count);
        }
    }

    /// <summary>
    /// True in every pre-race phase, including Intro, WaitingForRemote, Countdown and
    /// WaitForLaunch, unless the race is finished.
    /// </summary>
    public bool OnStartLine()
    {
        return (RaceState != eRaceState.Racing && RaceState != eRaceState.Fault && !RaceFinished);
    }

    /// <summary>
    /// Revving is on while waiting for launch, and during the countdown once the animator's
    /// Countdown value is below 2 or the animator is not initialized.
    /// </summary>
    public bool StartLineRevving()
    {
        switch (RaceState)
        {
            case eRaceState.WaitForLaunch: return true;
            case eRaceState.Countdown:
                Animator anim = UI.Instance.TrafficLightsAnimator;
                return !anim.isInitialized || anim.GetFloat("Countdown") < 2.0f;
            default: return false;
        }
    }

    /// <summary>
    /// Returns 1 whatever the gap, angles and speeds are.
    /// </summary>
    float GetTrackWidthScale(float distToOpponent, float myDriftAngle, float opponentDriftAngle, float mySpeed, float opponentSpeed)
    {
        return 1.0f;
    }

    /// <summary>
    /// Debug text with the race state and whether the car is AI controlled.
    /// </summary>
    public override string ToString()
    {
        return string.Format("State: {0}, AI: {1}", RaceState, !HumanPlayer);
    }
}
