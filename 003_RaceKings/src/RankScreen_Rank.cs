/*
 * Shows one rank row on the rank screen and animates it between active and inactive. Awake
 * captures the spacer height, gradient colour and name colour from the serialized setup.
 * Initialise and both transitions use these as the inactive baseline, so Awake must run before
 * them. Initialise sets the medal, name, colour, gradient and spacer for whichever state applies,
 * depending on whether the player's rank equals this row's ID. TransitionIn and TransitionOut then
 * move between the two states through a CoroutineLoop callback.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class RankScreen_Rank : MonoBehaviour
{
    public UnityEngine.UI.Image RankMedal;
    public UnityEngine.UI.Image[] RankStars;
    public float RankMedalScale = 0.6f;
    /// <summary>
    /// Medal scale when this row is the player's rank; it has no initializer, so its value comes
    /// from serialized data (0 if left unset).
    /// </summary>
    public float RankMedalActiveScale;

    public UnityEngine.UI.Text RankName;
    public float ActiveRankFontScale = 1.33f;

    public UnityEngine.UI.Image Gradient;
    public Color[] ActiveColors;
    public float TransitionBounceScale = 0.75f;

    public UnityEngine.UI.LayoutElement Spacer;
    /// <summary>
    /// Full spacer height read in Awake; Initialise and the transitions set Spacer.minHeight
    /// between 0 and this value.
    /// </summary>
    public float SpacerHeight { get; private set; }

    private int RankID;

    private Color GradientColor;
    /// <summary>
    /// Set per row by Initialise from ActiveColors; the transitions lerp between this and
    /// InactiveColor.
    /// </summary>
    private Color ActiveColor;
    private Color InactiveColor;

    private void Awake()
    {
        // Captures the inspector values before Initialise overwrites minHeight and the colours, so
        // later resets have an original to return to.
        SpacerHeight = Spacer.minHeight;
        GradientColor = Gradient.color;
        InactiveColor = RankName.color;
    }

    public void Initialise(int rankID, Sprite medalSprite, string rankNameLoctag, int rankStages, int playerRank, int playerStage)
    {
        RankID = rankID;

        //Medal
        RankMedal.sprite = medalSprite;
        // Size comes from the texture's pixel dimensions, e.g. a 256x256 texture at 0.6 gives
        // 153.6x153.6.
        RankMedal.rectTransform.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Horizontal, medalSprite.texture.width * RankMedalScale);
        RankMedal.rectTransform.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Vertical, medalSprite.texture.height * RankMedalScale);

        float rankScale = playerRank == RankID ? RankMedalActiveScale : 1.0f;
        RankMedal.rectTransform.localScale = new UnityEngine.Vector3(rankScale, rankScale, 1.0f);

        float textScale = playerRank == RankID ? ActiveRankFontScale : 1.0f;
        RankName.transform.localScale = new UnityEngine.Vector3(textScale, textScale, 1.0f);

        RankName.text = Language.Get(rankNameLoctag);
        // Integer division pairs rank IDs onto colours: IDs 0 to 3 give index 0 (0 gives -1,
        // clamped to 0), 4 and 5 give 1, 6 and 7 give 2. ActiveColors needs an entry for the
        // highest ID used.
        ActiveColor = ActiveColors[Mathf.Max((rankID - 2) / 2, 0)];
        RankName.color = playerRank == RankID ? ActiveColor : InactiveColor;

        //Gradient
        Gradient.enabled = (RankID & 0x1) == 0x1;
        // The gradient is only enabled for odd rank IDs; on the active row it becomes transparent
        // white, which TransitionOut later fades back up from.
        Gradient.color = playerRank == RankID ? new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f) : GradientColor;

        //Spacer
        Spacer.minHeight = playerRank == RankID ? SpacerHeight : 0.0f;
    }

    //* Lerp the colours and stuff in and out when the assigned rank changes
    public System.Collections.IEnumerator TransitionOut(float totalDuration)
    {
        // The callback value is used as a 0-to-1 fraction. Color.Lerp clamps it, while the scales
        // use LerpUnclamped so they can overshoot.
        yield return new CoroutineLoop(totalDuration,
            (float duration) =>
            {
                // Curve is sin(πt)·bounce + t: 0 at t=0, 1 at t=1, 1.25 at t=0.5 with bounce 0.75.
                // At that midpoint the text scale is 1.33 + (1 - 1.33)·1.25 ≈ 0.92, dipping below
                // 1 before settling.
                float tscale = Mathf.Sin(duration * Mathf.PI) * TransitionBounceScale + duration;
                float textScale = Mathf.LerpUnclamped(ActiveRankFontScale, 1.0f, tscale);
                RankName.transform.localScale = new UnityEngine.Vector3(textScale, textScale, 1.0f);
                RankName.color = Color.Lerp(ActiveColor, InactiveColor, duration);

                float rankScale = Mathf.LerpUnclamped(RankMedalActiveScale, 1.0f, tscale);
                RankMedal.rectTransform.localScale = new UnityEngine.Vector3(rankScale, rankScale, 1.0f);

                // RGB returns to the captured colour at once, and alpha climbs from 0 to the
                // captured alpha.
                Gradient.color = new UnityEngine.Color(GradientColor.r, GradientColor.g, GradientColor.b, GradientColor.a * duration);
                Spacer.minHeight = SpacerHeight * (1.0f - duration);
            }).Start();
    }

    public System.Collections.IEnumerator TransitionIn(float totalDuration)
    {
        yield return new CoroutineLoop(totalDuration,
            (float duration) =>
            {
                // Same bounce curve as TransitionOut. At t=0.5 with 1.33 and 0.75 the text reaches
                // 1 + 0.33·1.25 ≈ 1.41, then settles at 1.33.
                float tscale = Mathf.Sin(duration * Mathf.PI) * TransitionBounceScale + duration;
                float textScale = Mathf.LerpUnclamped(1.0f, ActiveRankFontScale, tscale);
                RankName.transform.localScale = new UnityEngine.Vector3(textScale, textScale, 1.0f);
                RankName.color = Color.Lerp(InactiveColor, ActiveColor, duration);

                float rankScale = Mathf.LerpUnclamped(1.0f, RankMedalActiveScale, tscale);
                RankMedal.rectTransform.localScale = new UnityEngine.Vector3(rankScale, rankScale, 1.0f);

                // Mirrors Initialise's active state by fading the gradient alpha to 0 while the
                // spacer grows to full height.
                Gradient.color = new UnityEngine.Color(GradientColor.r, GradientColor.g, GradientColor.b, GradientColor.a * (1.0f - duration));
                Spacer.minHeight = SpacerHeight * duration;
            }).Start();
    }
}
