/*
 * Dims the screen with a background image whose alpha fades between zero and the prefab's own
 * alpha, hiding its canvas whenever the alpha reaches zero. Highlights keep chosen objects usable
 * above the dimming. A highlight with an Area cuts a rectangle out of the background through
 * shader properties on a per-instance material copy. Fades run as coroutines guarded by IsFading.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ScreenBlanker : MonoBehaviour
{
    private const Topic LogTopic = Topic.UI;    // For Info(), Warn() and Error()

    // Serialised properties - set in prefab
    [SerializeField]
    private Image Background;
    [SerializeField]
    private GameObject CanvasObject;
    [SerializeField]
    private float FadeTime;

    // Public interface
    public Canvas Canvas { get; private set; }
    /// <summary>
    /// Taken from the prefab's image in Awake, this is the fully visible alpha and the upper clamp
    /// of every fade.
    /// </summary>
    public float BackgroundAlpha { get; private set; }      // The visible alpha of the blanker
    public bool Visible { get { return CanvasObject.activeSelf; } private set { CanvasObject.SetActive(value); } }
    public bool IsFading { get; private set; }              // Only one fade allowed at a time

    // Private properties
    private List<ObjectHighlight> Highlights = new List<ObjectHighlight>();
    private Material BackgroundMaterial;
    private float FaderTargetAlpha;
    private Coroutine FadeCoroutine;

    void Awake()
    {
        BackgroundAlpha = Background.color.a;

        Canvas = CanvasObject.GetComponent<Canvas>();
        // A copy is used so that the cutout shader values set later do not change the shared
        // material asset.
        BackgroundMaterial = Instantiate<Material>(Background.material);
        // Null writes the min-above-max rectangle, the same values used whenever no area is
        // highlighted.
        BackgroundMaterialHighlight(null);

        // An alpha of zero also deactivates the canvas, so the blanker starts hidden.
        SetAlpha(0.0f);
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            MessageBox messageBox = gameObject.gameObject.GetComponentInChildren<MessageBox>() as MessageBox;

            // Only a child message box showing exactly this localised text triggers the swap from
            // HubScreen to EventFeedScreen.
            if (messageBox != null && messageBox.Text == Language.Get("TEXT_FTUE_MENTOR_TAP_BACK_EVENTS"))
            {
                ScreenManager.RemoveScreen<HubScreen>();
                ScreenManager.NewScreen<EventFeedScreen>();
            }
        }

        if (Input.GetKeyDown(KeyCode.Return))
        {
            // Presses the button of the first highlight, in insertion order, that has one.
            foreach(ObjectHighlight highlight in Highlights)
            {
                Button button = highlight.Button;

                if(button != null)
                {
                    button.onClick.Invoke();
                    break;
                }
            }
        }
    }

    // Public interface
    public void FadeVisible(bool visible)
    {
        // Each call starts a new coroutine. If one is already running, the new one only retargets
        // it and exits.
        FadeCoroutine = StartCoroutine(FadeVisibleCoroutine(visible));
    }

    public void ForceVisible(bool visible)
    {
        // Stopping any fade keeps the alpha set here from being overwritten. Passing false sets
        // alpha to 0, which also hides the canvas.
        if(FadeCoroutine != null)
        {
            StopCoroutine(FadeCoroutine);
            FadeCoroutine = null;
            IsFading = false;
        }
        if(visible && !Visible) { Visible = true; }
        SetAlpha(visible ? BackgroundAlpha : 0.0f);
    }


    public IEnumerator<YieldInstruction> FadeVisibleCoroutine(bool visible)
    {
        // Because the target is set before the IsFading check, a second call mid-fade still
        // reverses the running loop, which reads FaderTargetAlpha each frame.
        FaderTargetAlpha = visible ? BackgroundAlpha : 0.0f;
        if (IsFading)
        {
            Warn("Already fading!");
            yield break;
        }

        // Become visible immediately
        if(visible && !Visible) { Visible = true; }

        IsFading = true;

        var alpha = Background.color.a;
        while(alpha != FaderTargetAlpha)
        {
            yield return null;

            var direction = FaderTargetAlpha > alpha ? 1 : -1;
            var delta  = direction * (Time.deltaTime / FadeTime);

            // With BackgroundAlpha 0.6, FadeTime 0.5 and 0.1 s frames, alpha steps through 0.2,
            // 0.4 and 0.6. The clamp lands exactly on 0 or BackgroundAlpha, which is what lets the
            // equality test end the loop.
            alpha = Mathf.Clamp((alpha + delta), 0.0f, BackgroundAlpha);
            SetAlpha(alpha);
        }

        IsFading = false;
        FadeCoroutine = null;
    }

    // Highlights
    public ObjectHighlight HighlightObject(ObjectHighlight.Data highlightData)
    {
        // Only one highlight is allowed per target; a duplicate logs a warning and returns null
        // instead of a new highlight.
        if (Highlights.Any(x => x.Target == highlightData.Target))
        {
            Warn("{0} is already highlighted", highlightData.Target);
            return null;
        }

        FadeVisible(true);

        var objHighlight = new ObjectHighlight(highlightData, Canvas);

        if(objHighlight.Area != null)
        {
            // The material holds a single rectangle, so a later highlight with an Area replaces
            // the earlier cutout.
            BackgroundMaterialHighlight(objHighlight.Area);
        }

        Highlights.Add(objHighlight);
        return objHighlight;
    }

    public bool IsHighlighted(Component component)
    {
        return IsHighlighted(component.transform);
    }

    public bool IsHighlighted(GameObject gameObject)
    {
        return IsHighlighted(gameObject.transform);
    }

    public void UnHighlight(ObjectHighlight highlight)
    {
        for (int i = 0; i < Highlights.Count; ++i)
        {
            if (Highlights[i] == highlight)
            {
                // Only the first reference match is removed; the cutout and the fade are left as
                // they are.
                Highlights.RemoveAt(i);
                highlight.Destroy();
                return;
            }
        }

        Error("{0} not found in list", highlight);
    }

    public void UnHighlightAll()
    {
        foreach (ObjectHighlight highlight in Highlights)
        {
            if(highlight.Area != null)
            {
                BackgroundMaterialHighlight(null);
            }
            highlight.Destroy();
        }
        Highlights.Clear();

        FadeVisible(false);
    }

    private bool IsHighlighted(Transform transform)
    {
        foreach (ObjectHighlight highlight in Highlights)
        {
            // IsChildOf is also true for the target itself, so the target and all its descendants
            // count as highlighted.
            if (transform.IsChildOf(highlight.Target.transform))
            {
                return true;
            }
        }

        return false;
    }

    // Color Alpha manipulation
    private void SetAlpha(float alpha)
    {
        var colour = Background.color;
        colour.a = alpha;
        Background.color = colour;

        if(alpha <= 0.0f && Visible)
        {
            Visible = false;
        }
    }

    // Shader Properties manipulation
    private void BackgroundMaterialHighlight(RectTransform area)
    {
        float minX = 1.0f;
        float minY = 1.0f;
        float maxX = -1.0f;
        float maxY = -1.0f;

        if (area != null)
        {
            // First we do the world space corners
            Vector3[] worldCorners = new Vector3[4];
            area.GetWorldCorners(worldCorners);
            Vector2[] screenSpace = new Vector2[4];
            for (int i = 0; i < 4; ++i)
            {
                screenSpace[i] = ScreenManager.WorldPointToScreenPosition(worldCorners[i]);
            }

            // Unity returns corners as bottom-left, top-left, top-right, bottom-right, so indices
            // 0 and 2 give the minimum and maximum for an unrotated area.
            minX = screenSpace[0].x;
            minY = screenSpace[0].y;
            maxX = screenSpace[2].x;
            maxY = screenSpace[2].y;

        }

        Info("Blanking area ({0}, {1}) to ({2}, {3})", minX, minY, maxX, maxY);
        BackgroundMaterial.SetFloat("_MinimumX", minX);
        BackgroundMaterial.SetFloat("_MinimumY", minY);
        BackgroundMaterial.SetFloat("_MaximumX", maxX);
        BackgroundMaterial.SetFloat("_MaximumY", maxY);

        Background.material = BackgroundMaterial;
        Background.SetMaterialDirty();
    }

    // Private functions
    private void Info(string format, params object[] args)
    {
    }

    private void Warn(string format, params object[] args)
    {
        Debug.LogWarning(LogTopic, format, args);
    }

    private void Error(string format, params object[] args)
    {
        Debug.LogError(LogTopic, format, args);
    }
}
