using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Handles the screen stack, including pushing & popping screens, disabling cameras and cleaning up when needed

[DebuggableClass()]
[PersistSubPath("Screen Manager")]
public class ScreenManager : PersistentSingleton<ScreenManager>
{
    private const int ReferenceX = 1136;
    private const int ReferenceY = 640;
    public static readonly Vector2 ReferenceResolution = new Vector2(ReferenceX, ReferenceY);

    private const int MyDepth = 1000;
    private const int BaseScreenDepth = 10;

    static public List<UIScreen> ScreenStack = new List<UIScreen>();
    static public System.Action<List<UIScreen>> OnStackChanged;

    private const Topic LogTopic = Topic.ScreenSystem; // change this temporarily to help find all logging from this class

    static public int ScreenCount { get { return (ScreenStack.Count); } }
    static public UIScreen TopScreen { get { return ((ScreenStack.Count > 0) ? ScreenStack.Last() : null); } }

    private List<UIScreen> ScreensToRemoveAfterTransition;
    private int LastScreenCount = 0;

    private bool AlreadyDestroyed = false; // ugly. workaround for problems.

    static public Camera ScreenManagerCamera { get; private set; }
    static public ScreenBlanker ScreenBlanker { get; private set; }
    static public bool Transitioning { get { return (Instance.ScreensToRemoveAfterTransition.Count > 0 || ((TopScreen != null) && (TopScreen.Transitioning))); } }

    private bool NewScreenCreated = false;
    private List<CameraBlur> CameraBlurComponents = null;
    private bool EnvironmentBlurred = false; // flag to ensure we don't blur the environment camera more than once (since all top screens blur)
    private static UIScreen ScreenToFocusAtEndOfFrame = null;
    private static UIScreen LastFocusedScreen = null;
    private static FadeBlackScreen BlackScreen = null;

    private GameObject VFXCamera;
    private GameObject StandardGlowPrefab;

    private void Awake()
    {
        // before anything happens
        if (ScreenStack == null)
        {
            ScreenStack = new List<UIScreen>(); // for some reason, this goes null when changing scenes. this one is particularly nasty since bugs happen with no errors (nothing seems to be on the stack so you'll be going crazy why your game is broken)
        }
        ScreensToRemoveAfterTransition = new List<UIScreen>();
        CameraBlurComponents = new List<CameraBlur>();

        // iterate through all fonts to fix an old bug in the texture naming system, misc bug fixes
        foreach (Font fontObject in FindObjectsOfType<Font>())
        {
            FixFontTextureName(fontObject);
        }
        // moved here since enabled->disabled->enabled messed up the events
        Font.textureRebuilt += FixFontTextureName;

        transform.position = Vector3.forward * MyDepth;

        // ScreenManager camera set up to screen width
        var camClone = Resources.Load<GameObject>("Screens/ScreenManagerCamera");
        ScreenManagerCamera = gameObject.AddComponent<Camera>();
        ScreenManagerCamera.CopyFrom(camClone.GetComponent<Camera>());

        ScreenManagerCamera.orthographicSize = (float)(Screen.height / 2f);
        ScreenManagerCamera.eventMask = 0;

        // the VFX camera is just for particles, eg debug flow particles and non-button selection cursor (eg on PumperUpper details)
        var vfxCameraClone = Resources.Load<GameObject>("Screens/ScreenManagerVFXCamera");
        VFXCamera = Instantiate(vfxCameraClone);
        VFXCamera.transform.SetParent(transform, false);

        Camera vfxCamera = VFXCamera.GetComponent<Camera>();
        vfxCamera.eventMask = 0;

        // other vars
        StandardGlowPrefab = Resources.Load<GameObject>("Screens/Widgets/ButtonGlow");

        GameObject screenBlankerPrefab = Resources.Load<GameObject>("Screens/Widgets/ScreenBlanker");
        ScreenBlanker = Instantiate(screenBlankerPrefab).GetComponent<ScreenBlanker>();
        ScreenBlanker.transform.SetParent(ScreenManagerCamera.transform, false);

        ScreenBlanker.Canvas.worldCamera = ScreenManagerCamera;
        ScreenBlanker.Canvas.renderMode = RenderMode.ScreenSpaceCamera;
        ScreenBlanker.Canvas.planeDistance = 0;
        OnLevelWasLoaded();
    }

    static public Vector2 WorldPointToScreenPosition(Vector3 worldPoint)
    {
        Vector3 screenPointFrom0 = ScreenManagerCamera.WorldToScreenPoint(worldPoint);
        int halfWidthInPx = Screen.width / 2;
        float xMinus1To1 = (screenPointFrom0.x - halfWidthInPx) / halfWidthInPx;
        int halfHeightInPx = Screen.height / 2;
        float yMinus1To1 = (screenPointFrom0.y - halfHeightInPx) / halfHeightInPx;
        return new Vector2(xMinus1To1, yMinus1To1);
    }

    void Update()
    {
        MonitorTransitioningScreens();

        VFXCamera.gameObject.SetActive(transform.childCount > 2);
        UpdateServerTimeDebug();
    }

    private void UpdateServerTimeDebug()
    {
        double offsetFromServerTime = ServerClock.ServerTimeOffset;
        if (offsetFromServerTime == 0)
        {
            if (ServerTime != null)
            {
                Destroy(ServerTime);
                ServerTime = null;
            }
        }
        else
        {
            if (ServerTime == null)
            {
                var holder = transform.AddUiChild("Server Time Debug");

                holder.AddOverlayCanvas(ReferenceResolution);
                ServerTime = holder.AddComponent<ServerTimeDebug>();
            }
        }
    }

    static public void HighlightObject(GameObject target)
    {
        if (target == null)
        {
            Debug.LogError("HighlightObject() : target is null!");
            return;
        }

        var highlight = new ObjectHighlight.Data(target);
        DeferredAction.InvokeNextFrame(() => ScreenBlanker.HighlightObject(highlight));
    }

    static public void HighlightObjectWithTextButton(GameObject target, string textCode, string extraMessage, Action onClick = null)
    {
        var highlight = new ObjectHighlight.Data(target, textCode);
        highlight.OnClick = onClick ?? UnHighlightObject;
        highlight.ExtraText = extraMessage;
        DeferredAction.InvokeNextFrame(() => ScreenBlanker.HighlightObject(highlight));
    }


