/*
 * Stand-alone test harness for the engine and skid audio. Start adds or reuses a CarAudio on this
 * object and initializes it with fixed prefab names. It then finds the CarEngineAudio that Init
 * created, along with the Soft and Hard skid faders. OnGUI shows the live region data, fires
 * engine sequences directly and drives the skid faders by hand.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DebugCarEngineAudio : MonoBehaviour
{
	[SerializeField]
	private GameObject EngineAudioPrefab;

	private CarEngineAudio EngineAudio;

	private CarAudio Audio;

	private PitchMatchedFade FaderGood;

	private PitchMatchedFade FaderBad;

	[SerializeField]
	private float[] GearDuration;

	[SerializeField]
	private float[] GearSpeedsMPH;

	[SerializeField]
	private string[] AccelNames;

	private float Speed;

	private float skidGood = 0.5f;

	private void Start()
	{
		// Each inspector speed is multiplied by MathUtils.MS2MPH before going to Init; the
		// unconverted values still set the range of the speed slider.
		float[] gearSpeeds = GearSpeedsMPH.Select((float x) => x * MathUtils.MS2MPH).ToArray();
		Audio = base.gameObject.GetOrAddComponent<CarAudio>();
		Audio.Init(SFX.Car.Engine_Dry, "Engine1/Engine1", "Engine1/Engine1_Dry", base.transform, GearDuration, gearSpeeds, humanPlayer: true);
		EngineAudio = base.gameObject.GetComponentInChildren<CarEngineAudio>();
		PitchMatchedFade[] componentsInChildren = Fabric.FabricManager.Instance.GetComponentsInChildren<PitchMatchedFade>();
		FaderGood = ((IEnumerable<PitchMatchedFade>)componentsInChildren).FirstOrDefault((PitchMatchedFade x) => ((UnityEngine.Object)x).name.Contains("Soft"));
		FaderBad = ((IEnumerable<PitchMatchedFade>)componentsInChildren).FirstOrDefault((PitchMatchedFade x) => ((UnityEngine.Object)x).name.Contains("Hard"));
	}

	private void OnGUI()
	{
		if (EngineAudio != null)
		{
			GUILayout.Label($"Region: {EngineAudio.RegionName}");
			GUILayout.Label($"Frequency: {EngineAudio.Frequency}");
			GUILayout.Label($"OffsetStart: {EngineAudio.OffsetStart}");
			GUILayout.Label($"OffsetEnd: {EngineAudio.OffsetEnd}");
		}
		GUILayout.BeginHorizontal();
		GUILayout.Label("Speed");
		Speed = GUILayout.HorizontalSlider(Speed, 0f, IListExtensions.Last(GearSpeedsMPH), GUILayout.Width(500f));
		GUILayout.EndHorizontal();
		CarAudio.eState[] values = EnumUtils.GetValues<CarAudio.eState>();
		foreach (CarAudio.eState state in values)
		{
			if (GUILayout.Button(state.ToString()))
			{
				// This calls the engine directly, so CarAudio's State and its start-line spin
				// timer are left unchanged.
				EngineAudio.ExecuteSequence(state, 0, null);
			}
		}
		if (GUILayout.Button("Start skid"))
		{
			Audio.SetWheelSpin(spinning: true);
		}
		this.FaderGood.Frequency = GUILayout.HorizontalSlider(this.FaderGood.Frequency, this.FaderGood.MinFrequency, this.FaderGood.MaxFrequency, GUILayout.Width(500f));
		// Both faders share the good fader's frequency.
		this.FaderBad.Frequency = this.FaderGood.Frequency;
		this.skidGood = GUILayout.HorizontalSlider(this.skidGood, 0f, 1f, GUILayout.Width(500f));
		// The two volumes crossfade to sum to 1, so skidGood 0.3 gives good 0.3 and bad 0.7.
		// Writing them on every OnGUI call overrides any values CarAudio has set.
		float volume = 1f - this.skidGood;
		this.FaderGood.GetComponent<Fabric.Component>().SetVolume(this.skidGood);
		this.FaderBad.GetComponent<Fabric.Component>().SetVolume(volume);
	}
}
