/*
 * Colours a row of progress pips and the stage labels on an upgrade screen to show how far an
 * upgrade has gone in one of three packs. Awake gathers the pip images once. SetToStage picks the
 * pack and current stage, swaps which pip groups and labels are visible, then runs Update at once
 * so the colours and the leading pip position are current for GetNextLeadingPipPosition. Update
 * then repeats the colouring every frame from the shared Stage, PackApplied and Disabled fields.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UpgradesScreenProgressBar : MonoBehaviour
{
    /// <summary>
    /// Chooses the pip colour and the label text key; SetToStage maps its numeric pack argument
    /// onto these.
    /// </summary>
    private enum ePackApplied
    {
        Base,
        Pro,
        Tuning
    }

    [SerializeField]
    private Text[] StageTextPrefixes;
    [SerializeField]
    private Text[] TStageTextPrefixes;
    [SerializeField]
    private GameObject[] Stages;
    [SerializeField]
    private GameObject[] TStages;
    /// <summary>
    /// Colour fields use a 0 to 255 scale; Update divides only the alpha by 255 before applying it.
    /// </summary>
    [SerializeField]
    private Color DefaultColor = new Color(255f, 255f, 255f, 45f);
    [SerializeField]
    private Color ProPackColor = new Color(0f, 213f, 255f, 45f);
    [SerializeField]
    private Color TuningPackColor = new Color(0f, 213f, 255f, 255f);
    [SerializeField]
    private Color DisabledColor = new Color(255f, 255f, 255f, 45f);
    /// <summary>
    /// Alpha levels, also on a 0 to 255 scale, for pips below, past and exactly at the current
    /// stage.
    /// </summary>
    [SerializeField]
    private float SetA = 195f;
    [SerializeField]
    private float UnsetA = 100f;
    [SerializeField]
    private float LeadingA = 255f;
    /// <summary>
    /// Zero-based stage index; each pip is compared to it by its position in ProgressBarPips.
    /// </summary>
    private float Stage;
    private bool Disabled = false;
    private List<Image> ProgressBarPips = new List<Image>();
    private ePackApplied PackApplied = ePackApplied.Base;
    /// <summary>
    /// World position of the last pip drawn as leading; it stays Vector3.zero until one has been,
    /// and keeps its old value when no pip matches Stage.
    /// </summary>
    private Vector3 NextLeadingPipPosition = Vector3.zero;

    public void Awake()
    {
        // Pips are the children of each direct child, added in hierarchy order, so list index is
        // the pip's order along the bar; children without an Image are skipped and take no index.
        foreach (Transform stage in gameObject.transform.GetChildren())
        {
            foreach (Transform pip in stage.GetChildren())
            {
                Image progressBarPip = pip.gameObject.GetComponent<Image>();
                
                if (progressBarPip == null)
                {
                    continue;
                }

                ProgressBarPips.Add(progressBarPip);
            }
        }
    }

	private void Update ()
    {
        if (ProgressBarPips.Count == 0)
        {
            Debug.LogWarning("No progress bar pips!");
        }

        for (int i = 0; i < (ProgressBarPips.Count); i++)
        {
            Color c = Color.white;

            switch (PackApplied)
            {
                case ePackApplied.Base:
                    c = DefaultColor;
                    break;
                case ePackApplied.Pro:
                    c = ProPackColor;
                    break;
                case ePackApplied.Tuning:
                    c = TuningPackColor;
                    break;
            }
            
            int stage = i;
            // In the Tuning pack pip 12 counts as stage 0, so pips 0 to 11 always fall below any
            // Stage of 0 or more. With Stage 2, Base sets pips 0 and 1, leads pip 2 and leaves the
            // rest unset; Tuning sets pips 0 to 13 and leads pip 14.
            if( PackApplied == ePackApplied.Tuning ) stage -= 12;

            // Stage is a float, so a fractional value matches no pip: with Stage 2.5, pips 0 to 2
            // are set, the rest unset, and none leads.
            if (stage < Stage)
            {
                c.a = SetA;
            }
            else if (stage == Stage)
            {
                c.a = LeadingA;

                if (i < ProgressBarPips.Count)
                {
                    var rt = ProgressBarPips[i].GetComponent<RectTransform>();
                    NextLeadingPipPosition = rt.position;
                }
            }
            else
            {
                c.a = UnsetA;
            }

            // Replaces pack colour and alpha alike, after the leading pip position has already
            // been recorded.
            if (Disabled)
            {
                c = DisabledColor;
            }

            // Only alpha is rescaled to Unity's 0 to 1 range; the RGB parts are used as they
            // stand.
            c.a = c.a / 255f;

            ProgressBarPips[i].color = c;
        }

        // Update the "STAGE X" labels.
        for (int i = 0; i < StageTextPrefixes.Length; i++)
        {
            // Labels are numbered from 1 and upper-cased with invariant rules, using one text key
            // per pack.
            switch (PackApplied)
            {
                case ePackApplied.Base:
                    StageTextPrefixes[i].text = Language.Format("TEXT_UPGRADES_SCREEN_BASE_PACK_INITIAL", (i + 1)).ToUpperInvariant();
                    break;
                case ePackApplied.Pro:
                    StageTextPrefixes[i].text = Language.Format("TEXT_UPGRADES_SCREEN_PRO_PACK_INITIAL", (i + 1)).ToUpperInvariant();
                    break;
                case ePackApplied.Tuning:
                    TStageTextPrefixes[i].text = Language.Format("TEXT_UPGRADES_SCREEN_TUNING_PACK_INITIAL", (i + 1)).ToUpperInvariant();
                    break;
            }
        }


    }

    /// <summary>
    /// stage is one-based; packApplied 0 is Base, 1 Pro, 2 or 3 Tuning, and any other value keeps
    /// the previous pack. For example SetToStage(3, 1) gives Pro with Stage 2.
    /// </summary>
    public void SetToStage(float stage, int packApplied)
    {
        switch(packApplied)
        {
            case 0:
                {
                    PackApplied = ePackApplied.Base;
                    break;
                }
            case 1:
                {
                    PackApplied = ePackApplied.Pro;
                    break;
                }
            case 2:
            case 3:
                {
                    PackApplied = ePackApplied.Tuning;
                    break;
                }
        }

        Stage = stage - 1;

        SetToTuningStage(PackApplied == ePackApplied.Tuning);

        // Called directly so colours and NextLeadingPipPosition change now rather than on the next
        // frame.
        Update();
    }

    public Vector3 GetNextLeadingPipPosition()
    {
        return NextLeadingPipPosition;
    }

    /// <summary>
    /// Shows either the normal or the T stage groups and labels, hiding the other set.
    /// </summary>
    private void SetToTuningStage(bool tuning)
    {
        for (int i = 0; i < Stages.Length; i++)
        {
            Stages[i].SetActive( !tuning );
        }

        for( int i = 0; i < TStages.Length; i++)
        {
            TStages[i].SetActive(tuning);
        }

        for (int i = 0; i < StageTextPrefixes.Length; i++)
        {
            StageTextPrefixes[i].gameObject.SetActive(!tuning);
        }

        for (int i = 0; i < TStageTextPrefixes.Length; i++)
        {
            TStageTextPrefixes[i].gameObject.SetActive( tuning );
        }
    }

    /// <summary>
    /// Nothing here clears Disabled; a later SetToStage changes pack and stage, but the pips keep
    /// DisabledColor.
    /// </summary>
    public void Disable()
    {
        Disabled = true;
        PackApplied = ePackApplied.Pro;
    }
}