    static public void HighlightAreaWithTextButton(RectTransform area, string textCode, string extraMessage, Action onClick = null)
    {
        var highlight = new ObjectHighlight.Data(area, textCode);
        highlight.OnClick = onClick ?? UnHighlightObject;
        highlight.ExtraText = extraMessage;
        DeferredAction.InvokeNextFrame(() => ScreenBlanker.HighlightObject(highlight));
    }


    static public void UnHighlightObject()
    {
        if (ScreenBlanker != null)
        {
            ScreenBlanker.UnHighlightAll();
        }
    }

    void LateUpdate()
    {
        PhaseTimer.LateUpdateStart("ScreenManager");

        if (ScreenToFocusAtEndOfFrame != null)
        {
            if (BlackScreen != null && IsOnStack(BlackScreen))
            {
                if (ScreenToFocusAtEndOfFrame == BlackScreen)
                {
                    Info("Giving focus to {0}", ScreenToFocusAtEndOfFrame);
                }
                else
                {
                    Info("Trying to give focus to {0} but we have a black screen fading, so don't!", ScreenToFocusAtEndOfFrame);
                }
            }
            else
            {
                Info("Giving focus to {0}", ScreenToFocusAtEndOfFrame);
                ScreenToFocusAtEndOfFrame.Focused(true);
                if (LastFocusedScreen != null)
                {
                    Info("Taking focus from {0}", LastFocusedScreen);
                    LastFocusedScreen.Focused(false);
                }
            }

        }

        ScreenToFocusAtEndOfFrame = LastFocusedScreen = null;

        UpdateAllScreenStates();
        PhaseTimer.LateUpdateStop("ScreenManager");
    }

    //----------
    // clean up of listeners
    //----------

    protected override void OnDestroy()
    {
        Info("Screen Manager Destroyed");
        ScreenStack.Clear();
        OnStackChanged = null;
        ScreenToFocusAtEndOfFrame = null;
        LastFocusedScreen = null;
        ScreenBlanker = null;
        ScreenManagerCamera = null;
        Font.textureRebuilt -= FixFontTextureName;

        base.OnDestroy();
        AlreadyDestroyed = true;
    }

    /// <summary>
    /// Correct the names of font textures so we can identify clashes. This is a bug in Unity prior to the 4.6 beta
    /// </summary>
    /// <param name="font"></param>
    private void FixFontTextureName(Font font)
    {
        string fontName = font.name;
        Material material = font.material;
        Texture mainTexture = (material != null) ? material.mainTexture : null;
        if (mainTexture == null)
        {
            Warn("Null texture for font {0}", fontName.Quote());
            return;
        }

        string shouldBeName = "Font Texture - {0}".Args(fontName);
        if (mainTexture.name != shouldBeName)
        {
            Info("Renaming {0} to {1}", mainTexture.name.Quote(), shouldBeName.Quote());
            mainTexture.name = shouldBeName;
        }
    }

    void UpdateAllScreenStates()
    {
        // wait for the newly added screen to run it's Awake() and Start()
        if (NewScreenCreated)
        {
            NewScreenCreated = false;
            return;
        }

        bool enabled = true;
        bool canDisableCameras = false;
        bool opaqueScreenFound = false;
        bool environmentBlurred = false; // flag to let us know what to do with (non-screen) camera components
        for (int i = ScreenStack.Count - 1; i >= 0; i--)
        {
            UIScreen screen = ScreenStack[i];
            if (screen == null)
            {
                Warn("ScreenManager.UpdateAllScreenStates() screen == null");
                continue;
            }

            // make sure all of the screen's content is enabled as we descend the stack until we find a screen that is completing an out transition
            // for the Canvases, we need to double-enable since if their parent is disabled, the children are always disabled too
            if (screen.isActiveAndEnabled != enabled)
            {
                Canvas[] screenCanvases = screen.GetComponentsInChildren<Canvas>(true);
                screen.SetActive(enabled);
                for (int iCanvas = 0; iCanvas < screenCanvases.Length; iCanvas++)
                {
                    Canvas canvas = screenCanvases[iCanvas];
                    if (canvas == null)
                    {
                        Warn("ScreenManager.UpdateAllScreenStates() canvas == null #1");
                    }
                    else if (canvas.gameObject != null)
                    {
                        canvas.gameObject.SetActive(enabled);
                        canvas.enabled = enabled;
                    }
                    else
                    {
                        Warn("ScreenManager.UpdateAllScreenStates() canvas.gameObject == null #1");
                    }
                }
            }

            // sort any newly added canvases (eg called from Start())
            if (LastScreenCount != ScreenStack.Count)
            {
                UpdateCanvasOrders(screen, i);
            }

            // most screens have nothing above them hiding them (awkward for windows, but ok for phone)
            if (screen.IsOpaque && !screen.Transitioning)
            {
                UIScreen previousScreen = (i < 1 ? null : ScreenStack[i - 1]);
                enabled = ((previousScreen != null) && (previousScreen.Transitioning)); // enable everything once the topmost screen has completed its out transition
            }

            // set the state of the camera blur
            if (!opaqueScreenFound && !environmentBlurred)
            {
                canDisableCameras |= screen.DisablesEnvironmentCamera; // trigger this screen's disabling of cameras
                environmentBlurred |= screen.BlursEnvironmentCamera;

                opaqueScreenFound |= screen.IsOpaque; // the first non-overlay screen blocks the camera used by all screens above it
            }

            // some screens are meant to disable the environment, so nullify the blur for lower screens
            if (environmentBlurred)
            {
                if (canDisableCameras)
                {
                    environmentBlurred = false;
                }
            }
        }

        // set camera active states after iterating through all the screens
        for (int i = 0; i < CameraBlurComponents.Count; )
        {
            CameraBlur blur = CameraBlurComponents[i];

            // invalid component, so ditch it
            if (blur == null)
            {
                CameraBlurComponents.RemoveAt(i);
                continue;
            }

            // disable
            if (canDisableCameras)
            {
                blur.BlurCameraOverTime(0f);
                Camera cameraComponent = blur.GetComponent<Camera>();
                cameraComponent.enabled = false;
            }
            else
            {
                Camera cameraComponent = blur.GetComponent<Camera>();
                cameraComponent.enabled = true;

                // call one-time-only effects here
                if (environmentBlurred)
                {
                    if (!EnvironmentBlurred)
                    {
                        blur.BlurCameraOverTime(1f);
                    }
                }
                else
                {
                    if (EnvironmentBlurred)
                    {
                        blur.BlurCameraOverTime(0f);
                    }
                }
            }
            i++;
        }

        EnvironmentBlurred = environmentBlurred;
        LastScreenCount = ScreenStack.Count;
    }

