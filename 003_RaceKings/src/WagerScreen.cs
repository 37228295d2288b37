/*
 * Shows a row of wager tiles, one per allowed stake for the current race event, and turns the
 * player's chosen stake into a matchmade race. Start builds the stake list and tiles, then a
 * coroutine scrolls to a default tile, while tile clicks, number keys, Enter and the free-bet
 * watch-to-earn ad callbacks all funnel into StartRaceCoroutine. That coroutine holds ScreenLocked
 * for its whole run, checks funds and the fallback-bet ad offer, fades the screen out, and opens
 * the matchmaking screen. It then fills the shared static RaceInfo for a human or AI opponent and
 * hands off to the static GoRace coroutine. Failed or cancelled matchmaking tears the race down
 * and refunds any reserved free bet.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class WagerScreen : UIScreen
{
    /// <summary>
    /// Topic used by Warn and Error so all of this screen's log output is grouped under betting.
    /// </summary>
    private const Topic LogTopic = Topic.Betting;

    [SerializeField] private GameObject WagerTilePrefab = null;
    [SerializeField] private GameObject WagerFTUEPrefab = null;
    [SerializeField] private Transform BetChoicesContentList = null;
    [SerializeField] private ScrollRect ScrollRect = null;
    /// <summary>
    /// Seconds the initial auto-scroll takes to ease from the start of the list to the default
    /// tile.
    /// </summary>
    [SerializeField] private float AutoScrollDuration = 1f;

    /// <summary>
    /// Static so other code can request a rebuild; the next Focused(true) consumes it, and
    /// OnDestroy clears it so a stale request cannot reach a new instance.
    /// </summary>
    public static bool ResetOnFocus;
    /// <summary>
    /// Parallel to StakeOptions: tile i is built from StakeOptions[i], and
    /// ScrollToFirstRestrictedBet indexes both lists with the same index.
    /// </summary>
    private List<WagerTile> WagerTiles;
    /// <summary>
    /// Single 25 stake used only when the event defines no BetStakes; PopulateStakeOptions clears
    /// it otherwise.
    /// </summary>
    private List<int> StakeOptions = new List<int> { 25 };

    private StoreManager.StoreItem m_fallbackBetVideoItem;
    /// <summary>
    /// Set when the rewarded ad grants the fallback free bet, and cleared only once that bet is
    /// reserved, so OnWTEAdClosed knows a reward is waiting.
    /// </summary>
    private bool m_fallbackBetRewardPendingUse = false;
    /// <summary>
    /// Scales the fallback bet into the cash threshold below which the watch-to-earn offer appears;
    /// 1 unless the A/B attribute read in Start overrides it.
    /// </summary>
    private float m_fallbackWTECashMultiplier = 1f;

    /// <summary>
    /// True while StartRaceCoroutine runs; WagerSelected ignores clicks while it is set, so one
    /// selection cannot start two races.
    /// </summary>
    private bool ScreenLocked = false;
    /// <summary>
    /// Guards against repeated back presses and tells OnLevelWasLoaded that the garage load came
    /// from this screen.
    /// </summary>
    private bool LeavingWagerScreen = false;
    /// <summary>
    /// Tile that Enter activates; null until ScrollToFirstRestrictedBet has chosen it, so Enter
    /// does nothing during the first frames.
    /// </summary>
    private WagerTile DefaultTile = null;

    [DebugEdit]
    private static bool ForceSpecificBet = false;

    [DebugEdit]
    private static int ForcedBet = 0;

    protected override void Start()
    {
        base.Start();

        if (RaceEventManager.CurrentLadderRaceEvent != null)
        {
            // Ladder races skip stake selection entirely: stake 0 bypasses the ad offer, the funds
            // check and the purchase sound, and because WagerTiles is never created on this path,
            // StartRaceCoroutine skips the transition-out animation.
            StartCoroutine(StartRaceCoroutine(stake: 0, canOfferWTE: false));
            return;
        }
        bool enabled = ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedEnabled);
        // The back button is only usable once the event feed onboarding flag is set.
        NavbarManager.Navbar.SetBackButtonEnabled(enabled);

        WagerTiles = new List<WagerTile>();
        if (RaceEventManager.CurrentRaceEvent.BetStakes.Count > 0)
        {
            // With no BetStakes the default single-stake list is kept.
            PopulateStakeOptions(RaceEventManager.CurrentRaceEvent);
        }
        AddWagerTiles();

        // video adverts
        m_fallbackBetVideoItem = StoreManager.Get.FindStoreItem("Betting", "FallbackBet_W2E");
        // The ad hooks are only registered when the fallback-bet store item exists; OnDestroy
        // unsubscribes in either case.
        if (m_fallbackBetVideoItem != null)
        {
            AdsManager.Get.CacheAd(m_fallbackBetVideoItem.m_adZone);
            SelreMex.IncentivePerformed += OnIncentivePerformed;
            SelreMex.AdClosed += OnWTEAdClosed;
        }
        // The current value is passed as the default, so the multiplier stays 1 when no test
        // attribute is provided.
        m_fallbackWTECashMultiplier = HutchAnalytics.GetABTestAttributeFloat("FallbackMultiplier", m_fallbackWTECashMultiplier, HutchAnalytics.EAnalyticsProvider.k_eNone);

        // Normally on init we would do these calculations, but we need to wait until Unity does its layout and sets scrollRect.content.rect.width to the correct value
        StartCoroutine(ScrollToFirstRestrictedBet());

        //testing
        Testdroid.DeferredAction(1.0f, () => 
        {
            StartCoroutine(StartRaceCoroutine(25, false));
        }); 
    }

    public override void Focused(bool nowFocused)
    {
        base.Focused(nowFocused);
        // The hub camera is disabled while this screen has focus and enabled again when it loses
        // focus.
        HubCamera.EnableCamera(!nowFocused);

        if (nowFocused && ResetOnFocus)
        {
            ResetOnFocus = false;

            Warn("Resetting wager screen ...");
            // Tiles are destroyed and the list rebuilt from the current StakeOptions; StakeOptions
            // itself is not repopulated here.
            foreach (WagerTile temp in WagerTiles)
            {
                Destroy(temp.gameObject);
            }
            WagerTiles.Clear();
            AddWagerTiles();
        }
    }

    protected override void HandleKeyPresses()
    {
        base.HandleKeyPresses();

        // Hit enter to select the middle bet
        if (DefaultTile != null)
        {
            // Enter goes to DefaultTile, so it picks the tile the auto-scroll settled on rather
            // than a fixed position.
            DefaultTile.ClickOnKey(KeyCode.Return);
        }

        KeyCode key = KeyCode.Alpha1;
        WagerTile wagerTile;
        // Keys 1 to 9 map to tiles in list order, so the sixth tile answers to 6; the loop stops
        // at the first non-interactable tile, so later tiles get no key even if they are
        // interactable.
        foreach (WagerTile tile in WagerTiles)
        {
            wagerTile = tile;

            // break - button is not interactable
            if (!(wagerTile.interactable))
            {
                break;
            }

            wagerTile.ClickOnKey(key);

            // bail out of this loop if we've hit 9 (no more tiles shown with greater value)
            if (key == KeyCode.Alpha9)
            {
                break;
            }

            // Steps the key code to the next enum value, which for Alpha1 to Alpha8 is the next
            // digit key.
            key = EnumUtils.NextValue(key);
        }
    }

    IEnumerator ScrollToFirstRestrictedBet()
    {
        // wait two frames so that the content list can finish laying itself out
        yield return null;
        // The first wait alone is not enough; the content rect width is read below and must
        // reflect the final layout.
        yield return null;

        CarInventoryInstance carInstance = ProfileManager.PlayerProfile.GetActiveCar().CarInstance;
        string carClass = CarPerformanceParams.VisibleClass(carInstance);
        int totalBets = StakeOptions.Count;
        long currentCash = ProfileManager.PlayerProfile.CurrentCash;
        int highestAvailableBetIndex = 0;
        int lowestClassBetIndex = 0;
        // find the highest bet option the player (by rank and car) is allowed to select

        highestAvailableBetIndex = totalBets - 1;
        while (highestAvailableBetIndex >= 0)
        {
            int currentBetAmount = StakeOptions[highestAvailableBetIndex];
            BetRestrictions.Bet currentBet = BetRestrictions.Instance.GetBet(currentBetAmount);

            // Rank gates by index, not amount: rank 3 allows indices 0 to 2. Example with stakes
            // 25, 50, 100, 200, rank 3 and 60 cash: index 3 fails the rank test, index 2 costs 100
            // so it is recorded as the lowest restricted index, and index 1 costs 50 and stops the
            // scan at 1.
            if (currentBet.ClassAllowed(carClass) && ProfileManager.PlayerProfile.Rank.Rank > highestAvailableBetIndex)
            {
                // A newly unlocked bet level is accepted even when unaffordable, so the scroll can
                // show it.
                if (currentBetAmount <= currentCash || WagerTiles[highestAvailableBetIndex].NewBetLevel)
                {
                    // Check for stake that matches level and is affordable/race_lord
                    break;
                }
                else
                {
                    // Track lowest booster class restricted stake until we find playable stake
                    lowestClassBetIndex = highestAvailableBetIndex;
                }
            }

            highestAvailableBetIndex--;
        }
        // Reaching -1 means the loop never broke; the fallback index is 0 when no stake passed the
        // class and rank tests.
        if (highestAvailableBetIndex == -1)
        {
            // No affordable stakes, fall back to lowest restricted bet
            highestAvailableBetIndex = lowestClassBetIndex;
        }
        DefaultTile = WagerTiles[highestAvailableBetIndex];

        // get some measurements
        HorizontalLayoutGroup layout = ScrollRect.content.gameObject.GetComponent<HorizontalLayoutGroup>();
        float contentWidth = ScrollRect.content.rect.width;
        // Tiles are assumed equal width: usable width minus the gaps, divided by count. Example:
        // width 1000, padding 20 each side, spacing 10 and 4 tiles gives (960 - 30) / 4 = 232.5.
        float oneTileWidth = ((contentWidth - layout.padding.left - layout.padding.right) - (layout.spacing * (totalBets - 1))) / totalBets;
        Canvas canvas = ScrollRect.GetComponentInParent<Canvas>();
        // Screen pixels are divided by the canvas scale so the width is in the same units as the
        // content rect.
        float scaledScreenWidth = Screen.width / canvas.scaleFactor;

        // calc the position of the centre of the last unrestricted bet and make that the center of the scroll view (as much as possible)
        float targetScrollPos = layout.padding.left + (oneTileWidth * (highestAvailableBetIndex + 0.5f)) + (layout.spacing * (highestAvailableBetIndex - 1)) - (scaledScreenWidth * 0.5f);
        float maxScrollPos = contentWidth - scaledScreenWidth;
        // Clamped so the view cannot scroll before the first tile or past the last.
        targetScrollPos = Mathf.Clamp(targetScrollPos, 0f, maxScrollPos);

        // smoothly scroll to that position
        float t = 0f;
        while (t < AutoScrollDuration)
        {
            t += Time.deltaTime;
            // Clamping t makes the last frame land exactly at t / duration = 1, the full scroll
            // distance.
            t = Mathf.Min(t, AutoScrollDuration);
            float tEased = EasingFunctions.CubicEaseInOut(t / AutoScrollDuration);
            // The eased move always starts from x = 0 and ends at -targetScrollPos, so it
            // overwrites any scrolling the player does meanwhile.
            ScrollRect.content.anchoredPosition = new Vector2(-targetScrollPos * tEased, 0f);
            yield return null;
        }

        // play unlock anim on tiles that require it, also find the bet level to update the profile 
        int newBetLevel = 0;
        for (int i = 0; i < WagerTiles.Count; i++)
        {
            if (WagerTiles[i].NewBetLevel)
            {
                WagerTiles[i].PlayUnlockAnim();
                // Keeps the highest BetIndex among tiles flagged as newly unlocked; 0 if there are
                // none.
                newBetLevel = Mathf.Max(newBetLevel, WagerTiles[i].BetIndex);
            }
        }

        // update profile with new bet level
        if (newBetLevel > ProfileManager.PlayerProfile.HighestWagerScreenBetLevelSeen)
        {
            ProfileManager.PlayerProfile.HighestWagerScreenBetLevelSeen = newBetLevel;
            ProfileManager.Save();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        ResetOnFocus = false;

        SelreMex.IncentivePerformed -= OnIncentivePerformed;
        // These are static events, so without unsubscribing they would keep calling into the
        // destroyed screen.
        SelreMex.AdClosed -= OnWTEAdClosed;
    }

    private void PopulateStakeOptions(RaceEvent raceEvent)
    {
        Info("Populating Stake Options");

        StakeOptions.Clear();
        // Only car-model restrictions affect which stakes are offered.
        List<RaceEvent.Restriction> carModelRestrictions = raceEvent.Restrictions.FindAll(x => x.Type == RaceEvent.Restriction.eType.CarModel);
        foreach (int stake in raceEvent.BetStakes)
        {
            BetRestrictions.Bet betInstance = BetRestrictions.Instance.GetBet(stake);
            // Stakes with no bet definition are dropped with an error rather than shown.
            if (betInstance != null)
            {
                if (BetAllowedForCarModel(betInstance, carModelRestrictions))
                {
                    StakeOptions.Add(stake);
                }
            }
            else
            {
                Error("{0} isn't a valid bet amount!", stake);
            }
        }
    }
    /// <summary>
    /// A stake is allowed when the event has no car-model restriction, when there is no usable
    /// active car, or when the bet accepts either the car's base class or its pro-pack class.
    /// </summary>
    private bool BetAllowedForCarModel(BetRestrictions.Bet bet, List<RaceEvent.Restriction> modelRestrictions)
    {
        if (modelRestrictions.Count == 0)
        {
            return true;
        }

        Car car = ProfileManager.PlayerProfile.GetActiveCar();
        if (car == null || car.CarInstance == null || car.CarInstance.Item == null)
        {
            return true;
        }

        string baseClass = car.CarInstance.Item.BaseClass();
        string versionWithProPack = CarPerformanceParams.ClassWithProPack(baseClass);
        if (bet.ClassAllowed(baseClass) || bet.ClassAllowed(versionWithProPack))
        {
            return true;
        }

        return false;
    }

    private void AddWagerTiles()
    {
        PlayerProfile playerProfile = ProfileManager.PlayerProfile;

        // Class C is used for all three classes, with no pack fitted, when there is no active car
        // with an item.
        string visibleClass = "C";
        string baseClass = visibleClass;
        string betModeCarClass = visibleClass;
        int packFittedState = 0;
        Car activeCar = playerProfile.GetActiveCar();
        if (activeCar != null && activeCar.CarInstance != null && activeCar.CarInstance.Item != null)
        {
            visibleClass = CarPerformanceParams.VisibleClass(activeCar.CarInstance);
            baseClass = activeCar.CarInstance.Item.BaseClass();
            betModeCarClass = CarPerformanceParams.ClassWithProPack(baseClass);
            packFittedState = activeCar.CarInstance.Status.CarUpgradeStatus.PackFitted;
        }

        int numStakes = StakeOptions.Count;
        // Tiles are appended without clearing existing ones, so callers that rebuild must destroy
        // and clear WagerTiles first, as Focused does.
        for (int i = 0; i < numStakes; i++)
        {
            GameObject g = (GameObject)Instantiate(WagerTilePrefab);
            WagerTile tile = g.GetComponent<WagerTile>();
            // WagerSelected is passed as the click callback, so each tile reports back its stake
            // and any free-bet data.
            tile.Initialise(StakeOptions[i], WagerSelected, visibleClass, baseClass, betModeCarClass, packFittedState);
            tile.transform.SetParent(BetChoicesContentList, false);
            WagerTiles.Add(tile);
        }
    }

    private void WagerSelected(int stake, FreeBetData freeBetData)
    {
        // some debug shenanigans
        if (ForceSpecificBet)
        {
            // Debug override from the debug panel replaces whatever stake the tile reported.
            stake = ForcedBet;
        }
        Info("WagerSelected(stake: {0})", stake);

        RaceEventBase CurrentRaceEvent = RaceEventManager.CurrentRaceEventBase;
        if (CurrentRaceEvent == null)
        {
            Error("Current event is null, how is this possible??");
            return;
        }

        // Analytics records the choice before the event, lock and free-bet checks, so a choice
        // that does not start a race is still counted.
        AnalyticsManager.OnBetChosen(stake, CurrentRaceEvent.EventName);

        // is the event still running?
        if (RaceEventManager.CurrentRaceEvent != null && ServerClock.ServerUnixTime >= HubScreen.CachedEndDate)
        {
            Info("Event is no longer running");
            return;
        }

        // A selection made while a race start is already in progress is dropped silently.
        if (!ScreenLocked)
        {
            if (freeBetData == null)
            {
                AnalyticsManager.OnNewMatchBet();
                RaceInfo.FreeBet = false;
                // Paid bets may get the watch-to-earn offer; free bets never do.
                CoroutineHelper.StartCoroutine(StartRaceCoroutine(stake: stake, canOfferWTE: true));
            }
            else
            {
                // The free bet is reserved asynchronously and the race only starts if the
                // reservation succeeds; the lock is checked before the reservation, not when the
                // callback runs.
                FreeBetManager.ReserveFreeBet(stake, success =>
                {
                    if (success)
                    {
                        AnalyticsManager.OnNewMatchBet();
                        RaceInfo.FreeBet = true;
                        CoroutineHelper.StartCoroutine(StartRaceCoroutine(stake: stake, canOfferWTE: false));
                    }
                });
            }
        }
        Info("WagerSelected(): END");
    }

    public void TransitionToRaceEnded()
    {
        // TransitionOut polls for this state, so its wait ends when this is called.
        TransitionState = eTransitionState.TransitionOutComplete;
    }

    private IEnumerator<YieldInstruction> StartRaceCoroutine(int stake, bool canOfferWTE)
    {
        // The guard's callback runs when the using block is left, so every exit, including the
        // yield breaks for the ad offer and insufficient funds, releases ScreenLocked. It is also
        // released once the outcome is handled, while the GoRace it starts keeps running.
        using (new GenericGuard(() =>
        {
            ScreenLocked = false;
            Info("StartRaceCoroutine(): END ScreenLocked: {0}", ScreenLocked);
        }))
        {
            ScreenLocked = true;
            Info("StartRaceCoroutine(): BEGIN ScreenLocked: {0}", ScreenLocked);

            // RaceInfo is static and shared across races, so it is reset before any of it is
            // filled in.
            RaceInfo.RaceReset();
            PlayerProfile profile = ProfileManager.PlayerProfile;

            // check for fallback bet WTE before changing scene
            int fallbackBet = RaceBonusManager.GetFallbackBet();
            Info("Fallback bet is {0}", fallbackBet);
            // Example: fallback bet 100 and multiplier 1.5 give a threshold of 150, so choosing
            // the 100 stake with under 150 cash triggers the offer.
            int wteThreshold = (int)(fallbackBet * m_fallbackWTECashMultiplier);
            Info("wteThreshold is {0}", wteThreshold);
            if (AdsManager.ForceShowAds)
            {
                fallbackBet = stake;
                // Forcing ads makes any chosen stake count as the fallback bet and makes the cash
                // test always pass.
                wteThreshold = int.MaxValue;
            }
            Info("canOfferWTE = {0}; stake = {1}; fallbackBet = {2}; profile.CurrentCash = {3}; wteThreshold = {4}; RaceInfo.FreeBet = {5}; StoreManager.Get.IsItemAvailable = {6}; AdsManager.ForceWTE = {7}", canOfferWTE, stake, fallbackBet, profile.CurrentCash, wteThreshold, RaceInfo.FreeBet, StoreManager.Get.IsItemAvailable(m_fallbackBetVideoItem), AdsManager.ForceWTE);
            // The offer needs a paid, positive stake equal to the fallback bet, cash below the
            // threshold, no free bet in use, and the ad item available (or forced); the race then
            // waits on the dialog's answer.
            if (canOfferWTE && stake > 0 && stake == fallbackBet && profile.CurrentCash < wteThreshold && !RaceInfo.FreeBet && (StoreManager.Get.IsItemAvailable(m_fallbackBetVideoItem) || AdsManager.ForceWTE))
            {
                ShowDialogBox("FallbackBetWTEOffer");
                yield break;
            }

            // check if the player can still afford to place the bet they selected
            if (profile.CurrentCash < stake && !RaceInfo.FreeBet)
            {

                ShowInsufficientFundsPopup(false, "TEXT_BETA_WAGER_SCREEN_INSUFFICIENT_FUNDS_DIALOG");
                yield break;
            }

            // Put analytics in before scene change to capture the conversion data
            if (stake >0)
            {
                AudioManager.PlaySfx(SFX.UI.Purchase);
                if(profile.LastConversionData != null)
                {
                    // The last gold-to-cash conversion is reported with the first positive bet
                    // after it, then cleared so it is reported only once.
                    AnalyticsManager.OnBetAfterExchange(stake, profile.LastConversionData.GoldExchanged, profile.LastConversionData.CashReceived);
                    ProfileManager.PlayerProfile.LastConversionData = null;
                    ProfileManager.PlayerProfile.Save();
                }
            }
           
            // Ensure Player Profile is up_to_date
            SimpleSingleton<SessionManager>.Instance.Locked = true;

            // WagerTiles is null on the ladder path from Start, where there are no tiles to
            // animate.
            if (WagerTiles != null)
            {
                yield return CoroutineHelper.StartCoroutine(TransitionOut(stake));
            }

            MatchmakingScreen matchmakingScreen = ScreenManager.NewScreen<MatchmakingScreen>();

            // Matchmaking continues only after the map intro finishes.
            while (!matchmakingScreen.MapIntroFinished)
            {
                yield return null;
            }
            // Restores the navbar that TransitionOut faded to zero.
            NavbarManager.Navbar.NavbarCanvasGroup.alpha = 1;

            yield return CoroutineHelper.StartCoroutine(SimpleSingleton<SessionManager>.Instance.EnsureSessionUpToDateIgnoringLock());
            Info("After EnsureSessionUpToDateIgnoringLock()");

            RaceEventBase currentEvent = RaceEventManager.CurrentRaceEventBase;

            RaceInfo.InitialBet = stake;
            RaceInfo.CurrentBet = stake;
            RaceInfo.CurrentTrackData = SimpleSingleton<SessionManager>.Instance.CurrentTrackData(currentEvent);
            // The durability cost equals the track's lap count.
            RaceInfo.CurrentDurabilityCost = RaceInfo.CurrentTrackData.Laps;
            Info("Car Durability Cost Set: {0}", RaceInfo.CurrentDurabilityCost);
            RaceInfo.PlayerCarVariantID = profile.GetActiveCar().CarInstance.Item.CarVariantID;
            RaceInfo.PlayerForcedPerformanceParams = null;
            RaceInfo.PlayerUpgradeStatus = profile.GetActiveCar().CarInstance.Status.CarUpgradeStatus;
            Info("TrackRootPrefabName: {0}", SimpleSingleton<SessionManager>.Instance.TrackRootPrefabName);

            yield return CoroutineHelper.StartCoroutine(RaceLoader.SetupPlayerCarCoroutine(SimpleSingleton<SessionManager>.Instance.GetTrackRoot()));

            // Record analytics data after loading the race track 
            AnalyticsManager.OnStartMatchmaking(stake, currentEvent.EventName);

            WrappedValue<FindOrCreateRaceResult> findOrCreateRaceResult = new WrappedValue<FindOrCreateRaceResult>();

            string carVariant = string.Empty;
            // The car variant is only set for ladder events that still have a next race; otherwise
            // it stays empty.
            if (RaceEventManager.CurrentLadderRaceEvent != null && RaceEventManager.CurrentLadderRaceEvent.GetNextLadderRace() != null)
            {
                carVariant = RaceEventManager.CurrentLadderRaceEvent.GetNextLadderRace().CarVariant;
            }

            RaceCriteria raceCriteria = new RaceCriteria(stake, currentEvent.EventName, RaceInfo.CurrentTrackData.TrackName, RaceInfo.CurrentTrackData.Laps, carVariant);
            IEnumerator findOrCreateEnumerator = NetworkManager.FindOrCreateRaceCoroutine(raceCriteria, findOrCreateRaceResult, false);
            yield return CoroutineHelper.StartCoroutine(findOrCreateEnumerator);
            AnalyticsManager.OnMatchmakingResult(findOrCreateRaceResult.ToString());

            switch (findOrCreateRaceResult.Value)
            {
                case FindOrCreateRaceResult.FoundHuman:

                    yield return CoroutineHelper.StartCoroutine(PlayFoundMatchAnim(matchmakingScreen));

                    LoadingOverlay.BackgroundColour = matchmakingScreen.BlankerColour;
                    ScreenManager.NewScreen<LoadingOverlay>();

                    WrappedValue<bool> success = new WrappedValue<bool>();

                    yield return CoroutineHelper.StartCoroutine(DoDataExchange(success, raceCriteria));

                    // WrappedValue<bool> is used directly as the condition, so it must convert to
                    // its stored value.
                    if (success)
                    {
                        // Not awaited: GoRace runs on its own, so this coroutine ends and releases
                        // ScreenLocked while the race is still being set up.
                        CoroutineHelper.StartCoroutine(GoRace(recalculateAIPredictedCurrentPerfectTimes: false));
                    }
                    else
                    {
                        CleanupAsNotProgressing(networkError: true);
                    }
                    break;

                case FindOrCreateRaceResult.UseAi:

                    Info("Matchmaking told us to race against AI");

                    yield return CoroutineHelper.StartCoroutine(PlayFoundMatchAnim(matchmakingScreen));

                    LoadingOverlay.BackgroundColour = matchmakingScreen.BlankerColour;
                    ScreenManager.NewScreen<LoadingOverlay>();

                    // The return value says whether SetupAIEdge gave the AI extra upgrades, which
                    // makes GoRace recalculate its predicted times.
                    bool recalculateAIPredictedCurrentPerfectTimes = SetupAIRaceInfo();

                    // put 'em on the grid
                    CoroutineHelper.StartCoroutine(GoRace(recalculateAIPredictedCurrentPerfectTimes));
                    break;

                case FindOrCreateRaceResult.Error:

                    // Some kind of error/timeout confirm to player and destroy Locking screen
                    Info("Some kind of error/timeout, staying in Garage...");
                    CleanupAsNotProgressing(networkError: true);

                    break;

                case FindOrCreateRaceResult.Cancelled:

                    Info("Cancelled matchmaking, staying in Garage...");
                    // Cancellation runs the same teardown but shows no network error dialog.
                    CleanupAsNotProgressing(networkError: false);

                    break;

                default:

                    Error("Hit unknown case in StartRaceState, staying in Garage ...");
                    CleanupAsNotProgressing(networkError: true);

                    break;
            }
        }
    }

    private IEnumerator TransitionOut(int stake)
    {
        Info("Starting transition out");

        // hide back button
        NavbarManager.Navbar.BackButton.interactable = false;

        // mask game hub
        float maskDuration = 0;
        // The mask duration is the length of the clip named WagerScreenToRace, the last one if
        // several share the name; with no such clip it stays 0 and the navbar fade is immediate.
        AnimationClip[] gameHubAnimations = animator.runtimeAnimatorController.animationClips;
        for (int i = 0; i < gameHubAnimations.Length; i++)
        {
            AnimationClip current = gameHubAnimations[i];
            if (current.name == "WagerScreenToRace")
            {
                maskDuration = current.length;
            }
        }

        NavbarManager.Navbar.NavbarCanvasGroup.CrossFadeAlpha(0f, maskDuration, true);

        // Fade to black
        TransitionState = eTransitionState.TransitioningOut;
        animator.SetTrigger("SM_TransitionToRace");

        foreach (WagerTile tile in WagerTiles)
        {
            // Tiles are matched by amount, so every tile whose Wager equals the stake plays the
            // selected animation.
            string triggerName = (tile.Wager == stake) ?
              "SelectedAnim" : "UnselectedAnim";
            tile.GetComponent<Animator>().SetTrigger(triggerName);
        }

        // Blocks until TransitionToRaceEnded sets the completed state; nothing in this loop times
        // out.
        while (TransitionState != eTransitionState.TransitionOutComplete)
        {
            yield return null;
        }
    }

    private IEnumerator DoDataExchange(WrappedValue<bool> result, RaceCriteria raceCriteria)
    {
        // Exchange data with the other player 
        GenericStatus status = new GenericStatus();
        yield return CoroutineHelper.StartCoroutine(NetworkManager.ExchangeDataAndClockSyncCoroutine(raceCriteria, status));

        NetExchangeData opponentData = NetworkManager.GetExchangeData();

        // Both a non-success status and missing opponent data count as failure; the caller then
        // cleans up with a network error.
        if (status != eGenericStatus.Success || opponentData == null)
        {
            Error("ExchangeDataAndClockSyncCoroutine failed?? Result: {0}, exchangeData: {1}, NRT: {2}, RT: {3}", status, opponentData == null ? "(null)" : opponentData.ToString(), NetworkManager.DebugNrtOnlineStatus(), NetworkManager.DebugRTSessionStatus());
            result.Set(false);
            yield break;
        }
        // Store race info
        Info("Rival Name {0}", opponentData.PlayerName);
        RaceInfo.OpponentName = opponentData.PlayerName;
        RaceInfo.OpponentTeamName = opponentData.TeamName;
        RaceInfo.OpponentTeamPosition = opponentData.TeamPosition;
        RaceInfo.OpponentCarVariantID = opponentData.ActiveCarVariant;
        // A human opponent's performance comes from their own car data, so no forced params are
        // set.
        RaceInfo.OpponentForcedPerformanceParams = null; // they aren't an AI this race, and they shouldn't sync this
        RaceInfo.OpponentUpgradeStatus = opponentData.CarUpgradeStatus;
        RaceInfo.OpponentSessionRating = opponentData.SessionRating;
        // The opponent's predicted cold and hot lap times are combined with the track's lap count.
        RaceInfo.OpponentPredictedTimes = new PredictedTimes(opponentData.PredictedColdLapTime, opponentData.PredictedHotLapTime, RaceInfo.CurrentTrackData.Laps);
        RaceInfo.OpponentSessionEdge = opponentData.SessionEdge;
        RaceInfo.OpponentAvatarID = opponentData.AvatarID;
        RaceInfo.OpponentCarManufacturerName = opponentData.CarManufacturerName;
        RaceInfo.OpponentCarName = opponentData.CarName;
        RaceInfo.OpponentVariantName = opponentData.CarVariantName;
        RaceInfo.OpponentBaseCarClass = opponentData.CarClass;
        RaceInfo.OpponentCarRarity = opponentData.CarRarity;
        RaceInfo.OpponentRank = opponentData.Rank;
        RaceInfo.OpponentStage = opponentData.Stage;

        Info("Match Found: Our Car {0} Opponent Car {1}", RaceInfo.PlayerCarVariantID, RaceInfo.OpponentCarVariantID);
        result.Set(true);
    }

    private void CleanupAsNotProgressing(bool networkError)
    {
        if (networkError)
        {
            // The error dialog appears only for network failures, not for cancellation.
            NetworkManager.DisplayDidNotReachRaceDialog();
        }

        // Must run before the race is left so a reserved free bet is returned to the player.
        RefundFreeBetIfNecessary();

        NetworkManager.RemoveFindingScreen();
        NetworkManager.LeaveRace();
        RaceLoader.UnloadRace();
        HubCamera.EnableCamera(true);
        ScreenManager.RemoveScreen<LoadingOverlay>();
    }

    private IEnumerator PlayFoundMatchAnim(MatchmakingScreen matchmakingScreen)
    {
        // we want to be done with find screen animations before continue further
        while (!matchmakingScreen.MatchmakingAnimInterruptable)
        {
            yield return null;
        }
        // Play the found match animation and display a match movie to the user
        matchmakingScreen.StartFoundMatchAnim();

        // Vibration is on unless the saved preference is set to something other than 1.
        if (PlayerPrefs.GetInt("Vibration", 1) == 1)
        {
            Handheld.Vibrate();
        }
        // One frame passes after starting the animation before waiting on it.
        yield return null;
        yield return CoroutineHelper.StartCoroutine(matchmakingScreen.WaitWhileAnimationIsPlaying(1));
    }

    private void RefundFreeBetIfNecessary()
    {
        // Return our prepaid bet
        if (RaceInfo.FreeBet)
        {
            // The refund uses CurrentBet, which StartRaceCoroutine sets only after matchmaking
            // begins; the FreeBet flag is cleared whether or not a refund happened.
            FreeBetManager.RefundFreeBet(RaceInfo.CurrentBet);
        }
        RaceInfo.FreeBet = false;
    }

    private bool SetupAIRaceInfo()
    {
        bool recalculateAIPredictedCurrentPerfectTimes = false;
        // Reset first so only the non-ladder rank windows below give the AI a lap advantage.
        RaceInfo.AiAdvantageInSecondsPerLap = 0;
        LadderRaceEvent curEvent = RaceEventManager.CurrentLadderRaceEvent;
        // Ladder races take the opponent from the next scripted ladder race; other events build a
        // randomised opponent around the player.
        if (curEvent != null)
        {
            // The ladder opponent gets the player's own session rating and no edge.
            RaceInfo.OpponentSessionRating = SimpleSingleton<SessionManager>.Instance.SessionRating;
            RaceInfo.OpponentSessionEdge = 0;
            LadderRace race = curEvent.GetNextLadderRace();

            if (race != null)
            {
                RaceInfo.OpponentName = race.OpponentName;
                RaceInfo.OpponentForcedPerformanceParams = null;
                RaceInfo.OpponentUpgradeStatus = race.CarUpgradeStatus;
                RaceInfo.OpponentCarVariantID = race.CarVariant;

                // The ladder race's AI target time is passed as the cold lap time with zero for
                // the hot lap.
                RaceInfo.OpponentPredictedTimes = new PredictedTimes(race.AITargetTime, 0, race.NumLaps);
                RaceInfo.AiPredictedTime = race.AITargetTime;

                // Only an error is logged for more than two laps; the race still goes ahead with
                // the same times.
                if (race.NumLaps > 2)
                {
                    Debug.LogError(Topic.Ladder, "Can't have AI ladder races of > 2 laps (we want {0} laps) unless we extend the loader to accept cold and hot lap data and give the designers a way to calculate it", race.NumLaps);
                }
                RaceInfo.OpponentAvatarID = race.AvatarID;
            }
        }
        else
        {
            CarPerformanceParams perfParam = RaceInfo.PlayerCarController.Params.Performance;
            // The AI copies the player car's performance params, so both cars start with matching
            // performance before any upgrades from SetupAIEdge.
            RaceInfo.OpponentForcedPerformanceParams = perfParam;

            Info("Forcing params? {0}, Our Car: {1}, Opponent Car: {2}", perfParam != null, RaceInfo.PlayerCarVariantID, RaceInfo.OpponentCarVariantID);

            RaceInfo.OpponentName = FakeNameDatabase.GetRandomName();
            // Only the non-ladder path can ask GoRace to recalculate AI times, so ladder races
            // always return false.
            recalculateAIPredictedCurrentPerfectTimes = SetupAIEdge();

            // The AI's rank and stage copy the player's.
            RaceInfo.OpponentRank = ProfileManager.PlayerProfile.Rank.Rank;
            RaceInfo.OpponentStage = ProfileManager.PlayerProfile.Rank.Stage;
            // The two rank windows each pick a random AI per-lap advantage from their own config
            // range; players outside both windows keep 0.
            if (ProfileManager.PlayerProfile.Rank.Equals(1, 2) && ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.PlayedSecondRace))
            {
                RaceInfo.AiAdvantageInSecondsPerLap = UnityEngine.Random.Range(SkillConfig.PreWagersAIAdvantageMin, SkillConfig.PreWagersAIAdvantageMax);
            }
            else if (ProfileManager.PlayerProfile.Rank.GreaterThan(1, 1) && ProfileManager.PlayerProfile.Rank.LessThan(2, 2))
            {
                RaceInfo.AiAdvantageInSecondsPerLap = UnityEngine.Random.Range(SkillConfig.PreRematchingEnabledAIAdvantageMin, SkillConfig.PreRematchingEnabledAIAdvantageMax);
            }

            // Jitters the opponent rating around the player's by between -0.077 and 0.079.
            float sessionRatingDelta = UnityEngine.Random.Range(-0.077f, 0.079f);
            RaceInfo.OpponentSessionRating = SimpleSingleton<SessionManager>.Instance.SessionRating + sessionRatingDelta;
            RaceInfo.OpponentSessionEdge = 0;
        }
        return recalculateAIPredictedCurrentPerfectTimes;
    }

    static private bool SetupAIEdge()
    {
        PlayerProfile profile = ProfileManager.PlayerProfile;
        Car activeCar = profile.GetActiveCar();

        CarUpgradeStatus sessionStartUpgradeStatus = SimpleSingleton<SessionManager>.Instance.InitialSessionCarUpgradeStatus;

        // Without the session-start status, the AI copies the player's current upgrades (or a
        // fresh status when there is no car data) and gets no bonus pips, so no recalculation is
        // requested.
        if (sessionStartUpgradeStatus == null)
        {
            Debug.LogError(Topic.AI, "InitialSessionCarUpgradeStatus is null, so copying upgrades from the player car");
            if (activeCar == null || activeCar.CarInstance == null || activeCar.CarInstance.Status == null || activeCar.CarInstance.Status.CarUpgradeStatus == null)
            {
                Debug.LogError(Topic.AI, "There's no active car, so setting base upgrades. Wtf!?");
                RaceInfo.OpponentUpgradeStatus = new CarUpgradeStatus();
                return false;
            }
            RaceInfo.OpponentUpgradeStatus = activeCar.CarInstance.Status.CarUpgradeStatus.Copy();
            return false;
        }

        // Works on a copy so adding AI upgrades never changes the session-start status.
        var myUs = sessionStartUpgradeStatus.Copy();

        string baseClass = "C";
        if (activeCar != null && activeCar.CarInstance != null && activeCar.CarInstance.Item != null)
        {
            baseClass = activeCar.CarInstance.Item.BaseClass();
        }

        int aiUpgradePips = myUs.GetNumUpgradePips();

        // % chance that we will add an upgrade anywhere between 0 and 2 pips
        float chanceToUpgrade = UnityEngine.Random.Range(0f, 1f);

        // how many pips will we add, if any? this will fallback to 0 if we haven't got the prob equations ready
        int aiSessionUpgradePips = 0;
        // No bonus pips are rolled before the upgrades screen onboarding flag is set.
        if (ProfileManager.IsOnboardingFlagSet(eOnboardingFlag.UpgradesScreenExplained))
        {
            float[] probabilities = SimpleSingleton<AIEdgeProbabilityManager>.Instance.GetProbability(baseClass, aiUpgradePips);
            // we will try to upgrade as many times as we can afford in the given bracket
            for (int i = probabilities.Length - 1; i >= 0; i--)
            {
                float prob = probabilities[i];
                if (chanceToUpgrade > prob)
                {
                    // our roll was higher than prob, so this AI gets to upgrade i+1 times
                    aiSessionUpgradePips = i + 1;
                    break;
                }
            }
        }

        // Stores the rolled pip count, which can exceed the upgrades actually added if the car
        // maxes out first.
        RaceInfo.AIOpponentSessionUpgradePips = aiSessionUpgradePips;

        int upgradesAdded = 0;

        List<eUpgradeType> upgradeableTypes = new List<eUpgradeType>(4);
        // Each pip goes to a random upgrade type that can still be raised, so pips are spread
        // across braking, weight, handling and power.
        while (aiSessionUpgradePips > 0)
        {
            aiSessionUpgradePips--;

            // How many ways we can upgrade
            upgradeableTypes.Clear();
            AddType(upgradeableTypes, myUs, eUpgradeType.Braking);
            AddType(upgradeableTypes, myUs, eUpgradeType.Weight);
            AddType(upgradeableTypes, myUs, eUpgradeType.Handling);
            AddType(upgradeableTypes, myUs, eUpgradeType.Power);

            // We are maxed out so bail!
            if (upgradeableTypes.Count <= 0)
            {
                break;
            }

            upgradesAdded++;

            int chosenIndex = UnityEngine.Random.Range(0, upgradeableTypes.Count);
            eUpgradeType chosenType = upgradeableTypes[chosenIndex];
            myUs.IncrementUpgrade(chosenType);
        }

        RaceInfo.OpponentUpgradeStatus = myUs;
        // True only if at least one upgrade was added.
        return upgradesAdded > 0;
    }

    /// <summary>
    /// Adds the type only if the status allows another increment of it.
    /// </summary>
    private static void AddType(List<eUpgradeType> upgradeableTypes, CarUpgradeStatus carUpgradeStatus, eUpgradeType tryType)
    {
        if (carUpgradeStatus.CanIncrementUpgrade(tryType))
        {
            upgradeableTypes.Add(tryType);
        }
    }

    /// <summary>
    /// Static and started without being awaited, so it keeps running after the wager screen's
    /// coroutine has finished.
    /// </summary>
    static private IEnumerator<YieldInstruction> GoRace(bool recalculateAIPredictedCurrentPerfectTimes)
    {
        GameObject trackRoot = SimpleSingleton<SessionManager>.Instance.GetTrackRoot();
        yield return CoroutineHelper.StartCoroutine(RaceLoader.SetupOpponentCarCoroutine(trackRoot));

        // Wait for the Versus Screen to load and their animation to look sweet
        yield return CoroutineHelper.StartCoroutine(VersusScreen.LoadVersusScreenAndWaitForAnimFinish());

        // Only when AI upgrades were added are the AI's predicted times recalculated on the track.
        if (recalculateAIPredictedCurrentPerfectTimes)
        {
            yield return CoroutineHelper.StartCoroutine(RaceLoader.AIEdgeTimeCoroutine(SimpleSingleton<SessionManager>.Instance.GetTrackRoot(), RaceInfo.CurrentTrackData.Laps));
            // Opponent Edge
            RaceInfo.OpponentSessionEdge = Mathf.Max(0.0f, RaceInfo.PlayerPredictedSessionPerfectTimes.Time - RaceInfo.AIPredictedCurrentPerfectTimesWithUpgrades.Time);
        }

        VersusScreen vs = ScreenManager.FindScreen<VersusScreen>();
        CoroutineHelper.StartCoroutine(vs.AdvanceToRace());
    }

    public override void OnBackButtonPressed()
    {
        // Ignores repeat presses while the garage load is pending.
        if (LeavingWagerScreen)
        {
            return;
        }

        // Setting destination scene and load GarageScene if back button is pressed
        LeavingWagerScreen = true;
        ApplicationExtension.LoadLevel("GarageScene");
    }

    private void OnLevelWasLoaded(int level)
    {
        // Only the garage load started by the back button removes this screen; other level loads
        // leave it in place.
        if (ApplicationExtension.loadedLevelName == "GarageScene" && LeavingWagerScreen)
        {
            // Remove WagerScreen from memory because BackButton has been pressed and GarageScene has been loaded
            ScreenManager.RemoveScreen(this);
            LeavingWagerScreen = false;
        }
    }

    // Events

    public void UI_RevealMoreWagers()
    {
        // Appends another full set of tiles from StakeOptions without clearing existing ones, then
        // after one second highlights the second child of the list.
        AddWagerTiles();
        DeferredAction.Invoke(1f, delegate
        {
            ScreenManager.MakeAreaGlow(BetChoicesContentList.GetChild(1));
        });
    }

    public void UI_FTUE_Continue()
    {
        AddWagerTiles();
        // add the FTUE popup
        GameObject ftuePopup = Instantiate(WagerFTUEPrefab);
        ftuePopup.transform.SetParent(BetChoicesContentList, false);
        ftuePopup.transform.SetSiblingIndex(1);
        DeferredAction.Invoke(1f, delegate
        {
            ScreenManager.MakeAreaGlow(BetChoicesContentList.GetChild(0));
        });
    }

    public void UI_RejectFallbackBetWTE()
    {
        // Retries at the fallback bet with canOfferWTE false so the offer is not shown again; the
        // race then still needs enough cash, or the insufficient funds popup appears.
        DeferredAction.Invoke(0.1f, 
            () => CoroutineHelper.StartCoroutine(StartRaceCoroutine(stake: RaceBonusManager.GetFallbackBet(), canOfferWTE: false)));
    }

    public void UI_ShowFallbackBetWTE()
    {
        AudioManager.PlaySfx(SFX.UI.Select);
        // Buying the item plays the ad; the reward arrives through OnIncentivePerformed and the
        // race starts from OnWTEAdClosed.
        StoreManager.Get.PurchaseItem(m_fallbackBetVideoItem);
    }

    void OnIncentivePerformed(string sRewardCurrency, int nRewardQuantity)
    {
        // Only the fallback-bet reward currency is handled; other rewards are ignored here.
        if (sRewardCurrency == StoreManager.StoreItemReward.FallbackBet.ToString())
        {
            Info("OnIncentivePerformed awarding free bet of ${0}", RaceBonusManager.GetFallbackBet());
            FreeBetManager.WTEAwardFreeBet(RaceBonusManager.GetFallbackBet());
            // The race is not started yet; it waits until the ad closes.
            m_fallbackBetRewardPendingUse = true;
        }
    }

    void OnWTEAdClosed()
    {
        Info("OnWTEAdClosed: fallbackBetRewardPendingUse={0}, ShowingAdZone={1}", m_fallbackBetRewardPendingUse, SelreMex.ShowingAdZone);
        // Acts only when a reward is pending and the ad that closed is the fallback-bet zone, so
        // other ads do not start a race.
        if (m_fallbackBetRewardPendingUse && SelreMex.ShowingAdZone == (int)m_fallbackBetVideoItem.m_adZone)
        {
            Info("OnWTEAdClosed: reserving free bet of ${0}", RaceBonusManager.GetFallbackBet());
            FreeBetManager.ReserveFreeBet(RaceBonusManager.GetFallbackBet(), success =>
            {
                if (success)
                {
                    // race's on
                    Info("OnWTEAdClosed: starting free bet race...");
                    AnalyticsManager.OnNewMatchBet();
                    RaceInfo.FreeBet = true;
                    CoroutineHelper.StartCoroutine(StartRaceCoroutine(stake: RaceBonusManager.GetFallbackBet(), canOfferWTE: false));
                    // The pending flag is cleared only on a successful reservation, so a failed
                    // one leaves the reward pending.
                    m_fallbackBetRewardPendingUse = false;
                }
            });
        }
    }

    // Debug logging utils
    static void Info(string format, params object[] args)
    {
    }

    static void Warn(string format, params object[] args)
    {
        // Warnings and errors go to Unity's log under the betting topic.
        Debug.LogWarning(LogTopic, format, args);
    }

    static void Error(string format, params object[] args)
    {
        Debug.LogError(LogTopic, format, args);
    }
}
