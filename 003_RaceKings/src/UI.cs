/*
 * Holds the race HUD as a singleton, and other code reaches its drift, race info, pedal and
 * traffic-light widgets through UI.Instance. Load creates it from the UI resource prefab, keeps it
 * across scene loads and publishes the instance. Unload destroys it and clears the reference, and
 * OnLoad adopts this object only if no instance is set yet. Awake prepares the event system, a
 * private vignette material and the canvas camera; after that, SetVignette tunes the shader and
 * Enable shows or hides the HUD.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[DebuggableClass(DebugPanelFlags.None)]
public class UI : LoadableBehaviour
{
    [DebugPanelClassInstance]
    public static UI Instance { get; private set; }

    public UIDriftPercentage DriftPercentage;
    public UIRaceInfo RaceInfo;
    public OpponentMarker OpponentMarker;
    public UIDebugInfo DebugInfo;
    public Image Vignette;
    public UIReactionTimes ReactionTimes;

    public Image Brake;
    public Image BrakeHit;
    public Image Accelerator;
    public Image AcceleratorHit;
    public Animator TrafficLightsAnimator;

    public BannerMessages BannerMessages;

    private Material vignetteMaterial;
    private int DriftDialVariant;
    private int DriftNeedleVariant;

    public static void Load()
    {
        // Instantiate runs the prefab's Awake before Instance is assigned below, so Awake cannot
        // rely on UI.Instance.
        GameObject uiPrefab = Instantiate(Resources.Load("UI")) as GameObject;
        DontDestroyOnLoad(uiPrefab);
        uiPrefab.name = "UI";
        UI ui = uiPrefab.GetComponent<UI>();

        Instance = ui;
    }

    public static void Unload()
    {
        if (Instance != null)
        {
            Destroy(Instance.gameObject);
            Instance = null;
        }
    }

    protected override void OnLoad()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void Awake()
    {
        // UI input needs an EventSystem in the scene. One is made from the EventSystem resource
        // only when none exists, so duplicates are not created.
        UnityEngine.Object eventSystem = FindObjectOfType(typeof(EventSystem));
		if (eventSystem == null)
		{
			eventSystem = Instantiate(Resources.Load("EventSystem")) as GameObject;
			eventSystem.name = "EventSystem";
		}

        // Copying the material means SetVignette changes only this HUD and not the shared material
        // asset.
        vignetteMaterial = new Material(Vignette.material);
        Vignette.material = vignetteMaterial;

        Canvas canvas = gameObject.GetComponentInChildren<Canvas>();
        // The prefab's own camera is switched off, and the canvas renders through the screen
        // manager camera instead.
        canvas.worldCamera.gameObject.SetActive(false);
        canvas.worldCamera = ScreenManager.ScreenManagerCamera;
    }

    public void Enable(bool enable)
    {
        // The pedal and traffic-light objects are toggled as well, so they match the HUD even if
        // they had been set inactive on their own.
        gameObject.SetActive(enable);
        Brake.gameObject.SetActive(enable);
        BrakeHit.gameObject.SetActive(enable);
        Accelerator.gameObject.SetActive(enable);
        AcceleratorHit.gameObject.SetActive(enable);
        TrafficLightsAnimator.gameObject.SetActive(enable);
    }

    /// <summary>
    /// Each argument goes straight to the matching shader property on the material used for
    /// rendering; the defaults give the standard look.
    /// </summary>
    public void SetVignette(Color foreground, float scale = 1.63f, float power = 1.54f, float centreX = 0f, float centreY = 0.1f, float radiusX = 1f, float radiusY = 1f)
    {
        Vignette.materialForRendering.SetFloat("_Scale", scale);
        Vignette.materialForRendering.SetFloat("_Power", power);
        Vignette.materialForRendering.SetColor("_Foreground", foreground);
        Vignette.materialForRendering.SetFloat("_CentreX", centreX);
        Vignette.materialForRendering.SetFloat("_CentreY", centreY);
        Vignette.materialForRendering.SetFloat("_RadiusX", radiusX);
        Vignette.materialForRendering.SetFloat("_RadiusY", radiusY);
    }

    [DebugPanelManualGUI]
    void RenderDebugMenu()
    {
        DebugInfo.gameObject.SetActive(GUILayout.Toggle(DebugInfo.gameObject.activeSelf, "Show Debug Info"));
        RaceInfo.Speedo.gameObject.SetActive(GUILayout.Toggle(RaceInfo.Speedo.gameObject.activeSelf, "Show Speedo"));
    }
}