    /// <summary>
    /// I'm still not sure how this works. It doesn't remove the added z-order on the screen but adds it though Unity somehow deals with it...
    /// </summary>
    /// <param name="screen"></param>
    /// <param name="screenIndex"></param>
    void UpdateCanvasOrders(UIScreen screen, int screenIndex)
    {
        if (screen.DoNotAdjustSortOrder)
        {
            return;
        }

        Canvas[] canvases = screen.GetComponentsInChildren<Canvas>(true);
        ParticleSystem[] particleSystems = screen.GetComponentsInChildren<ParticleSystem>(true);
        int cameraDepth = BaseScreenDepth;

        bool wasPushedInStrictOrder = (screenIndex != screen.LastKnownPositionInStack);
        string screenSortingLayer = null;

        int newDepth = screenIndex * 100;
        int oldDepth = screen.LastKnownPositionInStack * 100;

        for (int iCanvas = 0; iCanvas < canvases.Length; iCanvas++)
        {
            Canvas canvas = canvases[iCanvas];
            if (canvas == null)
            {
                Warn("ScreenManager.UpdateCanvasOrders() canvas == null");
                continue;
            }

            if (screen.GetType() == typeof(DialogBox)) screenSortingLayer = "Overlay";
            else if (screen.HasNavbar) screenSortingLayer = "Default";
            else screenSortingLayer = "NoNavbar";

            canvas.sortingLayerName = screenSortingLayer;

            if (wasPushedInStrictOrder)
            {
                if (screen.LastKnownPositionInStack > -1)
                {
                    Info("Resetting canvas sort order on GameObject {0} before we mess with it! {1} → {2} ({1} - {3})", canvas.gameObject.name.Quote(), canvas.sortingOrder, canvas.sortingOrder - oldDepth, oldDepth);
                    canvas.sortingOrder -= oldDepth;
                }

                if (canvas.gameObject != null)
                {
                    if (!canvas.isReallyRootCanvas())
                    {
                        Info("Messing with the sort order of NON-root canvas on GameObject {0}, setting to {1} ({2} + {3})", canvas.gameObject.name.Quote(), newDepth + canvas.sortingOrder, newDepth, canvas.sortingOrder);
                        canvas.sortingOrder += newDepth;
                    }
                    else if (canvas.isRootCanvas && screen != BlackScreen)
                    {
                        Info("Messing with the sort order of root canvas on GameObject {0}, setting to {1}", canvas.gameObject.name.Quote(), newDepth);
                        canvas.sortingOrder = newDepth;
                    }
                }
                else
                {
                    Warn("ScreenManager.UpdateCanvasOrders() canvas.gameObject == null");
                }
            }
        }

        // do the same for particle systems
        if (wasPushedInStrictOrder)
        {
            for (int iParticle = 0; iParticle < particleSystems.Length; iParticle++)
            {
                ParticleSystemRenderer renderer = particleSystems[iParticle].GetComponent<ParticleSystemRenderer>();
                if (renderer != null)
                {
                    if (screen.LastKnownPositionInStack > -1)
                    {
                        Info("Resetting particle {0}'s sort order before we mess with it! {1} -> {2} ({1} - {3})", renderer.gameObject.name.Quote(), renderer.sortingOrder, renderer.sortingOrder - oldDepth, oldDepth);
                        renderer.sortingOrder -= oldDepth;
                    }

                    int particleSystemOffset = renderer.sortingOrder;
                    Info("Messing with the sort order of particle system {0} on screen {1}, setting to {2} ({3} + {4})", particleSystems[iParticle].name.Quote(), screen.name.Quote(), newDepth + particleSystemOffset, newDepth, particleSystemOffset);
                    renderer.sortingOrder += newDepth;
                    renderer.sortingLayerName = screenSortingLayer;
                }
                else
                {
                    if (particleSystems[iParticle].gameObject != null)
                    {
                        Warn("WAT. ParticleSystem on GameObject {0} didn't have a renderer?!", particleSystems[iParticle].gameObject.name.Quote());
                    }
                    else
                    {
                        Warn("ScreenManager.UpdateCanvasOrders() particleSystems[iParticle].gameObject == null");
                    }
                }
            }
        }

        screen.LastKnownPositionInStack = screenIndex;

        // z-depth
        ScreenManagerCamera.depth = cameraDepth;

        var vfxCamera = VFXCamera.GetComponent<Camera>();
        if (vfxCamera.depth <= cameraDepth)
        {
            vfxCamera.depth = cameraDepth + 1;
        }
    }

    private void MonitorTransitioningScreens()
    {
        for (int i = ScreensToRemoveAfterTransition.Count - 1; i >= 0; --i)
        {
            UIScreen screenBeingRemoved = ScreensToRemoveAfterTransition[i];
            if (screenBeingRemoved == null)
            {
                ScreensToRemoveAfterTransition.RemoveAt(i);
                continue;
            }

            if (screenBeingRemoved.TransitionState == UIScreen.eTransitionState.TransitionOutComplete)
            {
                if (screenBeingRemoved.DestroyAfterTransition)
                {
                    Destroy(screenBeingRemoved.gameObject);
                    Info("Destroyed screen {0} since its out transition completed!", screenBeingRemoved.name);
                }
                ScreensToRemoveAfterTransition.RemoveAt(i);
            }
        }
    }

