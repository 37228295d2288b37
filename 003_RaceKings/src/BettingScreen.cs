/*
 * Runs the post-race screen: it shows both racers' results and cars, asks each side whether to
 * race again, then runs a turn-based wager (hold, match, raise, all-in) against a networked rival
 * or a bot AI, and finally starts the next race or returns to the garage. Start fills the UI from
 * RaceInfo and the profile and launches two coroutines in parallel: one starts the countdown once
 * the intro animation ends, the other waits for both rematch decisions. Update ticks one shared
 * Timer and, on expiry, acts on State. The bet coroutines change the two pot contributions and
 * TempCurrentCash, and Update animates the pot and balance texts whenever those values change. The
 * normal order is rematch decisions, InitialiseAndStartBettingPhase, alternating turns,
 * WagerAgreed with a two-second timer, then StartRace.
 */
#region

using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using UnityEngine;
using UnityEngine.UI;

#endregion

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class BettingScreen : UIScreen
{
    /// <summary>
    /// Phases of the screen. Update's timer-expiry switch branches on these. RaceAgainChoice is the
    /// default value, so it holds until UI_RaceAgain or a betting turn assigns something else.
    /// </summary>
    public enum eScreenState
    {
        RaceAgainChoice,
        WaitingForOpponent,
        LocalPlayerTurn,
        RemotePlayerTurn,
        WagerAgreed
    }

    #region Public

    /// <summary>
    /// Set by the turn and bet coroutines. WagerAgreed means the next timer expiry starts the race
    /// instead of leaving.
    /// </summary>
    [HideInInspector]
    public eScreenState State;

    #endregion

    #region Inspector

    [Header("Betting Screen"), SerializeField] private GameObject Scroller;
    [SerializeField] private BettingScreenAI AI;

    [SerializeField] private BettingScreenStatsPanel PlayerStatsPanel;
    [SerializeField] private BettingScreenStatsPanel OpponentStatsPanel;
    [SerializeField] private Text RaceResultText;
    [SerializeField] private Text EdgeMessageText;

    [SerializeField] private Image RematchLocalCarSnapshot;
    [SerializeField] private Image RematchOpponentCarSnapshot;

    [SerializeField] private Text RematchLocalPlayerName;
    [SerializeField] private Text RematchOpponentPlayerName;
    [SerializeField] private Image RematchLocalPlayerRank;
    [SerializeField] private Image RematchOpponentPlayerRank;
    [SerializeField] private Image RematchSegmentLocalAvatar;
    [SerializeField] private Image RematchSegmentOpponentAvatar;
    [SerializeField] private CarDealerCarTag LocalCarTag;
    [SerializeField] private CarDealerCarTag OpponentCarTag;
    [SerializeField] private Text RematchLocalSessionRating;
    [SerializeField] private Text RematchOpponentSessionRating;
    [SerializeField] private Text RematchLocalBalance;

    [SerializeField] private CanvasGroup RematchNavPanel;
    [KeyboardShortcut(KeyCode.Return), SerializeField] private NavPanelButton RematchButton;
    [KeyboardShortcut(KeyCode.Escape), SerializeField] private NavPanelButton CollectOrPassButton;
    [SerializeField] private Text RematchTimeRemaining;

    [SerializeField] private Text TrackName;
    [SerializeField] private Text BetAmount;
    [SerializeField] private Text RaceBonus;
    [SerializeField] private ParticleSystem MoneyParticles, ConfettiParticles;

    [SerializeField] private BettingScreenChat LocalChat;
    [SerializeField] private BettingScreenChat OpponentChat;

    [Header("Local Player Segment"), SerializeField] private RawImage LocalSegmentCarSnapshot;
    [SerializeField] private CanvasGroup LocalPanel;
    [SerializeField] private Image LocalAvatar;
    [SerializeField] private Text LocalTopLine;
    [SerializeField] private Text LocalBalance;
    [SerializeField] private Text LocalTimeRemaining;
    [SerializeField] private Text LocalPotText;
    [KeyboardShortcut(KeyCode.Escape), SerializeField] private NavPanelButton LocalHoldButton;
    [KeyboardShortcut(KeyCode.Space), SerializeField] private NavPanelButton LocalMatchButton;
    [KeyboardShortcut(KeyCode.Return), SerializeField] private NavPanelButton LocalRaiseButton;
    [KeyboardShortcut(KeyCode.Return), SerializeField] private NavPanelButton LocalAllInButton;

    [Header("Remote Player Segment"), SerializeField] private RawImage RemoteSegmentCarSnapshot;
    [SerializeField] private CanvasGroup RemotePanel;
    [SerializeField] private Image RemoteAvatar;
    [SerializeField] private Text RemoteTopLine;
    [SerializeField] private Text RemoteTimeRemaining;
    [SerializeField] private Text RemotePotText;
    [SerializeField] private Image RemoteLastWinnerIcon;
    [SerializeField] private NavPanelButton RemoteHoldButton;
    [SerializeField] private NavPanelButton RemoteMatchButton;
    /// <summary>
    /// A single button shows both remote raise and remote all-in. It is flashed when the remote
    /// player raises, and its text changes to "not available" once anyone has gone all in.
    /// </summary>
    [SerializeField] private NavPanelButton RemoteRaiseOrAllInButton;

    #endregion

    #region Private

    /// <summary>
    /// Seconds allowed for the rematch choice and for each betting turn. ResetTimer restores it. An
    /// agreed wager uses a separate two-second countdown.
    /// </summary>
    private const float MAX_TIME = 20;

    /// <summary>
    /// Starts at 1 and is incremented by Raise and by a first-turn AllIn. On turn 1 Match is
    /// refused and Raise adds half the pot. Later turns size bets from the gap between the two
    /// contributions.
    /// </summary>
    [HideInInspector]
    public int TurnNumber = 1;

    private PlayerProfile Profile;

    /// <summary>
    /// Counts down in Update only while TimerRunning is set. UpdateTimerText shows it every frame.
    /// </summary>
    private float Timer = MAX_TIME;

    /// <summary>
    /// Makes the bet coroutines ignore a second action within the same turn. It is cleared again
    /// when StartLocalPlayerTurn or StartRemotePlayerTurn opens a turn.
    /// </summary>
    private bool PlayerHasMadeBetChoice;

    /// <summary>
    /// WaitForRematchDecisionsCoroutine polls both decisions. Each is set once, by a UI handler or
    /// by the remote-decision coroutine.
    /// </summary>
    private eOpponentDecision LocalRematchDecision;
    private eOpponentDecision RemoteRematchDecision;

    /// <summary>
    /// Each player's share is kept apart, so the difference between them is the amount the player
    /// behind must add. AddToThePot puts twice CurrentBet into each share.
    /// </summary>
    private long LocalPlayerPotContribution, RemotePlayerPotContribution;
    private long TotalPot => LocalPlayerPotContribution + RemotePlayerPotContribution;

    /// <summary>
    /// These hold the last values handed to the pot and balance animations, so a new animation
    /// starts only when the real value changes.
    /// </summary>
    private long LastKnownPotValue;
    private long LastKnownCashBalance;

    /// <summary>
    /// Once set, the local raise button is hidden, the remote raise shows "not available", and the
    /// flag is passed to the AI.
    /// </summary>
    private bool SomeoneHasGoneAllIn;

    /// <summary>
    /// The local cash as it stands after this wager's stakes. Only this screen's balance text and
    /// button costs use it. It is seeded from the profile in Start.
    /// </summary>
    private long TempCurrentCash;

    private bool TimerRunning;

    /// <summary>
    /// Filled in by NetworkManager.GetOpponentRematchAction and cleared in BackToGarage.
    /// </summary>
    private StartBettingResults startBettingResults;

    /// <summary>
    /// Kept so that Update can stop the rematch wait when the timer runs out.
    /// </summary>
    private Coroutine RematchDecisionsCoroutine;

    /// <summary>
    /// Both flags are set by the snapshot callbacks whether or not the render succeeded, so
    /// WaitForSnapshotsToBeGenerated finishes either way.
    /// </summary>
    private bool LocalCarsSnapshotted;
    private bool OpponentCarsSnapshotted;

    /// <summary>
    /// The raise counters are static, so they outlive a screen instance until Start calls
    /// ResetRaiseStatus. HasExcessRaiseStatus reads them.
    /// </summary>
    [DebugView]
    private static int MyRaiseCount = 0;

    [DebugView]
    private static int OpponentRaiseCount = 0;

    /// <summary>
    /// When false, raises in a bot match are not counted. Raises against a human are always
    /// counted.
    /// </summary>
    [DebugEdit]
    private static bool AIRaiseTracking = false;

    #endregion

    /// <summary>
    /// Only the rematch panel accepts input until a betting turn enables one of the player panels.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        Profile = ProfileManager.PlayerProfile;

        RematchNavPanel.interactable = true;
        LocalPanel.interactable = false;
        RemotePanel.interactable = false;
    }

    protected override void Start()
    {
        base.Start();
        ResetRaiseStatus();

        // The Facebook picture wins over the resource avatar, e.g. AvatarID 3 loads "avatar_3". If
        // neither exists, the images keep their default sprites.
        if (SocialManager.Get.PlayerFacebookSprite != null || Profile.AvatarID > 0)
        {
            Sprite profilePhoto = SocialManager.Get.PlayerFacebookSprite ??
                                  Resources.Load<Sprite>("avatar_" + Profile.AvatarID);

            RematchSegmentLocalAvatar.sprite = profilePhoto;
            LocalAvatar.sprite = profilePhoto;
        }

        if (SocialManager.Get.OpponentFacebookSprite != null || RaceInfo.OpponentAvatarID > 0)
        {
            Sprite profilePhoto = SocialManager.Get.OpponentFacebookSprite ??
                                  Resources.Load<Sprite>("avatar_" + RaceInfo.OpponentAvatarID);

            RematchSegmentOpponentAvatar.sprite = profilePhoto;
            RemoteAvatar.sprite = profilePhoto;
        }

        RematchLocalPlayerName.text = Profile.UnfilteredPlayerName;
        RematchOpponentPlayerName.text = RaceInfo.OpponentName;
        // Ranks are 1-based here, so rank 1 uses icon index 0.
        RematchLocalPlayerRank.sprite = RankAssets.Instance.RankIcons[ProfileManager.PlayerProfile.Rank.Rank - 1];
        if (RaceInfo.OpponentRank != -1)
        {
            // An opponent rank of -1 hides the icon. Other ranks are clamped to index 8, e.g. rank
            // 12 gives Min(11, 8) = 8.
            RematchOpponentPlayerRank.sprite = RankAssets.Instance.RankIcons[Mathf.Min(RaceInfo.OpponentRank - 1, 8)];
        }
        else
        {
            RematchOpponentPlayerRank.enabled = false;
        }

        //Local Car Tag
        LocalCarTag.CarName.text = Profile.GetActiveCar().CarInstance.Item.FullName;
        LocalCarTag.CarClassText.text = CarPerformanceParams.VisibleClass(Profile.GetActiveCar().CarInstance);
        LocalCarTag.CarClassPanel.color = Colours.GetClassColour(CarPerformanceParams.VisibleClass(Profile.GetActiveCar().CarInstance));
        LocalCarTag.SetRarityAndVariantName(Profile.GetActiveCar().CarInstance.Item.Rarity);

        //Opponent Car Tag
        var carName = $"{Language.Get(RaceInfo.OpponentCarManufacturerName)} {Language.Get(RaceInfo.OpponentCarName)}";
        // When a variant name exists it is appended in parentheses after the manufacturer and car
        // name.
        if (!string.IsNullOrEmpty(RaceInfo.OpponentVariantName))
        {
            carName += $" ({Language.Get(RaceInfo.OpponentVariantName)})";
        }

        OpponentCarTag.CarName.text = carName;
        var carClass = CarPerformanceParams.VisibleClass(RaceInfo.OpponentUpgradeStatus, RaceInfo.OpponentBaseCarClass);
        OpponentCarTag.CarClassText.text = carClass;
        OpponentCarTag.CarClassPanel.color = Colours.GetClassColour(carClass);
        OpponentCarTag.SetRarityAndVariantName(RaceInfo.OpponentCarRarity);

        //STATS
        RematchLocalSessionRating.text = SessionManager.SessionRatingText();

        // The opponent's rating is shown only when it is positive and their edge is non-negative.
        // Otherwise a placeholder string is shown. The Unity object checks skip the text if the
        // field is unassigned.
        if (RaceInfo.OpponentSessionRating > 0f && RaceInfo.OpponentSessionEdge >= 0)
        {
            if (RematchOpponentSessionRating)
            {
                RematchOpponentSessionRating.text = SessionManager.FormatSessionRating(RaceInfo.OpponentSessionRating);
            }
        }
        else
        {
            if (RematchOpponentSessionRating)
            {
                RematchOpponentSessionRating.text = "?.???";
            }
        }

        RemoteTopLine.text = Language.Format("TEXT_BETTING_SCREEN_WAITING_FOR", RaceInfo.OpponentName);

        // Rematch button cases: servicing needed disables it at zero cost, an ended or missing
        // event disables it, otherwise it costs CurrentBet and is usable only when the profile's
        // cash covers it.
        if (Profile.GetActiveCar().CanRace(RaceInfo.CurrentDurabilityCost) != Car.ServicingStatus.Ok)
        {
            RematchButton.SetText("TEXT_SERVICING_SCREEN_SERVICE_REQUIRED");
            RematchButton.SetButtonCost(0, Currency.eType.Cash, true);
            RematchButton.interactable = false;

            CoroutineHelper.StartCoroutine(SendServiceNeededAnalytic());
        }
        else if (RaceEventManager.CurrentRaceEvent == null || !RaceEventManager.CurrentRaceEvent.IsActive())
        {
            RematchButton.interactable = false;
            RematchButton.SetButtonCost(0, Currency.eType.Cash, true);
            RematchButton.SetText("TEXT_HUB_SCREEN_MENU_EVENT_FINISHED");
        }
        else
        {
            RematchButton.interactable = Profile.CurrentCash >= RaceInfo.CurrentBet;
            RematchButton.SetButtonCost(RaceInfo.CurrentBet, Currency.eType.Cash, true);
        }

        // The last-winner icon is shown only when CurrentStreak is negative.
        RemoteLastWinnerIcon.gameObject.SetActive(RaceInfo.CurrentStreak < 0);

        // Seeding both values with the same cash keeps UpdateBalanceText from animating on the
        // first frame.
        LastKnownCashBalance = TempCurrentCash = Profile.CurrentCash;

        RematchLocalBalance.text = Language.Format("TEXT_BETTING_SCREEN_CASH_AVAILABLE",
                                                   Currency.Soft(Profile.CurrentCash));
        LocalBalance.text = Language.Format("TEXT_BETTING_SCREEN_CASH_AVAILABLE", Currency.Soft(Profile.CurrentCash));

        // Adds the currency sign, digits and suffix letters to the font texture before the pot
        // counter starts animating.
        RemotePotText.font.RequestCharactersInTexture("¤$0123456789.,kKmM", RemotePotText.fontSize,
                                                      RemotePotText.fontStyle);

        GenerateCarSnapshots();

        float playerEnergyUsed = RaceInfo.PlayerRaceTime;
        float opponentEnergyUsed = RaceInfo.OpponentRaceTime;

        // WaitingForOpponentResponse counts as a win here. It drives the cleaned times, the
        // collect button and the win animation.
        var wonTheRace = RaceInfo.RaceResultState == eRaceResultState.Won ||
                         RaceInfo.RaceResultState == eRaceResultState.WonOpponentFalseStart ||
                         RaceInfo.RaceResultState == eRaceResultState.WaitingForOpponentResponse;

        RaceTimeCleaner.CleanRaceTime cleanedRaceTime = RaceTimeCleaner.Clean(wonTheRace,
                                                                              playerEnergyUsed,
                                                                              opponentEnergyUsed);


        PlayerStatsPanel.SetWinnings(RaceInfo.RaceResultState);
        PlayerStatsPanel.SetRaceTime(cleanedRaceTime.PlayerTime, RaceInfo.RaceResultState);
        PlayerStatsPanel.SetCornerAverage(RaceInfo.PlayerCornerAverage, RaceInfo.RaceResultState);

        // Against a bot, when the player's time and corner average are both lower, the opponent's
        // corner average is rewritten before it is shown. For example, a player average of 40 with
        // times 50 and 60 gives 40 × 50/60 ≈ 33.3.
        if (NetworkManager.IsOpponentBot() && RaceInfo.PlayerRaceTime < RaceInfo.OpponentRaceTime &&
            RaceInfo.PlayerCornerAverage < RaceInfo.OpponentCornerAverage)
        {
            RaceInfo.OpponentCornerAverage = RaceInfo.PlayerCornerAverage * (RaceInfo.PlayerRaceTime / RaceInfo.OpponentRaceTime);
        }

        OpponentStatsPanel.SetWinnings(RaceInfo.RaceResultState);
        OpponentStatsPanel.SetRaceTime(cleanedRaceTime.OpponentTime, RaceInfo.RaceResultState);
        OpponentStatsPanel.SetCornerAverage(RaceInfo.OpponentCornerAverage, RaceInfo.RaceResultState);

        PlayerStatsPanel.SetEdgeRating(SimpleSingleton<SessionManager>.Instance.SessionEdge);

        // The edge message is set only for Lost or Won. Other result states, and a Won without a
        // higher edge, leave the text as it was.
        if (RaceInfo.RaceResultState == eRaceResultState.Lost)
        {
            if (RaceInfo.OpponentSessionEdge > SimpleSingleton<SessionManager>.Instance.SessionEdge)
            {
                EdgeMessageText.text = Language.Get("TEXT_BETTING_SCREEN_THEY_HAD_MOST_EDGE");
            }
            else if (RaceInfo.OpponentSessionEdge == SimpleSingleton<SessionManager>.Instance.SessionEdge)
            {
                EdgeMessageText.text = Language.Get("TEXT_BETTING_SCREEN_UPGRADE_FOR_MORE_EDGE");
            }
        }
        else if (RaceInfo.RaceResultState == eRaceResultState.Won)
        {
            if (SimpleSingleton<SessionManager>.Instance.SessionEdge > RaceInfo.OpponentSessionEdge)
            {
                EdgeMessageText.text = Language.Get("TEXT_BETTING_SCREEN_YOU_HAD_MOST_EDGE");
            }
        }

        // The winner's collect button shows twice the bet. A loss shows Pass and turns the money
        // particles 180 degrees about Y.
        if (wonTheRace)
        {
            CollectOrPassButton.SetText(Language.Get("TEXT_BETTING_SCREEN_COLLECT"));
            CollectOrPassButton.SetButtonCost(RaceInfo.CurrentBet * 2, Currency.eType.Cash, true);
            RaceResultText.text = Language.Get("TEXT_RESULTS_SCREEN_YOU_WON");
            animator.SetTrigger("Player_Win");
            ConfettiParticles.EnableEmission(true);
        }
        else
        {
            CollectOrPassButton.SetText(Language.Get("TEXT_BETTING_SCREEN_PASS"));
            // The text distinguishes a dropped connection from a plain defeat.
            MoneyParticles.transform.Rotate(new Vector3(0, 180, 0));
            ConfettiParticles.EnableEmission(false);
            var raceResult = NetworkManager.GetRaceResult();

            if (raceResult == NetworkManager.RaceResult.Lost)
            {
                RaceResultText.text = Language.Get("TEXT_BETTING_SCREEN_CONNECTION_LOST");
            }
            else
            {
                RaceResultText.text = Language.Get("TEXT_RESULTS_SCREEN_RIVAL_WINS");
            }

            animator.SetTrigger("NPC_Win");
        }

        //Only display values in the GUI if the values have been set correctly.
        if (RaceInfo.OpponentSessionRating > 0f && RaceInfo.OpponentSessionEdge >= 0)
        {
            OpponentStatsPanel.SetEdgeRating(RaceInfo.OpponentSessionEdge);
        }
        else
        {
            OpponentStatsPanel.SetEdgeRating(null);
        }

        // The track name is upper-cased before the localisation lookup.
        string trackName =
            SimpleSingleton<SessionManager>.Instance.CurrentTrackData(RaceEventManager.CurrentRaceEventBase).TrackName
                                           .ToUpper();
        TrackName.text = TrackNames.GetLocalisedTrackName(trackName);
        // The pot shown is twice the bet, one stake from each player.
        BetAmount.text = Currency.ScaleSoft(RaceInfo.CurrentBet * 2);
        RaceBonus.text = Language.Format("TEXT_WAGER_SCREEN_RACE_BONUS",
                                         Currency.ScaleSoft(RaceBonusManager.GetBonusByWager(RaceInfo.CurrentBet)));
        Testdroid.ClickWhenPossible(CollectOrPassButton);

        // Both coroutines run side by side. The countdown starts the timer when the intro ends,
        // while the rematch coroutine can already react to button presses.
        StartCoroutine(StartCountdownAfterIntroAnimationCoroutine());

        RematchDecisionsCoroutine = StartCoroutine(WaitForRematchDecisionsCoroutine());
    }

    protected override void Update()
    {
        base.Update();

        if (TimerRunning)
        {
            Timer -= Time.deltaTime;

            if (Timer <= 0f)
            {
                // Clearing the flag first means this expiry branch runs once until something
                // restarts the timer.
                TimerRunning = false;

                switch (State)
                {
                case eScreenState.RaceAgainChoice:
                case eScreenState.WaitingForOpponent:
                    if (RematchDecisionsCoroutine != null)
                    {
                        StopCoroutine(RematchDecisionsCoroutine);
                    }

                    // Whoever has not accepted gets the refusal message: the local side first,
                    // otherwise the opponent.
                    if (!LocalChat.IsShowingRematchAcceptedMessage)
                    {
                        LocalChat.ShowRematchRefusedMessage();
                    }
                    else if (!OpponentChat.IsShowingRematchAcceptedMessage)
                    {
                        OpponentChat.ShowRematchRefusedMessage();
                    }

                    BackToGarage();
                    break;

                case eScreenState.LocalPlayerTurn:
                    BackToGarage();
                    break;

                case eScreenState.RemotePlayerTurn:
                    BackToGarage();
                    break;

                // Reached two seconds after a hold, match or later-turn all-in sets Timer to 2.
                case eScreenState.WagerAgreed:
                    CoroutineHelper.StartCoroutine(StartRace());
                    break;
                }
            }
        }

        // These run every frame, even with the timer stopped, so the pot and balance changes from
        // bet actions show up.
        UpdateBalanceText();
        UpdateTimerText();
        UpdatePotText();
    }

    /// <summary>
    /// Waits until layer 0 enters the intro state, then until that state has played once
    /// (normalizedTime reaches 1), and only then starts the rematch timer and the bot AI.
    /// </summary>
    private IEnumerator StartCountdownAfterIntroAnimationCoroutine()
    {
        int introAnimStateHash = Animator.StringToHash("Base Layer.Intro_anim");

        AnimatorStateInfo animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);

        while (introAnimStateHash != animatorStateInfo.fullPathHash)
        {
            if (animator != null)
            {
                animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
                yield return 0;
            }
            else
            {
                Debug.LogError("The animator has been destroyed!?");
                break;
            }
        }

        while (animatorStateInfo.normalizedTime < 1f)
        {
            animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
            yield return 0;
        }

        TimerRunning = true;

        // The mentor message about double team points is shown at most once. It needs a usable
        // rematch button, accessible teams, the teams screen already seen and the message not yet
        // shown.
        if (RematchButton.interactable && TeamManager.TeamsAccessible && Ftue.IsFlagSet(eOnboardingFlag.TeamsScreenSeen) && !Ftue.IsFlagSet(eOnboardingFlag.DoubleTeamPointsShown))
        {
            GameObject rematchButtonObject = RematchButton.gameObject; // This object will be unloaded DEFERRING CODE EXECUTION UNTIL NEXT FRAME, IS MANDATORY
            DeferredAction.InvokeNextFrame(() => MakeRockyDoubleTeamPoints(rematchButtonObject));
        }
        
        StartAIIfRequired();
    }

    /// <summary>
    /// Gives the rematch button's child canvas its own sorting so it draws on top. It places that
    /// canvas like the topmost parent canvas, attaches a mentor box pointing up from below, and
    /// records the flag so the message is not shown again.
    /// </summary>
    void MakeRockyDoubleTeamPoints(GameObject target)
    {
        Canvas parentCanvas = target.transform.GetParentmostComponent<Canvas>();
        RectTransform parentTransform = parentCanvas.GetComponent<RectTransform>();

        Canvas custom = target.GetComponentInChildren<Canvas>();
        custom.overrideSorting = true; // Override our sorting
        custom.sortingLayerName = "NoNavbar"; // Only draw on navbar screens
        custom.sortingOrder = 10; // Make sure it's above our rect

        RectTransform customTransform = custom.GetComponent<RectTransform>();
        customTransform.CopyPositionFrom(parentTransform);

        MessageBox messageBox = MessageBox.Create(MessageBoxType.Mentor);
        messageBox.Text = "TEXT_TEAMS_ROCKY_DOUBLE_CP";
        messageBox.ArrowSide = MessageBoxSide.Bottom;
        messageBox.ForceArrowPosition = -0.01f; // Land outside the button
        // Force reasonable position for the message box that might be outside the button
        messageBox.AttachToObject(target, custom);
        Ftue.SetFlag(eOnboardingFlag.DoubleTeamPointsShown); // NOTE This is low risk - it just never shows a message in cases such as test servers being down
    }

    /// <summary>
    /// Starts off the ai script if it's needed
    /// </summary>
    private void StartAIIfRequired()
    {
        // Only bot matches run the AI. Real rivals answer over the network.
        if (!NetworkManager.IsOpponentBot())
        {
            return;
        }

        // For the rematch phase the AI gets turn 0, e.g. bet 100 gives (0, 200, 400, 0, false).
        AI.UpdateSituation(0, RaceInfo.CurrentBet * 2, RaceInfo.CurrentBet * 4, 0, false);
        AI.StartAI();
    }

    /// <summary>
    /// Loops each frame until both rematch decisions are known, or stops early on a local decline
    /// and cancels the opponent wait. It then stops the timer, pauses 1.5 seconds, and starts
    /// betting only if both accepted; any other outcome leaves for the garage.
    /// </summary>
    private IEnumerator WaitForRematchDecisionsCoroutine()
    {
        Coroutine opponentDecisionCoroutine = StartCoroutine(WaitForRemotePlayerRematchDecisionCoroutine());

        while (LocalRematchDecision == eOpponentDecision.Unknown || RemoteRematchDecision == eOpponentDecision.Unknown)
        {
            if (LocalRematchDecision == eOpponentDecision.Declined)
            {
                if (opponentDecisionCoroutine != null)
                {
                    StopCoroutine(opponentDecisionCoroutine);
                }

                break;
            }

            yield return null;
        }

        TimerRunning = false;

        yield return new WaitForSeconds(1.5f);

        if (LocalRematchDecision == eOpponentDecision.Accepted && RemoteRematchDecision == eOpponentDecision.Accepted)
        {
            InitialiseAndStartBettingPhase();
        }
        else
        {
            BackToGarage();
        }
    }

    /// <summary>
    /// Works out the remote decision. An inactive event or no rival connection counts as declined,
    /// a bot decline is read from the AI's Pass choice, and a real rival's answer comes from the
    /// network.
    /// </summary>
    private IEnumerator WaitForRemotePlayerRematchDecisionCoroutine()
    {
        if (RaceEventManager.CurrentRaceEvent == null || !RaceEventManager.CurrentRaceEvent.IsActive())
        {
            // Disconnect from the opponent and go back to servicing screen
            RemoteRematchDecision = eOpponentDecision.Declined;
            yield break;
        }

        if (NetworkManager.IsOpponentBot())
        {
            while (AI.AIChoice == BettingScreenAI.eOpponentChoice.Undecided)
            {
                yield return null;
            }

            RemoteRematchDecision = AI.AIChoice == BettingScreenAI.eOpponentChoice.Pass ?
                                        eOpponentDecision.Declined : eOpponentDecision.Accepted;
        }
        else if (NetworkManager.IsRTConnectedToRival())
        {
            startBettingResults = new StartBettingResults();
            yield return StartCoroutine(NetworkManager.GetOpponentRematchAction(startBettingResults));

            if (startBettingResults != null)
            {
                RemoteRematchDecision = startBettingResults.Result;
            }
        }
        else
        {
            RemoteRematchDecision = eOpponentDecision.Declined;
        }

        // Chat feedback appears only while the local player has not declined. A remote decline
        // also disables the rematch button.
        if (LocalRematchDecision != eOpponentDecision.Declined)
        {
            if (RemoteRematchDecision == eOpponentDecision.Accepted)
            {
                OpponentChat.ShowRematchAcceptedMessage(LocalChat.IsShowingRematchAcceptedMessage);
            }
            else // Declined
            {
                OpponentChat.ShowRematchRefusedMessage();
                RematchButton.interactable = false;
            }
        }
    }

    /// <summary>
    /// Both shares are staked first. In a bot match a coin flip picks the first player. Between
    /// peers the host always goes first and starts clock sync, so both sides agree on the order
    /// without sending it.
    /// </summary>
    private void InitialiseAndStartBettingPhase()
    {
        bool localPlayerGoesFirst;

        if (NetworkManager.IsOpponentBot())
        {
            AddToThePot();
            localPlayerGoesFirst = Random.Range(0, 2) == 0;
        }
        else
        {
            if (NetworkManager.AreWeHost())
            {
                GenericStatus status = new GenericStatus();
                status.ResetToFail();
                // Timer
                CoroutineHelper.StartCoroutine(NetworkManager.StartClockSyncCoroutine(status));
            }

            AddToThePot();
            localPlayerGoesFirst = NetworkManager.AreWeHost();
        }

        StartCoroutine(StartLocalOrRemotePlayerTurn(localPlayerGoesFirst));
    }

    #region Rematch

    /// <summary>
    /// Both buttons lock so only one rematch choice is made. The network is told only when a real
    /// peer is connected (more than one RT peer).
    /// </summary>
    public void UI_RaceAgain()
    {
        RematchButton.interactable = false;
        CollectOrPassButton.interactable = false;
        LocalRematchDecision = eOpponentDecision.Accepted;
        LocalChat.ShowRematchAcceptedMessage(OpponentChat.IsShowingRematchAcceptedMessage);

        State = eScreenState.WaitingForOpponent;

        if (!NetworkManager.IsOpponentBot() && NetworkManager.NumRTPeers() > 1)
        {
            NetworkManager.StartBetting();
        }

        AnalyticsManager.OnRematchRequest();
    }

    /// <summary>
    /// The refusal message is skipped if the remote player already declined, since their message is
    /// showing.
    /// </summary>
    public void UI_Pass()
    {
        RematchButton.interactable = false;
        CollectOrPassButton.interactable = false;

        LocalRematchDecision = eOpponentDecision.Declined;

        if (RemoteRematchDecision != eOpponentDecision.Declined)
        {
            LocalChat.ShowRematchRefusedMessage();
        }

        if (!NetworkManager.IsOpponentBot() && NetworkManager.NumRTPeers() > 1)
        {
            NetworkManager.CancelBetting();
        }
    }

    #endregion

    #region Round Control

    /// <summary>
    /// For example, with a bet of 100 each share grows by 200 (pot 400) while TempCurrentCash drops
    /// by 100.
    /// </summary>
    private void AddToThePot()
    {
        LocalPlayerPotContribution += RaceInfo.CurrentBet * 2;
        RemotePlayerPotContribution += RaceInfo.CurrentBet * 2;
        TempCurrentCash -= RaceInfo.CurrentBet;
    }

    /// <summary>
    /// The timer is reset but paused here. The turn coroutine starts it after its 0.5 second delay.
    /// </summary>
    private IEnumerator StartLocalOrRemotePlayerTurn(bool localPlayerGoesFirst)
    {
        if (localPlayerGoesFirst)
        {
            ResetTimer(false);
            UpdateLocalButtonText();
            State = eScreenState.LocalPlayerTurn;
            animator.SetTrigger("SlideToFirstPlayer");
            yield return StartCoroutine(StartLocalPlayerTurn(0.5f));
        }
        else
        {
            ResetTimer(false);
            UpdateRemoteButtonText();
            State = eScreenState.RemotePlayerTurn;

            // When the remote player starts, the two panels swap sibling order so the slide
            // animation reaches the remote panel first.
            int localPanelIndex = LocalPanel.transform.GetSiblingIndex();
            int remotePanelIndex = RemotePanel.transform.GetSiblingIndex();

            LocalPanel.transform.SetSiblingIndex(remotePanelIndex);
            RemotePanel.transform.SetSiblingIndex(localPanelIndex);
            animator.SetTrigger("SlideToFirstPlayer");

            yield return StartCoroutine(StartRemotePlayerTurn(0.5f));
        }
    }

    /// <summary>
    /// After the delay the local panel opens and the timer runs. Clearing PlayerHasMadeBetChoice
    /// allows one new action.
    /// </summary>
    private IEnumerator StartLocalPlayerTurn(float delay)
    {
        yield return new WaitForSeconds(delay);
        RematchNavPanel.interactable = false;
        LocalPanel.interactable = true;
        RemotePanel.interactable = false;
        TimerRunning = true;

        PlayerHasMadeBetChoice = false;
    }

    /// <summary>
    /// Opens the remote turn. A bot gets the situation, e.g. turn 1 with 200/200 gives (1, 400,
    /// 400, 600, false); from turn 2 the fourth value is twice the pot. A networked rival's action
    /// is awaited and replayed through the same bet coroutines with invokedByLocalPlayer false.
    /// </summary>
    private IEnumerator StartRemotePlayerTurn(float delay)
    {
        yield return new WaitForSeconds(delay);
        RematchNavPanel.interactable = false;
        LocalPanel.interactable = false;
        RemotePanel.interactable = true;
        TimerRunning = true;

        PlayerHasMadeBetChoice = false;

        if (NetworkManager.IsOpponentBot())
        {
            AI.UpdateSituation(TurnNumber, TotalPot, LocalPlayerPotContribution - RemotePlayerPotContribution + TotalPot,
                               TurnNumber != 1 ? TotalPot * 2 : (long)(TotalPot * 1.5f), SomeoneHasGoneAllIn);
        }
        else if (NetworkManager.IsRTConnectedToRival())
        {
            OpponentBetActionResult opponentAction = new OpponentBetActionResult();
            yield return StartCoroutine(NetworkManager.GetOpponentBetAction(opponentAction));

            switch (opponentAction.Action)
            {
            case eOpponentBetAction.Hold:
                yield return StartCoroutine(Hold(false));
                break;
            case eOpponentBetAction.Match:
                yield return StartCoroutine(Match(false));
                break;
            case eOpponentBetAction.Raise:
                yield return StartCoroutine(Raise(false));
                break;
            case eOpponentBetAction.AllIn:
                SomeoneHasGoneAllIn = true;
                yield return StartCoroutine(AllIn(false, opponentAction.Amount));
                break;
            case eOpponentBetAction.None:
                // Should not come to this don't think it's a fatal error so leave the race.
                Debug.LogError("\"None\" bet action from opponent, something went wrong, go back to the garage");
                // An empty or unknown action leaves the race instead of stalling the turn.
                BackToGarage();
                break;
            default:
                // Should not come to this don't think it's a fatal error so leave the race.
                Debug.LogError("Unrecognised bet action, go back to the garage");
                BackToGarage();
                break;
            }
        }
    }

    /// <summary>
    /// Hold settles the pot at the holder's lower share. If local 200 and remote 600 and the local
    /// player holds, remote drops to 200. If the remote player holds from 200 against local 600,
    /// local drops to 200 and 400 returns to TempCurrentCash.
    /// </summary>
    public IEnumerator Hold(bool invokedByLocalPlayer)
    {
        if (PlayerHasMadeBetChoice)
        {
            Debug.LogWarning("EY, stop spamming the buttons!");
            yield break;
        }

        PlayerHasMadeBetChoice = true;

        long localPlayerCashMissingFromPot = RemotePlayerPotContribution - LocalPlayerPotContribution;
        long remotePlayerCashMissingFromPot = -1 * localPlayerCashMissingFromPot;

        TimerRunning = false;

        if (invokedByLocalPlayer)
        {
            RemotePlayerPotContribution -= localPlayerCashMissingFromPot;
        }
        else // Invoked by Remote Player
        {
            TempCurrentCash += remotePlayerCashMissingFromPot;
            LocalPlayerPotContribution -= remotePlayerCashMissingFromPot;
            yield return StartCoroutine(AnimateButton(RemoteHoldButton));
        }

        LocalHoldButton.interactable = false;
        LocalMatchButton.interactable = false;
        LocalRaiseButton.interactable = false;
        LocalAllInButton.interactable = false;

        HideTimers();
        AnalyticsManager.OnBetHold(invokedByLocalPlayer);

        Timer = 2f;
        TimerRunning = true;
        // The shares are equal by now, so half the pot is each player's stake for the race.
        RaceInfo.CurrentBet = TotalPot / 2;
        State = eScreenState.WagerAgreed;

        // Only local actions are sent. Remote ones have just arrived from the network.
        if (NetworkManager.IsRTConnectedToRival() && invokedByLocalPlayer)
        {
            NetworkManager.InvokeBetAction(eOpponentBetAction.Hold);
        }
    }

    /// <summary>
    /// Match raises the lower share to the higher, e.g. local 200 against remote 600: the local
    /// player pays 400, the pot becomes 1200 and CurrentBet 600.
    /// </summary>
    public IEnumerator Match(bool invokedByLocalPlayer)
    {
        if (PlayerHasMadeBetChoice)
        {
            Debug.LogWarning("EY, stop spamming the buttons!");
            yield break;
        }

        PlayerHasMadeBetChoice = true;

        long localPlayerCashMissingFromPot = RemotePlayerPotContribution - LocalPlayerPotContribution;
        long remotePlayerCashMissingFromPot = -1 * localPlayerCashMissingFromPot;

        TimerRunning = false;

        // On turn 1 no raise has happened yet, so the shares are equal and there is nothing to
        // match. Only an error is logged.
        if (TurnNumber == 1)
        {
            Debug.LogError("You can't Match on the first turn!");
        }
        else if (invokedByLocalPlayer)
        {
            TempCurrentCash -= localPlayerCashMissingFromPot;
            LocalPlayerPotContribution += localPlayerCashMissingFromPot;
            UpdateRemoteButtonText();
        }
        else // Invoked by Remote Player
        {
            RemotePlayerPotContribution += remotePlayerCashMissingFromPot;
            UpdateLocalButtonText();
        }

        if (!invokedByLocalPlayer)
        {
            yield return StartCoroutine(AnimateButton(RemoteMatchButton));
        }

        LocalHoldButton.interactable = false;
        LocalMatchButton.interactable = false;
        LocalRaiseButton.interactable = false;
        LocalAllInButton.interactable = false;

        HideTimers();
        AnalyticsManager.OnBetMatch(invokedByLocalPlayer);

        Timer = 2f;
        TimerRunning = true;
        RaceInfo.CurrentBet = TotalPot / 2;
        State = eScreenState.WagerAgreed;

        if (NetworkManager.IsRTConnectedToRival() && invokedByLocalPlayer)
        {
            NetworkManager.InvokeBetAction(eOpponentBetAction.Match);
        }
    }

    /// <summary>
    /// On turn 1 the raiser adds half the pot, e.g. 200/200 becomes 400/200. Later the raiser adds
    /// three times their shortfall, e.g. the remote player at 200 against 400 adds 600 to reach
    /// 800. The turn then passes to the other player.
    /// </summary>
    public IEnumerator Raise(bool invokedByLocalPlayer)
    {
        if (PlayerHasMadeBetChoice)
        {
            Debug.LogWarning("EY, stop spamming the buttons!");
            yield break;
        }

        PlayerHasMadeBetChoice = true;

        long localPlayerCashMissingFromPot = RemotePlayerPotContribution - LocalPlayerPotContribution;
        long remotePlayerCashMissingFromPot = -1 * localPlayerCashMissingFromPot;

        TimerRunning = false;

        if (invokedByLocalPlayer)
        {
            if (TurnNumber == 1)
            {
                TempCurrentCash -= TotalPot / 2;
                LocalPlayerPotContribution += TotalPot / 2;
            }
            else
            {
                TempCurrentCash -= localPlayerCashMissingFromPot * 3;
                LocalPlayerPotContribution += localPlayerCashMissingFromPot * 3;
            }

            // The next turn waits 0.5 seconds before reading TurnNumber, so the increment below
            // lands first.
            State = eScreenState.RemotePlayerTurn;
            StartCoroutine(StartRemotePlayerTurn(0.5f));
            TurnNumber++;
            UpdateRemoteButtonText();
        }
        else
        {
            if (TurnNumber == 1)
            {
                RemotePlayerPotContribution += TotalPot / 2;
            }
            else
            {
                RemotePlayerPotContribution += remotePlayerCashMissingFromPot * 3;
            }

            State = eScreenState.LocalPlayerTurn;
            StartCoroutine(StartLocalPlayerTurn(0.5f));
            yield return StartCoroutine(AnimateButton(RemoteRaiseOrAllInButton));
            TurnNumber++;
            UpdateLocalButtonText();
        }

        animator.SetTrigger("SlideBetweenPlayers");

        // Check if it's AI and the trackers are tracking or not
        if (!NetworkManager.IsOpponentBot() || AIRaiseTracking)
        {
            if (invokedByLocalPlayer)
            {
                MyRaiseCount++;
            }
            else
            {
                OpponentRaiseCount++;
            }
        }

        AnalyticsManager.OnBetRaise(invokedByLocalPlayer);

        // The timer is paused until the next turn's delayed start sets TimerRunning.
        ResetTimer(true);

        if (NetworkManager.IsRTConnectedToRival() && invokedByLocalPlayer)
        {
            // Sends the new total of the local share, not the amount added.
            NetworkManager.InvokeBetAction(eOpponentBetAction.Raise, LocalPlayerPotContribution);
        }
    }

    /// <summary>
    /// True once each side has raised at least twice since the last ResetRaiseStatus.
    /// </summary>
    public static bool HasExcessRaiseStatus()
    {
        bool retval = MyRaiseCount >= 2 && OpponentRaiseCount >= 2;
        return retval;
    }

    public static void ResetRaiseStatus()
    {
        MyRaiseCount = 0;
        OpponentRaiseCount = 0;
    }

    /// <summary>
    /// On turn 1 all-in adds the amount and passes the turn, like a raise. Later it ends betting by
    /// setting the other share equal to the all-in share. If remote goes all in with 300 from 400
    /// against local 800, both become 700 and 100 returns to TempCurrentCash.
    /// </summary>
    public IEnumerator AllIn(bool invokedByLocalPlayer, long betAmount)
    {
        if (PlayerHasMadeBetChoice)
        {
            Debug.LogWarning("EY, stop spamming the buttons!");
            yield break;
        }

        PlayerHasMadeBetChoice = true;

        TimerRunning = false;

        if (TurnNumber == 1)
        {
            TurnNumber++;

            if (invokedByLocalPlayer)
            {
                LocalPlayerPotContribution += betAmount;
                // A local all-in stakes everything, so the displayed cash goes to zero.
                TempCurrentCash = 0;

                State = eScreenState.RemotePlayerTurn;
                StartCoroutine(StartRemotePlayerTurn(0.5f));
                UpdateRemoteButtonText();
            }
            else
            {
                RemotePlayerPotContribution += betAmount;

                State = eScreenState.LocalPlayerTurn;
                StartCoroutine(StartLocalPlayerTurn(0.5f));
                UpdateLocalButtonText();
            }

            animator.SetTrigger("SlideBetweenPlayers");

            ResetTimer(true);
        }
        else
        {
            if (invokedByLocalPlayer)
            {
                LocalPlayerPotContribution += betAmount;

                long remotePlayerCashMissingFromPot = RemotePlayerPotContribution - LocalPlayerPotContribution;
                RemotePlayerPotContribution -= remotePlayerCashMissingFromPot;

                TempCurrentCash = 0;
            }
            else
            {
                RemotePlayerPotContribution += betAmount;

                long localPlayerCashMissingFromPot = LocalPlayerPotContribution - RemotePlayerPotContribution;

                LocalPlayerPotContribution -= localPlayerCashMissingFromPot;

                TempCurrentCash += localPlayerCashMissingFromPot;
            }

            LocalHoldButton.interactable = false;
            LocalMatchButton.interactable = false;
            LocalRaiseButton.interactable = false;
            LocalAllInButton.interactable = false;

            HideTimers();

            Timer = 2f;
            TimerRunning = true;
            RaceInfo.CurrentBet = TotalPot / 2;

            State = eScreenState.WagerAgreed;
        }

        SomeoneHasGoneAllIn = true;

        if (NetworkManager.IsRTConnectedToRival() && invokedByLocalPlayer)
        {
            NetworkManager.InvokeBetAction(eOpponentBetAction.AllIn, betAmount);
        }
    }

    public void UI_Hold()
    {
        StartCoroutine(Hold(true));
    }

    public void UI_Match()
    {
        StartCoroutine(Match(true));
    }

    public void UI_Raise()
    {
        StartCoroutine(Raise(true));
    }

    public void UI_AllIn()
    {
        // The whole remaining displayed cash is offered as the all-in amount.
        StartCoroutine(AllIn(true, TempCurrentCash));
    }

    #endregion

    #region Button Updating

    /// <summary>
    /// Refreshes the local button costs. On turn 1 Match is hidden and Raise costs the local share,
    /// which equals the half pot Raise adds. If cash can't cover that, Raise is swapped for an All
    /// In that costs all remaining cash.
    /// </summary>
    private void UpdateLocalButtonText()
    {
        long localPlayerCashMissingFromPot = RemotePlayerPotContribution - LocalPlayerPotContribution;

        if (TurnNumber == 1)
        {
            LocalMatchButton.gameObject.SetActive(false);

            if (TempCurrentCash < TotalPot / 2)
            {
                LocalRaiseButton.gameObject.SetActive(false);
                LocalAllInButton.gameObject.SetActive(true);

                LocalAllInButton.SetButtonCost(TempCurrentCash, Currency.eType.Cash, true);
                LocalAllInButton.interactable = TempCurrentCash > 0;
            }
            else
            {
                LocalRaiseButton.SetButtonCost(LocalPlayerPotContribution, Currency.eType.Cash, true);
            }
        }
        else
        {
            LocalMatchButton.gameObject.SetActive(true);
            LocalMatchButton.SetButtonCost(localPlayerCashMissingFromPot, Currency.eType.Cash, true);

            LocalHoldButton.SetButtonCost(0, Currency.eType.Cash, true);

            if (TempCurrentCash < localPlayerCashMissingFromPot)
            {
                LocalRaiseButton.gameObject.SetActive(false);
                LocalAllInButton.gameObject.SetActive(true);

                LocalAllInButton.SetButtonCost(TempCurrentCash, Currency.eType.Cash, true);
                LocalAllInButton.interactable = TempCurrentCash > 0;
            }
            else
            {
                // After a raise the raiser's share is twice the other, so the shortfall equals the
                // local share. For local 400 against 800, 400 + 2 × 400 = 1200 matches the 3 × 400
                // that Raise takes.
                LocalRaiseButton.SetButtonCost(LocalPlayerPotContribution + localPlayerCashMissingFromPot * 2,
                                               Currency.eType.Cash, true);

                LocalRaiseButton.interactable = TempCurrentCash >=
                                                LocalPlayerPotContribution + localPlayerCashMissingFromPot * 2;
            }

            LocalMatchButton.interactable = TempCurrentCash >= localPlayerCashMissingFromPot;

            // After any all-in the local player can only hold or match.
            if (SomeoneHasGoneAllIn)
            {
                LocalRaiseButton.gameObject.SetActive(false);
                LocalRaiseButton.interactable = false;
            }
        }

        string localPlayerPotContribution = LocalPlayerPotContribution.ToString("N0").LogRichText("yellow");
        string remotePlayerPotContribution = RemotePlayerPotContribution.ToString("N0").LogRichText("cyan");
    }

    /// <summary>
    /// Here the difference is local minus remote, the amount the remote player lacks, and it sizes
    /// the remote raise cost shown.
    /// </summary>
    private void UpdateRemoteButtonText()
    {
        long localPlayerCashMissingFromPot = LocalPlayerPotContribution - RemotePlayerPotContribution;

        if (TurnNumber == 1)
        {
            RemoteMatchButton.gameObject.SetActive(false);

            RemoteRaiseOrAllInButton.SetButtonCost(RemotePlayerPotContribution, Currency.eType.Cash,
                                                   true);
        }
        else
        {
            RemoteHoldButton.gameObject.SetActive(true);

            RemoteHoldButton.SetButtonCost(0, Currency.eType.Cash, true);

            RemoteMatchButton.SetButtonCost(RemotePlayerPotContribution, Currency.eType.Cash, true);

            RemoteRaiseOrAllInButton.SetButtonCost(RemotePlayerPotContribution + localPlayerCashMissingFromPot * 2,
                                                   Currency.eType.Cash, true);
        }

        if (SomeoneHasGoneAllIn)
        {
            RemoteRaiseOrAllInButton.SetText(Language.Get("TEXT_BETTING_SCREEN_NOT_AVAILABLE"));
            RemoteRaiseOrAllInButton.SetBackgroundColour(NavPanelItem.ePanelColour.Black);
        }

        string localPlayerPotContribution = LocalPlayerPotContribution.ToString("N0").LogRichText("yellow");
        string remotePlayerPotContribution = RemotePlayerPotContribution.ToString("N0").LogRichText("cyan");
    }

    #endregion

    #region UI Updating

    /// <summary>
    /// Both pot texts count from the last shown value to the new total over 0.25 seconds.
    /// </summary>
    private void UpdatePotText()
    {
        if (LastKnownPotValue != TotalPot)
        {
            LocalPotText.BeginAccumulationAnimation(string.Empty, LastKnownPotValue, TotalPot, 0.25f);
            RemotePotText.BeginAccumulationAnimation(string.Empty, LastKnownPotValue, TotalPot, 0.25f);

            LastKnownPotValue = TotalPot;
        }
    }

    private void UpdateBalanceText()
    {
        if (LastKnownCashBalance != TempCurrentCash)
        {
            // The currency sign and a {0} placeholder form the template that the animation fills
            // with "N0" grouped numbers.
            string cashAvailable = Language.Format("TEXT_BETTING_SCREEN_CASH_AVAILABLE", '¤' + "{0}");
            LocalBalance.BeginAccumulationAnimation(cashAvailable, LastKnownCashBalance, TempCurrentCash, 0.25f, false, "N0");

            LastKnownCashBalance = TempCurrentCash;
        }
    }

    private void UpdateTimerText()
    {
        // Rounds up so that 0.2 seconds left shows "00:01". A timer at or just below zero shows
        // "00:00".
        var timerText = "00:" + Mathf.CeilToInt(Timer).ToString("00");

        RematchTimeRemaining.text = timerText;
        LocalTimeRemaining.text = timerText;
        RemoteTimeRemaining.text = timerText;
    }

    private void HideTimers()
    {
        LocalTimeRemaining.gameObject.SetActive(false);
        RemoteTimeRemaining.gameObject.SetActive(false);
    }

    #endregion

    #region Coroutines

    /// <summary>
    /// Brightens the button by a colour multiplier of 3 for half a second, then restores 1.
    /// Unscaled time keeps the flash running even if the game's time scale is changed.
    /// </summary>
    private IEnumerator AnimateButton(NavPanelButton button)
    {
        float time = 0f;
        var newColourBlock = button.colors;

        // For some reason the buttons SetButtonCost() method sets the images colour,
        // so can't think of another way to do this than set the colour again in the
        // colourBlock of the button

        while (time < 0.5f)
        {
            newColourBlock.colorMultiplier = 3f;
            button.colors = newColourBlock;

            time += Time.unscaledDeltaTime;
            yield return 0;
        }

        newColourBlock.colorMultiplier = 1f;
        button.colors = newColourBlock;
    }

    #endregion

    private void ResetTimer(bool pause)
    {
        Timer = MAX_TIME;
        TimerRunning = !pause;
    }

    #region Navigation

    /// <summary>
    /// Shared exit for timeouts, declines, failed network steps and blocked races. It cancels
    /// betting with a real peer, leaves the race, closes the betting series, loads the garage if
    /// needed, swaps this screen for the leaderboard and hub, queues servicing at durability 10 or
    /// less, and resets race and AI state.
    /// </summary>
    private void BackToGarage()
    {
        if (!NetworkManager.IsOpponentBot() && NetworkManager.NumRTPeers() > 1)
        {
            NetworkManager.CancelBetting();
        }

        NetworkManager.LeaveRace();
        NetworkBettingSeriesTracker.SeriesFinished(RaceEventManager.CurrentRaceEventBase.EventName);

        // If we're not in the garage then something is seriously wrong, most likely due to race validation
        // so recommend only loading the garage if we aren't currently loaded into it
        if (ApplicationExtension.loadedLevelName != "GarageScene")
        {
            ApplicationExtension.LoadLevel("GarageScene");
        }

        ScreenManager.RemoveScreen(this);

        // NOTE: this will create duplicate LeaderboardScreens together with queued pops, but we pop instead of replace here
        // for resilience:
        // There seems to be cases where things such as the race result screen fail on loading and so won't amend that screen instance
        // We have a better chance of getting a new screen than failing to push the old one properly.
        var leaderboardScreen = ScreenManager.NewScreen<LeaderboardScreen>(false, false);
        leaderboardScreen.ScreenMode = LeaderboardScreen.eMode.PostBetting;
        var hubScreen = ScreenManager.NewScreen<HubScreen>(false, true);
        hubScreen.IsReturningAfterRace = true;

        ScreenManager.PushScreen(leaderboardScreen);

        // NOTE: we do not need to hide any of the screens ourselves unless new screen is a navbar type screen.
        // This is already handled by ScreenManager.

        PlayerProfile profile = ProfileManager.PlayerProfile;
        if (profile.GetActiveCar().CarInstance.Status.Durability <= 10)
        {
            ScreenManager.NewScreen<ServicingScreen>(false, true);
        }

        RaceInfo.RaceReset();
        AI.StopAI();
        startBettingResults = null;
    }

    /// <summary>
    /// Checks the car can run the track's laps, then with a live connection and a rival or bot it
    /// waits for NetworkManager to be ready, bailing to the garage if the connection drops. The
    /// transition stays off while waiting and becomes a 0.3 second fade once the race load starts.
    /// </summary>
    private IEnumerator StartRace()
    {
        Car.ServicingStatus raceStatus =
            ProfileManager.PlayerProfile.GetActiveCar().CanRace(RaceInfo.CurrentTrackData.Laps);
        if (raceStatus != Car.ServicingStatus.Ok)
        {
            Debug.LogError("Can't start a new race of {0} laps due to servicing status of {1}",
                           RaceInfo.CurrentTrackData.Laps, raceStatus);
            BackToGarage();
            yield break;
        }

        TransitionType = eTransitionType.None;

        if (NetworkManager.IsNrtConnected() &&
            (NetworkManager.IsRTConnectedToRival() || NetworkManager.IsOpponentBot()))
        {
            NetworkManager.SetRaceControllerToStartState();
            while (!NetworkManager.ReadyToStartRace())
            {
                if (!NetworkManager.IsNrtConnected() || !NetworkManager.IsRTConnectedToRival())
                {
                    Debug.LogError(
                        "Bailing! NetworkManager.IsNrtConnected() : {0}, NetworkManager.IsRTConnectedToRival() : {1}",
                        NetworkManager.IsNrtConnected(), NetworkManager.IsRTConnectedToRival());
                    BackToGarage();
                    yield break;
                }

                yield return null;
            }
        }
        else
        {
            BackToGarage();
            yield break;
        }

        // addresses multiple calls to followup coroutine
        CoroutineHelper.StartCoroutine(GoRace());

        TransitionType = eTransitionType.Fade;
        TransitionDuration = 0.3f;
        AI.StopAI();
    }

    /// <summary>
    /// Shows a loading overlay, sets up the player car and then the opponent car on the track root,
    /// waits for the versus screen animation, and hands control to that screen.
    /// </summary>
    private static IEnumerator<YieldInstruction> GoRace()
    {
        ScreenManager.NewScreen<LoadingOverlay>(false, true);

        GameObject trackRoot = SimpleSingleton<SessionManager>.Instance.GetTrackRoot();

        yield return CoroutineHelper.StartCoroutine(RaceLoader.SetupPlayerCarCoroutine(trackRoot));
        yield return CoroutineHelper.StartCoroutine(RaceLoader.SetupOpponentCarCoroutine(trackRoot));

        yield return CoroutineHelper.StartCoroutine(VersusScreen.LoadVersusScreenAndWaitForAnimFinish());

        var vs = ScreenManager.FindScreen<VersusScreen>();

        CoroutineHelper.StartCoroutine(vs.AdvanceToRace());
    }

    #endregion

    #region Developer

    [DebugPanelManualGUI]
    private static void RenderDebugPanel()
    {
        if (GUILayout.Button("Reset Server PvP rate limit"))
        {
            // NOTE this string must match those in the server side script
            MongzsAwesomeServerHacks.SendCommandToServer("ResetPvPRateLimit");
        }
    }

    #endregion

    /// <summary>
    /// Completes once both snapshot callbacks have run, whether or not the renders succeeded.
    /// </summary>
    public IEnumerator WaitForSnapshotsToBeGenerated()
    {
        while (!LocalCarsSnapshotted || !OpponentCarsSnapshotted)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Hides the rematch car images until their textures arrive. The layout is rebuilt before both
    /// renders are requested. Callbacks that arrive after the screen is destroyed do nothing. The
    /// opponent render is requested with the no-cache flag.
    /// </summary>
    private void GenerateCarSnapshots()
    {
        RematchLocalCarSnapshot.gameObject.SetActive(false);
        RematchOpponentCarSnapshot.gameObject.SetActive(false);

        LayoutRebuilder.ForceRebuildLayoutImmediate(Scroller.GetComponent<RectTransform>());
        CarPhotoStudio.RequestSnapshot(CarPhotoStudio.eSnapshotSize.Large,
                                       Profile.GetActiveCar()
                                              .CarInstance.Item.CarVariantID, CarPhotoStudio.eRenderCameras.VSScreenPlayerCarCameraSetup,
                                       (bool success, Texture2D texture) =>
                                       {
                                           if (IsDestroyed)
                                           {
                                               return;
                                           }

                                           if (success)
                                           {
                                               RematchLocalCarSnapshot.gameObject.SetActive(true);
                                               LocalSegmentCarSnapshot.gameObject.SetActive(true);
                                               SetupCarSnapshotImage(RematchLocalCarSnapshot, texture);

                                               LocalSegmentCarSnapshot.texture = texture;
                                           }
                                           LocalCarsSnapshotted = true;
                                       });

        CarPhotoStudio.RequestSnapshot(CarPhotoStudio.eSnapshotSize.Large,
                                       RaceInfo.OpponentCarVariantID,
                                       CarPhotoStudio.eRenderCameras.VSScreenOpponentCarCameraSetup,
                                       PhotoStudioFlags.DontCache,
                                       (bool success, Texture2D texture) =>
                                       {
                                           if (IsDestroyed)
                                           {
                                               return;
                                           }

                                           if (success)
                                           {
                                               RematchOpponentCarSnapshot.gameObject.SetActive(true);
                                               RemoteSegmentCarSnapshot.gameObject.SetActive(true);
                                               SetupCarSnapshotImage(RematchOpponentCarSnapshot, texture);

                                               RemoteSegmentCarSnapshot.texture = texture;
                                           }
                                           OpponentCarsSnapshotted = true;
                                       });
    }

    /// <summary>
    /// Wraps the texture in a sprite at the image's pivot. The size is scaled so that a texture
    /// exactly LargeRenderSize.x wide becomes 750 units wide.
    /// </summary>
    private void SetupCarSnapshotImage(Image image, Texture2D texture)
    {
        image.sprite = Sprite.Create(texture,
                                     new Rect(0, 0, texture.width, texture.height),
                                     image.rectTransform.pivot);

        float scale = 750f / CarPhotoStudio.LargeRenderSize.x;

        image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, texture.width * scale);
        image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, texture.height * scale);
    }

    /// <summary>
    /// Fetches servicing costs for the car's model. On success it stores them in ServicingScreen's
    /// static fields, marks a pro pack when PackFitted is at least 1, and records the analytic. On
    /// failure nothing is stored or sent.
    /// </summary>
    private IEnumerator SendServiceNeededAnalytic()
    {
        CarInventoryInstance car = Profile.GetActiveCar().CarInstance;
        string model = car.Item.Model;

        ServicingCostManagerStatus status = new ServicingCostManagerStatus();
        yield return StartCoroutine(SimpleSingleton<ServicingCostManager>.Instance.GetServiceCarCostsRequestCoroutine(status, model));

        if (status == eGenericStatus.Success)
        {
            if (status.ServicingGlobalCosts != null)
            {
                ServicingScreen.ServicingGlobalCosts = status.ServicingGlobalCosts;
            }

            if (status.ServicingModelCosts != null)
            {
                ServicingScreen.ServicingModelCosts = status.ServicingModelCosts;
            }

            ServicingScreen.HasProPack = car.Status.CarUpgradeStatus.PackFitted >= 1;
            AnalyticsManager.OnServiceNeeded();
        }
    }

    /// <summary>
    /// Jumps layer 0 to the end of its current state, which also lets the intro wait in
    /// StartCountdownAfterIntroAnimationCoroutine finish.
    /// </summary>
    public void UI_SkipAnimation()
    {
        animator.AdvanceToEndOfCurrentState(0);
    }
}
