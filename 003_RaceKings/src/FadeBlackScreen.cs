/*
 * Blends an Image's colour between two colours over Duration seconds of frame time, from
 * StartingColor to EndColor in FadeIn and back in FadeOut. Fading reports whether the last fade's
 * progress is still below 1.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FadeBlackScreen : UIScreen
{
    public float Duration = 0.5f;
    public Color StartingColor = new Color(0f, 0f, 0f, 0f);
    public Color EndColor = Color.black;

    public Image Screen;
    float Delta;

    public IEnumerator FadeIn()
    {
        Screen.color = StartingColor;
        float timer = 0f;

        while (timer < Duration)
        {
            timer += Time.deltaTime;
            // Delta can overshoot 1 on the last frame, e.g. timer 0.52 with Duration 0.5 gives
            // 1.04, but Color.Lerp clamps it, so the fade lands exactly on the end colour.
            Delta = (timer / Duration);
            Screen.color = Color.Lerp(StartingColor, EndColor, Delta);
            yield return null;
        }
    }

    public IEnumerator FadeOut()
    {
        Screen.color = EndColor;
        float timer = 0f;

        while (timer < Duration)
        {
            timer += Time.deltaTime;
            Delta = (timer / Duration);
            Screen.color = Color.Lerp(EndColor, StartingColor, Delta);
            yield return null;
        }
    }

    public bool Fading()
    {
        return Delta < 1f;
    }
}