    private void OnLevelWasLoaded()
    {
        // collect cameras to blur for now. too much effort would be needed to customise for per-screen per-camera settings
        List<Camera> components = new List<Camera>();

        if (SystemInfo.supportsImageEffects) // check if current device supports shaders for ex particles
        {
            foreach (Camera camera in FindObjectsOfType<Camera>())
            {
                // don't blur our own camera
                if (camera == ScreenManagerCamera)
                {
                    continue;
                }

                // don't blur screen-specific cameras
                if (camera.gameObject.GetComponentInParent<UIScreen>() != null)
                {
                    continue;
                }

                // don't blur screen-specific cameras
                if (camera.gameObject.GetComponentInParent<CarPhotoStudioParameters>() != null)
                {
                    continue;
                }

                // the 2D camera renders the background
                if (camera.orthographic)
                {
                    continue;
                }

                if (camera.gameObject.GetComponent<CarPhotoPose>() != null)
                {
                    continue;
                }

                components.Add(camera);
            }

            // add blur component to the remaining cameras
            foreach (var camera in components)
            {
                if (camera == null || camera.gameObject == null)
                {
                    continue;
                }

                var result = camera.gameObject.GetOrAddComponent<CameraBlur>();
                if (result != null)
                {
                    CameraBlurComponents.Add(result);
                }
            }
        }
        else
        {
            Warn("WAT: System doesn't support image effects, so blur effects are unavailable");
        }

        // after OnLevelWasLoaded, no screens are on the stack. make sure the first screen added disables those CameraBLurs
        EnvironmentBlurred = false;
    }

    private bool IsOnStack(UIScreen screen)
    {
        if (screen == null)
        {
            return (false);
        }

        var type = screen.GetType();

        for (int i = 0; i < ScreenStack.Count; i++)
        {
            if (ScreenStack[i].GetType() == type)
            {
                if (ScreenStack[i].name == screen.name || ScreenStack[i].name == screen.name + "(Clone)")
                {
                    return (true);
                }
            }
        }
        return (false);
    }

    // make a screen !
    static public UIScreen NewScreen(string screenName,
                                          bool checkIfAlreadyExists = false,
                                          bool pushToStack = true,
                                          string prefabOverride = null,
                                          bool bringToFrontIfAlreadyExists = false)
    {
        Info("NewScreen({0}, checkIfAlreadyExists: {1}, bringToFrontIfAlreadyExists: {2}): Stack:\n{3}",
            screenName, checkIfAlreadyExists, bringToFrontIfAlreadyExists, StackString());

        string resourceName = prefabOverride ?? screenName;
        string path = string.Format("Screens/{0}/{1}", screenName, resourceName);

        UIScreen newScreen = Instance.LoadAndCreateNewScreen(path, checkIfAlreadyExists, bringToFrontIfAlreadyExists);
        newScreen = Instance.VerifyScreen(newScreen, pushToStack);

        Info("after CreateNewScreen() stack is:\n{0}", StackString());
        return (newScreen);
    }

    static public T NewScreen<T>(bool checkIfAlreadyExists = false,
                                          bool pushToStack = true,
                                          string prefabOverride = null,
                                          bool bringToFrontIfAlreadyExists = false) where T : UIScreen
    {
        string screenName = typeof(T).ToString();
        var screen = NewScreen(screenName, checkIfAlreadyExists, pushToStack, prefabOverride, bringToFrontIfAlreadyExists);
        return screen as T;
    }

    static public void NewScreenAsync(string screenName,
                                        System.Action<UIScreen> callback = null,
                                        bool checkIfAlreadyExists = false,
                                        bool pushToStack = true,
                                        bool bringToFrontIfAlreadyExists = false)
    {
        Info("NewScreenAsync(name: {0}, checkIfAlreadyExists: {1}, bringToFrontIfAlreadyExists: {2}): Stack:\n{3}",
            screenName, checkIfAlreadyExists, bringToFrontIfAlreadyExists, StackString());

        string path = string.Format("Screens/{0}/{0}", screenName);

        CoroutineHelper.StartCoroutine(Instance.LoadAndCreateNewScreenAsync(path, checkIfAlreadyExists, bringToFrontIfAlreadyExists,
        (newScreen) =>
        {
            var newScreenVerified = SingletonBehaviour<ScreenManager>.Instance.VerifyScreen(newScreen, pushToStack);
            if (newScreenVerified != null && callback != null)
                callback(newScreenVerified);
        }));
    }

    static public void NewScreenAsync<T>(System.Action<UIScreen> callback = null,
                                            bool checkIfAlreadyExists = false,
                                            bool pushToStack = true,
                                            bool bringToFrontIfAlreadyExists = false) where T : UIScreen
    {
        string screenName = typeof(T).ToString();
        NewScreenAsync(screenName, callback, checkIfAlreadyExists, pushToStack, bringToFrontIfAlreadyExists);
    }

    // FOR event handler only (since dictionary values need to fit in 8 bytes)
    static public void NewScreen(GameObject screenObj, bool checkIfAlreadyExists = false)
    {
        if (screenObj == null)
        {
            Error("Missing argument to the \"UI_NewScreen\" event - should be a screen prefab");
            return;
        }

        UIScreen screenMonoBehaviour = screenObj.GetComponent<UIScreen>();
        if (screenMonoBehaviour == null)
        {
            Error("GameObject {0} doesn't have a UIScreen Component!", screenObj.name.Quote());
            return;
        }

        if (checkIfAlreadyExists)
        {
            if (SingletonBehaviour<ScreenManager>.Instance.IsOnStack(screenMonoBehaviour))
            {
                Info("Not creating a new {0} screen as there's already one on the stack", screenMonoBehaviour.GetType().Name.Quote());
                return;
            }
        }

        // instantiate prefab screen
        GameObject newScreenObj = Instantiate(screenObj);
        UIScreen newScreen = newScreenObj.GetComponent<UIScreen>();

        // setup of the screen automatically happens in Awake()
        SingletonBehaviour<ScreenManager>.Instance.VerifyScreen(newScreen, true);
    }

    static public List<T> ScreensOnStack<T>() where T : UIScreen
    {
        var result = new List<T>();
        foreach (UIScreen screen in ScreenStack)
        {
            if (typeof(T).IsAssignableFrom(screen.GetType()))
            {
                result.Add((T)screen);
            }
        }

        return (result);
    }

