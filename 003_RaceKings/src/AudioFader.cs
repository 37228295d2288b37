/*
 * Fades a Fabric component's volume up to 1 or down to 0 over time. Fade sets the start, end and
 * scaled duration and mutes nothing, then Update steps the volume linearly on unscaled time until
 * it reaches the target.
 */
using Fabric;
using UnityEngine;

[RequireComponent(typeof(Fabric.Component))]
public class AudioFader : MonoBehaviour
{
	Fabric.Component Target;
	AudioFadeType? CurrentFade;
	float StartVolume;
	float EndVolume;
	float Elapsed;
	float Duration;

	public void Fade(AudioFadeType type, float duration)
	{
		var action = type == AudioFadeType.In
			? "fade in".LogRichText(Color.green)
			: "fade out".LogRichText(Color.red);

		// A second fade of the same kind is dropped, but a fade of the opposite kind replaces the
		// running one and starts from the current volume.
		if (CurrentFade.HasValue && CurrentFade.Value == type)
		{
			Warn("Ignoring request to {0} {1} as we're already doing that!",
				action, Target.Path().Quote());
			return;
		}
		StartVolume = Target.Volume;
		if (type == AudioFadeType.In)
		{
			EndVolume = 1f;
			// Duration scales with the distance left to travel. For example, fading in from 0.5
			// with a duration of 2 takes 1 second.
			Duration = (1f - StartVolume) * duration;
		}
		else
		{
			EndVolume = 0f;
			Duration = StartVolume * duration;
		}

		if (StartVolume == EndVolume)
		{
			Warn("Ignoring request to {0} {1} to {2:F3} as it's already at that volume",
				action, Target.Path().Quote(), EndVolume);
			return;
		}

		Info("Will {0} {1} from {2:F3} to {3:F3} over {4:F3}s",
			action, Target.Path().Quote(), StartVolume, EndVolume, Duration);

		CurrentFade = type;
		Elapsed = 0f;
		Target.Mute = false;
	}

	void Awake()
	{
		Target = GetComponent<Fabric.Component>();
	}

	void Update()
	{
		if (!CurrentFade.HasValue)
		{
			return;
		}

		// Unscaled time lets fades keep running while the game's time scale is 0.
		Elapsed += Time.unscaledDeltaTime;
		if (Elapsed >= Duration)
		{
			Info("Finished fade of {0} to {1:F3}", Target.Path().Quote(), EndVolume);
			Target.Volume = EndVolume;
			// A fade out ends muted, and Fade clears the mute again.
			if (EndVolume == 0f)
			{
				Target.Mute = true;
			}
			CurrentFade = null;
		}
		else
		{
			Target.Volume = StartVolume + ((EndVolume - StartVolume) * (Elapsed / Duration));
		}
	}

	const Topic LogTopic = Topic.Audio;
	void Info(string format, params object[] args) { }
	void Warn(string format, params object[] args) { Debug.LogWarning(LogTopic, this, format, args); }
}
