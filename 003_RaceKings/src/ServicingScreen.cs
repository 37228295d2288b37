/*
 * Shows the active car's service state and lets the player pay cash to start a service, pay gold
 * to finish a running one, or watch an advert for extra laps or minutes off. Start draws the
 * screen once and then fetches the global and per-model cost tables into static fields. Until they
 * arrive, the static cost helpers return -1 and the matching buttons stay disabled or show no
 * price. Each frame, Update compares server time with LastUTCNow; when the second changes it
 * checks whether a service has just ended and redraws either the info panels (no service running)
 * or the countdown panels. Button handlers start coroutines that send GameSparks LogEventRequests,
 * apply the returned currency and car data to the profile and then redraw, while advert rewards
 * arrive through the SelreMex events subscribed in Awake and removed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.UI;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class ServicingScreen : UIScreen
{
	/// <summary>
	/// Picks the nav-panel set and the exit path. PostRace shows the countdown timer, hides the
	/// back button and, after a fast service, moves on to the slam or betting screen.
	/// </summary>
	public enum eScreenMode
	{
		Standard,
		PostRace,
		PreRace
	}

	/// <summary>
	/// Seconds passed to the post-race countdown timer in Start.
	/// </summary>
	private const float MAX_TIME = 10f;

	private const Topic LogTopic = Topic.Service;

	/// <summary>
	/// Read in Start to set the back button and the timer, so it must be assigned before Start
	/// runs.
	/// </summary>
	public ServicingScreen.eScreenMode ScreenMode;

	[SerializeField]
	private float ServiceAnimationDuration = 0.75f;

	[SerializeField]
	private Text LargeServiceStatusText;

	[SerializeField]
	private CountdownTimer Timer;

	[SerializeField]
	private GameObject InfoPanelsRoot;

	[SerializeField]
	private GameObject CountdownPanelRoot;

	[SerializeField]
	private Text LapCountText;

	/// <summary>
	/// Becomes true once server time reaches a non-zero ServiceCompletionTime. Only its change from
	/// false to true starts WaitForServicingFinished.
	/// </summary>
	private bool FinishedWaiting;

	/// <summary>
	/// True while FastServiceCoroutine runs. It stops the per-second redraw, and it makes
	/// UpdateScreenInfo take the countdown branch even after the completion time has dropped to 0.
	/// </summary>
	private bool IsAnimatingService;

	/// <summary>
	/// UTC time at which Update re-enables nav button 0 after an advert rate check refused a video;
	/// default(DateTime) means nothing is pending.
	/// </summary>
	private DateTime EnableWatchVideoButtonAt;

	/// <summary>
	/// Advert store items, each looked up once in Awake; the per-class lap items are chosen in
	/// GetActiveCarW2ELapsVideoItem.
	/// </summary>
	private StoreManager.StoreItem m_serviceExpediteVideoItem;

	private StoreManager.StoreItem m_serviceClassAVideoItem;

	private StoreManager.StoreItem m_serviceClassBVideoItem;

	private StoreManager.StoreItem m_serviceClassCVideoItem;

	private StoreManager.StoreItem m_serviceClassSVideoItem;

	/// <summary>
	/// Info panels receive the durability ratio, and countdown panels receive the fraction of the
	/// service already done.
	/// </summary>
	private IServicingPanel[] InfoPanels;

	private IServicingPanel[] CountdownPanels;

	/// <summary>
	/// Shared by the static cost helpers. They are null until TheStartCoroutine succeeds and are
	/// reset in Awake and OnDestroy, so a new screen never reads another screen's tables.
	/// </summary>
	public static ServicingGlobalCosts ServicingGlobalCosts;

	public static ServicingModelCosts ServicingModelCosts;

	/// <summary>
	/// Set after the cost fetch from PackFitted &gt;= 1 and false before it. It selects the
	/// pro-pack video cooldown and the lap reward.
	/// </summary>
	public static bool HasProPack;

	/// <summary>
	/// Last server Unix second this screen processed. A redraw happens only when server time
	/// differs from it, so setting it to 0 forces a redraw on the next frame.
	/// </summary>
	public int LastUTCNow { get; private set; }

	/// <summary>
	/// Gold needed to finish the current service now. For example, a completion time of 1000 and a
	/// LastUTCNow of 400 pass 600 seconds to the cost helper; with no active car the cost is 0.
	/// </summary>
	public string FastServiceCostString {
		get {
			return Currency.Hard(ServicingScreen.ActiveCar == null ? 0 : ServicingScreen.GetCurrentGoldServicingExpediteCost(ServicingScreen.ActiveCar.CarInstance.Timers.ServiceCompletionTime - this.LastUTCNow));
		}
	}

	private static Car ActiveCar {
		get {
			return ProfileManager.PlayerProfile.GetActiveCar();
		}
	}

	/// <summary>
	/// After the EventFeedExplained onboarding flag is set, this is always true. Before that, it is
	/// true only when the active car is being serviced or needs a service for the current track's
	/// lap count.
	/// </summary>
	public static bool CanShowServicingScreen()
	{
		if (Ftue.IsFlagSet(eOnboardingFlag.EventFeedExplained)) {
			return true;
		}
		int laps = SimpleSingleton<SessionManager>.Instance.CurrentTrackData(RaceEventManager.CurrentRaceEventBase).Laps;
		Car activeCar = ServicingScreen.ActiveCar;
		Car.ServicingStatus servicingStatus = activeCar.CanRace(laps);
		if (servicingStatus == Car.ServicingStatus.IsBeingServiced || servicingStatus == Car.ServicingStatus.NeedsService) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// The static cost tables are cleared before base.Awake. Both panel roots are activated before
	/// the panel lookup, and UpdateScreenInfo later hides one of them. The two SelreMex
	/// subscriptions are removed in OnDestroy.
	/// </summary>
	protected override void Awake()
	{
		ServicingScreen.ServicingGlobalCosts = null;
		ServicingScreen.ServicingModelCosts = null;
		base.Awake();
		LastUTCNow = ServerClock.ServerUnixTime;
		InfoPanelsRoot.SetActive(true);
		CountdownPanelRoot.SetActive(true);
		InfoPanels = InfoPanelsRoot.GetComponentsInChildrenAssignableTo<IServicingPanel>();
		CountdownPanels = CountdownPanelRoot.GetComponentsInChildrenAssignableTo<IServicingPanel>();
		m_serviceExpediteVideoItem = StoreManager.Get.FindStoreItem("Servicing", "Servicing_Expedite_W2E");
		m_serviceClassAVideoItem = StoreManager.Get.FindStoreItem("Servicing", "Servicing_ClassA_W2E");
		m_serviceClassBVideoItem = StoreManager.Get.FindStoreItem("Servicing", "Servicing_ClassB_W2E");
		m_serviceClassCVideoItem = StoreManager.Get.FindStoreItem("Servicing", "Servicing_ClassC_W2E");
		m_serviceClassSVideoItem = StoreManager.Get.FindStoreItem("Servicing", "Servicing_ClassS_W2E");
		SelreMex.IncentivePerformed += OnIncentivePerformed;
		SelreMex.UpdateVideoDetails += OnUpdateVideoDetails;
	}

	protected override void Start()
	{
		base.Start();
		// Draws once with whatever tables are loaded, which may be none; the coroutine below then
		// fetches them.
		UpdateScreenInfo();
		NavbarHasBackButton = (this.ScreenMode != ServicingScreen.eScreenMode.PostRace);
		Timer.gameObject.SetActive(this.ScreenMode == ServicingScreen.eScreenMode.PostRace);
		if (this.ScreenMode == ServicingScreen.eScreenMode.PostRace) {
			Timer.StartTimer(MAX_TIME);
		}
		// Runs after the first draw, so the screen shows unknown costs until the fetch completes.
		base.StartCoroutine(TheStartCoroutine());
	}

	/// <summary>
	/// Redraws at most once per server second, then re-enables the watch-video button when the
	/// delay set by a refused rate check has passed.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		UpdateLastUTCAndScreenInfo();
		if (EnableWatchVideoButtonAt != default(DateTime) && DateTime.UtcNow >= EnableWatchVideoButtonAt) {
			CurrentNavPanel.NavPanelButtons[0].interactable = true;
			this.EnableWatchVideoButtonAt = default(DateTime);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		ServicingScreen.ServicingGlobalCosts = null;
		ServicingScreen.ServicingModelCosts = null;
		SelreMex.IncentivePerformed -= OnIncentivePerformed;
		SelreMex.UpdateVideoDetails -= OnUpdateVideoDetails;
	}

	/// <summary>
	/// Fetches cost tables for the active car's model. On success it stores each non-null table,
	/// and zeroing LastUTCNow makes the next Update redraw with the new prices. On failure the
	/// statics stay null and every cost helper keeps returning -1.
	/// </summary>
	private IEnumerator TheStartCoroutine()
	{
		CarInventoryInstance car = ServicingScreen.ActiveCar.CarInstance;
		string model = car.Item.Model;
		ServicingCostManagerStatus status = new ServicingCostManagerStatus();
		yield return base.StartCoroutine(SimpleSingleton<ServicingCostManager>.Instance.GetServiceCarCostsRequestCoroutine(status, model));
		if (status == eGenericStatus.Success)
		{
			if (status.ServicingGlobalCosts != null)
			{
				ServicingScreen.ServicingGlobalCosts = status.ServicingGlobalCosts;
			}
			if (status.ServicingModelCosts != null)
			{
				ServicingScreen.ServicingModelCosts = status.ServicingModelCosts;
				this.LastUTCNow = 0;
			}
			ServicingScreen.HasProPack = (car.Status.CarUpgradeStatus.PackFitted >= 1);
		}
	}
		
	/// <summary>
	/// Returns -1 when the car or its status is missing; callers treat a negative value as unknown.
	/// </summary>
	private static int GetCurrentLastW2EFreeLapsTime()
	{
		CarInventoryInstance currentCar = ServicingScreen.GetCurrentCar();
		if (currentCar != null && currentCar.Status != null) {
			return currentCar.Status.LastWTELapTime;
		}
		return -1;
	}

	/// <summary>
	/// -1 means unknown. Every cost and time helper returns -1 when it sees a negative value here.
	/// </summary>
	private static int GetCurrentNumServicesDone()
	{
		CarInventoryInstance currentCar = ServicingScreen.GetCurrentCar();
		if (currentCar != null && currentCar.Status != null) {
			return currentCar.Status.NumServicesDone;
		}
		return -1;
	}

	private static CarInventoryInstance GetCurrentCar()
	{
		return ServicingScreen.ActiveCar.CarInstance;
	}

	/// <summary>
	/// The laps table is indexed by services done + 1, while the time and cost tables use services
	/// done directly. For example, with 2 services done, laps come from entry 3 and cost from entry
	/// 2. UpdateScreenInfo disables the service button once durability already reaches this lap
	/// count.
	/// </summary>
	private static int GetNextServicingLaps()
	{
		if (ServicingScreen.ServicingModelCosts == null || ServicingScreen.GetCurrentNumServicesDone() < 0) {
			return -1;
		}
		CarInventoryInstance currentCar = ServicingScreen.GetCurrentCar();
		if (currentCar == null || currentCar.Status == null || currentCar.Status.CarUpgradeStatus == null) {
			return -1;
		}
		CarUpgradeStatus carUpgradeStatus = currentCar.Status.CarUpgradeStatus;
		if (carUpgradeStatus.PackFitted > 0) {
			return ServicingScreen.ServicingModelCosts.GetLapsBeforeServiceProPack(ServicingScreen.GetCurrentNumServicesDone() + 1);
		}
		return ServicingScreen.ServicingModelCosts.GetLapsBeforeService(ServicingScreen.GetCurrentNumServicesDone() + 1);
	}

	/// <summary>
	/// Minutes the next service takes, read from the pro-pack table when a pack is fitted; -1 if
	/// the tables or the car status are missing.
	/// </summary>
	private static int GetCurrentServicingTimeMinutes()
	{
		if (ServicingScreen.ServicingModelCosts == null || ServicingScreen.GetCurrentNumServicesDone() < 0) {
			return -1;
		}
		CarInventoryInstance currentCar = ServicingScreen.GetCurrentCar();
		if (currentCar == null || currentCar.Status == null || currentCar.Status.CarUpgradeStatus == null) {
			return -1;
		}
		CarUpgradeStatus carUpgradeStatus = currentCar.Status.CarUpgradeStatus;
		if (carUpgradeStatus.PackFitted > 0) {
			return ServicingScreen.ServicingModelCosts.GetServicingTimesProPackMinutes(ServicingScreen.GetCurrentNumServicesDone());
		}
		return ServicingScreen.ServicingModelCosts.GetServicingTimesMinutes(ServicingScreen.GetCurrentNumServicesDone());
	}

	/// <summary>
	/// Remaining time is cut to whole minutes; anything below ExpediteFreeMinutesRemaining is free.
	/// Otherwise the price comes from the full service time, not the remaining time. For example,
	/// 600 s remaining gives 10 minutes; with a 90-minute service and a ratio of 20, the price is
	/// ceil(4.5) = 5 gold.
	/// </summary>
	private static int GetCurrentGoldServicingExpediteCost(float timeRemainingSeconds)
	{
		if (ServicingScreen.ServicingGlobalCosts == null || ServicingScreen.ServicingModelCosts == null || ServicingScreen.GetCurrentNumServicesDone() < 0) {
			return -1;
		}
		int num = (int)(timeRemainingSeconds / 60f);
		if (num < ServicingScreen.ServicingGlobalCosts.ExpediteFreeMinutesRemaining) {
			return 0;
		}
		int currentServicingTimeMinutes = ServicingScreen.GetCurrentServicingTimeMinutes();
		if (currentServicingTimeMinutes < 0) {
			return currentServicingTimeMinutes;
		}
		return Mathf.CeilToInt((float)currentServicingTimeMinutes / (float)ServicingScreen.ServicingGlobalCosts.ServiceTimeToExpediteCost);
	}

	/// <summary>
	/// Converts the service time to seconds and passes a negative unknown value through unchanged.
	/// </summary>
	private static int GetCurrentServicingTimeSeconds()
	{
		int currentServicingTimeMinutes = ServicingScreen.GetCurrentServicingTimeMinutes();
		if (currentServicingTimeMinutes < 0) {
			return currentServicingTimeMinutes;
		}
		return currentServicingTimeMinutes * 60;
	}

	/// <summary>
	/// Selects the price tier from upgrade stages. Any stage above 1 moves to S2, and any stage
	/// above 2 moves to S3. With a pack fitted, PackFitted &gt; 1 also selects S3, but only once
	/// some stage is above 1. For example, pack 2 with all stages at 1 still gives ProPackS1, and
	/// no pack with Power 2 gives S2.
	/// </summary>
	public static int GetCurrentServiceCashCost()
	{
		if (ServicingScreen.ServicingModelCosts == null || ServicingScreen.GetCurrentNumServicesDone() < 0) {
			return -1;
		}
		CarInventoryInstance currentCar = ServicingScreen.GetCurrentCar();
		if (currentCar == null || currentCar.Status == null || currentCar.Status.CarUpgradeStatus == null) {
			return -1;
		}
		CarUpgradeStatus carUpgradeStatus = currentCar.Status.CarUpgradeStatus;
		if (carUpgradeStatus.PackFitted > 0) {
			if (carUpgradeStatus.PowerStage > 1 || carUpgradeStatus.WeightStage > 1 || carUpgradeStatus.HandlingStage > 1 || carUpgradeStatus.BrakingStage > 1) {
				if (carUpgradeStatus.PowerStage > 2 || carUpgradeStatus.WeightStage > 2 || carUpgradeStatus.HandlingStage > 2 || carUpgradeStatus.BrakingStage > 2 || carUpgradeStatus.PackFitted > 1) {
					return ServicingScreen.ServicingModelCosts.GetServicingCostsProPackS3(ServicingScreen.GetCurrentNumServicesDone());
				}
				return ServicingScreen.ServicingModelCosts.GetServicingCostsProPackS2(ServicingScreen.GetCurrentNumServicesDone());
			}
			else
			{
				return ServicingScreen.ServicingModelCosts.GetServicingCostsProPackS1(ServicingScreen.GetCurrentNumServicesDone());
			}
		}
		else
		{
			if (carUpgradeStatus.PowerStage > 1 || carUpgradeStatus.WeightStage > 1 || carUpgradeStatus.HandlingStage > 1 || carUpgradeStatus.BrakingStage > 1) {
				if (carUpgradeStatus.PowerStage > 2 || carUpgradeStatus.WeightStage > 2 || carUpgradeStatus.HandlingStage > 2 || carUpgradeStatus.BrakingStage > 2) {
					return ServicingScreen.ServicingModelCosts.GetServicingCostsS3(ServicingScreen.GetCurrentNumServicesDone());
				}
				return ServicingScreen.ServicingModelCosts.GetServicingCostsS2(ServicingScreen.GetCurrentNumServicesDone());
			}
			else
			{
				return ServicingScreen.ServicingModelCosts.GetServicingCostsS1(ServicingScreen.GetCurrentNumServicesDone());
			}
		}
	}

	/// <summary>
	/// Runs only when the server second changes. The previous FinishedWaiting is kept so that
	/// WaitForServicingFinished starts once, on the transition. A completion time of 0 means no
	/// service, so it never counts as finished.
	/// </summary>
	private void UpdateLastUTCAndScreenInfo()
	{
		int serverUnixTime = ServerClock.ServerUnixTime;
		if (LastUTCNow != serverUnixTime) {
			bool finishedWaiting = FinishedWaiting;
			LastUTCNow = serverUnixTime;
			FinishedWaiting = (ActiveCar.CarInstance.Timers.ServiceCompletionTime <= LastUTCNow && ActiveCar.CarInstance.Timers.ServiceCompletionTime != 0);
			if (FinishedWaiting && !finishedWaiting) {
				StartCoroutine(WaitForServicingFinished());
			}
			// Skipped while the fast-service animation drives the countdown panels.
			if (!IsAnimatingService) {
				UpdateScreenInfo();
			}
		}
	}

	/// <summary>
	/// Maps the car's visible class letter to its lap-video item; any other class yields null.
	/// </summary>
	private StoreManager.StoreItem GetActiveCarW2ELapsVideoItem()
	{
		string a = CarPerformanceParams.VisibleClass(ServicingScreen.ActiveCar.CarInstance);
		if (a == "A") {
			return this.m_serviceClassAVideoItem;
		}
		if (a == "B") {
			return this.m_serviceClassBVideoItem;
		}
		if (a == "C") {
			return this.m_serviceClassCVideoItem;
		}
		if (a == "S") {
			return this.m_serviceClassSVideoItem;
		}
		return null;
	}

	/// <summary>
	/// Redraws the screen for the active car. A completion time of 0 with no animation shows the
	/// info panels and the service button. Otherwise it shows the countdown panels and the gold
	/// expedite button. Does nothing once the screen is destroyed.
	/// </summary>
	private void UpdateScreenInfo()
	{
		if (IsDestroyed) {
			return;
		}
		int serviceCompletionTime = ServicingScreen.ActiveCar.CarInstance.Timers.ServiceCompletionTime;
		int num = serviceCompletionTime - this.LastUTCNow;
		// Nav-panel set 0 or 2 holds the info layout, and the set one higher holds the countdown
		// layout. The primary action is button 0 in PostRace and button 1 otherwise, where button
		// 0 is the video button.
		int buttonIndex = (this.ScreenMode != ServicingScreen.eScreenMode.PostRace) ? 0 : 2;
		if (serviceCompletionTime == 0 && !IsAnimatingService) {
			InfoPanelsRoot.SetActive(true);
			CountdownPanelRoot.SetActive(false);
			SetNavPanel(buttonIndex, null, false);
			NavPanelButton navPanelButton;
			if (ScreenMode == eScreenMode.PostRace) {
				navPanelButton = CurrentNavPanel.NavPanelButtons[0];
			} else {
				navPanelButton = CurrentNavPanel.NavPanelButtons[1];
			}

			this.LapCountText.text = ServicingScreen.ActiveCar.CarInstance.Status.Durability.ToString();
			// Durability of 10 laps or fewer is shown in red.
			if (ServicingScreen.ActiveCar.CarInstance.Status.Durability <= 10) {
				this.LapCountText.color = Color.red;
			}
			if (this.ScreenMode == ServicingScreen.eScreenMode.Standard) {
				this.LargeServiceStatusText.text = Language.Get("TEXT_SERVICING_SCREEN_SERVICE_CAR").ToUpper();
			} else {
				this.LargeServiceStatusText.text = Language.Get("TEXT_SERVICING_SCREEN_SERVICE_REQUIRED").ToUpper();
			}
			// Fraction of laps left, for example 6 of 20 gives 0.3; 1 or more means the car is
			// fully serviced.
			float num2 = (float)ServicingScreen.ActiveCar.CarInstance.Status.Durability / (float)ServicingScreen.ActiveCar.CarInstance.Status.MaxDurability;
			if (this.ScreenMode != ServicingScreen.eScreenMode.PostRace) {
				this.UpdateWTELapsButton(num2);
			}
			int currentServiceCashCost = ServicingScreen.GetCurrentServiceCashCost();
			// The price label is set only when the cost is known.
			if (currentServiceCashCost >= 0) {
				navPanelButton.SetButtonCost(currentServiceCashCost, Currency.eType.Cash, true);
			}
			// The service button is disabled at full durability or when the cost is unknown.
			// Otherwise it is enabled only if the next service would give more laps than remain;
			// for example, durability 8 against 20 laps enables it.
			if (num2 >= 1f) {
				navPanelButton.interactable = false;
			} else if (currentServiceCashCost >= 0) {
				int nextServicingLaps = ServicingScreen.GetNextServicingLaps();
				if (nextServicingLaps <= ServicingScreen.ActiveCar.CarInstance.Status.Durability) {
					navPanelButton.interactable = false;
				}
				else
				{
					navPanelButton.interactable = true;
					if (navPanelButton.interactable)
					{
						Testdroid.ClickWhenPossible(navPanelButton);
					}
				}
			} else {
				navPanelButton.interactable = false;
			}
			IServicingPanel[] infoPanels = InfoPanels;
			for (int i = 0; i < infoPanels.Length; i++) {
				IServicingPanel servicingPanel = infoPanels[i];
				servicingPanel.UpdateInfo(this, ServicingScreen.ActiveCar, num2);
			}
		} else {
			CountdownPanelRoot.SetActive(true);
			InfoPanelsRoot.SetActive(false);
			SetNavPanel(buttonIndex + 1, null, false);
			NavPanelButton navPanelButton;
			if (ScreenMode == eScreenMode.PostRace) {
				navPanelButton = CurrentNavPanel.NavPanelButtons[0];
			} else {
				navPanelButton = CurrentNavPanel.NavPanelButtons[1];
			}
			LargeServiceStatusText.text = Language.Get("TEXT_SERVICING_SCREEN_SERVICING_CAR").ToUpper();
			float currentThrough = 0f;
			int currentServicingTimeSeconds = GetCurrentServicingTimeSeconds();
			if (currentServicingTimeSeconds >= 0) {
				// Fraction of the service already done, clamped to 0..1. For example, 300 s left
				// of 1200 gives 0.75; it stays 0 when the service time is unknown.
				currentThrough = Mathf.Clamp01(1f - (float)num / (float)currentServicingTimeSeconds);
			}
			foreach (IServicingPanel servicingPanel in CountdownPanels) {
				servicingPanel.UpdateInfo(this, ActiveCar, currentThrough);
			}
			{
				// The price is computed from the seconds still remaining, so it can drop to 0 when
				// the time left falls under the free-minutes threshold.
				int currentGoldServicingExpediteCost = GetCurrentGoldServicingExpediteCost(num);
				navPanelButton.SetButtonCost(currentGoldServicingExpediteCost, Currency.eType.Gold, true);
				navPanelButton.interactable = true;
				if (ScreenMode != eScreenMode.PostRace) {
					UpdateWTEExpediteButton();
				}
			}
		}
	}

	/// <summary>
	/// When the store reports a reward for the expedite video, button 0 offers the video and the
	/// minutes it saves. Otherwise it shows the unavailable text and is disabled.
	/// </summary>
	private void UpdateWTEExpediteButton()
	{
		
			StoreManager.StoreItem item = m_serviceExpediteVideoItem;
			string text;
			int num;
			if (StoreManager.Get.GetItemReward(item, out text, out num)) {
				NavPanelButton navPanelButton = CurrentNavPanel.NavPanelButtons[0];
				navPanelButton.SetText(Language.Get("TEXT_SERVICING_SCREEN_EXPEDITE_WATCH_VIDEO"));
				if (ServicingGlobalCosts != null) {
					navPanelButton.SetVideoMinutes(ServicingGlobalCosts.AdSavesDeliveryMinutes);
				}
				navPanelButton.interactable = true;
			} else {
				NavPanelButton navPanelButton = CurrentNavPanel.NavPanelButtons[0];
				navPanelButton.SetText(Language.Get("TEXT_SERVICING_SCREEN_EXPEDITE_VIDEO_UNAVAILABLE"));
				navPanelButton.interactable = false;
			}
		
	}

	/// <summary>
	/// The next free-lap time is the last video time plus the cooldown; for example, 1000 plus 30
	/// minutes gives 2800. Missing cost tables force the not-ready path. Laps offered come from the
	/// cost table, replacing the store's reward quantity.
	/// </summary>
	private void UpdateWTELapsButton(float servicingLevel)
	{
		
			StoreManager.StoreItem activeCarW2ELapsVideoItem = this.GetActiveCarW2ELapsVideoItem();
			int currentLastW2EFreeLapsTime = ServicingScreen.GetCurrentLastW2EFreeLapsTime();
			int num = -1;
			if (ServicingScreen.ServicingModelCosts != null) {
				int num2 = (!ServicingScreen.HasProPack) ? ServicingScreen.ServicingModelCosts.MinutesBetweenVideoWatch : ServicingScreen.ServicingModelCosts.MinutesBetweenVideoWatchProPack;
				num = currentLastW2EFreeLapsTime + num2 * 60;
			}
			// True when no next time could be computed or server time has reached it; overridden
			// to false below if the tables are missing.
			bool flag = num < 0 || this.LastUTCNow >= num;
			ServicingScreen.Info("lastW2EFreeLapsTime {0} nextW2EFreeLapsTime {1} nextW2EFreeLapsTimeElapsed {2}", new object[]
			{
				currentLastW2EFreeLapsTime,
				num,
				flag
			});

			string text;
			int num4;
			bool flag2 = StoreManager.Get.GetItemReward(activeCarW2ELapsVideoItem, out text, out num4);
			if (ServicingScreen.ServicingModelCosts == null) {
				flag = false;
			} else if (ServicingScreen.HasProPack) {
				num4 = ServicingScreen.ServicingModelCosts.LapsGainedFromWatchingVideoProPack;
			} else {
				num4 = ServicingScreen.ServicingModelCosts.LapsGainedFromWatchingVideo;
			}
			NavPanelButton navPanelButton = CurrentNavPanel.NavPanelButtons[0];
			if (flag) {
				if (flag2) {
					ServicingScreen.Info("An advert is available!", new object[0]);
					string arg = Language.Get("TEXT_SERVICING_SCREEN_FREE_LAP_WATCH_VIDEO");
					string arg2;
					if (num4 == 1) {
						arg2 = Language.Get("TEXT_SERVICING_SCREEN_FREE_LAP_FOR_LAP");
					} else {
						arg2 = Language.Format("TEXT_SERVICING_SCREEN_FREE_LAP_FOR_LAPS", new object[]{num4});
					}
					navPanelButton.SetText(StringExtensions.Args("{0} {1}", new object[]{arg, arg2}));
					ServicingScreen.Info("servicingLevel {0} ActiveCar.CarInstance.Status.Durability {1}", new object[]
					{
						servicingLevel,
						ServicingScreen.ActiveCar.CarInstance.Status.Durability
					});
					// Even with an advert ready, the button is enabled only if the car is below
					// full durability and has 1 lap or fewer left.
					navPanelButton.interactable = (servicingLevel < 1f && ServicingScreen.ActiveCar.CarInstance.Status.Durability <= 1);
				} else {
					ServicingScreen.Info("No adverts are available!", new object[0]);
					navPanelButton.SetText(Language.Get("TEXT_SERVICING_SCREEN_EXPEDITE_VIDEO_UNAVAILABLE"));
					navPanelButton.interactable = false;
				}
			} else {
				if (num >= 0) {
					int num5 = num - this.LastUTCNow;
					num5 = Math.Max(0, num5);
					// The wait is shown as hh:mm:ss; for example, 3725 s shows 01:02:05.
					// TimeSpan.Hours leaves out whole days.
					TimeSpan timeSpan = TimeSpan.FromSeconds((double)num5);
					string arg3 = Language.Get("TEXT_SERVICING_SCREEN_FREE_LAP_COUNTDOWN");
					string arg4 = StringExtensions.Args("{0:00}:{1:00}:{2:00}", new object[]
					{
						timeSpan.Hours,
						timeSpan.Minutes,
						timeSpan.Seconds
					});
					navPanelButton.SetText(StringExtensions.Args("{0} {1}", new object[]
					{
						arg3,
						arg4
					}));
				} else {
					navPanelButton.SetText(string.Empty);
				}
				navPanelButton.interactable = false;
			}
		
	}

	/// <summary>
	/// Standard and PreRace just close this screen. PostRace leaves the network race and its
	/// betting if connected, opens the hub and leaderboard screens, and clears the stored opponent.
	/// </summary>
	public void UI_DeclineService()
	{
		switch (ScreenMode) {
			case ServicingScreen.eScreenMode.Standard:
			case ServicingScreen.eScreenMode.PreRace:
				ScreenManager.RemoveScreen(this, true);
				break;
			case ServicingScreen.eScreenMode.PostRace:
				if (NetworkManager.IsNrtConnected()) {
					NetworkManager.CancelBetting();
					NetworkManager.LeaveRace();
				}
				ScreenManager.RemoveScreen(this, true);
				ScreenManager.NewScreen<HubScreen>(false, true, null, false);
				ScreenManager.NewScreen<LeaderboardScreen>(false, true, null, false);
				RaceInfo.OpponentName = string.Empty;
				RaceInfo.OpponentAvatarID = 0;
				break;
		}
	}

	public void UI_WatchVideoForLaps()
	{
		AudioManager.PlaySfx(SFX.UI.Select);
		// The item depends on the car's visible class; any reward is handled later in
		// OnIncentivePerformed.
		StartCoroutine(StartWatchToEarnCoroutine(GetActiveCarW2ELapsVideoItem()));
	}

	public void UI_SlowService()
	{
		GenericStatus status = new GenericStatus();
		// The cash cost at the moment of the press is sent as the expected price, and the server
		// may answer with a different one.
		StartCoroutine(ServiceStartCoroutine(status, GetCurrentServiceCashCost()));
	}

	public void UI_WatchVideoForExpedite()
	{
		AudioManager.PlaySfx(SFX.UI.Select);
		StartCoroutine(StartWatchToEarnCoroutine(m_serviceExpediteVideoItem));
	}

	/// <summary>
	/// A cost of 0 or less, including the unknown -1, expedites at once; a positive cost first
	/// opens the ConfirmExpediteService dialog.
	/// </summary>
	public void UI_ConfirmExpediteService()
	{
		if (GetCurrentGoldServicingExpediteCost(ActiveCar.CarInstance.Timers.ServiceCompletionTime - LastUTCNow) <= 0) {
			UI_ExpediteService();
		} else {
			this.ShowDialogBox("ConfirmExpediteService", -1);
		}
	}

	/// <summary>
	/// Works only while a service is running. Both nav buttons are disabled while the fast-service
	/// coroutine runs.
	/// </summary>
	public void UI_ExpediteService()
	{
		if (ActiveCar.CarInstance.Timers.ServiceCompletionTime == 0) {
			Error("Instant service is not supported", new object[0]);
		} else {
			CurrentNavPanel.NavPanelButtons[0].interactable = false;
			CurrentNavPanel.NavPanelButtons[1].interactable = false;
			StartCoroutine(FastServiceCoroutine());
		}
	}

	/// <summary>
	/// Disables button 0, then checks the advert rate limit. If it refuses, the adverts-unavailable
	/// dialog is shown and Update re-enables the button after the reset time. Otherwise the store
	/// purchase of the video item is started.
	/// </summary>
	private IEnumerator StartWatchToEarnCoroutine(StoreManager.StoreItem item)
	{
		CurrentNavPanel.NavPanelButtons[0].interactable = false;
		WrappedValue<bool> result = new WrappedValue<bool>();
		WrappedValue<float> reset = new WrappedValue<float>();
		yield return AdsManager.AdvertRateCheck(result, reset);
		if (!result) {
			Debug.LogWarning("Disabling watch video button for {0}s", new object[]{reset});
			GenericDialogBoxes.ShowAdvertsUnavailable(null);
			this.EnableWatchVideoButtonAt = DateTime.UtcNow + TimeSpan.FromSeconds((double)((float)reset));
		} else {
			StoreManager.Get.PurchaseItem(item, null);
		}
	}

	/// <summary>
	/// The reward type string is parsed to a store reward. Laps triggers the lap request. Expedite
	/// minutes use AdSavesDeliveryMinutes from the global table, not rewardQuantity, so those
	/// tables must be loaded. Button 0 is re-enabled whatever the type.
	/// </summary>
	private void OnIncentivePerformed(string rewardType, int rewardQuantity)
	{
		Info("OnIncentivePerformed(rewardType: {0}, rewardQuantity: {1})", new object[]
		{
			rewardType,
			rewardQuantity
		});
		switch (EnumUtils.Parse<StoreManager.StoreItemReward>(rewardType)) {
			case StoreManager.StoreItemReward.Laps:
				this.StartCoroutine(ServiceLapsWTE());
				break;
			case StoreManager.StoreItemReward.ServicingExpediteMins:
				this.StartCoroutine(ServiceExpediteWTE(ServicingGlobalCosts.AdSavesDeliveryMinutes));
				break;
				default:
					ServicingScreen.Warn("Ignoring unknown reward of {0} {1}", new object[]
					{
						rewardQuantity,
						rewardType
					});
					break;
		}
		CurrentNavPanel.NavPanelButtons[0].interactable = true;
	}

	/// <summary>
	/// Redraws when SelreMex reports changed video details, even during the fast-service animation.
	/// </summary>
	private void OnUpdateVideoDetails()
	{
		UpdateScreenInfo();
	}

	/// <summary>
	/// Asks the server to update the car's servicing, redraws if the screen still exists, then logs
	/// an error if the server's completion time is still after LastUTCNow.
	/// </summary>
	private IEnumerator WaitForServicingFinished()
	{
		yield return StartCoroutine(ServiceUpdateRequest());

		if (!IsDestroyed) {
			UpdateLastUTCAndScreenInfo();
		}

		if (ActiveCar.CarInstance.Timers.ServiceCompletionTime > LastUTCNow) {
			Error("We thought we'd done servicing, but the server says NO! Now: ServiceCompletionTime: {0}; LastUTCNow: {1}", new object[]
				{
					ActiveCar.CarInstance.Timers.ServiceCompletionTime,
					LastUTCNow
				});
		} else {
			Info("Servicing DONE. Now: ServiceCompletionTime: {0}; LastUTCNow: {1}", new object[]
				{
					ActiveCar.CarInstance.Timers.ServiceCompletionTime,
					LastUTCNow
				});
		}
	}

	/// <summary>
	/// Status starts as failed, and a local cash check can stop the request early. If the response
	/// carries newPrice, the dialog's status decides whether the coroutine runs again at that
	/// price. Only a success without a new price records analytics, schedules the completion
	/// notification and reports a pending cash conversion once before clearing it.
	/// </summary>
	private IEnumerator ServiceStartCoroutine(GenericStatus status, long expectedPrice)
	{
		status.ResetToFail();
		if (expectedPrice > ProfileManager.PlayerProfile.CurrentCash) {
			ShowInsufficientFundsPopup(false, null);
		} else {
			string eventKey = "ServiceStart";
			Info("{0}(carVariant {1}, carVariantDiscriminator {2}, expectedPrice {3})", new object[]
			{
				eventKey,
				ActiveCar.CarInstance.Item.CarVariantID,
				ActiveCar.CarInstance.CarID,
				expectedPrice
			});
			int? newPrice = null;
			yield return new LogEventRequest().SetEventKey(eventKey).SetEventAttribute("carVariant", ActiveCar.CarInstance.Item.CarVariantID).SetEventAttribute("carVariantDiscriminator", ActiveCar.CarInstance.CarID).SetEventAttribute("expectedPrice", expectedPrice).SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Servicing_Start).SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Servicing_Start).AwaitResponse(LogTopic, ResponseFlags.ShowOverlay, delegate(LogEventResponse response) {
				if (response.HasErrors) {
					Error("ServiceStart response {0}", new object[]
					{
						response.Errors.JSON
					});
					return;
				}
				// Returning here leaves status failed, so no analytics or notification follow.
				if (!ExtractResponseDataAndUpdate(response)) {
					return;
				}
				if (response.ScriptData != null) {
					newPrice = response.ScriptData.GetInt("newPrice");
				}
				CurrentNavPanel.NavPanelButtons[0].interactable = false;
				CurrentNavPanel.NavPanelButtons[1].interactable = false;
				status.Set(eGenericStatus.Success);
			});
			if (newPrice.HasValue) {
				yield return StartCoroutine(NewPriceFromServerDialog.ShowCoroutine(status, base.gameObject, expectedPrice, newPrice.Value, false));
				if (status == eGenericStatus.Success) {
					yield return StartCoroutine(ServiceStartCoroutine(status, newPrice.Value));
				}
			} else if (status == eGenericStatus.Success) {
				AnalyticsManager.OnServiceStarted((int)expectedPrice);
				// Seconds until completion, taken after the response has updated the car's timers.
				int num = ActiveCar.CarInstance.Timers.ServiceCompletionTime - LastUTCNow;
				HutchSingleton<NotificationsManager>.Get.SetupServiceCompleteNotification(ActiveCar, num);
				if (ProfileManager.PlayerProfile.LastConversionData != null) {
					LastCashConversionData lastConversionData = ProfileManager.PlayerProfile.LastConversionData;
					AnalyticsManager.OnServiceAfterExchange(ActiveCar.CarInstance, lastConversionData.GoldExchanged, lastConversionData.CashReceived);
					ProfileManager.PlayerProfile.LastConversionData = null;
					ProfileManager.PlayerProfile.Save();
				}
			}
			// Five seconds later, Testdroid's deferred action pops two screens.
			Testdroid.DeferredAction(5f, delegate {
				ScreenManager.PopScreen(true);
				ScreenManager.PopScreen(true);
			});
		}
	}

	/// <summary>
	/// Same flow as ServiceStartCoroutine, but it checks premium currency and retries at the
	/// server's new price. Post-success work is left to FastServiceCoroutine.
	/// </summary>
	private IEnumerator ServiceExpediteCoroutine(GenericStatus status, long expectedPrice)
	{
		status.ResetToFail();
		if (expectedPrice > ProfileManager.PlayerProfile.CurrentPremium) {
			ShowInsufficientFundsPopup(true, null);
		} else {
			string eventKey = "ServiceExpedite";
			Info("{0}(carVariant {1}, carVariantDiscriminator {2}, expectedPrice {3})", new object[]
				{
					eventKey,
					ActiveCar.CarInstance.Item.CarVariantID,
					ActiveCar.CarInstance.CarID,
					expectedPrice
				});
			int? newPrice = null;
			yield return new LogEventRequest().SetEventKey(eventKey).SetEventAttribute("carVariant", ActiveCar.CarInstance.Item.CarVariantID).SetEventAttribute("carVariantDiscriminator", ActiveCar.CarInstance.CarID).SetEventAttribute("expectedPrice", expectedPrice).SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Servicing_Expedite).SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Servicing_Expedite).AwaitResponse(LogTopic, ResponseFlags.ShowOverlay, 
				delegate(LogEventResponse response)
				{
					if (response.HasErrors) {
						Error("ServiceExpedite response {0}", new object[]
							{
								response.Errors.JSON
							});
					} else {
						if (!ExtractResponseDataAndUpdate(response)) {
							return;
						}
						if (response.ScriptData != null) {
							newPrice = response.ScriptData.GetInt("newPrice");
						}
						status.Set(eGenericStatus.Success);	
					}
				});

			if (newPrice.HasValue) {
				yield return StartCoroutine(NewPriceFromServerDialog.ShowCoroutine(status, base.gameObject, expectedPrice, newPrice.Value, true));
				if (status == eGenericStatus.Success) {
					yield return StartCoroutine(ServiceExpediteCoroutine(status, newPrice.Value));
				}
			}
		}
	}

	/// <summary>
	/// Static: it returns the request's enumerator so callers can yield on it. A response without
	/// errors is applied to the profile without redrawing the screen.
	/// </summary>
	public static IEnumerator<YieldInstruction> ServiceUpdateRequest()
	{
		string eventKey = "ServiceHandler_v068";
		Info("{0}:upateServicing variantId {1} carId {2}", new object[]
			{
				eventKey,
				ActiveCar.CarInstance.Item.CarVariantID,
				ActiveCar.CarInstance.CarID
			});
		return new LogEventRequest().SetEventKey(eventKey).SetEventAttribute("messageType", "updateServicing").SetEventAttribute("carId", ActiveCar.CarInstance.CarID).SetEventAttribute("variantId", ActiveCar.CarInstance.Item.CarVariantID).SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Servicing_Handler).SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Servicing_Handler).AwaitResponse(LogTopic, delegate(LogEventResponse response) {
			if (response.HasErrors) {
				Error("ServiceUpdateResponse {0}", new object[]
					{
						response.Errors.JSON
					});
			} else {
				ExtractResponseData(response);
			}
		});
	}

	/// <summary>
	/// Laps to add come from the cost table, chosen by pro pack, so ServicingModelCosts must be
	/// loaded. Button 0 is re-enabled after the response, whatever its result.
	/// </summary>
	private IEnumerator ServiceLapsWTE()
	{
		string eventKey = "ServiceLapsW2E";
		int lapsToAdd = (!ServicingScreen.HasProPack) ? ServicingScreen.ServicingModelCosts.LapsGainedFromWatchingVideo : ServicingScreen.ServicingModelCosts.LapsGainedFromWatchingVideoProPack;
		Info("{0}(carVariant {1}, carVariantDiscriminator {2}, lapsToAdd {3})", new object[]
			{
				eventKey,
				ActiveCar.CarInstance.Item.CarVariantID,
				ActiveCar.CarInstance.CarID,
				lapsToAdd
			});
		yield return new LogEventRequest().SetEventKey(eventKey).SetEventAttribute("carVariant", ActiveCar.CarInstance.Item.CarVariantID).SetEventAttribute("carVariantDiscriminator", ActiveCar.CarInstance.CarID).SetEventAttribute("lapsToAdd", lapsToAdd).SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Servicing_W2ELaps).SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Servicing_W2ELaps).AwaitResponse(LogTopic, ResponseFlags.ShowOverlay, 
			delegate(LogEventResponse response)
			{
				if (response.HasErrors) {
					Error("{0}() response {1}", new object[]
						{
							eventKey,
							response.Errors.JSON
						});
				} else {
					if (!ExtractPlayerCar(response)) {
						return;
					}
					ProfileManager.Save();	
				}
			});
		CurrentNavPanel.NavPanelButtons[0].interactable = true;
	}

	/// <summary>
	/// Sends the minutes to cut. After the car updates, the completion notification is moved to the
	/// new remaining time, or cancelled if the service is already done.
	/// </summary>
	private IEnumerator<YieldInstruction> ServiceExpediteWTE(int minutesToExpedite)
	{
		string eventKey = "ServiceExpediteW2E";
		Info("{0}(carVariant {1}, carVariantDiscriminator {2}, minutesToExpedite {3})", new object[]
			{
				eventKey,
				ActiveCar.CarInstance.Item.CarVariantID,
				ActiveCar.CarInstance.CarID,
				minutesToExpedite
			});
		return new LogEventRequest().SetEventKey(eventKey).SetEventAttribute("carVariant", ActiveCar.CarInstance.Item.CarVariantID).SetEventAttribute("carVariantDiscriminator", ActiveCar.CarInstance.CarID).SetEventAttribute("time", minutesToExpedite).SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Servicing_W2EExpedite).SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Servicing_W2EExpedite).AwaitResponse(LogTopic, ResponseFlags.ShowOverlay, 
			delegate(LogEventResponse response)
			{
				if (response.HasErrors) {
					Error("{0}() response {1}", new object[]
						{
							eventKey,
							response.Errors.JSON
						});
				} else {
					if (!ExtractPlayerCar(response)) {
						return;
					}
					ProfileManager.Save();
					int num = ActiveCar.CarInstance.Timers.ServiceCompletionTime - LastUTCNow;
					if (num > 0) {
						HutchSingleton<NotificationsManager>.Get.SetupServiceCompleteNotification(ActiveCar, num);
					} else {
						HutchSingleton<NotificationsManager>.Get.CancelServiceCompleteNotification(ActiveCar);
					}
				}
			});
	}

	/// <summary>
	/// Returns false only when ScriptData is null. When playerCar is absent it still returns true,
	/// but leaves the car unchanged. Durability and completion time are logged before and after the
	/// update.
	/// </summary>
	private static bool ExtractPlayerCar(LogEventResponse response)
	{
		GSData scriptData = response.ScriptData;
		if (scriptData == null) {
			return false;
		}
		if (scriptData.ContainsKey("playerCar")) {
			CarInventoryInstance carInstance = ProfileManager.PlayerProfile.GetActiveCar().CarInstance;
			Info("BEFORE: Car Durability {0}, Car Max Durability {1}, Car Service Completion {2}", new object[]
			{
				carInstance.Status.Durability,
				carInstance.Status.MaxDurability,
				carInstance.Timers.ServiceCompletionTime
			});
			ProfileManager.UpdateOwnedCar(scriptData);
			carInstance = ProfileManager.PlayerProfile.GetActiveCar().CarInstance;
			Info("AFTER: Car Durability {0}, Car Max Durability {1}, Car Service Completion {2}", new object[]
			{
				carInstance.Status.Durability,
				carInstance.Status.MaxDurability,
				carInstance.Timers.ServiceCompletionTime
			});
		}
		return true;
	}

	/// <summary>
	/// False when the response has no script data or the screen has been destroyed. Callers then
	/// return before setting success, so their status stays failed.
	/// </summary>
	private bool ExtractResponseDataAndUpdate(LogEventResponse response)
	{
		bool proceed = ExtractResponseData(response);
		if (!proceed || IsDestroyed) {
			return false;
		}
		UpdateLastUTCAndScreenInfo();
		return true;
	}

	/// <summary>
	/// Balances and lifetime stats are applied first; the profile is saved only when the response
	/// carries script data.
	/// </summary>
	private static bool ExtractResponseData(LogEventResponse response)
	{
		CurrencyManager.UpdateBalances(response);
		ProfileManager.UpdateLifetimeCurrencyStats(response.ScriptData);
		if (ExtractPlayerCar(response)) {
			ProfileManager.Save();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Disables every nav button, sends the gold expedite request, then redraws. On failure it only
	/// clears IsAnimatingService. On success it reports a pending IAP once, cancels the
	/// notification, animates the countdown panels to 1, waits a second and leaves by mode:
	/// Standard pops, PreRace opens the wager screen, PostRace opens the slam or betting screen
	/// with a fade.
	/// </summary>
	private IEnumerator FastServiceCoroutine()
	{
		IsAnimatingService = true;
		float startServicingLevel = 0f;
		IServicingPanel[] panels = null;
		if (ScreenMode == ServicingScreen.eScreenMode.PostRace) {
			Timer.StopTimer();
		}
		int timeRemainingAsSeconds = ActiveCar.CarInstance.Timers.ServiceCompletionTime - LastUTCNow;
		int currentServiceTimeSeconds = GetCurrentServicingTimeSeconds();
		if (currentServiceTimeSeconds >= 0) {
			// Starting progress for the animation, not clamped. For example, 300 s left of 1200
			// gives 0.75.
			startServicingLevel = 1f - (float)timeRemainingAsSeconds / (float)currentServiceTimeSeconds;
		}
		panels = CountdownPanels;
		NavPanelButton[] navPanelButtons = CurrentNavPanel.NavPanelButtons;
		for (int i = 0; i < navPanelButtons.Length; i++) {
			NavPanelButton navPanelButton = navPanelButtons[i];
			navPanelButton.interactable = false;
		}
		GenericStatus status = new GenericStatus();
		// The gold price is computed from the remaining time captured before the request.
		yield return StartCoroutine(ServiceExpediteCoroutine(status, GetCurrentGoldServicingExpediteCost(timeRemainingAsSeconds)));
		UpdateLastUTCAndScreenInfo();
		if (status != eGenericStatus.Success) {
			IsAnimatingService = false;
		} else {
			PlayerProfile playerProfile = ProfileManager.PlayerProfile;
			if (playerProfile.LastIAPData != null) {
				AnalyticsManager.OnExpediteServiceAfterIAP(playerProfile.GetActiveCar().CarInstance, playerProfile.LastIAPData.Price, playerProfile.LastIAPData.CurrencyReceived);
				playerProfile.LastIAPData = null;
				playerProfile.Save();
			}
			HutchSingleton<NotificationsManager>.Get.CancelServiceCompleteNotification(ActiveCar);
			// Lerps each countdown panel from the starting progress to 1 over
			// ServiceAnimationDuration.
			yield return StartCoroutine(new CoroutineLoop(ServiceAnimationDuration, delegate(float progress) {
				IServicingPanel[] array = panels;
				for (int j = 0; j < array.Length; j++) {
					IServicingPanel servicingPanel2 = array[j];
					servicingPanel2.UpdateInfo(this, ActiveCar, Mathf.Lerp(startServicingLevel, 1f, progress));
				}
			}).Loop());
			yield return new WaitForSeconds(1f);
			switch (ScreenMode) {
				case ServicingScreen.eScreenMode.Standard:
					ScreenManager.PopScreen(true);
					break;
				case ServicingScreen.eScreenMode.PreRace:
					UI_RemoveThisScreen();
					ScreenManager.NewScreen<WagerScreen>(false, true, null, false);
					break;
				case ServicingScreen.eScreenMode.PostRace:
					if (RaceEventManager.CurrentRaceEventBase.IsSlam) {
						SlamManager.PushSlamScreen();
					} else {
						BettingScreen item = ScreenManager.NewScreen<BettingScreen>(false, false, null, false);
						ScreenManager.PushScreen(item);
					}
					TransitionType = UIScreen.eTransitionType.Fade;
					TransitionDuration = 0.5f;
					ScreenManager.RemoveScreen(this, true);
					break;
			}

			IsAnimatingService = false;
		}
	}

	/// <summary>
	/// Acts only when the navbar shows a back button. Coroutines on this screen, including any
	/// pending service request, are stopped before popping.
	/// </summary>
	public override void OnBackButtonPressed()
	{
		if (HasNavbar && NavbarHasBackButton) {
			base.StopAllCoroutines();
			ScreenManager.PopScreen(true);
		}
	}

	/// <summary>
	/// Info messages are dropped: the body is empty.
	/// </summary>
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