    //----------
    // Public Interface - Fading to and from Black (nah, Gray), hiding the inevitable flash of the last loaded Unity screen when switching scenes
    //----------
    static public IEnumerator FadeToBlack()
    {
        // only one black screen at a time
        if (BlackScreen != null)
        {
            yield break;
        }

        BlackScreen = NewScreen<FadeBlackScreen>();
        Info("Adding Black Screen and beginning fade-in");
        yield return CoroutineHelper.StartCoroutine(BlackScreen.FadeIn()); // wait for this to finish before we exit so we know the BlackScreen is on the top
    }

    static public IEnumerator FadeFromBlack()
    {
        // can only fade from black when we're displaying one :)
        if (BlackScreen == null)
        {
            yield break;
        }

        RemoveScreen(BlackScreen, false);
        Info("Adding Black Screen");
        AddToStack(BlackScreen);
        // allow the loaded screen to load itself (move it up above the fade-in screen?)
    
        Info("Beginning Black Screen fade-out");
        yield return CoroutineHelper.StartCoroutine(BlackScreen.FadeOut()); // wait for this to finish before we exit :)
    
        RemoveScreen(BlackScreen,true);
        BlackScreen = null;

    }

    static public IEnumerator WaitForBlackScreenFadeToFinish()
    {
        if (BlackScreen == null)
        {
            yield break;
        }

        while (BlackScreen.Fading())
        {
            yield return null;
        }
    }

    static public void RemoveBlackScreen()
    {
        if (BlackScreen != null)
        {
            RemoveScreen(BlackScreen, true);
        }
    }

    private UIScreen LoadAndCreateNewScreen(string screenResourcePath, bool checkIfAlreadyExists, bool bringToFrontIfAlreadyExists)
    {
        UnHighlightObject();
        GameObject loadedScreen = Resources.Load<GameObject>(screenResourcePath);

        if (loadedScreen == null)
        {
            Error("ARG; screen {0} doesn't exist!", ("Resources/" + screenResourcePath).Quote());
            return (null);
        }

        var screen = loadedScreen.GetComponent<UIScreen>();
        if (screen == null)
        {
            Error("ARG; GameObject {0} (loaded from {1}) doesn't have a UIScreen component!", loadedScreen.name.Quote(), ("Resources/" + screenResourcePath).Quote());
            return (null);
        }

        if (bringToFrontIfAlreadyExists && SingletonBehaviour<ScreenManager>.Instance.IsOnStack(screen))
        {
            Info("Not creating a new {0} screen as there's already one on the stack, but I'm removing it from the stack so it's shifted to the top as requested", screenResourcePath.Quote());
            var existingScreen = ScreenStack.Find(screenOnStack => screenOnStack.GetType() == screen.GetType());
            RemoveScreenFromStack(existingScreen, false);
            return existingScreen;
        }

        if (checkIfAlreadyExists && SingletonBehaviour<ScreenManager>.Instance.IsOnStack(screen))
        {
            Info("Not creating a new {0} screen as there's already one on the stack", screenResourcePath.Quote());
            return (null);
        }

        // instantiate prefab screen
        GameObject newScreenObj = Instantiate(loadedScreen);
        UIScreen newScreen = newScreenObj.GetComponent<UIScreen>();

        return (newScreen);
    }

    private IEnumerator<YieldInstruction> LoadAndCreateNewScreenAsync(string screenResourcePath, bool checkIfAlreadyExists, bool bringToFrontIfAlreadyExists, System.Action<UIScreen> callback)
    {
        UnHighlightObject();
        ResourceRequest asyncLoad = Resources.LoadAsync<GameObject>(screenResourcePath);

        while (!asyncLoad.isDone)
        {
            yield return null;
        }

        var loadedScreen = asyncLoad.asset as GameObject;

        if (loadedScreen == null)
        {
            Error("ARG; screen {0} doesn't exist!", ("Resources/" + screenResourcePath).Quote());
            callback(null);
            yield break;
        }

        var screen = loadedScreen.GetComponent<UIScreen>();
        if (screen == null)
        {
            Error("ARG; GameObject {0} (loaded from {1}) doesn't have a UIScreen component!", loadedScreen.name.Quote(), ("Resources/" + screenResourcePath).Quote());
            callback(null);
            yield break;
        }

        if (bringToFrontIfAlreadyExists && SingletonBehaviour<ScreenManager>.Instance.IsOnStack(screen))
        {
            Info("Not creating a new {0} screen as there's already one on the stack, but I'm removing it from the stack so it's shifted to the top as requested", screenResourcePath.Quote());
            var existingScreen = ScreenStack.Find(screenOnStack => screenOnStack.GetType() == screen.GetType());
            RemoveScreenFromStack(existingScreen, false);
            callback(existingScreen);
            yield break;
        }

        if (checkIfAlreadyExists && SingletonBehaviour<ScreenManager>.Instance.IsOnStack(screen))
        {
            Info("Not creating a new {0} screen as there's already one on the stack", screenResourcePath.Quote());
            callback(null);
            yield break;
        }

        // instantiate prefab screen
        GameObject newScreenObj = Instantiate(loadedScreen);
        UIScreen newScreen = newScreenObj.GetComponent<UIScreen>();
        callback(newScreen);
    }

    private UIScreen VerifyScreen(UIScreen loadedScreen, bool pushToStack)
    {
        if (loadedScreen == null)
        {
            Info("Can't verify a null screen!");
            return (null); // happens when pushing a duplicate screen to the stack
        }

        if (loadedScreen.gameObject == null)
        {
            Warn("ScreenManager.VerifyScreen() loadedScreen.gameObject == null");
            return null;
        }

        // give the screen a meaningful name
        loadedScreen.gameObject.name = loadedScreen.name;

        // save screens between scene changes
        if (loadedScreen.transform.parent == null)
        {
            DontDestroyOnLoad(loadedScreen);
        }

        if (loadedScreen.gameObject.activeSelf != true)
        {
            Info("Instantiated a disabled screen ({0}). Enabling it for you!", loadedScreen.gameObject.name);
            loadedScreen.SetActive(true);
        }

        // set canvases to camera mode (talking to the camera manager?)
        Info("loadedScreen.Canvases null: {0}", loadedScreen.Canvases == null);
        foreach (var c in loadedScreen.Canvases)
        {
            // just add the scaler if the canvas doesn't have one - top of the canvas tree will always have one (find elegant way to find :( maybe watch out for recursion bug where check is done for children that didn't need it)
            CanvasScaler scaler = c.GetComponent<CanvasScaler>();
            if (scaler == null)
            {
                if (c.isReallyRootCanvas())
                {
                    scaler = c.gameObject.AddComponent<CanvasScaler>();
                    scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                    scaler.matchWidthOrHeight = 1f;
                    scaler.referenceResolution = ReferenceResolution;
                }
            }

            // do canvases later since the proper show/hide of screens is managed entirely by UpdateAllScreenStates. no problem here since canvases are only added on demand, but don't need to be correct until a frame when a screen is shown/added (LateUpdate is just a handy enough place to do it)
        }

        // push new screens (by default) to the screen stack. if in doubt (eg legacy code), you probably want to push it onto the stack :)
        if (pushToStack)
        {
            UIScreen oldScreen = (ScreenStack.Count <= 1 ? null : TopScreen);
            PushScreenTransitions(oldScreen, loadedScreen);
            PushScreen(loadedScreen);
        }

        Info("Verified screen \"Resources/Screens/{0}/{0}\" OK!", loadedScreen.gameObject.name);
        return (loadedScreen);
    }

