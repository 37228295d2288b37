/*
 * Shows the pre-race versus screen comparing the local player with the opponent, then drives
 * loading into the race. LoadVersusScreenAndWaitForAnimFinish is the entry point: it loads an
 * empty scene, renders both car snapshots into static fields, opens this screen and waits until
 * VersusAnimFinished is set. Start fills every label from the profile and RaceInfo and takes over
 * the cached snapshots. The animation event Anim_VersusAnimFinished either sets the flag directly
 * or runs a two-step edge tutorial that sets it at the end. AdvanceToRace then tunes AI lap times,
 * loads the track and starts the networked race, returning to the garage on failure.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class VersusScreen : UIScreen
{
	/// <summary>
	/// Polled by LoadVersusScreenAndWaitForAnimFinish. It is set either at the end of the intro
	/// animation or by UI_FinishFTUE once the tutorial is done.
	/// </summary>
	public bool VersusAnimFinished { get; private set; }

	[SerializeField] private Text EventName = null;
	[SerializeField] private Text TrackName = null;
	[SerializeField] private Text WagerAmount = null;
	
	[SerializeField] private GameObject LocalPlayerTeamsParent = null;
	[SerializeField] private GameObject OpponentTeamsParent = null;
	[SerializeField] private Text LocalPlayerTeamName = null;
	[SerializeField] private Text OpponentTeamName = null;
	[SerializeField] private Text LocalPlayerTeamPosition = null;
	[SerializeField] private Text OpponentTeamPosition = null;

	[SerializeField] private Image LocalPlayerAvatar = null;
	[SerializeField] private Image OpponentAvatar = null;
	[SerializeField] private Text LocalPlayerName = null;
	[SerializeField] private Text OpponentName = null;
	[SerializeField] private Image LocalPlayerRank = null;
	[SerializeField] private Image OpponentRank = null;
	[SerializeField] private Text LocalPlayerCarName = null;
	[SerializeField] private Text OpponentCarName = null;
	[SerializeField] private Text LocalPlayerCarClass = null;
	[SerializeField] private Text OpponentCarClass = null;
	[SerializeField] private RarityPanel LocalPlayerCarRarity = null;
	[SerializeField] private RarityPanel OpponentCarRarity = null;
	[SerializeField] private Image LocalPlayerCarClassBG = null;
	[SerializeField] private Image OpponentCarClassBG = null;

	[SerializeField] private Image LocalCarSnapshot = null;
	[SerializeField] private Image OpponentCarSnapshot = null;
	[SerializeField] private Canvas VersusCanvas = null;

	[SerializeField] private GameObject SessionInfo = null;
	[Header("Session Edge")]
	[SerializeField] private Text LocalPlayerSessionRatingText = null;
	[SerializeField] private Text LocalPlayerEdgeBoostText = null;
	[SerializeField] private Text OpponentSessionRatingText = null;
	[SerializeField] private Text OpponentEdgeBoostText = null;

	[SerializeField, Header("FTUE")]
	private GameObject EdgeFTUE = null;

	[Header("Ladders")]
	[SerializeField]
	private GameObject AILadderInfo = null;
	[SerializeField]
	private DifficultyBar Difficulty = null;
	[SerializeField]
	private Text OpponentNumber = null;

	/// <summary>
	/// Filled in Start from every child object, so ParticleSystemsFinished must not be called
	/// before Start has run.
	/// </summary>
	private ParticleSystem[] ParticleSystems;
	
	/// <summary>
	/// Static because the snapshot callbacks can fire before this screen exists. Start consumes
	/// these textures and then clears them.
	/// </summary>
	private static Texture2D CachedLocalCarSnapshot;
	private static Texture2D CachedOpponentCarSnapshot;
	/// <summary>
	/// Set by the snapshot callbacks whether or not the render succeeded, so the wait loop still
	/// ends when a render fails.
	/// </summary>
	private static bool LocalCarSnapshotDone;
	private static bool OpponentCarSnapshotDone;

	protected override void Start()
	{
		base.Start();
		AnalyticsManager.OnVersusScreen();

		VersusCanvas.renderMode = RenderMode.ScreenSpaceCamera;
		VersusCanvas.worldCamera = ScreenManager.ScreenManagerCamera;
		VersusCanvas.planeDistance = 0.0f;

		EventName.text = Language.Get(RaceEventManager.CurrentRaceEventBase.LocalisedTextTag);
		string trackNameId = SessionManager.Instance.CurrentTrackData( RaceEventManager.CurrentRaceEventBase ).TrackName.ToUpper();
		TrackName.text = TrackNames.GetLocalisedTrackName( trackNameId );
		// The displayed wager is double the player's stake: a bet of 500 shows the scaled value of
		// 1000. A bet of zero or less shows the versus label instead.
		WagerAmount.text = RaceInfo.CurrentBet <= 0 ? Language.Get("TEXT_VERSUS_SCREEN_VERSUS") : Currency.ScaleSoft(RaceInfo.CurrentBet * 2, true);

		// Safety checks on Opponent Avatar index, may have been received corrupted
		if(RaceInfo.OpponentAvatarID < 1 || RaceInfo.OpponentAvatarID > 21)
		{
			RaceInfo.OpponentAvatarID = Random.Range(1, 21);
		}

		LocalPlayerName.text = ProfileManager.PlayerProfile.UnfilteredPlayerName;
		if( !string.IsNullOrEmpty(TeamManager.TeamName) && TeamManager.TeamGlobalRank > 0 )
		{
			LocalPlayerTeamsParent.SetActive( true );
			LocalPlayerTeamName.text = TeamManager.TeamName;
			LocalPlayerTeamPosition.text = Language.Format ("TEXT_TEAMS_VERSUS_SCREEN_POSITION", TeamManager.TeamGlobalRank);
		}
		else
		{
			LocalPlayerTeamsParent.SetActive(false);
			LocalPlayerTeamName.text = string.Empty;
			LocalPlayerTeamPosition.text = string.Empty;
		}
		// Player ranks are one-based, so rank 1 uses RankIcons[0].
		LocalPlayerRank.sprite = RankAssets.Instance.RankIcons[ProfileManager.PlayerProfile.Rank.Rank - 1];
		LocalPlayerCarName.text = ProfileManager.PlayerProfile.GetActiveCar().CarInstance.Item.FullName;
		LocalPlayerCarClass.text = CarPerformanceParams.VisibleClass(ProfileManager.PlayerProfile.GetActiveCar().CarInstance);
		LocalPlayerCarClassBG.color = Colours.GetClassColour(CarPerformanceParams.VisibleClass(ProfileManager.PlayerProfile.GetActiveCar().CarInstance));
		if (LocalPlayerCarRarity)
		{
			LocalPlayerCarRarity.SetRating(ProfileManager.PlayerProfile.GetActiveCar().CarInstance.Item.Rarity);
		}
		if (OpponentCarRarity)
		{
			OpponentCarRarity.SetRating(RaceInfo.OpponentCarRarity);
		}

		OpponentName.text = RaceInfo.OpponentName;
		if( !string.IsNullOrEmpty(RaceInfo.OpponentTeamName) && RaceInfo.OpponentTeamPosition > 0 )
		{
			OpponentTeamsParent.SetActive( true );
			OpponentTeamName.text = RaceInfo.OpponentTeamName;
			OpponentTeamPosition.text = Language.Format ("TEXT_TEAMS_VERSUS_SCREEN_POSITION", RaceInfo.OpponentTeamPosition);
		}
		else
		{
			OpponentTeamsParent.SetActive(false);
			OpponentTeamName.text = string.Empty;
			OpponentTeamPosition.text = string.Empty;
		}
		// A rank of -1 marks an unknown rank and hides the icon. Otherwise the index is capped at
		// 8, so rank 9 and every rank above it share the ninth icon.
		if (RaceInfo.OpponentRank != -1)
		{
			// ?! RaceInfo.OpponentRank is 1-based.
			OpponentRank.sprite = RankAssets.Instance.RankIcons[Mathf.Min(RaceInfo.OpponentRank - 1, 8)];
		}
		else
		{
			OpponentRank.enabled = false;
		}
		if (string.IsNullOrEmpty(RaceInfo.OpponentVariantName))
		{
			OpponentCarName.text = string.Format("{0} {1}", Language.Get(RaceInfo.OpponentCarManufacturerName), Language.Get(RaceInfo.OpponentCarName));
		}
		else
		{
			OpponentCarName.text = string.Format("{0} {1} ({2})", Language.Get(RaceInfo.OpponentCarManufacturerName), Language.Get(RaceInfo.OpponentCarName), Language.Get(RaceInfo.OpponentVariantName));
		}

		string opponentClass = CarPerformanceParams.VisibleClass( RaceInfo.OpponentUpgradeStatus, RaceInfo.OpponentBaseCarClass );
		// Against a bot, the displayed opponent class must be one that the bet tier allows. If the
		// tier is not found or does not allow the class, the player's own class is shown instead.
		if( NetworkManager.IsOpponentBot() )
		{
			BetRestrictions.Bet betInfo = BetRestrictions.Instance.GetBet( RaceInfo.InitialBet );
			if( betInfo == null || !betInfo.ClassAllowed(opponentClass) )
			{
				string playerClass = CarPerformanceParams.VisibleClass( ProfileManager.PlayerProfile.GetActiveCar().CarInstance );

				if( betInfo == null )
				{
					Debug.LogError( Topic.Scenes, "WHAT?! The player just placed an impossible bet!" );
				}

				opponentClass = playerClass;
			}
		}

		OpponentCarClass.text = opponentClass;
		OpponentCarClassBG.color = Colours.GetClassColour(opponentClass);

		// A social profile sprite wins when present; otherwise a bundled avatar resource, named by
		// the avatar ID, is loaded.
		LocalPlayerAvatar.sprite = SocialManager.Get.PlayerFacebookSprite ?? Resources.Load<Sprite>("avatar_" + ProfileManager.PlayerProfile.AvatarID);
		StartCoroutine(LoadOpponentAvatarCoroutine());

		// Regular events show session ratings, and ladder events show difficulty and race
		// progress. When neither kind of event is current, both panels keep whatever state they
		// already had.
		if( RaceEventManager.CurrentRaceEvent != null )
		{
			// SESSION RATINGS
			SessionInfo.SetActive( true );
			AILadderInfo.SetActive( false );
			LocalPlayerSessionRatingText.text = SessionManager.SessionRatingText();
			LocalPlayerEdgeBoostText.text = SessionManager.SessionEdgeText();
			// The opponent's rating is shown only when the rating is positive and the edge is
			// non-negative; otherwise a placeholder is shown.
			if( RaceInfo.OpponentSessionRating > 0.0f && RaceInfo.OpponentSessionEdge >= 0.0f )
			{
				OpponentSessionRatingText.text = SessionManager.FormatSessionRating( RaceInfo.OpponentSessionRating );
			}
			else
			{
				OpponentSessionRatingText.text = "?.???";
			}
		}
		else if( RaceEventManager.CurrentLadderRaceEvent != null )
		{
			// AI LADDER INFO
			AILadderInfo.SetActive( true );
			SessionInfo.SetActive( false );

			var ladderEvent = RaceEventManager.CurrentLadderRaceEvent;
			Difficulty.AutoCalculateAndSetDifficulty();
			// Progress counts the upcoming race, so a ladder of 5 with 2 races complete shows 3/5.
			OpponentNumber.text = string.Format( "{0}/{1}",
				ladderEvent.RacesComplete + 1,
				ladderEvent.Length );
		}

		OpponentEdgeBoostText.text = SessionManager.MysteryEdgeText();

		ParticleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();

		// Set-up the snapshots generated for us
		SetupCarSnapshotImage(LocalCarSnapshot, CachedLocalCarSnapshot);
		CachedLocalCarSnapshot = null;
		SetupCarSnapshotImage(OpponentCarSnapshot, CachedOpponentCarSnapshot);
		CachedOpponentCarSnapshot = null;
	}
	
	private IEnumerator LoadOpponentAvatarCoroutine()
	{
		// Starts with the fallback avatar, then checks once per frame until the social sprite
		// arrives and swaps it in. The loop ends at that point, or when the screen is destroyed
		// and its coroutines stop.
		OpponentAvatar.sprite = SocialManager.Get.OpponentFacebookSprite ?? Resources.Load<Sprite>("avatar_" + RaceInfo.OpponentAvatarID);
		while (true)
		{
			if (SocialManager.Get.OpponentFacebookSprite)
			{
				OpponentAvatar.sprite = SocialManager.Get.OpponentFacebookSprite;
				yield break;
			}
			yield return null;
		}
	}

	private void SetupCarSnapshotImage(Image image, Texture2D texture)
	{
		// A missing or failed snapshot hides the image rather than showing an empty sprite.
		if (texture == null)
		{
			image.enabled = false;
			return;
		}
		image.sprite = Sprite.Create(	texture,
										new Rect(0.0f, 0.0f, texture.width, texture.height),
										image.rectTransform.pivot, 100);
		// Making the picture bigger to cover up the aliasing
		float AdjustmentSize = (1000.0f / CarPhotoStudio.LargeRenderSize.x);
		image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, texture.width * AdjustmentSize);
		image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, texture.height * AdjustmentSize);
	}

	/// <summary>
	/// Called by LoadVersusScreenAndWaitForAnimFinish after the done flags are reset. Reflection
	/// cubemaps are loaded before both requests. Each request reports back through a callback,
	/// which may arrive several frames later.
	/// </summary>
	private static void GenerateCarSnapshots()
	{
		ReflectionCubemaps.Load();
		string playerCarVariantId = ProfileManager.PlayerProfile.GetActiveCar().CarInstance.Item.CarVariantID;
		// Local Player
		CarPhotoStudio.RequestSnapshot(CarPhotoStudio.eSnapshotSize.Large, playerCarVariantId, CarPhotoStudio.eRenderCameras.VSScreenPlayerCarCameraSetup,
		(success, texture) =>
		{
			// Texture can be delayed for several frames so cache it statically
			if (success) CachedLocalCarSnapshot = texture;
			LocalCarSnapshotDone = true;
		});

		// Opponent
		CarPhotoStudio.RequestSnapshot(CarPhotoStudio.eSnapshotSize.Large, RaceInfo.OpponentCarVariantID, CarPhotoStudio.eRenderCameras.VSScreenOpponentCarCameraSetup, PhotoStudioFlags.DontCache,
		(success, texture) =>
		{
			// Texture can be delayed for several frames so cache it statically
			if (success) CachedOpponentCarSnapshot = texture;
			OpponentCarSnapshotDone = true;
		});
	}

	public void Anim_VersusAnimFinished()
	{
		PlayerProfile profile = ProfileManager.PlayerProfile;

		// The edge tutorial runs only after the upgrades screen has been explained and before
		// EdgeShown is set. Either a tap or a timed call after 1.5 seconds moves on to the second
		// popup.
		if (profile.IsOnboardingFlagSet(eOnboardingFlag.UpgradesScreenExplained) &&
			!profile.IsOnboardingFlagSet(eOnboardingFlag.EdgeShown))
		{
			// Show the FTUE
			RectTransform rt = LocalPlayerEdgeBoostText.transform.parent.transform as RectTransform;
			ScreenManager.HighlightAreaWithTextButton(rt, "TEXT_FTUE_VERSUS_EDGE_EXPLAIN", "TEXT_TAP_TO_CONTINUE", () => UI_SecondFTUEPopup());
			Testdroid.DeferredAction(1.5f, () => UI_SecondFTUEPopup());
		}
		else
		{
			VersusAnimFinished = true;
		}
	}

	/// <summary>
	/// Clears the first highlight, waits one second, then highlights the opponent's edge text, with
	/// the same tap or timed advance.
	/// </summary>
	public void UI_SecondFTUEPopup()
	{
		ScreenManager.UnHighlightObject();
		
		DeferredAction.Invoke(1.0f, () =>
		{
			RectTransform rt = OpponentEdgeBoostText.transform.parent.transform as RectTransform;
			ScreenManager.HighlightAreaWithTextButton(rt, "TEXT_FTUE_VERSUS_EDGE_EXPLAIN_2", "TEXT_TAP_TO_CONTINUE", () => UI_FinishFTUE());
			Testdroid.DeferredAction(1.5f, () => UI_FinishFTUE());
		});
	}

	/// <summary>
	/// Setting EdgeShown keeps the tutorial from showing again. Two further feature flags are set
	/// and the profile is saved. A race event update is forced before the waiting loader is finally
	/// released.
	/// </summary>
	public void UI_FinishFTUE()
	{
		ScreenManager.UnHighlightObject();
		FadeDownElement(EdgeFTUE, 0.25f);
		PlayerProfile profile = ProfileManager.PlayerProfile;
		profile.SetOnboardingFlag(eOnboardingFlag.EdgeShown);
		profile.SetOnboardingFlag(eOnboardingFlag.RealOpponentsEnabled);
		profile.SetOnboardingFlag(eOnboardingFlag.EventFeedEnabled);
		profile.Save();

		RaceEventManager.ForceNextUpdate();
		VersusAnimFinished = true;
	}
	
	/// <summary>
	/// Tuning uses one of three sources. Ladder events fit the AI to preset predicted times, bot
	/// races use track and class skill plus a per-lap advantage, and real opponents are fitted to
	/// their own predicted times. Track loading, scene finalisation and memory cleanup then follow
	/// in that order.
	/// </summary>
	public IEnumerator AdvanceToRace()
	{
		GameObject trackRoot = SessionManager.Instance.GetTrackRoot();

		LadderRaceEvent ladderEvent = RaceEventManager.CurrentLadderRaceEvent;

		if (ladderEvent != null)
		{
			// Adjust predicted race times for AI inside ladder events.
			yield return StartCoroutine(RaceLoader.TuneAITimeForSetTimeCoroutine(trackRoot, RaceInfo.OpponentPredictedTimes, true));
		}
		// RaceInfo.OpponentPredictedTimes will be non-null if the opponent is a real player, so must check IsOpponentBot().
		else if( NetworkManager.IsOpponentBot() )
		{
			yield return StartCoroutine(RaceLoader.TuneAITimeCoroutine(trackRoot,
				SessionManager.Instance.TrackAndClassSkill,
				RaceInfo.AiAdvantageInSecondsPerLap));
		}
		else
		{
			// Adjust predicted race times to the real opponent's predicted times.
			yield return StartCoroutine(RaceLoader.TuneAITimeForSetTimeCoroutine(trackRoot, RaceInfo.OpponentPredictedTimes, false));
		}

		yield return StartCoroutine(RaceLoader.LoadTrack(RaceInfo.CurrentTrackData.TrackName));
		Scene scene = FindObjectOfType<Scene>();
		yield return StartCoroutine(scene.Finalize(trackRoot));
		yield return MemoryCleanupManager.WaitForCleanup("VersusScreen.AdvanceToRace()");


		// The rival's connection is checked again after the slow loading steps; bot races skip
		// this check.
		if( !NetworkManager.IsOpponentBot() && !NetworkManager.IsRTConnectedToRival() )
		{
			// Oops, we need this check again.
			Debug.LogError( Topic.Scenes, "AdvanceToRace() failed, no rival: {0}", NetworkManager.DebugRTSessionStatus() );
			AnalyticsManager.OnReturnedToHub("Opponent disconnected during AdvanceToRace");
			NetworkManager.LeaveRace();
			ReturnToGarage();
			yield break;
		}

		if( NetworkManager.ReadyToStartRace(false) )
		{
			// This screen starts fading out before the race starts. Any result other than Success
			// leaves the race and returns to the garage.
			RaceControllerResult result = new RaceControllerResult();
			FadeAndRemove();
			yield return CoroutineHelper.StartCoroutine(NetworkManager.StartRace(result));
			if( result != eRaceControllerResult.Success )
			{
				AnalyticsManager.OnReturnedToHub("StartRace failed: {0}".Args(result));
				NetworkManager.LeaveRace();
				Debug.LogError( Topic.Scenes, "ARG: NetworkManager.StartRace failed" );
				ReturnToGarage();
			}
		}
		else
		{
			Debug.LogError( Topic.Scenes, "Unexpectedly ReadyToStartRace() returned false!" );
			AnalyticsManager.OnReturnedToHub("ReadyToStartRace unexpectedly returned false");
			// This path resynchronises the balance with the server; the other failure paths leave
			// the race instead.
			ProfileManager.SynchroniseProfileWithServer(eProfileData.Balance);
			ReturnToGarage();
		}
	}

	/// <summary>
	/// Loads the garage and rebuilds the screen stack around the hub. It then unloads the race and
	/// resets RaceInfo before showing the dialog.
	/// </summary>
	void ReturnToGarage()
	{
		ApplicationExtension.LoadLevel("GarageScene");
		ScreenManager.RemoveAllScreens();
		ScreenManager.NewScreen<HubScreen>();
		RaceLoader.UnloadRace();
		RaceInfo.RaceReset();
		UI.Instance.Enable(false);

		NetworkManager.DisplayDidNotReachRaceDialog();
	}

	/// <summary>
	/// Unlike ReturnToGarage, this removes only the versus screen, pushes the slam screen and
	/// leaves RaceInfo as it is.
	/// </summary>
	void ReturnToSlamScreen()
	{
		SlamManager.HasReturnedFromRace = true;

		ApplicationExtension.LoadLevel("GarageScene");
		UIScreen versusScreen = ScreenManager.FindScreen<VersusScreen>();
		if(versusScreen != null) ScreenManager.RemoveScreen(versusScreen, true);

		SlamManager.PushSlamScreen();
		RaceLoader.UnloadRace();
		UI.Instance.Enable(false);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Background cleanup is deferred by one frame, so it starts after this destroy has
		// finished.
		DeferredAction.InvokeNextFrame( delegate
		{
			MemoryCleanupManager.StartBackgroundCleanup("VersusScreen.OnDestroy()");
		} );
	}

	/// <summary>
	/// Drops every screen below this one, then removes this one with a half-second fade.
	/// </summary>
	public void FadeAndRemove()
	{
		ScreenManager.RemoveAllButTopScreen();
		TransitionType = eTransitionType.Fade;
		TransitionDuration = 0.5f;
		UI_RemoveThisScreen();
	}

	public static System.Collections.Generic.IEnumerator<YieldInstruction> LoadVersusScreenAndWaitForAnimFinish()
	{
		// With the current code, we need to load an empty scene to make sure
		// that there is a fade out and that the VersusScreen is destroyed
		yield return CoroutineHelper.StartCoroutine( ApplicationExtension.LoadLevelAsyncTimed("EmptyScene") );
		Debug.Assert( ScreenManager.TopScreen is LoadingOverlay, "oops!" );

		ScreenManager.RemoveAllButTopScreen();

		yield return MemoryCleanupManager.WaitForCleanup("VersusScreen.LoadVersusScreenAndWaitForAnimFinish()");

		// Flags and caches are reset before the requests go out, so results left from an earlier
		// race cannot end the wait early or reach Start.
		CachedLocalCarSnapshot = null;
		CachedOpponentCarSnapshot = null;
		LocalCarSnapshotDone = false;
		OpponentCarSnapshotDone = false;
		GenerateCarSnapshots();

		// Wait for both snapshots
		while (!LocalCarSnapshotDone || !OpponentCarSnapshotDone)
		{
			yield return null;
		}

		VersusScreen versusScreen = null;
		// The screen is created asynchronously: the callback stores it, and the loop below waits
		// for it to appear.
		ScreenManager.NewScreenAsync<VersusScreen>( delegate(UIScreen screen) {versusScreen = screen as VersusScreen;} );

		// Wait for the versus screen to show up
		while( versusScreen == null )
		{
			yield return null;
		}

		while( versusScreen.VersusAnimFinished == false )
		{
			yield return null;
		}
	}

	/// <summary>
	/// True once no child particle system has any live particles. It relies on Start having filled
	/// ParticleSystems.
	/// </summary>
	public bool ParticleSystemsFinished()
	{
		for(int i = 0; i < ParticleSystems.Length; ++i)
		{
			if(ParticleSystems[i].particleCount > 0)
			{
				return false;
			}
		}

		return true;
	}
}
