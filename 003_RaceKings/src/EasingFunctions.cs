using System;
using System.Collections.Generic;
using UnityEngine;

// Easing curves: map progress 0..1 to eased progress (0 -> 0, 1 -> 1).
public static class EasingFunctions
{
	public enum Name
	{
		Quartic,
		InOutBack,
		EaseOutQuad,
	}

	private const float Back = 1.70158f;

	public static float SineEaseIn(float t)
	{
		return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
	}

	public static float SineEaseOut(float t)
	{
		return Mathf.Sin(t * Mathf.PI * 0.5f);
	}

	public static float SineEaseInOut(float t)
	{
		return 0.5f * (1f - Mathf.Cos(t * Mathf.PI));
	}

	public static float CubicEaseIn(float t)
	{
		return t * t * t;
	}

	public static float CubicEaseOut(float t)
	{
		float f = t - 1f;
		return f * f * f + 1f;
	}

	public static float CubicEaseInOut(float t)
	{
		if (t < 0.5f)
		{
			return 4f * t * t * t;
		}
		float f = 2f * t - 2f;
		return 0.5f * f * f * f + 1f;
	}

	public static Func<float, float> Get(Name name)
	{
		switch (name)
		{
			case Name.Quartic: return t => t * t * t * t;
			case Name.InOutBack: return InOutBack;
			case Name.EaseOutQuad: return t => 1f - (1f - t) * (1f - t);
			default: throw new ArgumentOutOfRangeException("name", name, null);
		}
	}

	// Eased progress once a frame over |duration| seconds, ending with exactly 1.
	public static IEnumerable<float> Animate(float duration, Name name)
	{
		Func<float, float> ease = Get(name);
		for (float time = 0f; time < duration; time += Time.deltaTime)
		{
			yield return ease(time / duration);
		}
		yield return ease(1f);
	}

	private static float InOutBack(float t)
	{
		float s = Back * 1.525f;
		t *= 2f;
		if (t < 1f)
		{
			return 0.5f * (t * t * ((s + 1f) * t - s));
		}
		t -= 2f;
		return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
	}
}
