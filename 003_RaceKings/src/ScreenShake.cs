using System.Collections;
using UnityEngine;

// Shakes the main camera for a moment, fading out (e.g. when a rank star lands).
public static class ScreenShake
{
	public static class Duration
	{
		public const float Medium = 0.5f;
	}

	public static class Amplitude
	{
		public const float Large = 0.2f;
	}

	public class ShakeParams
	{
		public float DurationSec = Duration.Medium;
		public float Amplitude = ScreenShake.Amplitude.Large;
	}

	public static IEnumerator Shake(ShakeParams shake)
	{
		Camera camera = Camera.main;
		Transform target = (camera != null) ? camera.transform : null;
		Vector3 restPosition = (target != null) ? target.localPosition : Vector3.zero;

		for (float time = 0f; time < shake.DurationSec; time += Time.deltaTime)
		{
			if (target != null)
			{
				float strength = shake.Amplitude * (1f - time / shake.DurationSec);
				target.localPosition = restPosition + new Vector3(Mathf.Sin(time * 53f), Mathf.Sin(time * 41f + 1f), 0f) * strength;
			}
			yield return null;
		}

		if (target != null)
		{
			target.localPosition = restPosition;
		}
	}
}
