/*
 * Drives one tile in an event feed, set up through one of three Initialise overloads for a running
 * or upcoming race event, an expired event or a ladder event. Each overload fills in the title,
 * timers, class tint, prize icons and goals or ladder progress. For race events, Update works out
 * every frame whether the event is active, upcoming or finished, and switches the timers, buttons,
 * border, rank badge and model restriction label to match. Header text is chosen every frame by
 * event kind. A tap goes through ButtonAction, which may show a loss-of-edge dialog before
 * RaceEventManager enters the event. The static TilesSelectable flag is shared by all tiles and
 * blocks further taps while an entry is in progress. Event must be assigned by an Initialise call
 * before Start runs, because Start reads it to fill in the description text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class EventTile : BaseTile
{
	// Regular display
	[SerializeField] private TextLocalised EventTitleRegular;
	[SerializeField] private Text EventDescriptionRegular;
	[SerializeField] private GameObject DescriptionGroupRegular;

	// Full width
	[SerializeField] private TextLocalised EventTitleFullWidth;
	[SerializeField] private Text EventDescriptionFullWidth;
	[SerializeField] private GameObject DescriptionGroupFullWidth;

	/// <summary>
	/// Refreshed every frame through QueryRank. It is shown only while the race event is active,
	/// the player is in it and it is not a slam. While it is shown, the model restriction label is
	/// hidden.
	/// </summary>
	[SerializeField] private RankDisplay Rank;

	[SerializeField] private GameObject ModelRestrictionGroup;
	[SerializeField] private Text ModelRestrictionText;
	[SerializeField] private Image ModelRestrictionTick;
	[SerializeField] private Image ModelRestrictionCross;

	/// <summary>
	/// EventTimer counts down a running event and UpcomingEventTimer counts down to an upcoming
	/// one; SetEventTimerVisibility keeps just one of them shown.
	/// </summary>
	[SerializeField] private TimerDisplay EventTimer;
	[SerializeField] private GameObject RaceEventInfo;

	[SerializeField] private MiscHeader MiscHeaderTextDisplay;
	[SerializeField] private GameObject ExpiredEventOverlay;
	[SerializeField] private GameObject AttractStateGO;
	[SerializeField] private GameObject RaceButton;
	[SerializeField] private TimerDisplay UpcomingEventTimer;

	[SerializeField] private Text GoalsCount;
	[SerializeField] private Text GoalsIcon;

	[SerializeField] private Image      ClassRestriction;
	[SerializeField] private Image      Border;
	[SerializeField] private Image[]    BorderElements;
	[SerializeField] private GameObject PrizesGroup;

	[SerializeField] private GameObject ActiveEventButton;
	[SerializeField] private GameObject InactiveEventButton;

	/// <summary>
	/// Border tint for events with no displayed class or with the Special class.
	/// </summary>
	[SerializeField] private Color NoClassColour = Color.white;

	public Button CancelButton;

	/// <summary>
	/// Update shows this whenever the race event is not active.
	/// </summary>
	public Button DisabledButton;

	/// <summary>
	/// Quickfire icons appear only for events whose Tag contains "QUICKFIRE". The active set is
	/// shown while the event runs and the inactive set otherwise.
	/// </summary>
	[Header("Icon Sets")] [SerializeField] private Image[] ActiveQuickfireIcons;
	[SerializeField] private Image[] InactiveQuickfireIcons;
	/// <summary>
	/// Shown only when the Tag exactly matches the WEEKEND or MONTHLY enum name.
	/// </summary>
	[SerializeField] private Image[] CalendarIcons;

	[Header("Class Restriction Label Sprites")] [SerializeField] private Sprite CClassRestriction;
	[SerializeField] private Sprite BClassRestriction;
	[SerializeField] private Sprite AClassRestriction;
	[SerializeField] private Sprite SClassRestriction;
	[SerializeField] private Sprite SpecialClassRestriction;

	[Header("Prize Icons")] [SerializeField] private Image CashIcon;
	[SerializeField] private Image GoldIcon;
	[SerializeField] private Image BronzeKeyIcon;
	[SerializeField] private Image SilverKeyIcon;
	[SerializeField] private Image GoldKeyIcon;
	[SerializeField] private Image AllKeysIcon;
	[SerializeField] private Image BlueprintIcon;
	[SerializeField] private Image ProPackIcon;
	[SerializeField] private Image TrophyIcon;
	/// <summary>
	/// Slots for blueprint previews. When the displayed prize is a blueprint and this array is
	/// non-empty, each slot shows one distinct blueprint prize.
	/// </summary>
	[SerializeField] private EventTileBlueprint[] BlueprintSnapshots;

	/// <summary>
	/// Typed as the base class; Update and SetupBlueprintSnapshots downcast it to pick per-kind
	/// behaviour.
	/// </summary>
	public RaceEventBase                     Event;

	/// <summary>
	/// Guards SetTileImage so that only one fade starts. It is never set back to null here, so a
	/// later image change does not fade again.
	/// </summary>
	private Coroutine TileImageColourFadeCoroutine;
	/// <summary>
	/// Set in Start when the parent holds only this tile, which forces the full-width text layout.
	/// </summary>
	private bool      IsOnlyTileOnRow;
	/// <summary>
	/// Whether an upcoming, not yet active event keeps its grey border visible; Initialise stores
	/// it and Update reuses it.
	/// </summary>
	private bool      ShowBorderOnInactive;

	/// <summary>
	/// Shared by all tiles: cleared on a tap, and set back to true on the dialog path or by either
	/// EnterEvent callback.
	/// </summary>
	public static bool TilesSelectable = true;

	/// <summary>
	/// bodyText arrives already formatted by the caller, so only the title is translated here.
	/// </summary>
	public static void ShowWillLoseEdgeDialog(string bodyText, System.Action onEnterEvent)
	{
		DialogBoxSettings dialogBoxSettings = new DialogBoxSettings()
		{
			DisableAutoTranslate = true,
			Title = Language.Get("TEXT_LOSE_EDGE_DIALOG_LOSS_OF_EDGE"),
			Text = bodyText,
			OptionToTriggerOnBackButton = 0,
			PrefabName = "DialogBox_Blank",
			UntranslatedAnalyticsText = "TEXT_LOSE_EDGE_DIALOG_LOSS_OF_EDGE"
		};
		// Cancel is added first and so is option 0, which is the option
		// OptionToTriggerOnBackButton points at.
		dialogBoxSettings.AddButton("TEXT_CANCEL", () => {
			AudioManager.PlaySfx(SFX.UI.Back);
		});
		dialogBoxSettings.AddButton("TEXT_ENTER_EVENT", () => {
			AudioManager.PlaySfx(SFX.UI.Select);
			onEnterEvent();
		});

		UIScreen.ShowDialogBox(dialogBoxSettings);
	}

	protected override void Start()
	{
		base.Start();

		// A lone tile on its row has the full row width, so SetEventTileText uses the full-width
		// layout for it.
		if (transform.parent.childCount == 1)
		{
			IsOnlyTileOnRow = true;
		}

		SetEventTileText();
	}

	/// <summary>
	/// TilesSelectable is cleared first so a second tap, on this tile or any other, does nothing
	/// while entry is under way.
	/// </summary>
	protected override void ButtonAction()
	{
		if (TilesSelectable)
		{
			TilesSelectable = false;

			PlayerProfile pp = ProfileManager.PlayerProfile;
			Car car = pp.GetActiveCar();
			if (car != null)
			{
				CarInventoryInstance carInstance = car.CarInstance;
				// Gives the name of the event whose edge the active car would lose, or null or
				// empty if nothing would be lost. The as cast gives null for ladder and expired
				// events.
				string eventName = pp.WouldRaceEventChangeRemoveEdge(carInstance, Event as RaceEvent);
				if (!string.IsNullOrEmpty(eventName))
				{
					RaceEvent currentRaceEvent = RaceEventManager.FindRaceEventFromName(eventName);
					// If the named event cannot be found, its slot in the dialog text is left
					// blank instead of failing.
					string currentEventLoc = currentRaceEvent != null ? Language.Get(currentRaceEvent.LocalisedTextTag) : string.Empty;
					string bodyText = Language.Format("TEXT_LOSE_EDGE_DIALOG_BODY_EVENT_TILE", Language.Get(Event.LocalisedTextTag), carInstance.Item.FullName, currentEventLoc);
					ShowWillLoseEdgeDialog(bodyText, () => EnterEvent());
					// Tiles become selectable again as soon as the dialog is shown; choosing Enter
					// Event later calls EnterEvent, which clears nothing and resets the flag again
					// in its callbacks.
					TilesSelectable = true;
					return;
				}
			}

			// With no active car, or no edge at stake, the event is entered straight away.
			EnterEvent();
		}
	}

	/// <summary>
	/// On success, goes to the hub, unlocks the tiles and records the event name for crash
	/// reporting. On failure, it only logs and unlocks the tiles, staying on this screen. If
	/// neither callback fires, every tile stays unselectable.
	/// </summary>
	void EnterEvent()
	{
		RaceEventManager.EnterEvent(Event, () => {
				EventFeedScreen.GoToHubScreen ();
				TilesSelectable = true;
				CrashlyticsPlayerData.SetEvent(Event.EventName);
			},
			() => {
			Debug.LogError(Debug.Topic.Economy, "Could not switch to the {0} event. Note: we won't go to the hub!", Event.EventName);
			TilesSelectable = true;
		});
	}

	/// <summary>
	/// The current event is set before the leaderboard screen opens, so that screen can show this
	/// event's results.
	/// </summary>
	public void SelectResults()
	{
		RaceEventManager.SetCurrentRaceEvent ( Event ) ;
		ScreenManager.NewScreen<LeaderboardScreen>(false, true);
	}

	public void Initialise(RaceEvent raceEvent, bool showImage, bool showBorderOnInactive)
	{
		// set the colouring of the text and border
		Event         = raceEvent;
		ShowBorderOnInactive = showBorderOnInactive;

		// Names the GameObject after the event so tiles can be told apart in the hierarchy.
		name = string.Format("EventTile: {0}", (string)raceEvent.EventName);

		ExpiredEventOverlay.SetActive(false);

		if (RaceButton != null)
		{
			RaceButton.SetActive(true);
		}

		// With no EventTimer assigned, the timer, border, tile button and quickfire setup are all
		// skipped.
		if (EventTimer != null)
		{
			// Visible but not yet active means upcoming. Any other state is set up as running
			// here, and Update corrects an event that has already ended on the next frame.
			if (raceEvent.IsVisible() == true && raceEvent.IsActive() == false)
			{
				// Tile not active, but visible to player.
				SetEventTimerVisibility(false);

				UpcomingEventTimer.SetStart(Event.StartDate);
				UpcomingEventTimer.SetEnd(Event.EndDate);

				Border.gameObject.SetActive(ShowBorderOnInactive);
				Border.color = Color.gray;

				if (RaceButton != null)
				{
					RaceButton.GetComponent<Animator>().enabled = false;
				}

				// The tile button is hidden so an event that has not started cannot be tapped.
				TileButton.gameObject.SetActive(false);
				SetQuickfireIconVisibility(false);
			}
			else
			{
				// Standard timed event tile
				SetEventTimerVisibility(true);

				EventTimer.SetStart(Event.StartDate);
				EventTimer.SetEnd(Event.EndDate);

				Border.gameObject.SetActive(true);
				Border.color = Color.white;

				SetQuickfireIconVisibility(true);
			}
		}

		// set the tile image
		if (showImage == true)
		{
			// A null sprite leaves the current tile image in place.
			Sprite tileSprite = raceEvent.LoadTileSprite();

			if (tileSprite != null)
			{
				SetTileImage(tileSprite);
			}
		}

		// Hide or show the class restriction label
		SetTintColourAndClassSprite();

		SetCalendarIconVisibility();

		SetPrizeDisplay();

		// Progress text comes from RaceEventManager; the ladder overload writes its own step count
		// instead.
		GoalsCount.text = RaceEventManager.CalculateGoalsCompleted(raceEvent);
	}

	public void Initialise(ExpiredRaceEvent expiredRaceEvent, bool showImage = true)
	{
		Event         = expiredRaceEvent;

		name = string.Format("ExpiredEventTile: " + expiredRaceEvent.EventName);

		// An expired tile gets the overlay, no tile or race button and no border, and hides the
		// goal counter below.
		ExpiredEventOverlay.SetActive(true);
		TileButton.gameObject.SetActive(false);
		Border.gameObject.SetActive(false);

		if (RaceButton != null)
		{
			RaceButton.SetActive(false);
		}

		UpcomingEventTimer.SetActive(false);

		if (showImage == true)
		{
			Sprite tileSprite = expiredRaceEvent.LoadTileSprite();

			if (tileSprite != null)
			{
				SetTileImage(tileSprite);
			}
		}

		SetQuickfireIconVisibility(false);

		// Hide or show the class restriction label
		SetTintColourAndClassSprite();

		SetCalendarIconVisibility();

		SetRestrictionDisplay(true);
		SetPrizeDisplay();

		GoalsCount.gameObject.SetActive(false);
		GoalsIcon.gameObject.SetActive(false);
	}

	/// <summary>
	/// Virtual so derived tiles can change ladder setup. It leaves the timers, overlay and prizes
	/// as they already were.
	/// </summary>
	public virtual void Initialise(LadderRaceEvent ladderRaceEvent, bool showImage = true)
	{
		Event = ladderRaceEvent;

		name = string.Format("LadderEventTile: {0}", (string)ladderRaceEvent.EventName);

		// set the tile image
		if (showImage == true)
		{
			Sprite tileSprite = ladderRaceEvent.LoadTileSprite();

			if (tileSprite != null)
			{
				SetTileImage(tileSprite);
			}
		}

		SetQuickfireIconVisibility(false);

		// Hide or show the class restriction label
		SetTintColourAndClassSprite();

		SetCalendarIconVisibility();

		SetRestrictionDisplay(true);

		Dictionary<string, int> ladderData = ProfileManager.PlayerProfile.LadderProgressData;

		int ladderEventNumber = 1;
		int numberOfEvents = ladderRaceEvent.Length;
		
		// The stored value is taken as the ladder step to show minus one. For a 5-event ladder: no
		// entry gives "1/5", a stored 2 gives "3/5", and a stored 5 gives 6, which is clamped to
		// "5/5".
		if (ladderData.ContainsKey(ladderRaceEvent.EventName))
		{
			ladderEventNumber = ladderData[ladderRaceEvent.EventName] + 1;
		}

		GoalsCount.text = string.Format("{0}/{1}", Mathf.Min(ladderEventNumber, numberOfEvents), numberOfEvents);
	}

	private void SetEventTileText()
	{
		string tileText;

		if (Event.EventDescriptionLocTag != string.Empty)
		{
			tileText = Event.EventDescriptionLocTag;
		}
		else
		{
			tileText = string.Empty;
		}

		// The full-width group is used for wide events or a lone tile, and the other group is
		// turned off so only one title shows.
		if (Event.WideTile == true || IsOnlyTileOnRow == true)
		{
			DescriptionGroupFullWidth.SetActive(true);
			EventTitleFullWidth.text = Event.LocalisedTextTag;
			EventDescriptionFullWidth.text = Language.Get(tileText);
			DescriptionGroupRegular.SetActive(false);
		}
		else
		{
			DescriptionGroupRegular.SetActive(true);
			EventTitleRegular.text = Event.LocalisedTextTag;
			EventDescriptionRegular.text = Language.Get(tileText);
			DescriptionGroupFullWidth.SetActive(false);
		}
	}

	/// <summary>
	/// Every icon is hidden first, so a non-quickfire event ends up with none showing. For
	/// quickfire events, eventActive picks which of the two sets appears.
	/// </summary>
	private void SetQuickfireIconVisibility(bool eventActive)
	{
		foreach (Image icon in ActiveQuickfireIcons)
		{
			icon.gameObject.SetActive(false);
		}

		foreach (Image icon in InactiveQuickfireIcons)
		{
			icon.gameObject.SetActive(false);
		}

		// Contains matches any tag that includes the substring, not only an exact match.
		if (Event.Tag != null && Event.Tag.Contains("QUICKFIRE"))
		{
			foreach (Image icon in ActiveQuickfireIcons)
			{
				icon.gameObject.SetActive(eventActive);
			}

			foreach (Image icon in InactiveQuickfireIcons)
			{
				icon.gameObject.SetActive(!eventActive);
			}
		}

	}

	private void SetCalendarIconVisibility()
	{
		if (Event.Tag == eEventTag.WEEKEND.ToString() || Event.Tag == eEventTag.MONTHLY.ToString())
		{
			foreach (Image icon in CalendarIcons)
			{
				icon.gameObject.SetActive(true);
			}
		}
		else
		{
			foreach (Image icon in CalendarIcons)
			{
				icon.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Both the component's own SetActive and its GameObject are switched, and each timer is set to
	/// the opposite of the other.
	/// </summary>
	private void SetEventTimerVisibility(bool active)
	{
		EventTimer.SetActive(active);
		EventTimer.gameObject.SetActive(active);
		UpcomingEventTimer.SetActive(!active);
		UpcomingEventTimer.gameObject.SetActive(!active);
	}

	/// <summary>
	/// The class sets both the label sprite and the tint for every border element. The label's
	/// parent object works as a cover that hides the whole label for class None.
	/// </summary>
	private void SetTintColourAndClassSprite()
	{
		Color colour = Color.white;

		var VisibilityCoverObject = ClassRestriction.transform.parent.gameObject;

		// A class value not listed here leaves the sprite and cover as they were and tints the
		// border white.
		switch (Event.DisplayedClass)
		{
			case eDisplayedClass.None:
				{
					colour = NoClassColour;

					ClassRestriction.sprite = null;
					VisibilityCoverObject.SetActive(false);
					break;
				}

			case eDisplayedClass.C:
				{
					ClassRestriction.sprite = CClassRestriction;
					colour                  = Colours.ClassCColour;

					VisibilityCoverObject.SetActive(true);
					break;
				}

			case eDisplayedClass.B:
				{
					ClassRestriction.sprite = BClassRestriction;
					colour                  = Colours.ClassBColour;

					VisibilityCoverObject.SetActive(true);
					break;
				}

			case eDisplayedClass.A:
				{
					ClassRestriction.sprite = AClassRestriction;
					colour                  = Colours.ClassAColour;

					VisibilityCoverObject.SetActive(true);
					break;
				}

			case eDisplayedClass.S:
				{
					ClassRestriction.sprite = SClassRestriction;
					colour                  = Colours.ClassSColour;

					VisibilityCoverObject.SetActive(true);
					break;
				}

			// Special shows its own label but uses the no-class tint.
			case eDisplayedClass.Special:
				{
					colour                  = NoClassColour;

					ClassRestriction.sprite = SpecialClassRestriction;

					VisibilityCoverObject.SetActive(true);
					break;
				}
		}

		// The tint goes to BorderElements; the Border image's own colour is set separately by the
		// timer state code.
		foreach (Image image in BorderElements)
		{
			image.color = colour;
		}
	}

	/// <summary>
	/// Clears every prize visual, then turns on at most one icon or a set of blueprint snapshots.
	/// </summary>
	private void SetPrizeDisplay()
	{
		if (PrizesGroup != null)
		{
			// With includeInactive false, only icons that are currently active are found, and
			// those are exactly the ones that need hiding.
			Image[] prizeIcons = PrizesGroup.GetComponentsInChildren<Image>(false);

			foreach (Image icon in prizeIcons)
			{
				icon.gameObject.SetActive(false);
			}
		}

		foreach (EventTileBlueprint tileBP in BlueprintSnapshots)
		{
			tileBP.gameObject.SetActive(false);
		}

		if (Event.DisplayedPrize == eDisplayedPrizeType.None)
		{
			return;
		}

		switch (Event.DisplayedPrize)
		{
			case eDisplayedPrizeType.SmallCash:
			case eDisplayedPrizeType.MediumCash:
			case eDisplayedPrizeType.LargeCash:
			case eDisplayedPrizeType.HugeCash:
				{
					CashIcon.gameObject.SetActive(true);
					break;
				}

			case eDisplayedPrizeType.SmallGold:
			case eDisplayedPrizeType.MediumGold:
			case eDisplayedPrizeType.LargeGold:
			case eDisplayedPrizeType.HugeGold:
				{
					GoldIcon.gameObject.SetActive(true);
					break;
				}

			case eDisplayedPrizeType.BronzeKey:
				{
					BronzeKeyIcon.gameObject.SetActive(true);
					break;
				}

			case eDisplayedPrizeType.SilverKey:
				{
					SilverKeyIcon.gameObject.SetActive(true);
					break;
				}

			case eDisplayedPrizeType.GoldKey:
				{
					GoldKeyIcon.gameObject.SetActive(true);
					break;
				}

			case eDisplayedPrizeType.AllKeys:
				{
					AllKeysIcon.gameObject.SetActive(true);
					break;
				}

			// Snapshot slots take priority; the plain blueprint icon appears only when the prefab
			// has no slots.
			case eDisplayedPrizeType.Blueprint:
				{
					if (BlueprintSnapshots.Length > 0)
					{
						SetupBlueprintSnapshots();
					}
					else
					{
						BlueprintIcon.gameObject.SetActive(true);
					}
					break;
				}

			case eDisplayedPrizeType.ProPack:
				{
					ProPackIcon.gameObject.SetActive(true);
					break;
				}

			case eDisplayedPrizeType.Special:
				{
					TrophyIcon.gameObject.SetActive(true);
					break;
				}

			default:
				{
					Debug.LogWarning(Debug.Topic.UI, "I was asked to display an eDisplayedPrizeType of {0} on theEvent Tile for the {1} event, but I haven't been programmed to understand what that is yet!", Event.DisplayedPrize, Event.EventName.Quote());
					break;
				}
		}
	}

	/// <summary>
	/// Collects distinct blueprint prizes keyed by PrizeValue, first from the top prize bands and
	/// then, for race events only, from goal prizes. A duplicate value keeps the first prize found.
	/// </summary>
	private void SetupBlueprintSnapshots()
	{
		Dictionary<string, PrizeBandPrize> blueprintSnapshotItems = new Dictionary<string, PrizeBandPrize>();
		foreach (var prizeBand in Event.TopPrizes)
		{
			foreach (var prize in prizeBand.Prizes)
			{
				if (prize.PrizeTypeEnum == eRaceEventPrizeType.Blueprint && !blueprintSnapshotItems.ContainsKey(prize.PrizeValue))
				{
					blueprintSnapshotItems.Add(prize.PrizeValue, prize);
				}
			}
		}

		var raceEvent = Event as RaceEvent;
		if (raceEvent != null)
		{
			foreach (var eventGoal in raceEvent.EventGoals)
			{
				foreach (var prize in eventGoal.Prizes)
				{
					if (prize.PrizeTypeEnum == eRaceEventPrizeType.Blueprint && !blueprintSnapshotItems.ContainsKey(prize.PrizeValue))
					{
						blueprintSnapshotItems.Add(prize.PrizeValue, prize);
					}
				}
			}
		}

		// Slots fill in the order the dictionary gives back its values. With 3 slots and 4
		// distinct blueprints, 3 are shown and the fourth is counted but skipped. With no
		// blueprints found, every slot stays hidden and the blueprint icon stays off.
		int blueprintsSnapshotActive = 0;
		foreach (var item in blueprintSnapshotItems.Values)
		{
			if (blueprintsSnapshotActive < BlueprintSnapshots.Length)
			{
				BlueprintSnapshots[blueprintsSnapshotActive].gameObject.SetActive(true);
				BlueprintSnapshots[blueprintsSnapshotActive].Init(item);
			}

			blueprintsSnapshotActive++;
		}
	}

	/// <summary>
	/// visible false always hides the label. With remix model selection on, the method returns and
	/// leaves the label as it was.
	/// </summary>
	private void SetRestrictionDisplay(bool visible)
	{
		if (!visible)
		{
			ModelRestrictionGroup.SetActive(false);
		}
		else
		{
			//Return if remix3.0 is enabled because it shouldn't be reset
			if (RemixModelSelection.GetIsRemixModelSelectionEnabled())
				return;

			// Only the first CarModel restriction is used. The tick or cross shows whether any car
			// the player owns can enter, and an event without a CarModel restriction hides the
			// group.
			foreach (RaceEvent.Restriction restriction in Event.Restrictions)
			{
				if (restriction.Type == RaceEvent.Restriction.eType.CarModel)
				{
					ModelRestrictionText.text = Language.Get(Event.EntryRequirementLocTag);
					ModelRestrictionGroup.SetActive(true);

					if (ModelRestrictionTick != null && ModelRestrictionCross != null)
					{
						bool playerEligible = Event.IsPlayerEligibleInAnyOwnedCar();
						ModelRestrictionTick.gameObject.SetActive(playerEligible);
						ModelRestrictionCross.gameObject.SetActive(!playerEligible);
					}

					return;
				}
			}

			ModelRestrictionGroup.SetActive(false);
		}
	}

	/// <summary>
	/// Rebinds the tile to another race event. It compares server time with the start date only and
	/// does not check the end date.
	/// </summary>
	public void Reset(RaceEvent raceEvent)
	{
		Event = raceEvent;

		EventTimer.SetStart(Event.StartDate);
		EventTimer.SetEnd(Event.EndDate);

		// While the event feed onboarding flag is unset, only events whose names start with
		// "Newcomer" are made interactable. Reset never makes the button non-interactable.
		bool disableEvents = !ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedEnabled);
		// if they are not disable events, sort out tile
		// if they disabled events, then reenable ones why start with newcomer in the name
		if (!disableEvents || (disableEvents && Event.EventName.StartsWith("Newcomer")))
		{
			TileButton.SetInteractable(true);
		}

		if (ServerClock.ServerUnixTime >= raceEvent.StartDate)
		{
			SetEventTimerVisibility(true);
			if (RaceButton != null)
			{
				RaceButton.GetComponent<Animator>().enabled = true;
			}
			
			TileButton.gameObject.SetActive(true);
		}
		else
		{
			SetEventTimerVisibility(false);
			UpcomingEventTimer.SetStart(raceEvent.StartDate);
			UpcomingEventTimer.SetEnd(raceEvent.EndDate);
			if (RaceButton != null)
			{
			RaceButton.GetComponent<Animator>().enabled = false;
			}
			TileButton.gameObject.SetActive(false);
		}

		// ensure goals are correct
		GoalsCount.text = RaceEventManager.CalculateGoalsCompleted(raceEvent);
	}

	/// <summary>
	/// Runs every frame. Only race events get the state switching; rank and header handling apply
	/// to every kind.
	/// </summary>
	void Update()
	{
		RaceEvent raceEvent         = Event as RaceEvent;
		ExpiredRaceEvent expiredEvent = Event as ExpiredRaceEvent;
		LadderRaceEvent ladderEvent = Event as LadderRaceEvent;

		bool disableEvents = !ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedEnabled);

		if (raceEvent != null)
		{
			if (raceEvent.IsActive())
			{
				if (RaceButton != null)
				{
					RaceButton.GetComponent<Animator>().enabled = true;
				}

				UpcomingEventTimer.SetActive(false);
				TileButton.gameObject.SetActive(true);


				// if they are not disable events, sort out tile
				// if they disabled events, then reenable ones why start with newcomer in the name
				if (!disableEvents || (disableEvents && Event.EventName.StartsWith("Newcomer")))
				{
					TileButton.SetInteractable(true);
				}
				

				if (EventTimer != null)
				{
					SetEventTimerVisibility(true);
					EventTimer.SetStart(raceEvent.StartDate);
					EventTimer.SetEnd(raceEvent.EndDate);
				}

				

				SetQuickfireIconVisibility(true);
			}
			else if (raceEvent.IsActive() == false && raceEvent.IsVisible() == true)
			{
				SetEventTimerVisibility(false);
				UpcomingEventTimer.SetStart(raceEvent.StartDate);
				UpcomingEventTimer.SetEnd(raceEvent.EndDate);

				if (RaceButton != null)
				{
					RaceButton.GetComponent<Animator>().enabled = false;
				}

				Border.gameObject.SetActive(ShowBorderOnInactive);
				Border.color = Color.gray;
				TileButton.gameObject.SetActive(false);
				SetQuickfireIconVisibility(false);
			}
			else
			{
				// Neither active nor visible, meaning over or hidden: the running timer stays
				// shown with its end set to zero, and the tile cannot be tapped.
				SetEventTimerVisibility(true);
				EventTimer.SetEnd(0);
				UpcomingEventTimer.SetActive(false);
				TileButton.gameObject.SetActive(false);
				Border.gameObject.SetActive(true);
				Border.color = Color.white;
				SetQuickfireIconVisibility(false);
			}

			if (ActiveEventButton != null)
			{
				ActiveEventButton.SetActive(raceEvent.IsActive());
			}

			if (InactiveEventButton != null)
			{
				InactiveEventButton.SetActive(!raceEvent.IsActive());
			}

			if (DisabledButton != null)
			{
				DisabledButton.gameObject.SetActive(!raceEvent.IsActive());
			}

		}

		QueryRank();

		// The badge is switched only when its state differs from what is wanted, so a badge that
		// is already right is left alone.
		if (Rank != null && raceEvent != null)
		{
			if (Rank.gameObject.activeSelf)
			{
				if (!raceEvent.IsActive() || !Rank.IsInEvent || raceEvent.IsSlam)
				{
					Rank.gameObject.SetActive(false);
				}
			}
			else
			{
				if (raceEvent.IsActive() && Rank.IsInEvent && !raceEvent.IsSlam)
				{
					Rank.gameObject.SetActive(true);
				}
			}

			// The model restriction label and the rank badge share space, so the label is shown
			// only when the badge is hidden.
			SetRestrictionDisplay(!Rank.gameObject.activeSelf);
		}

		if (MiscHeaderTextDisplay != null)
		{
			if (expiredEvent != null)
			{
				MiscHeaderTextDisplay.Text.text = Language.Get("TEXT_RACEEVENT_EVENT");
			}
			else if (ladderEvent != null) // all ladders use the standard text tag
			{
				MiscHeaderTextDisplay.Text.text = Language.Get("TEXT_RACEEVENT_LADDER");
				this.RaceEventInfo.SetActive(false);
			}
			else if (!raceEvent.IsActive())
			{
				MiscHeaderTextDisplay.Text.text = Language.Get("TEXT_RACEEVENT_STARTS_IN");
			}
			else
			{
				MiscHeaderTextDisplay.Text.text = !raceEvent.IsSlam ? Language.Get("TEXT_RACEEVENT_EVENT") : Language.Get("TEXT_RACEEVENT_SLAM");
			}
		}
	}

	/// <summary>
	/// The fade starts only if the image is not fully opaque and no fade has started yet. Over 0.5
	/// seconds the colour goes to white with alpha following progress, which also overrides any
	/// earlier tint on TileImage.
	/// </summary>
	private void SetTileImage(Sprite sprite)
	{
		if (sprite != null)
		{
			TileImage.sprite = sprite;
		}

		if (TileImage.color.a < 1f && TileImageColourFadeCoroutine == null)
		{
			TileImageColourFadeCoroutine = new CoroutineLoop(0.5f, progress => {
				// fade the colour from transparent to full
				TileImage.color = new Color(1f, 1f, 1f, progress);
			}).Start();
		}
	}

	/// <summary>
	/// Skipped when there is no rank display or no bound event.
	/// </summary>
	private void QueryRank()
	{
		if (Rank != null && Event != null)
		{
			Rank.Refresh(Event);
		}
	}

	/// <summary>
	/// A public entry point for the same tap flow, subject to the same TilesSelectable gate.
	/// </summary>
	public void SelectEvent()
	{
		ButtonAction();
	}

	public void SetAttractState(bool active)
	{
		// Tiles without an attract-state object only log this quietly and do nothing.
		if (AttractStateGO == null)
		{
			Debug.Log(Debug.Severity.PEDANTIC, Debug.Topic.UI, "atract state GO not assigned");
			return;
		}

		AttractStateGO.SetActive(active);
	}

	public void OnDisabledButtonClick()
	{
		new CoroutineLoop(0.4f, t =>
		{
			// If t runs from 0 to 1, sin(3πt) makes one and a half waves, so scale goes 1 → 1.1
			// (t≈0.17) → 0.9 (t=0.5) → 1.1 (t≈0.83) and ends at 1 when t=1, leaving both objects
			// at their normal size.
			float scale = Mathf.Sin(t*Mathf.PI*3) * 0.1f + 1;
			UpcomingEventTimer.transform.localScale = new Vector3(scale, scale, 1);

			if(InactiveEventButton != null)
				InactiveEventButton.transform.localScale = new Vector3(scale, scale, 1);
		}).Start();
	}
}