    void PushScreenTransitions(UIScreen oldScreen, UIScreen newScreen)
    {
        Info("PushScreenTransitions called for {0} -> {1}", ((oldScreen == null) || !oldScreen || (oldScreen.gameObject == null) ? "NONE" : oldScreen.gameObject.name), ((newScreen == null) || !newScreen || (newScreen.gameObject == null) ? "NONE" : newScreen.gameObject.name));

        // add default transition
        if (newScreen.TransitionType != UIScreen.eTransitionType.None)
        {
            if (newScreen.TransitionDuration > 0 || newScreen.TransitionType == UIScreen.eTransitionType.Custom)
            {
                SingletonBehaviour<ScreenManager>.Instance.StartCoroutine(newScreen.TransitionIn());
            }
        }
    }

    void PopScreenTransitions(UIScreen poppedScreen, UIScreen nextScreenOnStack, bool destroy)
    {
        Info("PushScreenTransitions called for {0} -> {1}", ((poppedScreen == null) || !poppedScreen || (poppedScreen.gameObject == null) ? "NONE" : poppedScreen.gameObject.name), ((nextScreenOnStack == null) || !nextScreenOnStack || (nextScreenOnStack.gameObject == null) ? "NONE" : nextScreenOnStack.gameObject.name));
        CheckSanity();

        // lift the popped screen's canvases above everything else while it leaves
        foreach (var canvas in poppedScreen.Canvases)
        {
            canvas.sortingOrder += MyDepth;
        }

        // add default transition
        if (poppedScreen.TransitionType != UIScreen.eTransitionType.None
            && (poppedScreen.TransitionDuration > 0 || poppedScreen.TransitionType == UIScreen.eTransitionType.Custom))
        {
            // screen will be destroyed after its transition ends
            ScreensToRemoveAfterTransition.Add(poppedScreen);
            bool destroyAfterTransition = destroy; // screens that transition don't get destroyed at the end of this method - which destroys the menu instantly (needs to happen after). sometimes this means the top canvas never leaves but we can handle those cases especially
            SingletonBehaviour<ScreenManager>.Instance.StartCoroutine(poppedScreen.TransitionOut(false, destroyAfterTransition));
        }
        else if (destroy)
        {
            Destroy(poppedScreen.gameObject);
        }
        else
        {
            foreach (var canvas in poppedScreen.Canvases)
            {
                canvas.sortingOrder -= MyDepth;
            }
        }

        PlayScreenTransitionSFXOnPop(poppedScreen);
    }


    static public void PopScreen(bool destroy = true)
    {
        // the UIScreen stack is empty
        if (ScreenStack.Count == 0)
        {
            Warn("WAT. Can't pop screen because the screen stack is empty!");
            return;
        }

        // the ScreenStack has not been allocated
        if (ScreenStack == null)
        {
            Warn("WAT. The screen stack is null!");
            return;
        }

        // get the UIScreen at the top of the stack
        UIScreen topScreen = ScreenStack.Last();//top
        PlayScreenTransitionSFXOnPop(topScreen);

        // ensure the UIScreen is not enabled and remove it from the stack
        topScreen.Focused(false);
        if (ScreenStack.Count > 1)
        {
            ScreenToFocusAtEndOfFrame = ScreenStack[ScreenStack.Count - 2]; // give focus to the screen underneath this one
        }
        SingletonBehaviour<ScreenManager>.Instance.RemoveScreenFromStack(topScreen, destroy);
    }

    static private void PlayScreenTransitionSFXOnPop(UIScreen screen)
    {
        if (screen is UpgradesScreen)
        {
            AudioManager.PlaySfx(SFX.UI.ScreenTransition);
        }
    }


    static public bool PushScreen(UIScreen screen)
    {
        // the UIScreen stack has not been allocated
        if (ScreenStack == null)
        {
            Warn("WAT. The screen stack is null!");
            return false;
        }

        // the screen being passed in is null
        if (screen == null)
        {
            Warn("WAT. The screen is null!");
            return false;
        }

        ScreenToFocusAtEndOfFrame = screen;
        if (LastFocusedScreen == null)
            LastFocusedScreen = TopScreen;

        // add the screen to the UIScreen stack
        AddToStack(screen);

        if (screen is UpgradesScreen)
        {
            AudioManager.PlaySfx(SFX.UI.ScreenTransition);
        }

        return true;
    }

