/*
 * Runs the title screen. Start waits for a network connection, loads the first onboarding race
 * track if the player has not played it yet, then fades in the race and Facebook buttons. Pressing
 * race sends the player to the next step chosen from the profile's onboarding flags. Static flags
 * filled in from outside drive the version, ban and message-of-the-day dialogs, which Update
 * checks every frame. A static login handler syncs Facebook details with the server, while a
 * per-instance handler fades the Facebook button only while the screen is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.UI;

public class SplashScreen : UIScreen
{
	private const Topic LogTopic = Topic.Boot;
	
	[SerializeField, Header("Splash Screen")]
	private CanvasGroup LoadingFadeGroup;
	[SerializeField]
	private CanvasGroup RaceFadeGroup;
	[SerializeField, KeyboardShortcut(KeyCode.Return)]
	private Button RaceButton;
	[SerializeField]
	private CanvasGroup FacebookFadeGroup;
	[SerializeField, KeyboardShortcut(KeyCode.Space)]
	private Button FacebookButton;
	[SerializeField]
	private Text FacebookIncentiveText;
	[SerializeField]
	private Text GameInfo;
	[SerializeField]
	private string TermsURL;
	[SerializeField]
	private string PrivacyURL;

    /// <summary>
    /// Read by ShowPendingServerDialogs every frame, which shows at most one dialog per call in the
    /// order old version, too new, banned, then message of the day.
    /// </summary>
    public static bool ClientUsingOldVersion;
	public static bool ClientUsingTooNewVersion;
	public static bool PlayerIsBanned;
	public static int ServerMOTDVersion;
	public static string ServerMOTDTitle;
	public static string ServerMOTD;

	/// <summary>
	/// Static latches, so each version or ban dialog is shown once per app session even if the
	/// screen is created again.
	/// </summary>
	private static bool DisplayedOldVersionDialog;
	private static bool DisplayedTooNewVersionDialog;
	private static bool DisplayedPlayerIsBannedDialog;

	private bool FacebookLoginPressed;

    /// <summary>
    /// Seconds counted by SendAnalytics since Start; Initialise reports the final value when the
    /// race button appears.
    /// </summary>
    private float WaitTime = 0;
    private bool Initialised;
    /// <summary>
    /// Private copy of the particle material, so FadeToBlack can tint these particles without
    /// changing the shared asset.
    /// </summary>
    private Material RaceButtonParticleMaterial;

	/// <summary>
	/// Runs once per type, so the server-sync handler is registered once and stays registered
	/// whether or not a screen exists.
	/// </summary>
	static SplashScreen()
	{
		HutchSocial.NetworkLogInSuccess += FacebookLoginOK;
	}

	protected override void Awake()
	{
		base.Awake();

        // Both button groups stay hidden until ShowStartButton fades them in.
        RaceFadeGroup.gameObject.SetActive(false);
		FacebookFadeGroup.gameObject.SetActive(false);
		FacebookIncentiveText.text = string.Empty;

		AudioManager.PlaySfx(SFX.UI.Splash);
		AudioManager.FadeRaceSfx(AudioFadeType.Out);
	}

	protected override void Start()
	{
		base.Start();
        StartCoroutine(SendAnalytics());
		StartCoroutine(Initialise());

        // Needs at least one particle system under the race group. The first one's material is
        // cloned and given to all of them.
        var ps = RaceFadeGroup.gameObject.GetComponentsInChildren<ParticleSystem>();
        RaceButtonParticleMaterial = new Material( ps[0].GetComponent<Renderer>().sharedMaterial );
        foreach ( var p in ps )
        {
            p.GetComponent<Renderer>().sharedMaterial = RaceButtonParticleMaterial;
        }
	}

	private void OnEnable()
	{
		HutchSocial.NetworkLogInSuccess += FacebookLoginOKGUI;
	}
	
	private void OnDisable()
	{
		HutchSocial.NetworkLogInSuccess -= FacebookLoginOKGUI;
	}
    
    /// <summary>
    /// Sends a wait event at 0, 5, 10 and so on seconds until Initialised is set. For example, a
    /// frame that takes WaitTime to 5.02 sends 5 and moves the next threshold to 10. At most one
    /// threshold is sent per frame.
    /// </summary>
    private IEnumerator SendAnalytics()
    {
        int nextAnalyticTime = 0;
        while (!Initialised)
        {
            WaitTime += Time.deltaTime;
            if (WaitTime >= nextAnalyticTime)
            {
                AnalyticsManager.OnTitleScreenWait(nextAnalyticTime);
                nextAnalyticTime += 5;
            }
            yield return null;
        }
    }

	protected override void Update()
	{
		base.Update();

		GameInfo.text = GameConfig.GetString();

		// The Displayed latches and the clearing of the message text stop a dialog from reopening
		// on the next frame.
		ShowPendingServerDialogs();
	}

	private IEnumerator Initialise()
	{
		bool connected = false;
		bool startOfflineFtue = false;
		// Yields before each check, so at least one frame passes, then polls once per frame until
		// connected.
		do
		{
			yield return null;
			connected = NetworkOverlay.Connected();
		}
		while(!connected && !startOfflineFtue);

        yield return Testdroid.Initialize();

        // The first onboarding track loads only when the player has not played the first race and
        // no offline profile sync is pending; otherwise an interstitial may be shown instead.
        if (!OnboardingLogic.OfflineFTUEProfileSyncPending
            && !ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.PlayedFirstRace))

        {
            Info("Loading FTUE track");
            yield return LoadFirstFtueRace();
        }
        else if(Boot.KTPlayInterstitialsEnabled)
        {
            KTPlay.ShowInterstitialNotification("boot");
        }

		Info("Showing start button");
		StartCoroutine(ShowStartButton());
		
		// Ends the SendAnalytics loop.
		Initialised = true;
        AnalyticsManager.OnRaceButtonShown(WaitTime);
        
	}

	private IEnumerator LoadFirstFtueRace()
	{
		NetworkOverlay.Instance.Enabled = false; // We don't want to show the ugly network lock in front of the FTUE

		RaceInfo.AiAdvantageInSecondsPerLap = -2f;
		yield return StartCoroutine(RaceLoader.LoadTrack("TrackTrainyardFTUE"));

		Scene scene = GameObject.FindObjectOfType<Scene>(); // Make sure the Scene object has run Awake by now, so GameObjects have been set active which in turn has allowed CurrentRaceControl to be set as part of its Awake
		// Waits until the scene reports Finalized, so the start button appears only once the track
		// is ready.
		while(!scene.Finalized)
		{
			yield return null;
		}
	}
	
	/// <summary>
	/// Shown only when Facebook is available, not yet logged in and enabled in SocialManager.
	/// UI_FacebookLogin uses the same test before logging in.
	/// </summary>
	private bool WantFacebookButton()
	{
		return
			HutchSocial.Get.IsAvailable(HutchSocial.ESocialProvider.k_eFacebook) && 
			!HutchSocial.Get.IsLoggedIn(HutchSocial.ESocialProvider.k_eFacebook) &&
			SocialManager.Get.FacebookEnabled;
	}

	private IEnumerator ShowStartButton()
	{
		int goldGrant = SocialManager.Get.FacebookLoginGrantGold;
		bool facebookEnabled = SocialManager.Get.FacebookEnabled;
		// The incentive text is set only for a positive grant with Facebook enabled; otherwise it
		// keeps the empty text from Awake.
		if(goldGrant > 0)
		{
			if(facebookEnabled)
			{
				FacebookIncentiveText.text = Language.Format("TEXT_SPLASH_SCREEN_RECEIVE_MONEY", goldGrant);
			}
		}

		bool wantFacebookButton = WantFacebookButton();

		RaceFadeGroup.gameObject.SetActive(true);		
		if(wantFacebookButton)
		{
			FacebookFadeGroup.gameObject.SetActive(true);
		}

		// Over 0.5 seconds, both button groups go from alpha 0 to 1 while the loading group goes
		// from 1 to 0.
		foreach(float progress in EasingFunctions.Animate(0.5f, EasingFunctions.Name.EaseOutQuad))
		{
			RaceFadeGroup.alpha = progress;
			FacebookFadeGroup.alpha = progress;
			LoadingFadeGroup.alpha = 1f - progress;
			yield return null;
		}
		
		Testdroid.ClickWhenPossible(RaceButton);
	}

	/// <summary>
	/// Steps in order: fade out, open IntroScreen, auto rank-up, load the onboarding track again,
	/// then remove this screen.
	/// </summary>
	private IEnumerator<YieldInstruction> GoToSecondFTUERace()
	{
		yield return StartCoroutine(FadeToBlack());
		RaceInfo.AiAdvantageInSecondsPerLap = -2f;
		ScreenManager.NewScreen<IntroScreen>();
		yield return StartCoroutine(RankManager.FTUEAutoRankUp());
		yield return StartCoroutine(RaceLoader.LoadTrack("TrackTrainyardFTUE"));
		ScreenManager.RemoveScreen(this);
	}

	private IEnumerator FadeAndRemoveScreen()
	{
		yield return StartCoroutine(FadeToBlack());
		ScreenManager.RemoveScreen(this);
	}

	private IEnumerator<YieldInstruction> FadeOutAndGoToNameEntry()
	{
		yield return StartCoroutine(FadeToBlack());

		AudioManager.StartMusic();

		// When a social sign-in name can be used, name entry is skipped and the event feed opens
		// directly.
		if(NameEntryScreen.UseSocialSigninName())
		{
			ScreenManager.NewScreen<EventFeedScreen>();
			ScreenManager.RemoveScreen(this);
			
			AnalyticsManager.OnNameEntry(true);
		}
		else
		{
			NameEntryScreen nameEntry = ScreenManager.NewScreen<NameEntryScreen>();
			// The name entry screen opens the event feed and removes itself when the player
			// continues, after this screen is already gone.
			nameEntry.OnContinue = () =>
			{
				ScreenManager.NewScreen<EventFeedScreen>();
				ScreenManager.RemoveScreen(nameEntry);
			};
			ScreenManager.RemoveScreen(this);
			
			AnalyticsManager.OnNameEntry(false);
		}
	}

	private IEnumerator FadeToBlack()
	{
		var canvasGroup = this.GetComponent<CanvasGroup>();

		// Fades the screen group to 0 over 0.4 seconds, while a parallel loop lowers the particle
		// tint alpha over the same 0.4 seconds. At progress 0.25 the tint alpha is 0.75. The
		// coroutine ends when the tint loop ends.
		UICanvasGroupExtensions.CrossFadeAlpha(canvasGroup, 0f, 0.4f, true);
		var alphaTween = new CoroutineLoop(0.4f, progress =>
		{
			RaceButtonParticleMaterial.SetColor("_Tintage", new Color(1f, 1f, 1f, 1f - progress));
		});
		var FadeOutCoroutine = alphaTween.Start();
		

		yield return FadeOutCoroutine;
	}
    
	/// <summary>
	/// Disables the button first so further taps start no second transition. The route follows the
	/// onboarding flags in order: if the first race is unplayed, the screen is just removed because
	/// Initialise already loaded that track. Next comes the second race, then name entry if no
	/// valid name is chosen, and otherwise the event feed.
	/// </summary>
	public void UI_Race()
	{
		RaceButton.interactable = false;

        if(!ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.PlayedFirstRace))
        {
            StartCoroutine(FadeAndRemoveScreen());
        }
        else if(!ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.PlayedSecondRace))
        {
            StartCoroutine(GoToSecondFTUERace());
        }
        else if(!ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.ChosenName) || !NameEntryScreen.IsNameValid(ProfileManager.PlayerProfile.PlayerName, false))
        {
            StartCoroutine(FadeOutAndGoToNameEntry());
        }
        else
        {
            StartCoroutine(GoToEventFeed());
        }
    }
    
	/// <summary>
	/// Handles only Facebook logins and ignores other providers. It sends the user's ID and email
	/// to the server and downloads their profile picture.
	/// </summary>
	private static void FacebookLoginOK(HutchSocial.ESocialProvider socialProvider)
	{
		if(socialProvider != HutchSocial.ESocialProvider.k_eFacebook)
		{
			return;
		}

		SendFacebookIdToServer(HutchSocial.Get.FBLocalUserID, HutchSocial.Get.FBLocalUserEmail);

		SocialManager.Get.DownloadPlayerFacebookSprite();
	}

	/// <summary>
	/// Fades out the Facebook button after a Facebook login, while this screen is enabled.
	/// </summary>
	private void FacebookLoginOKGUI(HutchSocial.ESocialProvider socialProvider)
	{
		if(socialProvider != HutchSocial.ESocialProvider.k_eFacebook)
		{
			return;
		}

		StartCoroutine(FadeOutFacebookButtonCoroutine());
	}

	/// <summary>
	/// An empty ID logs an error and sends nothing. A null email is sent as an empty string. A
	/// successful response updates currency balances; an error response leaves them unchanged.
	/// </summary>
	public static void SendFacebookIdToServer(string fbId, string fbEmail)
	{
		if(!string.IsNullOrEmpty(fbId))
		{		
            string eventKey = "FacebookSetDetails";
            var gsLogEvent = new LogEventRequest().SetEventKey(eventKey);
		    gsLogEvent.SetEventAttribute("fbId", fbId);
            
            fbEmail = fbEmail??string.Empty;
            gsLogEvent.SetEventAttribute("fbEmail", fbEmail);

            gsLogEvent.SetMaxQueueTimeInSeconds(ServerRequestTimeouts.FacebookSetId_Request)
                .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.FacebookSetId_Request);

            gsLogEvent.LogResponse( Topic.Facebook, (LogEventResponse response)=>
            {
                if( response.HasErrors )
                {
                    return;
                }

                CurrencyManager.UpdateBalances( response );
            });

		}
		else
		{
			Debug.LogError(Topic.Facebook, "Facebook login OK, but our Id is null / empty!?");
		}
	}

	private IEnumerator<YieldInstruction> FadeOutFacebookButtonCoroutine()
	{
		// Blocks UI_FacebookLogin while the button fades out.
		FacebookLoginPressed = true;
		yield return new CoroutineLoop(0.4f, progress =>
		{
			// The loop can outlive the screen. Unity's null check skips the alpha change once the
			// screen is destroyed.
			if(this != null)
			{
				FacebookFadeGroup.alpha = 1f - progress;
			}
		}).Start();

		FacebookFadeGroup.gameObject.SetActive(false);
		FacebookLoginPressed = false;
	}

	/// <summary>
	/// The flag is reset within the same call, so this guard only blocks presses during a running
	/// fade.
	/// </summary>
	public void UI_FacebookLogin()
	{
		if(FacebookLoginPressed)
		{
			return;
		}

		FacebookLoginPressed = true;

		bool isLoggedIn = HutchSocial.Get.IsLoggedIn(HutchSocial.ESocialProvider.k_eFacebook);
		bool isAvailable = HutchSocial.Get.IsAvailable(HutchSocial.ESocialProvider.k_eFacebook);

		if(WantFacebookButton())
		{
			HutchSocial.Get.LogIn(HutchSocial.ESocialProvider.k_eFacebook);
		}

		FacebookLoginPressed = false;
	}

	public static void ShowPendingServerDialogs()
	{
		// Because this is an else-if chain, a later dialog waits for a following frame once an
		// earlier one has shown.
		if(ClientUsingOldVersion && !DisplayedOldVersionDialog)
		{
			ShowDialogBox(VersionControl.GetVersionTooOldDialogBoxSettings());
			DisplayedOldVersionDialog = true;
		}
		else if(ClientUsingTooNewVersion && !DisplayedTooNewVersionDialog)
		{
			ShowDialogBox(VersionControl.GetVersionTooNewDialogBoxSettings());
			DisplayedTooNewVersionDialog = true;
		}
		else
		{
			if(PlayerIsBanned && !DisplayedPlayerIsBannedDialog)
			{
				// DestroyOnAction has one entry, matching the single button added below.
				DialogBoxSettings m_type = new DialogBoxSettings
				{
					DisableAutoTranslate = true,
					Title = Language.Get("TEXT_COULD_NOT_CONNECT_DIALOG_TITLE"),
					Text = Language.Get("TEXT_USER_BANNED"),
					PrefabName = "DialogBox_Blank",
					UntranslatedAnalyticsText = "TEXT_USER_BANNED",
					DestroyOnAction = new bool[1]
				};
				DialogBoxSettings m_dialogBoxSettings = m_type;
				m_dialogBoxSettings.AddButton(string.Empty);
				ShowDialogBox(m_dialogBoxSettings);
				DisplayedPlayerIsBannedDialog = true;
			}
			else
			{
	            // The message is shown when the server version is newer than the profile's, and
	            // both title and text are set. For example, server 3 with profile 2 shows it. The
	            // texts are then cleared and 3 is saved to the profile.
	            if (ServerMOTDVersion > ProfileManager.PlayerProfile.MostRecentMOTDShown &&
	               !string.IsNullOrEmpty(ServerMOTD) &&
	               !string.IsNullOrEmpty(ServerMOTDTitle))
	            {
	                DialogBoxSettings m_type = new DialogBoxSettings
	                {
	                    DisableAutoTranslate = true,
	                    Title = ServerMOTDTitle,
	                    Text = ServerMOTD,
	                    PrefabName = "DialogBox_Blank",
	                    UntranslatedAnalyticsText = ServerMOTD,
	                };

	                DialogBoxSettings m_dialogBoxSettings = m_type;
	                m_dialogBoxSettings.AddButton("TEXT_OK", () =>
	                {
	                    AudioManager.PlaySfx(SFX.UI.Select);
	                }, true);
	                ShowDialogBox(m_dialogBoxSettings);
	                ServerMOTD = null;
	                ServerMOTDTitle = null;
	                ProfileManager.PlayerProfile.MostRecentMOTDShown = ServerMOTDVersion;
	                ProfileManager.Save();
	            }
			}
		}
	}
    
	public override bool OnAndroidBackButtonPressed()
	{
		// Opens the quit popup. Returning true marks the back press as handled.
		QuitUtilities.ShowPopup(null);
		return true;
	}

	private IEnumerator GoToEventFeed()
	{
		// The event feed and music start only after this screen has faded and been removed.
		yield return StartCoroutine(FadeAndRemoveScreen());
		ScreenManager.NewScreen<EventFeedScreen>();
		AudioManager.StartMusic();
	}

	public void UI_TermsAndConditions()
	{
		Application.OpenURL(TermsURL);
	}

	public void UI_PrivacyPolicy()
	{
		Application.OpenURL(PrivacyURL);
	}
    
	private static void Info(string format, params object[] args)
	{
	}

	private static void Warn(string format, params object[] args)
	{
		Debug.LogWarning(Topic.Boot, format, args);
	}

	private static void Error(string format, params object[] args)
	{
		Debug.LogError(Topic.Boot, format, args);
	}
}
