using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class Boot : MonoBehaviour
{
    /// <summary>
    /// Set true at the end of WaitForSocialSignInAndInitialisation and false in Kickback.
    /// </summary>
    public static bool Initialised { get; private set; }
    public static bool OnlineInitialised { get; set; }
    public static bool AILaddersEnabled { get; private set; }
    public static bool KTPlayEnabled { get; private set; }
    public static bool KTPlayInterstitialsEnabled { get; private set; }

    public Image ZalnoviaLogo;
    public Image CyneLinLogo;
    public Text CopyrightText;

    bool LogosDone;

    static DateTime StartTime;
    /// <summary>
    /// Static so the spender-tag delegate survives Boot scene reloads.
    /// </summary>
    static Action<Dictionary<string, object>, List<string>> AddSpenderTags;

    enum eSocialSignInResult
    {
        None,
        Waiting,
        Success,
        Fail
    }

    /// <summary>
    /// Players signed in under one of these exact names are switched to preview servers.
    /// </summary>
    static readonly string[] SocialSignInPreviewServerUserNames = new string[]
    {
        "PreviewTester01",
        "PreviewTester02",
        "PreviewTester03",
        "PreviewTester04",
        "PreviewTester05",
        "PreviewTester06",
        "PreviewTester07",
        "PreviewTester08",
        "PreviewTester09",
        "PreviewTester10",
        "PreviewTester11",
        "PreviewTester12",
        "PreviewTester13",
        "PreviewTester14",
        "PreviewTester15",
        "PreviewTester16",
        "PreviewTester17",
        "PreviewTester18",
        "PreviewTester19"
    };

    void Awake()
    {
        UnitTests.RunIfRequested();

        // timeScale may be left changed by a previous scene; the boot fades and waits below assume
        // real-time speed.
        if (Time.timeScale != 1)
        {
            Debug.LogWarning("timeScale is {0}, resetting to 1!", Time.timeScale);
            Time.timeScale = 1;
        }

        CrashlyticsLogging.Init();

        HutchLogCapture.Start();

        HutchSingleton<HutchCore>.Create();
        HutchSingleton<AnalyticsManager>.Create();

        // Logos coroutine (skipped if the player hasn't completed the onboarding flag PlayedFirstRace).
        CoroutineHelper.StartCoroutine(ShowLogos());

        // Main init coroutine.
        CoroutineHelper.StartCoroutine(StartGame());
    }

    public static IEnumerator StartInitialisation()
    {
        // A second call does not re-run setup; it only resets the screen stack to the splash
        // screen.
        if (Initialised)
        {
            Debug.LogError("Already initialised!");
            ScreenManager.RemoveAllScreens();
            ScreenManager.NewScreen<SplashScreen>();
            yield break;
        }

        PrintStart();

        // Q: Do we have to wait for this?
        // A: Yes, because we don't have a max load-time for app start & scene load
        //    Even though we often wait on textures during network gets later, this can happen in parallel with the main network gets.
        yield return CoroutineHelper.StartCoroutine(DeviceQuality.Init());

        ShaderWarmup.Init();

        // DontDestroyOnLoad keeps the KTPlay object alive across scene loads, including the Boot
        // reload.
        var ktPlayPrefab = Resources.Load("KTPlay");
        var ktPlayGO = Instantiate(ktPlayPrefab);
        DontDestroyOnLoad(ktPlayGO);
        ktPlayGO.name = "KTPlay";

        // Initialise the bundle manager.
        PersistentSingleton<BundleManager>.Create();

        // Wait for bundle manager to init from build cache (does not wait for download updates).
        while (!BundleManager.Initialised)
            yield return null;

        // Initialise the Language class, before loading LanguageData (bundle manager sets the language table override mode).
        Language.Init();

        // Initialise the SocialManager, AchievementsManager and ZalnoviaSupport.
        HutchSingleton<SocialManager>.Create();
        HutchSingleton<AchievementsManager>.Create();
        LoadZalnoviaSupport();

        ///////////////////////////////////////////////////////////////////////

        // Initialise the AudioManager, the ScreenManager + a few other managers.
        PersistentSingleton<AudioManager>.Create();
        PersistentSingleton<ScreenManager>.Create();
        PersistentSingleton<LeaderboardManager>.Create();
        PersistentSingleton<NavbarManager>.Create();
        PersistentSingleton<NewsTickerManager>.Create();
        PersistentSingleton<CarPhotoStudio>.Create();
        PersistentSingleton<MemoryUsageTrackers>.Create();
        PersistentSingleton<ServerClock>.Create();

        // Initialise local push notifications
        HutchSingleton<NotificationsManager>.Create();

        // Initialise the SlotCostManager (which holds slot buyback cost data and calculates slot buyback costs).
        PersistentSingleton<SlotCostManager>.Create();

        // Initialise the BlueprintCostManager.
        PersistentSingleton<BlueprintCostManager>.Create();

        // Initialise the IAPManager.
        HutchSingleton<IAPManager>.Create();
        // Initialise the AdsManager.
        HutchSingleton<AdsManager>.Create();
        // Initialise the ZalnoviaStore + send delegates back up to the ZalnoviaBilling level.
        HutchSingleton<StoreManager>.Create();
        // Listen for purchase validation events broadcast from ZalnoviaBilling
        CurrencyManager.ListenForPurchaseValidationEvents();
        // Load and validate cached receipts
        HutchSingleton<ZalnoviaStore>.Get.LoadAndValidateCachedReceipts();

        // Initialise ZalnoviaBroadcast, which contains platform-specific functions
        HutchSingleton<HutchBroadcast>.Create();

        SimpleSingleton<AndroidPermissionGranter>.CreateInstance();
    }

    /// <summary>
    /// Sign-in finishes before any network object is created. The online coroutine is started but
    /// not awaited, so Initialised becomes true while online setup may still be running.
    /// Initialised does not imply OnlineInitialised.
    /// </summary>
    public static IEnumerator WaitForSocialSignInAndInitialisation()
    {
        yield return CoroutineHelper.StartCoroutine(SocialSignInServerSwitch());

        ///////////////////////////////////////////////////////////////////////

        // Create the betting restrictions singleton.
        BetRestrictions.Create();

        // Create the RankAssets singleton.
        RankAssets.Create();

        // Create the NetworkManager singleton.
        NetworkManager.Create();

        // Create the NetworkOverlay singleton.
        SimpleSingleton<NetworkOverlay>.CreateInstance();

        // Start pulling network data.
        CoroutineHelper.StartCoroutine(StartOnlineCoroutine());

        // Initialise the ReplayKitOverlay, which overlays the camera button, mute button and replay button when a race replay is playing.
        ReplayKitOverlay.Create();

        // Initialise the TrackCollision, which contains properties and functions for testing ground and wall collision.
        PersistentSingleton<TrackCollision>.Create();

        // Initialise the FPSLogger for logging game FPS as a custom event every x number of minutes.
        PersistentSingleton<FPSLogger>.Create();

        ///////////////////////////////////////////////////////////////////////

        // Initialise the UI.
        UI.Load();
        UI.Instance.Enable(false);

        ///////////////////////////////////////////////////////////////////////

        Initialised = true;
    }

    public static IEnumerator Kickback()
    {
        // Teardown is deferred by one frame before anything is destroyed.
        yield return null;

        // A race may leave timeScale changed; everything after the reload assumes 1.
        Time.timeScale = 1;

        Debug.LogWarning("*** Performing kickback ***");

        // We must disable CarCreators before unloading the race.
        foreach (CarCreator carCreator in FindObjectsOfType<CarCreator>())
            carCreator.enabled = false;

        RaceLoader.UnloadRace();

        // Each slot is either cancelled while still loading or deleted once loaded, never both.
        if (CarLoader.GetCarLoading(CarLoader.eSlot.Player))
            CarLoader.CancelLoad(CarLoader.eSlot.Player);
        else
            CarLoader.DeleteCar(CarLoader.eSlot.Player);

        if (CarLoader.GetCarLoading(CarLoader.eSlot.Opponent))
            CarLoader.CancelLoad(CarLoader.eSlot.Opponent);
        else
            CarLoader.DeleteCar(CarLoader.eSlot.Opponent);

        if (CarLoader.GetCarLoading(CarLoader.eSlot.PhotoStudio))
            CarLoader.CancelLoad(CarLoader.eSlot.PhotoStudio);
        else
            CarLoader.DeleteCar(CarLoader.eSlot.PhotoStudio);

        UI.Unload();

        // Runs after UI.Unload, so the UI is gone before singletons are destroyed.
        DestroyableSingleton.DestroyAll();

        // This takes care of destroying all GameSparks stuff - the web sockets, web requests, etc.
        NetworkManager.Destroy();

        // This will reload the player profile from disk if needed (other classes hang onto a reference).
        ProfileManager.Reload();

        // This will clear cached unlocked achievements from the social platform.
        HutchSingleton<AchievementsManager>.Destroy();

        // Cleared so that the Boot scene reload below runs a full StartInitialisation instead of
        // the "Already initialised" path.
        Initialised = false;
        HutchSingleton<SocialManager>.Destroy();

        // Clear out any cached event / leaderboard data.
        RaceEventManager.ForceNextUpdate();
        LeaderboardManager.Instance.ForceEntireLeaderboardQuery = true;
        RankManager.Reset();
        TeamManager.Reset();

        // Reloading Boot runs Awake again, which restarts the whole initialisation sequence.
        yield return ApplicationExtension.LoadLevelAsync("Boot");
    }

    static void PrintStart()
    {
        StartTime = DateTime.UtcNow;
    }

    static void LoadZalnoviaSupport()
    {
        GameObject zalnoviaSupportPrefab = null;
        if (Application.platform == RuntimePlatform.Android)
            zalnoviaSupportPrefab = Resources.Load("ZalnoviaSupportAndroid") as GameObject;
        else
            zalnoviaSupportPrefab = Resources.Load("ZalnoviaSupport") as GameObject;

        // If the prefab is missing, no support object is created and spender tags are never
        // attached.
        if (zalnoviaSupportPrefab == null)
            return;

        GameObject zalnoviaSupportGO = Instantiate(zalnoviaSupportPrefab);
        zalnoviaSupportGO.name = "ZalnoviaSupport";

        var zalnoviaSupport = HutchSupport.Get;
        // The delegate is built once and kept in a static field, so every call adds the same
        // instance to UpdateMetadata.
        if (AddSpenderTags == null)
            AddSpenderTags = (metadata, tags) =>
            {
                PlayerProfile profile = ProfileManager.PlayerProfile;
                // Thresholds overlap, so a spend of 50 or more gets both "whale" and "spender".
                // For example, 60 gives both tags, 10 gives only "spender", and 0 gives none.
                if (profile.LifetimeRealMoneySpend >= 50f)
                {
                    tags.Add("whale");
                }

                if (profile.LifetimeRealMoneySpend > 0)
                {
                    tags.Add("spender");
                }
            };

        zalnoviaSupport.UpdateMetadata += AddSpenderTags;
    }

    static string ActionMessage(char marker, string colour, string action)
    {
        string gameId = GameConfig.BundleId;
        string styledNextName = "RACING".LogRichText("white") + "NEXT".LogRichText("yellow");
        styledNextName = styledNextName.LogRichText(bold: true);

        // The marker character is repeated three times and placed at both ends. For example, '*'
        // gives "*** action RACINGNEXT (bundle id) ***", with rich-text styling.
        string styledMarker = new string(marker, 3).LogRichText(colour);
        return (string.Format("{0} {1} {2} ({3}) {0}", styledMarker, action, styledNextName, gameId));
    }

    static IEnumerator StartOnlineCoroutine()
    {
        // Multiple calls to this shouldn't happen - check!
        if (OnlineInitialised && NetworkManager.IsNrtConnected())
        {
            Debug.LogError("Already online initialised!");
            yield break;
        }

        // Start a coroutine that logs into GameSparks when the server state is Available and starts the web sockets.
        GSAuthenticationResult result = new GSAuthenticationResult();
        yield return CoroutineHelper.StartCoroutine(NetworkManager.StartOnlineCoroutine(result));

        // If we weren't successful, we can't continue.
        if (result == eGameSparksResult.Success)
        {
            // - The remaining network stuff -
            ///////////////////////////////////////////////////////////////////////

            // Wait if the player is playing offline ftue.
            yield return CoroutineHelper.StartCoroutine(OnboardingLogic.WaitForOfflineFTUE("RankManager.SetRankMetadata"));

            // Sets the rank metadata.
            RankManager.SetRankMetadata(result.AuthenticationResponse, false);

            // Sets the player's rank (including stored updates), checks it complies with all betting restrictions, disables showChanges and optionally plays a swish sound.
            RankManager.SetRank(result.AuthenticationResponse, mustBePresent: true, firstTime: true);

            // Update the user's currency balances.
            CurrencyManager.UpdateBalances(result.AuthenticationResponse);

            // Set ProfitBonusTire boost availability from authentication response
            SkillConfig.SetFromReponse(result.AuthenticationResponse);

            // Set session manager profit bonus tire booster availability
            SessionManager.Instance.SetCurrentSkillStatsFromResponse(result.AuthenticationResponse);

            // Set RaceBonusManager cache
            RaceBonusManager.CacheRaceBonusFromResponse(result.AuthenticationResponse);

            // Find any additional data, such as metadata, by changing the generic response to a GSData type.
            GSData exData = result.AuthenticationResponse.ScriptData;
            if (exData != null)
            {
                ///////////////////////////////////////////////////////////////////////

                // Wait if the player is playing offline ftue.
                yield return CoroutineHelper.StartCoroutine(OnboardingLogic.WaitForOfflineFTUE("BlueprintCostManager.PercentageOfBlueprintRequiredToPurchase"));

                // Update the stored team match online.
                TeamManager.UpdateTeamMember(exData);

                // Update the last hourly bonus
                ProfileManager.UpdateLastHourlyBonus(exData);

                ///////////////////////////////////////////////////////////////////////

                // Set the BlueprintCostManager's PercentageOfBlueprintRequiredToPurchase (or the default 50% if not found).
                BlueprintCostManager.PercentageOfBlueprintRequiredToPurchase = exData.GetFloat("blueprintPercentageRequired") ?? 0.5f;

                // Set the ServerClock's serverTime value (the local DateTime.UtcNow value at this time) and the serverOffset value. Validition checks DateTime skew and the req/res time difference (a combination of slow connection + the time it takes to get through GameSparks).
                int serverTime = exData.GetInt("serverTime") ?? -1;
                // -1 stands for "missing". Without a valid serverTime, ServerClock is neither
                // synchronised nor switched to server updates. serverTimeOffset defaults to 0 when
                // absent.
                if (serverTime > -1)
                {
                    double offset = exData.GetDouble("serverTimeOffset") ?? 0;
                    ServerClock.Synchronise(serverTime, offset);
                    ServerClock.EnableServerClockUpdates();
                }
                else
                {
                    Debug.LogError(Topic.Core, "The serverTime returned by the AuthenticationResponse was invalid or missing!");
                }

                // Update Message Of The Day if newer version available
                // N.B you need to setup the Version as a script variable in runtime data.
                SplashScreen.ServerMOTDVersion = exData.GetInt("MOTDVersion") ?? -1;

                // Setup the updated Message Of The Day
                SplashScreen.ServerMOTD = exData.GetString("MOTD");

                // Setup the updated Message Of The Day Title
                SplashScreen.ServerMOTDTitle = exData.GetString("MOTDTitle");

                // AI Laddrs - not enabled by default!
                AILaddersEnabled = false;

                ///////////////////////////////////////////////////////////////////////

                // Set the KTPlay kill switch
                bool? ktPlayKill = result.AuthenticationResponse.ScriptData.GetBoolean("KTPlayKill");
                // Only an explicit true disables KTPlay. A missing key or false leaves it enabled.
                // These two flags are only assigned when ScriptData is present, so without it they
                // keep their earlier value (false on first run), and KTPlayAutoLogin then does
                // nothing.
                KTPlayEnabled = !(ktPlayKill.HasValue && ktPlayKill.Value);

                // Set the KTPlay Interstitial kill switch
                bool? ktPlayInterstitialKill = result.AuthenticationResponse.ScriptData.GetBoolean("KTPlayInterstitialKill");
                KTPlayInterstitialsEnabled = !(ktPlayInterstitialKill.HasValue && ktPlayInterstitialKill.Value);

                ///////////////////////////////////////////////////////////////////////

                // Set the global delivery multiplier. We will account for activation of this multiplier later
                UpgradeDeliverySpeeds.SetMultipliersFromResponse(exData.GetGSDataList("DeliveryMultipliers"));

                //Set the Upgrade Restoration Cost Multiplier
                float? restorationCostMultiplier = exData.GetFloat("RestorationCostMultiplier");
                // The multiplier is only overwritten when the server sends one; otherwise
                // UpgradesCostManager keeps its current value.
                if (restorationCostMultiplier.HasValue)
                    SimpleSingleton<UpgradesCostManager>.Instance.RestorationCostMultiplier = restorationCostMultiplier.Value;

                // Setup News
                SingletonBehaviour<NewsTickerManager>.Instance.SetNews(exData.GetStringList("News"));

                // Required for reward ads.
                SocialManager.Get.SetFacebookFlags(exData);
            }
            else
            {
                Debug.LogError(Topic.Profile, "There was no ScriptData key in the AuthenticationResponse!");
            }

            QueryEventResult eventsResult = new QueryEventResult();

            // Wait if the player is playing offline ftue.
            yield return CoroutineHelper.StartCoroutine(OnboardingLogic.WaitForOfflineFTUE("RaceEventManager.QueryRaceEvents"));

            // The event query starts without waiting and runs alongside the profile sync. It is
            // joined later by yielding on eventCoroutine, so nothing before that point may rely on
            // eventsResult.
            Coroutine eventCoroutine = CoroutineHelper.StartCoroutine(RaceEventManager.QueryRaceEvents(eventsResult, GameSparksSettings.IncludeDebugEvents));

            ///////////////////////////////////////////////////////////////////////
            // Handle Profile, must keep trying until successful.

            float delay = 1;
            // retries is used only for the log message; it never stops the loop.
            int retries = 0;
            do
            {
                // Wait if the player is playing offline ftue.
                yield return CoroutineHelper.StartCoroutine(OnboardingLogic.WaitForOfflineFTUE("ProfileManager.SynchroniseProfileWithServer"));

                // Updates the PlayerProfile with the relevant data from the GameSparks player profile and live Facebook profile data, while optionally saving.
                yield return CoroutineHelper.StartCoroutine(ProfileManager.SynchroniseProfileWithServer(eProfileData.All));

                // The offline-FTUE branch below runs only on a pass where sync succeeded. That
                // pass is always the last one, so the deferred flag is set at most once per loop.
                if (!ProfileManager.HasSyncedFromServer)
                {
                    Debug.LogError(
                        Topic.Profile,
                        "ProfileManager.SynchroniseProfileWithServer(eProfileData.All) attempt {0} failed. Backing off for {1}s",
                        retries + 1,
                        delay);

                    yield return new WaitForSeconds(delay);
                    // Backoff doubles after each failed sync and is capped at 8s, so the waits run
                    // 1, 2, 4, 8, 8, 8… seconds. There is no retry limit: the loop only ends once
                    // HasSyncedFromServer is true.
                    delay *= 2;
                    delay = Mathf.Min(delay, 8);
                    ++retries;
                }

                // This is a special case where the player has played through the onboarding tutorial offline
                // and is un-paused. Setting the flags will have been deferred until now.
                else if (OnboardingLogic.OfflineFTUEProfileSyncPending)
                {
                    // Normally when you've finished the tutorial this is done.
                    yield return CoroutineHelper.StartCoroutine(ProfileManager.PlayerProfile.SetOnboardingFlagCoroutine(eOnboardingFlag.PlayedFirstRace));

                    // Do a player profile save to send back the changes.
                    ProfileManager.PlayerProfile.Save();

                    Debug.LogError("Fook, we need to set 1.1 rank objectives and rank up here.  Talk to Robin!");

                    // Reset the flag so that a second call to do this doesn't happen.
                    OnboardingLogic.OfflineFTUEProfileSyncPending = false;
                }
            }
            while (!ProfileManager.HasSyncedFromServer);

            ///////////////////////////////////////////////////////////////////////
            // Handle Events

            // Wait, if we need to, until the event query has completed.
            yield return eventCoroutine;

            ///////////////////////////////////////////////////////////////////////
            if (!GameConfig.ContainsFtue)
                yield return CoroutineHelper.StartCoroutine(ProfileManager.PlayerProfile.SetOnboardingFlagCoroutine(eOnboardingFlag.AllFTUEComplete));

            ///////////////////////////////////////////////////////////////////////
            // Call remaining code.

            // Set the user ID to use for analytics and then broadcast the UserUpdate() method to all existing analytics scripts.
            HutchAnalytics.SetUserID(ProfileManager.PlayerProfile.UserID, HutchAnalytics.EAnalyticsProvider.k_eNone);

            yield return CoroutineHelper.StartCoroutine(OnboardingLogic.WaitForOfflineFTUE("AnalyticsManager.DoUserUpdate()"));

            AnalyticsManager.DoUserUpdate();
            AnalyticsManager.OnAllLocalUserIds(ProfileManager.PlayerProfile.AllLocalUserIDs);

            KTPlayAutoLogin();
            
            CrashlyticsPlayerData.Init();
            
            ///////////////////////////////////////////////////////////////////////
            // Local notifications setup

            //Wait if the player is playing offline ftue.
            yield return CoroutineHelper.StartCoroutine(OnboardingLogic.WaitForOfflineFTUE("NotificationsManager.SetupAllLocalNotifications"));

            HutchSingleton<NotificationsManager>.Get.SetupAllLocalNotifications();

            ///////////////////////////////////////////////////////////////////////

            // Create the Toaster.
            Toaster.Create();

            // Ask the SocialManager to download the profile sprite, after it's finished setting up SocialPlayer profile URLs.
            SocialManager.Get.DownloadPlayerFacebookSprite();

            // - Set miscellaneous flags for the eOnboardingFlag enum -
            ////////////////////////////////////////////

            // Grab the profile, if any of these are already set as onboarding flags, set the rest of them too.
            PlayerProfile profile = ProfileManager.PlayerProfile;
            bool edgeShown = profile.IsOnboardingFlagSet(eOnboardingFlag.EdgeShown);
            bool opponentsEnabled = profile.IsOnboardingFlagSet(eOnboardingFlag.RealOpponentsEnabled);
            bool eventFeedEnabled = profile.IsOnboardingFlagSet(eOnboardingFlag.EventFeedEnabled);

            // If none of the three flags is set, none are changed. If any one is set, the missing
            // ones are filled in.
            if (edgeShown || opponentsEnabled || eventFeedEnabled)
            {
                // Set the flags.
                if (!edgeShown)
                    profile.SetOnboardingFlag(eOnboardingFlag.EdgeShown);
                if (!opponentsEnabled)
                    profile.SetOnboardingFlag(eOnboardingFlag.RealOpponentsEnabled);
                if (!eventFeedEnabled)
                    profile.SetOnboardingFlag(eOnboardingFlag.EventFeedEnabled);
            }

            // We're done.
            OnlineInitialised = true;
        }
    }

    static void KTPlayAutoLogin()
    {
        // This does nothing when KTPlay is switched off or there is no profile. On each successful
        // login a new KTAutoLogout object is created.
        if (KTPlayEnabled)
        {
            PlayerProfile profile = ProfileManager.PlayerProfile;

            if (profile != null)
            {
                KTAccountManager.LoginWithGameUser(profile.UserID, (loginUserID, loginError) =>
                {
                    if (loginError == null)
                    {
                        GameObject ktAutoLogout = new GameObject("KTAutoLogout");
                        ktAutoLogout.AddComponent<KTAutoLogout>();

                        // If login succeeded, you can update player's profile,
                        KTAccountManager.UpdateProfile(profile.PlayerName, null, 0, (profileSuccess, profileUserID, profileError) =>
                        {
                            if (profileSuccess)
                            {
                            }
                            else
                            {
                                // profileError is read only on the failure path.
                                Debug.LogError(Topic.Social, "Failed to update KTPlay profile: {0}, {1}", profileError.code,
                                    profileError.description);
                            }
                        });
                    }
                    else
                    {
                        // Please take care of login error here.
                        Debug.LogError(Topic.Social, "Failed to log into KTPlay: error {0}, {1}", loginError.code, loginError.description);
                    }
                });
            }
        }
    }

    void ShowBuildInfo(Text text)
    {
        string platformDefines = BuildInfo.PlatformDefines.Join(", ");
        // An empty CustomDefines list is shown as "(none)" rather than an empty string.
        string customDefines = (BuildInfo.CustomDefines.Count > 0) ? BuildInfo.CustomDefines.Join(", ") : "(none)";
        text.text = string.Format("Built at {0:u} by {1} on {2}\nPlatform defines: {3}\nCustom defines: {4}",
            BuildInfo.Timestamp, BuildInfo.User, BuildInfo.Host, platformDefines, customDefines);
    }

    /// <summary>
    /// Order matters. Local initialisation must finish before the splash wait starts, the splash
    /// runs in parallel, and only then does sign-in and network setup begin.
    /// </summary>
    IEnumerator StartGame()
    {
        // Don't wait at all for any of the network stuff.
        yield return StartCoroutine(StartInitialisation());

        // Play logos & go to the main screen.
        StartCoroutine(WaitForLogosThenStartSplash());

        // Wait for social sign in & network connection.
        yield return StartCoroutine(WaitForSocialSignInAndInitialisation());
    }

    IEnumerator WaitForLogosThenStartSplash()
    {
        // Wait for logos to end.
        if (!LogosDone)
        {
            // Polled each frame; ShowLogos sets LogosDone on both its skip path and its normal
            // end.
            while (!LogosDone)
            {
                yield return null;
            }
        }

        ScreenManager.NewScreen<SplashScreen>();

        // One frame after the splash screen is pushed, the logo sprite references are dropped, so
        // the logos stay drawn until the splash is up.
        yield return null;

        ZalnoviaLogo.sprite = null;
        CyneLinLogo.sprite = null;
    }

    IEnumerator ShowLogos()
    {
        // If the player hasn't completed the onboarding flag PlayedFirstRace, then skip this.
        if (!ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.PlayedFirstRace))
        {
            // LogosDone must be set on every exit path, or WaitForLogosThenStartSplash waits
            // forever.
            LogosDone = true;
            yield break;
        }

        // Wait for this to be false.
        yield return StartCoroutine(DeviceQuality.WaitForScreenResChange());

        // Show copyright.
        CopyrightText.enabled = true;

        // Track Analytics.
        AnalyticsManager.OnBootLogosShown();

        // Iterate over logo count.
        for (int iLogo = 0; iLogo < 2; iLogo++)
        {
            // Cache the logo.
            Image logo = (iLogo == 0) ? ZalnoviaLogo : CyneLinLogo;

            // Make it visible.
            logo.enabled = true;

            // Fade in, hold, fade out.
            float alpha = 0;

            // The first logo jumps straight to full alpha, so this loop runs a single frame for
            // it. The second fades in over about 0.4s. A full run takes roughly 2.05s for the
            // first logo and 2.45s for the second (fade-in, 1.25s hold, 0.4s fade-out, 0.4s gap).
            do
            {
                // Skip fade in for the first logo.
                if (iLogo == 0)
                    alpha = 1;
                else
                {
                    alpha += Time.deltaTime / 0.4f;
                    alpha = Mathf.Min(alpha, 1);
                }

                // Update color.
                logo.color = new Color(1, 1, 1, alpha);

                // Wait a frame.
                yield return null;
            }
            while (alpha < 1);

            // Hold.
            yield return new WaitForSeconds(1.25f);

            do
            {
                // At 60 fps, each frame removes about 0.0417 alpha, so a fade takes about 24
                // frames.
                alpha -= Time.deltaTime / 0.4f;
                alpha = Mathf.Max(alpha, 0);

                // Update color.
                logo.color = new Color(1, 1, 1, alpha);

                // Also fade the copyright text with the last logo.
                if (iLogo == 1)
                    CopyrightText.color = new Color(1, 1, 1, alpha);

                yield return null;
            }
            while (alpha > 0);

            logo.enabled = false;

            // Wait before starting next logo fade in.
            yield return new WaitForSeconds(0.4f);
        }

        // Hide the copyright.
        CopyrightText.enabled = false;
        LogosDone = true;
    }

    static IEnumerator SocialSignInServerSwitch()
    {
        eSocialSignInResult socialSignInResult = eSocialSignInResult.Waiting;

        // Game Center is checked before Google Play, and only the first available provider is
        // waited on. With neither available the result is Fail at once, and the wait loop below is
        // skipped.
        if (HutchSocial.Get.IsAvailable(HutchSocial.ESocialProvider.k_eGameCenter))
        {
            SocialManager.Get.WaitForLogIn(HutchSocial.ESocialProvider.k_eGameCenter,
                    (bool logInSuccess) => socialSignInResult = logInSuccess
                        ? eSocialSignInResult.Success
                        : eSocialSignInResult.Fail);

            AnalyticsManager.OnWaitingForSocialSignIn("GameCenter");
        }
        else if (HutchSocial.Get.IsAvailable(HutchSocial.ESocialProvider.k_eGooglePlayGameServices))
        {
            SocialManager.Get.WaitForLogIn(HutchSocial.ESocialProvider.k_eGooglePlayGameServices,
                    (bool logInSuccess) => socialSignInResult = logInSuccess
                        ? eSocialSignInResult.Success
                        : eSocialSignInResult.Fail);

            AnalyticsManager.OnWaitingForSocialSignIn("GooglePlay");
        }
        else
        {
            socialSignInResult = eSocialSignInResult.Fail;
            AnalyticsManager.OnWaitingForSocialSignIn("None");
        }

        // The loop ends only when the WaitForLogIn callback moves the result out of Waiting.
        while (socialSignInResult == eSocialSignInResult.Waiting)
            yield return null;

        if (socialSignInResult == eSocialSignInResult.Success)
        {
            string playerId = HutchSocial.Get.PlayerUser.m_sName;
            // Array.IndexOf uses exact, case-sensitive string equality, so only names exactly as
            // listed switch to preview servers. This runs before NetworkManager is created, so
            // ForcePreviewBuild is already set when the network starts.
            if (Array.IndexOf(SocialSignInPreviewServerUserNames, playerId) >= 0)
            {
                GameSparksSettings.ForcePreviewBuild = true;
                AnalyticsManager.OnSwitchedToPreviewServers();
            }
        }
    }
}
