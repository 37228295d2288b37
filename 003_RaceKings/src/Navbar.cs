using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;


// The navbar displays current cash/premium, available Event and time (HUB screens only),
// and locations for quick switch to each of these sections:
//  - back button (where needed)
//  - location (for HUB screen)
//  - store
//  - profile/options
// This means the transition control for navbar is in the navbar itself, hence the flood of
// update calls from ScreenManager, where canvases are turned on/off, based on the component classes.
//
// Navbar will only be enabled for the top screen, and only disabled if the next top screen doesn't
// have a navbar. If the top screen has a navbar, then it will be enabled with its
// values updated.
//
// ----=====HOW TO MAKE NAVBAR TAPPABLE OUT OF THE BOX IN ANY CONTEXT ======----
//
// Naivgator and Navbar are both in the same canvas. This canvas has multiple Graphic Raycasters.
// Thus, we get the multiple raycasts feature where clicking on the navbar around the buttons will go
// under navbar - but in the same canvas - and find the navigator, tapping on that!
//
[RequireComponent(typeof(Canvas))]
public class Navbar : MonoBehaviour
{
	/// <summary>
	/// Each value is one bit, so sections combine. The loops below assume All covers a contiguous
	/// run of bits starting at bit 0.
	/// </summary>
	[Flags]
	public enum eSections
	{
		None = 0,
		BackButton = 1 << 0,
		Event = 1 << 1,
		Store = 1 << 2,
		Profile = 1 << 3,
		All = BackButton | Event | Store | Profile,  // all flags set.
	}

	// Constants
	public const int Width = 1136;
	public const int Height = 57;
	private const Topic LogTopic = Topic.Navbar;

	// Public members (subcomponents)
	// These are the values that are updated from this component.
	[NonSerialized] public long LastSoftCurrencyAmount; // accessible to Navigator BackButton delegate.
	[NonSerialized] public long LastHardCurrencyAmount; // accessible to Navigator BackButton delegate.

	[Header("Subcomponents")]
	[SerializeField] public CanvasGroup NavbarCanvasGroup;
	public Button BackButton;
	[SerializeField] GameObject BackButtonText; // child of back button
	
// EVENT BUTTON
	// one for each combination of model restricted/not class restricted/both/none
	[SerializeField] Image EventAllClasses; // Displayed when no class restriction applies
	[SerializeField] Image EventClassBG; // Displayed when a class restriction applies
	[SerializeField] Text EventClass; // Display the class restriction
	[SerializeField] Image ModelRestrictionIcon; // Displayed when the player doesn't own a car that's in the event (tick/cross over this icon appropriately)
	[SerializeField] Image ModelRestrictionTick; // Displayed on top of the model restriction icon when the player owns at least one of the permitted cars
	[SerializeField] Image ModelRestrictionCross; // Displayed on top of the model restriction icon when the player owns none of the permitted cars
	[SerializeField] Color ModelRestrictionBackgroundColor;

	// only visible if no user media.
	[SerializeField] HorizontalLayoutGroup EventInfo; // group so AlternateTextObjects don't have to be serialised
	[SerializeField] float EventInfoMaxWidth;

	[SerializeField] Text EventName; // name only
	[SerializeField] TimerDisplay EventTimer; // time til event end.
	public RankDisplay EventRank; // Rank in event

	[SerializeField] HorizontalLayoutGroup SessionInfo; // group so AlternateTextObjects don't have to be serialised
	[SerializeField] float SessionInfoMaxWidth;

	[SerializeField] Text SessionName;
	[SerializeField] TimerDisplay SessionTimer;

	[SerializeField] Text SoftCurrency; // Value only
	[SerializeField] Text HardCurrency; // Value only
	[SerializeField] ParticleSystem SoftCurrencyParticles;
	[SerializeField] ParticleSystem HardCurrencyParticles;
	[SerializeField] Button StoreButton;
	[SerializeField] Button SettingsButton;
	[SerializeField] Image Avatar;
	[SerializeField] float RankImageScale = 0.6f;
	
// LADDER INFO
	[Header("Ladder")]
	[SerializeField] Image LadderClassBG;
	[SerializeField] Text LadderClass;
	[SerializeField] Text LadderEventName; // may be double length
	[SerializeField] Text LadderProgress;

// CREWS INFO
	// turn this into the General Behind the Scenes End Date if we need it for General too.
	[Header("Crews")]
	[SerializeField] TimerDisplay TournamentEndDate;

	// Segments
	[Header("Segments")]
	[SerializeField] GameObject BlankSegment;
	[SerializeField] GameObject RankSegment;
	[SerializeField] GameObject CrewSegment;
	[SerializeField] GameObject EventSegment;
	[SerializeField] GameObject LadderSegment;
	[SerializeField] GameObject StoreSegment;

