/*
 * Fades a CanvasGroup's alpha toward a target over a duration by running a coroutine through
 * CoroutineHelper, and tracks the running coroutine for each group in a shared static dictionary.
 * Each call stops any fade already tracked for that group before it records the new one. Alpha
 * follows SmoothStep from its starting value, with a check each frame for destruction. With
 * setActive, an inactive object is activated at alpha 0 before fading, and deactivated when the
 * target alpha is 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class UICanvasGroupExtensions
{
	public static Dictionary<CanvasGroup, Coroutine> m_canvasGroups = new Dictionary<CanvasGroup, Coroutine>();

	/// <summary>
	/// Cross fade the canvas group - the group is visible and interactable while its alpha is 1 and it is not visible and not interactable when its alpha is 0.
	/// </summary>
	/// <param name="canvasGroup">Canvas group.</param>
	/// <param name="alpha">Target Alpha.</param>
	/// <param name="duration">Duration.</param>
	/// <param name="ignoreTimeScale">If set to <c>true</c> ignore time scale.</param>
	public static void CrossFadeAlpha( this CanvasGroup canvasGroup, float alpha, float duration, bool ignoreTimeScale, bool setActive = false )
	{
		Coroutine coroutine;
		// Removing the old entry first stops Add from throwing on a duplicate key, and stops two
		// fades from setting the same alpha.
		if( m_canvasGroups.TryGetValue( canvasGroup, out coroutine ) )
		{
			CoroutineHelper.StopCoroutine( coroutine );
			m_canvasGroups.Remove( canvasGroup );
		}

		m_canvasGroups.Add( canvasGroup, CoroutineHelper.StartCoroutine( CrossFadeAlphaCoroutine( canvasGroup, alpha, duration, ignoreTimeScale, setActive ) ) );
	}
	
	public static IEnumerator CrossFadeAlphaCoroutine( CanvasGroup canvasGroup, float alpha, float duration, bool ignoreTimeScale, bool setActive )
    {
        if( canvasGroup == null || canvasGroup.gameObject == null ) //destroyed
            yield break;
		
		if( setActive && !canvasGroup.gameObject.activeSelf && canvasGroup != null && canvasGroup.gameObject != null)
        {
            canvasGroup.gameObject.SetActive( true );
            canvasGroup.alpha = 0;
        }
        var startAlpha = canvasGroup != null && canvasGroup.gameObject != null ? canvasGroup.alpha : 0;
		var time = 0.0f;
		// time runs from 0 to 1, so a duration of 2 adds 0.5 per second.
		var recipDuration = 1f / duration;
		if (ignoreTimeScale)
		{
			// Unscaled delta time keeps the fade moving even when the time scale is 0.
			while (time <= 1.0f)
			{
				if( canvasGroup != null && canvasGroup.gameObject != null )
                    canvasGroup.alpha = Mathf.SmoothStep( startAlpha, alpha, time );
                time += Time.unscaledDeltaTime * recipDuration;
				yield return null;
			}
		}
		else
		{
			while (time <= 1.0f)
			{
				if( canvasGroup != null && canvasGroup.gameObject != null )
					canvasGroup.alpha = Mathf.SmoothStep( startAlpha, alpha, time );
				time += Time.deltaTime * recipDuration;
				yield return null;
			}
		}
		// The loop ends at a time just past 1, so alpha is set here exactly to the target.
		if( canvasGroup != null && canvasGroup.gameObject != null )
			canvasGroup.alpha = alpha;

		if( setActive && alpha == 0 && canvasGroup != null && canvasGroup.gameObject != null )
        {
            canvasGroup.gameObject.SetActive( false );
        }
    }
}
