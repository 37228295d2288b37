/*
 * Shows the player's rank ladder, the current rank's objectives, a pip-and-star progress bar and
 * the prize list, and animates collecting a completed stage. Awake snapshots the profile's rank,
 * stage and per-objective progress and builds every section from that snapshot and RankManager's
 * current rank data. Update compares the live profile with the snapshot each frame and rebuilds
 * the bar, objectives, prizes and collect button when they differ or ForceUpdate is set.
 * UI_Collect starts StageIncreaseCoroutine and the RankUp request together. ShowingRankUpAnimation
 * pauses Update's rebuilding and blocks back presses until the coroutine finishes. Steps that read
 * laid-out positions or sizes wait one frame through DeferredAction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using GameSparks.Core;
using GameSparks.Api.Responses;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class RankScreen : UIScreen
{
    #region Inspector Variables

    [SerializeField] private Slider RankProgress = null;

    [SerializeField] private Image RankBackgroundLine = null;

    /// <summary>
    /// Shown only while all objectives are achieved and not all prizes are collected, and
    /// CollectDisabled is shown in the opposite case. Both are moved to just below the prize border
    /// each time the prize list is built.
    /// </summary>
    [SerializeField] [KeyboardShortcut(KeyCode.Return)] private Button CollectButton = null;
    [SerializeField] private Image CollectDisabled = null;
    /// <summary>
    /// Vertical offset added to the bottom edge of the prize border when placing the collect
    /// button.
    /// </summary>
    [SerializeField] private float CollectButtonOffset = default;

    /// <summary>
    /// StarComplete and its particles are shown under the same condition as CollectButton, and the
    /// star flies to the rank ladder when a stage is collected.
    /// </summary>
    [SerializeField] private Image StarComplete = null;
    [SerializeField] private ParticleSystem StarCompleteParticles = null;
    [SerializeField] private Image StarIncomplete = null;
    /// <summary>
    /// Colour of objective lines not yet completed, and of the prize border and centre line until
    /// all objectives are achieved. It is also the colour that objective lines fade to when a
    /// rank's final stage is collected.
    /// </summary>
    [SerializeField] private Color InactiveLineColor = new Color(0.25f, 0.25f, 0.25f, 1f);

    /// <summary>
    /// Faded out when a rank's last stage is collected, and faded and bounced back in when the
    /// prize list is rebuilt with transitionIn.
    /// </summary>
    [SerializeField] private CanvasGroup PrizeCanvasGroup = null;
    [SerializeField] private Image PrizeBorder = null;
    [SerializeField] private Image PrizeCentreLine = null;

    /// <summary>
    /// Indexed by objective position in SetupObjectives, so it needs at least as many entries as
    /// the current rank has objectives.
    /// </summary>
    [SerializeField] private Image[] ObjectiveLines = null;

    /// <summary>
    /// Turned on only in Awake, at rank 9 stage 3 with every prize collected.
    /// </summary>
    [SerializeField] private GameObject RaceKingParticles = null;

    [Header("Current Rank")]
    [SerializeField] private RectTransform CurrentRankHighlight = null;
    /// <summary>
    /// Added to the y position of the current rank's row when placing the highlight.
    /// </summary>
    [SerializeField] private float CurrentRankHighlightOffset = default;
    /// <summary>
    /// Filled in groups of three, one group per stage, with a different pip sprite for each group.
    /// </summary>
    [SerializeField] private Image[] CurrentRankBarPips = null;
    [SerializeField] private Image[] CurrentRankBarStars = null;

    [Header("List Transforms")]
    [SerializeField] private VerticalLayoutGroup RankListVLayout = null;
    [SerializeField] private VerticalLayoutGroup TargetListVLayout = null;
    [SerializeField] private VerticalLayoutGroup PrizeListVLayout = null;

    [Header("Templates Prefabs")]
    [SerializeField] private RankScreen_Rank RankTemplate = null;
    [SerializeField] private RankScreen_Target TargetTemplatePrefab = null;

    [SerializeField] private RankScreen_BasePrize CashPrizeTemplatePrefab = null;
    [SerializeField] private RankScreen_BasePrize GoldPrizeTemplatePrefab = null;
    [SerializeField] private RankScreen_BasePrize MaxBetIncreasePrizeTemplatePrefab = null;
    [SerializeField] private RankScreen_BasePrize RaceBonusIncreasePrizeTemplatePrefab = null;
    [SerializeField] private RankScreen_BasePrize CashCapIncreasePrizeTemplatePrefab = null;
    [SerializeField] private RankScreen_BlueprintPrize BlueprintPrizeTemplatePrefab = null;

    [Header("Rank Up")]
    [SerializeField] private float StarFlyDuration = 0.5f;
	[SerializeField] private float StarFlyMinScale = 0.18f;
    [SerializeField] private float StarBounceDuration = 0.5f;
    [SerializeField] private float StarBounceScale = 0.5f;
    [SerializeField] private float StarNormalScale = 1.4f;
    [SerializeField] private float RankUpDuration = 1f;
	[SerializeField] private float CurrentRankHighlightBounceScale = 0.5f;
    [SerializeField] private float ObjectiveTransitionOutDuration = 0.25f;
    [SerializeField] private float ObjectiveTransitionInDuration = 0.4f;
    [SerializeField] private float PrizeTransitionInBounceScale = 0.12f;
    #endregion
    #region Member Variables

    /// <summary>
    /// Cached in Awake and read by Update to detect rank and objective changes.
    /// </summary>
    private PlayerProfile Profile;
    /// <summary>
    /// Index i holds the row for 1-based rank i + 1, so rank r is read as Ranks[r - 1].
    /// </summary>
    private List<RankScreen_Rank> Ranks = new List<RankScreen_Rank>();
    private List<RankScreen_Target> Objectives = new List<RankScreen_Target>();
    private List<RankScreen_BlueprintPrize> BlueprintPrizes = new List<RankScreen_BlueprintPrize>();

    /// <summary>
    /// A copy of the profile's per-objective progress, taken so that later changes to the profile
    /// list show up as differences in Update.
    /// </summary>
    private List<int> LastKnownObjectivesAchieved;
    /// <summary>
    /// Rank is 1-based, and stage is 1 to 3: each earlier stage is worth three pips on the bar.
    /// </summary>
    private int LastKnownRank;
    private int LastKnownStage;
    /// <summary>
    /// Set from the first objective ever created and not reset afterwards. ShowTooltips uses it as
    /// the anchor for the objectives tooltip.
    /// </summary>
    private RankScreen_Target FirstTarget;

    /// <summary>
    /// True from UI_Collect until StageIncreaseCoroutine ends. While true, Update skips rebuilding
    /// and both back-button handlers ignore presses.
    /// </summary>
    private bool ShowingRankUpAnimation;

    /// <summary>
    /// Set to true before the RankUp request and back to false in its callback.
    /// </summary>
    private bool WaitingForServerResponse;
    private bool ServerError;

    /// <summary>
    /// Makes the next Update rebuild even when the snapshot matches the profile; it is cleared
    /// after that rebuild. It is only honoured while no rank-up animation is running.
    /// </summary>
    private bool ForceUpdate;

	/// <summary>
	/// The number of entries sets how many ladder rows are built, and RankAssets.Instance.RankIcons
	/// needs an icon for each index. Each entry's name tag and RankCount go to that row's
	/// Initialise.
	/// </summary>
	private List<FakeRankInfo> FakeRanks = new List<FakeRankInfo>() { 
		new FakeRankInfo() { RankNameLoctag = "TEXT_RANK_NAME_1", MaxBet = 25, RankCount = 3 },
		new FakeRankInfo() { RankNameLoctag = "TEXT_RANK_NAME_2", MaxBet = 100, RankCount = 3 },
		new FakeRankInfo() { RankNameLoctag = "TEXT_RANK_NAME_3", MaxBet = 500, RankCount = 3 },
		new FakeRankInfo() { RankNameLoctag = "TEXT_RANK_NAME_4", MaxBet = 2000, RankCount = 3 },
		new FakeRankInfo() { RankNameLoctag = "TEXT_RANK_NAME_5", MaxBet = 10000, RankCount = 3 },
		new FakeRankInfo() { RankNameLoctag = "TEXT_RANK_NAME_6", MaxBet = 50000, RankCount = 3 },
		new FakeRankInfo() { RankNameLoctag = "TEXT_RANK_NAME_7", MaxBet = 200000, RankCount = 3 },
		new FakeRankInfo() { RankNameLoctag = "TEXT_RANK_NAME_8", MaxBet = 1000000, RankCount = 3 },
		new FakeRankInfo() { RankNameLoctag = "TEXT_RANK_NAME_9", MaxBet = 5000000, RankCount = 0 }
	};
	#endregion
	#region Built-in Methods

	/// <summary>
	/// The rank and stage snapshot is taken before SetupRankDisplay because the ladder rows and
	/// highlight are placed from it. If there is no current rank data, only the ladder is built and
	/// an error is logged.
	/// </summary>
	protected override void Awake()
    {
        base.Awake();

        Profile = ProfileManager.PlayerProfile;
        LastKnownRank = Profile.Rank.Rank;
        LastKnownStage = Profile.Rank.Stage;

        SetupRankDisplay();

		RankData rankData = RankManager.GetCurrentRankData();

		if ( rankData != null)
		{
			SetupObjectives(rankData);
			SetupCollectButton();
			
			SetupCurrentRankBar();
            
            // GetScreenResolution puts the longer side in x, so the check below matches 1136 by
            // 640 in either orientation.
            Vector2 resolution = GetScreenResolution();

            // At exactly that size the prize list is built one frame later; at any other size it
            // is built immediately.
            if (resolution.x == 1136 && resolution.y == 640)
            {
                DeferredAction.InvokeNextFrame(() => {
                    SetupPrizeList(rankData, false);
                });
            }
            else
            {
                SetupPrizeList(rankData, false);
            }

            LastKnownObjectivesAchieved = new List<int>(Profile.Rank.ObjectivesAchieved);

			// Same race-king condition as in SetupCurrentRankBar, evaluated once here, so the
			// particles do not change while the screen stays open.
			bool isRaceKing = LastKnownRank == 9 && LastKnownStage == 3 && RankManager.AllPrizesCollected();
			RaceKingParticles.SetActive(isRaceKing);
        }
		else
		{
			Debug.LogError(Topic.Ranks, "ARG; can't show objectives or prize list because our rank data is null!");
		}
    }

    protected override void Start()
    {
        base.Start();

        // The tooltip sequence runs on each open until it completes once and sets
        // RankScreenExplained.
        if (!Profile.IsOnboardingFlagSet(eOnboardingFlag.RankScreenExplained))
        {
            StartCoroutine(DoFtue());
        }

        SetNavbarToRankScreenMode();
    }

    protected override void Update()
    {
        base.Update();

        // Rebuilding is held back during the rank-up animation. The profile changes it ignores are
        // picked up on the first frame after the animation ends.
        if (!ShowingRankUpAnimation)
        {
            bool rankChanged = Profile.Rank.Rank != LastKnownRank || Profile.Rank.Stage != LastKnownStage;

            // Objective counts are compared only when the rank and stage are unchanged and no
            // rebuild is forced. For example, a snapshot of [2,0,1] against a live count of 3 for
            // objective 0 triggers a rebuild.
            if (!rankChanged && !ForceUpdate)
            {
                for ( int i = 0; i < LastKnownObjectivesAchieved.Count; i++)
                {
                    int lastKnownObjectiveAchieved = LastKnownObjectivesAchieved[i];
                    int currentProfileObjectiveAchieved = (int)RankManager.GetObjectiveAchieved(i);

                    if ( lastKnownObjectiveAchieved != currentProfileObjectiveAchieved)
                    {
                        rankChanged = true;
                        break;
                    }
                }
            }

            if ( rankChanged || ForceUpdate)
            {
                // The snapshot is refreshed before the setup calls because SetupCurrentRankBar
                // reads LastKnownRank and LastKnownStage.
                RankData rankData = RankManager.GetCurrentRankData();

                LastKnownRank = Profile.Rank.Rank;
                LastKnownStage = Profile.Rank.Stage;
                LastKnownObjectivesAchieved = new List<int>(Profile.Rank.ObjectivesAchieved);

                SetupCurrentRankBar();
                SetupObjectives(rankData);
                // transitionIn is true here, so the rebuilt prize list fades and bounces in. Awake
                // passes false, so the first build appears without the animation.
                SetupPrizeList(rankData, true);
                SetupCollectButton();

                ForceUpdate = false;
            }
		}

        // Checked every frame, even during the animation, so the navbar is switched back whenever
        // something else takes it out of rank-screen mode.
        if ( !NavbarManager.Navbar.IsInRankScreenMode)
        {
            SetNavbarToRankScreenMode();
        }
	}

    /// <summary>
    /// Each new row is made the first sibling, so the list ends up reversed: after three rows the
    /// order is 3, 2, 1, and rank 9 sits at the top.
    /// </summary>
    private void SetupRankDisplay()
    {
        for (int i = 0; i < FakeRanks.Count; i++)
        {
            RankScreen_Rank rankDisplay = Instantiate(RankTemplate);
            FakeRankInfo rankInfo = FakeRanks[i];
            Sprite icon = RankAssets.Instance.RankIcons[i];

            rankDisplay.Initialise(i + 1, icon, rankInfo.RankNameLoctag, rankInfo.RankCount, LastKnownRank, LastKnownStage);
            rankDisplay.gameObject.transform.SetParent(RankListVLayout.transform, false);
            rankDisplay.gameObject.transform.SetAsFirstSibling();
            Ranks.Add(rankDisplay);
        }

        Destroy(RankTemplate.gameObject);

        // Moved in front of the rows in sibling order, so it is drawn before, and therefore
        // behind, them.
        RankBackgroundLine.transform.SetAsFirstSibling();

        // Hidden until the next frame, when the layout has positioned the rows. Only y is aligned
        // to the current rank's row; x stays where it was.
        CurrentRankHighlight.gameObject.SetActive(false);
        DeferredAction.InvokeNextFrame(() =>
        {
            Vector3 targetPos = CurrentRankHighlight.transform.position;
            targetPos.y = Ranks[LastKnownRank - 1].transform.position.y + CurrentRankHighlightOffset;
            CurrentRankHighlight.transform.position = targetPos;
            CurrentRankHighlight.gameObject.SetActive(true);
        });
    }

    private void SetupCurrentRankBar()
    {
        // Example: stage 2 with two objectives achieved gives 3 + 2 = 5, so pips 0 to 2 get
        // RankPip1, pips 3 and 4 get RankPip2, and the rest get RankPipEmpty.
        int numBarPips = (LastKnownStage - 1) * 3 + RankManager.NumObjectivesAchieved();
        int i;
        for ( i = 0; i < CurrentRankBarPips.Length; i++)
        {
            if ( i < numBarPips)
            {
                if ( i < 3)
                {
                    CurrentRankBarPips[i].sprite = RankAssets.Instance.RankPip1;
                }
                else if ( i < 6)
                {
                    CurrentRankBarPips[i].sprite = RankAssets.Instance.RankPip2;
                }
                else
                {
                    CurrentRankBarPips[i].sprite = RankAssets.Instance.RankPip3;
                }
            }
            else
            {
                CurrentRankBarPips[i].sprite = RankAssets.Instance.RankPipEmpty;
            }
        }

        bool allPrizesCollected = LastKnownRank == 9 && LastKnownStage == 3 && RankManager.AllPrizesCollected();
        for (i = 0; i < CurrentRankBarStars.Length; i++)
        {
            // Stars before the current stage are filled, so stage 3 fills stars 0 and 1. Every
            // star is filled once rank 9 stage 3 has all its prizes collected.
            if ( i < LastKnownStage - 1 || allPrizesCollected)
            {
                CurrentRankBarStars[i].sprite = RankAssets.Instance.RankStar;
            }
            else
            {
                CurrentRankBarStars[i].sprite = RankAssets.Instance.RankStarEmpty;
            }
        }
    }

    private void SetupObjectives(RankData rankData)
    {
        // Objective rows from the previous build are destroyed before new ones are created from
        // rankData.
        foreach (RankScreen_Target objective in Objectives)
        {
            UnityEngine.Object.Destroy(objective.gameObject);
        }
        Objectives.Clear();

        if (rankData != null)
        {
            List<BaseRankObjective> rankObjectives = rankData.Objectives;
            for (int i = 0; i < rankObjectives.Count; i++)
            {
                BaseRankObjective rankObjective = rankObjectives[i];

                RankScreen_Target objective = UnityEngine.Object.Instantiate<RankScreen_Target>(TargetTemplatePrefab).GetComponent<RankScreen_Target>();
                objective.Init(i, rankObjective);
                objective.gameObject.transform.SetParent(TargetListVLayout.transform, false);

                Objectives.Add(objective);

                if (FirstTarget == null)
                {
                    FirstTarget = objective;
                }

                // An objective counts as complete when RankManager flags it or its achieved count
                // reaches the objective's Count. For example, 5 of 5 turns its line white.
                bool objectiveCompleted = RankManager.GetObjectiveComplete(i) || RankManager.GetObjectiveAchieved(i) >= rankObjective.Count;
                ObjectiveLines[i].color = objectiveCompleted ? Color.white : InactiveLineColor;
            }

            // The same condition as the collect button, so the complete star appears exactly when
            // collecting is possible.
            bool allObjectiveAchieved = RankManager.AllObjectivesAchieved() && !RankManager.AllPrizesCollected();
            StarComplete.gameObject.SetActive(allObjectiveAchieved);
            StarCompleteParticles.gameObject.SetActive(allObjectiveAchieved);
            // Emission is switched back on each time here because StageIncreaseCoroutine turns it
            // off.
            StarCompleteParticles.EnableEmission(true);
            StarIncomplete.gameObject.SetActive(!allObjectiveAchieved);
        }
        else
        {
            Debug.LogError(Topic.General, "ARG; can't display objectives because the player's rank data is null!");
        }
    }

    private void SetupPrizeList(RankData rankData, bool transitionIn)
    {
        // Unity's Destroy takes effect at the end of the frame. This clears every child, including
        // the cash-cap and max-bet items from the previous build.
        foreach (Transform child in PrizeListVLayout.transform.GetChildren())
        {
            Destroy(child.gameObject);
        }

        // Gold and Cash values go through int.Parse, which throws on a non-integer string. A
        // Blueprint's count is shown as, for example, "x3".
        foreach (RankPrize rankPrize in rankData.Prizes)
        {
            GameObject prizeGameObject = null;

            switch (rankPrize.PrizeType)
            {
                case "Gold":
                    prizeGameObject = GameObject.Instantiate(GoldPrizeTemplatePrefab.gameObject);
                    RankScreen_BasePrize goldPrizeGameObject = prizeGameObject.GetComponent<RankScreen_BasePrize>();
                    goldPrizeGameObject.PrizeValue.text = Currency.Hard(int.Parse(rankPrize.PrizeValue));
                    break;
                case "Cash":
                    prizeGameObject = GameObject.Instantiate(CashPrizeTemplatePrefab.gameObject);
                    RankScreen_BasePrize cashPrizeGameObject = prizeGameObject.GetComponent<RankScreen_BasePrize>();
                    cashPrizeGameObject.PrizeValue.text = Currency.ScaleSoft(int.Parse(rankPrize.PrizeValue), true);
                    break;
                case "Blueprint":
                    prizeGameObject = GameObject.Instantiate(BlueprintPrizeTemplatePrefab.gameObject);
                    RankScreen_BlueprintPrize blueprintPrizeGameObject = prizeGameObject.GetComponent<RankScreen_BlueprintPrize>();
                    blueprintPrizeGameObject.GenerateSnapshot(rankPrize.PrizeValue);
                    blueprintPrizeGameObject.PrizeValue.text = "x" + rankPrize.BlueprintOrProPackCount;
                    // Kept so OnDestroy can cancel the snapshot this prize started.
                    BlueprintPrizes.Add(blueprintPrizeGameObject);
                    break;
                default:
                    Debug.LogError(Topic.Ranks, "Prize type of {0} wasn't handled!", rankPrize.PrizeType);
                    // Skips the SetParent below, which would fail on a null object for an
                    // unhandled type.
                    continue;
            }

            prizeGameObject.transform.SetParent(PrizeListVLayout.transform, false);
        }

        // The cash-cap item is always added. Its value is shown only when a next rank exists with
        // a cash cap above zero.
        GameObject cashCapIncreasePrizeGameObject = GameObject.Instantiate( CashCapIncreasePrizeTemplatePrefab.gameObject);
        RankScreen_BasePrize cashCapIncreasePrize = cashCapIncreasePrizeGameObject.GetComponent<RankScreen_BasePrize>();
        cashCapIncreasePrize.Header.text = Language.Get("TEXT_RANK_SCREEN_CASH_CAP_INCREASE");
        RankData nextRankData = RankManager.GetNextRankData(true);
        if (nextRankData != null && nextRankData.CashCap > 0)
        {
            cashCapIncreasePrize.PrizeValue.enabled = true;
            cashCapIncreasePrize.PrizeValue.text = Currency.ScaleSoft(nextRankData.CashCap, true);
        }
        else
        {
            cashCapIncreasePrize.PrizeValue.enabled = false;
        }
        cashCapIncreasePrizeGameObject.transform.SetParent(PrizeListVLayout.transform, false);

        PlayerRank playerRank = ProfileManager.PlayerProfile.Rank;
        // Added only on the third stage of ranks 1 to 8. It reads the live profile rank, not the
        // snapshot.
        if (playerRank.Rank < 9 && playerRank.Stage == 3)
        {
            GameObject maxBetIncreasePrizeGameObject = GameObject.Instantiate(MaxBetIncreasePrizeTemplatePrefab.gameObject);
            RankScreen_BasePrize prizeRankScreenInterface = maxBetIncreasePrizeGameObject.GetComponent<RankScreen_BasePrize>();
            // Indexed by the 1-based rank, so rank 4 reads Bets[4].
            int nextMaxBet = BetRestrictions.Instance.Bets[playerRank.Rank].Amount;
            prizeRankScreenInterface.PrizeValue.text = Language.Format("TEXT_BETTING_SCREEN_BET", Currency.ScaleSoft(nextMaxBet, true));
            maxBetIncreasePrizeGameObject.transform.SetParent(PrizeListVLayout.transform, false);
        }

        PrizeBorder.color = RankManager.AllObjectivesAchieved() ? Color.white : InactiveLineColor;
        PrizeCentreLine.color = RankManager.AllObjectivesAchieved() ? Color.white : InactiveLineColor;

        // Both are hidden until the border has been resized on the next frame.
        PrizeBorder.enabled = false;
        PrizeCentreLine.enabled = false;

        DeferredAction.InvokeNextFrame(() =>
        {
            // Example: a preferred height of 300 gives 500 here and a border height of 616.
            float prizeListHeight = PrizeListVLayout.preferredHeight / 0.6f;
            float prizeBorderHeight = prizeListHeight + 116; //116 is basically some extra padding
            PrizeBorder.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, prizeBorderHeight);
            PrizeBorder.enabled = true;
            PrizeCentreLine.enabled = true;
            // Places the button on the border's bottom edge, scaled, plus CollectButtonOffset. A
            // border at (0, 0) with height 616, scale 1 and offset 40 puts it at (0, -268).
            Vector2 collectButtonPos = PrizeBorder.rectTransform.anchoredPosition + new Vector2(0f, PrizeBorder.rectTransform.rect.height * PrizeBorder.rectTransform.localScale.y * -0.5f + CollectButtonOffset);
            CollectButton.GetComponent<RectTransform>().anchoredPosition = collectButtonPos;
            CollectDisabled.rectTransform.anchoredPosition = collectButtonPos;

            if (transitionIn)
            {
                new CoroutineLoop(ObjectiveTransitionInDuration, delegate (float duration) {
                    // Once the screen's objects have been destroyed this comparison fails, so the
                    // loop stops touching them.
                    if (PrizeCanvasGroup != null)
                    {
                        // With the default 0.12, a value of 0.5 gives a scale of 1.12, and a value
                        // of 1 brings it back to 1.
                        float scale = Mathf.Sin(duration * Mathf.PI) * PrizeTransitionInBounceScale + 1f;
                        PrizeCanvasGroup.transform.localScale = new Vector3(scale, scale, 1f);
                        PrizeCanvasGroup.alpha = duration;
                    }
                }).Start();
            }
        });
    }

    private void SetupCollectButton()
    {
        bool allObjectivesComplete = RankManager.AllObjectivesAchieved() && !RankManager.AllPrizesCollected();
        CollectButton.gameObject.SetActive(allObjectivesComplete);
        CollectDisabled.gameObject.SetActive(!allObjectivesComplete);

        NavbarManager.Navbar.SetBackButtonEnabled(!allObjectivesComplete);
    }
    #endregion
    #region Loops/Coroutines

    private IEnumerator StageIncreaseCoroutine()
    {
        // Start positions and scale are captured before the screen shake so that every lerp starts
        // from where the star was when Collect was pressed.
        Vector3 starFlyStartPos = StarComplete.transform.position;
        Vector3 starFlyStartScale = StarComplete.transform.localScale;
        Vector3 starParticlesFlyStartPos = StarCompleteParticles.transform.position;

        Vector3 currentRankHighlightStartPos = CurrentRankHighlight.transform.position;
        Vector3 currentRankHighlightEndPos = CurrentRankHighlight.transform.position;
        // At rank 1 the end position equals the start, so the highlight only pulses in place.
        if (LastKnownRank > 1)
        {
            currentRankHighlightEndPos.y = Ranks[LastKnownRank - 1].transform.position.y + CurrentRankHighlightOffset;
        }

        yield return ScreenShake.Shake(new ScreenShake.ShakeParams() { DurationSec = ScreenShake.Duration.Medium, Amplitude = ScreenShake.Amplitude.Large });

        // Stop star particles
        StarCompleteParticles.EnableEmission(false);

        UnityEngine.UI.Image star = RankAssets.Instance.RankStar ? Ranks[LastKnownRank - 1].RankStars[LastKnownStage - 1] : Ranks[LastKnownRank - 2].RankStars[CurrentRankBarStars.Length - 1];
        // The particles head for the star's position captured here, while StarComplete follows the
        // star's live position every frame.
        Vector3 starParticlesFlyEndPos = star.transform.position;

        // Stages 1 and 2 move within the same rank; stage 3 finishes the rank and takes the branch
        // below.
        if (LastKnownStage < 3)
        {
            new CoroutineLoop(StarFlyDuration, delegate (float duration)
            {
                StarComplete.transform.position = Vector3.Lerp(starFlyStartPos, star.transform.position, duration);
                StarComplete.transform.localScale = Vector3.Lerp(starFlyStartScale, new Vector3(StarFlyMinScale, StarFlyMinScale, 1f), duration);
                StarCompleteParticles.transform.position = Vector3.Lerp(starParticlesFlyStartPos, starParticlesFlyEndPos, duration);
            }).Start();

            yield return new WaitForSeconds(StarFlyDuration);

            AudioManager.PlaySfx(SFX.Stinger.FreeRespinEnd);
            new CoroutineLoop(StarBounceDuration, delegate (float duration)
            {
                // With the defaults the ladder star scales from 1.4 up to 1.9 at the midpoint and
                // back to 1.4.
                float scale = Mathf.Sin(duration * Mathf.PI) * StarBounceScale + StarNormalScale;
                star.transform.localScale = new Vector3(scale, scale, 1f);
            }).Start();

            new CoroutineLoop(RankUpDuration, delegate (float duration)
            {
                // LerpUnclamped with sin(πt)·0.5 + t overshoots the end position: with the default
                // 0.5, the factor peaks near 1.105 at t ≈ 0.72 and settles at 1 when t = 1.
                float scale = Mathf.Sin(duration * Mathf.PI) * CurrentRankHighlightBounceScale + duration;
                CurrentRankHighlight.transform.position = Vector3.LerpUnclamped(currentRankHighlightStartPos, currentRankHighlightEndPos, scale);
            }).Start();

            // Reactivate star particles
            StarCompleteParticles.gameObject.SetActive(true);

            // Particles are reactivated immediately, but emission resumes only after a one-second
            // pause.
            yield return new WaitForSeconds(1f);
            StarCompleteParticles.EnableEmission(true);
        }
        else
        {

            new CoroutineLoop(StarFlyDuration, delegate (float duration)
            {
                StarComplete.transform.position = Vector3.Lerp(starFlyStartPos, star.transform.position, duration);
                StarComplete.transform.localScale = Vector3.Lerp(starFlyStartScale, new Vector3(StarFlyMinScale, StarFlyMinScale, 1f), duration);
                StarCompleteParticles.transform.position = Vector3.Lerp(starParticlesFlyStartPos, starParticlesFlyEndPos, duration);
            }).Start();

            // Runs alongside the star flight, fading every objective line to the inactive colour
            // and the prize group to transparent.
            new CoroutineLoop(ObjectiveTransitionOutDuration, delegate (float duration)
            {
                Color c = Color.Lerp(Color.white, InactiveLineColor, duration);
                for (int i = 0; i < ObjectiveLines.Length; i++)
                {
                    ObjectiveLines[i].color = c;
                }
                PrizeCanvasGroup.alpha = 1f - duration;
            }).Start();

            yield return new WaitForSeconds(StarFlyDuration);
			// The highlight jumps straight to its end position here instead of moving with the
			// overshoot used for stages 1 and 2.
			CurrentRankHighlight.transform.position = currentRankHighlightEndPos;
			AudioManager.PlaySfx(SFX.Stinger.EventEnd);
			StarCompleteParticles.EnableEmission(false);
            AudioManager.PlaySfx(SFX.UI.Select);
            foreach (RankScreen_Target target in Objectives)
            {
                StartCoroutine(target.TransitionIn(ObjectiveTransitionInDuration));
            }
            StartCoroutine(RateTheApp.ShowDialog());
        }

        // Objectives are rebuilt from whatever rank data RankManager holds now. The rest of the
        // screen is rebuilt by Update once the flag below is cleared and it sees the profile's
        // rank change.
        SetupObjectives(RankManager.GetCurrentRankData());
        ShowingRankUpAnimation = false;
    }

    private IEnumerator DoFtue()
    {
        // The onboarding flag is set only after the blank-screen tooltip sequence has finished.
        yield return Ftue.BlankScreen(ShowTooltips);

        Ftue.SetFlag(eOnboardingFlag.RankScreenExplained);
    }

    private IEnumerator ShowTooltips()
    {
        // Rank list
        yield return Ftue.TooltipBlock("TEXT_FTUE_RANK_SCREEN_RANKS", RankListVLayout);

        // Objectives
        yield return Ftue.TooltipBlock("TEXT_FTUE_RANK_SCREEN_TARGETS", FirstTarget);

        // Prize list
        yield return Ftue.TooltipBlock("TEXT_FTUE_RANK_SCREEN_PRIZES", PrizeListVLayout);
    }
    #endregion
    #region Button Callbacks

    public void UI_Collect()
    {
        // The flag is set before anything else so Update cannot rebuild the screen while the
        // animation starts. The animation does not wait for the server response.
        ShowingRankUpAnimation = true;
        StartCoroutine(StageIncreaseCoroutine());
        WaitingForServerResponse = true;

        //Distribute prizes and display new rank/quests
        RankManager.RankUp((LogEventResponse response) =>
        {
            // On error, ForceUpdate makes the first Update after the animation rebuild the screen
            // from the profile as it stands, and a generic server error dialog is shown.
            WaitingForServerResponse = false;
            if (response.HasErrors)
            {
                ServerError = true;
                ForceUpdate = true;
                GenericDialogBoxes.ShowGenericServerError(null);
            }
        });
    }
    #endregion

    #region Navbar to Rank mode

    /// <summary>
    /// Hides the navbar's rank button through its alpha only. The back button is enabled exactly
    /// when the collect button is hidden; OnDestroy restores both the alpha and the base race
    /// event.
    /// </summary>
    private void SetNavbarToRankScreenMode()
    {
		NavbarManager.Navbar.RankButton.GetComponent<CanvasGroup>().alpha = 0;
		NavbarManager.Navbar.RaceEventChanged(RaceEventManager.CurrentRaceEvent);
        NavbarManager.Navbar.SetBackButtonEnabled(!CollectButton.gameObject.activeSelf);
	}
	#endregion

	#region Utils

	/// <summary>
	/// Returns the screen size with the longer side as x, so portrait 640 by 1136 becomes (1136,
	/// 640).
	/// </summary>
	private Vector2 GetScreenResolution()
    {
		return  new Vector2
		{
			x = Screen.width >= Screen.height ? Screen.width : Screen.height,
			y = Screen.width >= Screen.height ? Screen.height : Screen.width
		};
	}
	#endregion
	#region Overrides

	/// <summary>
	/// Back presses are ignored while the rank-up animation runs.
	/// </summary>
	public override void OnBackButtonPressed()
    {
        if (!ShowingRankUpAnimation)
        {
            base.OnBackButtonPressed();
        }
    }

	protected override void OnDestroy()
    {
        // Cancels the snapshot of every blueprint prize created on this screen before the base
        // teardown runs.
        foreach ( RankScreen_BlueprintPrize prize in BlueprintPrizes)
        {
            prize.CancelSnapshot();
        }

        base.OnDestroy();
		NavbarManager.Navbar.RaceEventChanged(RaceEventManager.CurrentRaceEventBase);

		NavbarManager.Navbar.RankButton.GetComponent<CanvasGroup>().alpha = 1;

	}

	/// <summary>
	/// Debug panel button that opens another rank screen through ScreenManager.
	/// </summary>
	[DebugPanelManualGUI(null)]
	private static void DrawDebugMenu()
	{
		if (GUILayout.Button("Open Rank Screen"))
		{
			ScreenManager.NewScreen<RankScreen>(false, true, null, true);
		}
	}

	/// <summary>
	/// Returns true after passing the press to the base back handling. While the rank-up animation
	/// runs it does nothing and returns false.
	/// </summary>
	public override bool OnAndroidBackButtonPressed()
	{
		if (!ShowingRankUpAnimation)
		{
            base.OnBackButtonPressed();
            return true;
		}

		return false;
	}

	#endregion
	/// <summary>
	/// One ladder row's data: RankNameLoctag and RankCount are passed to
	/// RankScreen_Rank.Initialise.
	/// </summary>
	private struct FakeRankInfo
	{
		public string RankNameLoctag;
		public int MaxBet;
		public int RankCount;
	}
}