	// Button Glow
	Dictionary<eSections, ButtonGlow> ButtonGlows = new Dictionary<eSections, ButtonGlow>();

	// Events
	public Action OnBackButtonPressed; // register for this to do a custom back button action

	// Settings
	[Header("Settings")]
	[SerializeField] Color CappedColor;

	// Internal
	Sprite FacebookFSprite; // The original sprite we had on load, set by the user via the inspector.
	Sprite FacebookPlayerSprite; // The Facebook player sprite while we have one available, returns to FacebookSprite otherwise.
	Canvas NavbarCanvas;
	int LastAvatarID;
	UIScreen OptionsScreenReference;
	bool BackButtonIsEventButton; // flag to optimise performance - don't update text if unchanged.
	bool AlternatingEventInfo;
	bool AlternatingSessionInfo;
	Color DefaultCashColour;
	int LastLadderRaceNumber; // the number of ladder races you've completed
	int LastLadderLength;
	int LastRank = -1;
	int LastRankStage = -1;
	int LastRankTotalObjectivesAchieved = -1;
	bool LastRankAllPrizesCollected;


	// RANKS
	[Header("RankButton")]
	public Button RankButton;
	[SerializeField] Text RankText;
	[SerializeField] Image RankImage;
	[SerializeField] Image RankPulsingStar;
	[SerializeField] Image[] RankStars;
	[SerializeField] Image[] RankPips;

	private PlayerProfile Profile
	{
		get
		{
			return ProfileManager.PlayerProfile;
		}
	}

	// Lazy mode only. For full-on updates, call ::RaceEventChanged(raceEventBase) in your main screen logic.
	void Awake()
	{
		Info("Awake()");

		// static variables to register for/cache from.
		NavbarCanvas = GetComponent<Canvas>();

		// for Event Changes, like dropping back from a championship event into
		// individual PvP session stuff.
		RaceEventManager.CurrentRaceEventChanged += RaceEventChanged;

		// Zero out initial state.
		DefaultCashColour = SoftCurrency.color;

		// mildly dirtyyyyy one-frame hack to get the correct app facebook
		// sprite displayed instead of the whatever we point to in the inspector (if any, this widget is
		// prefabbed and used everywhere.)
		FacebookFSprite = Avatar.sprite; // presumes the avatar imagecomponent only starts off correct if there's no photo
	}

	/// <summary>
	/// The session subscription exists only while enabled, so both displays are refreshed here to
	/// catch up on changes missed while disabled.
	/// </summary>
	void OnEnable()
	{
		Info("OnEnable()");
		RaceEventChanged(RaceEventManager.CurrentRaceEventBase);
		OnSessionChanged(); // this is resilient against null current event.
		SessionManager.OnChanged += OnSessionChanged;
	}

	private void OnDisable()
	{
		Info("OnDisable()");
		SessionManager.OnChanged -= OnSessionChanged;
	}

	/// <summary>
	/// The race event subscription is made in Awake and outlives disable, so it is dropped only
	/// here.
	/// </summary>
	void OnDestroy()
	{
		RaceEventManager.CurrentRaceEventChanged -= RaceEventChanged;
	}

	public bool IsInRankScreenMode
	{
		get
		{
			return RankSegment.activeSelf;
		}
	}

	public bool IsInCrewScreenMode
	{
		get
		{
			return CrewSegment.activeSelf;
		}
	}

	// Start - full initialisation is here, by default.
	void Start()
	{
		Info("Navbar START!");

		// this is so the navigator can have access so the owner screen doesn't need to spread the variable everywhere
		LastSoftCurrencyAmount = Profile.CurrentCash;
		SoftCurrency.text = LastSoftCurrencyAmount.Scale(false, 4);

		LastHardCurrencyAmount = Profile.CurrentPremium;
		HardCurrency.text = LastHardCurrencyAmount.Scale(false, 4);

		// These aren't really event related anymore.
		RaceEventChanged(RaceEventManager.CurrentRaceEventBase);
		OnSessionChanged();

		UpdateAvatarSprite(true);
		LastAvatarID = Profile.AvatarID;
		SetNavbarState(ScreenManager.ScreenStack); // this really belongs in awake
	}

