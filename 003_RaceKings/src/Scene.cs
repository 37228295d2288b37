using System;
using System.Collections;
using System.Collections.Generic;
using RaceKings.CameraSequencer;
using RaceKings;
using UnityEngine;

public class Scene : MonoBehaviour {
    private const Topic LogTopic = Topic.Scene;

    public bool HandbrakeLines = true;
    public static float RaceCountdown = 3f;  // Time between finishing intro-cams and race actually starting
    public Material[] SeparateModoMaterials;
    [SerializeField]
    private Material StartLineMaterial;
    private Color StartLineEmissiveTint;
    private bool StartLineLit;
    private ParticleSystem[] StartLineParticles;
    private bool StartLineParticlesEnabled;
    private bool StartLineInitialised;
    public CarPerformanceParams PlayerCarPerformanceParams;
    public CarPerformanceParams OpponentCarPerformanceParams;
    public int NumLaps = 12345;
    public string PlayerCarVariantID = "Mercedes_C63_AMG_Stock/Drill_Instructor";
    public string OpponentCarVariantID = "Mercedes_C63_AMG_Stock/Drill_Instructor";
    public CarSplineData.eLane ForcePlayerCarLane = CarSplineData.eLane.AUTO;
    public float FinishCameraActivationDistance = 40f;
    public float FinishCameraDeactivationDistance = 20f;

    private CameraSequencer CamSequence;
    public bool SkipIntroCams = false;
    private CameraAnimation[] IntroCams;
    private Camera MainCamera;
    private float MainCameraFOV;
    protected float CameraRot = 0;

    bool FinishLineCameraAvailable = false;
    bool PassedFinalDriftZone = false;
    DriftZone LastDriftZone = null;
    RaceController Race = null;
    GoProCamera RaceCamera = null;
    public bool IntroCamsStarted { get; private set; }
    public bool IntroCamsFinished { get; private set; }
    bool InterruptIntroCamsFlag = false;
    FrameTimes FrameTimes = null;

    public bool Finalized { get; private set; }

    void Awake()
    {
        MainCamera = Camera.main;
        MainCamera.clearFlags = CameraClearFlags.Depth;

        // We don't want races to interact with UGUI elements that might be underneath them
        MainCamera.eventMask = 0;

        CS_FadeOutQuad fadeQuadCmp = CS_FadeOutQuad.GetComponent(MainCamera);
        fadeQuadCmp.FadeToBlackAmount = 1f;
        fadeQuadCmp.IsVignettingEnabled = false;

        StartCoroutine(InitialisationCoroutine());

        AudioManager.StopMusic();

        SimpleSingleton<NetworkOverlay>.Instance.EnableBlockingOverlay = false;
    }

    protected void OnDestroy()
    {
        RaceLoader.UnloadRace();
        ReflectionCubemaps.Free();
        DeviceQuality.AdjustQualityFromAverageRaceFPS();
        SimpleSingleton<NetworkOverlay>.Instance.EnableBlockingOverlay = true;
    }

    private bool SceneIsArtSource()
    {
        return ApplicationExtension.loadedLevelName.ToLower().Contains("artsource");
    }

    private IEnumerator<UnityEngine.YieldInstruction> InitialisationCoroutine()
    {
        Info("Scene.InitialisationCoroutine started");

        IntroCams = FindObjectsOfType<CameraAnimation>();
        CamSequence = FindObjectOfType<CameraSequencer>();
        ReflectionCubemaps.Load();

        if (Boot.Initialised)
        {
            // Need to guarantee a valid laps value.
            if (RaceEventManager.CurrentRaceEvent != null &&
                RaceInfo.CurrentTrackData != null &&
                RaceInfo.CurrentTrackData.Laps < 1)
            {
                RaceInfo.CurrentTrackData.Laps = 2;
            }

            PlayerProfile profile = ProfileManager.PlayerProfile;
            if (!profile.IsOnboardingFlagSet(eOnboardingFlag.PlayedFirstRace) ||
                !profile.IsOnboardingFlagSet(eOnboardingFlag.PlayedSecondRace))
            {
                yield return StartCoroutine(RunFtueRace());
            }
        }
        else    // We started the scene directly, not through SceneLoader
        {
            yield return StartCoroutine(RunRaceFromScene());
        }

        Info("Scene.InitialisationCoroutine finished");
    }

