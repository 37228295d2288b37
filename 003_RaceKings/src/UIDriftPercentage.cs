/*
 * Drives the drift HUD for the player's car: the floating boost drift meter, the drift score text,
 * and the corner and exit banners. A caller feeds UpdateStats each step with zone state, drift
 * angles and scores. Entering a zone resets the scores, staying in one updates the score, its
 * scale and the meter, and leaving starts ShowFinalFeedback, which judges the corner and then the
 * exit after a delay. FixedUpdate separately moves the meter toward a screen point beside the car
 * whenever the car is in, or just before, a drift zone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class UIDriftPercentage : MonoBehaviour
{
    const Topic LogTopic = Topic.UI;
    
    [FlagsAttribute]
    public enum eFeedbackState
    {
        NONE = 0,
        ACCELERATE = 1 << 0,
        USE_HANDBRAKE = 1 << 1,
        GREAT = 1 << 2,
        PERFECT = 1 << 3,
        LESS_GAS = 1 << 4,
        HANDBRAKE_TOO_EARLY = 1 << 5,
        HANDBRAKE_PERFECT = 1 << 6,
        HANDBRAKE_TOO_LATE = 1 << 7,
        HANDBRAKE_NONE = 1 << 8,
        PERFECT_CORNER = 1 << 9,
        PERFECT_EXIT = 1 << 10,
        SLOW_EXIT = 1 << 11,
        ALL = ACCELERATE | USE_HANDBRAKE | GREAT | PERFECT | LESS_GAS | PERFECT_CORNER | PERFECT_EXIT | SLOW_EXIT | HANDBRAKE_PERFECT | HANDBRAKE_TOO_EARLY | HANDBRAKE_TOO_LATE | HANDBRAKE_NONE,
    }

    public Image Banner;
    public Text OldFeedbackText;
    public Text NewFeedbackText;
    public Color TextColour;
	public Color DriftMoreTextColour;
	public Color OverdriftTextColour;
    public Color GreatColour;
    public Color PerfectColour;
	public Color DriftMoreColour;
	public Color OverdriftColour;
    public Color SlowColour;
    public BoostDriftMeter BoostDriftMeter;
    public TextFloat DriftScore;
    public Color DriftScoreImperfectColour;
    public AnimationCurve ScoringCurve;
    public ParticleSystem PerfectParticles;

    [SerializeField]
    private AnimationCurve GlowPulse;
    
    public float OkBannerScore = 8;
    public float DriftScorePerfectScale = 1.1f;
    [SerializeField]
    private float FadeOutTime = 0.5f;
    [SerializeField]
    private float GlowCrossFadeTime = 0.3f;
    [SerializeField]
    private float FeedbackDisplayTime = 0.75f;
    [SerializeField]
    private float CornerExitDelay = 0.5f;
    /// <summary>
    /// The longest throttle-off time on the straight that still earns an OK exit rather than a poor
    /// one.
    /// </summary>
    [SerializeField]
    private float CornerExitOkThrottleOffTime = 0.25f;

    /// <summary>
    /// The score of the last finished zone, copied when ShowFinalFeedback starts and compared with
    /// exactly 10 to detect a perfect corner.
    /// </summary>
    public float LastDriftZoneScore;

    /// <summary>
    /// This is static and is read when a zone ends, so it must be assigned before the first zone
    /// exit.
    /// </summary>
    public static CarInputs Inputs { get; set; }
    /// <summary>
    /// While true, UpdateStats stops moving the needle, so it stays where the zone ended.
    /// </summary>
    public bool OverrideNeedle { get; set; }
    public bool ShowCornerScore { get; set; }

    eFeedbackState FeedbackNewState;
    string FeedbackNewText;
    bool FeedbackInstantChange;
    /// <summary>
    /// Set in Start. Until then, UpdateStats returns NONE and does nothing.
    /// </summary>
    bool Initialised;

    float GlowAmount;
    float ThrottleOffTimeThisStraight;
    /// <summary>
    /// Seconds the angle has stayed in the perfect band without a break; any frame outside the band
    /// resets it to zero.
    /// </summary>
    float PerfectTime;
    bool LastDriftZonePerfect;
    float DriftScoreScale = 1.0f;
    bool InDriftZone;
    Color currentTargetColour;

    /// <summary>
    /// Both tables are keyed by the int value of a single feedback flag, with 0 meaning no message.
    /// </summary>
    Dictionary<int, string> FeedbackText;
    Dictionary<int, Color> BannerColors;

    public eFeedbackState MessagesEnabled { get; set; }
    
    public float CurrentDriftZoneScore { get; set; }
    public float CumulativeDriftZoneScore { get; set; }

	public bool FeedbackSystemBusy
	{
	    get; private set;
	}

    void Awake()
    {
        // The text table is filled later by this coroutine, after Language has loaded; until then
        // it exists but is empty.
        CoroutineHelper.StartCoroutine(CacheStringsWhenReady());

        BannerColors = new Dictionary<int, Color>();

        // Colours are read from the inspector fields at Awake, so later changes to those fields do
        // not reach this table.
        BannerColors[0] = Color.clear;
        BannerColors[(int)eFeedbackState.ACCELERATE] = DriftMoreColour;
        BannerColors[(int)eFeedbackState.USE_HANDBRAKE] = DriftMoreColour;
        BannerColors[(int)eFeedbackState.GREAT] = GreatColour;
        BannerColors[(int)eFeedbackState.PERFECT] = PerfectColour;
        BannerColors[(int)eFeedbackState.LESS_GAS] = OverdriftColour;
        BannerColors[(int)eFeedbackState.HANDBRAKE_TOO_EARLY] = OverdriftColour;
        BannerColors[(int)eFeedbackState.HANDBRAKE_PERFECT] = PerfectColour;
        BannerColors[(int)eFeedbackState.HANDBRAKE_TOO_LATE] = OverdriftColour;
        BannerColors[(int)eFeedbackState.HANDBRAKE_NONE] = OverdriftColour;
        BannerColors[(int)eFeedbackState.PERFECT_CORNER] = PerfectColour;
        BannerColors[(int)eFeedbackState.PERFECT_EXIT] = PerfectColour;
        BannerColors[(int)eFeedbackState.SLOW_EXIT] = SlowColour;
    }

	// Use this for initialization
	void Start()
	{
        Info("Start()");
        BoostDriftMeter.Show(false, true);

        ShowCornerScore = true;
        MessagesEnabled = eFeedbackState.ALL;

        Initialised = true;
	}
    
    void OnEnable()
    {
        Info("OnEnable()");
        // The zero duration hides the score at once, and both feedback texts are blanked so
        // nothing from before the disable shows again.
        DriftScore.CrossFadeAlpha(0.0f, 0.0f, true);
        OldFeedbackText.color = Color.clear;
        NewFeedbackText.color = Color.clear;
        OldFeedbackText.text = string.Empty;
        NewFeedbackText.text = string.Empty;
    }
    
    void OnDisable()
    {
        Info("OnDisable()");
    }

	void Update()
    {
	}

    void FixedUpdate()
    {
        CarController player = RaceInfo.PlayerCarController;

        // Nothing moves when there is no player car or no main camera.
        if (player != null && UnityEngine.Camera.main != null)
        {
            // Move the drift feedback banner
            DriftZone currentDriftZone = player.CurrentDriftZone;
            if (currentDriftZone == null)
            {
                // Outside a zone, the next zone counts once the spline gap to its first segment,
                // passed through ModSplineDist, is below its HandbrakePerfectLineOffset.
                float distToZone = player.SplineData.ModSplineDist(player.NextDriftZone.FirstSegment.Distance - player.SplineDistance);
                if (distToZone < player.NextDriftZone.HandbrakePerfectLineOffset)
                {
                    currentDriftZone = player.NextDriftZone;
                }
            }

            if (currentDriftZone != null)
            {
                // Get cars world position
                Vector3 carOffset = BoostDriftMeter.CarOffset;
                // Mirrors the offset sideways by the sign of the first segment's angle, so left
                // and right corners put the meter on opposite sides; the offset is also flipped
                // front to back.
                carOffset.x *= Mathf.Sign(currentDriftZone.FirstSegment.Angle);
                carOffset.z *= -1;
                Vector3 carWorldPos = RaceInfo.PlayerCarController.Visuals.VisualBodyTransform.TransformPoint(carOffset);

                // Convert it to the viewport space
                Vector3 viewport = UnityEngine.Camera.main.WorldToViewportPoint(carWorldPos);
                // Moves the viewport origin from the corner to the centre before mapping into the
                // UI camera's screen space.
                viewport.x -= 0.5f;
                viewport.y -= 0.5f;
                viewport.z = 0.0f;

                // Convert it to the screen space of the user interface
                viewport = ScreenManager.ScreenManagerCamera.ViewportToScreenPoint(viewport);
                // For example, a 1080-pixel-high screen gives 1.6875, so a screen offset of 40
                // becomes 67.5 pixels.
                float scale = (float)Screen.height / 640;       // UI canvas expressed in 640 height
                viewport.x += BoostDriftMeter.ScreenOffset.x * scale * Mathf.Sign(currentDriftZone.FirstSegment.Angle);
                viewport.y += BoostDriftMeter.ScreenOffset.y * scale;

                // Pull it towards the target position
                float mix = Mathf.Max(1.0f - BoostDriftMeter.PositionDamping * Time.deltaTime, 0.0f);
                BoostDriftMeterPos.x += (viewport.x - BoostDriftMeterPos.x) * mix;
                BoostDriftMeterPos.y += (viewport.y - BoostDriftMeterPos.y) * mix;

                BoostDriftMeter.transform.position = BoostDriftMeterPos;
            }
        }
    }

    /// <summary>
    /// Runs once from Awake and fills the table in a single step after Language.Loaded. The four
    /// driving hints are upper-cased; the other messages keep their case.
    /// </summary>
    IEnumerator CacheStringsWhenReady()
    {
        FeedbackText = new Dictionary<int, string>();

        while(!Language.Loaded)
        {
            yield return null;
        }

        FeedbackText[0] = string.Empty;
        FeedbackText[(int)eFeedbackState.ACCELERATE] = Language.Get("TEXT_RACE_UI_ACCELERATE").ToUpper();
        FeedbackText[(int)eFeedbackState.USE_HANDBRAKE] = Language.Get("TEXT_RACE_UI_USE_HANDBRAKE").ToUpper();
        FeedbackText[(int)eFeedbackState.GREAT] = Language.Get("TEXT_RACE_UI_MORE_GAS").ToUpper();
        FeedbackText[(int)eFeedbackState.PERFECT] = Language.Get("TEXT_RACE_UI_PERFECT").ToUpper();
        FeedbackText[(int)eFeedbackState.LESS_GAS] = Language.Get("TEXT_RACE_UI_LESS_GAS").ToUpper();
        FeedbackText[(int)eFeedbackState.HANDBRAKE_TOO_EARLY] = Language.Get("TEXT_RACE_UI_HANDBRAKE_EARLY");
        FeedbackText[(int)eFeedbackState.HANDBRAKE_PERFECT] = Language.Get("TEXT_RACE_UI_HANDBRAKE_PERFECT");
        FeedbackText[(int)eFeedbackState.HANDBRAKE_TOO_LATE] = Language.Get("TEXT_RACE_UI_HANDBRAKE_LATE");
        FeedbackText[(int)eFeedbackState.HANDBRAKE_NONE] = Language.Get("TEXT_RACE_UI_HANDBRAKE_NONE");
        FeedbackText[(int)eFeedbackState.PERFECT_CORNER] = Language.Get("TEXT_RACE_UI_PERFECT_CORNER");
        FeedbackText[(int)eFeedbackState.PERFECT_EXIT] = Language.Get("TEXT_RACE_UI_PERFECT_EXIT");
        FeedbackText[(int)eFeedbackState.SLOW_EXIT] = Language.Get("TEXT_RACE_UI_SLOW_EXIT");
    }

    public bool MessageEnabled(eFeedbackState flag)
    {
        // True only if every bit of flag is enabled, so a combined flag needs all of its messages
        // switched on.
        return ((MessagesEnabled & flag) == flag);
    }

    /// <summary>
    /// Returns PERFECT_CORNER on the step the car leaves a zone, if the final in-zone frame was
    /// perfect, the score was exactly 10 and the throttle is held; otherwise it returns NONE.
    /// </summary>
    public eFeedbackState UpdateStats(eFeedbackState feedbackState, bool newInDriftZone, bool showDriftometer, float absDriftAngle, float absGreatAngleStart, float absPerfectAngleStart, float absPerfectAngleEnd, float driftZoneScore, float cumulativeDriftZoneScore, float throttleOffTimeThisStraight)
    {
        eFeedbackState cornerScoreMessage = eFeedbackState.NONE;

        if (!Initialised)
        {
            return cornerScoreMessage;
        }

        ThrottleOffTimeThisStraight = throttleOffTimeThisStraight;

        // Leaving a zone freezes the needle, but if the driftometer is still shown, the next check
        // frees it again within the same call.
        if (!newInDriftZone && InDriftZone)
        {
            OverrideNeedle = true;
        }

        if (showDriftometer && !newInDriftZone)
        {
            OverrideNeedle = false;
        }

        if (newInDriftZone && !InDriftZone)
        {
            InDriftZone = true;
            StopCoroutine(ShowFinalFeedback(false));
            // Both scores restart at each zone entry.
            CurrentDriftZoneScore = 0.0f;
            CumulativeDriftZoneScore = 0.0f;
        }
        else if (!newInDriftZone && InDriftZone)
        {
            InDriftZone = false;

            DriftScore.SetValue(CurrentDriftZoneScore.FloorTo(1));

            if (gameObject.activeInHierarchy && enabled)
            {
                // StartCoroutine runs ShowFinalFeedback up to its first wait immediately, so
                // LastDriftZoneScore below already holds this zone's score. The exception is when
                // ShowCornerScore is off and the coroutine stops before copying it.
                StartCoroutine(ShowFinalFeedback(LastDriftZonePerfect));

                if (LastDriftZonePerfect && LastDriftZoneScore == 10.0f && Inputs.Throttle)
                {
                    cornerScoreMessage = eFeedbackState.PERFECT_CORNER;
                }
            }

            DriftScore.CrossFadeAlpha(0.0f, FadeOutTime, true);

            // The leaving step returns early and skips the meter, glow and needle updates.
            return cornerScoreMessage;
        }

        // Fades the score back in when it has been fully faded out, such as after OnEnable or an
        // earlier zone exit.
        if (InDriftZone && DriftScore.canvasRenderer.GetAlpha() == 0.0f && ShowCornerScore)
        {
            DriftScore.CrossFadeAlpha(1.0f, FadeOutTime, true);
        }

        BoostDriftMeter.Show(showDriftometer, false);

        // Holds whether the car is in a zone on this step, which sets the direction of the glow
        // ramp.
        bool justEnteredDriftZone = InDriftZone;
        bool isPerfectScoring = false;
        if (InDriftZone)
        {
            CurrentDriftZoneScore = driftZoneScore;
            CumulativeDriftZoneScore = cumulativeDriftZoneScore;

            // The band is inclusive at both ends; e.g. with a start of 30 and an end of 40, angles
            // of 30 and 40 both count as perfect.
            isPerfectScoring = (absDriftAngle >= absPerfectAngleStart) && (absDriftAngle <= absPerfectAngleEnd);
            if (isPerfectScoring)
            {
                PerfectTime += Time.deltaTime;
            }
            else
            {
                PerfectTime = 0.0f;
            }

            DriftScore.color = isPerfectScoring ? Color.white : DriftScoreImperfectColour;

            DriftScore.SetValue(CumulativeDriftZoneScore.FloorTo(1));

            // Scale the text, and adjust the weighting, based on whether we're in the perfect zone, or not.
            float adjustedScale = (isPerfectScoring ? DriftScorePerfectScale : 1.0f);
            DriftScoreScale += (adjustedScale - DriftScoreScale) * Time.deltaTime * 20.0f;     // Ease out to where we need to go.
            // At 60 fps each frame closes about a third of the gap (0.0167 × 20), and the clamp
            // keeps the scale between 1 and the perfect scale.
            DriftScoreScale = Mathf.Clamp(DriftScoreScale, 1.0f, DriftScorePerfectScale);

            // Set the scale.
            DriftScore.gameObject.transform.localScale = new Vector3(DriftScoreScale, DriftScoreScale, 1.0f);

            // Only the value from the last in-zone frame before leaving reaches the corner and
            // exit judgements.
            LastDriftZonePerfect = isPerfectScoring;
        }

        // Animate the glow
        float direction = (1.0f / GlowCrossFadeTime);    // Work out how much the glow should change based on the crossfade time.
        // Unscaled time keeps the glow moving regardless of the time scale; e.g. a
        // GlowCrossFadeTime of 0.3 makes a full ramp up or down take 0.3 s.
        GlowAmount = Mathf.Clamp01(GlowAmount + (justEnteredDriftZone ? direction : -direction) * Time.unscaledDeltaTime);
        // The ramp is multiplied by the pulse curve sampled at level time, then eased with
        // SmoothStep.
        float glow = Mathf.SmoothStep(0, 1, GlowAmount * GlowPulse.Evaluate(Time.timeSinceLevelLoad));

        if (PerfectTime >= FeedbackDisplayTime)
        {
            feedbackState = eFeedbackState.NONE;
        }

        // Enable only the banners that the player should see.
        feedbackState = (feedbackState & MessagesEnabled);

        if (!OverrideNeedle)
        {
            // Update the needle position.
            BoostDriftMeter.SetNeedlePosition(absDriftAngle);
        }

        if (BoostDriftMeter.IsVisible)
        {
            // Hide the needle when the driftometer is animating to the final met position.
            BoostDriftMeter.SetNeedleVisibility(InDriftZone ? true : showDriftometer);

            if (InDriftZone || showDriftometer)
            {
                // Colour and animate the driftometer to represent the corner quality.
                BoostDriftMeter.SetMeterProperties(InDriftZone, absDriftAngle, absPerfectAngleStart, absPerfectAngleEnd, CumulativeDriftZoneScore, glow);
            }
        }
        else
        {
            BoostDriftMeter.ResetMeterProperties();
        }

        return cornerScoreMessage;
    }

    /// <summary>
    /// Runs after a zone exit. It copies the zone score, plays the perfect-corner banner for a
    /// score of exactly 10, and waits CornerExitDelay. It then reports the exit to the player's car
    /// and plays one exit banner.
    /// </summary>
    IEnumerator ShowFinalFeedback(bool exitedCornerInPerfect)
    {
        if (!ShowCornerScore)
        {
            yield break;
        }

        LastDriftZoneScore = CurrentDriftZoneScore;

        if (MessageEnabled(eFeedbackState.PERFECT_CORNER) && CurrentDriftZoneScore == 10.0f)
        {
            UI.Instance.BannerMessages.PlayMessage(BannerMessages.eMessage.PERFECT_CORNER, false);
        }

        yield return new WaitForSeconds(CornerExitDelay);

        // This is read after the delay, so throttle releases reported through UpdateStats during
        // the wait count. A perfect exit needs zero throttle-off time and a perfect final zone
        // frame; with the default 0.25 s limit, 0.1 s off gives OK and 0.4 s gives poor.
        bool exitedPerfectly = (ThrottleOffTimeThisStraight == 0) ? exitedCornerInPerfect : false;

        if (RaceInfo.PlayerCarController != null)
        {
            // The car is told about the exit even when the exit banners are disabled.
            RaceInfo.PlayerCarController.OnCornerExitComplete(exitedPerfectly);
        }

        if (MessageEnabled(eFeedbackState.PERFECT_EXIT))
        {
            if (exitedPerfectly)
            {
                UI.Instance.BannerMessages.PlayMessage(BannerMessages.eMessage.PERFECT_EXIT, true);
            }
            else if (ThrottleOffTimeThisStraight <= CornerExitOkThrottleOffTime)
            {
                UI.Instance.BannerMessages.PlayMessage(BannerMessages.eMessage.OK_EXIT, true);
            }
            else
            {
                UI.Instance.BannerMessages.PlayMessage(BannerMessages.eMessage.POOR_EXIT, true);
            }
        }
    }

    public void ShowStartFeedback(CarController.eStartQuality quality)
    {
        // Disable start feedback during onboarding.
        bool disableStartFeedback = !ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.PlayedFirstRace) || !ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.PlayedSecondRace);
        // Start banners appear only once both the first-race and second-race onboarding flags are
        // set.
        if (disableStartFeedback)
        {
            return;
        }

        // Any other start quality plays no banner.
        switch (quality)
        {
            case CarController.eStartQuality.Perfect:   UI.Instance.BannerMessages.PlayMessage(BannerMessages.eMessage.PERFECT_START, true);    break;
            case CarController.eStartQuality.OK:        UI.Instance.BannerMessages.PlayMessage(BannerMessages.eMessage.OK_START, true);         break;
            case CarController.eStartQuality.Poor:      UI.Instance.BannerMessages.PlayMessage(BannerMessages.eMessage.POOR_START, true);       break;
        }
    }

    public void FadeAll()
    {
        DriftScore.CrossFadeAlpha(0.0f, FadeOutTime, true);
    }

    void LateUpdate()
    {
        PhaseTimer.LateUpdateStart("UIDriftPercentage");
        PhaseTimer.LateUpdateStop("UIDriftPercentage");
    }

    void Info(string format, params object[] args)
    {
    }

    void Warn(string format, params object[] args)
    {
        // Warnings and errors are tagged with the UI log topic, while Info has an empty body, so
        // its calls log nothing.
        Debug.LogWarning(LogTopic, format, args);
    }

    void Error(string format, params object[] args)
    {
        Debug.LogError(LogTopic, format, args);
    }

    /// <summary>
    /// The smoothed screen position of the meter, kept between FixedUpdate calls. It starts at the
    /// zero vector and keeps its last value between zones, so the meter glides from wherever it
    /// was.
    /// </summary>
    Vector3 BoostDriftMeterPos;
}