    // use NewScreen() instead - it's equal to quick dictionary -> GameObject method with checks
    static private void AddToStack(UIScreen screen, int position = -1)
    {
        // canvas gets its camera from the top worldCamera
        // this is done only on action (push or pop) since game assets need to be sortable
        if (screen.DoNotAdjustSortOrder == false)
        {
            foreach (var canvas in screen.Canvases)
            {
                if (canvas.isReallyRootCanvas())
                {
                    canvas.renderMode = RenderMode.ScreenSpaceCamera;
                    canvas.worldCamera = ScreenManagerCamera;
                    canvas.planeDistance = 0;
                }
            }
        }

        screen.transform.SetParent(SingletonBehaviour<ScreenManager>.Instance.transform, false);
        if (position >= 0)
        {
            ScreenStack.Insert(position, screen);
        }
        // quick attempt to automatically put screens behind black screen fade
        else if (TopScreen is FadeBlackScreen)
        {
            ScreenStack.Insert(ScreenStack.Count - 1, screen);
        }
        else
        {
            ScreenStack.Add(screen);

            // disable the camera blur components as they'll be enabled if the screen doesn't fill the width
            if (screen != null)
            {
                if (screen.IsOpaque)
                {
                    foreach (var blur in SingletonBehaviour<ScreenManager>.Instance.CameraBlurComponents)
                    {
                        if (blur != null)
                        {
                            blur.enabled = false; // disable the components so we know when to fade (afterwards)
                        }
                    }

                    SingletonBehaviour<ScreenManager>.Instance.UpdateAllScreenStates();
                }
            }
        }

        Info("AddToStack() OK! Stack is now:\n{0}", StackString());

        if (OnStackChanged != null)
        {
            OnStackChanged(ScreenStack);
        }
    }

    private void CheckSanity()
    {
        if (AlreadyDestroyed)
        {
            Error("ScreenManager [0x{0:X8}] being used after it's Destroyed", this.GetHashCode());
        }

        if (SingletonBehaviour<ScreenManager>.Instance != this)
        {
            Error("ScreenManager [0x{0:X8}] is not the singleton [0x{1:X8}]", this.GetHashCode(), SingletonBehaviour<ScreenManager>.Instance.GetHashCode());
        }
    }

    static public void RemoveScreen<TScreen>(bool destroy = true)
    {
        foreach (var screen in ScreenStack)
        {
            if (screen.GetType() == typeof(TScreen))
            {
                RemoveScreen(screen, destroy);
                return;
            }
        }
        Warn("Didn't find a {0} to remove", typeof(TScreen).Name);
    }

    static public void RemoveScreen(UIScreen screenToRemove, bool destroy = true)
    {
        if (screenToRemove == null)
        {
            Error("RemoveScreen(null, destroy: {0}) : can not remove NULL screen", destroy);
            return;
        }

        // be in the void with no reference for later calls on this class
        if (SingletonBehaviour<ScreenManager>.Instance == null)
        {
            Info("Instance is null?!");
            return;
        }

        Info("RemoveScreen({0}, destroy: {1})", screenToRemove, destroy);

        SingletonBehaviour<ScreenManager>.Instance.CheckSanity();
        if (ScreenStack != null)
        {
            // there was a strange case where the screen was never added to the system, so this is just a logger for now. may be fairly common since some UI screens have no info messages if nothing goes wrong.
            if (ScreenStack.Exists(screenOnStack => screenOnStack == screenToRemove) == false)
            {
                Info("The screen to remove:[{0}:0x{1:X8}] isn't in the stack (will destroy anyway):\n{2}", screenToRemove.GetType(), screenToRemove.GetHashCode(), StackString());
            }

            SingletonBehaviour<ScreenManager>.Instance.RemoveScreenFromStack(screenToRemove, destroy);
        }
        else
        {
            Info("WAT. Can't remove screen because the stack is null; destroying screen if requested!");
            screenToRemove.StopCoroutineLoops();
            if (destroy)
            {
                Destroy(screenToRemove.gameObject);
            }
        }
    }

    void RemoveScreenFromStack(UIScreen screenToRemove, bool destroy)
    {
        CheckSanity();
        // attempt to remove the matching UIScreen from the ScreenStack
        int index = ScreenStack.FindIndex(screenInStack => screenInStack == screenToRemove);
        if (index != -1)
        {
            UIScreen nextScreenOnStack = null;
            if (ScreenStack.Count > 1)
            {
                nextScreenOnStack = ScreenStack[ScreenStack.Count - 2];
            }

            // exit transitions are played on top of screen contents - basically, the screen manager camera fading without a screen (or bringing down a new screen, when it's enabled, eg over other UI or gameplay)
            // pushed onto top of another screen (to hide it before an out transition starts playing)
            if ((index + 1) == ScreenStack.Count)
            {
                // call OnPop
                ScreenStack[index].Focused(false);

                // call OnPush (currently always the case)
                    if (nextScreenOnStack != null) 
                        nextScreenOnStack.Focused(true);

                PopScreenTransitions(screenToRemove, nextScreenOnStack, destroy);
            }
            // destroyed immediately (with whatever nastiness is about to happen to objects within - cleanup can be serious work - eg OnDisable doesn't/shouldn't play here)
            else if (destroy)
            {
                bool isInTransition = (screenToRemove.TransitionState == UIScreen.eTransitionState.TransitioningIn || screenToRemove.TransitionState == UIScreen.eTransitionState.TransitioningOut);
                if (isInTransition)
                {
                    if (destroy)
                    {
                        Info("{0} WILL be destroyed after the transition is complete", screenToRemove.gameObject.name.Quote());
                        screenToRemove.DestroyAfterTransition = true;
                        ScreensToRemoveAfterTransition.Add(screenToRemove);
                    }
                }
                else
                {
                    Destroy(screenToRemove.gameObject);
                }

            }
        }
        else
        {
            Info("Can't remove screen {0} from the stack as it's NOT in the stack:\n{1}", screenToRemove.ToString().Quote(), StackString());
        }

        // remove screen from main stack
        CheckSanity();
        index = ScreenStack.FindIndex(screenInStack => screenInStack == screenToRemove);
        if (index != -1)
        {
            ScreenStack.RemoveAt(index);
            Info("Removal OK! Stack is now:\n{0}", StackString());
            if (OnStackChanged != null)
            {
                OnStackChanged(ScreenStack);
            }
        }
        else
        {
            Info("Can't remove screen {0} from the stack as it's NOT in the stack:\n{1}", screenToRemove.ToString().Quote(), StackString());
        }

        UpdateAllScreenStates();
    }

    static public void RemoveAllScreens()
    {
        foreach (var screen in ScreenStack)
        {
            screen.TransitionType = UIScreen.eTransitionType.None;
        }

        while (ScreenCount > 0)
        {
            if (TopScreen == null)
            {
                ScreenStack.RemoveAt(ScreenCount - 1);
            }
            else
            {
                RemoveScreen(TopScreen);
            }
        }

        Info("after RemoveAllScreens() stack is:\n{0}", StackString());
    }