    private IEnumerator<UnityEngine.YieldInstruction> RunRaceFromScene()
    {
        Info("Initialising in InitialisationCoroutine() as we've started the scene directly (not through SceneLoader)");

        RaceInfo.CurrentBet = 25L;

        Warn( "#2 Connected??: {0}: status: {1}", NetworkManager.IsNrtConnected(), NetworkManager.DebugNrtOnlineStatus() );

        // Start with minimal parameters
        string trackName = GetHighLodSceneName(ApplicationExtension.loadedLevelName);
        RaceEvent raceEvent = RaceEvent.DefaultRaceEvent(trackName);
        RaceEventManager.SetCurrentRaceEvent(raceEvent);

        RaceEventTrackData raceEventTrackData = new RaceEventTrackData();
        raceEventTrackData.TrackName = trackName;
        raceEventTrackData.Laps = NumLaps;
        RaceInfo.CurrentTrackData = raceEventTrackData;

        yield return StartCoroutine(Boot.StartInitialisation());
        yield return StartCoroutine(Boot.WaitForSocialSignInAndInitialisation());

        while (!Boot.OnlineInitialised)
            yield return null;
        SimpleSingleton<NetworkOverlay>.Instance.gameObject.SetActive(false);

        Warn( "#3 Connected??: {0}: status: {1}", NetworkManager.IsNrtConnected(), NetworkManager.DebugNrtOnlineStatus() );

        // Set the car parameters
        RaceInfo.PlayerCarVariantID = PlayerCarVariantID;
        RaceInfo.OpponentCarVariantID = OpponentCarVariantID;
        RaceInfo.ForcePlayerCarLane = ForcePlayerCarLane;
        RaceInfo.PlayerForcedPerformanceParams = PlayerCarPerformanceParams;
        RaceInfo.OpponentForcedPerformanceParams = OpponentCarPerformanceParams;
        RaceInfo.PlayerUpgradeStatus = new CarUpgradeStatus();
        RaceInfo.OpponentUpgradeStatus = new CarUpgradeStatus();

        GameObject trackRoot = null;
        if (SceneIsArtSource())
        {
            trackRoot = FindObjectOfType<TrackData>().gameObject;
        }
        else
        {
            SimpleSingleton<SessionManager>.Instance.LoadTrackRoot(RaceEventManager.CurrentRaceEventBase);
            trackRoot = SimpleSingleton<SessionManager>.Instance.GetTrackRoot();
        }

        yield return StartCoroutine(RaceLoader.SetupPlayerCarCoroutine(trackRoot));
        yield return StartCoroutine(RaceLoader.SetupOpponentCarCoroutine(trackRoot));

        NetworkManager.SetRaceControllerToRaceState();
        NetworkManager.ForceIsOpponentBot(true);
        yield return StartCoroutine(Finalize(trackRoot));

        if (!TakeEventTileScreenshots.Active)
        {
            yield return StartCoroutine(RaceLoader.PerfectTimesCoroutine(trackRoot, RaceInfo.CurrentTrackData.Laps, true));
            yield return StartCoroutine(RaceLoader.TuneAITimeCoroutine(trackRoot, SimpleSingleton<SessionManager>.Instance.TrackAndClassSkill, RaceInfo.AiAdvantageInSecondsPerLap));
        }

        yield return MemoryCleanupManager.WaitForCleanup("Scene.RunRaceFromScene()");

        if (RaceInfo.OpponentCarController != null)
            RaceInfo.OpponentCarController.AIFalseStartsEnabled = false;

        if (!TakeEventTileScreenshots.Active)
        {
            // Run intro cameras
            yield return CoroutineHelper.StartCoroutine(StartIntroCams());
            yield return CoroutineHelper.StartCoroutine(StartCountdown());
            yield return CoroutineHelper.StartCoroutine(StartRace());
        }
    }

