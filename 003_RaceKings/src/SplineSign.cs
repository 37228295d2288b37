/*
 * A sign drawn on a world-space canvas, whose visibility is switched as the car moves along the
 * spline. Initialise adds the RectTransform and Canvas, places them from a SplineSignConfig and
 * copies its trigger values. SetType builds the visual, either a sprite Image or a prefab chosen
 * by the type's name. TurnOn and TurnOff fade the alpha over AnimDuration using coroutines.
 * InstantOn and InstantOff set the alpha at once. SplineSignManager and SplineSignUpdater read
 * TriggerControlPoint, TriggerLocalF and Duration to decide when those calls happen.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SplineSign : MonoBehaviour
{
    /// <summary>
    /// Fade length in seconds used by TurnOn and TurnOff.
    /// </summary>
    private const float AnimDuration = 0.25f;

    // inspector fields
    public SplineSignType Type;
    public string ImageName;
    /// <summary>
    /// The control point plus TriggerLocalF gives the spline position where the sign turns on, and
    /// Duration is how far past that it stays on. For example, 3 + 0.5 with a Duration of 1 shows
    /// the sign from 3.5 to 4.5.
    /// </summary>
    public int TriggerControlPoint;
    public float TriggerLocalF;
    public float Duration;

    public SplineSignManager Manager { get; private set; }
    /// <summary>
    /// When true, TurnOn and TurnOff do nothing, and a running fade stops at its next step without
    /// applying its final colour.
    /// </summary>
    public bool ForceOn { get; private set; } // is it always on (no animation in/out)

    /// <summary>
    /// Null until SetType creates an image or finds one on the prefab. InstantOn and InstantOff
    /// skip the colour change when it is null.
    /// </summary>
    private Image Image;

    public void Initialise(SplineSignManager manager, SplineSignConfig config)
    {
        Manager = manager;

        var rt = gameObject.AddComponent(typeof(RectTransform)) as RectTransform;
        rt.localPosition = config.Position;
        rt.eulerAngles = config.Rotation;
        rt.sizeDelta = config.Size;

        var canvas = gameObject.AddComponent(typeof(Canvas)) as Canvas;
        // World space places the sign in the 3D scene at the config's position, rather than
        // overlaying the screen.
        canvas.renderMode = RenderMode.WorldSpace;

        SetType(config.Type, config.ImageName);

        TriggerControlPoint = config.TriggerControlPoint;
        TriggerLocalF = config.TriggerLocalF;
        Duration = config.Duration;
    }

    public void SetType(SplineSignType type, string image)
    {
        // get rid of old bits
        while (transform.childCount > 0)
        {
            var child = transform.GetChild(0).gameObject;
            // DestroyImmediate is needed here because the loop waits for childCount to drop. A
            // deferred Destroy would leave the count unchanged until the end of the frame, so the
            // loop would never exit.
            DestroyImmediate(child);
        }

        if (type == SplineSignType.Image)
        {
            var go = new GameObject(image);
            go.transform.SetParent(transform);
            var rt = go.AddComponent<RectTransform>();
            rt.localPosition = Vector3.zero;
            rt.localRotation = Quaternion.identity;
            rt.localScale = Vector3.one;
            // Stretch anchors plus zero offsets make the image fill the sign's whole rect.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            go.AddComponent<CanvasRenderer>();
            Image = go.AddComponent<Image>();

            var path = Path.Combine("SplineSigns", image);
            // On failure the error is logged and the Image stays in place with no sprite.
            var sprite = Resources.Load<Sprite>(path);
            if (sprite == null)
            {
                Debug.LogError(gameObject, "Failed to load sprite resource \"{0}\" for \"{1}\"", path, name);
            }
            else
            {
                Image.sprite = sprite;
            }
        }
        else
        {
            var typeName = type.ToString();
            // A type named Prefab_X loads the resource SplineSigns/SplineSign_X. Any other
            // non-Image type only logs an error.
            if (typeName.StartsWith("Prefab_"))
            {
                var prefabName = type.ToString().Substring("Prefab_".Length);
                var prefabPath = "SplineSigns/SplineSign_{0}".Args(prefabName);
                var signGo = Instantiate(Resources.Load(prefabPath)) as GameObject;
                // Passing false keeps the prefab's own local layout relative to the sign, instead
                // of preserving its world position.
                signGo.transform.SetParent(gameObject.transform, false);
                // Image is null if the prefab's root has no Image component.
                Image = signGo.GetComponent<Image>();
            }
            else
            {
                Debug.LogError(gameObject, "Unsupported/invalid SplineSignType \"{0}\" for \"{1}\"", typeName, name);
            }
        }

        // The requested type and image are stored even when loading failed.
        Type = type;
        ImageName = image;
    }

    public void TurnOn()
    {
        if (!ForceOn)
            StartCoroutine(AnimateIn(AnimDuration));
    }

    public void TurnOff()
    {
        if (!ForceOn)
            StartCoroutine(AnimateOut(AnimDuration));
    }

    public void InstantOn()
    {
        if (Image != null)
            Image.color = Color.white;
    }

    public void InstantOff()
    {
        if (Image != null)
            Image.color = new Color(1, 1, 1, 0);
    }

    private IEnumerator AnimateIn(float duration)
    {
        // Time accumulates Time.deltaTime, so the ratio runs from 0 to just below 1. At 60 fps
        // that is about 15 frames for 0.25 s. The line after the loop snaps to full opacity.
        for (float time = 0; time < duration && !ForceOn; time += Time.deltaTime)
        {
            float ratio = time / duration;
            float eased = EasingFunctions.SineEaseOut(ratio);
            Image.color = new Color(1, 1, 1, eased);

            yield return null;
        }
        if (!ForceOn)
            Image.color = Color.white;
    }

    private IEnumerator AnimateOut(float duration)
    {
        for (float time = 0; time < duration && !ForceOn; time += Time.deltaTime)
        {
            float ratio = time / duration;
            float eased = EasingFunctions.SineEaseIn(ratio);
            // The eased value is subtracted from 1, so alpha goes from opaque to clear with an
            // ease-in curve.
            Image.color = new Color(1, 1, 1, 1 - eased);

            yield return null;
        }
        if (!ForceOn)
            Image.color = new Color(1, 1, 1, 0);
    }
}