	/// <summary>
	/// With init true, a missing photo loads the numbered avatar unless Facebook can supply one.
	/// Later, a photo that disappears reverts to the sprite captured in Awake.
	/// </summary>
	void UpdateAvatarSprite(bool init)
    {
		var avatarSprite = SocialManager.Get.PlayerFacebookSprite;
		if (avatarSprite != null)
		{
			Avatar.sprite = avatarSprite;
			FacebookPlayerSprite = avatarSprite;
		}
		else if (init)
		{
			// Only set to default sprite on startup, otherwise revert to existing state
			var isFBEnabled = HutchSocial.Get.IsAvailable(HutchSocial.ESocialProvider.k_eFacebook);

			if (!isFBEnabled || !SocialManager.Get.FacebookEnabled)
			{
				Avatar.sprite = Resources.Load<Sprite>("avatar_" + Profile.AvatarID);
			}
		}
		else if ( FacebookPlayerSprite != null )
		{
			// started with photo now cleared
			// reset to default
			FacebookPlayerSprite = null;
			Avatar.sprite = FacebookFSprite;
		}
	}

// Real time stuff updated every frame.
	void Update()
	{
		UpdateAvatarSprite(false);

		// slightly hacky colour change for capped cash - it will show towards the end randomly,
		// which may or may not work well with already colour formattedtext.
		SoftCurrency.color = Profile.CurrentCash < CurrencyManager.CashLimit ? DefaultCashColour : CappedColor;

		if ( Profile.CurrentCash != LastSoftCurrencyAmount )
		{
			// Particles play only for gains, while a drop still animates the number. The cached
			// amount is updated at once so the next frame does not restart the animation.
			if ( Profile.CurrentCash > LastSoftCurrencyAmount )
			{
				SoftCurrencyParticles.Play();
			}
			Action onComplete = () => { SoftCurrencyParticles.Stop(); };
			SoftCurrency.BeginAccumulationAnimation(string.Empty, LastSoftCurrencyAmount, Profile.CurrentCash, 1.0f, true, string.Empty, onComplete);
			LastSoftCurrencyAmount = Profile.CurrentCash;
		}
		if ( Profile.CurrentPremium != LastHardCurrencyAmount )
		{
			if ( Profile.CurrentPremium > LastHardCurrencyAmount )
			{
				HardCurrencyParticles.Play();
			}
			Action onComplete = () => { HardCurrencyParticles.Stop(); };
			HardCurrency.BeginAccumulationAnimation(string.Empty, LastHardCurrencyAmount, Profile.CurrentPremium, 1.0f, true, string.Empty, onComplete);
			LastHardCurrencyAmount = Profile.CurrentPremium;
		}

		if ( LastAvatarID != Profile.AvatarID )
		{
			LastAvatarID = Profile.AvatarID;
			// A Facebook photo, when present, takes precedence over the numbered avatar resource.
			Avatar.sprite = SocialManager.Get.PlayerFacebookSprite ?? Resources.Load<Sprite>("avatar_" + Profile.AvatarID);
		}

		if ( RaceEventManager.CurrentRaceEvent != null )
		{
			int endTime = SessionHelpers.SessionEndTime(RaceEventManager.CurrentRaceEvent);
			SessionTimer.SetEnd(endTime);
		}

		// No need to do this every frame, but this is light weight anyway
		if ( RaceEventManager.CurrentLadderRaceEvent != null )
		{
			string eventName = RaceEventManager.CurrentRaceEventBase.EventName;
			var ladderData = ProfileManager.PlayerProfile.LadderProgressData;
			int raceCount = 1;
			int ladderLength = RaceEventManager.CurrentLadderRaceEvent.Length;

			// LadderProgressData will be empty until you first complete a race, so use the default
			// of 1/5 until then.
			if ( ladderData.ContainsKey(eventName) )
			{
				// The saved value counts completed races, so the race shown is one more.
				raceCount = ladderData[eventName] + 1;
			}

			// The cached race number starts at 0 and raceCount is at least 1, so the first ladder
			// frame always writes the text.
			if ( raceCount != LastLadderRaceNumber || ladderLength != LastLadderLength )
			{
				// The count is clamped so a finished ladder reads 5/5, not 6/5, for a ladder of 5.
				LadderProgress.text = string.Format("{0}/{1}", Mathf.Min(raceCount, ladderLength), ladderLength);
				LastLadderRaceNumber = raceCount;
				LastLadderLength = ladderLength;
			}
		}

		// Back button is not instant, just a visual indicator until we work out the final direction swipe stuff.
		UIScreen currentScreen = ScreenManager.TopScreen;
		// The Hub labels the back button as Events and the listed screens label it Back. Any other
		// screen keeps whichever label was last set.
		if ( currentScreen is HubScreen )
		{
			SetBackButtonTextToEvent(true);
		}
		else if ( currentScreen is UpgradesScreen
				|| currentScreen is MyCarsScreen
				|| currentScreen is DealerScreen
				|| currentScreen is HubScreenPhoto
				|| currentScreen is ShopScreen
				|| currentScreen is CashConversionScreen
				|| currentScreen is IAPScreen
				|| currentScreen is VaultScreen
				|| currentScreen is ServicingScreen
				|| currentScreen is LeaderboardScreen
				|| currentScreen is GoalsScreen
				|| currentScreen is ProfileScreen
				|| currentScreen is WagerScreen
				|| currentScreen is RankScreen )
		{
			SetBackButtonTextToEvent(false);
		}

		// Don't show store button interactability on these screens where it's an extraneous signpost of navigation.
		StoreButton.interactable = !(currentScreen is ShopScreen || 
		                             currentScreen is IAPScreen   	|| 
		                             currentScreen is CashConversionScreen);
		UpdateRankButton();

		// Both info panels flip every two seconds and stay in step. For example, seconds 0 to 1.99
		// give 0 (timer shown), 2 to 3.99 give 1 (name shown), 4 gives 2 (timer again).
		bool showSessionPanel = (int)(Time.realtimeSinceStartup * 0.5f) % 2 == 0;

		// Alternation switches on once the group's preferred width reaches its maximum and is
		// never switched off here. A panel that fits keeps both name and timer visible.
		if ( !AlternatingEventInfo )
		{
			if ( EventInfo.preferredWidth >= EventInfoMaxWidth )
			{
				AlternatingEventInfo = true;
			}
		}
		else
		{
			EventName.enabled = !showSessionPanel;
			EventTimer.Timer.enabled = showSessionPanel;
		}

		if ( !AlternatingSessionInfo )
		{
			if ( SessionInfo.preferredWidth >= SessionInfoMaxWidth )
			{
				AlternatingSessionInfo = true;
			}
		}
		else
		{
			SessionName.enabled = !showSessionPanel;
			SessionTimer.Timer.enabled = showSessionPanel;
		}
		
		// Tick and cross are re-evaluated every frame, but only while the model restriction icon
		// is showing.
		if ( ModelRestrictionIcon.gameObject.activeSelf && RaceEventManager.CurrentRaceEvent != null )
		{
			bool eligible = RaceEventManager.CurrentRaceEvent.IsPlayerEligibleInAnyOwnedCar();
			ModelRestrictionTick.gameObject.SetActive(eligible);
			ModelRestrictionCross.gameObject.SetActive(!eligible);
		}
	}