    private IEnumerator<UnityEngine.YieldInstruction> RunFtueRace()
    {
        Destroy(CS_FadeOutQuad.GetComponent(Camera.main));

        if (!ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.PlayedFirstRace))
        {
            RaceEvent raceEvent = RaceEvent.DefaultRaceEvent("TrackTrainyardFTUE");
            RaceEventManager.SetCurrentRaceEvent(raceEvent);
        }
        else
        {
            RaceInfo.AIStartResponseTime = 0.25f; // replaces default value from loaded track descriptor

            Info( "Connected??: {0}: status: {1}", NetworkManager.IsNrtConnected(), NetworkManager.DebugNrtOnlineStatus() );

            // We need to properly query the event descriptors to recover the thresholds for drift/earnings/boost for proper boost costs and drift bonus levels,
            // and for unrolling the correct win/loss rewards at the end
            QueryEventResult queryResult = new QueryEventResult();
            yield return StartCoroutine(RaceEventManager.QueryRaceEvents(queryResult, GameSparksSettings.IncludeDebugEvents));

            bool isFound = false;
            if (queryResult.Success)
            {
                // Pick an appropriate descriptor
                foreach (RaceEvent raceEvent in RaceEventManager.RaceEvents)
                {
                    if (raceEvent.FTUEEvent)
                    {
                        isFound = true;

                        RaceEventManager.SetCurrentRaceEvent(raceEvent);
                        if (OnboardingLogic.IsTutorialOpponentRace())
                        {
                            RaceInfo.CurrentTrackData = SimpleSingleton<SessionManager>.Instance.CurrentTrackData(raceEvent);
                        }
                        break;
                    }
                }
            }

            if (!isFound)
            {
                Error("FTUE Opponent race: no event found!");
                RaceEventTrackData raceEventTrackData = new RaceEventTrackData();
                raceEventTrackData.TrackName = GetHighLodSceneName(ApplicationExtension.loadedLevelName);
                raceEventTrackData.Laps = 2;
                RaceInfo.CurrentTrackData = raceEventTrackData;
            }
        }

        SimpleSingleton<SessionManager>.Instance.LoadTrackRoot(RaceEventManager.CurrentRaceEventBase);
        GameObject trackRoot = SimpleSingleton<SessionManager>.Instance.GetTrackRoot();
        yield return StartCoroutine(RaceLoader.SetupPlayerCarCoroutine(trackRoot));
        yield return StartCoroutine(RaceLoader.SetupOpponentCarCoroutine(trackRoot));

