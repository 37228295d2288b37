/*
 * Drives the main hub menu: it shows the player's active car, upgrades, keys, goals and the
 * current race or ladder event, and sends button presses on to other screens. Awake caches
 * references and an after-race video ad item. Focused refreshes the display and starts a coroutine
 * that first checks for event prizes and then runs five popup checks one after another, each
 * waiting until no dialog is visible. Update polls server time and car loading every frame,
 * enables the UI once the player's car has loaded, and redoes the heavier refresh once per server
 * second. Static debug toggles force single popups regardless of their normal conditions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using RaceKings;
using UnityEngine;
using UnityEngine.UI;

[DebuggableClass(DebugPanelFlags.None)]
public class HubScreen : UIScreen
{
	private const int RacesBetweenLosingSucksDialog = 1;

	private const Topic LogTopic = Topic.HubScreen;

	[SerializeField]
	[Header("Hub Screen")]
	private CanvasGroup UiGroup;

	[SerializeField]
	private CarDealerCarTag CarTag;

	[SerializeField]
	private Text LapsUntilService;

	[SerializeField]
	private GameObject[] InfoPanels;

	[SerializeField]
	private Text CompletedGoalsText;

	[KeyboardShortcut(KeyCode.Return)]
	[SerializeField]
	private Button GoRaceButton;

	[SerializeField]
	private Text GoRaceButtonText;

	[SerializeField]
	private DifficultyBar LadderDifficultyBar;

	[SerializeField]
	private GameObject GachaTimerRibbon;

	[SerializeField]
	private Text GatchaCountdown;

	[SerializeField]
	[KeyboardShortcut(KeyCode.Alpha1)]
	[Header("Main Buttons")]
	private Button KTPlayButton;

	[KeyboardShortcut(KeyCode.Alpha2)]
	[SerializeField]
	private Button ServicingButton;

	[KeyboardShortcut(KeyCode.Alpha3)]
	[SerializeField]
	private HubButton DealerButton;

	[KeyboardShortcut(KeyCode.Alpha4)]
	[SerializeField]
	private HubButton GarageButton;

	[SerializeField]
	[KeyboardShortcut(KeyCode.Alpha5)]
	private HubButton LeaderboardButton;

	[KeyboardShortcut(KeyCode.Alpha6)]
	[SerializeField]
	private HubButton GoalsButton;

	[SerializeField]
	[KeyboardShortcut(KeyCode.Alpha7)]
	private HubButton TeamsButton;

	[KeyboardShortcut(KeyCode.Alpha7)]
	[SerializeField]
	private HubButton UpgradesButton;

	[SerializeField]
	[KeyboardShortcut(KeyCode.Alpha8)]
	private HubButton VaultButton;

	[KeyboardShortcut(KeyCode.Alpha9)]
	[SerializeField]
	private HubButton PhotoButton;

	[SerializeField]
	private Image GachaBronzeKey;

	[SerializeField]
	private Image GachaSilverKey;

	[SerializeField]
	private Image GachaGoldKey;

	[SerializeField]
	private Text DeliveryMultiplier;

	[SerializeField]
	private GameObject DeliveryMultiplierGroup;

	[SerializeField]
	private Throbber UpgradesButtonThrobber;

	[SerializeField]
	private GameObject GoalsButtonGlow;

	[SerializeField]
	private GameObject CommunityButton;

	[SerializeField]
	private GameObject CommunityPopup;

	[SerializeField]
	private Image KTPlayIcon;

	[SerializeField]
	private Text KTPlayText;

	[SerializeField]
	private Button AchievementsButton;

	[Header("Ladders")]
	[SerializeField]
	private GameObject LadderPrizeGroup;

	[SerializeField]
	private Text LadderPrizeText;

	[Header("Edge")]
	[SerializeField]
	private GameObject EdgeTextContainer;

	[SerializeField]
	private Text EdgeText;

	/// <summary>
	/// Static, so the count survives when a new HubScreen replaces this one. It is reset to 0 each
	/// time the LosingSucks dialog is shown.
	/// </summary>
	private static int RacesSinceLosingSucksDialog = 0;
	private PlayerProfile Profile;

	/// <summary>
	/// Starts at -1, so the first real upgrade count (0 or more) always differs from it in Update
	/// and triggers a badge update.
	/// </summary>
	private int UpgradeCost;

	private int LastFrameUpgradeCost;

	private bool HaveFocus;

	private int DebugPressCount;

	private IRefreshable[] RefreshableInfoPanels;

	/// <summary>
	/// Server second at which Update last did its heavier refresh. Update compares it to
	/// ServerClock.ServerUnixTime so that work runs at most once per second.
	/// </summary>
	private int LastTimestamp;

	/// <summary>
	/// Set by the BundlesQueued callback. Any value above zero disables Go Race and shows the
	/// downloading text.
	/// </summary>
	private int BundleQueueCount;

	/// <summary>
	/// LastOpponent, LastRematches and LastLadder hold the debug inputs last rendered by
	/// UpdateOpponentDebug, so the label is rebuilt only when one of them changes.
	/// </summary>
	private eOpponentDebugOptions LastOpponent = eOpponentDebugOptions.None;

	private bool LastRematches;

	private bool LastLadder;

	/// <summary>
	/// Set while ApplyFinishedService runs, so UpdateServicing, which is called on every car tag
	/// refresh, does not start a second service request.
	/// </summary>
	private bool ServiceCoroutineRunning;

	private Text ServicingDebug;

	private Text OpponentDebug;

	private StoreManager.StoreItem LosingStreakVideoItem;

	/// <summary>
	/// Guards ShowHubScreenPopups against running twice at once. Focused(false) clears it when it
	/// stops the focus coroutine mid-run, because the nested popup coroutine can no longer reach
	/// its own reset.
	/// </summary>
	private bool ShowingHubScreenPopups;

	private bool W2EOfferDeclined;

	/// <summary>
	/// Alternates the FTUE step in ShowNextFtueDialog: true after an action's dialog is shown, so
	/// the next call for that same action shows its highlight instead, which sets it back to false.
	/// </summary>
	private bool ShownDialog;

	/// <summary>
	/// True while RefreshFTUEEvent runs. Update calls UpdateGoRaceButton every frame, and this
	/// stops it from starting overlapping event refreshes.
	/// </summary>
	private bool IsRefreshingEvents;

	private string ReadyText;

	private string CountdownFormat;

	private Coroutine CurrentScreenFocusedCoroutine;

	/// <summary>
	/// EdgeBoost and SessionRemaining cache the last values written into EdgeText, so the string is
	/// rebuilt only when one of them changes.
	/// </summary>
	private string EdgeBoost;

	private TimeSpan SessionRemaining;

	/// <summary>
	/// Seconds since the last hourly bonus, as last shown on the ribbon. The countdown text is
	/// reformatted only when this difference changes.
	/// </summary>
	private int LastGatchaDiff;

	private int LastUpgradeCount = -1;

	[SerializeField]
	private Color GreyedOutKeyColor = Color.grey;

	private CanvasGroup UpgradesButtonGroup;

	private bool ShowingWrongClientVersionDialog;

	/// <summary>
	/// Snapshot of the current race event's end date, taken in Awake. UpdateGoRaceButton treats the
	/// event as finished once server time reaches it.
	/// </summary>
	public static int CachedEndDate;

	/// <summary>
	/// The five DebugForcePopup flags are toggled from the debug panel. Each one makes the matching
	/// Check coroutine skip its usual conditions and go straight to its dialog.
	/// </summary>
	private static bool DebugForcePopupCurrencyCap;

	private static bool DebugForcePopupLosingSucks;

	private static bool DebugForcePopupFreeBet;

	private static bool DebugForcePopupW2ELosingStreak;

	private static bool DebugForcePopupHourlyBonus;

	/// <summary>
	/// Set by whoever pushes this screen after a race. Focused then leaves the network race, and
	/// the losing-streak popups require it. ScreenFocusedCoroutine clears it after the popups run.
	/// </summary>
	[DebugView]
	public bool IsReturningAfterRace { get; set; }

	protected override void Awake()
	{
		base.Awake();
		// Marks the car-choice onboarding step as done for profiles that already have an active
		// car, so onboarding checks that look at this flag see it set.
		if (!Ftue.IsFlagSet(eOnboardingFlag.ChosenCar) && ProfileManager.PlayerProfile.GetActiveCar() != null)
		{
			Ftue.SetFlag(eOnboardingFlag.ChosenCar);
		}
		Info("Setting UiGroup.interactable to false");
		// Keeps the menu non-interactive until Update sees the player car loaded, then Update
		// turns it back on.
		UiGroup.interactable = false;
		Profile = ProfileManager.PlayerProfile;
		// UpdateCarTagInfo and the upgrade count read the active car, so they run only when at
		// least one car is owned.
		if (Profile.OwnedCars.Count > 0)
		{
			CarTag.gameObject.SetActive(true);
			UpdateCarTagInfo();
			LastUpgradeCount = UpgradesReadyForFitting();
			UpgradesButton.SetNotificationCount(LastUpgradeCount);
		}
		// Collects every IRefreshable component under the info panels once, so UpdateScreenInfo
		// can refresh them without searching each time.
		RefreshableInfoPanels = InfoPanels.SelectMany((GameObject x) => x.GetComponentsAssignableTo<IRefreshable>()).ToArray();
		// Registers BundlesQueued so the count of queued bundles under this path prefix drives the
		// Go Race button state.
		BundleManager.NotifyQueueCount(BundlesQueued, "cars/variants/");
		StoreManager.StoreItem[] array = StoreManager.Get.FindStoreLocationItems("AfterRace");
		if (array != null)
		{
			StoreManager.StoreItem[] array2 = array;
			// Keeps only the first incentivised video ad item of the AfterRace location and
			// preloads its ad zone, so the losing-streak offer can show an ad without waiting. If
			// none is found, LosingStreakVideoItem stays null and the offer is never made.
			foreach (StoreManager.StoreItem storeItem in array2)
			{
				if (storeItem.m_purchaseType == StoreManager.StoreItemType.IncentivisedVideoAd)
				{
					LosingStreakVideoItem = storeItem;
					AdsManager.Get.CacheAd(LosingStreakVideoItem.m_adZone);
					break;
				}
			}
		}
		LadderRaceEvent currentLadderRaceEvent = RaceEventManager.CurrentLadderRaceEvent;
		// Prize and difficulty displays are hidden when there is no ladder or the ladder has no
		// next race. When the prize text is missing, the group is left as the scene set it.
		if (currentLadderRaceEvent == null)
		{
			LadderPrizeGroup.SetActive(false);
			LadderDifficultyBar.gameObject.SetActive(false);
		}
		else
		{
			LadderRace nextLadderRace = currentLadderRaceEvent.GetNextLadderRace();
			if (nextLadderRace == null)
			{
				LadderPrizeGroup.SetActive(false);
				LadderDifficultyBar.gameObject.SetActive(false);
			}
			else if (LadderPrizeText != null)
			{
				LadderPrizeGroup.SetActive(true);
				LadderPrizeText.text = Currency.Hard(nextLadderRace.PrizeGold);
			}
		}
		UpgradesButtonGroup = UpgradesButton.GetComponent<CanvasGroup>();
		ReadyText = Language.Get("TEXT_HUB_SCREEN_HOURLY_BONUS_READY");
		CountdownFormat = Language.Get("TEXT_HUB_SCREEN_HOURLY_BONUS_COUNTDOWN");
		// The ribbon text is filled right away, so it is correct before the first Update.
		UpdateGatchaTimer();
		if (RaceEventManager.CurrentRaceEvent != null)
		{
			CachedEndDate = RaceEventManager.CurrentRaceEvent.EndDate;
		}
		UpdateUpgradesAndEdge();
		UpgradesButtonThrobber.enabled = false;
		PhotoButton.gameObject.SetActive(true);
		AchievementsButton.gameObject.SetActive(true);
	}

	protected override void Start()
	{
		base.Start();
		// UpdateGoRaceButton(false) only sets whether the button is interactable. The label is
		// written from Update with updateText true.
		SetActive(true);
		// The upgrades tooltip coroutine waits for later onboarding steps itself, so it is started
		// only when that tooltip has not been explained yet.
		if (!Ftue.IsFlagSet(eOnboardingFlag.UpgradesScreenExplained))
		{
			StartCoroutine(ShowUpgradesFtueTooltip());
		}
		UpdateGoRaceButton(false);
	}

	public override void Focused(bool nowFocused)
	{
		base.Focused(nowFocused);
		// Coming back from a race: leave the network race and force the camera fade to fully
		// black, which applies only when a main camera exists.
		if (IsReturningAfterRace)
		{
			NetworkManager.LeaveRace();
			if (Camera.main != null)
			{
				RaceKings.CameraSequencer.CS_FadeOutQuad.GetComponent(Camera.main).FadeToBlackAmountOverride = 1f;
			}
		}
		HaveFocus = nowFocused;
		// On losing focus, the running focus coroutine is stopped so no popups or FTUE steps
		// appear over other screens.
		if (!nowFocused)
		{
			if (CurrentScreenFocusedCoroutine != null)
			{
				StopCoroutine(CurrentScreenFocusedCoroutine);
				ShowingHubScreenPopups = false;
			}
			return;
		}
		SimpleSingleton<SessionManager>.Instance.Locked = false;
		// Requests the dealer inventory only when the player is past the first-car choice and the
		// cached inventory is missing or empty.
		if (!CarDealerManager.InFTUEAndNotChosenCar && (CarDealerManager.DealerInventory == null || CarDealerManager.DealerInventory.Count <= 0))
		{
			CarDealerManager.GetDealerInventory(null);
		}
		// updateAnimation false skips the vault key badge and colours here. Update does the full
		// refresh on its next server-second tick.
		UpdateScreenInfo(updateAnimation: false);
		CurrentScreenFocusedCoroutine = StartCoroutine(ScreenFocusedCoroutine());
		NavbarHasBackButton = Ftue.IsFlagSet(eOnboardingFlag.EventFeedEnabled);
	}

	protected override void HandleKeyPresses()
	{
		base.HandleKeyPresses();
		// Alpha1 either presses the community button, or, when the popup is open instead, presses
		// the first Button found in the popup.
		bool keyDown = Input.GetKeyDown(KeyCode.Alpha1);
		if (keyDown)
		{
			if (CommunityButton.activeInHierarchy)
			{
				CommunityButton.GetComponent<Button>().onClick.Invoke();
			}
			else if (CommunityPopup.activeInHierarchy)
			{
				CommunityPopup.GetComponentInChildren<Button>().onClick.Invoke();
			}
		}
	}

	/// <summary>
	/// Sets button badges and interactability, then either hands off to the prize screen or runs
	/// the hub popups. After that it may open the rank screen and then schedules the next FTUE step
	/// for the following frame.
	/// </summary>
	private IEnumerator ScreenFocusedCoroutine()
	{
		UpgradesButton.SetNotificationCount(LastUpgradeCount);
		// Leaderboard and Goals are unavailable while a ladder event is active.
		LeaderboardButton.interactable = RaceEventManager.CurrentLadderRaceEvent == null && Ftue.IsFlagSet(eOnboardingFlag.LeaderboardExplained);
		LeaderboardButton.SetNotificationCount(0);
		GoalsButton.interactable = (Ftue.IsFlagSet(eOnboardingFlag.WonGoal) || Ftue.IsFlagSet(eOnboardingFlag.EventFeedEnabled)) && RaceEventManager.CurrentLadderRaceEvent == null;
		GoalsButton.SetNotificationCount(GetGoalsNotificationCount());
		GoalsButtonGlow.SetActive(GetGoalsNotificationCount() > 0);
		SocialManager.Get.ClearOpponentUserData();
		if (Ftue.IsFlagSet(eOnboardingFlag.WonGoal))
		{
			bool prizesQueried = false;
			bool prizesAreAvailable = false;
			// PrizesToAward answers through a callback, so the coroutine polls the captured flags
			// each frame until it has fired.
			EventPrizeManager.PrizesToAward(delegate(bool prizesAvailable)
			{
				prizesQueried = true;
				prizesAreAvailable = prizesAvailable;
			});
			while (!prizesQueried)
			{
				yield return null;
			}
			// When prizes are waiting, the prize flow replaces the popups. IsReturningAfterRace is
			// left unchanged on this path.
			if (prizesAreAvailable)
			{
				StartCoroutine(ShowPrizes());
				yield break;
			}
		}
		yield return ShowHubScreenPopups();
		IsReturningAfterRace = false;
		yield return null;
		// Opens the rank screen once the rank screen has been explained and every objective is
		// achieved but some prize is still uncollected.
		if (Ftue.IsFlagSet(eOnboardingFlag.RankScreenExplained) && RankManager.AllObjectivesAchieved() && !RankManager.AllPrizesCollected())
		{
			ScreenManager.NewScreen<RankScreen>(true, true, null, true);
		}
		Testdroid.ClickWhenPossible(TestdroidMode.Normal, GoRaceButton);
		DeferredAction.InvokeNextFrame(ShowNextFtueDialog);
	}

	private void CreateFtueDialog(FtueDialog dialogData)
	{
		DialogBox d = ShowDialogBox(dialogData);
		// For automated test runs, presses the dialog's first action after 1.5 seconds.
		Testdroid.DeferredAction(1.5f, d.Action1);
		AnalyticsManager.OnFTUEMessage(dialogData.Text);
	}

	/// <summary>
	/// Runs the first hub FTUE action whose flag is not set and whose condition passes; a null
	/// condition counts as passing. An action with a dialog shows the dialog on the first call and
	/// its highlight on the next, because ShownDialog flips between the two branches. Only one
	/// action is handled per call.
	/// </summary>
	private void ShowNextFtueDialog()
	{
		if (!HaveFocus)
		{
			return;
		}
		foreach (FtueAction ftueAction in HubFtue.Actions)
		{
			if (Ftue.IsFlagSet(ftueAction.Flag))
			{
				continue;
			}
			Func<bool> condition = ftueAction.Condition;
			if (condition == null || condition())
			{
				FtueDialog dialog = ftueAction.Dialog;
				// Highlight branch, taken when the action has no dialog or its dialog was just
				// shown. It highlights the target and clears the highlight when the target's
				// button is clicked.
				if (dialog == null || ShownDialog)
				{
					GameObject gameObject = TargetObject(ftueAction.MessageTarget);
					if (gameObject != null)
					{
						ObjectHighlight.Data highlight = new ObjectHighlight.Data(gameObject, ftueAction.MessageText);
						highlight.Offset = ftueAction.MessageTargetOffset;
						if (!string.IsNullOrEmpty(ftueAction.MessageText))
						{
							highlight.BoxType = MessageBoxType.Mentor;
						}
						if (!string.IsNullOrEmpty(ftueAction.AnalyticsMessageText))
						{
							AnalyticsManager.OnUserMessageDisplayed(ftueAction.AnalyticsMessageText);
						}
						Ftue.Info("Will highlight {0}", ValueUtils.ToString(gameObject));
						// The highlight is deferred by a frame, so it is applied after this
						// frame's UI changes.
						DeferredAction.InvokeNextFrame(delegate
						{
							ScreenManager.ScreenBlanker.HighlightObject(highlight);
						});
						Button componentInChildren = gameObject.GetComponentInChildren<Button>();
						if (componentInChildren != null)
						{
							Testdroid.ClickWhenPossible(componentInChildren);
							componentInChildren.onClick.AddListener(delegate
							{
								ScreenManager.ScreenBlanker.UnHighlightAll();
							});
						}
					}
					ShownDialog = false;
				}
				else
				{
					Ftue.Info("Will show {0} dialog", dialog._Title);
					DeferredAction.InvokeNextFrame(delegate
					{
						CreateFtueDialog(dialog);
					});
					ShownDialog = true;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Maps an FTUE target enum to the hub object it names. None and unknown values give null, and
	/// the caller then skips the highlight.
	/// </summary>
	private GameObject TargetObject(eHubTarget target)
	{
		switch (target)
		{
		case eHubTarget.None:
			return null;
		case eHubTarget.BackButton:
			return NavbarManager.Navbar.BackButton.gameObject;
		case eHubTarget.RankButton:
			return NavbarManager.Navbar.RankButton.gameObject;
		case eHubTarget.RaceButton:
			return GoRaceButton.gameObject;
		case eHubTarget.DealerButton:
			return DealerButton.gameObject;
		case eHubTarget.GoalsButton:
			return GoalsButton.gameObject;
		case eHubTarget.TeamsButton:
			return TeamsButton.gameObject;
		case eHubTarget.UpgradesButton:
			return UpgradesButton.gameObject;
		case eHubTarget.CommunityButton:
			return CommunityButton;
		default:
			Error("Unknown hub target {0}", target);
			return null;
		}
	}

	/// <summary>
	/// Refreshes the race event list before the prize screen opens. The query result is not
	/// checked, so the screen opens whatever it reports.
	/// </summary>
	private IEnumerator ShowPrizes()
	{
		QueryEventResult eventsResult = new QueryEventResult();
		yield return RaceEventManager.QueryRaceEvents(eventsResult, GameSparksSettings.IncludeDebugEvents);
		ScreenManager.NewScreen<EventPrizeScreen>(false, true, null, false);
	}

	/// <summary>
	/// Shows the hourly bonus dialog only once the event feed is enabled, the profile has a bonus
	/// available, and the server reports at least one key of any tier. keyCount starts at -1 as a
	/// "no answer yet" marker, and the loop waits until the callback has set it.
	/// </summary>
	private IEnumerator<YieldInstruction> CheckForHourlyBonus()
	{
		if (!DebugForcePopupHourlyBonus)
		{
			if (!Ftue.IsFlagSet(eOnboardingFlag.EventFeedEnabled))
			{
				yield break;
			}
			if (!Profile.HourlyBonusAvailable)
			{
				yield break;
			}
			int keyCount = -1;
			BankBoxManager.CheckForHourlyBonus(delegate(int bronzeKeys, int silverKeys, int goldKeys)
			{
				// The callback can arrive after this screen was destroyed. In that case the count
				// is left at -1 and nothing is shown.
				if (this == null)
				{
					Warn("HubScreen has gone away - not displaying hourly bonus dialog box");
				}
				else
				{
					keyCount = bronzeKeys + silverKeys + goldKeys;
				}
			});
			while (keyCount < 0)
			{
				yield return null;
			}
			if (keyCount == 0)
			{
				yield break;
			}
		}
		this.ShowDialogBox("HourlyBonus");
	}

	/// <summary>
	/// Shows the LosingSucks dialog only after a lost AI ladder race on return to the hub. With the
	/// threshold of 1, a first loss on a negative streak raises the counter from 0 to 1 and the
	/// dialog shows. A loss while CurrentStreak is not negative leaves the counter unchanged.
	/// </summary>
	private IEnumerator<YieldInstruction> CheckForLosingSucksPopup()
	{
		if (!DebugForcePopupLosingSucks)
		{
			if (!IsReturningAfterRace)
			{
				Info("CheckForLosingSucksPopup: bailing because IsReturningAfterRace is false");
				yield break;
			}
			if (!RaceInfo.IsAILadderRace)
			{
				Info("CheckForLosingSucksPopup: bailing because RaceInfo.IsAILadderRace is false");
				yield break;
			}
			if (RaceInfo.RaceResultState != eRaceResultState.Lost)
			{
				Info("CheckForLosingSucksPopup: bailing because RaceInfo.RaceResultState is {0} rather than Lost", RaceInfo.RaceResultState);
				yield break;
			}
			if (RaceInfo.CurrentStreak < 0)
			{
				RacesSinceLosingSucksDialog++;
			}
			if (RacesSinceLosingSucksDialog < 1)
			{
				Info("CheckForLosingSucksPopup: bailing because RacesSinceLosingSucksDialog is {0}, which is less thatn {1}", RacesSinceLosingSucksDialog, 1);
				yield break;
			}
		}
		string box = "LosingSucks";
		Info("Showing dialog box {0}", box.Quote());
		this.ShowDialogBox(box);
		RacesSinceLosingSucksDialog = 0;
	}

	/// <summary>
	/// Shows the PlayerIsSkint dialog when cash is below 25, the server confirms the player is
	/// skint, and the free bets for 25 add up to a positive quantity. The free bet data is then
	/// synced with the server.
	/// </summary>
	private IEnumerator<YieldInstruction> CheckForFreeBet()
	{
		if (!DebugForcePopupFreeBet)
		{
			int unusedFreeBets = 0;
			// Only positive quantities are summed, so entries of zero or less cannot cancel out
			// real free bets.
			foreach (FreeBetData item in FreeBetManager.GetAvailableFreeBets(25))
			{
				if (item.Quantity > 0)
				{
					unusedFreeBets += item.Quantity;
				}
			}
			if (Profile.CurrentCash >= 25)
			{
				yield break;
			}
			bool gotSkintResult = false;
			bool playerIsSkint = false;
			CurrencyManager.CheckIfPlayerIsSkint(delegate(bool result)
			{
				if (this == null)
				{
					Warn("HubScreen has gone away - not displaying Free Bet dialog box");
				}
				else
				{
					playerIsSkint = result;
					gotSkintResult = true;
				}
			});
			while (!gotSkintResult)
			{
				yield return null;
			}
			if (!playerIsSkint || unusedFreeBets <= 0)
			{
				yield break;
			}
		}
		ShowDialogBox("PlayerIsSkint");
		StartCoroutine(ProfileManager.SynchroniseProfileWithServer(eProfileData.FreeBets));
	}

	private IEnumerator CheckForCurrencyCap()
	{
		if (DebugForcePopupCurrencyCap)
		{
			// The debug toggle feeds a fake server response that marks credit as capped, so the
			// ShowIfNeeded call that follows shows the cap dialog.
			CurrencyManager.UpdateCapped(new GSData(new Dictionary<string, object>
			{
				{
					"creditcap",
					true
				}
			}));
		}
		yield return CurrencyCapDialog.ShowIfNeeded();
	}

	/// <summary>
	/// Runs the five popup checks in a fixed order. Before each one it waits until no dialog is
	/// visible, so popups never stack. With an active car, it first waits for SessionManager to
	/// become valid and then a further 0.1 seconds.
	/// </summary>
	private IEnumerator ShowHubScreenPopups()
	{
		if (ShowingHubScreenPopups)
		{
			yield break;
		}
		ShowingHubScreenPopups = true;
		Car car = Profile.GetActiveCar();
		if (car != null)
		{
			int waitCount = 0;
			Info("Wait for car load and session rating calculation");
			while (!SessionManager.IsValid())
			{
				waitCount++;
				// Logs a warning every 150 frames spent waiting, which is about every 2.5 seconds
				// at 60 fps.
				if (waitCount % 150 == 0)
				{
					Warn("Waiting a long time for car load and the the session rating calculation to complete!");
				}
				yield return null;
			}
			yield return new WaitForSeconds(0.1f);
		}
		else
		{
			Info("Go direct to popup checks as we don't have a car");
		}
		IEnumerator[] popupCoroutines = new IEnumerator[5]
		{
			CheckForCurrencyCap(),
			CheckForLosingSucksPopup(),
			ShowW2EOfferIfOnLosingStreak(),
			CheckForFreeBet(),
			CheckForHourlyBonus()
		};
		for (int i = 0; i < popupCoroutines.Length; i++)
		{
			while (ScreenManager.IsDialogVisible())
			{
				yield return null;
			}
			yield return popupCoroutines[i];
		}
		ShowingHubScreenPopups = false;
	}

	/// <summary>
	/// Offers the after-race video reward when the player is on a losing streak, is below the cash
	/// limit and the event feed is enabled. The coroutine does not finish until the offer is
	/// declined or the ad has started and ended, so the next popup cannot appear over the ad.
	/// </summary>
	private IEnumerator<YieldInstruction> ShowW2EOfferIfOnLosingStreak()
	{
		if (LosingStreakVideoItem == null)
		{
			yield break;
		}
		if (!DebugForcePopupW2ELosingStreak)
		{
			if (!IsReturningAfterRace)
			{
				yield break;
			}
			if (!Ftue.IsFlagSet(eOnboardingFlag.EventFeedEnabled))
			{
				yield break;
			}
			if (Profile.CurrentCash >= CurrencyManager.CashLimit)
			{
				yield break;
			}
			int numLossesForW2EOffer = HutchAnalytics.GetABTestAttributeInt("NumLossesForW2EOffer", 3);
			// Losing streaks are negative. With the default of 3, a streak of -3 or -6 gives a
			// remainder of 0 and the offer is shown, while -4 gives -1 and it is not. Zero or
			// winning streaks bail.
			if (RaceInfo.CurrentStreak >= 0 || RaceInfo.CurrentStreak % numLossesForW2EOffer != 0)
			{
				yield break;
			}
		}
		string sRewardCurrency;
		int nRewardQuantity;
		// The dialog needs the reward amount. If the store cannot supply one, no offer is made.
		if (!StoreManager.Get.GetItemReward(LosingStreakVideoItem, out sRewardCurrency, out nRewardQuantity))
		{
			yield break;
		}
		W2EOfferDeclined = false;
		DeferredAction.InvokeNextFrame(delegate
		{
			ShowW2EOfferDialog(LosingStreakVideoItem, sRewardCurrency, nRewardQuantity);
		});
		while (!AdsManager.Get.IsAdShowing && !W2EOfferDeclined)
		{
			yield return null;
		}
		while (AdsManager.Get.IsAdShowing)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Builds the two-button offer dialog. Declining sets W2EOfferDeclined, which releases the wait
	/// loop in ShowW2EOfferIfOnLosingStreak. Accepting starts the purchase of the video item.
	/// </summary>
	private bool ShowW2EOfferDialog(StoreManager.StoreItem storeItem, string sCurrency, int nQuantity)
	{
		if (storeItem == null)
		{
			return false;
		}
		DialogBoxSettings dialogBoxSettings = new DialogBoxSettings();
		dialogBoxSettings.DisableAutoTranslate = true;
		dialogBoxSettings.Title = Language.Get("TEXT_ADS_AFTERRACE_OFFER_HEADER");
		dialogBoxSettings.Text = Language.Format("TEXT_ADS_AFTERRACE_OFFER_BODY", Currency.Soft(nQuantity));
		// Option 0 is the first button added below, the decline button, so the back button
		// declines.
		dialogBoxSettings.OptionToTriggerOnBackButton = 0;
		dialogBoxSettings.PrefabName = "DialogBox_Blank";
		dialogBoxSettings.UntranslatedAnalyticsText = "TEXT_ADS_AFTERRACE_OFFER_BODY";
		DialogBoxSettings dialogBoxSettings2 = dialogBoxSettings;
		dialogBoxSettings2.AddButton("TEXT_ADS_AFTERRACE_OFFER_NO", delegate
		{
			W2EOfferDeclined = true;
			AudioManager.PlaySfx(SFX.UI.Back);
		});
		dialogBoxSettings2.AddButton("TEXT_ADS_AFTERRACE_OFFER_YES", delegate
		{
			AudioManager.PlaySfx(SFX.UI.Select);
			StoreManager.Get.PurchaseItem(storeItem);
		});
		ShowDialogBox(dialogBoxSettings2);
		return true;
	}

	/// <summary>
	/// Refreshes badges, car-dependent widgets and goal text. Car-dependent parts are hidden when
	/// no car is owned, and the method returns before the panel and car tag refresh, because those
	/// read the active car.
	/// </summary>
	private void UpdateScreenInfo(bool updateAnimation = true)
	{
		bool flag = Profile.OwnedCars.Count > 0;
		CarTag.gameObject.SetActive(flag);
		DeliveryMultiplierGroup.SetActive(flag);
		UpgradesButton.gameObject.SetActive(flag);
		LapsUntilService.transform.parent.parent.gameObject.SetActive(flag);
		VaultButton.gameObject.SetActive(flag);
		List<DealerSlot> dealerInventory = CarDealerManager.DealerInventory;
		// Without inventory or a valid server clock, the dealer badge is cleared rather than
		// computed from stale time.
		if (dealerInventory == null || dealerInventory.Count == 0 || !ServerClock.ServerTimeValid)
		{
			DealerButton.SetNotificationCount(0);
		}
		else
		{
			int serverUnixTime = ServerClock.ServerUnixTime;
			int num = CarDealerManager.NumUnseenCarsInInventory;
			// Badge counts unseen cars plus slots whose dealer expiry has passed, capped at the
			// slot count. Example: 2 unseen and 3 expired with 4 slots gives min(5, 4) = 4.
			foreach (DealerSlot item in dealerInventory)
			{
				if (serverUnixTime > item.Car.DealerSettings.CarDealerExpiryTime)
				{
					num++;
				}
			}
			num = Math.Min(num, dealerInventory.Count);
			DealerButton.SetNotificationCount(num);
		}
		GarageButton.SetNotificationCount(0);
		GoalsButton.SetNotificationCount(GetGoalsNotificationCount());
		GoalsButtonGlow.SetActive(GetGoalsNotificationCount() > 0);
		UpgradesButton.SetNotificationCount(LastUpgradeCount);
		// Key badge and key colours update only on full refreshes. Each key image is white when at
		// least one key of that tier is owned, otherwise GreyedOutKeyColor.
		if (flag && updateAnimation)
		{
			int num2 = Profile.BronzeKeys + Profile.SilverKeys + Profile.GoldKeys;
			VaultButton.SetNotificationCount(num2);
			GachaBronzeKey.color = ((Profile.BronzeKeys > 0) ? Color.white : GreyedOutKeyColor);
			GachaSilverKey.color = ((Profile.SilverKeys > 0) ? Color.white : GreyedOutKeyColor);
			GachaGoldKey.color = ((Profile.GoldKeys > 0) ? Color.white : GreyedOutKeyColor);
			Animator component = VaultButton.GetComponent<Animator>();
			if (component != null)
			{
				component.SetBool("HasKeys", num2 > 0);
			}
		}
		if (RaceEventManager.CurrentRaceEvent != null)
		{
			CompletedGoalsText.text = RaceEventManager.CalculateGoalsCompleted(RaceEventManager.CurrentRaceEvent);
		}
		else
		{
			CompletedGoalsText.text = string.Empty;
		}
		if (!flag)
		{
			return;
		}
		IRefreshable[] refreshableInfoPanels = RefreshableInfoPanels;
		foreach (IRefreshable refreshable in refreshableInfoPanels)
		{
			refreshable.Refresh();
		}
		UpdateCarTagInfo();
	}

	/// <summary>
	/// Fills the car tag from the active car and so needs one. The delivery multiplier is shown as
	/// the inverse of the rarity multiplier rounded to 2 places, so 0.8 is displayed as 1.25. The
	/// method also checks for a finished service.
	/// </summary>
	private void UpdateCarTagInfo()
	{
		Car activeCar = Profile.GetActiveCar();
		string arg = CarPerformanceParams.VisibleClass(activeCar.CarInstance);
		string text = Language.Get(activeCar.CarInstance.Item.LongName);
		CarTag.CarName.text = Language.Get(Profile.GetActiveCar().CarInstance.Item.ModelData.ManufacturerName) + " " + text;
		CarTag.CarClassText.text = arg;
		CarTag.CarClassPanel.color = Colours.GetClassColour(arg);
		CarTag.SetRarityAndVariantName(activeCar.CarInstance.Item.Rarity, activeCar.CarInstance.Item.VariantName);
		CarTag.gameObject.SetActive(value: true);
		CarTag.UpdateManufacturersBadge(Profile.GetActiveCar().CarInstance.Item.ModelData.Manufacturer);
		float multiplierForRarity = UpgradeDeliverySpeeds.GetMultiplierForRarity(activeCar.CarInstance.Item.Rarity);
		float num = (float)Math.Round(1f / multiplierForRarity, 2);
		DeliveryMultiplier.text = Language.Format("TEXT_UPGRADES_SCREEN_DELIVERY_SPEED_MULTIPLIER", num);
		LapsUntilService.text = Language.Format("TEXT_HUB_SCREEN_SERVICING_BUTTON", Profile.GetActiveCar().CarInstance.Status.Durability).ToUpper();
		UpdateServicing();
	}

	/// <summary>
	/// Go Race is interactable only when the event has not passed CachedEndDate, no bundles are
	/// queued, the player car is not loading, and any ladder still has races left. The label, when
	/// updated, follows the same priority: event finished, then ladder complete, then downloading,
	/// then go race.
	/// </summary>
	private void UpdateGoRaceButton(bool updateText)
	{
		bool flag = RaceEventManager.CurrentRaceEvent != null && ServerClock.ServerUnixTime >= CachedEndDate;
		bool flag2 = BundleQueueCount > 0;
		LadderRaceEvent currentLadderRaceEvent = RaceEventManager.CurrentLadderRaceEvent;
		bool flag3 = false;
		if (currentLadderRaceEvent != null)
		{
			flag3 = currentLadderRaceEvent.RacesComplete >= currentLadderRaceEvent.Length;
		}
		bool flag4 = !flag && !flag2 && !CarLoader.GetCarLoading(CarLoader.eSlot.Player) && !flag3;
		if (GoRaceButton.interactable != flag4)
		{
			GoRaceButton.interactable = flag4;
		}
		if (!updateText)
		{
			return;
		}
		if (flag)
		{
			SetButtonText("TEXT_HUB_SCREEN_MENU_EVENT_FINISHED");
			// A finished event during onboarding, before the event feed is enabled, triggers a
			// one-off join of a newcomer event.
			if (!IsRefreshingEvents && !Ftue.IsFlagSet(eOnboardingFlag.EventFeedEnabled))
			{
				StartCoroutine(RefreshFTUEEvent());
			}
		}
		else if (flag3)
		{
			SetButtonText("TEXT_HUB_SCREEN_MENU_LADDER_COMPLETE");
		}
		else if (flag2)
		{
			SetButtonText("TEXT_HUB_SCREEN_MENU_DOWNLOADING_BUNDLES");
		}
		else
		{
			SetButtonText("TEXT_HUB_SCREEN_MENU_GO_RACE");
		}
		// The difficulty bar is shown only for a ladder with a next race and a difficulty other
		// than None. activeSelf checks avoid calling SetActive when nothing changes.
		if (currentLadderRaceEvent != null && currentLadderRaceEvent.GetNextLadderRace() != null)
		{
			eDifficulty difficulty = SimpleSingleton<LadderDifficulty>.Instance.CalculateDifficulty();
			if (difficulty == eDifficulty.None)
			{
				LadderDifficultyBar.gameObject.SetActive(false);
				return;
			}
			LadderDifficultyBar.SetDifficulty(difficulty);
			if (!LadderDifficultyBar.gameObject.activeSelf)
			{
				LadderDifficultyBar.gameObject.SetActive(true);
			}
		}
		else if (LadderDifficultyBar.gameObject.activeSelf)
		{
			LadderDifficultyBar.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Version checks come first. Each wrong-version dialog is shown once and ends that frame's
	/// update, and a soft lock skips the whole update every frame.
	/// </summary>
	protected override void Update()
	{
		if (VersionControl.Softlocked)
		{
			return;
		}
		if (VersionControl.ClientIsTooNew() && !ShowingWrongClientVersionDialog)
		{
			Info("Displaying 'Version Too New' Dialog");
			ShowDialogBox(VersionControl.GetVersionTooNewDialogBoxSettings());
			ShowingWrongClientVersionDialog = true;
			return;
		}
		if (VersionControl.ClientIsTooOld() && !ShowingWrongClientVersionDialog)
		{
			Info("Displaying 'Version Too Old' Dialog");
			ShowDialogBox(VersionControl.GetVersionTooOldDialogBoxSettings());
			ShowingWrongClientVersionDialog = true;
			return;
		}
		// UpdateSession may hand back work to run. It is started on the shared coroutine helper
		// rather than on this screen.
		IEnumerator enumerator = SimpleSingleton<SessionManager>.Instance.UpdateSession(null);
		if (enumerator != null)
		{
			CoroutineHelper.StartCoroutine(enumerator);
		}
		base.Update();
		// The UI becomes interactable only when the player car slot holds a car that has finished
		// loading.
		bool flag = !CarLoader.GetCarLoading(CarLoader.eSlot.Player) && CarLoader.GetCar(CarLoader.eSlot.Player) != null;
		if (UiGroup.interactable != flag)
		{
			Info("Setting UiGroup.interactable to {0}", flag);
			UiGroup.interactable = flag;
		}
		int serverUnixTime = ServerClock.ServerUnixTime;
		// ServerUnixTime is in whole seconds, so this block runs about once per second: a full
		// screen refresh plus a recount of upgrades ready for fitting.
		if (LastTimestamp != serverUnixTime)
		{
			LastTimestamp = serverUnixTime;
			UpdateScreenInfo();
			int num = UpgradesReadyForFitting();
			if (num != LastUpgradeCount)
			{
				LastUpgradeCount = num;
				UpgradesButton.SetNotificationCount(LastUpgradeCount);
			}
		}
		UpdateGatchaTimer();
		UpdateGoRaceButton(updateText: true);
		UpdateUpgradesAndEdge();
		if (Debug.isDebugBuild)
		{
			UpdateOpponentDebug();
		}
		KTPlayButton.interactable = (KTPlay.IsEnabled() && KTAccountManager.isLoggedIn());
		KTPlayIcon.color = ((!KTPlayButton.interactable) ? Color.grey : Color.white);
		KTPlayText.color = ((!KTPlayButton.interactable) ? Color.grey : Color.white);
		// If a RankScreen sits directly below, it is removed and pushed again.
		UIScreen screenBelow = ScreenBelowUs();
		if (screenBelow != null && screenBelow.GetType() == typeof(RankScreen))
		{
			ScreenManager.RemoveScreen(screenBelow, false);
			ScreenManager.PushScreen(screenBelow);
		}
	}

	/// <summary>
	/// Upgrades and the edge text are enabled only once the player car has loaded and the rank
	/// screen has been explained; otherwise the button is dimmed to 25% alpha. The edge text shows
	/// the session edge, or "....." while the session is not valid, with the time until the session
	/// ends, or 0ms once it has ended.
	/// </summary>
	private void UpdateUpgradesAndEdge()
	{
		bool flag = !CarLoader.GetCarLoading(CarLoader.eSlot.Player) && CarLoader.GetCar(CarLoader.eSlot.Player) != null && Ftue.IsFlagSet(eOnboardingFlag.RankScreenExplained);
		UpgradesButton.interactable = flag;
		UpgradesButtonGroup.alpha = ((!flag) ? 0.25f : 1f);
		EdgeTextContainer.SetActive(flag);
		if (!flag)
		{
			return;
		}
		string text = ((!SessionManager.IsValid()) ? "....." : SessionManager.SessionEdgeText());
		int num = SessionHelpers.SessionEndTime(RaceEventManager.CurrentRaceEvent);
		TimeSpan sessionRemaining = (DateTimeExtensions.FromUnixTimestamp(num) - ServerClock.ServerTime);
		if (text == EdgeBoost && sessionRemaining == SessionRemaining)
		{
			return;
		}
		string text2 = Language.Get("TEXT_UPGRADES_SCREEN_EDGE");
		if (ServerClock.ServerUnixTime >= num)
		{
			EdgeText.text = $"{text2}: 0ms";
		}
		else
		{
			string arg = Language.Get("TEXT_RACEEVENT_ENDS");
			string arg2 = TimerDisplay.SimpleFormat(sessionRemaining);
			EdgeText.text = $"{text2}: {text}\n§{arg} {arg2}";
		}
		EdgeBoost = text;
		SessionRemaining = sessionRemaining;
	}

	private void SetButtonText(string textId)
	{
		GoRaceButtonText.text = Language.Get(textId);
	}

	/// <summary>
	/// Waits for the rank screen step and for focus, then pulses the upgrades button and shows its
	/// tooltip until the upgrades screen has been explained.
	/// </summary>
	private IEnumerator ShowUpgradesFtueTooltip()
	{
		yield return new WaitUntil(() => Ftue.IsFlagSet(eOnboardingFlag.RankScreenExplained));
		yield return new WaitUntil(() => HaveFocus);
		UpgradesButtonThrobber.enabled = true;
		yield return Ftue.TooltipShowUntil("TEXT_FTUE_HUBSCREEN_UPGRADE", UpgradesButton, new Vector2(25f, 5f), () => Ftue.IsFlagSet(eOnboardingFlag.UpgradesScreenExplained));
		UpgradesButtonThrobber.enabled = false;
	}

	/// <summary>
	/// Queries events and enters the first non-expired event whose name starts with "Newcomer".
	/// finished clears IsRefreshingEvents on every path, including a failed query and no match, so
	/// Update may retry later.
	/// </summary>
	private IEnumerator RefreshFTUEEvent()
	{
		IsRefreshingEvents = true;
		QueryEventResult eventsResult = new QueryEventResult();
		Action finished = delegate
		{
			IsRefreshingEvents = false;
		};
		yield return RaceEventManager.QueryRaceEvents(eventsResult, GameSparksSettings.IncludeDebugEvents);
		if ((WrappedValue<eQueryEventResult>)eventsResult == eQueryEventResult.Ok)
		{
			RaceEvent raceEvent = RaceEventManager.RaceEvents.FirstOrDefault((RaceEvent x) => x.EventName.StartsWith("Newcomer") && !x.Expired);
			if (raceEvent != null)
			{
				RaceEventManager.EnterEvent(raceEvent, finished, finished);
			}
			else
			{
				finished();
			}
		}
		else
		{
			finished();
		}
	}

	/// <summary>
	/// A ServiceCompletionTime of 0 means no service is pending. A past time triggers one server
	/// update to apply the finished service.
	/// </summary>
	private void UpdateServicing()
	{
		if (!ServiceCoroutineRunning)
		{
			int serviceCompletionTime = Profile.GetActiveCar().CarInstance.Timers.ServiceCompletionTime;
			if (serviceCompletionTime > 0 && serviceCompletionTime < ServerClock.ServerUnixTime)
			{
				StartCoroutine(ApplyFinishedService());
			}
		}
		if (Debug.isDebugBuild)
		{
			UpdateServicingDebug();
		}
	}

	private IEnumerator ApplyFinishedService()
	{
		ServiceCoroutineRunning = true;
		yield return ServicingScreen.ServiceUpdateRequest();
		ServiceCoroutineRunning = false;
	}

	/// <summary>
	/// Debug-build only. It lazily adds a translucent red label under the service text showing the
	/// time left, measured against the device's UTC clock rather than the server clock.
	/// </summary>
	private void UpdateServicingDebug()
	{
		if (ServicingDebug == null)
		{
			RectTransform rectTransform = LapsUntilService.AddUiChild("Servicing Debug", new Vector2(0f, -17f));
			ServicingDebug = rectTransform.AddText(new Color(1f, 0f, 0f, 0.5f), TextAnchor.LowerLeft);
		}
		Car activeCar = Profile.GetActiveCar();
		int serviceCompletionTime = activeCar.CarInstance.Timers.ServiceCompletionTime;
		if (serviceCompletionTime > 0)
		{
			TimeSpan timeSpan = DateTimeExtensions.FromUnixTimestamp(serviceCompletionTime) - DateTime.UtcNow;
			ServicingDebug.text = timeSpan.Format();
		}
		else
		{
			ServicingDebug.text = string.Empty;
		}
	}

	/// <summary>
	/// Debug-build only label on Go Race showing forced opponent settings. It is destroyed when no
	/// opponent option is set and the race is not an AI ladder race.
	/// </summary>
	private void UpdateOpponentDebug()
	{
		eOpponentDebugOptions opponentDebugOptions = RaceInfo.OpponentDebugOptions;
		bool forcePostRaceBettingDebugAI = RaceInfo.ForcePostRaceBettingDebugAI;
		bool isAILadderRace = RaceInfo.IsAILadderRace;
		if (opponentDebugOptions == LastOpponent && forcePostRaceBettingDebugAI == LastRematches && isAILadderRace == LastLadder)
		{
			return;
		}
		LastOpponent = opponentDebugOptions;
		LastRematches = forcePostRaceBettingDebugAI;
		LastLadder = isAILadderRace;
		if (opponentDebugOptions == eOpponentDebugOptions.None && !isAILadderRace)
		{
			if (OpponentDebug != null)
			{
				UnityEngine.Object.Destroy(OpponentDebug.gameObject);
				OpponentDebug = null;
			}
			return;
		}
		if (OpponentDebug == null)
		{
			RectTransform rectTransform = GoRaceButton.AddUiChild("Opponent Debug");
			OpponentDebug = rectTransform.AddText(new Color(1f, 0f, 0f, 0.5f), TextAnchor.LowerRight);
		}
		string text = string.Empty;
		if (isAILadderRace)
		{
			text = "Ladder Race: AI Only";
		}
		else
		{
			text = "Opponent: {0} ".Args(opponentDebugOptions);
			if (opponentDebugOptions == eOpponentDebugOptions.ForceAI)
			{
				text += "{0} rematches ".Args(forcePostRaceBettingDebugAI ? "forced" : "with");
			}
		}
		OpponentDebug.text = text;
	}

	/// <summary>
	/// Back from the hub removes this screen and opens the event feed.
	/// </summary>
	public override void OnBackButtonPressed()
	{
		ScreenManager.RemoveScreen(this, true);
		ScreenManager.NewScreen<EventFeedScreen>(true, true, null, false);
	}

	/// <summary>
	/// Returning true marks the Android back press as handled by the quit popup. Once the event
	/// feed is enabled, it returns false and the press is left to the navbar back button.
	/// </summary>
	public override bool OnAndroidBackButtonPressed()
	{
		if (Ftue.IsFlagSet(eOnboardingFlag.EventFeedEnabled))
		{
			Debug.LogError("WTF? The back button should be enabled now and take the player back to the event feed");
			return false;
		}
		QuitUtilities.ShowPopup();
		return true;
	}

	private void BundlesQueued(int count)
	{
		BundleQueueCount = count;
	}

	/// <summary>
	/// The ribbon shows only after the event feed is enabled. More than 3600 seconds since the last
	/// bonus shows the ready text. Otherwise the remainder is shown as mm:ss, so 1000 seconds
	/// elapsed gives 2600 left, shown as 43:20.
	/// </summary>
	private void UpdateGatchaTimer()
	{
		if (Ftue.IsFlagSet(eOnboardingFlag.EventFeedEnabled))
		{
			if (!GachaTimerRibbon.activeSelf)
			{
				GachaTimerRibbon.SetActive(value: true);
			}
			int lastHourlyBonus = Profile.LastHourlyBonus;
			int num = ServerClock.ServerUnixTime - lastHourlyBonus;
			if (num != LastGatchaDiff)
			{
				if (num > 3600)
				{
					GatchaCountdown.text = ReadyText;
				}
				else
				{
					int num2 = Mathf.Max(3600 - num, 0);
					TimeSpan timeSpan = new TimeSpan(0, 0, num2);
					string arg = $"{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
					GatchaCountdown.text = string.Format(CountdownFormat, arg);
				}
				LastGatchaDiff = num;
			}
		}
		else if (GachaTimerRibbon.activeSelf)
		{
			GachaTimerRibbon.SetActive(value: false);
		}
	}

	/// <summary>
	/// Logs an error instead of opening the screen when servicing cannot be shown now.
	/// </summary>
	public void UI_ServicingButton()
	{
		if (ServicingScreen.CanShowServicingScreen())
		{
			ScreenManager.NewScreen<ServicingScreen>(false, true, null, true);
		}
		else
		{
			Debug.LogError(LogTopic, "Can't show servicing screen now");
		}
	}

	/// <summary>
	/// Routes Go Race. Slam events open their own screen. A regular event opens
	/// SessionChangeoverScreen when the session, car variant or car has changed since the last race
	/// in this event, and WagerScreen otherwise. A ladder goes straight to WagerScreen. Nothing
	/// happens when the player is not eligible.
	/// </summary>
	public void UI_RaceButton()
	{
		AudioManager.PlaySfx(SFX.UI.GoRace);
		RaceEvent currentRaceEvent = RaceEventManager.CurrentRaceEvent;
		LadderRaceEvent currentLadderRaceEvent = RaceEventManager.CurrentLadderRaceEvent;
		ScreenManager.UnHighlightObject();
		if (!RaceEventManager.IsEligibleForEvent())
		{
			return;
		}
		if (currentRaceEvent != null)
		{
			if (currentRaceEvent.IsSlam)
			{
				SlamManager.PushSlamScreen();
				return;
			}
			// With no stored record for the event, or with AlwaysShowSessionChangeoverScreen set,
			// the changeover screen is always shown.
			if (Profile.LastKnownSessionInformation.ContainsKey(currentRaceEvent.EventName) && !SessionChangeoverScreen.AlwaysShowSessionChangeoverScreen)
			{
				LastKnownSessionData lastKnownSessionData = Profile.LastKnownSessionInformation[currentRaceEvent.EventName];
				if (lastKnownSessionData.LastSessionID != SessionHelpers.CurrentSessionID(currentRaceEvent) || lastKnownSessionData.LastVariantID != Profile.GetActiveCar().CarInstance.Item.CarVariantID || (lastKnownSessionData.LastVariantID == Profile.GetActiveCar().CarInstance.Item.CarVariantID && lastKnownSessionData.LastCarID != Profile.GetActiveCar().CarInstance.CarID))
				{
					ScreenManager.NewScreen<SessionChangeoverScreen>(false, true, null, false);
				}
				else
				{
					ScreenManager.NewScreen<WagerScreen>(false, true, null, false);
				}
			}
			else
			{
				ScreenManager.NewScreen<SessionChangeoverScreen>(false, true, null, false);
			}
			// After routing, the current session, variant and car are stored for this event name
			// and the profile is saved, so the next press compares against them.
			if (!Profile.LastKnownSessionInformation.ContainsKey(currentRaceEvent.EventName))
			{
				Profile.LastKnownSessionInformation.Add(currentRaceEvent.EventName, new LastKnownSessionData
				{
					LastSessionID = SessionHelpers.CurrentSessionID(currentRaceEvent),
					LastVariantID = Profile.GetActiveCar().CarInstance.Item.CarVariantID,
					LastCarID = Profile.GetActiveCar().CarInstance.CarID
				});
			}
			else
			{
				Profile.LastKnownSessionInformation[currentRaceEvent.EventName].LastSessionID = SessionHelpers.CurrentSessionID(currentRaceEvent);
				Profile.LastKnownSessionInformation[currentRaceEvent.EventName].LastVariantID = Profile.GetActiveCar().CarInstance.Item.CarVariantID;
				Profile.LastKnownSessionInformation[currentRaceEvent.EventName].LastCarID = Profile.GetActiveCar().CarInstance.CarID;
			}
			Profile.Save();
		}
		else if (currentLadderRaceEvent != null)
		{
			if (currentLadderRaceEvent.GetNextLadderRace() != null)
			{
				ScreenManager.NewScreen<WagerScreen>(false, true, null, false);
			}
			else
			{
				Error("No next ladder race when pressing Go Race, ladder is complete, or mis-configured?");
			}
		}
		else
		{
			Error("The current event was null when pressing Go Race?!");
		}
	}

	/// <summary>
	/// Number of upgrade types, out of braking, weight, handling and power, with a ready delivery
	/// not yet applied, from 0 to 4.
	/// </summary>
	private int UpgradesReadyForFitting()
	{
		int result = 0;
		result += UpgradeReadyForDelivery(eUpgradeType.Braking);
		result += UpgradeReadyForDelivery(eUpgradeType.Weight);
		result += UpgradeReadyForDelivery(eUpgradeType.Handling);
		return result + UpgradeReadyForDelivery(eUpgradeType.Power);
	}

	/// <summary>
	/// Returns 1 when this type has a delivery that is ready and not already applied to the fitted
	/// pack at the current stage and level. Returns 0 when there is no profile or no active car.
	/// </summary>
	private int UpgradeReadyForDelivery(eUpgradeType upgradeType)
	{
		if (Profile == null)
		{
			return 0;
		}
		Car activeCar = Profile.GetActiveCar();
		if (activeCar == null)
		{
			return 0;
		}
		CarUpgradeStatus carUpgradeStatus = activeCar.CarInstance.Status.CarUpgradeStatus;
		CarUpgradeStatusDelivery carUpgradeStatusDelivery = activeCar.CarInstance.Status.CarUpgradeStatusDeliveries.Get(upgradeType);
		carUpgradeStatus.GetUpgradeStageAndLevel(upgradeType, out var stage, out var level);
		if (carUpgradeStatusDelivery != null && !carUpgradeStatusDelivery.AlreadyApplied(carUpgradeStatus.PackFitted, stage, level) && carUpgradeStatusDelivery.Ready())
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Fixed dialog announcing a free bet worth 25 soft currency.
	/// </summary>
	public void UI_ShowFreeBetWonDialog()
	{
		DialogBoxSettings dialogBoxSettings = new DialogBoxSettings();
		dialogBoxSettings.DisableAutoTranslate = true;
		dialogBoxSettings.Title = "1X";
		dialogBoxSettings.Text = Language.Format("TEXT_VAULT_SCREEN_FREE_BET_WON_BODY_NEW", Currency.Soft(25L));
		dialogBoxSettings.Image = Resources.Load<Sprite>("cash_big");
		dialogBoxSettings.PrefabName = "DialogBox_gacha";
		dialogBoxSettings.UntranslatedAnalyticsText = "TEXT_VAULT_SCREEN_FREE_BET_WON_BODY_NEW";
		DialogBoxSettings dialogBoxSettings2 = dialogBoxSettings;
		dialogBoxSettings2.AddButton(Language.Get("TEXT_OK"), delegate
		{
			AudioManager.PlaySfx(SFX.UI.Select);
		});
		ShowDialogBox(dialogBoxSettings2);
	}

	public void UI_HubscreenToDealer()
	{
		UnityEngine.Object.FindObjectOfType<HubCamera>().SwitchedFromHubscreenToDealer = true;
	}

	public void UI_KTplay()
	{
		UI_CommunityPopupCancel();
		AnalyticsManager.OnKTPlay("HubScreen");
		KTPlay.Show();
	}

	/// <summary>
	/// Opening the community popup records the KTPlayShown onboarding flag and swaps the button for
	/// the popup. UI_CommunityPopupCancel swaps them back.
	/// </summary>
	public void UI_CommunityPopup()
	{
		ProfileManager.PlayerProfile.SetOnboardingFlag(eOnboardingFlag.KTPlayShown);
		CommunityButton.SetActive(value: false);
		CommunityPopup.SetActive(value: true);
	}

	public void UI_CommunityPopupCancel()
	{
		CommunityButton.SetActive(value: true);
		CommunityPopup.SetActive(value: false);
	}

	/// <summary>
	/// Each community link closes the popup before leaving the app.
	/// </summary>
	public void UI_Forum()
	{
		UI_CommunityPopupCancel();
		Application.OpenURL("http://forums.racing.example/categories/rk");
	}

	public void UI_CyveRa()
	{
		UI_CommunityPopupCancel();
		AnalyticsManager.OnZalnoviaTV("hub");
		Application.OpenURL("https://video.racing.example/channel");
	}

	public void UI_FacebookPage()
	{
		UI_CommunityPopupCancel();
		Application.OpenURL("https://social.racing.example/page");
	}

	public void UI_Achievements()
	{
		HutchSocial.Get.ShowNativeAchievementsUI(HutchSocial.ESocialProvider.k_eAll);
	}

	public void UI_Teams()
	{
		TeamManager.MaybeShowScreen();
	}

	/// <summary>
	/// Unawarded event prizes drive the goals badge and glow. The count is 0 while a ladder event
	/// is active.
	/// </summary>
	private int GetGoalsNotificationCount()
	{
		if (RaceEventManager.CurrentLadderRaceEvent != null)
		{
			return 0;
		}
		return SimpleSingleton<CurrentEventPrizeManager>.Instance.UnawardedPrizes.Count;
	}

	/// <summary>
	/// Supplies the debug panel with every HubScreen currently on the screen stack.
	/// </summary>
	[DebugPanelClassInstance]
	private static List<HubScreen> FindInstances()
	{
		return ScreenManager.ScreensOnStack<HubScreen>();
	}

	/// <summary>
	/// Debug panel readout of connectivity, server time validity, current event and ladder, and the
	/// losing-streak counter.
	/// </summary>
	[DebugPanelManualGUI(null)]
	private static void StaticDebugPanel()
	{
		GUILayout.Label("NetworkManager.IsNrtConnected(): {0}".Args(NetworkManager.IsNrtConnected()));
		GUILayout.Label("Application.internetReachability: {0}".Args(Application.internetReachability));
		GUILayout.Label("ServerClock.ServerTimeValid: {0}".Args(ServerClock.ServerTimeValid));
		GUILayout.Label("RaceEventManager.CurrentRaceEvent:");
		RaceEvent currentRaceEvent = RaceEventManager.CurrentRaceEvent;
		using (new GuiIndent(50))
		{
			if (currentRaceEvent == null)
			{
				GUILayout.Label("Doesn't exist!");
			}
			else
			{
				GUILayout.Label("Name: {0}".Args(currentRaceEvent.EventName));
				GUILayout.Label("IsActive(): {0}".Args(currentRaceEvent.IsActive()));
				GUILayout.Label("Restrictions.Count: {0}".Args(currentRaceEvent.Restrictions.Count));
			}
		}
		GUILayout.Label("RaceEventManager.CurrentLadderRaceEvent:");
		LadderRaceEvent currentLadderRaceEvent = RaceEventManager.CurrentLadderRaceEvent;
		using (new GuiIndent(50))
		{
			if (currentLadderRaceEvent == null)
			{
				GUILayout.Label("Doesn't exist!");
			}
			else
			{
				GUILayout.Label("LadderId: {0}".Args(currentLadderRaceEvent.LadderId));
				GUILayout.Label("Length: {0}".Args(currentLadderRaceEvent.Length));
			}
		}
		GUILayout.Label("RaceInfo.RaceResultState: {0}".Args(RaceInfo.RaceResultState));
		GUILayout.Label("RacesSinceLosingSucksDialog: {0}".Args(RacesSinceLosingSucksDialog));
	}

	[DebugPanelManualGUI("Force Popups")]
	private static void DebugForcePopups()
	{
		DebugForcePopupCurrencyCap = GUILayout.Toggle(DebugForcePopupCurrencyCap, "Currency Cap");
		DebugForcePopupLosingSucks = GUILayout.Toggle(DebugForcePopupLosingSucks, "Losing Sucks");
		DebugForcePopupFreeBet = GUILayout.Toggle(DebugForcePopupFreeBet, "Free Bet");
		DebugForcePopupW2ELosingStreak = GUILayout.Toggle(DebugForcePopupW2ELosingStreak, "W2E Losing Streak");
		DebugForcePopupHourlyBonus = GUILayout.Toggle(DebugForcePopupHourlyBonus, "Hourly Bonus");
	}

	private static void TurnOffAllPopupDebug()
	{
		DebugForcePopupCurrencyCap = false;
		DebugForcePopupLosingSucks = false;
		DebugForcePopupFreeBet = false;
		DebugForcePopupW2ELosingStreak = false;
		DebugForcePopupHourlyBonus = false;
	}

	private static void Info(string format, params object[] args)
	{
	}

	/// <summary>
	/// Warn and Error write to the log under the HubScreen topic.
	/// </summary>
	private static void Warn(string format, params object[] args)
	{
		Debug.LogWarning(LogTopic, format, args);
	}

	private static void Error(string format, params object[] args)
	{
		Debug.LogError(LogTopic, format, args);
	}
}