    static public void RemoveAllButTopScreen()
    {
        while (ScreenCount > 1)
        {
            if (ScreenStack.First() == null)
            {
                ScreenStack.RemoveAt(0);
            }
            else
            {
                RemoveScreen(ScreenStack.First());
            }
        }

        Info("after RemoveAllButTopScreen() stack is:\n{0}", StackString());
    }

    static public T FindScreen<T>() where T : class
    {
        var screen = ScreenStack.Find(s => typeof(T) == s.GetType());
        return screen as T;
    }

    ///////////////////////////////////////
    // COMMON FUNCTIONS
    ///////////////////////////////////////

    static public ButtonGlow MakeAreaGlow(Component component)
    {
        if (component == null)
        {
            return null;
        }

        return MakeAreaGlow(component.gameObject);
    }

    static public ButtonGlow MakeAreaGlow(GameObject target)
    {
        if (target == null)
        {
            return null;
        }

        RectTransform area = target.transform as RectTransform;
        GameObject buttonGlowClone = Instantiate(SingletonBehaviour<ScreenManager>.Instance.StandardGlowPrefab);
        // because this glow must move with the mouse, we can't reparent it to move with the thing we're drawing in as we don't know which contained button the mouse is over :(
        buttonGlowClone.transform.SetParent(SingletonBehaviour<ScreenManager>.Instance.VFXCamera.transform, false);

        var result = buttonGlowClone.GetComponent<ButtonGlow>();
        SingletonBehaviour<ScreenManager>.Instance.StartCoroutine(SingletonBehaviour<ScreenManager>.Instance.InitialiseGlowAfterTransition(area, result));

        return result;
    }

    private IEnumerator<YieldInstruction> InitialiseGlowAfterTransition(RectTransform area, ButtonGlow glow)
    {
        for (; ; )
        {
            UIScreen.eTransitionState state = ((TopScreen != null) ? TopScreen.TransitionState : UIScreen.eTransitionState.TransitionInComplete);
            int screensToRemove = (ScreensToRemoveAfterTransition == null ? 0 : ScreensToRemoveAfterTransition.Count);

            bool keepOn = (state == UIScreen.eTransitionState.TransitioningIn || state == UIScreen.eTransitionState.TransitioningOut || screensToRemove != 0);
            if (keepOn == false)
            {
                break;
            }

            yield return null;
        }

        glow.MakeRectGlow(area);
    }

    // use instead of string.Join() as Unity craps out on values :(
    static public string StackString()
    {
        int stackDepth = ScreenStack.Count;
        if (stackDepth == 0)
        {
            return "EMPTY";
        }

        var pieces = new List<string>();
        for (int i = stackDepth - 1; i >= 0; i--)
        {
            var screen = ScreenStack[i];
            pieces.AddFormat("  {0}: {1} 0x{2:X8}", i, screen.GetType().FullName, screen.GetHashCode());
        }

        return pieces.Join("\n");
    }



    static public bool IsDialogVisible()
    {
        return (ScreenCount > 0 && TopScreen is DialogBox);
    }


    //----------
    // DebugPanel code
    //----------
    [DebugPanelManualGUI]
    private void RenderDebug()
    {
        DrawScreenStack();
        DrawHideGuiToggle();
    }

    private void DrawScreenStack()
    {
        var stackDepth = ScreenStack.Count;
        if (stackDepth == 0)
        {
            GUILayout.Label("Screen Stack is empty!");
            return;
        }

        GUILayout.Label("Screen Stack has {0}:".Args(stackDepth.Item("entry")));
        for (var i = (stackDepth - 1); i >= 0; i--)
        {
            using(new GuiHorizontal())
            {
                GUILayout.Space(30);
                GUILayout.Label("{0}: {1}".Args(i, ScreenStack[i].name));
            }
        }
    }

    private bool HideUI = false;
    private ServerTimeDebug ServerTime;

    private void DrawHideGuiToggle()
    {
        var hideUi = GUILayout.Toggle(HideUI, "Hide UI");
        if (hideUi != HideUI)
        {
            HideUI = hideUi;

            var newAlpha = (HideUI ? 0f : 1f);

            // top screen
            if (TopScreen != null)
            {
                var topScreenMainCanvasGroup = TopScreen.GetComponentInChildren<CanvasGroup>();
                if (topScreenMainCanvasGroup != null)
                {
                    topScreenMainCanvasGroup.alpha = newAlpha;
                }
            }

            // MOTD & screen banners
            if (NavbarManager.Instance != null)
            {
                var bannersCanvasGroup = NavbarManager.Instance.GetComponentInChildren<CanvasGroup>();
                if (bannersCanvasGroup != null)
                {
                    bannersCanvasGroup.alpha = newAlpha;
                }
            }

            // news ticker
            if (NewsTickerManager.Instance != null)
            {
                var tickerCanvasGroup = NewsTickerManager.Instance.GetComponentInChildren<CanvasGroup>();
                if (tickerCanvasGroup != null)
                {
                    tickerCanvasGroup.alpha = newAlpha;
                }
            }

            // global UI
            if (UI.Instance != null)
            {
                var uiCanvas = UI.Instance.GetComponentInChildren<Canvas>();
                if (uiCanvas != null)
                {
                    uiCanvas.enabled = (!HideUI);
                }
            }
        }
    }

    static private void Info(string format, params object[] args)
    {
#if DEBUG_SCREENMANAGER_VERBOSE_OFF
        Debug.Log(LogTopic, format, args);
#endif
    }

    static private void Info(UnityEngine.Object context, string format, params object[] args)
    {
#if DEBUG_SCREENMANAGER_VERBOSE_OFF
        Debug.Log(LogTopic, context, format, args);
#endif
    }

    static private void Warn(string format, params object[] args)
    {
        Debug.LogWarning(LogTopic, format, args);
    }
    static private void Warn(UnityEngine.Object context, string format, params object[] args)
    {
        Debug.LogWarning(LogTopic, context, format, args);
    }

    static private void Error(string format, params object[] args)
    {
        Debug.LogError(LogTopic, format, args);
    }
    static private void Error(UnityEngine.Object context, string format, params object[] args)
    {
        Debug.LogError(LogTopic, context, format, args);
    }
}
