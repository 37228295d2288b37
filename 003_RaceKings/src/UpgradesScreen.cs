/*
 * Runs the car upgrade screen. The player picks one of four upgrade types, buys its next level
 * with cash, waits for the part to be delivered or pays gold to skip the wait, and then fits it.
 * Once every applicable type is maxed, the player can apply a pro pack or a tuning pack. Every
 * purchase, delivery, fit, pack and restore is sent as a GameSparks LogEventRequest, and its
 * response updates the player profile; UpdateScreen then redraws the stats, progress bars, ribbons
 * and the single visible button panel. The selected UpgradeType is shared state read by most
 * refreshes, cost lookups and requests, so the selection handlers set it before anything else.
 * Each frame, Update polls the session, the delivery countdown, the notification icons and a
 * camera tween toward a per-type pose, while coroutines compute lap times that feed the edge boost
 * text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
 
/// <summary>
/// Derives from UIScreen and overrides its Awake, Start, Update, OnDestroy, SetActive and
/// back-button hooks. The animator that receives the VFX triggers is not declared here, so it comes
/// from the base class.
/// </summary>
[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class UpgradesScreen : UIScreen
{
  /// <summary>
  /// Duration, in seconds, of each highlight cross-fade when the selected upgrade type changes.
  /// </summary>
  private const float FadeTime = 0.1f;
 
  /// <summary>
  /// Sets the length of NextUpgradeTimes. UpdateEdgeBoostTextCoroutine casts the indices 0 to 3 to
  /// eUpgradeType, and other code indexes the array with (int)UpgradeType, so each of the four
  /// types must map to one of those indices.
  /// </summary>
  private const int NumUpgrades = 4;
 
  /// <summary>
  /// The topic passed to Debug.LogWarning and Debug.LogError by Warn and Error at the bottom of the
  /// class.
  /// </summary>
  private const Topic LogTopic = Topic.UpgradesScreen;
 
  // We have one of these for each upgrade type.
  [SerializeField] private UpgradeScreenCameraPose BrakesCameraPose;
  [SerializeField] private UpgradeScreenCameraPose WeightCameraPose;
  [SerializeField] private UpgradeScreenCameraPose HandlingCameraPose;
  [SerializeField] private UpgradeScreenCameraPose PowerCameraPose;
  /// <summary>
  /// Used both when the pack button is pressed and when UpdateMaxedOutAllUpgradesMode first detects
  /// that every applicable upgrade is maxed.
  /// </summary>
  [SerializeField] private UpgradeScreenCameraPose ProPackCameraPose;
 
  [SerializeField] private CanvasGroup BrakesHighlight;
  [SerializeField] private CanvasGroup WeightHighlight;
  [SerializeField] private CanvasGroup HandlingHighlight;
  [SerializeField] private CanvasGroup PowerHighlight;
  /// <summary>
  /// A plain GameObject, not a CanvasGroup, so it is switched on and off rather than faded.
  /// UpdateButtonsStages turns it on only in the maxed state with pack 0 or 1.
  /// </summary>
  [SerializeField] private GameObject ProPackHighlight;
  [SerializeField] private Image ProPackIcon;
  [SerializeField] private Text ProPackNumberText;
 
  /// <summary>
  /// Dimmed to AlphaDisabledGroup when a tuning pack removes a type: pack 3 dims handling, and pack
  /// 2 dims power.
  /// </summary>
  [SerializeField] private CanvasGroup HandlingGroup;
  [SerializeField] private CanvasGroup PowerGroup;
 
  /// <summary>
  /// Alpha written to HandlingGroup or PowerGroup when the fitted pack rules that upgrade type out.
  /// </summary>
  [SerializeField] private float AlphaDisabledGroup;
 
  [SerializeField] private Image BrakesBar;
  [SerializeField] private Image WeightBar;
  [SerializeField] private Image HandlingBar;
  [SerializeField] private Image PowerBar;
  [SerializeField] private Text StageText;
  [SerializeField] private Text EdgeText;
  [SerializeField] private Text ProPacksAvailableText;
  [SerializeField] private Text FitPackText;
  [SerializeField] private UpgradesScreenSecondaryStats SecondaryStatsInfo;
  [SerializeField] private UpgradesScreenProgressBar MainProgressBar;
  [SerializeField] private UpgradesScreenProgressBar MiniBrakesProgressBar;
  [SerializeField] private UpgradesScreenProgressBar MiniWeightProgressBar;
  [SerializeField] private UpgradesScreenProgressBar MiniHandlingProgressBar;
  [SerializeField] private UpgradesScreenProgressBar MiniPowerProgressBar;
 
  [SerializeField] private Image BrakesNotification;
  [SerializeField] private Image WeightNotification;
  [SerializeField] private Image HandlingNotification;
  [SerializeField] private Image PowerNotification;
 
  /// <summary>
  /// Number keys 1 to 4 mirror the four type buttons, in the same order as the UI_ handlers.
  /// </summary>
  [KeyboardShortcut(KeyCode.Alpha1)] [SerializeField] private Button BrakesButton;
  [KeyboardShortcut(KeyCode.Alpha2)] [SerializeField] private Button WeightButton;
  [KeyboardShortcut(KeyCode.Alpha3)] [SerializeField] private Button HandlingButton;
  [KeyboardShortcut(KeyCode.Alpha4)] [SerializeField] private Button PowerButton;
 
  [SerializeField] private Image BrakesDeliveryIcon;
  [SerializeField] private Image WeightDeliveryIcon;
  [SerializeField] private Image HandlingDeliveryIcon;
  [SerializeField] private Image PowerDeliveryIcon;
 
  [SerializeField] private GameObject P1Ribbon;
  [SerializeField] private GameObject P2Ribbon;
  [SerializeField] private Text P2Text;
 
  [SerializeField] private GameObject ProPackOverlay;
  [SerializeField] private GameObject TuningPackOverlay;
  [SerializeField] private Button PurchaseProPackButton;
  [SerializeField] private Button PurchasePowerPackButton;
  [SerializeField] private Button PurchaseHandlingPackButton;
 
  [SerializeField] private Text ApplyProPackButtonText;
  [SerializeField] private CurrencyLozenge ApplyProPackCurrencyLozenge;
 
  [SerializeField] private Text ApplyPowerTuningPackButtonText;
  [SerializeField] private CurrencyLozenge ApplyHandlingTuningPackCurrencyLozenge;
 
  [SerializeField] private Text ApplyHandlingTuningPackButtonText;
  [SerializeField] private CurrencyLozenge ApplyPowerTuningPackCurrencyLozenge;
 
  [SerializeField] private Text NextStage;
  [SerializeField] private GameObject NextStageArrow;
 
  [SerializeField] private GameObject ButtonsUpgrade;
 
  [SerializeField] private GameObject CarFullyUpgraded;
 
  /// <summary>
  /// Return is bound to BuyUpgradeButton, DeliverNowButton and FitButton. ChangeVisibleNavPanel
  /// shows only one of their panels at a time, so normally only one of them is on screen.
  /// </summary>
  [KeyboardShortcut(KeyCode.Return)] [SerializeField] private Button BuyUpgradeButton;
  [SerializeField] private Text BuyUpgradeText;
  [SerializeField] private CurrencyLozenge BuyUpgradeCurrencyLozenge;
  [SerializeField] private Text EdgeBoostText;
  [SerializeField] private RectTransform EdgeHighlight;
 
  [SerializeField] private Button WatchVideoButton;
  [SerializeField] private Text WatchVideoText;
  [SerializeField] private GameObject WatchVideoTimeBonusLozenge;
  [SerializeField] private Text WatchVideoTimeBonusText;
 
  [SerializeField] private GameObject ButtonsDeliver;
 
  [SerializeField] private Text DeliverTimerButtonText;
 
  [KeyboardShortcut(KeyCode.Return)] [SerializeField] private Button DeliverNowButton;
  [SerializeField] private Text DeliverNowText;
  [SerializeField] private CurrencyLozenge DeliverNowCurrencyLozenge;
 
  [SerializeField] private GameObject ButtonsOtherDeliveryInProgress;
 
  [SerializeField] private Text DeliveryInProgressText;
  [SerializeField] private Button DeliveryInProgressButton;
  [SerializeField] private Text DeliveryInProgressButtonText;
  [SerializeField] private Text DeliveryInProgressTimerText;
  [SerializeField] private CurrencyLozenge DeliveryInProgressCurrencyLozenge;
 
  [SerializeField] private GameObject ButtonsFit;
 
  [KeyboardShortcut(KeyCode.Return)] [SerializeField] private Button FitButton;
 
  [SerializeField] private GameObject ProPackApply;
  [SerializeField] private Button RestoreCarButton;
 
  [SerializeField] private GameObject NewPipVFX;
  [SerializeField] private GameObject NewPipVFXLarge;
  [SerializeField] private ArrayAnimation ArrayAnimation;
  [SerializeField] private ParticleSystem BodyParticles;
  [SerializeField] private ParticleSystem WheelParticles;
 
  /// <summary>
  /// Index into CarVisuals.WheelMeshes. StartCameraPose uses this wheel's world position as the
  /// base of the target for wheel-targeted poses, which is the brakes pose.
  /// </summary>
  [SerializeField] private int CameraWheelIndex = 1;
  /// <summary>
  /// Seconds for a full camera tween. GetCameraDelta also caps each frame's step at 1/30, so a
  /// tween always takes at least 30 frames.
  /// </summary>
  [SerializeField] private float CameraTweenDuration = 0.5f;
  /// <summary>
  /// Exponent applied to the tween time before easing. For example, 0.5 turns a tween time of 0.25
  /// into 0.5, which front-loads the motion.
  /// </summary>
  [SerializeField] private float CameraTweenPower = 0.5f;
 
  /// <summary>
  /// Static because the debug panel methods are static. Any ForceChange sets it, and
  /// RenderDebugPanel sends one server command at the end of a draw and then clears it.
  /// </summary>
  private static bool SendCommand = false;
 
  /// <summary>
  /// Lets the static SendCommandToServer response ask this instance to redraw. Update consumes it
  /// on the next frame by calling UpdateScreen and resetting it.
  /// </summary>
  public static bool ForceUpdateScreen = false;
 
  /// <summary>
  /// Component added in Awake and passed to each CarEvaluationRules. Calls written as
  /// CarUpgrades.GetNumStages resolve to a static member of the type with the same name.
  /// </summary>
  private CarUpgrades CarUpgrades;
  /// <summary>
  /// Created lazily in UpdateSecondaryParameters and then updated in place. evaluation holds the
  /// car as it is now. nextLevelEvaluation is reused for whichever comparison status that method
  /// needs: the next level, a pro pack, or each tuning pack in turn.
  /// </summary>
  private CarEvaluationRules evaluation;
  private CarEvaluationRules nextLevelEvaluation;
 
  /// <summary>
  /// Endpoints of the current camera tween. UpgradeScreenCameraPose is a struct (GetCameraPose
  /// fills an unassigned local field by field), so these hold copies, and editing ToCameraPose
  /// never changes the serialized pose fields.
  /// </summary>
  private UpgradeScreenCameraPose FromCameraPose;
  private UpgradeScreenCameraPose ToCameraPose;
  /// <summary>
  /// Hub camera defaults captured in SetupCamera. ResetCameraPose tweens back to them when the
  /// screen is hidden.
  /// </summary>
  private Vector3 InitialCameraPos;
  private Vector3 InitialCameraTarget;
 
  /// <summary>
  /// The selected upgrade type. It holds the enum's default value until GoTo or a UI_ handler sets
  /// it, and cost lookups, deliveries, fits and edge calculations all read it.
  /// </summary>
  private eUpgradeType UpgradeType;
  /// <summary>
  /// The in-progress delivery type seen on the previous frame, or null. UpdateDeliveryTimer
  /// compares it with the current value to detect the moment a delivery finishes.
  /// </summary>
  private eUpgradeType? LastKnownDelivery;
 
  // Edge Boost system...
  private float CurrentUpgradeTime = 0f;
  /// <summary>
  /// Predicted lap time for each type after one more level, indexed by (int)eUpgradeType. An entry
  /// of 0 means not yet computed or not upgradable. The array is null while the screen is inactive
  /// and is recreated by ResetUpgradeTimes.
  /// </summary>
  private float[] NextUpgradeTimes = null;
 
  /// <summary>
  /// Found in SetupCamera once the player car has loaded. The hub camera is disabled while this
  /// screen steers MainCamera and is re-enabled in SetupScreen(false).
  /// </summary>
  private HubCamera  HubCamera;
  private Camera  MainCamera;
  /// <summary>
  /// The world point the camera orbits. UpdateCameraPose places the camera at this point minus its
  /// forward vector times the distance.
  /// </summary>
  private Vector3 CameraTarget;
 
  private CarPhysics CarPhysics;
  private CarVisuals CarVisuals;
  /// <summary>
  /// Tween progress from 0 to 1. StartCameraPose resets it to 0, and GetCameraDelta clamps it at 1,
  /// where it stays until the next pose starts.
  /// </summary>
  private float CameraTweenTime;
  /// <summary>
  /// Yaw of the car when it was found. It is added to each destination pose so poses are expressed
  /// relative to the car's heading.
  /// </summary>
  private float CarRotation;
 
  /// <summary>
  /// All three are filled together only when SetupScreenCoroutine's cost request succeeds. While
  /// any of them is null, the cost helpers return -1 and HasUpgradeCosts is false, which keeps the
  /// buy button disabled.
  /// </summary>
  private UpgradeDeliveryGlobalCosts UpgradeDeliveryGlobalCosts;
  private UpgradeDeliveryCosts UpgradeDeliveryCosts;
  private UpgradeCosts UpgradeCosts;
 
  /// <summary>
  /// Set after the opening animation in StartScreenCoroutine. From then on, the end of a camera
  /// tween triggers an edge boost calculation if the predicted times are missing.
  /// </summary>
  private bool UpdateEdgeBoostAfterCamera;
  /// <summary>
  /// Guard so that only one UpdateEdgeBoostTextCoroutine runs at a time. A call made while one is
  /// running returns immediately and is not queued.
  /// </summary>
  private bool UpdateEdgeBoostInProgress;
 
  /// <summary>
  /// True while UpdateCoroutine runs. Update checks it so only one session poll is in flight at a
  /// time.
  /// </summary>
  private bool InUpdateCoroutine;
 
  /// <summary>
  /// Non-null while a fit and its animations run. OnBackButtonPressed refuses to leave the screen
  /// until FitUpgradesThenPlayAnimationsAndUpdateScreen clears it.
  /// </summary>
  private Coroutine UpgradeFitCoroutine;
  /// <summary>
  /// True while the fit animation moves the car. UpdateCoroutine waits for it to clear before
  /// polling the session.
  /// </summary>
  private bool InPizazzCoroutine;
 
  /// <summary>
  /// The first incentivised video ad in the store location "Upgrades" that has a reward, or null.
  /// Null makes the video button show the unavailable text.
  /// </summary>
  private StoreManager.StoreItem UpgradeExpediteVideoItem = null;
 
  /// <summary>
  /// Set while a buy, deliver or fit request is outstanding. UpdateButtonsStages reads it so a
  /// refresh does not re-enable the buy button or redraw the deliver panel mid-request.
  /// </summary>
  private bool ServerRequestProcessing = false;
  /// <summary>
  /// Remembers whether maxed-out mode is applied, so the camera move and button disabling happen
  /// once on entry and are undone once on exit.
  /// </summary>
  private bool IsMaxedOutUpgradesModeSet = false;
 
  /// <summary>
  /// Tutorial progress flags. DoFtue sets DoingFtue so the tutorial is not started twice, and the
  /// workers and the fit response set the other three, which the tutorial's completion tests read.
  /// </summary>
  private bool DoingFtue = false;
  private bool UpgradeBought = false;
  private bool UpgradeDelivered = false;
  private bool UpgradeFitted = false;
 
  /// <summary>
  /// When not the default value, this is the UTC time at which Update re-enables the watch video
  /// button after an advert rate limit.
  /// </summary>
  private DateTime EnableWatchVideoButtonAt = default(DateTime);
 
  /// <summary>
  /// Name of the last step reached in UpdateButtonsStages. UpdateButtons logs it if the method
  /// exits without finishing.
  /// </summary>
  private string UpdateButtonsStage = null;
 
  protected override void Awake()
  {
    base.Awake();
 
    // The component is added at runtime rather than serialized; UpdateSecondaryParameters later
    // hands it to each CarEvaluationRules.
    CarUpgrades = gameObject.AddComponent<CarUpgrades>();
 
    P1Ribbon.SetActive(false);
    P2Ribbon.SetActive(false);
 
    int stage;
    int level;
    // Runs before any selection, so this reads the stage and level of the enum's default upgrade
    // type.
    CurrentCarUpgradeStageAndLevel(out stage, out level);
 
    BuyUpgradeText.text = Language.Format("TEXT_UPGRADES_SCREEN_UPGRADE", GetLocalisedUpgradeTypeString(UpgradeType), stage, level);
    DeliverNowText.text = Language.Get("TEXT_UPGRADES_SCREEN_DELIVER_NOW");
 
    // Find upgrade video ad
    var items = StoreManager.Get.FindStoreLocationItems("Upgrades");
    if (items != null)
    {
      foreach (var item in items)
      {
        if (item.m_purchaseType == StoreManager.StoreItemType.IncentivisedVideoAd)
        {
          string sRewardCurrency;
          int nRewardQuantity;
          if (StoreManager.Get.GetItemReward(item, out sRewardCurrency, out nRewardQuantity))
          {
            UpgradeExpediteVideoItem = item;
            SelreMex.IncentivePerformed += OnIncentivePerformed;
          }
          // Stops at the first IncentivisedVideoAd item even when GetItemReward fails. In that
          // case UpgradeExpediteVideoItem stays null and no handler is registered.
          break;
        }
      }
    }
 
    // Sets the restore button's visibility before the first full UpdateScreen runs.
    UpdateRestoreCarButton();
  }
 
  protected override void Start()
  {
    base.Start();
    // On the first show, setup runs through StartScreenCoroutine, which adds the opening animation
    // and the first edge calculation after the common setup.
    StartCoroutine(StartScreenCoroutine());
  }
 
  private IEnumerator StartScreenCoroutine()
  {
    // Waits for the cost request as well as the local setup, so the buttons already have prices
    // before the animation starts.
    yield return SetupScreenCoroutine(true);
 
    // From now on, the end of each camera tween may trigger an edge calculation (see
    // UpdateCameraPose).
    UpdateEdgeBoostAfterCamera = true;
 
    ArrayAnimation.Trigger();
 
    animator.SetTrigger("Navigation");
 
    // Holds the edge boost calculation back until the array animation has finished playing.
    yield return new WaitForSeconds(ArrayAnimation.TotalAnimationLength);
 
    yield return UpdateEdgeBoostTextCoroutine(UpgradeType);
  }
 
  protected override void OnDestroy()
  {
    base.OnDestroy();
    // Runs the inactive branch of SetupScreen so the camera returns to the hub pose and the hub
    // camera is re-enabled.
    SetupScreen(false);
    // Unsubscribes unconditionally; removing a handler that was never added does nothing in C#.
    SelreMex.IncentivePerformed -= OnIncentivePerformed;
  }
 
  protected override void Update()
  {
    base.Update();
 
    // Retried every frame until the player car finishes loading; after that it does nothing
    // because both references are set.
    SetVisualCarReferencesAndTransitionCamera();
    // Starts a new session poll each frame once the previous one has ended, so polls never
    // overlap.
    if (!InUpdateCoroutine)
    {
      StartCoroutine(UpdateCoroutine());
    }
 
    // Shows "..." until SessionManager is valid, and writes the text only when it changes.
    string currentEdgeText = SessionManager.IsValid() ? SessionManager.SessionEdgeText() : "...";
    if (currentEdgeText != EdgeText.text)
    {
      EdgeText.text = currentEdgeText;
    }
 
    UpdateDeliveryTimer();
 
    UpdateNotificationIcons();
 
    // Set by the debug server command's response, which is static and cannot call UpdateScreen
    // itself.
    if (ForceUpdateScreen)
    {
      UpdateScreen();
      ForceUpdateScreen = false;
    }
 
    // Steps the tween every frame even after it finishes; at t = 1 this simply holds the camera at
    // the destination pose.
    UpdateCameraPose();
 
    // A default DateTime means no re-enable is pending. Once the time passes, the button is
    // enabled and the marker is cleared.
    if (EnableWatchVideoButtonAt != default(DateTime) &&
        DateTime.UtcNow >= EnableWatchVideoButtonAt)
    {
      WatchVideoButton.interactable = true;
      EnableWatchVideoButtonAt = default(DateTime);
    }
  }
 
  private IEnumerator UpdateCoroutine()
  {
    // Only logs; Update already checks the flag before starting this coroutine, so this catches
    // other callers.
    if (InUpdateCoroutine)
    {
      Error("Trying to start UpdateCoroutine() re-entrantly");
    }
 
    InUpdateCoroutine = true;
 
    var changed = new WrappedValue<bool>();
 
    // Waits for the fit animation to finish before asking SessionManager to update.
    while (InPizazzCoroutine)
    {
      yield return null;
    }
 
    // UpdateSession may return null, meaning there is nothing to wait for. changed tells whether
    // the session data moved.
    var coroutine = SessionManager.Instance.UpdateSession(changed);
    if (coroutine != null)
    {
      yield return CoroutineHelper.StartCoroutine(coroutine);
    }
 
    // On a session change, clears the predicted times, redraws, seeds CurrentUpgradeTime from
    // EdgePerfectRating, and then recomputes the times and the edge text.
    if (changed)
    {
      ResetUpgradeTimes();
      UpdateScreen();
      CurrentUpgradeTime = SessionManager.Instance.EdgePerfectRating;
      // Zero doubles as "not computed" throughout the edge code, so a zero rating is logged as an
      // error.
      if (CurrentUpgradeTime == 0f)
      {
        Error("Eh? SessionManager doesn't seem to have calculated a current upgrade time?!");
      }
      else
      {
        Info("Using SessionManager time: {0} for CurrentUpgradeTime", CurrentUpgradeTime);
      }
 
      yield return UpdateEdgeBoostTextCoroutine(UpgradeType);
    }
 
    InUpdateCoroutine = false;
 
    yield break;
  }
 
  public override void SetActive(bool active)
  {
    base.SetActive(active);
 
    // Runs the local setup immediately and, when active, then fetches costs and refreshes the
    // buttons once they arrive.
    StartCoroutine(SetupScreenCoroutine(active));
  }
 
  public override void OnBackButtonPressed()
  {
    // Back is ignored while a fit is running, so the fit coroutine and its animations run to the
    // end on this screen.
    if (UpgradeFitCoroutine == null)
    {
      base.OnBackButtonPressed();
    }
  }
 
  private IEnumerator CalculateCurrentUpgradeLapTimeCoroutine(LapCalculationResult result)
  {
    // Lap time for the car as it is now; UpdateEdgeBoostTextCoroutine compares it with the
    // predicted times in NextUpgradeTimes.
    return SessionManager.Instance.CalculateLapTimeCoroutine(result, CurrentCarUpgradeStatus());
  }
 
  /// <summary>
  /// Setup physics car and camera
  /// </summary>
  private void SetVisualCarReferencesAndTransitionCamera()
  {
    // Does nothing once both references are set, or while the player slot is still loading. On the
    // frame the car appears, it records the car's yaw for pose rotation, reads the hub camera
    // defaults, and disables the hub camera so this screen drives MainCamera.
    if (CarPhysics == null || CarVisuals == null)
    {
      if (!CarLoader.GetCarLoading(CarLoader.eSlot.Player))
      {
        GameObject playerCar = CarLoader.GetCar(CarLoader.eSlot.Player);
        if (playerCar != null)
        {
          this.CarPhysics = playerCar.GetComponent<CarPhysics>();
          this.CarVisuals = playerCar.GetComponent<CarVisuals>();
          this.CarRotation = CarPhysics.transform.eulerAngles.y;
          SetupCamera();
 
          HubCamera.Enable(false);
        }
      }
    }
  }
 
  private void SetupCamera()
  {
    HubCamera = FindObjectOfType<HubCamera>();
    MainCamera = HubCamera.Camera;
    CameraTarget = HubCamera.Target.transform.position;
 
    InitialCameraPos = HubCamera.DefaultCameraPos;
    InitialCameraTarget = HubCamera.Target.position;
  }
 
  /// <summary>
  /// Called when the screen is shown or hidden.
  /// </summary>
  private void SetupScreen(bool active)
  {
    // Showing unlocks the session, finds the car, resets the edge timing and highlights, and then
    // selects a type: maxed-out mode when every upgrade is maxed, otherwise the current delivery.
    // Hiding drops the car references, tweens the camera home, re-enables the hub camera, and
    // clears the timing state so nothing reads stale lap times.
    if (active)
    {
      SessionManager.Instance.Locked = false;
 
      SetVisualCarReferencesAndTransitionCamera();
 
      ResetUpgradeTimes();
      // Seeds the current time from the session's rating until UpdateEdgeBoostTextCoroutine
      // computes a fresh lap time.
      CurrentUpgradeTime = SessionManager.Instance.EdgePerfectRating;
      ResetUI();
 
      // Check after reset UI so the screen is setup correctly
      if (MaxedOutAllUpgrades())
      {
        UpdateMaxedOutAllUpgradesMode();
        UpdateScreen();
      }
      else
      {
        GoToCurrentDelivery();
      }
 
      // The tutorial starts only while its onboarding flag is unset, and DoingFtue stops a second
      // copy when the screen is shown again mid-tutorial.
      if (!ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.UpgradesScreenExplained) &&
          !DoingFtue)
      {
        StartCoroutine(DoFtue());
      }
    }
    else
    {
      CarPhysics = null;
      CarVisuals = null;
      CarRotation = 0f;
 
      ResetCameraPose();
 
      if (HubCamera != null)
      {
        HubCamera.Enable(true);
      }
 
      CurrentUpgradeTime = 0f;
      NextUpgradeTimes = null;
    }
  }
 
  private IEnumerator DoFtue()
  {
    DoingFtue = true;
 
    // Skips tutorial steps the player has already passed. A ready delivery counts as bought and
    // delivered; one still in progress counts as bought. The screen then jumps to that type.
    var deliveryReady = DeliveryReady();
    if (deliveryReady != null)
    {
      Ftue.Info("There's a delivery ready");
      UpgradeBought = true;
      UpgradeDelivered = true;
      GoTo(deliveryReady.Value);
    }
    else // is there a delivery in progress ?
    {
      var deliveryInProgress = DeliveryInProgress();
      if (deliveryInProgress != null)
      {
        Ftue.Info("There's a delivery in progress");
        UpgradeBought = true;
        GoTo(deliveryInProgress.Value);
      }
    }
 
    // Shows the choose tooltip on the buy button until BuyUpgradeWorker sets UpgradeBought after a
    // successful purchase.
    if (!UpgradeBought)
    {
      yield return Ftue.TooltipShowUntil("TEXT_FTUE_UPGRADES_CHOOSE",
                                         BuyUpgradeButton,
                                         Vector2.left * 200f,
                                         forceArrowPosition: 1,
                                         completionTest: () => UpgradeBought);
    }
 
    // The remaining steps run inside Ftue.BlankScreen through ShowTooltips, and DoingFtue is
    // cleared only after they return.
    yield return Ftue.BlankScreen(ShowTooltips);
 
    DoingFtue = false;
  }
 
  private IEnumerator ShowTooltips()
  {
    // UpgradeDelivered is set by DeliverUpgradeWorker on success, or by UpdateDeliveryTimer when a
    // running delivery disappears, so waiting out the timer also completes this step.
    if (!UpgradeDelivered)
    {
      yield return Ftue.TooltipBlockUntil("TEXT_FTUE_UPGRADES_DELIVER", DeliverNowButton, () => UpgradeDelivered);
    }
 
    // UpgradeFitted is set inside the fit request's response handler. The onboarding flag is
    // written only after that, so leaving earlier replays the tutorial next time.
    yield return Ftue.TooltipBlockUntil("TEXT_FTUE_UPGRADES_FIT", FitButton, Vector2.left * 200f, forceArrowPosition: 1, completionTest: () => UpgradeFitted);
 
    Ftue.SetFlag(eOnboardingFlag.UpgradesScreenExplained);
 
    yield return Ftue.TooltipBlock("TEXT_FTUE_UPGRADES_YOU_GOT_EDGE", EdgeHighlight);
  }
 
  private eUpgradeType? DeliveryInProgress()
  {
    // Returns the first type whose delivery is in progress, checked in the fixed order Braking,
    // Handling, Weight, Power, or null if none is.
    CarUpgradeStatusDeliveries statusDeliveries = CurrentCarUpgradeStatusDeliveries();
 
    foreach (eUpgradeType upgradeType in new[] { eUpgradeType.Braking, eUpgradeType.Handling, eUpgradeType.Weight, eUpgradeType.Power })
    {
      if (statusDeliveries.InProgress(upgradeType))
      {
        return upgradeType;
      }
    }
 
    return null;
  }
 
  private eUpgradeType? DeliveryReady()
  {
    // Same scan order as DeliveryInProgress, but looks for a delivery that has arrived and is
    // waiting to be fitted.
    CarUpgradeStatusDeliveries statusDeliveries = CurrentCarUpgradeStatusDeliveries();
 
    foreach (eUpgradeType upgradeType in new[] { eUpgradeType.Braking, eUpgradeType.Handling, eUpgradeType.Weight, eUpgradeType.Power })
    {
      if (statusDeliveries.Ready(upgradeType))
      {
        return upgradeType;
      }
    }
 
    return null;
  }
 
  private void SelectUpgrade(eUpgradeType type)
  {
    // Moves the small pip effect onto the next leading pip of the chosen type's mini bar; types
    // not listed leave it where it is.
    switch (type)
    {
      case eUpgradeType.Braking:
        NewPipVFX.transform.position = MiniBrakesProgressBar.GetNextLeadingPipPosition();
        break;
      case eUpgradeType.Handling:
        NewPipVFX.transform.position = MiniHandlingProgressBar.GetNextLeadingPipPosition();
        break;
      case eUpgradeType.Power:
        NewPipVFX.transform.position = MiniPowerProgressBar.GetNextLeadingPipPosition();
        break;
      case eUpgradeType.Weight:
        NewPipVFX.transform.position = MiniWeightProgressBar.GetNextLeadingPipPosition();
        break;
    }
  }
 
  private IEnumerator SetupScreenCoroutine(bool active)
  {
    // Runs the local setup first, so the selection and camera are in place while the cost request
    // is in flight.
    SetupScreen(active);
 
    if (active)
    {
      var status = new UpgradeCostManagerStatus();
      var car = CurrentCar();
      // Costs are requested per car variant and class. The three cost objects are replaced only on
      // success; otherwise the previous values, or null, remain.
      yield return SimpleSingleton<UpgradesCostManager>.Instance.GetUpgradeCarCostsRequestCoroutine(status, car.CarInstance.Item.CarVariantID, car.CarInstance.Item.ModelData.Class);
 
      if (status == eGenericStatus.Success)
      {
        UpgradeDeliveryGlobalCosts = status.UpgradeDeliveryGlobalCosts;
        UpgradeDeliveryCosts = status.UpgradeDeliveryCosts;
        UpgradeCosts = status.UpgradeCosts;
 
        UpdateButtons();
      }
    }
  }
 
  private void ResetUI()
  {
    // All four highlights are activated but made fully transparent, so a later selection can
    // cross-fade exactly one of them to 1.
    BrakesHighlight.gameObject.SetActive(true);
    WeightHighlight.gameObject.SetActive(true);
    HandlingHighlight.gameObject.SetActive(true);
    PowerHighlight.gameObject.SetActive(true);
 
    ProPackHighlight.SetActive(false);
    ProPackIcon.color = Color.white;
 
    BrakesHighlight.alpha = 0f;
    WeightHighlight.alpha = 0f;
    HandlingHighlight.alpha = 0f;
    PowerHighlight.alpha = 0f;
  }
 
  public void UI_BrakesPressed()
  {
    // The type must be set before UpdateScreen, because every part of the redraw reads
    // UpgradeType.
    UpgradeType = eUpgradeType.Braking;
 
    BrakesHighlight.CrossFadeAlpha(1f, FadeTime, false);
    WeightHighlight.CrossFadeAlpha(0f, FadeTime, false);
    HandlingHighlight.CrossFadeAlpha(0f, FadeTime, false);
    PowerHighlight.CrossFadeAlpha(0f, FadeTime, false);
 
    UpdateScreen();
 
    // Brakes is the only pose targeted at a wheel; its target offset is added to the position of
    // wheel CameraWheelIndex.
    StartCameraPose(BrakesCameraPose, wheelTarget: true);
  }
 
  public void UI_WeightPressed()
  {
    UpgradeType = eUpgradeType.Weight;
 
    BrakesHighlight.CrossFadeAlpha(0f, FadeTime, false);
    WeightHighlight.CrossFadeAlpha(1f, FadeTime, false);
    HandlingHighlight.CrossFadeAlpha(0f, FadeTime, false);
    PowerHighlight.CrossFadeAlpha(0f, FadeTime, false);
 
    UpdateScreen();
 
    StartCameraPose(WeightCameraPose, wheelTarget: false);
  }
 
  public void UI_HandlingPressed()
  {
    // With the power tuning pack (pack 3) fitted, handling cannot be selected, and the call
    // returns without changing the selection or the camera.
    CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
 
    if (carUpgradeStatus.PackFitted == 3)
    {
      return;
    }
 
    UpgradeType = eUpgradeType.Handling;
 
    BrakesHighlight.CrossFadeAlpha(0f, FadeTime, false);
    WeightHighlight.CrossFadeAlpha(0f, FadeTime, false);
    HandlingHighlight.CrossFadeAlpha(1f, FadeTime, false);
    PowerHighlight.CrossFadeAlpha(0f, FadeTime, false);
 
    UpdateScreen();
 
    StartCameraPose(HandlingCameraPose, wheelTarget: false);
  }
 
  public void UI_PowerPressed()
  {
    // With the handling tuning pack (pack 2) fitted, power cannot be selected, and the call
    // returns without changing anything.
    CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
 
    if (carUpgradeStatus.PackFitted == 2)
    {
      return;
    }
 
    UpgradeType = eUpgradeType.Power;
 
    BrakesHighlight.CrossFadeAlpha(0f, FadeTime, false);
    WeightHighlight.CrossFadeAlpha(0f, FadeTime, false);
    HandlingHighlight.CrossFadeAlpha(0f, FadeTime, false);
    PowerHighlight.CrossFadeAlpha(1f, FadeTime, false);
 
    UpdateScreen();
 
    StartCameraPose(PowerCameraPose, wheelTarget: false);
  }
 
  public void UI_PackPressed()
  {
    // Every paid or fitting action first passes WTELapsCheck, which shows its own dialog when it
    // refuses.
    if (!WTELapsCheck()) return;
 
    // Without a token for this class, or with any upgrade not yet maxed, the button only explains
    // the packs.
    if (ProPacksAvailable() == 0 ||
        !MaxedOutAllUpgrades())
    {
      ShowProPackExplanationDialog();
    }
    else
    {
      CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
 
      // Pack 0 offers the pro pack and pack 1 offers the choice of tuning packs. With pack 2 or 3
      // no purchase starts, but the camera still moves to the pack pose.
      if (carUpgradeStatus.PackFitted == 0)
      {
        StartCoroutine(ApplyProPackCoroutine());
      }
      else if (carUpgradeStatus.PackFitted == 1)
      {
        StartCoroutine(ApplyTuningPackCoroutine());
      }
 
      StartCameraPose(ProPackCameraPose, wheelTarget: false);
    }
  }
 
  private void ShowProPackExplanationDialog()
  {
    var car = CurrentCar();
    var carUpgradeStatus = CurrentCarUpgradeStatus();
 
    string carClass = car.CarInstance.Item.ModelData.Class;
    string manufacturer = Language.Get(car.CarInstance.Item.ModelData.ManufacturerName);
    string carClassWithProPack = CarPerformanceParams.ClassWithProPack(carClass);
 
    // Nothing to explain once a tuning pack is fitted. The strings above are built before this
    // check, so they need the active car.
    if (carUpgradeStatus.PackFitted == 3 ||
        carUpgradeStatus.PackFitted == 2)
    {
      return;
    }
 
    string title = carUpgradeStatus.PackFitted == 0
                   ? Language.Get("TEXT_UPGRADES_SCREEN_PRO_PACK_EXPLANATION_TITLE")
                   : Language.Get("TEXT_UPGRADES_SCREEN_TUNING_PACK_EXPLANATION_TITLE");
 
    // Pack 0 explains the pro pack, with separate text for class S cars that has no promoted class
    // argument. Pack 1 explains the tuning pack.
    string body = carUpgradeStatus.PackFitted == 0
                  ? carClass == CarPerformanceParams.CarClass.S.ToString()
                    ? Language.Format("TEXT_UPGRADES_SCREEN_PRO_PACK_EXPLANATION_CLASS_S_BODY", carClass, manufacturer)
                    : Language.Format("TEXT_UPGRADES_SCREEN_PRO_PACK_EXPLANATION_BODY", carClass, manufacturer, carClassWithProPack)
                  : Language.Format("TEXT_UPGRADES_SCREEN_TUNING_PACK_EXPLANATION_BODY", carClass, manufacturer);
 
    var dialogSettings = new DialogBoxSettings
                       {
                         DisableAutoTranslate = true,
                         Title = title,
                         Text = body,
                         OptionToTriggerOnBackButton = 0,
                         PrefabName = "DialogBox_Blank",
                         UntranslatedAnalyticsText = body
                       };
    dialogSettings.AddButton(Language.Get("TEXT_OK"));
    UIScreen.ShowDialogBox(dialogSettings);
  }
 
  private IEnumerator ApplyProPackCoroutine()
  {
    // CostForPack reads UpgradeCosts without a null check, so this must run after
    // SetupScreenCoroutine has stored the costs.
    int cost = CostForPack(1);
    Info("Pack cost: {0}", cost.ToString());
 
    bool? cancelChoice = null;
 
    var settings = new DialogBoxSettings
                   {
                     DisableAutoTranslate = true,
                     Title = Language.Get("TEXT_UPGRADES_SCREEN_PRO_PACK_OVERLAY_TITLE"),
                     Text = Language.Format("TEXT_UPGRADES_SCREEN_PRO_PACK_OVERLAY_MAIN"),
                     OptionToTriggerOnBackButton = 0,
                     PrefabName = "DialogBox_Blank",
                     UntranslatedAnalyticsText = "TEXT_UPGRADES_SCREEN_PRO_PACK_OVERLAY_MAIN"
                   };
    settings.AddButton("TEXT_CANCEL", () =>
                                      {
                                        AudioManager.PlaySfx(SFX.UI.Back);
                                        cancelChoice = true;
                                      });
    settings.AddButton("TEXT_PROPACK", cost, Currency.eType.Cash, () => cancelChoice = false);
 
    UIScreen.ShowDialogBox(settings);
 
    // The dialog's button callbacks set cancelChoice, and the coroutine polls once per frame until
    // one of them has been chosen.
    while (cancelChoice == null)
    {
      yield return null;
    }
 
    if (cancelChoice == true)
    {
      yield break;
    }
 
    // A client-side cash check before contacting the server; a shortfall offers the shop instead
    // of sending the request.
    if (ProfileManager.PlayerProfile.CurrentCash < cost)
    {
      ShowInsufficientFundsDialog();
      yield break;
    }
 
    var car = CurrentCar();
    var status = new GenericStatus();
    // Pack 1 is the pro pack. The request may re-ask the player and retry if the server quotes a
    // new price.
    yield return UpgradeCarPackCoroutine(status, car.CarInstance.Item.CarVariantID, car.CarInstance.CarID, 1, cost);
 
    if (status.Success)
    {
      AudioManager.PlaySfx(SFX.UI.Purchase);
      UpdateScreen();
      AnalyticsManager.OnPackFit();
    }
    else
    {
      AudioManager.PlaySfx(SFX.UI.Select);
    }
  }
 
  private IEnumerator ApplyTuningPackCoroutine()
  {
    // Pack 3 (power) and pack 2 (handling) share the tuning pack price in CostForPack, but each is
    // passed separately to its own button.
    int powerCost = CostForPack(3);
    int handlingCost = CostForPack(2);
    Info("Power Pack cost: {0}, Handling Pack cost: {1}", powerCost.ToString(), handlingCost.ToString());
 
    bool? cancelChoice = null;
    int choiceCost = 0;
    int upgradeChoice = 0;
 
    var settings = new DialogBoxSettings
                   {
                     DisableAutoTranslate = true,
                     Title = Language.Get("TEXT_UPGRADES_SCREEN_TUNING_PACK_OVERLAY_TITLE"),
                     Text = Language.Format("TEXT_UPGRADES_SCREEN_TUNING_PACK_OVERLAY_MAIN"),
                     OptionToTriggerOnBackButton = 0,
                     PrefabName = "DialogBox_Blank_3button_cornercross",
                     UntranslatedAnalyticsText = "TEXT_UPGRADES_SCREEN_TUNING_PACK_OVERLAY_MAIN"
                   };
    // Slot 0 of ButtonActions is set up before AddButton, and its listener counts as cancel. With
    // this corner-cross prefab it presumably handles the cross; the two AddButton calls add the
    // paid choices.
    settings.ButtonActions = new Button.ButtonClickedEvent[1];
    settings.ButtonActions[0] = new Button.ButtonClickedEvent();
    settings.ButtonActions[0].AddListener(() =>
                                          {
                                            AudioManager.PlaySfx(SFX.UI.Select);
                                            cancelChoice = true;
                                          });
    // Each choice records both the price and the pack number, so the cash check and the request
    // below use the pair the player picked.
    settings.AddButton("TEXT_UPGRADES_SCREEN_POWER", powerCost, Currency.eType.Cash, () =>
                                                                {
                                                                  cancelChoice = false;
                                                                  choiceCost = powerCost;
                                                                  upgradeChoice = 3;
                                                                });
    settings.AddButton("TEXT_UPGRADES_SCREEN_HANDLING", handlingCost, Currency.eType.Cash, () =>
                                                                      {
                                                                        cancelChoice = false;
                                                                        choiceCost = handlingCost;
                                                                        upgradeChoice = 2;
                                                                      });
 
    UIScreen.ShowDialogBox(settings);
 
    while (cancelChoice == null)
    {
      yield return null;
    }
 
    if (cancelChoice == true)
    {
      yield break;
    }
 
    if (ProfileManager.PlayerProfile.CurrentCash < choiceCost)
    {
      ShowInsufficientFundsDialog();
      yield break;
    }
 
    var car = CurrentCar();
    var status = new GenericStatus();
    yield return UpgradeCarPackCoroutine(status, car.CarInstance.Item.CarVariantID, car.CarInstance.CarID, upgradeChoice, choiceCost);
 
    if (status.Success)
    {
      AudioManager.PlaySfx(SFX.UI.Purchase);
      UpdateScreen();
      AnalyticsManager.OnPackFit(upgradeChoice);
      // A tuning pack changes the car's performance, so the predicted times are cleared and
      // recomputed. updateEdgeRating also pushes the new lap time into the session's edge rating.
      ResetUpgradeTimes();
      yield return UpdateEdgeBoostTextCoroutine(UpgradeType, updateEdgeRating: true);
    }
    else
    {
      AudioManager.PlaySfx(SFX.UI.Select);
      ShowInsufficientFundsDialog();
    }
  }
 
  private void ShowInsufficientFundsDialog()
  {
    var settings = new DialogBoxSettings
                   {
                     DisableAutoTranslate = true,
                     Title = Language.Format("TEXT_BUY_CASH_OR_GOLD", Language.Get("TEXT_CASH")),
                     Text = Language.Format("TEXT_UPGRADES_SCREEN_CANT_AFFORD_PRO_OR_TUNING_PACK"),
                     OptionToTriggerOnBackButton = 0,
                     PrefabName = "DialogBox_Blank",
                     UntranslatedAnalyticsText = "TEXT_UPGRADES_SCREEN_CANT_AFFORD_PRO_OR_TUNING_PACK"
                   };
    // Cancel only plays a sound; Shop opens the cash conversion screen.
    settings.AddButton("TEXT_CANCEL", () => AudioManager.PlaySfx(SFX.UI.Back));
    settings.AddButton("TEXT_SHOP", () =>
                                    {
                                      AudioManager.PlaySfx(SFX.UI.Select);
                                      ScreenManager.NewScreen<CashConversionScreen>();
                                    });
 
    UIScreen.ShowDialogBox(settings);
  }
 
  public void UI_ProPackOverlayApply()
  {
    // The overlay buttons skip the confirmation dialog and the client-side cash check and go
    // straight to the request.
    StartCoroutine(UpgradePackWorker(1, CostForPack(1)));
  }
 
  public void UI_ProPackOverlayCancel()
  {
    ProPackOverlay.SetActive(false);
  }
 
  public void UI_TuningPackOverlayApplyHandling()
  {
    StartCoroutine(UpgradePackWorker(2, CostForPack(2)));
  }
 
  public void UI_TuningPackOverlayApplyPower()
  {
    StartCoroutine(UpgradePackWorker(3, CostForPack(3)));
  }
 
  public void UI_TuningPackOverlayCancel()
  {
    TuningPackOverlay.SetActive(false);
  }
 
  public void UI_RestoreCarConfirmation()
  {
    var car = CurrentCar();
    // Priced in gold at the car's Hard value times the server multiplier, rounded down; for
    // example, 1000 × 0.25 gives 250.
    int restorationCost = Mathf.FloorToInt(car.CarInstance.Item.Value.Hard * SimpleSingleton<UpgradesCostManager>.Instance.RestorationCostMultiplier);
 
    var settings = new DialogBoxSettings
                   {
                     DisableAutoTranslate = true,
                     Title = Language.Get("TEXT_UPGRADES_SCREEN_RESTORE_CAR"),
                     Text = Language.Get("TEXT_UPGRADES_SCREEN_RESTORE_CAR_BODY"),
                     OptionToTriggerOnBackButton = 0,
                     PrefabName = "DialogBox_Blank_Untranslated",
                     UntranslatedAnalyticsText = "TEXT_UPGRADES_SCREEN_RESTORE_CAR_BODY"
                   };
    settings.AddButton(Language.Get("TEXT_CANCEL"), () => AudioManager.PlaySfx(SFX.UI.Back));
    settings.AddButton(Language.Get("TEXT_UPGRADES_SCREEN_RESTORE"), restorationCost, Currency.eType.Gold, () =>
                                                                                        {
                                                                                          AudioManager.PlaySfx(SFX.UI.Select);
                                                                                          // The price is captured when the dialog opens, and
                                                                                          // the car is captured from the same moment.
                                                                                          StartCoroutine(RestoreCarWorker(new GenericStatus(), car.CarInstance.Item.CarVariantID, car.CarInstance.CarID, restorationCost));
                                                                                        });
 
    UIScreen.ShowDialogBox(settings);
  }
 
  private IEnumerator RestoreCarWorker(GenericStatus status, string carVariant, int carVariantDiscriminator, int expectedPrice)
  {
    // Need gold
    if (ProfileManager.PlayerProfile.CurrentPremium < expectedPrice)
    {
      yield return null;
      GenericDialogBoxes.ShowGenericNotEnoughGoldDialog();
      yield break;
    }
 
    const string eventKey = "UpgradeCarRestore";
 
    int? newPrice = null;
    GSData scriptData = null;
 
    yield return new LogEventRequest()
                .SetEventKey(eventKey)
                .SetEventAttribute("carVariant", carVariant)
                .SetEventAttribute("carVariantDiscriminator", carVariantDiscriminator)
                .SetEventAttribute("expectedPrice", expectedPrice.ToString())
                .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Upgrades_CarPack)
                .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Upgrades_CarPack)
                .AwaitResponse(ResponseFlags.ShowOverlay, response =>
                                                          {
                                                            // On a valid response, balances are updated and the
                                                            // call is marked a success, but the profile is only
                                                            // touched below, depending on whether a new price
                                                            // came back.
                                                            if (!ValidResponse(response))
                                                            {
                                                              return;
                                                            }
 
                                                            CurrencyManager.UpdateBalances(response);
                                                            status.Set(eGenericStatus.Success);
                                                            scriptData = response.ScriptData;
                                                            newPrice = scriptData.GetInt("newPrice");
                                                          });
 
    // When the server quotes a different price, the returned data is not applied. The player
    // confirms through NewPriceFromServerDialog, and the whole request is repeated at the new
    // price; this can recurse again if the price changes again.
    if (newPrice != null)
    {
      // Note - NewPriceFromServerDialog returns the current value of car from the profile, NOT
      // the updated values - those are downloaded in the 2nd request.
      yield return NewPriceFromServerDialog.ShowCoroutine(status, gameObject, expectedPrice, newPrice.Value, payWithGold: true);
      if (status.Success)
      {
        yield return RestoreCarWorker(status, carVariant, carVariantDiscriminator, newPrice.Value);
      }
    }
    else if (scriptData != null)
    {
      // Only a response without a new price applies the restored car to the profile and the
      // session and then redraws.
      AnalyticsManager.OnRestore(expectedPrice);
      ProfileManager.UpdateOwnedCar(scriptData);
      ProfileManager.UpdateSessionState(scriptData);
      ProfileManager.Save();
      SessionManager.CarChanged();
      UpdateScreen();
    }
  }
 
  private void ResetUpgradeTimes()
  {
    // Zero marks the current time as not computed. A fresh array of zeros forces every predicted
    // time to be recalculated before the edge text can show a boost.
    CurrentUpgradeTime = 0f;
    NextUpgradeTimes = new float[NumUpgrades];
  }
 
  private IEnumerator UpgradePackWorker(int packToBeFitted, int cost)
  {
    Car car = CurrentCar();
    var status = new GenericStatus();
    // Shared by the overlay buttons. On success it restores the upgrade panel, redraws and reports
    // the pack; for tuning packs (2 and 3) it also recomputes lap times and the edge rating.
    yield return UpgradeCarPackCoroutine(status, car.CarInstance.Item.CarVariantID, car.CarInstance.CarID, packToBeFitted, cost);
 
    if (status == eGenericStatus.Success)
    {
      ButtonsUpgrade.gameObject.SetActive(true);
      ProPackApply.gameObject.SetActive(false);
      UpdateScreen();
      if (packToBeFitted == 1)
      {
        AnalyticsManager.OnPackFit();
      }
      else
      {
        AnalyticsManager.OnPackFit(packToBeFitted);
      }
 
      if (packToBeFitted == 2 || packToBeFitted == 3)
      {
        ResetUpgradeTimes();
        yield return UpdateEdgeBoostTextCoroutine(UpgradeType, updateEdgeRating: true);
      }
    }
 
    // Both overlays are closed whether or not the request succeeded.
    ProPackOverlay.SetActive(false);
    TuningPackOverlay.SetActive(false);
  }
 
  public void UI_Fit()
  {
    if (!WTELapsCheck()) return;
 
    Info("Fit");
 
    // Three checks before fitting: a delivery for this type exists and is not already applied, it
    // has arrived, and it was bought for the pack now fitted. Each failure logs and stops.
    CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
    CarUpgradeStatusDelivery carUpgradeStatusDelivery = CurrentCarUpgradeStatusDelivery();
 
    int stage;
    int level;
    CurrentCarUpgradeStageAndLevel(out stage, out level);
 
    if (carUpgradeStatusDelivery == null ||
        carUpgradeStatusDelivery.AlreadyApplied(carUpgradeStatus.PackFitted, stage, level))
    {
      Error("No upgrade to fit!");
      return;
    }
 
    if (!carUpgradeStatusDelivery.Ready())
    {
      Error("Can't fit! Need to wait for delivery.");
      return;
    }
 
    // A delivery bought under another pack is discarded locally and saved, and the screen redraws
    // so the buy panel returns.
    if (carUpgradeStatus.PackFitted != carUpgradeStatusDelivery.Pack)
    {
      Error("Eh?, upgrade is for pack {0}, but you are on pack {1}, removing dodgy upgrade?", carUpgradeStatusDelivery.Pack, carUpgradeStatus.PackFitted);
      RemoveCurrentCarUpgradeStatusDelivery();
      ProfileManager.Save();
      UpdateScreen();
      return;
    }
 
    Info("Can fit - starting upgrade fit worker");
    StartCoroutine(UpgradeFitWorker());
  }
 
  private IEnumerator UpgradeFitWorker()
  {
    Car currentCar = ProfileManager.PlayerProfile.GetActiveCar();
    // Fitting changes the car, so if it would no longer be eligible for the current race event,
    // the player is warned about losing edge and may cancel.
    eEligibilityFlags flags = RaceEventManager.CurrentRaceEvent.GetCarEligibility(currentCar);
    if (flags != eEligibilityFlags.Eligible)
    {
      var cancel = new WrappedValue<bool>();
      yield return ShowEdgeLossDialog(cancel);
      if (cancel)
      {
        Info("User cancelled fit due to edge loss");
        yield break;
      }
    }
    Info("Fitting upgrade now");
    AudioManager.PlaySfx(SFX.UI.FitUpgrade);
    // save reference to coroutine so we can wait for it to finish even if the screen gets closed
    UpgradeFitCoroutine = StartCoroutine(FitUpgradesThenPlayAnimationsAndUpdateScreen());
  }
 
  private IEnumerator ShowEdgeLossDialog(WrappedValue<bool> cancel)
  {
    var settings = new DialogBoxSettings
                   {
                     DisableAutoTranslate = true,
                     Title = Language.Format("TEXT_UPGRADES_SCREEN_EDGE_LOSS_TITLE"),
                     Text = Language.Format("TEXT_UPGRADES_SCREEN_EDGE_LOSS_BODY"),
                     PrefabName = "DialogBox_Blank"
                   };
 
    // Each button writes its choice into the shared WrappedValue, which the caller reads after
    // this coroutine ends.
    settings.AddButton("TEXT_UPGRADES_SCREEN_EDGE_LOSS_FIT", () => cancel.Set(false));
    settings.AddButton("TEXT_CANCEL", () => cancel.Set(true));
 
    DialogBox dialog = ShowDialogBox(settings);
 
    // Polls once per frame while the returned dialog reference is non-null.
    while (dialog != null)
    {
      yield return null;
    }
 
    AudioManager.PlaySfx(SFX.UI.Select);
  }
 
  private IEnumerator FitUpgradesThenPlayAnimationsAndUpdateScreen()
  {
    // The car animation runs alongside the fit request, and UpdateCoroutine is held off while it
    // plays.
    StartCoroutine(FitUpgradePizazz());
    yield return FitUpgradesCoroutine();
    // Redraws before the pip effects are placed, so GetNextLeadingPipPosition already reflects the
    // level just fitted.
    UpdateScreen();
 
    switch (UpgradeType)
    {
      case eUpgradeType.Braking:
        NewPipVFX.transform.position = MiniBrakesProgressBar.GetNextLeadingPipPosition();
        break;
      case eUpgradeType.Handling:
        NewPipVFX.transform.position = MiniHandlingProgressBar.GetNextLeadingPipPosition();
        break;
      case eUpgradeType.Power:
        NewPipVFX.transform.position = MiniPowerProgressBar.GetNextLeadingPipPosition();
        break;
      case eUpgradeType.Weight:
        NewPipVFX.transform.position = MiniWeightProgressBar.GetNextLeadingPipPosition();
        break;
    }
 
    animator.SetTrigger("NavigationPipVFX");
 
    NewPipVFXLarge.transform.position = MainProgressBar.GetNextLeadingPipPosition();
    animator.SetTrigger(("NavigationPipVFXLarge"));
 
    // true is updateEdgeRating, so the session's edge rating moves to the new lap time.
    yield return UpdateEdgeBoostTextCoroutine(UpgradeType, true);
 
    // Cleared only at the end, which is what re-enables the back button.
    UpgradeFitCoroutine = null;
  }
 
  private float GetAnimationLength(string animationName)
  {
    RuntimeAnimatorController ac = animator.runtimeAnimatorController;
    // Linear search of the controller's clips by name; returns 0 when no clip matches.
    for (int i = 0; i < ac.animationClips.Length; i++)
      if (ac.animationClips[i].name == animationName)               //If it has the same name as your clip
        return ac.animationClips[i].length;
 
    return 0f;
  }
 
  private IEnumerator FitUpgradesCoroutine()
  {
    // The button stays disabled and ServerRequestProcessing stays set until the request returns,
    // whatever the result.
    FitButton.interactable = false;
    ServerRequestProcessing = true;
 
    Car currentCar = CurrentCar();
    CarUpgradeStatusDelivery carUpgradeStatusDelivery = CurrentCarUpgradeStatusDelivery();
    CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus().Copy();
 
    // Checks the delivery's pack, stage and level against the status returned by Copy(); it logs
    // and reverts when they do not match. The request below does not depend on its outcome.
    ApplyDeliveryUpgrade(UpgradeType, carUpgradeStatusDelivery, carUpgradeStatus);
 
    yield return UpgradeCarFitCoroutine(currentCar.CarInstance.Item.CarVariantID, currentCar.CarInstance.CarID, UpgradeType);
 
    FitButton.interactable = true;
    ServerRequestProcessing = false;
 
    ProfileManager.Save();
    // The car now has the level that NextUpgradeTimes predicted, so that prediction becomes the
    // current time. For example, a predicted 61.9 for Braking becomes CurrentUpgradeTime. All
    // predictions are then zeroed, so they are recomputed for the new level.
    CurrentUpgradeTime = NextUpgradeTimes[(int) UpgradeType];
    NextUpgradeTimes[(int) eUpgradeType.Braking] = 0f;
    NextUpgradeTimes[(int) eUpgradeType.Weight] = 0f;
    NextUpgradeTimes[(int) eUpgradeType.Power] = 0f;
    NextUpgradeTimes[(int) eUpgradeType.Handling] = 0f;
  }
 
  public void UI_WatchVideo()
  {
    if (!WTELapsCheck()) return;
 
    AudioManager.PlaySfx(SFX.UI.Select);
    StartCoroutine(WatchVideoCoroutine());
  }
 
  private IEnumerator WatchVideoCoroutine()
  {
    // Disabled for the whole attempt. Success re-enables it in OnIncentivePerformedCoroutine, and
    // a rate-limit refusal re-enables it through the Update timer.
    WatchVideoButton.interactable = false;
 
    var result = new WrappedValue<bool>();
    var reset = new WrappedValue<float>();
    yield return AdsManager.AdvertRateCheck(result, reset);
    if (!result)
    {
      Debug.LogWarning("Disabling watch video button for {0}s", reset);
 
      GenericDialogBoxes.ShowAdvertsUnavailable();
      // reset is the number of seconds the advert check returned; Update compares UtcNow against
      // this moment each frame.
      EnableWatchVideoButtonAt = DateTime.UtcNow + TimeSpan.FromSeconds(reset);
    }
    else
    {
      // Starts the ad purchase. The reward arrives later through the OnIncentivePerformed handler
      // registered in Awake.
      StoreManager.Get.PurchaseItem(UpgradeExpediteVideoItem, null);
    }
  }
 
  private void OnIncentivePerformed(string sRewardCurrency, int nRewardQuantity)
  {
    StartCoroutine(OnIncentivePerformedCoroutine(sRewardCurrency, nRewardQuantity));
  }
 
  private IEnumerator OnIncentivePerformedCoroutine(string sRewardCurrency, int nRewardQuantity)
  {
    Info("OnIncentivePerformedCoroutine(sRewardCurrency: {0}, nRewardQuantity: {1})", sRewardCurrency, nRewardQuantity);
 
    // Only a reward whose currency string equals the UpgradeExpediteMins name is acted on; other
    // rewards skip straight to re-enabling the button.
    if (sRewardCurrency == StoreManager.StoreItemReward.UpgradeExpediteMins.ToString())
    {
      var currentUpgradeDelivery = DeliveryInProgress();
      if (currentUpgradeDelivery == null)
      {
        Warn("OnIncentivePerformed - no upgrade being delivered?!");
        yield break;
      }
 
      CarUpgradeStatusDelivery currentCarUpgradeStatusDelivery = CurrentCarUpgradeStatusDeliveries().Get(currentUpgradeDelivery.Value);
      if (currentCarUpgradeStatusDelivery == null)
      {
        Warn("OnIncentivePerformed - upgrade is being delivered, but it's null?!?");
        yield break;
      }
 
      Car car = CurrentCar();
      var status = new GenericStatus();
      // Speeds up whichever type is currently being delivered, not necessarily the selected one.
      yield return UpgradeCarWatchedAdCoroutine(status, car.CarInstance.Item.CarVariantID, car.CarInstance.CarID, currentUpgradeDelivery.Value);
      if (status == eGenericStatus.Success)
      {
        Info("OnIncentivePerformedCoroutine() : success!");
        UpdateScreen();
      }
      else
      {
        Error("OnIncentivePerformedCoroutine() : {0}!", status);
      }
    }
 
    UpdateDeliveryIcons();
    WatchVideoButton.interactable = true;
  }
 
  public void UI_DeliverNow()
  {
    if (!WTELapsCheck()) return;
 
    int cost = CostForDeliverNow();
    // A negative cost is the -1 that CostForDeliverNow returns when delivery costs have not
    // loaded.
    if (cost < 0)
    {
      Error("UI_DeliverNow() skip cost: {0} is negative. Bailing!", cost);
      return;
    }
 
    eUpgradeType? currentUpgradeDelivery = DeliveryInProgress();
    if (currentUpgradeDelivery != null)
    {
      var currentCarUpgradeStatusDelivery = CurrentCarUpgradeStatusDeliveries().Get(currentUpgradeDelivery.Value);
      if (currentCarUpgradeStatusDelivery == null)
      {
        return;
      }
 
      // Seconds left on the running delivery, by the server clock. If that is within the free
      // window, the skip costs nothing; for example, 250 s left with a 5-minute (300 s) window
      // means a price of 0.
      var serverUnixTime = ServerClock.ServerUnixTime;
      var secondsUntilDelivery = currentCarUpgradeStatusDelivery.DeliveredAt - serverUnixTime;
      if (IsDeliveryFree(secondsUntilDelivery))
      {
        Info("Deliver Now FREE, as {0}s <= {1}s (free time)", secondsUntilDelivery, FreeDeliveryTimeInSeconds());
        cost = 0;
      }
 
      Info("Deliver Now for {0:n0}G", cost);
      // Disabled here; DeliverUpgradeWorker re-enables it on every path.
      DeliverNowButton.interactable = false;
      ServerRequestProcessing = true;
      StartCoroutine(DeliverUpgradeWorker(cost));
    }
 
    UpdateDeliveryIcons();
  }
 
  private IEnumerator DeliverUpgradeWorker(int cost)
  {
    // Gold (CurrentPremium) is checked on the client before sending; a shortfall restores the
    // button and the flag.
    if (cost > ProfileManager.PlayerProfile.CurrentPremium)
    {
      ShowInsufficientFundsPopup(true, null);
      ServerRequestProcessing = false;
      DeliverNowButton.interactable = true;
      yield break;
    }
 
    Car car = CurrentCar();
    var status = new GenericStatus();
    yield return UpgradeCarDeliverCoroutine(status, car.CarInstance.Item.CarVariantID, car.CarInstance.CarID, UpgradeType, cost);
 
    DeliverNowButton.interactable = true;
    ServerRequestProcessing = false;
 
    if (status == eGenericStatus.Success)
    {
      Info("Delivering now");
      ProfileManager.Save();
      UpdateScreen();
 
      var statusUpgrade = CurrentCarUpgradeStatus();
      // Stage and level are read after UpdateScreen, so analytics report the state after the
      // delivery.
      CurrentCarUpgradeStageAndLevel(out var stage, out var level);
      AnalyticsManager.OnExpediteUpgrade(UpgradeType, statusUpgrade.PackFitted, stage, level, cost);
 
      var profile = ProfileManager.PlayerProfile;
      // Purchase data is reported once alongside this expedite and then cleared and saved, so it
      // is not attributed to a later expedite.
      if (profile.LastIAPData != null)
      {
        AnalyticsManager.OnExpediteUpgradeAfterIAP(UpgradeType, statusUpgrade.PackFitted, stage, level, profile.LastIAPData.Price, profile.LastIAPData.CurrencyReceived);
        profile.LastIAPData = null;
        profile.Save();
      }
 
      // The delivery is complete, so the local notification scheduled for its arrival is removed.
      CancelUpgradeLocalNotification();
 
      UpgradeDelivered = true;
    }
    else
    {
      Error("Yikes, couldn't deliver that!");
    }
  }
 
  private bool WTELapsCheck()
  {
    // Returns false with no dialog when there is no active car.
    Car playerCar = CurrentCar();
    if (playerCar == null)
    {
      return false;
    }
    // A car marked RacingWithWTELaps, or one with durability at or below 0, cannot be upgraded
    // until serviced; a dialog explains this.
    if (playerCar.CarInstance.Status.RacingWithWTELaps == true || playerCar.CarInstance.Status.Durability <= 0)
    {
      DialogBoxSettings settings = new DialogBoxSettings
                      {
                        DisableAutoTranslate = true,
                        Title = Language.Get("TEXT_UPGRADES_SCREEN_SERVICING_NEEDED_TITLE"),
                        Text = Language.Format("TEXT_UPGRADES_SCREEN_SERVICING_NEEDED_BODY"),
                        PrefabName = "DialogBox_Blank",
                        UntranslatedAnalyticsText = "TEXT_UPGRADES_SCREEN_SERVICING_NEEDED_BODY"
                      };
      settings.AddButton(Language.Get("TEXT_OK"), () => AudioManager.PlaySfx(SFX.UI.Select));
      UIScreen.ShowDialogBox(settings);
      Info("We are racing with WTE laps, can't upgrade!");
      return false;
    }
 
    return true;
  }
 
  public void UI_BuyUpgrade()
  {
    if (!WTELapsCheck()) return;
 
    int cost = CostForNextUpgrade();
    // -1 means costs have not loaded or the type cannot go higher.
    if (cost < 0)
    {
      Error("UI_BuyUpgrade() cost: {0} is negative. Bailing!", cost);
      return;
    }
 
    if (BuyUpgradeButton == null)
    {
      Error("BuyUpgradeButton is null, wtf?! Bailing!");
      return;
    }
 
    // The button is disabled and ServerRequestProcessing is set before the worker starts, so a
    // second press or a refresh cannot re-enable it mid-request.
    BuyUpgradeButton.interactable = false;
    ServerRequestProcessing = true;
    StartCoroutine(BuyUpgradeWorker(cost));
  }
 
  private IEnumerator BuyUpgradeWorker(int cost)
  {
    // Re-checks upgradability at run time, because the status may have changed since the press.
    if (!CanUpgrade())
    {
      Error("Calling BuyUpgradeWorker(cost: {0}), but you are not able to upgrade!", cost);
      yield break;
    }
 
    if (cost > ProfileManager.PlayerProfile.CurrentCash)
    {
      ShowInsufficientFundsPopup(false, null);
      ServerRequestProcessing = false;
      BuyUpgradeButton.interactable = true;
      yield break;
    }
 
    Info("BuyUpgradeWorker(cost: {0})", cost);
    Car car = CurrentCar();
    var status = new GenericStatus();
    yield return UpgradeCarCoroutine(status, car.CarInstance.Item.CarVariantID, car.CarInstance.CarID, UpgradeType, cost);
 
    BuyUpgradeButton.interactable = true;
    ServerRequestProcessing = false;
 
    if (status == eGenericStatus.Success)
    {
      Info("Successfully applied an upgrade on the server");
      CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
      CurrentCarUpgradeStageAndLevel(out int stage, out int level);
      AnalyticsManager.OnUpgrade(UpgradeType, carUpgradeStatus.PackFitted, stage, level, cost);
      // Currency exchange data is reported with the first upgrade after the exchange and then
      // cleared.
      if (ProfileManager.PlayerProfile.LastConversionData != null)
      {
        LastCashConversionData lastConversionData = ProfileManager.PlayerProfile.LastConversionData;
        AnalyticsManager.OnUpgradeAfterExchange(UpgradeType, carUpgradeStatus.PackFitted, stage, level,
                                                lastConversionData.GoldExchanged, lastConversionData.CashReceived);
        ProfileManager.PlayerProfile.LastConversionData = null;
      }
      AnalyticsManager.DoUserUpdate();
 
      // Schedules a local notification for when the delivery just created will arrive, using that
      // delivery's time.
      ScheduleUpgradeLocalNotification();
      UpgradeBought = true;
    }
    else
    {
      Error("Yikes, couldn't buy that!");
    }
 
    // The redraw runs on success and on failure, so the panels always match the profile.
    UpdateScreen();
    UpdateDeliveryTimer();
    UpdateDeliveryIcons();
  }
 
  private static void ApplyDeliveryUpgrade(eUpgradeType upgradeType, CarUpgradeStatusDelivery carUpgradeStatusDelivery, CarUpgradeStatus carUpgradeStatus)
  {
    // Hmmm... this delivery OLD or Pack mismatched?
    if (carUpgradeStatusDelivery.Pack != carUpgradeStatus.PackFitted)
    {
      Error("Upgrade pack does not match car pack. Upgrade is pack: {0} car is: {1}. ", carUpgradeStatusDelivery.Pack, carUpgradeStatus.PackFitted);
      return;
    }
 
    int originalStage;
    int originalLevel;
    // The pre-increment values are kept so a mismatch can be reverted.
    carUpgradeStatus.GetUpgradeStageAndLevel(upgradeType, out originalStage, out originalLevel);
 
    // Increment stage/level on the virtual client
    carUpgradeStatus.IncrementUpgrade(upgradeType);
 
    int updatedStage;
    int updatedLevel;
    carUpgradeStatus.GetUpgradeStageAndLevel(upgradeType, out updatedStage, out updatedLevel);
 
    // Verify the upgrades are okay.
    if (updatedStage == carUpgradeStatusDelivery.Stage &&
        updatedLevel == carUpgradeStatusDelivery.Level)
    {
      return;
    }
 
    // Something did not match, revert the CarUpgradeStatus update from the CarUpgradeStatusDelivery stage/level
    carUpgradeStatus.SetUpgradeStageAndLevel(upgradeType, originalStage, originalLevel);
    Error("Upgrade does not match car. Upgrade is stage: {0}, level: {1}. Car would upgrade to: {2}, {3}",
          carUpgradeStatusDelivery.Stage,
          carUpgradeStatusDelivery.Level,
          updatedStage,
          updatedLevel);
  }
 
  private void UpdateScreen()
  {
    // The order matters only in that UpdateMaxedOutAllUpgradesMode runs after UpdateButtons, so
    // its changes to the button interactivity win.
    UpdateBrakesWeightHandlingPower();
    UpdateSecondaryParameters();
    UpdateButtons();
    UpdateMiniProgressBars();
    UpdateRibbons();
    UpdateMaxedOutAllUpgradesMode();
    UpdateRestoreCarButton();
  }
 
  private void UpdateMaxedOutAllUpgradesMode()
  {
    if (MaxedOutAllUpgrades())
    {
      // Entering maxed-out mode happens once: the camera moves to the pack pose, the four type
      // buttons are locked, and the highlights fade out.
      if (!IsMaxedOutUpgradesModeSet)
      {
        IsMaxedOutUpgradesModeSet = true;
        StartCameraPose(ProPackCameraPose, wheelTarget: false);
 
        BrakesButton.interactable = false;
        WeightButton.interactable = false;
        HandlingButton.interactable = false;
        PowerButton.interactable = false;
 
        BrakesHighlight.CrossFadeAlpha(0f, FadeTime, false);
        WeightHighlight.CrossFadeAlpha(0f, FadeTime, false);
        HandlingHighlight.CrossFadeAlpha(0f, FadeTime, false);
        PowerHighlight.CrossFadeAlpha(0f, FadeTime, false);
      }
    }
    else
    {
      // Leaving the mode, for example after a restore, unlocks the four type buttons again.
      if (IsMaxedOutUpgradesModeSet)
      {
        IsMaxedOutUpgradesModeSet = false;
        BrakesButton.interactable = true;
        WeightButton.interactable = true;
        HandlingButton.interactable = true;
        PowerButton.interactable = true;
      }
    }
  }
 
  private void UpdateRibbons()
  {
    CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
    // Pack 0 shows no ribbons and pack 1 shows the first. Packs 3 and 2 add the second ribbon,
    // labelled with the power or handling tuning pack.
    switch (carUpgradeStatus.PackFitted)
    {
      case 0:
        P1Ribbon.SetActive(false);
        P2Ribbon.SetActive(false);
        break;
      case 1:
        P1Ribbon.SetActive(true);
        P2Ribbon.SetActive(false);
        break;
      case 3:
        P1Ribbon.SetActive(true);
        P2Ribbon.SetActive(true);
        P2Text.text = Language.Format("TEXT_UPGRADES_SCREEN_POWER_TUNING_PACK_APPLIED").ToUpperInvariant();
        break;
      case 2:
        P1Ribbon.SetActive(true);
        P2Ribbon.SetActive(true);
        P2Text.text = Language.Format("TEXT_UPGRADES_SCREEN_HANDLING_TUNING_PACK_APPLIED").ToUpperInvariant();
        break;
    }
 
    // The triggers fire on every redraw while a ribbon is active, not only when it first appears.
    if (P1Ribbon.activeSelf == true)
    {
      animator.SetTrigger("PP1VFX");
    }
    if (P2Ribbon.activeSelf == true)
    {
      animator.SetTrigger("PP2VFX");
    }
  }
 
  private void UpdateSecondaryParameters()
  {
    CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
 
    CarParams carParams = FindObjectOfType<CarParams>();
    // Without CarParams in the scene, the secondary stats are left untouched.
    if (carParams == null)
    {
      return;
    }
 
    if (evaluation == null)
    {
      evaluation = new CarEvaluationRules(carParams, carUpgradeStatus, CarUpgrades);
    }
    else
    {
      evaluation.UpdateCarUpgradeStatus(carUpgradeStatus);
    }
 
    // The preview works on a status from Copy(), so it can be advanced one level for comparison.
    var upgradeCarUpgradeStatus = carUpgradeStatus.Copy();
 
    // While the selected type can still go up, each stat bar shows the current value plus the gain
    // from one more level, as the difference between the two evaluations. The last argument
    // (potential) is 0.
    if (upgradeCarUpgradeStatus.CanIncrementUpgrade(UpgradeType))
    {
      upgradeCarUpgradeStatus.IncrementUpgrade(UpgradeType);
 
      if (nextLevelEvaluation == null)
      {
        nextLevelEvaluation = new CarEvaluationRules(carParams, upgradeCarUpgradeStatus, CarUpgrades);
      }
      else
      {
        nextLevelEvaluation.UpdateCarUpgradeStatus(upgradeCarUpgradeStatus);
      }
 
      SecondaryStatsInfo.SetAccelerationProgress(
                                                 evaluation.GetStraights01(),
                                                 evaluation.GetStraightsMax01(),
                                                 nextLevelEvaluation.GetStraights01() - evaluation.GetStraights01(),
                                                 evaluation.GetStraightsValue(),
                                                 nextLevelEvaluation.GetStraightsValue() - evaluation.GetStraightsValue(),
                                                 0f);
 
      SecondaryStatsInfo.SetAgilityProgress(
                                            evaluation.GetAgility01(),
                                            evaluation.GetAgilityMax01(),
                                            nextLevelEvaluation.GetAgility01() - evaluation.GetAgility01(),
                                            evaluation.GetAgilityValue(),
                                            nextLevelEvaluation.GetAgilityValue() - evaluation.GetAgilityValue(),
                                            0f);
 
      SecondaryStatsInfo.SetStabilityProgress(
                                              evaluation.GetBalance01(),
                                              evaluation.GetBalanceMax01(),
                                              nextLevelEvaluation.GetBalance01() - evaluation.GetBalance01(),
                                              evaluation.GetBalanceValue(),
                                              nextLevelEvaluation.GetBalanceValue() - evaluation.GetBalanceValue(),
                                              0f);
 
      SecondaryStatsInfo.SetGripProgress(
                                         evaluation.GetGrip01(),
                                         evaluation.GetGripMax01(),
                                         nextLevelEvaluation.GetGrip01() - evaluation.GetGrip01(),
                                         evaluation.GetGripValue(),
                                         nextLevelEvaluation.GetGripValue() - evaluation.GetGripValue(),
                                         0f);
    }
    else if (MaxedOutAllUpgrades())
    {
      // With no pack, the comparison is the same status with PackFitted set to 1 (the pro pack).
      if (carUpgradeStatus.PackFitted == 0)
      {
        var wouldBeWithProPackCarUpgradeStatus = carUpgradeStatus.Copy();
        wouldBeWithProPackCarUpgradeStatus.PackFitted = 1;
 
        if (nextLevelEvaluation == null)
        {
          nextLevelEvaluation = new CarEvaluationRules(carParams, wouldBeWithProPackCarUpgradeStatus, CarUpgrades);
        }
        else
        {
          nextLevelEvaluation.UpdateCarUpgradeStatus(wouldBeWithProPackCarUpgradeStatus);
        }
 
        SecondaryStatsInfo.SetAccelerationProgress(
                                                   evaluation.GetStraights01(),
                                                   evaluation.GetStraightsMax01(),
                                                   0f,
                                                   evaluation.GetStraightsValue(),
                                                   0f,
                                                   nextLevelEvaluation.GetStraightsMax01() - evaluation.GetStraightsMax01());
 
        SecondaryStatsInfo.SetAgilityProgress(
                                              evaluation.GetAgility01(),
                                              evaluation.GetAgilityMax01(),
                                              0f,
                                              evaluation.GetAgilityValue(),
                                              0f,
                                              nextLevelEvaluation.GetAgilityMax01() - evaluation.GetAgilityMax01());
 
        SecondaryStatsInfo.SetStabilityProgress(
                                                evaluation.GetBalance01(),
                                                evaluation.GetBalanceMax01(),
                                                0f,
                                                evaluation.GetBalanceValue(),
                                                0f,
                                                nextLevelEvaluation.GetBalanceMax01() - evaluation.GetBalanceMax01());
 
        SecondaryStatsInfo.SetGripProgress(
                                           evaluation.GetGrip01(),
                                           evaluation.GetGripMax01(),
                                           0f,
                                           evaluation.GetGripValue(),
                                           0f,
                                           nextLevelEvaluation.GetGripMax01() - evaluation.GetGripMax01());
        // The lead-edge VFX plays whenever a pack is still available to preview; that is, pack 0
        // or 1 in the maxed state.
        animator.SetTrigger("LeadEdgeVFX");
      }
      else if (carUpgradeStatus.PackFitted == 1)
      {
        // With the pro pack, both tuning packs are evaluated, and each stat shows the larger of
        // the two potentials, chosen stat by stat.
        var wouldBeWithTunePackHandlingUpgradeStatus = carUpgradeStatus.Copy();
        var wouldBeWithTunePackPowerUpgradeStatus = carUpgradeStatus.Copy();
 
        wouldBeWithTunePackHandlingUpgradeStatus.PackFitted = 2;
        wouldBeWithTunePackPowerUpgradeStatus.PackFitted = 3;
 
        if (nextLevelEvaluation == null)
        {
          nextLevelEvaluation = new CarEvaluationRules(carParams, wouldBeWithTunePackHandlingUpgradeStatus, CarUpgrades);
        }
        else
        {
          nextLevelEvaluation.UpdateCarUpgradeStatus(wouldBeWithTunePackHandlingUpgradeStatus);
        }
 
        // Handling pack maxima are read first, because the same evaluation object is then switched
        // to the power pack status.
        float potentialStraights = nextLevelEvaluation.GetStraightsMax01();
        float potentialAgility = nextLevelEvaluation.GetAgilityMax01();
        float potentialBalance = nextLevelEvaluation.GetBalanceMax01();
        float potentialGrip = nextLevelEvaluation.GetGripMax01();
 
        nextLevelEvaluation.UpdateCarUpgradeStatus(wouldBeWithTunePackPowerUpgradeStatus);
 
        potentialStraights = Mathf.Max(potentialStraights, nextLevelEvaluation.GetStraightsMax01());
        potentialAgility = Mathf.Max(potentialAgility, nextLevelEvaluation.GetAgilityMax01());
        potentialBalance = Mathf.Max(potentialBalance, nextLevelEvaluation.GetBalanceMax01());
        potentialGrip = Mathf.Max(potentialGrip, nextLevelEvaluation.GetGripMax01());
 
        SecondaryStatsInfo.SetAccelerationProgress(
                                                   evaluation.GetStraights01(),
                                                   evaluation.GetStraightsMax01(),
                                                   0f,
                                                   evaluation.GetStraightsValue(),
                                                   0f,
                                                   potentialStraights - evaluation.GetStraightsMax01());
 
        SecondaryStatsInfo.SetAgilityProgress(
                                              evaluation.GetAgility01(),
                                              evaluation.GetAgilityMax01(),
                                              0f,
                                              evaluation.GetAgilityValue(),
                                              0f,
                                              potentialAgility - evaluation.GetAgilityMax01());
 
        SecondaryStatsInfo.SetStabilityProgress(
                                                evaluation.GetBalance01(),
                                                evaluation.GetBalanceMax01(),
                                                0f,
                                                evaluation.GetBalanceValue(),
                                                0f,
                                                potentialBalance - evaluation.GetBalanceMax01());
 
        SecondaryStatsInfo.SetGripProgress(
                                           evaluation.GetGrip01(),
                                           evaluation.GetGripMax01(),
                                           0f,
                                           evaluation.GetGripValue(),
                                           0f,
                                           potentialGrip - evaluation.GetGripMax01());
        animator.SetTrigger("LeadEdgeVFX");
      }
      else
      {
        // Packs 2 and 3 have nothing left to preview, so the bars show the current values with no
        // gains.
        SecondaryStatsInfo.SetAccelerationProgress(
                                                   evaluation.GetStraights01(),
                                                   evaluation.GetStraightsMax01(),
                                                   0f,
                                                   evaluation.GetStraightsValue(),
                                                   0f,
                                                   0f);
 
        SecondaryStatsInfo.SetAgilityProgress(
                                              evaluation.GetAgility01(),
                                              evaluation.GetAgilityMax01(),
                                              0f,
                                              evaluation.GetAgilityValue(),
                                              0f,
                                              0f);
 
        SecondaryStatsInfo.SetStabilityProgress(
                                                evaluation.GetBalance01(),
                                                evaluation.GetBalanceMax01(),
                                                0f,
                                                evaluation.GetBalanceValue(),
                                                0f,
                                                0f);
 
        SecondaryStatsInfo.SetGripProgress(
                                           evaluation.GetGrip01(),
                                           evaluation.GetGripMax01(),
                                           0f,
                                           evaluation.GetGripValue(),
                                           0f,
                                           0f);
      }
    }
    else
    {
      // The selected type cannot go higher but other types can, so the bars show the current
      // values only.
      SecondaryStatsInfo.SetAccelerationProgress(
                                                 evaluation.GetStraights01(),
                                                 evaluation.GetStraightsMax01(),
                                                 0f,
                                                 evaluation.GetStraightsValue(),
                                                 0f,
                                                 0f);
 
      SecondaryStatsInfo.SetAgilityProgress(
                                            evaluation.GetAgility01(),
                                            evaluation.GetAgilityMax01(),
                                            0f,
                                            evaluation.GetAgilityValue(),
                                            0f,
                                            0f);
 
      SecondaryStatsInfo.SetStabilityProgress(
                                              evaluation.GetBalance01(),
                                              evaluation.GetBalanceMax01(),
                                              0f,
                                              evaluation.GetBalanceValue(),
                                              0f,
                                              0f);
 
      SecondaryStatsInfo.SetGripProgress(
                                         evaluation.GetGrip01(),
                                         evaluation.GetGripMax01(),
                                         0f,
                                         evaluation.GetGripValue(),
                                         0f,
                                         0f);
    }
  }
 
  private void UpdateMiniProgressBars()
  {
    CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
    UpdateProgressBar(carUpgradeStatus, eUpgradeType.Braking, MiniBrakesProgressBar);
    UpdateProgressBar(carUpgradeStatus, eUpgradeType.Weight, MiniWeightProgressBar);
 
    // A tuning pack retires one type's bar: pack 3 disables handling, and pack 2 disables power.
    if (carUpgradeStatus.PackFitted == 3)
    {
      UpdateProgressBar(carUpgradeStatus, eUpgradeType.Power, MiniPowerProgressBar);
      MiniHandlingProgressBar.Disable();
    }
    else if (carUpgradeStatus.PackFitted == 2)
    {
      UpdateProgressBar(carUpgradeStatus, eUpgradeType.Handling, MiniHandlingProgressBar);
      MiniPowerProgressBar.Disable();
    }
    else
    {
      UpdateProgressBar(carUpgradeStatus, eUpgradeType.Power, MiniPowerProgressBar);
      UpdateProgressBar(carUpgradeStatus, eUpgradeType.Handling, MiniHandlingProgressBar);
    }
  }
 
  private void UpdateProgressBar(CarUpgradeStatus carUpgradeStatus, eUpgradeType upgradeType, UpgradesScreenProgressBar progressBar)
  {
    int stage;
    int level;
 
    carUpgradeStatus.GetUpgradeStageAndLevel(upgradeType, out stage, out level);
 
    // Turns stage and level into a 1-based pip count with three pips per stage. For example, stage
    // 2 level 1 gives (2−1)×3 + (1+1) = 5, and stage 1 level 0 gives 1.
    int normalisedStage = (stage - 1) * 3 + (level + 1);
 
    progressBar.SetToStage(normalisedStage, carUpgradeStatus.PackFitted);
  }
 
  private void UpdateButtons()
  {
    try
    {
      // If UpdateButtonsStages throws, UpdateButtonsStage still names the last step it reached;
      // the finally block logs that step and the exception still propagates.
      UpdateButtonsStage = "start";
      UpdateButtonsStages();
      UpdateButtonsStage = null;
    }
    finally
    {
      if (UpdateButtonsStage != null)
      {
        Error("Only got to stage {0} in UpgradesScreen.UpdateButtonsStages()", UpdateButtonsStage.Quote());
      }
    }
  }
 
  private void UpdateButtonsStages()
  {
    CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
    CarUpgradeStatusDelivery carUpgradeStatusDelivery = CurrentCarUpgradeStatusDelivery();
 
    UpdateButtonsStage = "get num stages";
    // The number of stages depends on the fitted pack, so the "maxed" tests below compare against
    // the count for the current pack.
    int numStages = CarUpgrades.GetNumStages(carUpgradeStatus.PackFitted);
 
    int currentStage, currentLevel;
    CurrentCarUpgradeStageAndLevel(out currentStage, out currentLevel);
 
    UpdateButtonsStage = "get next upgrade level";
    string nextUpgradeLevel;
    // Label for the next level: the MAX text when at level 1 of the last stage; otherwise
    // stage.level+1 below level 2, or the next stage at level 0. For example, 2.1 gives "STAGE
    // 2.2" and 2.2 gives "STAGE 3.0".
    if (currentLevel == 1 && currentStage == numStages)
    {
      nextUpgradeLevel = Language.Format("TEXT_UPGRADES_SCREEN_MAX");
    }
    else if (currentLevel < 2)
    {
      nextUpgradeLevel = $"{Language.Format("TEXT_UPGRADES_SCREEN_STAGE")} {GetStageWithPackInitial(carUpgradeStatus, currentStage)}.{currentLevel + 1}";
    }
    else
    {
      nextUpgradeLevel = $"{Language.Format("TEXT_UPGRADES_SCREEN_STAGE")} {GetStageWithPackInitial(carUpgradeStatus, (currentStage + 1))}.{0}";
    }
 
    // No pending delivery for the selected type: the buy panel is shown if nothing is being
    // delivered anywhere; otherwise the panel naming the other type in transit is shown.
    if (carUpgradeStatusDelivery == null ||
        carUpgradeStatusDelivery.AlreadyApplied(carUpgradeStatus.PackFitted, currentStage, currentLevel))
    {
      eUpgradeType? currentUpgradeDelivery = DeliveryInProgress();
      if (currentUpgradeDelivery == null)
      {
        UpdateButtonsStage = "upgrade applied";
        ChangeVisibleNavPanel(ButtonsUpgrade);
 
        int cost = CostForNextUpgrade();
 
        // Level 2 of the last stage has nothing left to buy, so the button shows the MAXED text
        // instead of a level.
        if (currentLevel == 2 && currentStage == numStages)
        {
          BuyUpgradeText.text = Language.Format("TEXT_UPGRADES_SCREEN_MAXED");
        }
        else
        {
          BuyUpgradeText.text = Language.Format("TEXT_UPGRADES_SCREEN_UPGRADE", GetLocalisedUpgradeTypeString(UpgradeType), nextUpgradeLevel);
        }
        BuyUpgradeCurrencyLozenge.DisplayCurrency(cost, Currency.eType.Cash);
 
        // Buying is enabled only when the type can increment, all three cost tables have loaded,
        // the price is valid and no request is pending.
        if (CanUpgrade() && HasUpgradeCosts() && cost >= 0 && !ServerRequestProcessing)
        {
          EdgeBoostText.enabled = true;
          BuyUpgradeButton.interactable = true;
        }
        else
        {
          EdgeBoostText.enabled = false;
          BuyUpgradeButton.interactable = false;
        }
      }
      else
      {
        UpdateButtonsStage = "other delivery in progress";
 
        if (currentLevel == 2 && currentStage == numStages)
        {
          DeliveryInProgressButtonText.text = Language.Format("TEXT_UPGRADES_SCREEN_MAXED");
          EdgeBoostText.enabled = false;
        }
        else
        {
          DeliveryInProgressButtonText.text = nextUpgradeLevel;
        }
 
        DeliveryInProgressText.text = Language.Format("TEXT_UPGRADES_SCREEN_DELIVERING", GetLocalisedUpgradeTypeString((eUpgradeType) currentUpgradeDelivery));
 
        int cost = CostForNextUpgrade();
        DeliveryInProgressCurrencyLozenge.DisplayCurrency(cost, Currency.eType.Cash);
        ChangeVisibleNavPanel(ButtonsOtherDeliveryInProgress);
      }
    }
    else
    {
      // This type has a delivery: the fit panel once it has arrived, or the pay-to-deliver panel
      // while it is still on the way. During a pending request the current panel is left as it is.
      if (carUpgradeStatusDelivery.Ready())
      {
        UpdateButtonsStage = "upgrade delivered";
        ChangeVisibleNavPanel(ButtonsFit);
        EdgeBoostText.enabled = true;
      }
      else if (!ServerRequestProcessing)
      {
        UpdateButtonsStage = "waiting for current component delivery";
        int cost = CostForDeliverNow();
        DeliverNowCurrencyLozenge.DisplayCurrency(cost, Currency.eType.Gold);
        // A negative skip cost means costs have not loaded, and the button stays disabled.
        DeliverNowButton.interactable = cost >= 0;
        ChangeVisibleNavPanel(ButtonsDeliver);
        EdgeBoostText.enabled = true;
      }
    }
 
    UpdateButtonsStage = "update edge text";
    // A boost is shown only once both the current time and the selected type's prediction exist;
    // until then the text is " ...".
    if (CurrentUpgradeTime > 0f && NextUpgradeTimes != null && NextUpgradeTimes[(int) UpgradeType] > 0f)
    {
      UpdateEdgeTextNow();
    }
    else
    {
      EdgeBoostText.text = " ...";
    }
 
    UpdateButtonsStage = "set group alpha";
    if (carUpgradeStatus.PackFitted == 3)
    {
      HandlingGroup.alpha = AlphaDisabledGroup;
    }
    else if (carUpgradeStatus.PackFitted == 2)
    {
      PowerGroup.alpha = AlphaDisabledGroup;
    }
 
    UpdateButtonsStage = "set Pro Pack number";
    // Pro Packs
    ProPackNumberText.text = ProPacksAvailable().ToString() + "x";
 
    // Press Package Button
    if (MaxedOutAllUpgrades())
    {
      UpdateButtonsStage = "maxed out";
      if (carUpgradeStatus.PackFitted == 3 || carUpgradeStatus.PackFitted == 2)
      {
        UpdateButtonsStage = "got power pack";
        // We don't need this package
        ChangeVisibleNavPanel(CarFullyUpgraded);
      }
      else
      {
        UpdateButtonsStage = "no power pack";
        // We highlight with blue the P button
        animator.SetTrigger("PPPulse");
        ProPackIcon.color = new Color32(108, 206, 255, 255);
 
        ProPackHighlight.SetActive(true);
        ChangeVisibleNavPanel(ProPackApply);
        if (carUpgradeStatus.PackFitted == 0)
        {
          FitPackText.text = Language.Format("TEXT_UPGRADES_SCREEN_FIT_PRO_PACK").ToUpperInvariant();
        }
        else if (carUpgradeStatus.PackFitted == 1)
        {
          FitPackText.text = Language.Format("TEXT_UPGRADES_SCREEN_FIT_TUNING_PACK").ToUpperInvariant();
        }
 
        // We need to update the available packages
        int packagesAvailable = ProPacksAvailable();
        // Singular text for exactly one token, and the plural format with the count otherwise,
        // including 0.
        if (packagesAvailable == 1)
        {
          ProPacksAvailableText.text = Language.Format("TEXT_UPGRADES_SCREEN_PRO_PACK_AVAILABLE").ToUpperInvariant();
        }
        else
        {
          ProPacksAvailableText.text = Language.Format("TEXT_UPGRADES_SCREEN_PRO_PACKS_AVAILABLE", packagesAvailable).ToUpperInvariant();
        }
      }
    }
    else
    {
      UpdateButtonsStage = "not maxed out";
      ProPackIcon.color = Color.white;
      CarFullyUpgraded.SetActive(false);
      ProPackApply.SetActive(false);
      ProPackHighlight.SetActive(false);
    }
 
    UpdateButtonsStage = "watch video text";
    // The ad skip text needs both the video item and the global costs, which supply the minutes an
    // advert saves.
    if (UpgradeExpediteVideoItem == null || UpgradeDeliveryGlobalCosts == null)
    {
      WatchVideoText.text = Language.Get("TEXT_ADS_VIDEO_UNAVAILABLE");
      WatchVideoTimeBonusLozenge.SetActive(false);
    }
    else
    {
      WatchVideoText.text = Language.Get("TEXT_UPGRADES_SCREEN_DELIVER_ADSKIP");
      WatchVideoTimeBonusText.text = Language.Format("TEXT_MINUTES_ABBREVIATED", UpgradeDeliveryGlobalCosts.AdSavesDeliveryMinutes);
      WatchVideoTimeBonusLozenge.SetActive(true);
    }
  }
 
  private void ChangeVisibleNavPanel(GameObject activeButtonGroup)
  {
    // We turn off all the panels
    ButtonsUpgrade.SetActive(false);
    ButtonsDeliver.SetActive(false);
    ButtonsOtherDeliveryInProgress.SetActive(false);
    ButtonsFit.SetActive(false);
    ProPackApply.SetActive(false);
    CarFullyUpgraded.SetActive(false);
 
    // We activate the one we need
    activeButtonGroup.SetActive(true);
  }
 
  public void GoToCurrentDelivery(eUpgradeType defaultUpgrade = eUpgradeType.Braking)
  {
    // Prefers a delivery in transit, then one waiting to be fitted, then the given default.
    var inProgress = DeliveryInProgress();
    if (inProgress == null)
    {
      inProgress = DeliveryReady();
    }
 
    GoTo(inProgress ?? defaultUpgrade);            //Brakes are the default selection
  }
 
  private void GoTo(eUpgradeType type)
  {
    // Goes through the same handlers as the buttons, so a type locked out by a tuning pack is
    // silently ignored and the previous selection remains.
    switch (type)
    {
      case eUpgradeType.Braking:
        UI_BrakesPressed();
        break;
      case eUpgradeType.Weight:
        UI_WeightPressed();
        break;
      case eUpgradeType.Handling:
        UI_HandlingPressed();
        break;
      case eUpgradeType.Power:
        UI_PowerPressed();
        break;
    }
  }
 
  public void UI_GoToCurrentDelivery()
  {
    GoToCurrentDelivery();
  }
 
  private void UpdateEdgeTextNow()
  {
    // Boost = current lap time minus the predicted time for the selected type, floored at 0. For
    // example, 62.40 − 62.15 adds 0.25 to SessionEdge before formatting.
    if (CurrentUpgradeTime > 0f && NextUpgradeTimes[(int) UpgradeType] > 0f)
    {
      float time = CurrentUpgradeTime - NextUpgradeTimes[(int) UpgradeType];
      float boost = time > 0f ? time : 0f;
 
      string newEdgeText = SessionManager.FormatSessionEdge(SessionManager.Instance.SessionEdge + boost);
      if (EdgeBoostText.text != newEdgeText)
      {
        EdgeBoostText.text = newEdgeText;
        // A negative difference shows no boost. It is logged as an error when it exceeds 0.02 in
        // size, and only as info below that.
        if (time < 0f)
        {
          if (Mathf.Abs(time) > 0.02f)
          {
            Error("Not showing negative boost of {0} for upgrade {1}", time, UpgradeType);
          }
          else
          {
            Info("Not showing negative boost of {0} for upgrade {1}", time, UpgradeType);
          }
        }
      }
    }
  }
 
  private IEnumerator UpdateEdgeBoostTextCoroutine(eUpgradeType upgradeType, bool updateEdgeRating = false)
  {
    // Returns at once if a calculation is already running.
    if (UpdateEdgeBoostInProgress)
    {
      yield break;
    }
 
    UpdateEdgeBoostInProgress = true;
    // stage names the step reached. The finally block clears the guard on every exit and logs the
    // step if the calculation stopped without finishing.
    string stage = "calculate current upgrade lap time";
    try
    {
      var result = new LapCalculationResult();
      yield return CalculateCurrentUpgradeLapTimeCoroutine(result);
 
      if (result.Success == false)
      {
        Error("SessionManager.CalculateCurrentUpgradeLapTime() FAILED!");
        // stage is cleared before this early exit, so the failure is logged once here and not
        // again as an incomplete step.
        stage = null;
        yield break;
      }
 
      CurrentUpgradeTime = result.Time;
      Info("Calculated CurrentUpgradeTime: {0} for upgradeType: {1}, updateEdgeRating: {2}", CurrentUpgradeTime, upgradeType, updateEdgeRating);
 
      stage = "calculate next upgrade lap times";
      // For each of the four types, the car is advanced one level on a status from Copy() and a
      // lap time is calculated. Types that cannot increment, or whose calculation fails, record 0.
      for (int nextUpgradeNum = 0; nextUpgradeNum < NumUpgrades; ++nextUpgradeNum)
      {
        float time = 0f;
        CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus().Copy();
        if (carUpgradeStatus.CanIncrementUpgrade((eUpgradeType) nextUpgradeNum))
        {
          carUpgradeStatus.IncrementUpgrade((eUpgradeType) nextUpgradeNum);
 
          var nextLevelResult = new LapCalculationResult();
          yield return SessionManager.Instance.CalculateLapTimeCoroutine(nextLevelResult, carUpgradeStatus);
 
          if (nextLevelResult.Success)
          {
            time = nextLevelResult.Time;
          }
        }
 
        NextUpgradeTimes[nextUpgradeNum] = time;
      }
 
      if (updateEdgeRating)
      {
        stage = "recompute session edge";
        // Only when requested, after a fit or a tuning pack, is the session's edge rating moved to
        // the new current time.
        SessionManager.Instance.UpdateEdgeRating(CurrentUpgradeTime);
      }
 
      stage = "update edge text";
      UpdateEdgeTextNow();
      stage = null;
    }
    finally
    {
      UpdateEdgeBoostInProgress = false;
      if (stage != null)
      {
        Error("Only got to stage {0} in UpgradesScreen.UpdateEdgeBoostTextCoroutine()", stage.Quote());
      }
    }
  }
 
  private void UpdateBrakesWeightHandlingPower()
  {
    CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
 
    int stage;
    int level;
    CurrentCarUpgradeStageAndLevel(out stage, out level);
 
    // The arrow is shown by default and hidden only when the selected type is fully maxed.
    NextStageArrow.SetActive(true);
    // For example, brakes at stage 2 level 1 with no pack shows "BRAKES STAGE 2.1"; with a pack,
    // the stage number is wrapped in the pack's initial format.
    StageText.text = $"{GetLocalisedUpgradeTypeString(UpgradeType)} {Language.Format("TEXT_UPGRADES_SCREEN_STAGE")} {GetStageWithPackInitial(carUpgradeStatus, stage)}.{level}";
 
    if (level < 2)
    {
      NextStage.text = $"{Language.Format("TEXT_UPGRADES_SCREEN_STAGE")} {GetStageWithPackInitial(carUpgradeStatus, stage)}.{level + 1}";
    }
    else
    {
      int numStages = CarUpgrades.GetNumStages(carUpgradeStatus.PackFitted);
      // Past level 2, the next label moves to the next stage at level 0, or to the MAXED text on
      // the last stage.
      if (stage < numStages)
      {
        NextStage.text = $"{Language.Format("TEXT_UPGRADES_SCREEN_STAGE")} {GetStageWithPackInitial(carUpgradeStatus, (stage + 1))}.{0}";
      }
      else
      {
        NextStage.text = Language.Format("TEXT_UPGRADES_SCREEN_MAXED");
        NextStageArrow.SetActive(false);
      }
    }
 
    UpdateProgressBar(carUpgradeStatus, UpgradeType, MainProgressBar);
  }
 
  private string GetStageWithPackInitial(CarUpgradeStatus carUpgradeStatus, int stage)
  {
    string packInitial = stage.ToString();
    // Pack 0 shows the bare stage number. Pack 1 uses the pro pack initial format and packs 2 and
    // 3 the tuning pack one; other values also fall back to the bare number.
    switch (carUpgradeStatus.PackFitted)
    {
      case 1:
        packInitial = Language.Format("TEXT_UPGRADES_SCREEN_PRO_PACK_INITIAL", stage);
        break;
      case 2:
      case 3:
        packInitial = Language.Format("TEXT_UPGRADES_SCREEN_TUNING_PACK_INITIAL", stage);
        break;
    }
 
    return packInitial;
  }
 
  public static string GetLocalisedUpgradeTypeString(eUpgradeType upgradeType)
  {
    switch (upgradeType)
    {
      case eUpgradeType.Braking:
        return Language.Format("TEXT_UPGRADES_SCREEN_BRAKES").ToUpperInvariant();
      case eUpgradeType.Handling:
        return Language.Format("TEXT_UPGRADES_SCREEN_HANDLING").ToUpperInvariant();
      case eUpgradeType.Power:
        return Language.Format("TEXT_UPGRADES_SCREEN_POWER").ToUpperInvariant();
      case eUpgradeType.Weight:
        return Language.Format("TEXT_UPGRADES_SCREEN_WEIGHT").ToUpperInvariant();
      default:
        // Unknown values are logged and return a fixed placeholder instead of throwing.
        Error("Unrecogised upgrade type {0}", upgradeType.ToString());
        return "NOT RECOGNISED";
    }
  }
 
  private static Car CurrentCar()
  {
    var profile = ProfileManager.PlayerProfile;
    // Null when no profile is loaded; callers check for this.
    if (profile == null)
    {
      return null;
    }
 
    return profile.GetActiveCar();
  }
 
  private static CarUpgradeStatus CurrentCarUpgradeStatus()
  {
    Car car = CurrentCar();
 
    // With no car, this returns a new default status, so callers never receive null, but changes
    // to it are not kept anywhere.
    if (car == null)
    {
      Error("CurrentCar is null, returning default CarUpgradeStatus()");
      return new CarUpgradeStatus();
    }
 
    return car.CarInstance.Status.CarUpgradeStatus;
  }
 
  private CarUpgradeStatusDeliveries CurrentCarUpgradeStatusDeliveries()
  {
    Car car = CurrentCar();
 
    if (car == null)
    {
      Error("CurrentCar is null, returning default CarUpgradeStatusDeliveries()");
      // Same fallback as CurrentCarUpgradeStatus: an empty deliveries object when there is no
      // active car.
      return new CarUpgradeStatusDeliveries();
    }
 
    return car.CarInstance.Status.CarUpgradeStatusDeliveries;
  }
 
  private static bool CurrentCarUpgradeStageAndLevel(eUpgradeType upgradeType, out int stage, out int level)
  {
    CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
    return carUpgradeStatus.GetUpgradeStageAndLevel(upgradeType, out stage, out level);
  }
 
  private bool CurrentCarUpgradeStageAndLevel(out int stage, out int level)
  {
    // Shortcut for the selected upgrade type.
    return CurrentCarUpgradeStageAndLevel(UpgradeType, out stage, out level);
  }
 
  private int ProPacksAvailable()
  {
    // Tokens are stored per manufacturer and counted per car class. A missing manufacturer entry
    // counts as 0, but the profile and the active car are assumed to exist.
    var profile = ProfileManager.PlayerProfile;
    Car car = profile.GetActiveCar();
    ProPackTokens ppTokens = profile.GetProPackTokensForManufacturer(car.CarInstance.Item.ModelData.Manufacturer);
 
    if (ppTokens == null)
    {
      return 0;
    }
 
    return ppTokens.GetTokenCountForClass(car.CarInstance.Item.ModelData.Class);
  }
 
  private bool MaxedOutAllUpgrades()
  {
    int stage;
    int level;
    var carUpgradeStatus = CurrentCarUpgradeStatus();
    // Maxed means level 2 of the last stage for the current pack's stage count. Each applicable
    // type is checked, and the first that falls short returns false.
    int numStages = CarUpgrades.GetNumStages(carUpgradeStatus.PackFitted);
 
    carUpgradeStatus.GetUpgradeStageAndLevel(eUpgradeType.Braking, out stage, out level);
    if (level != 2 || stage != numStages)
    {
      return false;
    }
 
    // Handling is skipped under pack 3 and power under pack 2, because those packs retire that
    // type. For example, with pack 2 and three stages, brakes, handling and weight at 3.2 count as
    // maxed whatever power is.
    if (carUpgradeStatus.PackFitted != 3)
    {
      carUpgradeStatus.GetUpgradeStageAndLevel(eUpgradeType.Handling, out stage, out level);
      if (level != 2 || stage != numStages)
      {
        return false;
      }
    }
 
    if (carUpgradeStatus.PackFitted != 2)
    {
      carUpgradeStatus.GetUpgradeStageAndLevel(eUpgradeType.Power, out stage, out level);
      if (level != 2 || stage != numStages)
      {
        return false;
      }
    }
 
    carUpgradeStatus.GetUpgradeStageAndLevel(eUpgradeType.Weight, out stage, out level);
    if (level != 2 || stage != numStages)
    {
      return false;
    }
 
    return true;
  }
 
  private void RemoveCurrentCarUpgradeStatusDelivery()
  {
    CarUpgradeStatusDeliveries statusDeliveries = CurrentCarUpgradeStatusDeliveries();
 
    // Clears only the selected type's slot; the caller saves the profile.
    switch (UpgradeType)
    {
      case eUpgradeType.Braking:
        statusDeliveries.Braking = null;
        break;
      case eUpgradeType.Weight:
        statusDeliveries.Weight = null;
        break;
      case eUpgradeType.Handling:
        statusDeliveries.Handling = null;
        break;
      case eUpgradeType.Power:
        statusDeliveries.Power = null;
        break;
    }
  }
 
  private CarUpgradeStatusDelivery CurrentCarUpgradeStatusDelivery()
  {
    return CurrentCarUpgradeStatusDeliveries().Get(UpgradeType);
  }
 
  private static void CopyUpgradeStatusIntoDelivery(CarUpgradeStatus carUpgradeStatus, eUpgradeType upgradeType, CarUpgradeStatusDelivery carUpgradeStatusDelivery)
  {
    // -1 remains if the type matches no case, and those values are copied into the delivery as
    // they are.
    int stage = -1;
    int level = -1;
 
    switch (upgradeType)
    {
      case eUpgradeType.Braking:
        stage = carUpgradeStatus.BrakingStage;
        level = carUpgradeStatus.BrakingLevel;
        break;
      case eUpgradeType.Weight:
        stage = carUpgradeStatus.WeightStage;
        level = carUpgradeStatus.WeightLevel;
        break;
      case eUpgradeType.Handling:
        stage = carUpgradeStatus.HandlingStage;
        level = carUpgradeStatus.HandlingLevel;
        break;
      case eUpgradeType.Power:
        stage = carUpgradeStatus.PowerStage;
        level = carUpgradeStatus.PowerLevel;
        break;
    }
 
    carUpgradeStatusDelivery.Pack = carUpgradeStatus.PackFitted;
    carUpgradeStatusDelivery.Stage = stage;
    carUpgradeStatusDelivery.Level = level;
  }
 
  private bool CanUpgrade()
  {
    Car car = CurrentCar();
    if (car == null)
    {
      return false;
    }
 
    // True while the selected type can go up at least one level on the active car.
    CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
    return carUpgradeStatus.CanIncrementUpgrade(UpgradeType);
  }
 
  private bool NoUpgrade()
  {
    CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
    CarUpgradeStatusDelivery carUpgradeStatusDelivery = CurrentCarUpgradeStatusDelivery();
 
    int stage;
    int level;
    CurrentCarUpgradeStageAndLevel(out stage, out level);
 
    // The same test as UI_Fit's first check: there is no delivery for the selected type, or the
    // car already has its level.
    if (carUpgradeStatusDelivery == null ||
        carUpgradeStatusDelivery.AlreadyApplied(carUpgradeStatus.PackFitted, stage, level))
    {
      return true;
    }
 
    return false;
  }
 
  private void UpdateDeliveryIcons()
  {
    // Only the type recorded as in transit on the last timer update shows its icon; none shows
    // when nothing is in transit.
    BrakesDeliveryIcon.gameObject.SetActive(LastKnownDelivery == eUpgradeType.Braking && LastKnownDelivery.HasValue);
    WeightDeliveryIcon.gameObject.SetActive(LastKnownDelivery == eUpgradeType.Weight && LastKnownDelivery.HasValue);
    HandlingDeliveryIcon.gameObject.SetActive(LastKnownDelivery == eUpgradeType.Handling && LastKnownDelivery.HasValue);
    PowerDeliveryIcon.gameObject.SetActive(LastKnownDelivery == eUpgradeType.Power && LastKnownDelivery.HasValue);
  }
 
  private void UpdateNotificationIcons()
  {
    CarUpgradeStatusDeliveries deliveries = CurrentCarUpgradeStatusDeliveries();
 
    // Recomputed each frame: every type with an arrived, unfitted delivery shows its notification.
    BrakesNotification.gameObject.SetActive(deliveries.Ready(eUpgradeType.Braking));
    HandlingNotification.gameObject.SetActive(deliveries.Ready(eUpgradeType.Handling));
    WeightNotification.gameObject.SetActive(deliveries.Ready(eUpgradeType.Weight));
    PowerNotification.gameObject.SetActive(deliveries.Ready(eUpgradeType.Power));
  }
 
  private void UpdateDeliveryTimer()
  {
    // Do we have an upgrade in progress?
    // Display << current upgrade in box >> & Deliver in timer >>
    // Start Timer
    eUpgradeType? currentUpgradeDelivery = DeliveryInProgress();
 
    // A delivery was running last frame and none is now, so it has just arrived: the tutorial step
    // is marked done and the buttons switch to the fit panel.
    if (LastKnownDelivery.HasValue && currentUpgradeDelivery == null)
    {
      UpgradeDelivered = true;
      UpdateButtons();
    }
    else if (currentUpgradeDelivery != null)
    {
      var currentCarUpgradeStatusDelivery = CurrentCarUpgradeStatusDeliveries().Get(currentUpgradeDelivery.Value);
      if (currentCarUpgradeStatusDelivery == null)
      {
        return;
      }
 
      var serverUnixTime = ServerClock.ServerUnixTime;
      var secondsUntilDelivery = currentCarUpgradeStatusDelivery.DeliveredAt - serverUnixTime;
 
      string timeString = "00:00";
      if (secondsUntilDelivery > 0)
      {
        // Once the remaining time enters the free window, the lozenge is set to 0. The check on
        // the displayed value means this happens once, not every frame.
        if (IsDeliveryFree(secondsUntilDelivery))
        {
          if (DeliverNowCurrencyLozenge.CurrentlyDisplayedValue != 0)
          {
            Info("Deliver Now FREE, as {0}s <= {1}s (free time)", secondsUntilDelivery, FreeDeliveryTimeInSeconds());
            DeliverNowCurrencyLozenge.DisplayCurrency(0, Currency.eType.Gold);
          }
        }
 
        // For example, 125 s gives "02:05". Times at or below 0 stay "00:00".
        int minutes = secondsUntilDelivery / 60;
        int seconds = secondsUntilDelivery % 60;
        timeString = string.Format("{0:D2}:{1:D2}", minutes, seconds);
      }
 
      if (DeliverTimerButtonText != null && timeString != DeliverTimerButtonText.text)
      {
        DeliverTimerButtonText.text = timeString;
      }
 
      if (DeliveryInProgressTimerText != null && timeString != DeliveryInProgressTimerText.text)
      {
        DeliveryInProgressTimerText.text = timeString;
      }
    }
 
    // Written after the comparison above, so the next frame compares against this frame's value.
    LastKnownDelivery = currentUpgradeDelivery;
 
    UpdateDeliveryIcons();
  }
 
  private void UpdateRestoreCarButton()
  {
    CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
 
    // Restore is offered when any pack is fitted, or when no type can be upgraded further.
    if (carUpgradeStatus.PackFitted > 0)
    {
      RestoreCarButton.gameObject.SetActive(true);
      return;
    }
 
    bool canBraking = carUpgradeStatus.CanIncrementUpgrade(eUpgradeType.Braking);
    bool canWeight = carUpgradeStatus.CanIncrementUpgrade(eUpgradeType.Weight);
    bool canHandling = carUpgradeStatus.CanIncrementUpgrade(eUpgradeType.Handling);
    bool canPower = carUpgradeStatus.CanIncrementUpgrade(eUpgradeType.Power);
 
    if (!canBraking && !canWeight && !canHandling && !canPower)
    {
      RestoreCarButton.gameObject.SetActive(true);
    }
    else
    {
      RestoreCarButton.gameObject.SetActive(false);
    }
  }
 
  //================================================================
  // Command Stuffs
 
  private IEnumerator UpgradeCarPackCoroutine(GenericStatus status, string carVariant, int carVariantDiscriminator, int packRequested, int expectedPrice)
  {
    // Pack requests are charged in cash and reset the status to failure first. A valid response
    // applies the car, tokens and session state even when it also quotes a new price. Pack 1 also
    // notifies SessionManager through ProPackFitted.
    status.ResetToFail();
 
    int? newPrice = null;
    const string eventKey = "UpgradeCarPack";
 
    Info("{0}() cost: {1}, car: {2}:{3}, pack: {4}", eventKey, expectedPrice, carVariant, carVariantDiscriminator, packRequested);
    yield return new LogEventRequest()
                .SetEventKey(eventKey)
                .SetEventAttribute("carVariant", carVariant)
                .SetEventAttribute("carVariantDiscriminator", carVariantDiscriminator)
                .SetEventAttribute("packRequested", packRequested)
                .SetEventAttribute("cost", expectedPrice)
                .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Upgrades_CarPack)
                .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Upgrades_CarPack)
                .AwaitResponse(Topic.UpgradesScreen, ResponseFlags.None, response =>
                                                                         {
                                                                           if (!ValidResponse(response))
                                                                           {
                                                                             return;
                                                                           }
 
                                                                           Info("{0}() result ok");
 
                                                                           CurrencyManager.UpdateBalances(response);
                                                                           status.Set(eGenericStatus.Success);
 
                                                                           GSData scriptData = response.ScriptData;
                                                                           newPrice = scriptData.GetInt("newPrice");
                                                                           ProfileManager.UpdateOwnedCar(scriptData);
                                                                           ProfileManager.UpdateProPackTokens(scriptData);
                                                                           ProfileManager.UpdateSessionState(scriptData);
                                                                           if (packRequested == 1)
                                                                           {
                                                                             SessionManager.ProPackFitted();
                                                                           }
                                                                           ProfileManager.Save();
                                                                         });
 
    // A quoted price leads to a confirmation dialog and the same request repeated at that price;
    // the recursion continues while the server keeps quoting.
    if (newPrice != null)
    {
      // Note - NewPriceFromServerDialog returns the current value of car from the profile, NOT
      // the updated values - those are downloaded in the 2nd request.
      yield return NewPriceFromServerDialog.ShowCoroutine(status, gameObject, expectedPrice, newPrice.Value, payWithGold: false);
      if (status.Success)
      {
        yield return UpgradeCarPackCoroutine(status, carVariant, carVariantDiscriminator, packRequested, newPrice.Value);
      }
    }
  }
 
 
  private IEnumerator UpgradeCarDeliverCoroutine(GenericStatus status, string carVariant, int carVariantDiscriminator, eUpgradeType upgradeType, int expectedPrice)
  {
    // Starts at failure, so only a valid response marks success. The recursion below sends the
    // same status object again.
    status.Set(eGenericStatus.Fail);
 
    int? newPrice = null;
    const string eventKey = "UpgradeCarDeliver";
 
    yield return new LogEventRequest()
                .SetEventKey(eventKey)
                .SetEventAttribute("carVariant", carVariant)
                .SetEventAttribute("carVariantDiscriminator", carVariantDiscriminator)
                .SetEventAttribute("upgradeType", upgradeType.ToString())
                .SetEventAttribute("expectedPrice", expectedPrice)
                .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Upgrades_CarDelivery)
                .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Upgrades_CarDelivery)
                .AwaitResponse(Topic.UpgradesScreen, ResponseFlags.ShowOverlay, response =>
                                                                                {
                                                                                  if (!ValidResponse(response))
                                                                                  {
                                                                                    return;
                                                                                  }
 
                                                                                  CurrencyManager.UpdateBalances(response);
                                                                                  status.Set(eGenericStatus.Success);
 
                                                                                  GSData scriptData = response.ScriptData;
                                                                                  newPrice = scriptData.GetInt("newPrice");
                                                                                  ProfileManager.UpdateOwnedCar(scriptData);
                                                                                  ProfileManager.Save();
                                                                                });
    if (newPrice != null)
    {
      // Note - NewPriceFromServerDialog returns the current value of car from the profile, NOT
      // the updated values - those are downloaded in the 2nd request.
      yield return NewPriceFromServerDialog.ShowCoroutine(status, gameObject, expectedPrice, newPrice.Value, payWithGold: true);
      if (status.Success)
      {
        yield return UpgradeCarDeliverCoroutine(status, carVariant, carVariantDiscriminator, upgradeType, newPrice.Value);
      }
    }
  }
 
  private IEnumerator UpgradeCarCoroutine(GenericStatus status, string carVariant, int carVariantDiscriminator, eUpgradeType upgradeType, int expectedPrice)
  {
    status.Set(eGenericStatus.Fail);
 
    int? newPrice = null;
    const string eventKey = "UpgradeCar";
 
    yield return new LogEventRequest()
                .SetEventKey(eventKey)
                .SetEventAttribute("carVariant", carVariant)
                .SetEventAttribute("carVariantDiscriminator", carVariantDiscriminator)
                .SetEventAttribute("upgradeType", upgradeType.ToString())
                .SetEventAttribute("expectedPrice", expectedPrice)
                .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Upgrades_Car)
                .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Upgrades_Car)
                .AwaitResponse(Topic.UpgradesScreen, ResponseFlags.ShowOverlay, response =>
                                                                                {
                                                                                  if (!ValidResponse(response))
                                                                                  {
                                                                                    return;
                                                                                  }
 
                                                                                  CurrencyManager.UpdateBalances(response);
 
                                                                                  GSData scriptData = response.ScriptData;
                                                                                  // When the response carries a server time, the local
                                                                                  // clock is synchronised with it, with a missing
                                                                                  // offset treated as 0. The delivery countdown
                                                                                  // depends on this clock.
                                                                                  int? serverTime = scriptData.GetInt("serverTime");
                                                                                  if (serverTime != null)
                                                                                  {
                                                                                    double? serverTimeOffset = scriptData.GetDouble("serverTimeOffset");
                                                                                    ServerClock.Synchronise(serverTime.Value, serverTimeOffset ?? 0);
                                                                                  }
 
                                                                                  status.Set(eGenericStatus.Success);
                                                                                  newPrice = scriptData.GetInt("newPrice");
                                                                                  ProfileManager.UpdateOwnedCar(scriptData);
                                                                                  // Besides the car, a purchase also updates the
                                                                                  // lifetime currency statistics before saving.
                                                                                  ProfileManager.UpdateLifetimeCurrencyStats(scriptData);
                                                                                  ProfileManager.Save();
                                                                                });
    if (newPrice != null)
    {
      // Note - NewPriceFromServerDialog returns the current value of car from the profile, NOT
      // the updated values.
      yield return NewPriceFromServerDialog.ShowCoroutine(status, gameObject, expectedPrice, newPrice.Value, payWithGold: false);
      if (status.Success)
      {
        yield return UpgradeCarCoroutine(status, carVariant, carVariantDiscriminator, upgradeType, newPrice.Value);
      }
    }
  }
 
  private IEnumerator<YieldInstruction> UpgradeCarFitCoroutine(string carVariant, int carVariantDiscriminator, eUpgradeType upgradeType)
  {
    // This is not an iterator, so its body runs when called and the caller yields the returned
    // enumerator. The response sets the rank, the car and UpgradeFitted, and refreshes the restore
    // button.
    const string eventKey = "UpgradeCarFit";
 
    return new LogEventRequest()
                .SetEventKey(eventKey)
                .SetEventAttribute("carVariant", carVariant)
                .SetEventAttribute("carVariantDiscriminator", carVariantDiscriminator)
                .SetEventAttribute("upgradeType", upgradeType.ToString())
                .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Upgrades_CarFit)
                .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Upgrades_CarFit)
                .AwaitResponse(Topic.UpgradesScreen, ResponseFlags.ShowOverlay, delegate(LogEventResponse response)
                                                                                {
                                                                                  if (!ValidResponse(response))
                                                                                  {
                                                                                    return;
                                                                                  }
 
                                                                                  RankManager.SetRank(response.ScriptData);
                                                                                  ProfileManager.UpdateOwnedCar(response.ScriptData);
                                                                                  ProfileManager.Save();
 
                                                                                  CarUpgradeStatus carUpgradeStatus = CurrentCarUpgradeStatus();
                                                                                  CurrentCarUpgradeStageAndLevel(upgradeType, out int stage, out int level);
 
                                                                                  UpgradeFitted = true;
 
                                                                                  UpdateRestoreCarButton();
 
                                                                                  AnalyticsManager.OnUpgradeFit(upgradeType, carUpgradeStatus.PackFitted, stage, level);
                                                                                });
  }
 
  private IEnumerator<YieldInstruction> UpgradeCarWatchedAdCoroutine(GenericStatus status, string carVariant, int carVariantDiscriminator, eUpgradeType upgradeType)
  {
    // Because the method is not an iterator, the status is reset to failure as soon as it is
    // called.
    status.Set(eGenericStatus.Fail);
 
    const string eventKey = "UpgradeCarWatchedAd_0_160";
 
    return new LogEventRequest()
                .SetEventKey(eventKey)
                .SetEventAttribute("carVariant", carVariant)
                .SetEventAttribute("carVariantDiscriminator", carVariantDiscriminator)
                .SetEventAttribute("upgradeType", upgradeType.ToString())
                .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Upgrades_WatchAd)
                .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Upgrades_WatchAd)
                .AwaitResponse(Topic.UpgradesScreen, ResponseFlags.ShowOverlay, delegate(LogEventResponse response)
                                                                                {
                                                                                  if (!ValidResponse(response))
                                                                                  {
                                                                                    return;
                                                                                  }
 
                                                                                  status.Set(eGenericStatus.Success);
                                                                                  RankManager.SetRank(response.ScriptData);
                                                                                  ProfileManager.UpdateOwnedCar(response.ScriptData);
                                                                                  ProfileManager.Save();
                                                                                  // An advert shortens the delivery, so the local
                                                                                  // notification is rescheduled for the new arrival
                                                                                  // time.
                                                                                  ScheduleUpgradeLocalNotification();
                                                                                });
  }
 
  //================================================================
  // Camera shenanigans
 
  private void StartCameraPose(UpgradeScreenCameraPose pose, bool wheelTarget)
  {
    // Does nothing until the camera is found. The start pose is read from the live camera, so a
    // pose change mid-tween starts smoothly from wherever the camera is.
    if (MainCamera == null)
    {
      return;
    }
 
    FromCameraPose = GetCameraPose();
    ToCameraPose = pose;
 
    // rotate destination pose from initial rotation
    ToCameraPose.Rotation += CarRotation;
 
    if (CarPhysics != null)
    {
      if (wheelTarget)
      {
        // For a wheel target, the offset is rotated into car space and added to the wheel's world
        // position. Otherwise the offset is a point in the car's local space.
        ToCameraPose.Target =
          CarPhysics.transform.TransformDirection(pose.Target) + CarVisuals.WheelMeshes[CameraWheelIndex].transform.position;
      }
      else
      {
        ToCameraPose.Target = CarPhysics.transform.TransformPoint(pose.Target);
      }
    }
    else
    {
      // Without a car, the target does not move, and only the angles and the distance tween.
      ToCameraPose.Target = FromCameraPose.Target;
    }
 
    CameraTweenTime = 0f;
  }
 
  private UpgradeScreenCameraPose GetCameraPose()
  {
    UpgradeScreenCameraPose pose;
 
    // The pose's Height holds the pitch (Euler x) and Roll holds the Euler z angle. Distance is
    // measured to the tracked CameraTarget, not to whatever the camera is facing.
    Vector3 euler = MainCamera.transform.rotation.eulerAngles;
 
    pose.Rotation = euler.y;
    pose.Height = euler.x;
    pose.Roll = euler.z;
    pose.Distance = (CameraTarget - MainCamera.transform.position).magnitude;
    pose.FieldOfView = MainCamera.fieldOfView;
    pose.Target = CameraTarget;
 
    return pose;
  }
 
  private void UpdateCameraPose()
  {
    float oldTweenTime = CameraTweenTime;
 
    float delta = GetCameraDelta();
    UpdateCameraPose(delta);
 
    // Reacts once, on the frame the tween reaches 1, by computing the edge boost if either time is
    // still missing.
    if (CameraTweenTime == 1f && oldTweenTime != 1f)
    {
      if (CurrentUpgradeTime <= 0f || NextUpgradeTimes[(int) UpgradeType] <= 0f)
      {
        if (UpdateEdgeBoostAfterCamera)
        {
          StartCoroutine(UpdateEdgeBoostTextCoroutine(UpgradeType));
        }
      }
    }
  }
 
  private float GetCameraDelta()
  {
    // For example, with a 0.5 s duration a 16 ms frame adds 0.032, while a 100 ms frame is capped
    // at 0.0333, so a hitch slows the tween rather than letting it jump.
    CameraTweenTime += Mathf.Min(Time.deltaTime / CameraTweenDuration, 1.0f / 30.0f);
    CameraTweenTime = Mathf.Min(CameraTweenTime, 1f);
 
    return EasingFunctions.CubicEaseInOut(Mathf.Pow(CameraTweenTime, CameraTweenPower));
  }
 
  private void UpdateCameraPose(float t)
  {
    if (MainCamera == null)
    {
      return;
    }
 
    // rotate from_rotation -> to_rotation using shortest sweep
    float toRotation = MathUtils.EnsureAngleWithin180Degrees(ToCameraPose.Rotation, FromCameraPose.Rotation);
    float rotation = Mathf.Lerp(FromCameraPose.Rotation, toRotation, t);
 
    // pitch
    float toHeight = MathUtils.EnsureAngleWithin180Degrees(ToCameraPose.Height, FromCameraPose.Height);
    float height = Mathf.Lerp(FromCameraPose.Height, toHeight, t);
 
    // roll
    float toRoll = MathUtils.EnsureAngleWithin180Degrees(ToCameraPose.Roll, FromCameraPose.Roll);
    float roll = Mathf.Lerp(FromCameraPose.Roll, toRoll, t);
 
    // distance to target
    float distance = Mathf.Lerp(FromCameraPose.Distance, ToCameraPose.Distance, t);
 
    // field of view
    float fov = Mathf.Lerp(FromCameraPose.FieldOfView, HubCamera.FovZoomDefault, t);
 
    CameraTarget = Vector3.Lerp(FromCameraPose.Target, ToCameraPose.Target, t);
 
    MainCamera.transform.rotation = Quaternion.Euler(height, rotation, roll);
    // Rotating first and then backing off along the new forward vector keeps the camera at the set
    // distance from the target.
    MainCamera.transform.position = CameraTarget - MainCamera.transform.forward * distance;
    MainCamera.fieldOfView = fov;
  }
 
  private void ResetCameraPose()
  {
    if (MainCamera == null)
    {
      Warn("UpgradesScreen.ResetCameraPose() MainCamera == null");
      return;
    }
 
    // Captures the current height, roll, distance and field of view as the starting values for a
    // 0.5 s sine-eased tween back to the hub defaults.
    float fromCameraHeight = MainCamera.transform.position.y;
    float fromCameraRoll = MainCamera.transform.eulerAngles.z;
    float toCameraRoll = MathUtils.EnsureAngleWithin180Degrees(0f, fromCameraRoll);
 
    float fromCameraDist = (CameraTarget - MainCamera.transform.position).magnitude;
    float toCameraDist = (InitialCameraTarget - InitialCameraPos).magnitude;
 
    float currentFOV = MainCamera.fieldOfView;
    NewCoroutineLoop(0.5f, t =>
                           {
                             t = EasingFunctions.SineEaseInOut(t);
 
                             // move target back to hub default...
                             Vector3 target = Vector3.Lerp(CameraTarget, InitialCameraTarget, t);
 
                             // position
                             Vector3 pos = MainCamera.transform.position;
                             pos.y = Mathf.Lerp(fromCameraHeight, InitialCameraPos.y, t);
 
                             // distance
                             float dist = Mathf.Lerp(fromCameraDist, toCameraDist, t);
                             // Keeps the current horizontal direction to the target and sets only
                             // the height and the distance.
                             Vector3 dir = (target - pos).normalized;
                             pos = target - dir * dist;
 
                             MainCamera.transform.position = pos;
                             // LookAt resets the orientation every step, so the roll applied next
                             // is the interpolated value, not one that accumulates.
                             MainCamera.transform.LookAt(target);
 
                             // roll
                             float roll = Mathf.Lerp(fromCameraRoll, toCameraRoll, t);
                             MainCamera.transform.RotateAround(target, MainCamera.transform.forward, roll);
 
                             // field of view
                             MainCamera.fieldOfView = Mathf.Lerp(currentFOV, HubCamera.FovZoomDefault, t);
                           }).Start();
  }
 
  private int FreeDeliveryTimeInSeconds()
  {
    // -1 when global costs have not loaded; otherwise the free minutes times 60, for example 5
    // gives 300.
    if (UpgradeDeliveryGlobalCosts == null)
    {
      return -1;
    }
 
    int freeTimeInSeconds = UpgradeDeliveryGlobalCosts.ExpediteFreeMinutesRemaining * 60;
 
    return freeTimeInSeconds;
  }
 
  private int FreeDeliveryTimeInMinutes()
  {
    if (UpgradeDeliveryGlobalCosts == null)
    {
      return -1;
    }
 
    return UpgradeDeliveryGlobalCosts.ExpediteFreeMinutesRemaining;
  }
 
  private bool IsDeliveryFree(int deliveryTimeInFutureInSeconds)
  {
    // Without global costs, nothing is free. Otherwise a delivery due within the free minutes
    // costs nothing, with the boundary inclusive.
    if (UpgradeDeliveryGlobalCosts == null)
    {
      return false;
    }
 
    var freeTimeInSeconds = UpgradeDeliveryGlobalCosts.ExpediteFreeMinutesRemaining * 60;
    var isFree = deliveryTimeInFutureInSeconds <= freeTimeInSeconds;
    return isFree;
  }
 
  private int TimeForDeliveryInSeconds()
  {
    // Converts the minute figure; for example, 15 minutes gives 900 seconds.
    return TimeForDeliveryInMinutes() * 60;
  }
 
  private int TimeForDeliveryInMinutes()
  {
    if (UpgradeDeliveryCosts == null)
    {
      return -1;
    }
 
    // Delivery time is looked up for the level the type would reach, which is the status after one
    // increment under the same pack.
    CarUpgradeStatus nextCarUpgradeStatus = CurrentCarUpgradeStatus().Copy();
    nextCarUpgradeStatus.IncrementUpgrade(UpgradeType);
    nextCarUpgradeStatus.GetUpgradeStageAndLevel(UpgradeType, out int nextStage, out int nextLevel);
 
    int timeInMinutes = UpgradeDeliveryCosts.GetDeliveryTimeMinutes(nextCarUpgradeStatus.PackFitted, UpgradeType, nextStage, nextLevel);
    return timeInMinutes;
  }
 
  private int CostForDeliverNow()
  {
    if (UpgradeDeliveryCosts == null)
    {
      return -1;
    }
 
    // The gold price to skip the wait, looked up for the level being delivered, the same way as
    // the delivery time; -1 when costs have not loaded.
    CarUpgradeStatus nextCarUpgradeStatus = CurrentCarUpgradeStatus().Copy();
    nextCarUpgradeStatus.IncrementUpgrade(UpgradeType);
    nextCarUpgradeStatus.GetUpgradeStageAndLevel(UpgradeType, out int nextStage, out int nextLevel);
 
    int cost = UpgradeDeliveryCosts.GetSkipCost(nextCarUpgradeStatus.PackFitted, UpgradeType, nextStage, nextLevel);
    return cost;
  }
 
  private int CostForNextUpgrade()
  {
    if (UpgradeCosts == null)
    {
      return -1;
    }
 
    // -1 when the type cannot go higher, which callers treat the same way as missing costs.
    if (!CanUpgrade())
    {
      return -1;
    }
 
    // The cash price for the level the type would reach next, under the current pack.
    CarUpgradeStatus nextCarUpgradeStatus = CurrentCarUpgradeStatus().Copy();
    nextCarUpgradeStatus.IncrementUpgrade(UpgradeType);
    nextCarUpgradeStatus.GetUpgradeStageAndLevel(UpgradeType, out int nextStage, out int nextLevel);
 
    int cost = UpgradeCosts.GetCost(nextCarUpgradeStatus.PackFitted, UpgradeType, nextStage, nextLevel);
    return cost;
  }
 
  private int CostForPack(int pack)
  {
    // Pack 1 uses the pro pack price and packs 2 and 3 share the tuning pack price; any other
    // value returns -1.
    switch (pack)
    {
      case 1:
        return UpgradeCosts.ProPack.Cost;
      case 2:
      case 3:
        return UpgradeCosts.TuningPack.Cost;
    }
 
    return -1;
  }
 
  private bool HasUpgradeCosts()
  {
    // The buy button needs all three tables; SetupScreenCoroutine fills them together.
    return UpgradeDeliveryGlobalCosts != null && UpgradeDeliveryCosts != null && UpgradeCosts != null;
  }
 
  /// <summary>
  /// Static immediate-mode GUI, redrawn on each call. Buttons change the active car's upgrade
  /// status through ForceChange, and one server command is sent at the end if anything changed.
  /// </summary>
  [DebugPanelManualGUI]
  private static void RenderDebugPanel()
  {
    var profile = ProfileManager.PlayerProfile;
    if (profile == null)
    {
      using (new GuiEnable(false))
      {
        GUILayout.Label("No player profile!");
      }
      return;
    }
 
    Car car = profile.GetActiveCar();
    if (car == null)
    {
      using (new GuiEnable(false))
      {
        GUILayout.Label("No active car!");
      }
      return;
    }
 
    CarUpgradeStatus carUpgradeStatus = car.CarInstance.Status.CarUpgradeStatus;
 
    // Section that let's us change the Pro Pack we are on - for Dev purposes only
    carUpgradeStatus = ShowPacksDebug(carUpgradeStatus);
 
    // Code to upgrade to whatever level we need it
    carUpgradeStatus = ShowProgressForUpgrade(carUpgradeStatus, eUpgradeType.Braking);
 
    // As on the screen, the handling row is hidden under pack 3 and the power row under pack 2.
    if (carUpgradeStatus.PackFitted != 3)
    {
      carUpgradeStatus = ShowProgressForUpgrade(carUpgradeStatus, eUpgradeType.Handling);
    }
 
    carUpgradeStatus = ShowProgressForUpgrade(carUpgradeStatus, eUpgradeType.Weight);
 
    if (carUpgradeStatus.PackFitted != 2)
    {
      carUpgradeStatus = ShowProgressForUpgrade(carUpgradeStatus, eUpgradeType.Power);
    }
 
    GUILayout.BeginHorizontal();
    if (GUILayout.Button("Remove All Upgrades"))
    {
      // -int.MaxValue and int.MaxValue ask IncrementUpgrade to move each type all the way down or
      // up.
      carUpgradeStatus = ForceChange(carUpgradeStatus, eUpgradeType.Braking, -int.MaxValue);
      carUpgradeStatus = ForceChange(carUpgradeStatus, eUpgradeType.Handling, -int.MaxValue);
      carUpgradeStatus = ForceChange(carUpgradeStatus, eUpgradeType.Weight, -int.MaxValue);
      carUpgradeStatus = ForceChange(carUpgradeStatus, eUpgradeType.Power, -int.MaxValue);
    }
 
    if (GUILayout.Button("Full Upgrade"))
    {
      carUpgradeStatus = ForceChange(carUpgradeStatus, eUpgradeType.Braking, int.MaxValue);
      carUpgradeStatus = ForceChange(carUpgradeStatus, eUpgradeType.Handling, int.MaxValue);
      carUpgradeStatus = ForceChange(carUpgradeStatus, eUpgradeType.Weight, int.MaxValue);
      carUpgradeStatus = ForceChange(carUpgradeStatus, eUpgradeType.Power, int.MaxValue);
    }
    GUILayout.EndHorizontal();
 
    ProPackTokens ppTokens = profile.GetProPackTokensForManufacturer(car.CarInstance.Item.ModelData.Manufacturer);
    if (ppTokens != null)
    {
      int numTokens = ppTokens.GetTokenCountForClass(car.CarInstance.Item.ModelData.Class);
      GUILayout.Label(string.Format("Pro Pack Tokens: {0}", numTokens));
      GUILayout.BeginHorizontal();
      if (GUILayout.Button("-1", GUILayout.Width(50)))
      {
        ForceChangeProPackTokenCount(-1);
      }
      if (GUILayout.Button("+1", GUILayout.Width(50)))
      {
        ForceChangeProPackTokenCount(1);
      }
 
      GUILayout.EndHorizontal();
    }
    else
    {
      GUILayout.Label("Error getting pro pack token information");
    }
 
    // The status is sent as it stands after this draw's changes, and the flag is then cleared so
    // the next draw does not send again.
    if (SendCommand)
    {
      SendCommandCarUpgrades(carUpgradeStatus, car.CarInstance.Item.CarVariantID, car.CarInstance.CarID);
    }
    SendCommand = false;
  }
 
  private static void ForceChangeProPackTokenCount(int amount)
  {
    var profile = ProfileManager.PlayerProfile;
    Car car = profile.GetActiveCar();
    ProPackTokens ppTokens = profile.GetProPackTokensForManufacturer(car.CarInstance.Item.ModelData.Manufacturer);
    // Changes only a class that already has an entry, never goes below 0, and then sends all of
    // the profile's pro pack tokens.
    if (ppTokens != null && ppTokens.Classes.ContainsKey(car.CarInstance.Item.ModelData.Class))
    {
      ppTokens.Classes[car.CarInstance.Item.ModelData.Class] = Mathf.Max(ppTokens.Classes[car.CarInstance.Item.ModelData.Class] + amount, 0);
      ProPackTokensManager.SendCommandProPackTokens(profile.ProPacks);
    }
  }
 
  private static CarUpgradeStatus ShowPacksDebug(CarUpgradeStatus carUpgradeStatus)
  {
    string packFittedTitle = string.Empty;
    // Pack labels used in the debug panel: 0 Base, 1 Pro, 3 Power, 2 Handling.
    switch (carUpgradeStatus.PackFitted)
    {
      case 0:
        packFittedTitle = "Base Pack";
        break;
      case 1:
        packFittedTitle = "Pro Pack";
        break;
      case 3:
        packFittedTitle = "Power Pack";
        break;
      case 2:
        packFittedTitle = "Handling Pack";
        break;
    }
 
    GUILayout.Label(string.Format("Pack Fitted: {0}", packFittedTitle));
 
    GUILayout.BeginHorizontal();
    if (GUILayout.Button("Fit Base Pack"))
    {
      carUpgradeStatus = ForceChange(carUpgradeStatus, 0);
    }
 
    if (GUILayout.Button("Fit Pro Pack"))
    {
      carUpgradeStatus = ForceChange(carUpgradeStatus, 1);
    }
 
    if (GUILayout.Button("Fit Power Pack"))
    {
      carUpgradeStatus = ForceChange(carUpgradeStatus, 3);
    }
 
    if (GUILayout.Button("Fit Handling Pack"))
    {
      carUpgradeStatus = ForceChange(carUpgradeStatus, 2);
    }
 
    GUILayout.EndHorizontal();
    return carUpgradeStatus;
  }
 
  private static CarUpgradeStatus ShowProgressForUpgrade(CarUpgradeStatus carUpgradeStatus, eUpgradeType upgradeType)
  {
    GUILayout.BeginHorizontal();
 
    int numStages = CarUpgrades.GetNumStages(carUpgradeStatus.PackFitted);
 
    int currentStage, currentLevel;
    carUpgradeStatus.GetUpgradeStageAndLevel(upgradeType, out currentStage, out currentLevel);
 
    GUILayout.Label(upgradeType.ToString(), GUILayout.Width(100));
    if (GUILayout.Button("<<", GUILayout.Width(50)))
    {
      carUpgradeStatus = ForceChange(carUpgradeStatus, upgradeType, -int.MaxValue);
    }
 
    if (GUILayout.Button("--", GUILayout.Width(50)))
    {
      carUpgradeStatus = ForceChange(carUpgradeStatus, upgradeType, -4);
    }
 
    if (GUILayout.Button("-", GUILayout.Width(50)))
    {
      carUpgradeStatus = ForceChange(carUpgradeStatus, upgradeType, -1);
    }
 
    int index = 1;
    GUILayout.Space(20f);
    // Draws three toggles per stage (levels 0 to 2). A toggle is on when its index is within the
    // pip count from UpdateProgressBar's formula, and the return values are discarded, so the
    // toggles only display.
    for (int stage = 1; stage <= numStages; ++stage)
    {
      for (int level = 0; level <= 2; level++)
      {
        GUILayout.Toggle(index <= ((currentStage - 1) * 3) + (currentLevel + 1), string.Empty, GUILayout.Width(10));
        index++;
      }
 
      GUILayout.Space(20f);
    }
 
    if (GUILayout.Button("+", GUILayout.Width(50)))
    {
      carUpgradeStatus = ForceChange(carUpgradeStatus, upgradeType, 1);
    }
 
    if (GUILayout.Button("++", GUILayout.Width(50)))
    {
      carUpgradeStatus = ForceChange(carUpgradeStatus, upgradeType, 4);
    }
 
    if (GUILayout.Button(">>", GUILayout.Width(50)))
    {
      carUpgradeStatus = ForceChange(carUpgradeStatus, upgradeType, int.MaxValue);
    }
 
    GUILayout.EndHorizontal();
    return carUpgradeStatus;
  }
 
  private static CarUpgradeStatus ForceChange(CarUpgradeStatus carUpgradeStatus, eUpgradeType upgradeType, int amount)
  {
    // Moves the type by the given number of levels and marks the panel to send the result.
    carUpgradeStatus.IncrementUpgrade(upgradeType, amount);
    SendCommand = true;
    return carUpgradeStatus;
  }
 
  private static CarUpgradeStatus ForceChange(CarUpgradeStatus carUpgradeStatus, int pack)
  {
    // Pack values are clamped to 0 to 3, and the status is then validated before sending.
    carUpgradeStatus.PackFitted = Mathf.Clamp(pack, 0, 3);
    carUpgradeStatus.Validate();
    SendCommand = true;
    return carUpgradeStatus;
  }
 
  private static void SendCommandCarUpgrades(CarUpgradeStatus carUpgradeStatus, string carVariant, int carVariantDiscriminator)
  {
    // The payload carries stage and level for each of the four types, plus the pack and the car
    // identifiers.
    var data = new GSRequestData();
 
    var brakesData = new GSData(new Dictionary<string, object>
                                {
                                  { "stage", carUpgradeStatus.BrakingStage }, { "level", carUpgradeStatus.BrakingLevel }
                                });
 
    var handlingData = new GSData(new Dictionary<string, object>
                                  {
                                    { "stage", carUpgradeStatus.HandlingStage }, { "level", carUpgradeStatus.HandlingLevel }
                                  });
 
    var weightData = new GSData(new Dictionary<string, object>
                                {
                                  { "stage", carUpgradeStatus.WeightStage }, { "level", carUpgradeStatus.WeightLevel }
                                });
 
    var powerData = new GSData(new Dictionary<string, object>
                               {
                                 { "stage", carUpgradeStatus.PowerStage }, { "level", carUpgradeStatus.PowerLevel }
                               });
 
    data.AddObject("brakes", brakesData);
    data.AddObject("handling", handlingData);
    data.AddObject("weight", weightData);
    data.AddObject("power", powerData);
    data.AddNumber("pack", carUpgradeStatus.PackFitted);
    data.AddString("carVariant", carVariant);
    data.AddNumber("carVariantDiscriminator", carVariantDiscriminator);
 
    SendCommandToServer(data);
  }
 
  private static void SendCommandToServer(GSRequestData data)
  {
    var eventKey = "DevsAwesomeServerHacks";
 
    // Sent without waiting. A valid reply updates the car, saves, and sets ForceUpdateScreen so
    // the screen redraws on its next Update.
    new LogEventRequest()
      .SetEventKey(eventKey)
      .SetEventAttribute("action", "UpgradeCar")
      .SetEventAttribute("intValue", 0)
      .SetEventAttribute("stringValue", string.Empty)
      .SetEventAttribute("json", data)
      .LogResponse(Topic.UpgradesScreen, response =>
                                         {
                                           if (response.HasErrors)
                                           {
                                             return;
                                           }
 
                                           GSData scriptData = response.ScriptData;
                                           if (scriptData == null)
                                           {
                                             Error("response.ScriptData is null but it shouldn't be, there is probably a problem with the server-side script");
                                             return;
                                           }
 
                                           ProfileManager.UpdateOwnedCar(scriptData);
                                           ProfileManager.Save();
                                           ForceUpdateScreen = true;
                                         });
  }
 
  private void ScheduleUpgradeLocalNotification()
  {
    CarUpgradeStatusDelivery carUpgradeStatusDelivery = CurrentCarUpgradeStatusDelivery();
    if (carUpgradeStatusDelivery == null)
    {
      return;
    }
 
    // Seconds until the selected type's delivery arrives by the server clock. A notification is
    // scheduled only while that is positive; otherwise any existing one is cancelled.
    int available = carUpgradeStatusDelivery.DeliveredAt - ServerClock.ServerUnixTime;
    if (available > 0)
    {
      HutchSingleton<NotificationsManager>.Get.SetupUpgradeNotification(CurrentCar(), UpgradeType, available);
    }
    else
    {
      HutchSingleton<NotificationsManager>.Get.CancelUpgradeNotification(CurrentCar(), UpgradeType);
    }
  }
 
  private void CancelUpgradeLocalNotification()
  {
    HutchSingleton<NotificationsManager>.Get.CancelUpgradeNotification(CurrentCar(), UpgradeType);
  }
 
  //=============
  IEnumerator FitUpgradePizazz()
  {
    // Animates the car after a fit and returns at once if the car is missing. InPizazzCoroutine is
    // set while it plays and cleared on every path, including when CarVisuals disappears
    // mid-animation.
    if (CarVisuals == null)
    { yield break; }
    if (CarPhysics == null)
    { yield break; }
 
    InPizazzCoroutine = true;
 
    switch (UpgradeType)
    {
      case eUpgradeType.Braking:
        EmitParticles(CarVisuals.WheelMeshes[CarWheel.FrontRight].transform.position, WheelParticles, 50);
        // Random.Range with ints 0 and 2 returns 0 or 1, so the rock direction is −1 or +1.
        float carRockDir = UnityEngine.Random.Range(0, 2) * 2 - 1;
        float carRockDuration = 3 * Mathf.PI;
        float carRockTimer = carRockDuration;
        // The timer starts at 3π and drops by 8 per second, about 1.18 s in all. The roll is a
        // sine wave whose size shrinks linearly to 0, starting at up to 3 and giving one and a
        // half swings.
        while (carRockTimer > 0f)
        {
          if (CarVisuals == null)
          { InPizazzCoroutine = false; yield break; }
          carRockTimer -= Time.deltaTime * 8;
          carRockTimer = Mathf.Max(carRockTimer, 0f);
          float roll = Mathf.Sin(carRockTimer) * carRockTimer / carRockDuration * carRockDir * 3;
          CarVisuals.ApplyBodyRollTransform(Vector3.zero, 0f, roll);
 
          // Wheel speed follows half a sine over the animation, peaking at 6 midway and 0 at both
          // ends.
          float wheelSpeed = Mathf.Sin(carRockTimer / carRockDuration * Mathf.PI) * 6;
          CarVisuals.UpdateVisualWheels(CarPhysics.WheelColliders, wheelSpeed, 0, 0);
          yield return null;
        }
 
        break;
 
      case eUpgradeType.Weight:
        EmitParticles(CarVisuals.VisualBodyTransform.position, BodyParticles, 50);
        carRockDir = UnityEngine.Random.Range(0, 2) * 2 - 1;
        carRockDuration = 3 * Mathf.PI;
        carRockTimer = carRockDuration;
        while (carRockTimer > 0f)
        {
          if (CarVisuals == null)
          { InPizazzCoroutine = false; yield break; }
          carRockTimer -= Time.deltaTime * 8;
          carRockTimer = Mathf.Max(carRockTimer, 0f);
          float roll = Mathf.Sin(carRockTimer) * carRockTimer / carRockDuration * carRockDir * 3;
          CarVisuals.ApplyBodyRollTransform(Vector3.zero, 0f, roll);
          yield return null;
        }
 
        break;
 
      case eUpgradeType.Handling:
        EmitParticles(CarVisuals.VisualBodyTransform.position, BodyParticles, 50);
        carRockDir = UnityEngine.Random.Range(0, 2) * 2 - 1;
        carRockDuration = 3 * Mathf.PI;
        carRockTimer = carRockDuration;
        while (carRockTimer > 0f)
        {
          if (CarVisuals == null)
          { InPizazzCoroutine = false; yield break; }
          carRockTimer -= Time.deltaTime * 8;
          carRockTimer = Mathf.Max(carRockTimer, 0f);
          float roll = Mathf.Sin(carRockTimer) * carRockTimer / carRockDuration * carRockDir * 3;
          CarVisuals.ApplyBodyRollTransform(Vector3.zero, 0f, roll);
 
          // The front wheels steer against the roll at 15 times its value, so the wheels swing
          // with the body.
          CarPhysics.WheelColliders[CarWheel.FrontLeft].steerAngle = -roll * 15;
          CarPhysics.WheelColliders[CarWheel.FrontRight].steerAngle = -roll * 15;
          yield return null;
        }
 
        break;
 
      case eUpgradeType.Power:
        EmitParticles(CarVisuals.VisualBodyTransform.position, BodyParticles, 50);
        carRockDir = UnityEngine.Random.Range(0, 2) * 2 - 1;
        carRockDuration = 3 * Mathf.PI;
        carRockTimer = carRockDuration;
        while (carRockTimer > 0f)
        {
          if (CarVisuals == null)
          { InPizazzCoroutine = false; yield break; }
          carRockTimer -= Time.deltaTime * 8;
          carRockTimer = Mathf.Max(carRockTimer, 0f);
          // Power pitches the body with amplitude 1.5 about the car's right axis, with a smaller
          // roll (0.5) at half the frequency.
          float pitch = Mathf.Sin(carRockTimer) * carRockTimer / carRockDuration * -1.5f;
          float roll = Mathf.Sin(carRockTimer * 0.5f) * carRockTimer / carRockDuration * carRockDir * 0.5f;
          CarVisuals.ApplyBodyRollTransform(CarVisuals.transform.right, pitch, roll);
 
 
          yield return null;
        }
 
        break;
    }
 
    InPizazzCoroutine = false;
  }
 
  private void EmitParticles(Vector3 pos, ParticleSystem ps, int count)
  {
    // Moves the shared particle system to the position and emits a burst there; a missing system
    // is skipped.
    if (ps != null)
    {
      ps.transform.position = pos;
      ps.Emit(count);
    }
  }
 
  //=================================================================================
  // helpers
 
  private static bool ValidResponse(LogEventResponse response)
  {
    // A response counts only when it has no errors and carries script data; the response handlers
    // here read that data.
    if (response.HasErrors)
    {
      return false;
    }
 
    GSData scriptData = response.ScriptData;
    if (scriptData == null)
    {
      Error("response.ScriptData is null but it shouldn't be, there is probably a problem with the server-side script");
      return false;
    }
 
    return true;
  }
 
  private static void Info(string format, params object[] args)
  {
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
