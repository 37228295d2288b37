using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class EventFeedScreen : UIScreen
{
    private const Topic LogTopic = Topic.EventFeed;
    
    [SerializeField]
    [Header("Tile Prefabs")]
    private GameObject EventTilePrefab;
    [SerializeField]
    private GameObject ShopTilePrefab;
    [SerializeField]
    private GameObject LinkTilePrefab;
    [SerializeField]
    private GameObject BugReportPrefab;
    [SerializeField]
    private GameObject LadderEventTile;
    [SerializeField]
    private GameObject PlaceholderPrefab;
    [SerializeField]
    private GameObject DividerPrefab;
    [SerializeField]
    [Header("Internal UI Elements")]
    private GameObject EventFeedRowTemplate;
    [SerializeField]
    private RectTransform EventScroller;
    [SerializeField]
    private RectTransform EventScrollerContent;
    [SerializeField]
    private GameObject ScrollBar;
    [SerializeField]
    private TextLocalised LoadingText;
    [SerializeField]
    private Fader Blanker;
    [SerializeField]
    private Text EventCountText;
    
    [Header("Map")]
    [SerializeField]
    private ScrollRect MapScrollRect;
    [SerializeField]
    private Transform MapIconPopupParent;
    [SerializeField]
    private Button MapModalBackground;
    [SerializeField]
    private Image MapBlanker;
    [SerializeField]
    private Button ShowOldEventScreenButton;
    [SerializeField]
    private HubButton GachaButton;
    [SerializeField]
    private GameObject GachaTimerRibbon;
    [SerializeField]
    private Text GatchaCountdown;
    [SerializeField]
    private GameObject ObjectiveTextBox;
    [SerializeField]
    private Text ObjectiveText;
    
    private GameObject CurrentEventFeedRow;
    
    /// <summary>
    /// This is set once event tiles are laid out. After that AddTile never opens rows itself.
    /// </summary>
    private bool DisableAutoNewRow;
    
    private int NumExpiredEventFeedRows;
    
    private int CurrentEventFeedRowNumber;
    
    private int ElementsOnRow;
    
    private int MaxElementsOnCurrentRow;
    
    private int ExpiredEventsPlaced;
    
    private int LadderEventsPlaced;
    
    private float LadderSessionRating;
    
    private bool ShowGoBackToCampaignDialog;
    
    private Coroutine MainCoroutine;
    
    private string GachaReadyText;
    
    private string GachaCountdownFormat;
    
    private bool AwardedHourlyBonus;
    
    private bool EventFeedVisible;
    
    private bool FTUE_SkipEventFeed;
    
    private RaceEvent FTUE_AutoRaceEvent;
    
    private bool SensitivitySet;
    
    private bool AllowBankBoxDialog;
    
    private EventIcon[] EventIcons;
    
    private EventIcon PulseIcon;
    
    private List<RaceEvent> RaceEvents = new List<RaceEvent>();
    
    private List<BaseTile> EventFeedTiles = new List<BaseTile>();
    
    private List<Fader> RowFaders = new List<Fader>();
    
    /// <summary>
    /// This is static, so once any screen shows an upsell, no EventFeedScreen offers another until
    /// the debug panel sets it again.
    /// </summary>
    public static bool CanShowUpsellDialog = true;

    private static LocalSettings Settings = new LocalSettings("EventFeed");

    /// <summary>
    /// This counts expired events not yet given a tile. NewEventFeedRow sizes the last expired rows
    /// from it.
    /// </summary>
    private int ExpiredEventsLeftToPlace
    {
        get
        {
            return RaceEventManager.ExpiredRaceEvents.Count - ExpiredEventsPlaced;
        }
    }

    protected override void Start()
    {
        base.Start();

        // Fade up
        Blanker.gameObject.SetActive(true);
        // The blanker is at full alpha before the startup coroutine runs, so nothing shows until
        // HideEventList(false).
        HideEventList(true);

        // The coroutine is kept so OnDestroy can stop it.
        MainCoroutine = CoroutineHelper.StartCoroutine(StartupCoroutine());

        // This will show stale data at the present time, converted into a string from an int.
        if (EventCountText != null)
        {
            EventCountText.text = RaceEventManager.GetVisibleRaceEventsCount().ToString();
        }

        // By default ensure the map scrollbar is selected.
        ScrollBar.GetComponentInChildren<Scrollbar>().Select();

        GachaReadyText = Language.Get("TEXT_HUB_SCREEN_HOURLY_BONUS_READY");
        GachaCountdownFormat = Language.Get("TEXT_HUB_SCREEN_HOURLY_BONUS_COUNTDOWN");
    }

    public override void Focused(bool nowFocused)
    {
        base.Focused(nowFocused);

        if (nowFocused == true)
        {
            // Each time the screen regains focus the upsell check runs again. CanShowUpsellDialog
            // ends this once a dialog has been shown.
            StartCoroutine(MaybeShowUpsellDialogs());
        }
    }

    public bool IsEnoughFTUEDoneForUpsell()
    {
        return ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedExplained_2);
    }

    // Coroutine used to show the "you can buy this car now" dialogs
    private IEnumerator MaybeShowUpsellDialogs()
    {
        // This waits until startup has finished, then offers at most one car: monthly first, then
        // weekend, then daily-model quickfire. The first that shows a dialog ends the search.
        // Nothing is offered without calendar entries, before EventFeedExplained_2, or while
        // another screen is on top.
        if (!EventFeedScreen.CanShowUpsellDialog)
            yield break;

        bool wasEverShown = false;

        // The guard's delegate only touches AllowBankBoxDialog when no upsell was shown. A shown
        // dialog leaves the flag to its own buttons.
        using (new GenericGuard(delegate
        {
            // This ensures that allowDialog is set to True when the dialog was not shown at all,
            // but also ensure that it is not set to false if it had been shown but then
            // someone else disabled it (eg. clicking "Enter a Quickfire" placed dialog last)
            if (!wasEverShown)
            {
                AllowBankBoxDialog = true;
            }
        }))
        {
            while (EventFeedVisible == false)
            {
                yield return null;
            }

            bool enoughFTUEDone = IsEnoughFTUEDoneForUpsell();
            
            // The main event feed is deactivated whenever there are other screens on top
            // Ie. Dialog, BankBox, GoToCampaignScreen, Incentivised offer, etc ...
            bool weAreTheTopScreen = ScreenManager.TopScreen == this;
            // RaceEventManager.RaceEvents gets refreshed on its way

            if (RaceEventManager.DealershipCalendarEntries.Count > 0)
            {
                if (enoughFTUEDone)
                {
                    if (weAreTheTopScreen)
                    {
                        eEventTag tag;

                        tag = eEventTag.MONTHLY;
                        wasEverShown = MaybeShowUpsellDialog(tag);
                        if (wasEverShown)
                        {
                            yield break;
                        }

                        tag = eEventTag.WEEKEND;
                        wasEverShown = MaybeShowUpsellDialog(tag);
                        if (wasEverShown)
                        {
                            yield break;
                        }

                        tag = eEventTag.QUICKFIRE_DAILYMODEL;
                        wasEverShown = MaybeShowUpsellDialog(tag);
                        if (wasEverShown)
                        {
                            yield break;
                        }
                    }
                }
            }
        }
    }

    private bool MaybeShowUpsellDialog(eEventTag eventTag)
    {
        if (!EventFeedScreen.CanShowUpsellDialog)
            return false;

        var pair = GetRunningEntryWithTag(eventTag);
        if (pair == null)
            return false;

        var calendarEntry = pair.Item1;
        var raceEvent = pair.Item2;

        return MaybeShowUpsellDialog(calendarEntry, raceEvent);
    }

    /// <summary>
    /// Disambiguation: This method is used to offer a car when clicking "All Events" in the TrackEventListScreen
    /// </summary>
    public bool MaybeShowUpsellDialog(RaceEvent raceEvent, UnityAction cancelAction)
    {
        // Unlike the tag overload, this path does not read CanShowUpsellDialog. It needs a running
        // calendar entry for this event's tag and name.
        var pair = GetRunningEntryWithTag(raceEvent);
        if (pair == null)
            return false;

        var calendarEntry = pair.Item1;
        return MaybeShowUpsellDialog(calendarEntry, raceEvent, cancelAction);
    }

    /// <summary>
    /// The rank gate is the highest of three things: 2, the rank each B, A or S class restriction
    /// requires, and a floor per tag (MONTHLY 6, WEEKEND 4, QUICKFIRE_CCLASS 6,
    /// QUICKFIRE_DAILYMODEL 3). A weekend event whose class needs rank 5 gives 5. Other class
    /// letters and tags add nothing.
    /// </summary>
    private int GetRequiredRank(RaceEvent raceEvent)
    {
        int lowestAllowedRank = 2; // Minimum rank if there are no restrictions
        
        {
            // Grab Class restrictions
            List<RaceEvent.Restriction> classRestrictions =raceEvent.Restrictions.FindAll(x => x.Type == RaceEvent.Restriction.eType.Class);

            // Grab upgrade data so we can look up the lowest allowed rank for a class
            BetRestrictions restrictions = BetRestrictions.Instance;

            foreach (RaceEvent.Restriction r in classRestrictions)
            {
                if (string.IsNullOrEmpty(r.Condition1) == false)
                {
                    if (r.Condition1 == "B")
                    {
                        lowestAllowedRank = Math.Max(restrictions.GetRequiredRankFromClass(CarPerformanceParams.CarClass.B), lowestAllowedRank);
                    }
                    else if (r.Condition1 == "A")
                    {
                        lowestAllowedRank = Math.Max(restrictions.GetRequiredRankFromClass(CarPerformanceParams.CarClass.A), lowestAllowedRank);
                    }
                    else if (r.Condition1 == "S")
                    {
                        lowestAllowedRank = Math.Max(restrictions.GetRequiredRankFromClass(CarPerformanceParams.CarClass.S), lowestAllowedRank);
                    }
                }
            }
        }

        if (!string.IsNullOrEmpty(raceEvent.Tag))
        {
            if (raceEvent.Tag == eEventTag.MONTHLY.ToString())
            {
                lowestAllowedRank = Math.Max(lowestAllowedRank, 6);
            }
            else if (raceEvent.Tag == eEventTag.WEEKEND.ToString())
            {
                lowestAllowedRank = Math.Max(lowestAllowedRank, 4);
            }
            else if (raceEvent.Tag == eEventTag.QUICKFIRE_CCLASS.ToString())
            {
                lowestAllowedRank = Math.Max(lowestAllowedRank, 6);
            }
            else if (raceEvent.Tag == eEventTag.QUICKFIRE_DAILYMODEL.ToString())
            {
                lowestAllowedRank = Math.Max(lowestAllowedRank, 3);
            }
        }

        return lowestAllowedRank;
    }

    /// <summary>
    /// The car is offered only when the player has reached the required rank, owns no car eligible
    /// for the event, and the offered variant is itself eligible against a newly created upgrade
    /// status. Returns whether the dialog was shown.
    /// </summary>
    private bool MaybeShowUpsellDialog(CarDealerCalendarEntry calendarEntry, RaceEvent raceEvent, UnityAction cancelAction = null)
    {
        bool wasShown = false;

        PlayerRank rank = ProfileManager.PlayerProfile.Rank;

        int requiredRank = GetRequiredRank(raceEvent);
        
        if (rank.Rank >= requiredRank)
        {
            if (!raceEvent.IsPlayerEligibleInAnyOwnedCar())
            {
                CarUpgradeStatus status = new CarUpgradeStatus();
                var eligibility = raceEvent.GetCarEligibility(calendarEntry.Variant, status);

                if (eligibility == eEligibilityFlags.Eligible)
                {
                    ShowPurchaseUpsellCarDialog(calendarEntry, raceEvent, cancelAction);
                    wasShown = true;
                }
                else
                {
                    Debug.LogError(Topic.Events, "Can't show offer as offer car is not eligible!? {0}", calendarEntry);
                }
            }
        }

        return wasShown;
    }

    private static Tuple<CarDealerCalendarEntry, RaceEvent> GetRunningEntryWithTag(eEventTag desiredTag)
    {
        return GetRunningEntryWithTag(desiredTag.ToString(), null);
    }

    private static Tuple<CarDealerCalendarEntry, RaceEvent> GetRunningEntryWithTag(RaceEvent raceEvent)
    {
        return GetRunningEntryWithTag(raceEvent.Tag, raceEvent);
    }

    private static Tuple<CarDealerCalendarEntry, RaceEvent> GetRunningEntryWithTag(string desiredTag, RaceEvent raceEvent)
    {
        // ServerUnixTime is in seconds and the calendar dates are compared in milliseconds. The
        // cast to long comes before the multiply, so the product doesn't overflow int: 1.7e9 s ×
        // 1000 is past Int32.MaxValue.
        long currentUnixTime = (long)ServerClock.ServerUnixTime * 1000;

        // A passed-in event must carry the tag being looked up. A mismatch is logged and gives no
        // entry.
        if (raceEvent != null && raceEvent.Tag != desiredTag)
        {
            Debug.LogError(Topic.Events, "desiredTag [{0}] != raceEvent.Tag [{1}]", desiredTag, raceEvent.Tag);
            return null;
        }

        // Find the running entry
        foreach (var calendarEntry in RaceEventManager.DealershipCalendarEntries)
        {
            // An entry runs from StartDate inclusive to EndDate exclusive. With no event passed
            // in, the first running entry that has a same-named event with the tag in
            // RaceEventManager.RaceEvents is returned. A passed-in event only matches an entry of
            // its own name.
            if (calendarEntry.StartDate <= currentUnixTime && calendarEntry.EndDate > currentUnixTime)
            {
                // Now find the corresponding event
                if (raceEvent == null)
                {
                    raceEvent = RaceEventManager.RaceEvents.Find(candidate => candidate.Tag == desiredTag && candidate.EventName == calendarEntry.EventName);
                }
                if (raceEvent != null && raceEvent.EventName == calendarEntry.EventName)
                {
                    // We found it!
                    return Tuple.Create(calendarEntry, raceEvent);
                }
            }
        }

        return null;
    }

    protected override void HandleKeyPresses()
    {
        base.HandleKeyPresses();

        // Handle the keyboard bindings
        if (MapScrollRect.gameObject.activeSelf)
        {
            // Using Return "presses" the map event
            if (Input.GetKeyDown(KeyCode.Return))
            {
                // In map view, Return clicks the open popup's button if one is showing, otherwise
                // the pulsing icon.
                EventTile popup = GetOpenPopup();
                if (popup == null)
                {
                    PulseIcon.OnClick();
                }
                else
                {
                    popup.TileButton.onClick.Invoke();
                }
            }
        }
        else
        {
            // Check and see if we should skip to the various tiles
            for (int i = 0; i < 9; i++)
            {
                // KeyCode.Alpha1 to Alpha9 are consecutive in Unity's enum, so keys 1 to 9 map to
                // indexes 0 to 8.
                KeyCode keyCode = (KeyCode)((int)KeyCode.Alpha1 + i);
                if (Input.GetKeyDown(keyCode))
                {
                    PressTile(i);
                }
            }

            // Using Return "presses" the first tile that is found to be clickable
            if (Input.GetKeyDown(KeyCode.Return))
            {
                PressTile(0);
            }
        }
    }

    /// <summary>
    /// Returns the first active popup under MapIconPopupParent, or null when none is open.
    /// </summary>
    private EventTile GetOpenPopup()
    {
        foreach (Transform popupTransform in MapIconPopupParent)
        {
            GameObject popup = popupTransform.gameObject;
            if (popup.activeInHierarchy)
            {
                return popup.GetComponent<EventTile>();
            }
        }
        return null;
    }

    /// <summary>
    /// The index counts only tiles whose button is active and interactable, in creation order with
    /// expired tiles first. If there are fewer clickable tiles, nothing happens.
    /// </summary>
    private void PressTile(int index)
    {
        using (IEnumerator<BaseTile> tiles = EventFeedTiles.GetEnumerator())
        {
            while (tiles.MoveNext())
            {
                BaseTile tile = tiles.Current;

                // Skip non-clickable tiles
                Button button = tile.TileButton;
                if (!button.ActiveAndInteractable()) continue;

                if (index == 0)
                {
                    button.onClick.Invoke();
                    break;
                }

                --index;
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // If the screen is destroyed before it is finished loading the coroutine has to be stopped so
        // it doesn't set and use various deleted objects.
        Info("Stopping Main Coroutine");
        CoroutineHelper.StopCoroutine(MainCoroutine);
    }

    /// <summary>
    /// Runs once per screen, in order: prizes, then sorting and the first row, then the event
    /// query, scroll position, garage load, FTUE dialogs and the fade-in. After that it polls for
    /// event changes until OnDestroy stops it. Prizes come before sorting because the prize screen
    /// adds expired events. Sorting comes before the first row because row capacity needs
    /// NumExpiredEventFeedRows.
    /// </summary>
    private IEnumerator StartupCoroutine()
    {
        Info("StartupCoroutine() start");

        // Ensure the map icons aren't playing the appear animation yet
        EventIcon.AllowParticles = false;
        
        // First see if we have prizes to award
        yield return CoroutineHelper.StartCoroutine(DisplayPrizeScreenIfWeHavePrizesToAward());

        // The expired events are sorted by most recent first as the rows start from
        // the oldest expired event at the bottom right and finish with the most recent top left.
        SortExpiredEventsAndFeedRows();

        // Hide the template that we created row set up on - it needs to be
        // a real game object so it can be set up and viewed in the editor.
        EventFeedRowTemplate.SetActive(false);

        // We are ready to start adding event tiles so create a new row.
        NewEventFeedRow();

        // Reset all the screen reset variables
        ShowGoBackToCampaignDialog = false;

        // Start the retrieveal and display process.
        yield return CoroutineHelper.StartCoroutine(RetrieveAndDisplayRaceEvents());

        // Set the scrollview to the row that has not been shown before.
        yield return CoroutineHelper.StartCoroutine(SetInitialScrollbarPosition());

        // Wait for the car to load fully!
        if (ApplicationExtension.loadedLevelName != "GarageScene")
        {
            yield return CoroutineHelper.StartCoroutine(ApplicationExtension.LoadLevelAsyncTimed("EmptyScene"));
            
            // Then load Garage
            yield return CoroutineHelper.StartCoroutine(ApplicationExtension.LoadLevelAsyncTimed("GarageScene"));
            {
                while (CarLoader.GetCarLoading(CarLoader.eSlot.Player))
                {
                    yield return null;
                }
            }
        }

        if (FTUE_SkipEventFeed)
        {
            var raceEvent = FTUE_AutoRaceEvent;

            // The auto-chosen FTUE event is entered with GoToHubScreen as its success callback.
            // The rest of startup still runs after one frame.
            RaceEventManager.EnterEvent(raceEvent, GoToHubScreen, null);
            
            yield return null;
        }

        {
            var profile = ProfileManager.PlayerProfile;

            // This package of goodness will show the FTUE dialogs
            var feedEnabled    = profile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedEnabled);
            var feedExplained  = profile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedExplained);
            var feedExplained2 = profile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedExplained_2);

            if (!feedExplained)
            {
                // Unlock the FTUE limited functionality
                UI_FTUE_Continue();

                UIScreen.ShowDialogBox(new FtueDialog("TEXT_FTUE_MENTOR_INTRO_HEADLINE", "TEXT_FTUE_GOALS_INTRO"), -1);
            }
            else if (feedEnabled && !feedExplained2)
            {
                // This sets the event feed to truly unlocked
                profile.SetOnboardingFlag(eOnboardingFlag.EventFeedExplained_2);

                ShowDialogBox("FTUE2");
            }
        }

        // Fade up event list and tiles
        HideEventList(false);

        // Now fade in the rows of event tiles
        int rows = RowFaders.Count;
        Info("Fading up {0} of event tiles", rows.Item("row"));
        for (int i = 0; i < rows; ++i)
        {
            // The second argument grows by 0.1 per row (row 0 gets 0.1, row 4 gets 0.5), so the
            // rows appear one after another.
            RowFaders[i].StartFadeWithCoroutineHelper(1, (i + 1) * 0.1f);
        }

        if (ShowGoBackToCampaignDialog)
        {
            // Prompt player to go back to the campaign
            ShowDialogBox("GoToCampaign");
        }

        Info("Screen setup complete");

        // Pause for the animation to play
        yield return new WaitForSeconds(0.3f);

        // After all this, we're at least at a state where we can show the tiles
        EventFeedVisible = true;

        EventIcon.AllowParticles = true;

        // Now keep an eye out for event chages
        while (true)
        {
            // This polls every frame, and is also true while EventIcons is still null.
            if (EventIconsNeedUpdate())
            {
                yield return CoroutineHelper.StartCoroutine(RetrieveAndDisplayRaceEvents());
            }
            else
            {
                yield return null; 
            }
        }
    }

    private IEnumerator DisplayPrizeScreenIfWeHavePrizesToAward()
    {
        bool prizesToAward = false;
        bool processing = true;

        // Prizes are checked only once the feed is enabled. Otherwise the wait below ends at once.
        if (ProfileManager.IsOnboardingFlagSet(eOnboardingFlag.EventFeedEnabled))
        {
            EventPrizeManager.PrizesToAward(result =>
            {
                Info("{0} are available for the player", result == false ? "No prizes" : "Prizes");
                prizesToAward = result;
                processing = false;
            });
        }
        else
        {
            processing = false;
        }

        while (processing)
        {
            yield return null;
        }

        if (prizesToAward)
        {
            // Create and show the event prize screen - this will add events to the list of expired events
            // Prizes are customised using the current list of event prize models from the server
            ScreenManager.NewScreen<EventPrizeScreen>();

            // Wait to until the top screen takes over - this will then mean the event prize screen is ready to close
            while (ScreenManager.TopScreen != this)
            {
                // This screen is back on top once the prize screen has closed.
                yield return null;
            }
        }
    }

    private IEnumerator QueryRaceEvents()
    {
        QueryEventResult eventsResult = new QueryEventResult();
        do
        {
            Info("Query Race Events");
            yield return CoroutineHelper.StartCoroutine(RaceEventManager.QueryRaceEvents(eventsResult, GameSparksSettings.IncludeDebugEvents));
        } while (RaceEventManager.RaceEvents.Count == 0);

        // This is a copy, so removing FTUE and ineligible events never changes the manager's list.
        RaceEvents = new List<RaceEvent>(RaceEventManager.RaceEvents);
        Info("There are {0} events.", RaceEvents.Count);

        // The ftue event shouldn't really be in any server lists but if they were added in error by the developer
        // this will cope without going to the campaign!
        RaceEvents.RemoveAll(raceEvent => raceEvent.FTUEEvent);
        Info("After removing FTUE there are {0} events.", RaceEvents.Count);

        // If the new data is okay then process it!
        if (eventsResult == eQueryEventResult.Ok)
        {
            Info("Got new events from server");

            // Step through the tile list looking for differences from the original data
            for (int i = 0; i < EventFeedTiles.Count; ++i)
            {
                var eventTile = EventFeedTiles[i] as EventTile;
                if (eventTile == null)
                    continue;

                // If it is an expired even we don't care as they don't change.
                if (eventTile.Event is ExpiredRaceEvent)
                    continue;

                // Live tiles are matched to fresh data by EventName. A tile whose event vanished
                // is left as it is. One whose EndDate moved is reset with the new event.
                var raceEvent = RaceEventManager.RaceEvents.Find(x => x.EventName == eventTile.Event.EventName);
                if (raceEvent == null)
                {
                    // The event finished
                    Info("{0} has finished", eventTile.Event.EventName);
                }
                else if (raceEvent.EndDate != eventTile.Event.EndDate)
                {
                    // Reset the tile now that it is a fresh event.
                    eventTile.Reset(raceEvent);

                    // Update the race event list.
                    int index = RaceEvents.FindIndex(x => x.EventName == raceEvent.EventName);
                    if (index != -1)
                    {
                        RaceEvents[index] = raceEvent;
                    }
                }
            }

            // Notifications are rebuilt only after a successful query.
            HutchSingleton<NotificationsManager>.Get.SetupEventNotifications();
        }

        if (EventCountText != null)
        {
            // This set of code forces a refresh of the event count.
            EventCountText.text = RaceEventManager.GetVisibleRaceEventsCount().ToString();
        }
    }

    private IEnumerator SetInitialScrollbarPosition()
    {
        // Wait two frames while the scrollbar and tile "in game positions" are established
        // I use two because one just didn't seem long enough to make it work properly
        yield return null;
        yield return null;

        // Using the list of real rows that we've just created work out
        // what one row's worth of scroll step is.
        Scrollbar scrollbar = ScrollBar.GetComponentInChildren<Scrollbar>();

        // setting the scroll bar to zero is the default behaviour so on platforms
        // (e.g. windows standalone / editor) where we haven't hooked-up the map yet, we
        // don't want to crash out.
        if (scrollbar == null)
            yield break;

        // CurrentEventFeedRowNumber is at least 1 here, because StartupCoroutine always makes a
        // row before laying out tiles.
        float oneRowScrollPer = 1.0f / CurrentEventFeedRowNumber;
        float excessScrollArea = (1 - scrollbar.size);
        // This converts the bar's spare travel into a row count. With 10 rows and a handle size of
        // 0.4, oneRowScrollPer is 0.1 and 6 rows are off screen. With 3 expired rows, 2.8 rows are
        // hidden, so the value is 1 - 2.8 / 6, about 0.53.
        float ofscreenScrollBars = excessScrollArea / oneRowScrollPer;

        // 20% of the row is shown in order to act as part of the scroll bar graphic
        float numRowsToHide = NumExpiredEventFeedRows - 0.2f;

        // Set scroll bar to the position
        scrollbar.value = 1f - (numRowsToHide / ofscreenScrollBars);
    }

    private IEnumerator<YieldInstruction> RetrieveAndDisplayRaceEvents()
    {
        yield return CoroutineHelper.StartCoroutine(QueryRaceEvents());
        
        int raceEventCount = RaceEvents.Count;

        // Remove events that are ineligible
        RaceEvents = RemoveEventsIfIneligible(RaceEvents);

        // Display localisation download text
        yield return CoroutineHelper.StartCoroutine(WaitForLocalisationStrings());

        {
            // If we do not have the "event feed enabled" record it means we're pulling down
            // the race events for the first time, ie. progressing through the FTUE.
            PlayerProfile profile = ProfileManager.PlayerProfile;

            bool feedEnabled  = profile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedEnabled);
            bool feedExplained = profile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedExplained);

            if ((feedExplained) && (!feedEnabled))
            {
                // If we go through this path it is because we're on the first
                // race event FTUE - we are skipping the event feed screen
                // altogether - this screen will go to the hub afterwards.
                RaceEvent raceEvent = RaceEvents.Find(potentialEvent => potentialEvent.EventName.StartsWith("Newcomer League"));
                if (raceEvent == null)
                {
                    Warn("Couldn't find an event beginning with 'Newcomer League' when auto-selecting an event in the FTUE! Using the first event in the list.");
                    raceEvent = RaceEvents[0];
                }
                Info("Selecting event {0} automatically", raceEvent.EventName);
                FTUE_AutoRaceEvent = raceEvent;
                FTUE_SkipEventFeed = true;
                yield break;
            }
        }

        yield return MemoryCleanupManager.WaitForCleanup("EventFeedScreen.RetrieveAndDisplayRaceEvents()");

        yield return CoroutineHelper.StartCoroutine(InitRaceEventIcons());

        // Present the list of events
        yield return CoroutineHelper.StartCoroutine(DisplayRaceEvents());

        // Maybe we are in testdroid mode and want to auto-select one of the predictably certain events
        DoTestdroidStuff();
    }

    private IEnumerator WaitForLocalisationStrings()
    {
        if (Language.WaitingForDownload == true)
        {
            LoadingText.text = "TEXT_EVENT_SCREEN_RETRIEVING_STRINGS";

            while (Language.WaitingForDownload == true)
            {
                yield return null;
            }
        }
    }

    public void UI_FTUE_Continue()
    {
        ProfileManager.PlayerProfile.SetOnboardingFlag(eOnboardingFlag.EventFeedExplained);

        // Force a game sparks refresh
        RaceEventManager.ForceNextUpdate();
    }

    public static void GoToHubScreen()
    {
        ScreenManager.NewScreen<HubScreen>();
        ScreenManager.RemoveScreen<EventFeedScreen>();
    }

    private bool EventIconsNeedUpdate()
    {
        // If the map icons are null then we are heading the first time so we'll need to
        // go through the sequence to get the events aligned to the icons, etc.
        if (EventIcons == null)
            return true;

        foreach (EventIcon eventIcon in EventIcons)
        {
            if (eventIcon.NeedsEventUpdate())
                return true;
        }

        return false;
    }

    IEnumerator InitRaceEventIcons()
    {
        if (RaceEvents.Count == 0)
        {
            Error("Can't display race events none found, WTF - we should loop until we get them!");
            yield break;
        }

        foreach (var raceEvent in RaceEvents)
        {
            raceEvent.ClearCachedTimes();
        }

        // Events are sorted earliest StartDate first before each icon picks from the list.
        RaceEvents.Sort((a, b) => a.StartDate.CompareTo(b.StartDate));

        bool ftueEventFeed = ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedExplained) == false;
        MapBlanker.gameObject.SetActive(ftueEventFeed);

        // Find the suitable event icons - ftueEventFeed variable means we have full control over the icons and can filter them as we wish
        EventIcon ftueIcon = null;
        EventIcon weeklyIcon = null;
        EventIcon monthlyIcon = null;
        EventIcon defaultIcon = null;
        bool firstInit = false;
        if (EventIcons == null)
        {
            firstInit = true;
            // Icons are collected once, inactive ones included. Later refreshes reuse the array
            // and skip Init.
            EventIcons = GetComponentsInChildren<EventIcon>(true);
        }

        foreach (EventIcon eventIcon in EventIcons)
        {
            if (firstInit)
            {
                eventIcon.Init(this, MapIconPopupParent, MapModalBackground, !ftueEventFeed);
            }

            bool eventActive = eventIcon.SetEvent(RaceEvents);

            // Try to pick various icons in order to have a recognized current event for
            // flash and glow the icon and showing the current objective
            if (eventActive && eventIcon.EventActive())
            {
                if (eventIcon.EventTag == eEventTag.FTUE)
                {
                    ftueIcon = eventIcon;
                }
                else if (eventIcon.EventTag == eEventTag.MULTIPLAYER)
                {
                    defaultIcon = eventIcon;
                }
                else if (eventIcon.EventTag == eEventTag.WEEKEND)
                {
                    weeklyIcon = eventIcon;
                }
                else if (eventIcon.EventTag == eEventTag.MONTHLY)
                {
                    monthlyIcon = eventIcon;
                }
            }
        }

        // Pick event
        PulseIcon = null;
        string objectiveText = null;
        List<bool> objectivesComplete = ProfileManager.PlayerProfile.Rank.ObjectivesComplete;

        if (ftueEventFeed)
        {
            // FTUE mode always point player towards only icon (that always exists)
            if (ftueIcon != null)
            {
                // As a child of MapBlanker the FTUE icon is drawn above the blanker.
                // worldPositionStays false keeps its local layout values.
                ftueIcon.transform.SetParent(MapBlanker.transform, false);
                PulseIcon = ftueIcon;
            }
            else
            {
                Debug.LogError(Topic.Onboarding, "Can't find newcomer event!");
            }
        }
        else
        {
            // Pick an objective event over any other - only pointing towards most recent rank tier
            for (int i = 0; i < 3; ++i)
            {
                // Objectives are tried in index order 0 to 2. The first incomplete one with an
                // active icon whose tag contains the objective's tag wins, and its text becomes
                // the objective line. ObjectivesComplete must hold at least three entries.
                var objectiveData = RankManager.GetObjectiveData(i);

                if (objectiveData != null && !objectivesComplete[i])
                {
                    // Check if objective associated with an event (if not skip)
                    string eventTypeWithObjective = null;
                    switch (objectiveData.Type)
                    {
                        case eRankObjectiveType.EnterMainEvent: eventTypeWithObjective = eEventTag.MULTIPLAYER.ToString(); break;
                        case eRankObjectiveType.EnterQualifier: eventTypeWithObjective = eEventTag.WEEKEND.ToString(); break;
                        case eRankObjectiveType.EnterFinal: eventTypeWithObjective = eEventTag.MONTHLY.ToString(); break;
                        // Through the Contains test below, this matches any icon tag containing
                        // QUICKFIRE.
                        case eRankObjectiveType.EnterQuickfire: eventTypeWithObjective = "QUICKFIRE"; break;
                        case eRankObjectiveType.AchieveEventGoal: eventTypeWithObjective = ((AchieveGoalsInTaggedEventsObjective)objectiveData).Tag; break;
                        case eRankObjectiveType.PositionInEvent: eventTypeWithObjective = ((RankPositionInEventObjective)objectiveData).Tag; break;
                    }

                    // If we didn't get an eTag it might be due to there being a card that stretches that doesn't correspond to any icons
                    if (eventTypeWithObjective != null)
                    {
                        foreach (EventIcon eventIcon in EventIcons)
                        {
                            // Current events only; and partial tag matching allows for monthly classes to pick up on monthly icon
                            bool isActive = eventIcon.EventActive();
                            bool matchesTypeWithObjective = eventIcon.EventTag.ToString().Contains(eventTypeWithObjective);
                            
                            if (isActive == true && matchesTypeWithObjective == true)
                            {
                                PulseIcon = eventIcon;
                                objectiveText = objectiveData.LocalisedText;
                                break;
                            }
                        }
                    }
                }

                // Break out of loop if we found a suitable icon
                if (PulseIcon != null)
                {
                    break;
                }
            }

            // If we still haven't found an icon, try to find the first enabled event in order of rough importance before defaulting to MP
            if (PulseIcon == null)
            {
                // The fallback order is the FTUE icon, an eligible monthly, an eligible weekly,
                // then multiplayer. PulseIcon can still stay null.
                if (ftueIcon != null)
                {
                    PulseIcon = ftueIcon;
                }
                else if (monthlyIcon != null && monthlyIcon.EligibleForEvent)
                {
                    PulseIcon = monthlyIcon;
                }
                else if (weeklyIcon != null && weeklyIcon.EligibleForEvent)
                {
                    PulseIcon = weeklyIcon;
                }
                else if (defaultIcon != null)
                {
                    PulseIcon = defaultIcon;
                }
            }
        }

        if (PulseIcon != null)
        {
            PulseIcon.Pulse = true;
        }

        // If no objective found, default to latest objective that is not complete
        if (objectiveText == null)
        {
            // The text falls back to the first incomplete objective even when no icon pulses for
            // it.
            for (int i = 0; i < 3; ++i)
            {
                var objectiveData = RankManager.GetObjectiveData(i);
                if (objectiveData != null && !objectivesComplete[i])
                {
                    objectiveText = objectiveData.LocalisedText;
                    break;
                }
            }
        }
        
        ObjectiveTextBox.SetActive(objectiveText != null);
        if (objectiveText != null)
        {
            ObjectiveText.text = string.Format("{0}: {1}", Language.Get("TEXT_MAP_SCREEN_OBJECTIVE"), objectiveText);
        }
    }

    private IEnumerator DisplayRaceEvents()
    {
        // If we get here with no events, that means we didn't enter any raceDB url request
        // successfully - serious error - the original list should never be empty,
        // because we shouldn't have a fully locked profile. We could show a dialog here,
        // or go back to the campaign but we have no way of getting to our list again! Just log it.
        if (RaceEvents.Count == 0)
        {
            Error("Can't display race events none found, WTF - we should loop until we get them!");
            yield break;
        }

        // Expired tiles go in first, so they fill the first NumExpiredEventFeedRows rows.
        CreateExpiredEventTiles();

        TileLayoutCreator creator = new TileLayoutCreator(RaceEvents, ServerClock.ServerUnixTime);

        // Prevent the layout creator from making too many rows because we've created the correct rows to fill the
        // expired event space when we made the expired events.
        DisableAutoNewRow = true;
        // From here each layout row maps to one feed row. CreateEventTiles opens rows itself, and
        // AddTile no longer splits them for the rest of the screen's life.
        CreateEventTiles(creator.GetLayout());
    }

    private void DoTestdroidStuff()
    {
        if (Testdroid.Enabled == false) return;

        if (Testdroid.Mode != TestdroidMode.Normal)
        {
            AutoSelectTile("Newcomer League"); // so it's predictable whatever testdroid name is
        }
        else
        {
            AutoSelectTile("Testdroid");
        }
    }

    private void AutoSelectTile(string prefix)
    {
        foreach (var tile in EventFeedTiles)
        {
            var eventTile = tile as EventTile;
            if (eventTile == null) continue;

            var raceEvent = eventTile.Event;
            {
                // Expired events are excluded by reference, and only the first matching tile is
                // selected.
                if (raceEvent.EventName.StartsWith(prefix) && RaceEventManager.ExpiredRaceEvents.All(x => x != raceEvent))
                {
                    Testdroid.Info("Auto-selecting event {0}", raceEvent.EventName.Quote());

                    eventTile.SelectEvent();

                    return;
                }
            }
        }

        Testdroid.Warn("No event found starting with {0}", prefix.Quote());
    }

    /// <summary>
    /// Sorts expired events by EndDate ascending, so the oldest gets the first tile, and sizes the
    /// expired section. Without EventFeedEnabled nothing is sorted and NumExpiredEventFeedRows
    /// stays 0, so every row is sized as an event row.
    /// </summary>
    private void SortExpiredEventsAndFeedRows()
    {
        // The FTUE screen filters out expired events that will never be seen that the service returns providing them.
        if (!ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedEnabled))
            return;

        // Sort the expired events first
        RaceEventManager.ExpiredRaceEvents.Sort((a, b) => { return a.EndDate.CompareTo(b.EndDate); });

        // This is ceiling division by three, one row per three expired tiles: 0 events give 0
        // rows, 3 give 1, 7 give 3. It must be set before the first NewEventFeedRow call, because
        // row capacity depends on it.
        NumExpiredEventFeedRows = (RaceEventManager.ExpiredRaceEvents.Count + 2) / 3;
    }

    private void CreateExpiredEventTiles()
    {
        // The FTUE screen filters out expired events that will never be seen that the service returns providing them.
        if (!ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedEnabled))
            return;

        // Create a tile for each expired event, in the sorted order.
        for (int i = 0; i < RaceEventManager.ExpiredRaceEvents.Count; ++i)
        {
            // Create a tile for this expired race event
            var raceEvent = RaceEventManager.ExpiredRaceEvents[i];

            // The last expired tile fills out its row, so the first layout row always opens a
            // fresh one.
            bool takeRestOfRow = (i == RaceEventManager.ExpiredRaceEvents.Count - 1);
            var expiredTile = AddTile<EventTile>(EventTilePrefab, takeRestOfRow);

            expiredTile.Initialise(raceEvent, true);

            // Update the number we've "used" so it's clear if we need a new row or not.
            ExpiredEventsPlaced++;
        }
    }

    /// <summary>
    /// The rating is cached on the profile. It is recomputed only when no positive rating is
    /// stored, or when the next ladder track, the car's upgrade status or its variant differs from
    /// the cached ones. With every round done the rating is 0 and nothing is cached.
    /// </summary>
    private IEnumerator GetLadderSessionRating(LadderRaceEvent ladderEvent)
    {
        PlayerProfile profile = ProfileManager.PlayerProfile;
        Car playerCar = ProfileManager.PlayerProfile.GetActiveCar();
        if ((profile.LastLadderTrackRating <= 0) ||
            (profile.LastLadderTrackName != ladderEvent.GetNextOrFinalLadderRace().TrackName) ||
            (profile.LastLadderUpgradeStatus != playerCar.CarInstance.Status.CarUpgradeStatus) ||
            (profile.LastLadderVariantID != playerCar.CarInstance.Item.CarVariantID))
        {
            // Avoid 2nd login: Check if we've already completed all rounds at ladder event
            if (ladderEvent.GetNextLadderRace() == null)
            {
                // If all rounds are completed, rating is 0 (horizontal sad face)
                LadderSessionRating = 0;
            }
            else
            {
                // Must save current event first because we're temporarily overriding it here
                RaceEventBase previousEvent = RaceEventManager.CurrentRaceEventBase;

                RaceEventManager.SetCurrentRaceEvent(ladderEvent);

                // Need to load a car in order to get the AI's edge rating
                bool instantiateCarGlows = false;
                GameObject carGameObject = null;
                yield return CoroutineHelper.StartCoroutine(CarLoader.LoadCoroutine(CarLoader.eSlot.Player, playerCar.CarInstance.Item.CarVariantID,
                    instantiateCarGlows, delegate(GameObject carGameObject_)
                    {
                        carGameObject = carGameObject_;
                    }));

                if (carGameObject != null)
                {
                    // Have to peek at our next ladder race in order to get an accurate assessment of the current car and upgrades
                    var coroutine = SimpleSingleton<SessionManager>.Instance.UpdateSession(null);
                    if (coroutine != null)
                    {
                        yield return CoroutineHelper.StartCoroutine(coroutine);
                    }

                    LadderSessionRating = SimpleSingleton<SessionManager>.Instance.EdgePerfectRating;
                }

                // The player slot car is deleted whether or not loading produced an object.
                CarLoader.DeleteCar(CarLoader.eSlot.Player);

                // Store persistently
                profile.LastLadderTrackRating = LadderSessionRating;
                profile.LastLadderTrackName = ladderEvent.GetNextOrFinalLadderRace().TrackName;
                profile.LastLadderUpgradeStatus = playerCar.CarInstance.Status.CarUpgradeStatus.Copy();
                profile.LastLadderVariantID = playerCar.CarInstance.Item.CarVariantID;

                // Restore current event (subtle!)
                RaceEventManager.SetCurrentRaceEvent(previousEvent);
            }
        }
        else
        {
            LadderSessionRating = profile.LastLadderTrackRating;
        }
    }

    /// <summary>
    /// Builds a new list that keeps input order. VisibleIfIneligible and debug events are kept
    /// without an eligibility check.
    /// </summary>
    private List<RaceEvent> RemoveEventsIfIneligible(List<RaceEvent> raceEvents)
    {
        List<RaceEvent> eligibleEvents = new List<RaceEvent>();
        
        int numEvents = raceEvents.Count;
        for (int i = 0; i < numEvents; ++i)
        {
            RaceEvent re = raceEvents[i];

            if (re.VisibleIfIneligible || re.DebugEvent)
            {
                Info("[{0}/{1}] {2}: always visible, even if ineligible or debug - {3} event", i + 1, numEvents, re.EventName, "keeping".LogRichText(Color.green));
                eligibleEvents.Add(re);
            }
            else if (re.IsPlayerEligibleInAnyOwnedCar())
            {
                Info("[{0}/{1}] {2}: player is eligible - {3} event", i + 1, numEvents, re.EventName, "keeping".LogRichText(Color.green));
                eligibleEvents.Add(re);
            }
            else
            {
                Info("[{0}/{1}] {2}: player isn't eligible - {3} event", i + 1, numEvents, re.EventName, "removing".LogRichText(Color.red));
            }
        }
        Info("Returning {0}", eligibleEvents.Count.Item("eligible event"));
        return eligibleEvents;
    }

    private static CarPerformanceParams.CarClass RestrictionCarClass(RaceEvent raceEvent)
    {
        // (CarClass)(-1) is returned when the event has no class restriction.
        CarPerformanceParams.CarClass carClass = (CarPerformanceParams.CarClass)(-1);
        foreach (var restriction in raceEvent.Restrictions)
        {
            if (restriction.Type == RaceEvent.Restriction.eType.Class)
            {
                CarPerformanceParams.CarClass testCarClass = EnumUtils.Parse<CarPerformanceParams.CarClass>(restriction.Condition1);
                carClass = EnumUtils.Max(testCarClass, carClass);
            }
        }
        return carClass;
    }

    private void CreateEventTiles(TileLayout layout)
    {
        bool ftueEventFeed = ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedExplained) == false;

        // Each row of the layout array is a row of the event feed - we just store elements as layout states
        int rows = layout.Count;
        for (int row = 0; row < rows; ++row)
        {
            // If an expired event has been created it will need a new row
            if (ElementsOnRow > 0)
            {
                // A row holding anything, expired tiles or a previous layout row, is closed. An
                // empty row is reused, so a layout row with only debug events takes no space.
                NewEventFeedRow();
            }

            TileLayout.Element[] elements = layout[row];
            int elementsOnThisRow = elements.Length;
            for (int index = 0; index < elementsOnThisRow; ++index)
            {
                BaseTile tile = null;
                TileLayout.Element element = elements[index];
                
                if ((element.Type == TileLayout.ElementType.Event) && (element.RaceEvent.DebugEvent))
                {
                    // Debug events are not given tiles
                    continue;
                }
                
                switch (element.Type)
                {
                    case TileLayout.ElementType.Event:
                        {
                            var raceEvent = element.RaceEvent;
                            bool showImage = (raceEvent.DebugEvent == false); // don't have images for the debug events
                            tile = AddEventTile(raceEvent, false, showImage);
                            var eventTile = (EventTile)tile;

                            // In FTUE mode only the Newcomer League tile stays usable and is put
                            // in its attract state. Shop tiles are disabled too.
                            if (ftueEventFeed)
                            {
                                if (raceEvent.EventName.Contains("Newcomer League"))
                                {
                                    // Parade the event that the FTUE points towards
                                    eventTile.SetAttractState(true);
                                }
                                else
                                {
                                    // In FTUE mode all other events are simply locked entirely
                                    eventTile.Interactable = false;
                                }
                            }
                        }
                        break;

                    case TileLayout.ElementType.Shop:
                        tile = AddTile<ShopTile>(ShopTilePrefab);
                        tile.Interactable = !ftueEventFeed;
                        break;

                    case TileLayout.ElementType.Divider:
                        // Dividers leave tile null, so they skip the width step below.
                        AddDivider().Init(element.DividerIcon, element.TextId);
                        break;

                    case TileLayout.ElementType.Link:
                        {
                            var linkTile = AddTile<LinkTile>(LinkTilePrefab);
                            linkTile.Initialise(element.LinkDefinition);
                            tile = linkTile;
                        }
                        break;

                    case TileLayout.ElementType.Helpshift:
                        tile = AddTile<HelpShiftTile>(BugReportPrefab);
                        break;

                    default:
                        Warn("Adding placeholder tile in position {0} on line {1}", index, row);
                        tile = AddTile<PlaceholderTile>(PlaceholderPrefab);
                        tile.Interactable = false;
                        break;
                }

                // If this isn't the only tile on the row, alter the tile scaling
                if (elementsOnThisRow != 1 && tile != null)
                {
                    // A lone tile keeps its prefab width. On shared rows the layout width becomes
                    // a flexible weight, so widths 2 and 1 give the first tile two thirds of the
                    // spare width.
                    tile.GetComponent<LayoutElement>().flexibleWidth = (int)element.Width;
                }
            }
        }
    }

    private EventTile AddEventTile(RaceEvent raceEvent, bool takeRestOfRow = false, bool showImage = true)
    {
        EventTile tile = AddTile<EventTile>(EventTilePrefab, takeRestOfRow);
        tile.Initialise(raceEvent, showImage, false);
        return tile;
    }

    private TTile AddTile<TTile>(GameObject prefab, bool takeRestOfRow = false, bool takesEntireRow = false) where TTile : BaseTile
    {
        // A tile taking the entire row also closes the row behind itself.
        takeRestOfRow |= takesEntireRow;

        // While DisableAutoNewRow is set, the caller decides on rows. Otherwise a new row opens
        // when this one is at capacity, or when a whole-row tile would share a non-empty row.
        if (!DisableAutoNewRow)
        {
            // Tile doesn't fit the row, afraid... prepare new one
            if ((ElementsOnRow >= MaxElementsOnCurrentRow) || (takesEntireRow && (ElementsOnRow != 0)))
            {
                NewEventFeedRow();
            }
        }
        
        GameObject tileObject = Instantiate(prefab);
        tileObject.transform.SetParent(CurrentEventFeedRow.transform, false);

        TTile tile = tileObject.GetComponent<TTile>();
        EventFeedTiles.Add(tile);

        if (takeRestOfRow)
        {
            // Marking the row full makes the next tile start a new row.
            ElementsOnRow = MaxElementsOnCurrentRow;
        }
        else
        {
            ElementsOnRow += 1;
        }

        return tile;
    }

    private EventDivider AddDivider()
    {
        GameObject dividerObject = Instantiate(DividerPrefab);
        dividerObject.transform.SetParent(CurrentEventFeedRow.transform, false);
        // A divider counts toward the row's fill but is never added to EventFeedTiles, so number
        // keys never land on it.
        ElementsOnRow += 1;
        return dividerObject.GetComponent<EventDivider>();
    }

    private void NewEventFeedRow()
    {
        // Add a new row and all it's elements with default attributes
        CurrentEventFeedRow = Instantiate(EventFeedRowTemplate);
        CurrentEventFeedRow.transform.SetParent(EventScrollerContent, false);
        CurrentEventFeedRow.SetActive(true);

        CurrentEventFeedRowNumber++;

        // Collect and fade the rows when it's time to
        Fader fader = CurrentEventFeedRow.GetComponent<Fader>();
        // Rows start fully transparent and are faded up by StartupCoroutine through RowFaders.
        fader.SetAlpha(0);
        RowFaders.Add(fader);

        // All expired event rows have three events in, except the final expired event row which might only
        // have one or two if there are not 18, 15, or 12 cards.
        if (CurrentEventFeedRowNumber <= NumExpiredEventFeedRows)
        {
            if (CurrentEventFeedRowNumber <= NumExpiredEventFeedRows - 2)
            {
                MaxElementsOnCurrentRow = 3;
            }
            else if (CurrentEventFeedRowNumber == NumExpiredEventFeedRows - 1)
            {
                // On the second-to-last expired row, four tiles left would split 3 + 1, so this
                // row takes 2 and the final row takes the other 2. With 7 expired events the rows
                // hold 3, 2, 2; with 5 they hold 3, 2; with 6 they hold 3, 3.
                MaxElementsOnCurrentRow = ((ExpiredEventsLeftToPlace == 4) ? 2 : 3);
            }
            else
            {
                // The last expired row holds exactly the tiles still to place. ExpiredEventsPlaced
                // is incremented after AddTile returns, so the count still includes the tile that
                // opened this row.
                MaxElementsOnCurrentRow = ExpiredEventsLeftToPlace;
            }
        }
        else // Handle the event rows.
        {
            // Rows after the expired section get capacities 2, 2, 3, 2, 3 and so on, for section
            // rows 1 to 5. AddTile only uses this while DisableAutoNewRow is false.
            int rowsPlacedinThisSection = CurrentEventFeedRowNumber - NumExpiredEventFeedRows;
            if (rowsPlacedinThisSection == 1)
            {
                MaxElementsOnCurrentRow = 2;
            }
            else if (rowsPlacedinThisSection % 2 == 0)
            {
                MaxElementsOnCurrentRow = 2;
            }
            else
            {
                MaxElementsOnCurrentRow = 3;
            }
        }

        // The fresh row counts as empty. AddTile and CreateEventTiles both test ElementsOnRow to
        // decide on a new row.
        ElementsOnRow = 0;
    }

    private void HideEventList(bool hide)
    {
        if (hide == true)
        {
            Blanker.SetAlpha(1.0f);
        }
        else
        {
            Blanker.StartFadeWithCoroutineHelper(0f, 0.2f);
        }
    }

    public override bool OnAndroidBackButtonPressed()
    {
        // Back closes an open map popup through its cancel button, otherwise asks to quit. It
        // always returns true.
        EventTile eventTile = GetOpenPopup();
        if (eventTile == null)
        {
            QuitUtilities.ShowPopup();
        }
        else
        {
            eventTile.CancelButton.onClick.Invoke();
        }
        return true;
    }
    private void Info(string format, params object[] args)
    {
    }

    private void Warn(string format, params object[] args)
    {
        Debug.LogWarning(LogTopic, format, args);
    }

    private void Error(string format, params object[] args)
    {
        Debug.LogError(LogTopic, format, args);
    }

    [DebugPanelManualGUI]
    private static void RenderDebugPanel()
    {
        CanShowUpsellDialog = GUILayout.Toggle(CanShowUpsellDialog, "Can Show Upsell Dialog");

        {
            // The stored setting is pushed into GameSparksSettings on every draw. Only a toggle
            // made by hand is written back.
            bool oldIncludeDebugEvents = Settings.GetBool("IncludeDebugEvents", false);
            GameSparksSettings.IncludeDebugEvents = oldIncludeDebugEvents;
            bool newIncludeDebugEvents = GameSparksSettings.IncludeDebugEvents = GUILayout.Toggle(GameSparksSettings.IncludeDebugEvents, "Include Debug Events");

            if (oldIncludeDebugEvents != newIncludeDebugEvents)
            {
                Settings.SetBool("IncludeDebugEvents", GameSparksSettings.IncludeDebugEvents);
            }
        }

        {
            bool isActive = ScreenManager.ScreensOnStack<EventFeedScreen>().Count > 0;
            using (new GuiEnable(isActive))
            {
                if (GUILayout.Button("Refresh Event Feed"))
                {
                    CoroutineHelper.StartCoroutine(RemoveAndReAddEventFeedScreen());
                }
            }
        }

        {
            EventFeedScreen eventFeed = ScreenManager.FindScreen<EventFeedScreen>();
            if (eventFeed != null)
            {
                bool isShowingEventFeed = eventFeed.MapScrollRect.gameObject.activeSelf;
                // The button is labelled with the view it switches to.
                if (GUILayout.Button(isShowingEventFeed ? "Show Event Feed" : "Show Map"))
                {
                    eventFeed.MapScrollRect.gameObject.SetActive(!isShowingEventFeed);
                    eventFeed.MapIconPopupParent.gameObject.SetActive(!isShowingEventFeed);
                    eventFeed.EventScroller.gameObject.SetActive(isShowingEventFeed);
                    eventFeed.ScrollBar.gameObject.SetActive(isShowingEventFeed);
                }
            }
        }

        EventIcon.ForceActive = GUILayout.Toggle(EventIcon.ForceActive, "Force Map Icons Active");
        EventIcon.ForceInactive = GUILayout.Toggle(EventIcon.ForceInactive, "Force Map Icons Inactive");
    }

    private static IEnumerator RemoveAndReAddEventFeedScreen()
    {
        // The Refresh button is enabled only while a screen is on the stack, so index 0 exists.
        EventFeedScreen instance = ScreenManager.ScreensOnStack<EventFeedScreen>()[0];

        // The forced update makes the new screen query fresh events. One frame passes between
        // removing and re-adding.
        RaceEventManager.ForceNextUpdate();

        ScreenManager.RemoveScreen(instance, true);
        yield return null;
        ScreenManager.NewScreen<EventFeedScreen>();
    }

    protected override void Update()
    {
        base.Update();

        UpdateGachaKeys();

        SetSensitivityOnce();
    }

    // This is to set the scroll-wheel value to something that will actually
    // work based on the visible size of the screen (zoom)
    private void SetSensitivityOnce()
    {
        if (!SensitivitySet)
        {
            // The flag is set before the lookup, so the ×16 boost is applied once even if no
            // ScrollRect is found. Applying it every frame would compound it. Only the first
            // active ScrollRect in the children is changed.
            SensitivitySet = true;
            var scrollRect = GetComponentInChildren<ScrollRect>();
            if (scrollRect != null)
            {
                scrollRect.scrollSensitivity *= 16f;
            }
        }
    } 

    private void UpdateGachaKeys()
    {
        // until loaded and shown the map and everything
        if (!EventFeedVisible)
        {
            return;
        }

        PlayerProfile profile = ProfileManager.PlayerProfile;
        
        bool hasCars = (profile.OwnedCars.Count > 0);

        GachaButton.gameObject.SetActive(hasCars);

        if (hasCars)
        {
            // The badge shows the total of all three key tiers.
            int numKeys = profile.BronzeKeys + profile.SilverKeys + profile.GoldKeys;
            GachaButton.SetNotificationCount(numKeys);

            bool eventFeedEnabled = profile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedEnabled);

            GachaTimerRibbon.SetActive(eventFeedEnabled);

            if (eventFeedEnabled)
            {
                if (profile.HourlyBonusAvailable)
                {
                    GatchaCountdown.text = GachaReadyText;

                    // somewhat hackery prevention..
                    if (ScreenManager.TopScreen != this)
                    {
                        return;
                    }
                    // allowBankBoxDialog present to prevent showing under Selector screens, but 
                    // settable by other paths to clear it when it's inappropriate 
                    if (!AllowBankBoxDialog)
                    {
                        return;
                    }

                    // The bonus request is made at most once per screen instance. The top-screen
                    // and AllowBankBoxDialog checks come first, so a blocked frame doesn't use up
                    // that one try.
                    if (!AwardedHourlyBonus)
                    {
                        AwardedHourlyBonus = true;

                        BankBoxManager.CheckForHourlyBonus(delegate (int bronzeKeys, int silverKeys, int goldKeys)
                        {
                            // A reply arriving after the screen is destroyed compares equal to
                            // null and does nothing.
                            if (this != null)
                            {
                                int num = bronzeKeys + silverKeys + goldKeys;
                                if (num > 0)
                                {
                                    ShowDialogBox("HourlyBonus");
                                }
                            }
                        });
                    }
                }
                else
                {
                    int serverTime = ServerClock.ServerUnixTime;
                    int delta = serverTime - profile.LastHourlyBonus;
                    // This is the time left until the next hourly bonus, clamped at zero. A bonus
                    // taken 1000 s ago leaves 2600 s, shown as 43:20.
                    int seconds = Mathf.Max((60 * 60) - delta, 0);
                    TimeSpan nextRefresh = new TimeSpan(0, 0, seconds);

                    GatchaCountdown.text = string.Format(GachaCountdownFormat, string.Format("{0:00}:{1:00}", nextRefresh.Minutes, nextRefresh.Seconds));
                }
            }
        }
    }

    private void ShowPurchaseUpsellCarDialog(CarDealerCalendarEntry calendarEntry, RaceEvent raceEvent, UnityAction cancelAction = null)
    {
        EventFeedScreen.CanShowUpsellDialog = false;

        string rarityString = Language.Get("TEXT_RARITY_" + calendarEntry.Variant.Rarity.ToUpper());
        
        string eventTag = raceEvent.LocalisedTextTag;
        
        if ((raceEvent.Tag == eEventTag.WEEKEND.ToString()) || (raceEvent.Tag == eEventTag.MONTHLY.ToString()))
        {
            // Weekend and monthly events use a generic type-name key instead of the event's own
            // text tag.
            eventTag = "TEXT_EVENT_TYPE_" + raceEvent.Tag.ToString();
        }
        
        string localisedEventTag = Language.Get(eventTag);

        var settings = new DialogBoxSettings { DisableAutoTranslate = true };

        settings.OptionToTriggerOnBackButton = 0;
        settings.PrefabName = "DialogBox_PurchaseUpsellCar";

        settings.AddButton("TEXT_NO_THANKS", () =>
        {
            AllowBankBoxDialog = true;
            if (cancelAction != null)
            {
                cancelAction();
            }
        }, true);
        settings.AddButton("TEXT_BUY", calendarEntry.Variant.Value.Hard, Currency.eType.Gold, () =>
        {
            if (ProfileManager.Balance(true) < calendarEntry.Variant.Value.Hard)
            {
                ShowInsufficientFundsPopup(true, null);
            }
            else
            {
                AllowBankBoxDialog = true;

                PurchaseOfferCar(calendarEntry.Variant.CarVariantID,
                    calendarEntry.Variant.BaseClass(),
                    calendarEntry.Variant.Value.Hard,
                    raceEvent);
            }
        }, true);

        settings.Title = Language.Format("TEXT_UPSELL_DIALOG_ENTER", localisedEventTag.ToUpper());
        settings.Text = Language.Format(
            "TEXT_UPSELL_DIALOG_BUY_AND_ENTER",
            rarityString,
            Language.Get(calendarEntry.Variant.ModelData.ShortName).ToUpper(),
            localisedEventTag);

        // Bank box dialogs stay blocked while the upsell is up. No Thanks sets the flag back, and
        // so does Buy with enough gold.
        AllowBankBoxDialog = false;
        DialogBoxPurchaseUpsellCar.RequestSnapshot(calendarEntry.Variant.CarVariantID, delegate(bool success, Texture2D snapshot)
        {
            // The snapshot may arrive after the screen is removed. Unity's overloaded == makes a
            // destroyed screen equal null, so nothing is shown then.
            if (this == null)
            {
                return;
            }

            if (!success)
            {
                // A failed snapshot still shows the dialog, only without the car image.
                snapshot = null;
            }

            var dialog = UIScreen.ShowDialogBox<DialogBoxPurchaseUpsellCar>(settings);
            Car.Rarity rarity;
            EnumUtils.TryParse(calendarEntry.Variant.Rarity, out rarity);
            dialog.SetDetails(snapshot, rarity);

            AnalyticsManager.OnUpsellBuyStart(calendarEntry.Variant.CarVariantID,
                calendarEntry.Variant.BaseClass(),
                calendarEntry.Variant.Value.Hard);
        });
    }

    private void PurchaseOfferCar(string carVariant, string carClass, int expectedPrice, RaceEvent raceEvent)
    {
        GenericStatus status = new GenericStatus();
        CoroutineHelper.StartCoroutine(PurchaseOfferCarCoroutine(status, carVariant, carClass, expectedPrice, raceEvent));
    }

    private IEnumerator PurchaseOfferCarCoroutine(GenericStatus status, string carVariant, string carClass, int expectedPrice, RaceEvent raceEvent)
    {
        // This starts as Fail, so every early exit below reports failure to the caller.
        status.Set(eGenericStatus.Fail);

        LogEventResponse response = null;

        string eventKey = "OfferCarPurchase";

        yield return new LogEventRequest()
            .SetEventKey(eventKey)
            .SetEventAttribute("carVariant", carVariant)
            .SetEventAttribute("expectedPrice", expectedPrice)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.OfferCar_Purchase)
                .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.OfferCar_Purchase)
            .AwaitResponse(Topic.Events, ResponseFlags.ShowOverlay, delegate(LogEventResponse response_)
            {
                response = response_;
            });

        if (response.HasErrors)
        {
            yield break;
        }

        if (response.ScriptData == null)
        {
            yield break;
        }

        // Success - we got a ScriptData response back
        status.Set(eGenericStatus.Success);

        GSData scriptData = response.ScriptData;

        int? newPrice = scriptData.GetInt("newPrice");
        // No newPrice means the purchase went through. Balances, slots, cars and achievements are
        // refreshed from the reply before entering the event, and the hub is shown only if
        // entering succeeds.
        if (newPrice == null)
        {
            CurrencyManager.UpdateBalances(scriptData);
            ProfileManager.UpdateCarSlots(scriptData);
            ProfileManager.UpdateOwnedCar(scriptData);
            ProfileManager.UpdateAchievements(scriptData);
            ProfileManager.UpdateCarActiveIndex(scriptData);

            AnalyticsManager.OnUpsellBuyComplete(carVariant, carClass, expectedPrice);

            RaceEventManager.EnterEvent(raceEvent, () =>
            {
                GoToHubScreen();
                CrashlyticsPlayerData.SetEvent(raceEvent.EventName);
            }, () =>
            {
                Debug.LogError(Topic.Events, "Could not switch to the {0} event. Note: we won't go to the hub!", raceEvent.EventName);
            });
        }
        else
        {
            // The server quoted a different price. If the player accepts, the request is repeated
            // with that price as the expected one, and again for each new quote.
            yield return NewPriceFromServerDialog.ShowCoroutine(status, gameObject, expectedPrice, newPrice.Value, true);

            if (status.Success)
            {
                yield return PurchaseOfferCarCoroutine(status, carVariant, carClass, newPrice.Value, raceEvent);
            }
        }
    }

    public void UI_Helpshift()
    {
        HutchSingleton<HutchSupport>.Get.ShowFAQ();
    }

    public void UI_Facebook()
    {
        Application.OpenURL("https://social.example/racing-game");
    }

    public void UI_Dealer()
    {
        ScreenManager.NewScreen<DealerScreen>();
    }

    public void UI_Gold()
    {
        ScreenManager.NewScreen<IAPScreen>();
    }

    public void UI_Gacha()
    {
        ScreenManager.NewScreen<VaultScreen>();
    }

    public void UI_HutchTV()
    {
        AnalyticsManager.OnZalnoviaTV("map");
        Application.OpenURL("https://video.example/channel/racing-game");
    }

    public void UI_Teams()
    {
        AnalyticsManager.OnTeamsClickOnMapIcon();
        TeamManager.MaybeShowScreen();
    }
}