	void UpdateRankButton()
	{
		// The rank button unlocks only after the first race has been played.
		RankButton.interactable = Profile.IsOnboardingFlagSet(eOnboardingFlag.PlayedARace);

		PlayerRank rank = ProfileManager.PlayerProfile.Rank;
		int newRank = rank.Rank;
		int newRankStage = rank.Stage;
		// The running objective count spans all stages at three per stage. For example, stage 2
		// with 1 objective achieved gives (2 - 1) * 3 + 1 = 4.
		int newTotalObjectives = (newRankStage - 1) * 3 + RankManager.NumObjectivesAchieved();
		bool newAllObjectives = RankManager.AllObjectivesAchieved();
		bool newAllPrizes = RankManager.AllPrizesCollected();

		// This returns before any visuals change and leaves the cached values alone, so everything
		// is redrawn on the first frame the assets are present. Interactability is still set
		// above.
		if ( RankAssets.Instance == null )
		{
			return;
		}

		if ( newRank != LastRank )
		{
			// Ranks are 1-based: rank 1 uses icon 0.
			Sprite s = RankAssets.Instance.RankIcons[newRank - 1];
			RankImage.sprite = s;
			RankImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, s.texture.width * RankImageScale);
			RankImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, s.texture.height * RankImageScale);
			RankText.text = Language.Get("TEXT_RANK_NAME_" + newRank);
			LastRank = newRank;
		}

		if ( newRankStage != LastRankStage || newAllPrizes != LastRankAllPrizesCollected )
		{
			for (int i = 0 ; i < RankStars.Length ; ++i )
			{
				// Stars before the current stage are full. The current stage's star fills only
				// once all its prizes are collected. For example, stage 3 without prizes gives
				// stars 0 and 1 full and star 2 empty.
				RankStars[i].sprite = (i < newRankStage - 1 || (i == newRankStage - 1 && newAllPrizes)) ? RankAssets.Instance.RankStar : RankAssets.Instance.RankStarEmpty;
			}
			LastRankStage = newRankStage;
			LastRankAllPrizesCollected = newAllPrizes;
		}

		if ( newTotalObjectives != LastRankTotalObjectivesAchieved )
		{
			for (int i = 0 ; i < RankPips.Length ; ++i )
			{
				// Pips are coloured in groups of three, one group per stage: indices 0-2 use Pip1,
				// 3-5 use Pip2, 6 and up use Pip3.
				if ( i < newTotalObjectives )
				{
					if ( i < 3 )
					{
						RankPips[i].sprite = RankAssets.Instance.RankPip1;
					}
					else if ( i < 6 )
					{
						RankPips[i].sprite = RankAssets.Instance.RankPip2;
					}
					else
					{
						RankPips[i].sprite = RankAssets.Instance.RankPip3;
					}
				}
				else
				{
					RankPips[i].sprite = RankAssets.Instance.RankPipEmpty;
				}
			}

			// The last filled pip animates whenever the count changes. Because the cached count
			// starts at -1, this also runs on the first update when the count is above zero.
			if ( newTotalObjectives > 0 )
			{
				// run animation on star that was just added
				Image newPip = RankPips[newTotalObjectives - 1];
				CoroutineLoop coroutineLoop = new CoroutineLoop(0.4f, delegate(float duration)
				{
					newPip.color = new Color(1, 1, 1, duration);
					// Scale overshoots, then settles. At 0 it is 0, at 0.5 it is about 1.25, and
					// at 1 it is 1.
					float scale = Mathf.Sin(duration * Mathf.PI) * 0.75f + duration;
					newPip.transform.localScale = new Vector3(scale, scale, 1);
				});
				coroutineLoop.Start();
			}

			LastRankTotalObjectivesAchieved = newTotalObjectives;
		}

		bool showPulsingStar = newAllObjectives && !newAllPrizes;
		RankPulsingStar.enabled = showPulsingStar;

		if ( showPulsingStar )
		{
			// The stage is 1-based here, so it must lie between 1 and the number of stars.
			RankPulsingStar.transform.position = RankStars[newRankStage-1].transform.position;
			// Alpha swings between 0 and 1 about every 0.79 seconds (2π/8). Scale follows it
			// between 0.75 and 1.25.
			float pulse = Mathf.Sin(Time.realtimeSinceStartup * 8.0f) * 0.5f + 0.5f;
			RankPulsingStar.color = new Color(1, 1, 1, pulse);
			float scale = pulse * 0.5f + 0.75f;
			RankPulsingStar.transform.localScale = new Vector3(scale, scale, 1);
		}
	}

	/// <summary> Shortcut keys for key access from other screens.</summary>
	public void HandleKeyPresses()
	{
		RankButton.ClickOnKey(KeyCode.Alpha0);
		StoreButton.ClickOnKey(KeyCode.Minus);
		SettingsButton.ClickOnKey(KeyCode.Equals);
	}

	/// <summary>
	/// <para>Shows or hides the navbar, particularly gray buttons, when there is an opaque screen on
	/// top that has a navbar or not.</para>
	/// Responds to changes in screen_stack.
	/// </summary>
	public void SetNavbarState(List<UIScreen> screenStack)
	{
		// This may miss the case where .. optionsscreen pushes loadingscreen on top, and goes 3 back, to storescreen?
		// trust screenstack to always end with opaque screen
		bool isSet = false;
		// The stack is walked from the top. Each visited screen's first canvas camera is taken in
		// turn, so the camera used is the one from the screen where the walk stops. The first
		// screen that has a navbar, or is opaque, decides visibility.
		for ( int i = screenStack.Count - 1 ; i >= 0 ; --i )
		{
			if ( screenStack[i].Canvases.Count > 0 )
			{
				if ( screenStack[i].Canvases[0] != null )
				{
					NavbarCanvas.worldCamera = screenStack[i].Canvases[0].worldCamera;
					if ( NavbarCanvas.worldCamera != null )
					{
						// Obtuse. These are just the magic values that make it appear in ortho and oblique mode!!!
						NavbarCanvas.planeDistance = NavbarCanvas.worldCamera.orthographic ? 0 : 515;
					}
				}
			}
			else
			{
				Error("Navbar falling back to Overlay render mode because the topmost screen doesn't have a canvas! Whaaaat?!");
				NavbarCanvas.worldCamera = null;
			}
			// HasNavbar is set in checked Awake() of UIScreen.
			if ( screenStack[i].HasNavbar )
			{
				SetBackButtonEnabled( screenStack[i].NavbarHasBackButton );
				// A navbar owned by a screen lower in the stack is shown but takes no input.
				if ( i == screenStack.Count - 1 )
				{
					Info("Navbar ON and ENABLED!");
					NavbarCanvasGroup.interactable = true;
					NavbarCanvasGroup.blocksRaycasts = true;
				}
				else
				{
					Info("Navbar ON but DISABLED!");
					NavbarCanvasGroup.interactable = false;
					NavbarCanvasGroup.blocksRaycasts = false;
				}
				gameObject.SetActive(true);
				isSet = true;
				break;
			} // no navbar on this screen
			else if ( screenStack[i].IsOpaque )
			{
				Info("Navbar OFF!");
				gameObject.SetActive(false);
				isSet = true;
				break;
			} // transparent screen, eg loading screen. Keep looking.
		}
		// A stack that is empty, or holds only transparent screens without a navbar, hides the
		// navbar.
		if ( !isSet )
		{
			Info("No screens/all transparent screens with no navbar: Navbar OFF!");
			gameObject.SetActive(false);
		}
	}

	public void SetBackButtonEnabled(bool enabled)
	{
		Info( "{0} back button", !enabled? "Disabling" : "Enabling");
		BackButton.interactable = enabled;
		BackButtonText.SetActive(enabled);
	}

	public void SetBackButtonTextToEvent(bool isEventButton)
	{
		// The flag starts false, so a first call with false leaves the label as authored in the
		// prefab.
		if ( BackButtonIsEventButton == isEventButton )
		{
			// Skip. No change unneeded.
			return;
		}

		string tag = !isEventButton ? "TEXT_NAVBAR_BACK_BUTTON" : "TEXT_HUB_SCREEN_MENU_EVENTS";
		TextLocalised backButtonTextObject = BackButtonText.GetComponentInChildren<TextLocalised>(true);
		backButtonTextObject.text = tag;
		BackButtonIsEventButton = isEventButton;
	}

	public void SetSectionsInteractable(eSections sections)
	{
		// Visits the single bits 1, 2, 4 and 8, and stops at 16 because it lies outside All. Any
		// section not in the mask becomes non-interactable.
		for ( int i = 1 ; (i & (int)eSections.All) != 0 ; i <<= 1 )
		{
			// Take out and Reduce strings in the tutorial. Restrict the ability of the Back button.
			Button section_button = GetSectionButton((eSections) i);
			if ( section_button != null )
			{
				section_button.interactable = ( ((int)sections & i) != 0 );
			}
		}
	}

	/// <summary>
	/// The section must be exactly one flag. Any other value gives no button, and dereferencing it
	/// throws.
	/// </summary>
	public void HighlightSection(eSections section, string text, MessageBoxType type = MessageBoxType.Plain)
	{
		ObjectHighlight.Data highlight = new ObjectHighlight.Data
		{
			Target = GetSectionButton(section).gameObject,
			Text = text,
			BoxType = type
		};
		// Taking this action in the same frame as screen transition can cause the hit box to bleed,
		// which screws it. May also be due to the fact that we could be setting at the same time that the navbar
		// was disabled from the LeaderboardScreen transition.
		DeferredAction.InvokeNextFrame(()=>
		                               {
			ScreenManager.ScreenBlanker.HighlightObject(highlight);
		}
		                              );
	}

	// For use via TutorialUIHook2
	public void AddSectionGlow(eSections sections)
	{
		for ( int i = 1 ; (i & (int)eSections.All) != 0 ; i <<= 1 )
		{
			eSections thisSection = (eSections)i;
			if ( (thisSection & sections) != 0 )
			{
				// Should only be on if true.
				// We remove these glows from the screen blanker way below when UI_OptionsButton is called

				// Take out and Reduce strings in the tutorial. Restrict the ability of the Back button.
				Button section_button = GetSectionButton(thisSection);
				if ( section_button != null )
				{
					// Dictionary.Add throws if the section already has a glow, so glows must be
					// removed before being added again.
					ButtonGlows.Add(thisSection, ScreenManager.MakeAreaGlow(section_button));
				}
			}
		}
	}

	// Can be called without a Add/Remove pair for clear all.
	public void RemoveSectionGlow(eSections sections)
	{
		for ( int i = 1 ; (i & (int)eSections.All) != 0 ; i <<= 1 )
		{
			eSections thisSection = (eSections) i;

			ButtonGlow buttonGlow;
			if (ButtonGlows.TryGetValue(thisSection, out buttonGlow))
			{
				// The glow object is destroyed before its entry is dropped, so no reference to it
				// remains.
				Destroy(buttonGlow.gameObject);
				ButtonGlows.Remove(thisSection);
			}
		}
	}

	private void OnSessionChanged()
    {
		if( RaceEventManager.CurrentRaceEvent != null )
		{
			var trackToLoad = SimpleSingleton<SessionManager>.Instance.CurrentTrackData(RaceEventManager.CurrentRaceEvent).TrackName.ToUpper();
			SessionName.text = TrackNames.GetLocalisedTrackName(trackToLoad).ToUpper();
		}
	}

	// Updates text appropriately.
	// must remain public, is bound to a StateManager event.
	public void RaceEventChanged(RaceEventBase raceEventBase)
	{
		// A NullReferenceException from any branch is recorded instead of propagating to the
		// event's other subscribers. Whatever was set before the throw stays on screen.
		try
		{
            // The Rank and Teams screens take precedence over the type of the current event.
            if (ScreenManager.TopScreen is RankScreen)
            {
                RaceEventChangedToRankScreen();
            }
			else if ( ScreenManager.TopScreen is TeamsScreen ) // if on Teams Screen, show Crew stuff.
			{
				RaceEventChangedToCrewScreen();
			}
			else if ( raceEventBase is RaceEvent )
			{
				RaceEventChangedToNormalEvent(raceEventBase);
			}
			else if ( raceEventBase is LadderRaceEvent )
			{
				RaceEventChangedToLadderEvent(raceEventBase);
			}
			else
			{
				RaceEventChangedToNoEvent();
			}
		}
		catch( NullReferenceException e )
		{
            CrashlyticsExtensions.RecordException(LogTopic, e, "RaceEventChanged()");
		}
	}

    private void RaceEventChangedToRankScreen()
    {
        Info("Rank screen active");

        EventTimer.SetActive(false);
        SessionTimer.SetActive(false);
        EventName.text = string.Empty;
        LadderEventName.text = string.Empty;

        BlankSegment.SetActive(false);
        RankSegment.SetActive(true);
        CrewSegment.SetActive(false);
        EventSegment.SetActive(false);
        LadderSegment.SetActive(false);
		SessionName.gameObject.SetActive(false);
    }

	private void RaceEventChangedToCrewScreen()
	{
		Info("Crew screen active");

		EventTimer.SetActive(false);
		SessionTimer.SetActive(false);
		EventName.text = string.Empty;
		LadderEventName.text = string.Empty;

		BlankSegment.SetActive(false);
		RankSegment.SetActive(false);
		CrewSegment.SetActive(TournamentUtilities.HasTournamentEndDataFromServer);
		EventSegment.SetActive(false);
		LadderSegment.SetActive(false);
		SessionName.gameObject.SetActive(false);

		TournamentEndDate.SetEnd(TournamentUtilities.GetCurrentTournamentEndDate());
	}

	private void RaceEventChangedToNormalEvent(RaceEventBase raceEventBase)
	{
		Info("Race event changed to {0} (Normal Event)", raceEventBase.EventName.Quote(false, false));

		EventTimer.SetActive(true);
		EventTimer.SetEnd(raceEventBase.EndDate);
		SessionTimer.SetActive(true);
		SessionTimer.SetEnd(SessionHelpers.SessionEndTime(raceEventBase as RaceEvent));
		// A session that ends before the event is labelled as a track change. Otherwise it is
		// labelled as the event ending.
		SessionTimer.Prefix = (SessionTimer.End != EventTimer.End) ? "TEXT_SESSION_CHANGEOVER_TRACK_CHANGE" : "TEXT_RACEEVENT_ENDS";
		// remove nospace characters for display purposes.
		EventName.text = Language.Get(raceEventBase.LocalisedTextTag).Replace( "<size=\"1\"> </size>", string.Empty);
		// Names longer than 22 characters are cut to 22 and suffixed, giving at most 25
		// characters.
		if ( EventName.text.Length > 22 )
		{
			EventName.text = EventName.text.Substring(0, 22) + "...";
		}

		BlankSegment.SetActive(false);
		RankSegment.SetActive(false);
		CrewSegment.SetActive(false);
		EventSegment.SetActive(true);
		SessionName.gameObject.SetActive(true);
		LadderSegment.SetActive(false);

		List<RaceEvent.Restriction> raceEventClassRestrictions = raceEventBase.Restrictions.FindAll(x => x.Type == RaceEvent.Restriction.eType.Class);
		List<RaceEvent.Restriction> raceEventModelRestrictions = raceEventBase.Restrictions.FindAll(x => x.Type == RaceEvent.Restriction.eType.CarModel);

		// Restriction Icons
		ModelRestrictionIcon.gameObject.SetActive(false);
		ModelRestrictionTick.gameObject.SetActive(false);
		ModelRestrictionCross.gameObject.SetActive(false);
		EventClassBG.gameObject.SetActive(false);
		EventAllClasses.gameObject.SetActive(false);
		EventClass.gameObject.SetActive(false);

		EventClassBG.color = Colours.GetClassColour(String.Empty);
		
		// The class badge needs exactly one class restriction. With two or more and no model
		// restriction, the all-classes icon is shown.
		if ( raceEventClassRestrictions.Count == 1 )
		{
			// class restriction
			EventClassBG.gameObject.SetActive(true);
			EventClass.text = raceEventClassRestrictions[0].Condition1;
			EventClass.gameObject.SetActive(true);
			EventClassBG.color = Colours.GetClassColour(raceEventClassRestrictions[0].Condition1);
		}
		else if ( raceEventModelRestrictions.Count > 0 )
		{
			// cars restriction
			EventClassBG.gameObject.SetActive(true);
			ModelRestrictionIcon.gameObject.SetActive(true);
			EventClassBG.color = ModelRestrictionBackgroundColor;
		}
		else
		{
			// no restrictions
			EventAllClasses.gameObject.SetActive(true);
		}

		EventRank.Refresh(raceEventBase);
	}

	private void RaceEventChangedToLadderEvent(RaceEventBase raceEventBase)
	{
		Info("Race event changed to {0} (Ladder Event)", raceEventBase.EventName.Quote(false, false));

		LadderRaceEvent lre = raceEventBase as LadderRaceEvent;
		RaceEvent.Restriction classRestriction = lre.Restrictions.Find((RaceEvent.Restriction restriction) =>
		{
			return restriction.Type == RaceEvent.Restriction.eType.Class;
		});

		// Without a class restriction, the ladder class text and colour keep their previous
		// values.
		if ( classRestriction != null )
		{
			LadderClass.text = classRestriction.Condition1;
			LadderClassBG.color = Colours.GetClassColour(classRestriction.Condition1);
		}

		LadderEventName.text = Language.Get(raceEventBase.LocalisedTextTag).ToUpperInvariant();

		EventTimer.SetActive(false);
        SessionTimer.SetActive(false);
		BlankSegment.SetActive(false);
		RankSegment.SetActive(false);
		CrewSegment.SetActive(false);
		EventSegment.SetActive(false);
		LadderSegment.SetActive(true);
	}

	private void RaceEventChangedToNoEvent()
	{
		Info("Race event cleared");

		EventTimer.SetActive(false);
		SessionTimer.SetActive(false);
		EventName.text = string.Empty;
		LadderEventName.text = string.Empty;

		BlankSegment.SetActive(true);
		RankSegment.SetActive(false);
		CrewSegment.SetActive(false);
		EventSegment.SetActive(false);
		LadderSegment.SetActive(false);
		SessionName.gameObject.SetActive(false);
	}

	// Returns the button that belongs to a single section.
	public Button GetSectionButton(eSections section)
	{
		switch ( section )
		{
			case eSections.BackButton: return BackButton;
			case eSections.Event: return EventSegment.GetComponent<Button>();
			case eSections.Store: return StoreSegment.GetComponentInChildren<Button>();
			// Note that this is not a button but works since we're not also highlighting the back button in the same batch of sections.
			case eSections.Profile: return Avatar.GetComponent<Button>();
		}

		return null;
	}

	public void UI_BackButton()
	{
		// Assume responsibility for this regardless of owner
		RemoveSectionGlow(eSections.All);
		// Both handlers run: the registered handler first, then the top screen's own.
		if ( OnBackButtonPressed != null )
		{
			OnBackButtonPressed(); // preempt any further action (back button only).
		}
		ScreenManager.TopScreen.OnBackButtonPressed();
	}

	public void UI_ProfileButton()
	{
		// Assume responsibility for this regardless of owner
		if (!SocialManager.Get.FacebookEnabled)
		{
			return;
		}

		bool loggedIn = HutchSocial.Get.IsLoggedIn(HutchSocial.ESocialProvider.k_eFacebook);
		bool available = HutchSocial.Get.IsAvailable(HutchSocial.ESocialProvider.k_eFacebook);

		// Login starts only when Facebook is enabled, available and not yet logged in. Otherwise
		// the press does nothing and the glows stay.
		if (loggedIn || !available)
		{
			return;
		}

		RemoveSectionGlow(eSections.All);

		HutchSocial.Get.LogIn(HutchSocial.ESocialProvider.k_eFacebook, false, false);
	}

	// Assume switching context, potentially on the next navbar?
	public void UI_OptionsButton()
	{
		RemoveSectionGlow(eSections.All);
		// The first press opens the profile screen and keeps it, and the next press removes that
		// same screen.
		if ( OptionsScreenReference == null )
		{
			OptionsScreenReference = ScreenManager.NewScreen<ProfileScreen>(true, true, null, false);
		}
		else
		{
			ScreenManager.RemoveScreen(OptionsScreenReference, true);
		}
	}

	// May not need to Remove Glow since it will predictably vanish behind the overlay.
	public void UI_Store()
	{
		RemoveSectionGlow(eSections.All);
		ScreenManager.NewScreen<ShopScreen>(false, true, null, false);
	}

	public void UI_RankScreen()
	{
		// This keeps a second RankScreen from being pushed on top of one already showing.
		if ( ScreenManager.TopScreen.GetType() != typeof(RankScreen) )
		{
			ScreenManager.NewScreen<RankScreen>(false, true, null, true);
		}
	}

	#region Debug Functions
	/// <summary>
	/// Empty, so Info calls produce no output.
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
	#endregion

}
