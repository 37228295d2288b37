/*
 * Shows one rank objective with its text, a progress slider, and a tick and optional border when
 * it is complete. Init stores the objective and reads its progress from RankManager by index.
 * ShowHelp later reads that stored objective, so Init must come first. TransitionOut fades the
 * parts out, and TransitionIn bounces the whole object while fading the text in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

public class RankScreen_Target : MonoBehaviour
{
    public UnityEngine.UI.Text TargetDescription;

    public UnityEngine.UI.Slider Progress;
    public UnityEngine.UI.Image ProgressFill;

    public UnityEngine.UI.Image Tick;

    public float TransitionInBounceScale = 0.2f;

    public UnityEngine.UI.Image Border;

    private BaseRankObjective Objective;

    public void Init(int objIndex, BaseRankObjective objective)
    {
        this.Objective = objective;
        // A completed objective shows full progress regardless of counts. Otherwise achieved /
        // Count is used, e.g. 3 of 5 gives 0.6; a Count of 0 yields Infinity or NaN under float
        // division rather than an exception.
        float progress = RankManager.GetObjectiveComplete(objIndex) == false ? (float)RankManager.GetObjectiveAchieved(objIndex) / (float)this.Objective.Count : 1.0f;

        TargetDescription.text = this.Objective.LocalisedText;
        Progress.value = progress;
        
        // Exact equality holds for the forced 1.0 and when achieved equals Count, since n/n is
        // exactly 1.0 in float.
        bool isComplete = progress == 1.0f;

        Tick.gameObject.SetActive(isComplete);
        // Border is optional in the prefab; every use checks it for null.
        if(Border != null) { Border.gameObject.SetActive(isComplete); }
    }

    public System.Collections.IEnumerator TransitionOut(float transitionDuration)
    {
        yield return new CoroutineLoop(transitionDuration,
            (float duration) =>
            {
                // Text keeps its RGB and loses only alpha. Tick, fill and border are set to white,
                // so any tint they had is replaced during the fade.
                TargetDescription.color = new UnityEngine.Color(TargetDescription.color.r, TargetDescription.color.g, TargetDescription.color.b, 1.0f - duration);
                Tick.color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 1.0f - duration);
                ProgressFill.color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 1.0f - duration);
                if(Border != null) {Border.color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 1.0f - duration);}
            }).Start();
    }

    public System.Collections.IEnumerator TransitionIn(float transitionDuration)
    {
        yield return new CoroutineLoop(transitionDuration,
            (float duration) =>
            {
                // Unity's overloaded equality reports a destroyed component as null, so the
                // callback stops touching this object if the loop outlives it.
                if (this != null)
                {
                    // Scale goes 1 at the start, 1 + bounce at the midpoint (1.2 with 0.2), and
                    // back to 1 at the end.
                    float tScale = Mathf.Sin(duration * Mathf.PI) * TransitionInBounceScale + 1.0f;
                    transform.localScale = new UnityEngine.Vector3(tScale, tScale, 1.0f);

                    TargetDescription.color = new UnityEngine.Color(TargetDescription.color.r, TargetDescription.color.g, TargetDescription.color.b, duration);
                }
            }).Start();
    }

    public void ShowHelp()
    {
        // Help is only offered once the RankScreenExplained flag is set; before that the tap does
        // nothing.
        if (ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.RankScreenExplained) == false)
        {
            return;
        }

        AudioManager.PlaySfx(SFX.UI.Select);

        DialogBoxSettings settings = new DialogBoxSettings();
        // Title and text are already localised here, so auto translation is turned off; the raw
        // tag is kept separately for analytics.
        settings.DisableAutoTranslate = true;
        settings.Title = Language.Get("TEXT_RANK_OBJECTIVE_DESCRIPTION_TITLE");
        settings.Text = Objective.LocalisedFullDescription;
        settings.PrefabName = "DialogBox_Blank";
        settings.UntranslatedAnalyticsText = Objective.DescriptionTextTag;
        settings.IsErrorMessage = true;
        
        settings.AddButton(Language.Get("TEXT_OK"), () =>
        {
            AudioManager.PlaySfx(SFX.UI.Select);
        }, true);

        UIScreen.ShowDialogBox(settings);
    }
}
