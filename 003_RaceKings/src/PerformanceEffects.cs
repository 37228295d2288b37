/*
 * Maps a drift performance value, or an angle error scaled by 40, onto the color, size, position
 * and ring emission of the particle effects; Start hides them until the first call.
 */
using UnityEngine;

public class PerformanceEffects : MonoBehaviour
{
	public ParticleSystem SuperBadassRings;
	public ParticleSystem StylizedTrails;
	public ParticleSystem Sparks;
	public ParticleSystem Fire;

	// Use this for initialization
	void Start ()
	{
		Fire.startSize = 0;
		SuperBadassRings.startSize = 0;
		StylizedTrails.startSize = 0;
	}

	public void SetEffectsFromDriftPerformance(float performance)
	{
		Color col = Color.red;
		float abs = Mathf.Abs (performance);

		if (performance < 0) {
			// Example: -0.5 gives halfway between red and green, 0 gives green, 1 gives white.
			col = Color.Lerp (Color.red, Color.green, performance + 1);
		} else {
			col = Color.Lerp (Color.green, Color.white, performance);
		}

		if (abs < 0.15f) {
			SuperBadassRings.EnableEmission (true);
		} else {
			SuperBadassRings.EnableEmission (false);
		}

		Fire.startColor = col;
		// Size shrinks as the deviation grows, floored at 0.25: 0.1 gives 0.9.
		Fire.startSize = Mathf.Max (1 - abs, 0.25f);
		Fire.gameObject.transform.localPosition = new Vector3 (performance * 2, 0, 0);

		StylizedTrails.startColor = col;
		StylizedTrails.startSize = Mathf.Max(1 - abs, 0.25f);
		StylizedTrails.gameObject.transform.localPosition = new Vector3 (performance * 2, 0, 0);
	}

	public void SetEffectsFromDegreesOfWrongness(float wrongness)
	{
		const float maxWrongness = 40;

		// Example: 20 gives 0.5.
		float normalizedWrongness = wrongness / maxWrongness;

		SetEffectsFromDriftPerformance (normalizedWrongness);
	}
}
