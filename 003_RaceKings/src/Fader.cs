/*
 * Moves the alpha of a CanvasGroup, or otherwise a Text, towards a target by one full unit per
 * FadeDuration seconds, using a coroutine on this object or on CoroutineHelper. Only one coroutine
 * runs the loop at a time: a call made while Fading only replaces TargetValue, which the running
 * loop picks up next frame. OnDisable clears Fading so a later fade is not skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Fader : MonoBehaviour
{
	[SerializeField] CanvasGroup TargetCanvasGroup;
	[SerializeField] Text TargetText;
	
	float TargetValue;

    [SerializeField] float FadeDuration = 0.25f;

	public bool Fading { get; private set; }

	void OnDisable ()
	{
		Fading = false;
	}


	public void StartFade (float targetValue, float delay = 0.0f)
	{
		StartCoroutine(Updater(targetValue, delay));
	}

    public void StartFadeWithCoroutineHelper (float targetValue, float delay = 0.0f)
    {
        CoroutineHelper.StartCoroutine(Updater(targetValue, delay));
    }

    IEnumerator<YieldInstruction> Updater (float targetValue, float delay)
	{
		// Set before the Fading check so a new target reaches a fade already under way.
		TargetValue = Mathf.Clamp01(targetValue);

		if (Fading) {
			yield break;
		}

		Fading = true;

		if (delay > 0.0f) {
			yield return new WaitForSeconds(delay);
		}
		
		for (;;) {

			// This happens if the object is destroyed while the coroutine remains.
			if (this == null) {
				yield break;
			}

			float current = GetAlpha();

			if (current == TargetValue) {
				SetAlpha(TargetValue);
				break;
			}

			// Change towards the target
			float diff = TargetValue - current;
			float sign = Mathf.Sign(diff);
			float size = Mathf.Abs(diff);
			// Capped at the remaining distance so the alpha lands exactly on the target. With
			// FadeDuration 0.25, a 0.02 s frame moves 0.08.
			float change = Mathf.Min(size, Time.deltaTime / FadeDuration);
			
			SetAlpha(current + sign * change);
			
			yield return null;
        
		}

		Fading = false;
	}

	public float GetAlpha ()
	{
		if (TargetCanvasGroup != null) {
			return TargetCanvasGroup.alpha;
		} else if (TargetText != null) {
			return TargetText.color.a;
		}

		Debug.LogError(this, "No target set for fader");
		return 0.0f;
	}

	public void SetAlpha (float alpha)
	{
		if (TargetCanvasGroup != null) {
			TargetCanvasGroup.alpha = alpha;

			// A fully transparent group no longer takes clicks or input.
			bool active = alpha > 0.0f;
			TargetCanvasGroup.blocksRaycasts = active;
			TargetCanvasGroup.interactable = active;
		}
		if (TargetText != null) {
			Color colour = TargetText.color;
			colour.a = alpha;
			TargetText.color = colour;
		}
	}
}
