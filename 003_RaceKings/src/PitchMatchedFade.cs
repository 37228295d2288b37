/*
 * Crossfades and re-pitches the child components of a Fabric BlendComponent so that several
 * recordings, each tied to one frequency, together follow a single Frequency value. Start turns
 * the Frequencies list into piecewise-linear fade and pitch curves, one per child in the same
 * order. Update evaluates them at Frequency every frame. Frequency is set from outside, as
 * CarAudio does from car speed.
 */
using Fabric;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PitchMatchedFade : MonoBehaviour
{
	public float MinFrequency;

	public float MaxFrequency;

	[SerializeField]
	private float[] Frequencies;

	[SerializeField]
	private AnimationCurve[] FadeCurves;

	[SerializeField]
	private AnimationCurve[] PitchCurves;

	private BlendComponent Blender;

	private Fabric.Component[] SubComponents;

	public AnimationCurve FreqNormaliser;

	public float Frequency
	{
		get;
		set;
	}

	private void Start()
	{
		Blender = GetComponent<BlendComponent>();
		SubComponents = Blender.GetChildComponents();
		Frequency = MinFrequency;
		// Maps a frequency to its fractional position in the list; with [100,400], 250 maps to
		// 0.5.
		Keyframe[] keyframes = Enumerable.Select(Frequencies, (float freq, int index) => new Keyframe(freq, (float)index)).ToArray();
		MakeCurveLinear(keyframes);
		FreqNormaliser = new AnimationCurve(keyframes);
		// Any inspector curves are replaced. Fade curve i holds 1 around its own frequency and
		// ramps across the middle third of each gap. With [100,400], the keys are
		// (100,1),(200,1),(300,0) and (200,0),(300,1),(400,1), giving 0.5 for each curve at 250.
		FadeCurves = new AnimationCurve[Frequencies.Length];
		for (int i = 0; i < FadeCurves.Length; i++)
		{
			List<Keyframe> list = new List<Keyframe>();
			float num;
			if (i > 0)
			{
				num = Frequencies[i] - Frequencies[i - 1];
				list.Add(new Keyframe(Frequencies[i - 1] + num * 0.333333343f, 0f));
				list.Add(new Keyframe(Frequencies[i] - num * 0.333333343f, 1f));
			}
			else
			{
				list.Add(new Keyframe(Frequencies[i], 1f));
			}
			float num2;
			if (i < FadeCurves.Length - 1)
			{
				num2 = Frequencies[i + 1] - Frequencies[i];
				list.Add(new Keyframe(Frequencies[i] + num2 * 0.333333343f, 1f));
				list.Add(new Keyframe(Frequencies[i + 1] - num2 * 0.333333343f, 0f));
			}
			else
			{
				list.Add(new Keyframe(Frequencies[i], 1f));
			}
			Keyframe[] array2 = list.ToArray();
			MakeCurveLinear(array2);
			FadeCurves[i] = new AnimationCurve(array2);
		}
		// Pitch curve j is 1 at its own frequency and rises or falls linearly to the neighbour's
		// frequency ratio, which works out to Frequency / Frequencies[j]. With [100,400] at 250,
		// the pitches are 2.5 and 0.625.
		PitchCurves = new AnimationCurve[Frequencies.Length];
		for (int j = 0; j < PitchCurves.Length; j++)
		{
			List<Keyframe> list2 = new List<Keyframe>();
			float num;
			if (j > 0)
			{
				num = Frequencies[j - 1] / Frequencies[j];
				list2.Add(new Keyframe(Frequencies[j - 1], num));
			}
			list2.Add(new Keyframe(Frequencies[j], 1f));
			float num2;
			if (j < PitchCurves.Length - 1)
			{
				num2 = Frequencies[j + 1] / Frequencies[j];
				list2.Add(new Keyframe(Frequencies[j + 1], num2));
			}
			Keyframe[] array2 = list2.ToArray();
			MakeCurveLinear(array2);
			PitchCurves[j] = new AnimationCurve(array2);
		}
	}

	private TimelineComponent.Point PointFromKeyframe(Keyframe keyframe)
	{
		// Rescales keyframe time from the MinFrequency..MaxFrequency range to 0..1; with Min 100
		// and Max 400, a time of 250 gives x = 0.5.
		float num = 1f / (MaxFrequency - MinFrequency);
		Fabric.TimelineComponent.Point result = default(Fabric.TimelineComponent.Point);
		result._x = (keyframe.time - MinFrequency) * num;
		result._y = keyframe.value;
		return result;
	}

	private void MakeCurveLinear(Keyframe[] keyframes)
	{
		for (int i = 0; i < keyframes.Length; i++)
		{
			if (i > 0)
			{
				// Each key's in-slope copies the previous key's out-slope, and each out-slope is
				// the straight-line slope to the next key, so every segment is linear. The last
				// key's out-slope is 0.
				keyframes[i].inTangent = keyframes[i - 1].outTangent;
			}
			else
			{
				keyframes[i].outTangent = 0f;
			}
			if (i < keyframes.Length - 1)
			{
				keyframes[i].outTangent = (keyframes[i + 1].value - keyframes[i].value) / (keyframes[i + 1].time - keyframes[i].time);
			}
			else
			{
				keyframes[i].outTangent = 0f;
			}
		}
	}

	private void Update()
	{
		for (int i = 0; i < Frequencies.Length; i++)
		{
			float num = FadeCurves[i].Evaluate(Frequency);
			// Children below 0.01 are muted, and child i must correspond to Frequencies[i].
			SubComponents[i].Mute = (num <= 0.01f);
			SubComponents[i].Volume = num;
			SubComponents[i].Pitch = PitchCurves[i].Evaluate(Frequency);
		}
	}
}
