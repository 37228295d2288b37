/*
 * Drives four stat bars, each showing a current value, a maximum, a gain or loss segment and an
 * edge segment with an effect. Awake finds each bar's images and texts by fixed child names and
 * stores them in a ProgressBar record. The public Set methods only write numbers into that record,
 * and Update redraws all four bars from it every frame. A single IsSetUp flag gates every Set
 * call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UpgradesScreenSecondaryStats : MonoBehaviour
{
    /// <summary>
    /// Per-bar record: UI references found at setup plus the latest values. The 01 fields are used
    /// as Image fill amounts, and Current and Diff are the raw numbers for the text.
    /// </summary>
    private class ProgressBar
    {
        public Image Progress;
        public Image MaxFill;
        public Image PlusPerformance;
        public Image MinusPerformance;
        public Text Score;
        public Text Delta;
        public Image UpArrow;
        public Image DownArrow;
        public Image EdgeFill;
        public GameObject EdgeVFX;

        public float Current01;
        public float Max01;
        public float Diff01;

        public float Current;
        public float Diff;

        public float Edge01;
    }

    /// <summary>
    /// Shared by all four bars: it turns true once any one bar finishes setup and is never reset,
    /// so it does not mean every bar is complete.
    /// </summary>
    private bool IsSetUp = false;

    private ProgressBar AccelerationBar = new ProgressBar();
    private ProgressBar StabilityBar = new ProgressBar();
    private ProgressBar AgilityBar = new ProgressBar();
    private ProgressBar GripBar = new ProgressBar();

    /// <summary>
    /// Smallest fill drawn for a nonzero change, so that a tiny gain or loss is still visible.
    /// </summary>
    public float MinimumVisualStatIncrease;

    /// <summary>
    /// Fixed order of the bars that Update walks; the named fields stay the targets of the setters.
    /// </summary>
    private ProgressBar[] Bars = new ProgressBar[4];

    private void Awake()
    {
        SetUpProgressBar(AccelerationBar, gameObject.transform.FindChild("Acceleration"));
        SetUpProgressBar(StabilityBar, gameObject.transform.FindChild("Stability"));
        SetUpProgressBar(AgilityBar, gameObject.transform.FindChild("Agility"));
        SetUpProgressBar(GripBar, gameObject.transform.FindChild("Grip"));

        Bars[0] = AccelerationBar;
        Bars[1] = StabilityBar;
        Bars[2] = AgilityBar;
        Bars[3] = GripBar;
    }

    private void Update()
    {
        for (int i = 0; i < (Bars.Length); i++)
        {
            Bars[i].Progress.fillAmount = Bars[i].Current01;
            Bars[i].MaxFill.fillAmount = Bars[i].Max01;

            if (Bars[i].Delta != null)
            {
                // Text colour follows the direction of change: the down arrow's colour for a loss,
                // the up arrow's for a gain, and the progress fill's colour when there is no
                // change.
                Bars[i].Delta.color = (Bars[i].Diff01 < 0) ? Bars[i].DownArrow.color : ((Bars[i].Diff01 > 0) ? Bars[i].UpArrow.color : Bars[i].Progress.color);
            }
            
            if( Bars[i].UpArrow )
            {
                Bars[i].UpArrow.gameObject.SetActive(Bars[i].Diff01 > 0);
            }

            // A gain draws at least the minimum: Diff01 0.02 with a minimum of 0.05 fills 0.05. A
            // loss is handled the same way on its absolute value.
            Bars[i].PlusPerformance.fillAmount = (Bars[i].Diff01 > 0) ? Mathf.Max(Bars[i].Diff01,MinimumVisualStatIncrease) : 0f;
            // Placed at x equal to the progress fill's width times its fill amount: a 200-wide
            // Prog Fill at 0.4 puts the segment at local x 80, keeping the fill's y and z.
            Bars[i].PlusPerformance.rectTransform.localPosition = new Vector3(Bars[i].Progress.rectTransform.rect.width * Bars[i].Progress.fillAmount, Bars[i].Progress.rectTransform.localPosition.y, Bars[i].Progress.rectTransform.localPosition.z);

            if( Bars[i].DownArrow != null )
            {
                Bars[i].DownArrow.gameObject.SetActive(Bars[i].Diff01 < 0);
            }
            Bars[i].MinusPerformance.fillAmount = (Bars[i].Diff01 < 0) ? Mathf.Max(Mathf.Abs(Bars[i].Diff01),MinimumVisualStatIncrease) : 0f;
            Bars[i].MinusPerformance.rectTransform.localPosition = new Vector3(Bars[i].Progress.rectTransform.rect.width * Bars[i].Progress.fillAmount, Bars[i].Progress.rectTransform.localPosition.y, Bars[i].Progress.rectTransform.localPosition.z);

            // Cleared every frame, so the edge segment disappears as soon as Edge01 drops to 0 or
            // below.
            Bars[i].EdgeFill.fillAmount = 0;

            if (Bars[i].Edge01 > 0)
            {
                Bars[i].EdgeFill.fillAmount = Bars[i].Edge01;
                // The edge segment starts where the max fill ends, found the same way as the plus
                // and minus segments.
                Bars[i].EdgeFill.rectTransform.localPosition = new Vector3(Bars[i].MaxFill.rectTransform.rect.width * Bars[i].MaxFill.fillAmount, Bars[i].MaxFill.rectTransform.localPosition.y, Bars[i].MaxFill.rectTransform.localPosition.z);

                Bars[i].EdgeVFX.SetActive(true);
                // The effect is a child of Edge Fill and is shifted left by the filled width of
                // the edge segment.
                Bars[i].EdgeVFX.GetComponent<RectTransform>().localPosition = new Vector3(-(Bars[i].EdgeFill.rectTransform.rect.width * Bars[i].EdgeFill.fillAmount), Bars[i].MaxFill.rectTransform.localPosition.y, Bars[i].MaxFill.rectTransform.localPosition.z);
            }
            else
            {
                Bars[i].EdgeVFX.SetActive(false);
            }

            // Score shows the current value rounded to a whole number.
            Bars[i].Score.text = string.Format("{0}", Mathf.Round(Bars[i].Current));
            if (Bars[i].Delta != null)
            {
                // Example: Diff 0.3 shows 1, Diff -2.6 shows 3, and only a Diff of exactly 0 shows
                // 0; the sign is carried by colour and arrows, not by the text.
                Bars[i].Delta.text = string.Format("{0}", (Bars[i].Diff == 0) ? 0f : Mathf.Max(Mathf.Round(Mathf.Abs(Bars[i].Diff)), 1f)); // We want to show some delta, but never 0 (because that should only ever appear if they're equal - so the player can actually see that)
            }
        }
    }

    /// <summary>
    /// Each public setter forwards to SetProgress for its own bar; the values appear on the next
    /// Update.
    /// </summary>
    public void SetAccelerationProgress(float current01, float max01, float diff01, float current, float diff, float edge01)
    {
        SetProgress(AccelerationBar, current01, max01, diff01, current, diff, edge01);
    }

    public void SetStabilityProgress(float current01, float max01, float diff01, float current, float diff, float edge01)
    {
        SetProgress(StabilityBar, current01, max01, diff01, current, diff, edge01);
    }

    public void SetAgilityProgress(float current01, float max01, float diff01, float current, float diff, float edge01)
    {
        SetProgress(AgilityBar, current01, max01, diff01, current, diff, edge01);
    }

    public void SetGripProgress(float current01, float max01, float diff01, float current, float diff, float edge01)
    {
        SetProgress(GripBar, current01, max01, diff01, current, diff, edge01);
    }

    private void SetProgress(ProgressBar bar, float current01, float max01, float diff01, float current, float diff, float edge01)
    {
        // Calls made before a successful setup are dropped, not queued.
        if (!IsSetUp)
        {
            return;
        }

        bar.Current01 = current01;
        bar.Max01 = max01;
        bar.Diff01 = diff01;

        bar.Current = current;
        bar.Diff = diff;

        bar.Edge01 = edge01;
    }

    private void SetUpProgressBar(ProgressBar bar, Transform child)
    {
        // Expected hierarchy under each stat: Score, an optional Delta holding UpArrow and
        // DownArrow, and Bar holding Prog Fill (with Minus Performance and Plus Performance) and
        // Max Fill, whose Edge Fill holds Stats Bar VFX. A missing required child logs an error
        // and returns, leaving the later references null and IsSetUp unchanged.
        Transform Score = child.transform.FindChild("Score");

        if (Score == null)
        {
            Debug.LogError("Couldn't find child with name \"Score\"");
            return;
        }

        bar.Score = Score.GetComponent<Text>();

        bar.Score.text = string.Empty;

        Transform delta = child.transform.FindChild("Delta");

        // Delta is optional, which is why Update checks Delta and the arrows for null before using
        // them.
        if (delta != null)
        {
            bar.Delta = delta.GetComponent<Text>();

            bar.Delta.text = string.Empty;

            Transform upArrow = delta.FindChild("UpArrow");

            if (upArrow == null)
            {
                Debug.LogError("Couldn't find child with name \"UpArrow\"");
                return;
            }

            bar.UpArrow = upArrow.GetComponent<Image>();

            Transform downArrow = delta.FindChild("DownArrow");

            if (downArrow == null)
            {
                Debug.LogError("Couldn't find child with name \"DownArrow\"");
                return;
            }

            bar.DownArrow = downArrow.GetComponent<Image>();
        }

        Transform barTransform = child.transform.FindChild("Bar");

        if (barTransform == null)
        {
            Debug.LogError("Couldn't find child with name \"Bar\"");
            return;
        }

        Transform progressfill = barTransform.transform.FindChild("Prog Fill");

        if (progressfill == null)
        {
            Debug.LogError("Couldn't find child with name \"Prog Fill\"");
            return;
        }

        bar.Progress = progressfill.gameObject.GetComponent<Image>();

        Transform minusPerformance = progressfill.FindChild("Minus Performance");

        if (minusPerformance == null)
        {
            Debug.LogError("Couldn't find child with name \"Minus Performance\"");
            return;
        }

        bar.MinusPerformance = minusPerformance.gameObject.GetComponent<Image>();

        Transform plusPerformance = progressfill.FindChild("Plus Performance");

        if (plusPerformance == null)
        {
            Debug.LogError("Couldn't find child with name \"Plus Performance\"");
            return;
        }

        bar.PlusPerformance = plusPerformance.gameObject.GetComponent<Image>();

        Transform maxFill = barTransform.transform.FindChild("Max Fill");

        if (maxFill == null)
        {
            Debug.LogError("Couldn't find child with name \"Max Fill\"");
            return;
        }

        bar.MaxFill = maxFill.gameObject.GetComponent<Image>();

        Transform maxFillEdge = maxFill.transform.FindChild("Edge Fill");

        if (maxFillEdge == null)
        {
            Debug.LogError("Couldn't find child with name \"Edge Fill\"");
            return;
        }

        bar.EdgeFill = maxFillEdge.GetComponent<Image>();

        Transform maxFillEdgeVFX = maxFillEdge.transform.FindChild("Stats Bar VFX");

        if (maxFillEdgeVFX == null)
        {
            Debug.LogError("Couldn't find child with name \"Stats Bar VFX\"");
            return;
        }

        bar.EdgeVFX = maxFillEdgeVFX.gameObject;
        // The effect starts hidden; Update shows it only while Edge01 is above 0.
        bar.EdgeVFX.SetActive(false);

        IsSetUp = true;
    }
}
