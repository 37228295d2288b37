/*
 * Shows rank-objective progress as a toast that slides in, animates a bar from an old fraction to
 * a new one, then slides out. Every FixedUpdate it compares the profile's objective counts with
 * its own snapshot and queues a notification for each enabled objective whose count changed. If no
 * toast is running, it starts the Notify coroutine, so queued toasts play one at a time in order.
 * Create must run first so that Instance is set. Awake snapshots the profile so that progress from
 * earlier sessions is not toasted.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class Toaster : MonoBehaviour
{
    /// <summary>
    /// One queued toast: its text and the bar fill fractions before and after, from 0 to 1.
    /// </summary>
    struct Notification
    {
        public string Text;
        public float OldBarPer;
        public float NewBarPer;
        
        public Notification(string text, float oldBarPer, float newBarPer)
        {
            Text = text;
            OldBarPer = oldBarPer;
            NewBarPer = newBarPer;
        }
    }

    public static Toaster Instance;
    
    public RectTransform    Toast;
    public Text             Text;
    public Image            Bar;
    public Image            BarLose;
    public Image            Tick;
    public ParticleSystem   Particles;
    public float            StartPos                = 65.0f;
    public float            EndPos                  = -125.0f;
    public float            ShowDuration            = 0.5f;
    public float            ShowBounceScale         = 0.4f;
    public float            HideDuration            = 0.5f;
    public float            FillBarDuration         = 0.5f;
    public float            BarLoseCrossFadeDuration = 0.15f;
    public float            TickBounceDuration      = 0.25f;
    public float            TickBounceScale         = 0.5f;
    public float            TickHoldDuration        = 0.25f;
    public float            TimeBetweenNotifications = 0.5f;
    public float            ParticleOffset          = -10.0f;

    private float               FullBarSize;
    private float               MinBarSizeBeforeScaling;
    private Queue<Notification> Notifications = new Queue<Notification>();
    private bool                Notifying = false;
    /// <summary>
    /// Indexed by the eRankObjectiveType value cast to int, so the enum values must run from 0 up
    /// to the member count minus one.
    /// </summary>
    private bool[]              DisabledNotificationTypes = new bool[Enum.GetNames(typeof(eRankObjectiveType)).Length];
    private int                 CurrentRank;
    private int                 CurrentStage;
    /// <summary>
    /// Snapshot of the three objective slots as last seen, which CheckForNewNotifs compares with
    /// the profile.
    /// </summary>
    private int[]               CurrentObjectivesAchieved = new int[3];
    private bool[]              CurrentObjectivesComplete = new bool[3];

    public static void Create()
    {
        // Loads the prefab from Resources, keeps it across scene loads and renders its canvas
        // through the screen manager camera on the Overlay sorting layer.
        var t_Prefab = Resources.Load("Toaster");
        var t_Instance = Instantiate(t_Prefab) as GameObject;
        DontDestroyOnLoad(t_Instance);
        Instance = t_Instance.GetComponent<Toaster>();

        var t_Canvas = t_Instance.GetComponent<Canvas>();
        t_Canvas.renderMode         = RenderMode.ScreenSpaceCamera;
        t_Canvas.worldCamera        = ScreenManager.ScreenManagerCamera;
        t_Canvas.sortingLayerName   = "Overlay";
        t_Canvas.planeDistance      = 0.0f;
    }

    public void DisableNotificationType(eRankObjectiveType type)
    {
        DisabledNotificationTypes[(int)type] = true;
    }

    public void EnableNotificationType(eRankObjectiveType type)
    {
        DisabledNotificationTypes[(int)type] = false;
    }

    public void Notify(string text, float oldBarPer, float newBarPer)
    {
        var t_Rank = ProfileManager.PlayerProfile.Rank;
        // Rank 1 stage 1 counts as the tutorial, and notifications there are dropped instead of
        // queued.
        bool t_isTutorial = t_Rank.Rank == 1 && t_Rank.Stage == 1;
        if (!t_isTutorial)
            Notifications.Enqueue(new Notification(text, oldBarPer, newBarPer));
    }
    
    void Awake()
    {
        // The full bar width is taken from the bar's anchored x: an x of -150 gives a width of
        // 300.
        FullBarSize = Bar.rectTransform.anchoredPosition.x * -2.0f;

        MinBarSizeBeforeScaling = Bar.sprite.border.x + Bar.sprite.border.z;

        Toast.gameObject.SetActive(false);

        // Need to set the current rank and objectives so we don't spawn notifications
        // for things that happened last time we logged in
        var t_Rank = ProfileManager.PlayerProfile.Rank;
        CurrentRank = t_Rank.Rank;
        CurrentStage = t_Rank.Stage;
        // If the profile has no objective data yet, the snapshot stays at zero.
        if (t_Rank.ObjectivesAchieved != null)
        {
            for (int i = 0; i < 3; ++i)
            {
                CurrentObjectivesAchieved[i] = t_Rank.ObjectivesAchieved[i];
                CurrentObjectivesComplete[i] = t_Rank.ObjectivesComplete[i];
            }
        }

        // These types start disabled, so their progress never produces a toast unless they are
        // enabled again.
        DisableNotificationType(eRankObjectiveType.RacePerformance);
        DisableNotificationType(eRankObjectiveType.RacePerformanceStreak);
        DisableNotificationType(eRankObjectiveType.LearnToDrift);
    }

    void SetPos(float pos)
    {
        // LerpUnclamped lets values above 1 overshoot past EndPos, which the show bounce relies
        // on.
        Toast.anchoredPosition = new Vector2(0, Mathf.LerpUnclamped(StartPos, EndPos, pos));
    }

    void SetBarSize(float size, float opacity)
    {
        var t_Size = FullBarSize * size;
        Bar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, t_Size);
        Bar.color = new Color(1, 1, 1, opacity);

        var t_Pos = Particles.transform.localPosition;
        // The particle offset shrinks with the bar while the bar is narrower than the border sum.
        // With an offset of -10, a border sum of 40 and a bar 20 wide, the emitter sits 5 units
        // back from the fill end; at 40 or wider it sits the full 10 back.
        var t_Offset = ParticleOffset * Mathf.Min(t_Size / MinBarSizeBeforeScaling, 1.0f);
        // FullBarSize * -0.5 is the bar's left edge relative to its centre, so this places the
        // emitter at the fill end.
        t_Pos.x = FullBarSize * -0.5f + FullBarSize * size + t_Offset;
        Particles.transform.localPosition = t_Pos;

        // While the bar is fading, the lose bar is given the same width.
        if (opacity != 1.0f)
        {
            BarLose.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, FullBarSize * size);
        }
    }

    void FixedUpdate()
    {
        // Polling runs every physics step. A new coroutine starts only after the previous one has
        // cleared Notifying.
        CheckForNewNotifs();

        if (!Notifying && Notifications.Count > 0)
        {
            StartCoroutine(Notify());
        }
    }

    void CheckForNewNotifs()
    {
        // Don't render if stuff isn't ready
        if (RankManager.GetCurrentRankData() == null)
            return;

        // While an ad is showing, the check is skipped and the snapshot is left untouched, so the
        // changes are caught on a later step.
        if (SelreMex.IsShowingAd)
            return;

        var t_Rank = ProfileManager.PlayerProfile.Rank;

        // RANK CHANGED!!
        if (CurrentRank != t_Rank.Rank || CurrentStage != t_Rank.Stage)
        {
            // A new rank or stage resets the snapshot to zero. Any progress already present on the
            // new objectives is then toasted in the loop below.
            CurrentRank = t_Rank.Rank;
            CurrentStage = t_Rank.Stage;

            for (int i = 0; i < 3; ++i)
            {
                CurrentObjectivesAchieved[i] = 0;
                CurrentObjectivesComplete[i] = false;
            }
        }

        if (t_Rank.ObjectivesAchieved == null || t_Rank.ObjectivesComplete == null)
        {
            Debug.LogError(Topic.UI, "Missing profile rank data!");
            return;
        }
        
        for (int i = 0; i < 3; ++i)
        {
            var t_Objective = RankManager.GetObjectiveData(i);
            if(t_Objective == null)
            {
                Debug.LogError(Topic.UIController, "Failed to get data for objective {0}!", i);
                continue;
            }
            
            // A disabled type is skipped without updating its snapshot, so enabling it again later
            // toasts the whole difference built up in the meantime.
            if (DisabledNotificationTypes[(int)t_Objective.Type])
                continue;

            if (t_Rank.ObjectivesAchieved[i] != CurrentObjectivesAchieved[i])
            {
                // Ratios are capped at 1. An objective needing 4 whose count goes from 3 to 5
                // gives 0.75 to 1.0.
                var t_OldRatio = Mathf.Min((float)CurrentObjectivesAchieved[i] / (float)t_Objective.Count, 1.0f);
                var t_NewRatio = Mathf.Min((float)t_Rank.ObjectivesAchieved[i] / (float)t_Objective.Count, 1.0f);
                
                // Notify drops this during the tutorial, but the snapshot still advances, so that
                // progress is never toasted.
                Notify(t_Objective.LocalisedText, t_OldRatio, t_NewRatio);

                CurrentObjectivesAchieved[i] = t_Rank.ObjectivesAchieved[i];
                CurrentObjectivesComplete[i] = t_Rank.ObjectivesComplete[i];
            }
        }
    }

    IEnumerator Notify()
    {
        // The flag is set before the first yield, so FixedUpdate cannot start a second coroutine
        // while this one runs.
        Notifying = true;
        var t_Notif = Notifications.Dequeue();

        Text.text = t_Notif.Text;
        SetBarSize(t_Notif.OldBarPer, 1.0f);
        BarLose.enabled = false;
        Tick.enabled = false;
        Toast.gameObject.SetActive(true);
        Particles.gameObject.SetActive(false);
        
        AudioManager.PlaySfx(SFX.UI.MessageAppear);

        // Show
        yield return new CoroutineLoop(ShowDuration,
            (duration) =>
            {
                // At progress 0.5 the sine term adds ShowBounceScale, giving 0.5 + 0.4 = 0.9 of
                // the way. At progress 1 the sine term is 0 and the toast rests at EndPos.
                var t_YVal = Mathf.Sin(duration * Mathf.PI) * ShowBounceScale + duration;
                SetPos(t_YVal);
            }).Start();

        // Equal fractions count as not doing better, so the lose bar shows and the bar fades.
        var t_DoingBetter = t_Notif.NewBarPer > t_Notif.OldBarPer;

        // Fill bar
        Particles.gameObject.SetActive(t_DoingBetter);
        BarLose.enabled = !t_DoingBetter;
        yield return new CoroutineLoop(FillBarDuration,
            (duration) =>
            {
                // On a loss the bar fades over BarLoseCrossFadeDuration out of the fill time. With
                // the defaults 0.5 and 0.15, progress 0.15 gives 1 - 0.075/0.15 = 0.5 opacity, and
                // opacity reaches 0 at progress 0.3.
                var t_Opactiy = t_DoingBetter ? 1.0f : Mathf.Max(1.0f - duration * FillBarDuration / BarLoseCrossFadeDuration, 0.0f);
                SetBarSize(Mathf.Lerp(t_Notif.OldBarPer, t_Notif.NewBarPer, duration), t_Opactiy);
            }).Start();

        // Tick
        if (t_Notif.NewBarPer == 1.0f)
        {
            // The tick shows only when the new fraction is exactly 1, which the capped ratios
            // produce once an objective's count is reached.
            AudioManager.PlaySfx(SFX.UI.Purchase);
            Tick.enabled = true;
            yield return new CoroutineLoop(TickBounceDuration,
                (duration) =>
                {
                    var t_Scale = Mathf.Sin(duration * Mathf.PI) * TickBounceScale + duration;
                    Tick.transform.localScale = new Vector3(t_Scale, t_Scale, 1);
                }).Start();

            yield return new WaitForSeconds(TickHoldDuration);
        }
        else
        {
            // Without a tick the same total pause applies, so every toast stays on screen for the
            // same time.
            yield return new WaitForSeconds(TickBounceDuration + TickHoldDuration);
        }
        
        // Hide
        yield return new CoroutineLoop(HideDuration,
            (duration) =>
            {
                // The eased value runs from 1 back toward 0, returning the toast to StartPos.
                var t_YVal = 1 - EasingFunctions.CubicEaseIn(duration);
                SetPos(t_YVal);
            }).Start();

        yield return new WaitForSeconds(TimeBetweenNotifications);

        // Notifying is cleared only after this gap, so TimeBetweenNotifications also holds back
        // the next toast.
        Toast.gameObject.SetActive(false);

        Notifying = false;
    }

    /// <summary>
    /// These debug panel buttons queue test toasts through Instance, so Create must have run first.
    /// </summary>
    [DebugPanelManualGUI]
    private static void DebugPanel()
    {
        if(GUILayout.Button("Test half full"))
        {
            Instance.Notify("HMMM, TOAST IS ALRIGHT MATE", 0.0f, 0.5f);
        }

        if (GUILayout.Button("Test full full"))
        {
            Instance.Notify("YUM YUM, LOVE TOAST BRUV", 0.5f, 1.0f);
        }
    }
}
