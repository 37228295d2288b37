/*
 * Extends Unity UI Text with a count-up animation and a left/right alignment flip. The animation
 * runs as a coroutine started through CoroutineHelper and writes the current value into the text
 * every frame. Each coroutine is tracked by the Text's instance ID, so starting a new animation on
 * the same Text stops the old one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public static class UiTextExtensions {
    /// <summary>
    /// This is created lazily on first use. An entry is removed only when the same Text starts
    /// another animation.
    /// </summary>
    private static Dictionary<int, Coroutine> accumulationCoroutineDict;

    public static void BeginAccumulationAnimation(this Text text, string originalTextString, float startingValue, float endingValue, float duration, bool shorten = false, string format = "", Action callback = null) {
        if (accumulationCoroutineDict == null) {
            accumulationCoroutineDict = new Dictionary<int, Coroutine>();
        }

        Coroutine coroutine;
        // Stopping and removing the old entry first keeps Add from throwing on a duplicate key,
        // and stops two coroutines from writing to one Text.
        if (accumulationCoroutineDict.TryGetValue(text.GetInstanceID(), out coroutine)) {
            if (coroutine != null) {
                CoroutineHelper.StopCoroutine(coroutine);
            }
            accumulationCoroutineDict.Remove(text.GetInstanceID());
        }

        coroutine = CoroutineHelper.StartCoroutine(AccumulationAnimation(text, originalTextString, startingValue, endingValue, duration, shorten, format, callback));
        accumulationCoroutineDict.Add(text.GetInstanceID(), coroutine);
    }

    static IEnumerator AccumulationAnimation(Text text, string originalTextString, float startingValue, float endingValue, float duration, bool shorten, string format, Action callback) {
        // With the template "Score: {0} pts" and the value 50, the text is "Score: 50 pts". A
        // template without "{0}" gets the value appended instead.
        bool shouldReplaceFormatItem = originalTextString.Contains("{0}");
        float time = 0;
        while (time < duration) {
            // Progress stays below 1, so a zero duration skips the loop and writes only the final
            // value.
            float progress = (time / duration);
            float result = Mathf.Lerp(startingValue, endingValue, progress);
            // With shorten set, the value is cut to a whole number by the long cast before Scale
            // formats it.
            string resultAsString = shorten ? ((long)result).Scale() : result.ToString(format);
            if (shouldReplaceFormatItem) {
                text.text = string.Format(originalTextString, resultAsString);
            } else {
                text.text = originalTextString + resultAsString;
            }
            time += Time.deltaTime;
            yield return 0;
        }
        // The loop never reaches progress 1, so the exact ending value is written here.
        string finalResultAsString = shorten ? ((long)endingValue).Scale() : endingValue.ToString(format);
        if (shouldReplaceFormatItem) {
            text.text = string.Format(originalTextString, finalResultAsString);
        } else {
            text.text = originalTextString + finalResultAsString;
        }

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Only left and right anchors are swapped; centered alignments stay unchanged.
    /// </summary>
    public static void FlipAlignment(this Text text) {
        switch (text.alignment) {
            case TextAnchor.LowerRight: text.alignment = TextAnchor.LowerLeft; break;
            case TextAnchor.MiddleRight: text.alignment = TextAnchor.MiddleLeft; break;
            case TextAnchor.UpperRight: text.alignment = TextAnchor.UpperLeft; break;
            case TextAnchor.LowerLeft: text.alignment = TextAnchor.LowerRight; break;
            case TextAnchor.MiddleLeft: text.alignment = TextAnchor.MiddleRight; break;
            case TextAnchor.UpperLeft: text.alignment = TextAnchor.UpperRight; break;
        }
    }
}