        if (OnboardingLogic.IsDriftTutorial())
        {
            // This is a multi-race tutorial where we need to be a little forgiving in case players don't get a
            // perfect start or the first turn.
            yield return StartCoroutine(RaceLoader.PerfectTimesCoroutine(trackRoot, RaceInfo.CurrentTrackData.Laps, true));

            yield return StartCoroutine(Finalize(trackRoot));

            NetworkManager.SetRaceControllerToRaceState();
            NetworkManager.ForceIsOpponentBot(true);
            yield return MemoryCleanupManager.WaitForCleanup("Scene.RunFtueRace()");

            yield return StartCoroutine(TryEnablingRaceCamera());

            yield return StartCoroutine((StartRace()));
        }
        else
        {
            // Update the server's player data for this event while the race is being finalized
            RaceEvent raceEvent = RaceEventManager.CurrentRaceEvent;
            GenericStatus status = new GenericStatus();
            Coroutine loadRaceDescriptorCoroutine = StartCoroutine(RaceEventManager.UpdateServerPlayerDataForRaceEvent(status, raceEvent));

            yield return StartCoroutine(Finalize(trackRoot));

            NetworkManager.SetRaceControllerToStartState();
            yield return loadRaceDescriptorCoroutine;

            // Matchmaking is expected to fall back to an AI opponent
            WrappedValue<FindOrCreateRaceResult> findOrCreateRaceResult = new WrappedValue<FindOrCreateRaceResult>();
            RaceCriteria raceCriteria = new RaceCriteria(0, raceEvent.EventName, RaceInfo.CurrentTrackData.TrackName, RaceInfo.CurrentTrackData.Laps);
            yield return StartCoroutine(NetworkManager.FindOrCreateRaceCoroutine(raceCriteria, findOrCreateRaceResult, handleNoMatches: true, useAiIfNoMatches: true));
            if (findOrCreateRaceResult == FindOrCreateRaceResult.Error)
            {
                Error("Tutorial Race - matchmaking returned NetworkError!", findOrCreateRaceResult);
                GenericDialogBoxes.ShowGenericServerTimeout(() => CoroutineHelper.StartCoroutine(Boot.Kickback()));
            }
            else if (findOrCreateRaceResult != FindOrCreateRaceResult.UseAi)
            {
                Error("Tutorial Race - matchmaking should have returned UseAi. Wtf?? Returned: {0}", findOrCreateRaceResult);
            }

            RaceInfo.AiAdvantageInSecondsPerLap = -0.25f; // Sets maxai to always be slighly behind the player car in tutorial, rather than slight AI advantage.
            yield return StartCoroutine(RaceLoader.TuneAITimeCoroutine(trackRoot, SimpleSingleton<SessionManager>.Instance.TrackAndClassSkill, RaceInfo.AiAdvantageInSecondsPerLap));

            RaceControllerResult raceResult = new RaceControllerResult();
            yield return CoroutineHelper.StartCoroutine(NetworkManager.StartRace(raceResult));
        }
    }

    public IEnumerator Finalize(GameObject trackRoot)
    {
        Info("Scene.Finalize started" );

        // Add the chase camera
        UnityEngine.Object cameraCarObj = Resources.Load("ChaseCamCar");
        GameObject cameraCar = Instantiate(cameraCarObj, Vector3.zero, Quaternion.identity) as GameObject;

        if (cameraCar != null)
        {
            // Create a camera for the player car
            GameObject goProCameraResource = Resources.Load("GoProCamera") as GameObject;
            if (goProCameraResource != null)
            {
                GameObject goProCameraObj = GameObject.Instantiate(goProCameraResource) as GameObject;
                if (goProCameraObj != null)
                {
                    RaceCamera = goProCameraObj.GetComponent<GoProCamera>();
                    if (RaceCamera != null)
                    {
                        ChaseCamController chaseCamController = ChaseCamController.Create(cameraCar, trackRoot, RaceInfo.PlayerCarController);
                        chaseCamController.TargetCarController = RaceInfo.PlayerCarController;

                        RaceCamera.TargetChaseCamController = chaseCamController;
                        RaceCamera.TargetCarController = RaceInfo.PlayerCarController;

                        // If we have intro cams then disable the gopro camera until they finish
                        if (IntroCams.Length > 0 && !SkipIntroCams)
                            RaceCamera.gameObject.SetActive(false);
                    }
                    else
                    {
                        Error("Couldn't find Go Pro Camera component on Go Pro Camera" );
                    }
                }
                else
                {
                    Error("Couldn't instantiate Go Pro Camera" );
                }
            }
            else
            {
                Error("Couldn't resource load Go Pro Camera" );
            }
        }
        else
        {
            Error("Couldn't instantiate camera car");
        }

        Race = RaceController.Create(RaceInfo.PlayerCarController, RaceInfo.OpponentCarController, RaceInfo.CurrentTrackData.Laps);

        GameObject trackData = FindObjectOfType<TrackData>().gameObject;

        // Initialise lighting from track data (lights, reflections...)
        if ( RaceInfo.PlayerCarController != null )
        {
            RaceInfo.PlayerCarController.SplineData.SetupLighting(trackData);
        }

        if ( RaceInfo.OpponentCarController != null )
        {
            RaceInfo.OpponentCarController.SplineData.SetupLighting(trackData);
        }

        // Add skid mark renderers where the shader lod allows
        if (ShaderLods.Lod != ShaderLods.LowLod && !TakeEventTileScreenshots.Active)
        {
            GameObject skidMarkRendererResource = Resources.Load("SkidMarkRenderer") as GameObject;
            if (skidMarkRendererResource != null)
            {
                CreateSkidmarkRenderer(skidMarkRendererResource, "RL_SkidMarkRenderer", RaceInfo.PlayerCarController, CarWheel.RearLeft);
                CreateSkidmarkRenderer(skidMarkRendererResource, "RR_SkidMarkRenderer", RaceInfo.PlayerCarController, CarWheel.RearRight);

                if (RaceInfo.OpponentCarController != null)
                {
                    CreateSkidmarkRenderer(skidMarkRendererResource, "RL_SkidMarkRenderer", RaceInfo.OpponentCarController, CarWheel.RearLeft);
                    CreateSkidmarkRenderer(skidMarkRendererResource, "RR_SkidMarkRenderer", RaceInfo.OpponentCarController, CarWheel.RearRight);
                }
            }
        }
        if (!TakeEventTileScreenshots.Active)
        {
            HandbrakeSigns.Create(RaceInfo.PlayerCarController, HandbrakeLines);
        }

        // Initialise track lines
        if (!TakeEventTileScreenshots.Active)
        {
            TrackLines.Create(trackRoot, this.gameObject);
        }

        InitStartLine();

        // Ensure the cars have kept up their resting placement
        if ( RaceInfo.PlayerCarController != null )
        {
            RaceInfo.PlayerCarController.Physics.RigidBody.isKinematic = false;
            RaceInfo.PlayerCarController.Physics.ResetPhysicsCarDeltas();
        }

        if ( RaceInfo.OpponentCarController != null )
        {
            RaceInfo.OpponentCarController.Physics.RigidBody.isKinematic = false;
            RaceInfo.OpponentCarController.Physics.ResetPhysicsCarDeltas();
        }

        yield return StartCoroutine(WarmupShaders());

        Finalized = true;

        Info("Scene.Finalize finished");
    }

    void CreateSkidmarkRenderer(GameObject prefab, string name, CarController controller, int wheel)
    {
        GameObject go = Instantiate(prefab) as GameObject;
        if (go != null)
        {
            SkidMarkRenderer renderer = go.GetComponent<SkidMarkRenderer>();
            renderer.name = name;
            renderer.Initialise(controller.Physics.WheelColliders[wheel], controller);
        }
    }

    IEnumerator TryEnablingRaceCamera()
    {
        // The RaceCamera will be null until Finalize() creates it, so wait if necessary
        while (RaceCamera == null)
        {
            yield return null;
        }

        RaceCamera.gameObject.SetActive(true);
    }

    public IEnumerator WaitForIntroCamsToFinish()
    {
        while (!IntroCamsFinished)
        {
            yield return null;
        }
    }

    public IEnumerator StartCountdown()
    {
        Info( "Started StartCountdown() coroutine" );

        // Wait until the UI and the race exist
        while (UI.Instance == null || Race == null)
            yield return null;
        yield return StartCoroutine(Race.StartCountdown(RaceCountdown));
    }

    public IEnumerator StartRace()
    {
        Info( "Started StartRace() coroutine" );

        // Frame statistics capture
        if ( RaceInfo.RecordFrameTimes )
        {
            FrameTimes = new FrameTimes(RaceInfo.PlayerCarController, RaceInfo.OpponentCarController);
        }

        // Kick off co-routine to record frame statistics
        StartCoroutine(FixedUpdateCoroutine());

        // Kick off race-level co-routine
        yield return StartCoroutine(Race.Race() );

        // Email race statistics
        if ( FrameTimes != null )
        {
            FrameTimes.EmailFrameTimes();
            FrameTimes = null;
        }
    }

    public IEnumerator StartIntroCams()
    {
        Info("StartIntroCams()" );

        IntroCamsStarted = true;

        // Grab field of view now as whatever camera animations have run on this
        // session may have toggled it to something unexpected
        MainCameraFOV = Camera.main.fieldOfView;

        // Start audio intros
        AudioManager.FadeRaceSfx(AudioFadeType.In);

        if (CamSequence == null)
        {
            // Fade in so the first rendered frame doesn't show part of the previous screen (prob. the loading screen)
            StartCoroutine(CS_FadeOutQuad.GetComponent(Camera.main).FadeToTransparent(0.5f, null, false));

            // Play each intro cam in turn
            if (NetworkManager.AreWeHost())
            {
                foreach (CameraAnimation anim in IntroCams)
                {
                    if(!InterruptIntroCamsFlag)
                    {
                        yield return anim.Play();
                    }
                }
            }
            else
            {
                for(int i = IntroCams.Length - 1; i >= 0; --i )
                {
                    if(!InterruptIntroCamsFlag)
                    {
                        yield return IntroCams[i].Play();
                    }
                }
            }
        }
        else
        {
            CamSequence.Play(Camera.main, false, false);

            // Skip races can come in at any time, so we check for the flag by polling in this loop
            while(!CamSequence.PlayedOnce && !InterruptIntroCamsFlag)
            {
                yield return null;
            }

            if(!CamSequence.PlayedOnce)
            {
                yield return Fadout(0.3f);
            }

            CamSequence.Stop();
        }

        Camera.main.fieldOfView = MainCameraFOV;

        if (RaceCamera != null)
        {
            RaceCamera.gameObject.SetActive(true);
        }
        else
        {
            Error("No RaceCamera to enable!" );
        }

        if (CamSequence != null)
        {
            // Fade quad back into black ready for transitioning to the in-race HUD
            CS_FadeOutQuad fadeQuadCmp = CS_FadeOutQuad.GetComponent(Camera.main);
            fadeQuadCmp.FadeToBlackAmount = 1f;

            yield return FadeToTransparent( 0.5f );
        }

        // Enable the UI
        IntroCamsFinished = true;

        Info("Intro cams have finished" );
        UI.Instance.Enable(true);
    }

    Coroutine Fadout(float duration)
    {
        if (CS_FadeOutQuad.GetComponent(Camera.main).IsFading)
        {
            return null;
        }
        else
        {
            return StartCoroutine(CS_FadeOutQuad.GetComponent(Camera.main).FadeToBlack(duration, null, false));
        }
    }

    Coroutine FadeToTransparent(float duration)
    {
        if (CS_FadeOutQuad.GetComponent(Camera.main).IsFading)
        {
            return null;
        }
        else 
        {
            return StartCoroutine(CS_FadeOutQuad.GetComponent(Camera.main).FadeToTransparent(duration, null, false));
        }
    }

    void InterruptIntroCams()
    {
        // Intro cams can't be skipped on the drift tutorial or the tutorial opponent race
        if (InterruptIntroCamsFlag || OnboardingLogic.IsDriftTutorial() || OnboardingLogic.IsTutorialOpponentRace())
            return;

        Info("InterruptIntroCams()" );

        InterruptIntroCamsFlag = true;
        foreach (CameraAnimation camAnim in IntroCams)
            camAnim.Stop();
    }

    void Update()
    {
        if (RaceInfo.PlayerCarController != null)
        {
            if (RaceInfo.PlayerCarController.Inputs.Throttle || RaceInfo.PlayerCarController.Inputs.Handbrake)
            {
                InterruptIntroCams();
            }
        }

        if (StartLineInitialised)
            UpdateStartLine();
    }

    IEnumerator FixedUpdateCoroutine()
    {
        // Ensure the next call to FixedUpdate happens before the next Update
        yield return new WaitForFixedUpdate();

        while ( FrameTimes != null )
        {
            FrameTimes.RecordFrame();

            yield return new WaitForFixedUpdate();
        }
    }

    void InitStartLine()
    {
        StartLineMesh startLineMesh = FindObjectOfType<StartLineMesh>();
        if (startLineMesh == null)
        {
            Error("Can't find start line mesh!  You probably need to rebake this scene mate.");
            return;
        }


        // Skip showing it if we're on the FTUE drift tutorial race (montreal is reused and the start line is on a random road)
        if (OnboardingLogic.IsDriftTutorial())
        {
            startLineMesh.gameObject.SetActive(false);
            return;
        }

        if (StartLineMaterial == null)
        {
            Error("Start line material ref is null!  You probably need to rebake this scene mate.");
            return;
        }

        // Clone the material so edits will apply to this instance only
        Material instanceMaterial = Instantiate(StartLineMaterial) as Material;

        // Loop through all children of the start line, swapping in the cloned material
        MeshRenderer[] renderers = startLineMesh.gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer mr in renderers)
        {
            Material[] materials = mr.sharedMaterials;

            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i] == StartLineMaterial)
                {
                    materials[i] = instanceMaterial;
                }
            }

            mr.sharedMaterials = materials;
        }

        // Other code references StartLineMaterial
        StartLineMaterial = instanceMaterial;

        StartLineEmissiveTint = StartLineMaterial.GetColor("_EmissiveColor");
        StartLineMaterial.SetColor("_EmissiveColor", Color.black);

        // Disable particles so they can be turned on later
        StartLineParticles = startLineMesh.GetComponentsInChildren<ParticleSystem>(); 
        foreach (ParticleSystem ps in StartLineParticles)
        { 
            ps.EnableEmission(false);
        }

        StartLineInitialised = true;
    }

    void UpdateStartLine()
    {
        // Player car can be null because of onboarding&tutorial races
        if (RaceInfo.PlayerCarController == null)
            return;

        if (RaceInfo.PlayerCarController.RaceState != CarController.eRaceState.Racing)
        {
            return;
        }

        bool onFinalLap = ( RaceInfo.PlayerCarController.LapCount == (RaceInfo.CurrentTrackData.Laps - 1) );
        float currentLapDistance = RaceInfo.PlayerCarController.GetCurrentLapDistance();

        // Ensure start line is fully switched on for the final lap (after we're travelling for a while), then extinguished immediately after
        // (this ensures the driver doesn't have to pass the line with everything bright before we switch it off.  A disadvantage is that the graphical
        // icon and meter extinguish dramatically, but I think that's an acceptable compromise)
        if (StartLineMaterial != null && !StartLineLit)
        {
            if (onFinalLap && currentLapDistance >= 10.0f)
            {
                StartLineLit = true;
                StartLineMaterial.SetColor("_EmissiveColor", StartLineEmissiveTint);
            }
        }

        // Trigger particles to start along the course, too
        if (!StartLineParticlesEnabled)
        {
            if (onFinalLap && currentLapDistance >= (RaceInfo.PlayerCarController.SplineData.Spline.Length - 150.0f))
            {
                foreach (ParticleSystem ps in StartLineParticles)
                {
                    ps.EnableEmission(true);
                }

                UI.Instance.RaceInfo.FadeOutOpponentDistance();
                StartLineParticlesEnabled = true;
            }
        }
    }

    IEnumerator WarmupShaders()
    {
        // Warmup shaders used by controls
        ShaderWarmup.AddVariant("Drift/UI/BoostDriftMeter", new string[0], UnityEngine.Rendering.PassType.ForwardBase);
        ShaderWarmup.AddVariant("Drift/UI/BoostDriftMeterNeedle", new string[0], UnityEngine.Rendering.PassType.ForwardBase);
        ShaderWarmup.AddVariant("UI/Glow", new string[0], UnityEngine.Rendering.PassType.Normal);

        yield return StartCoroutine(ShaderWarmup.Warmup());
    }

    public static string GetActiveLodSceneName(string scene)
    {
        bool useLowLod = (DeviceQuality.EnvLod == 1);
        return useLowLod ? GetLowLodSceneName(scene) : GetHighLodSceneName(scene);
    }

    public static string GetHighLodSceneName(string scene)
    {
        return scene.Replace("_Low", string.Empty);
    }

    public static string GetLowLodSceneName(string scene)
    {
        if (!scene.EndsWith("_Low"))
            scene += "_Low";
        return scene;
    }

    private static void Info(string format, params object[] args)
    {
#if WRITE_LOG
        Debug.Log(LogTopic, format, args);
#endif
    }

    private static void Warn(string format, params object[] args)
    {
        Debug.LogWarning(LogTopic, format, args);
    }

    private static void Error(string format, params object[] args)
    {
        Debug.LogError(LogTopic, format, args);
    }
}
