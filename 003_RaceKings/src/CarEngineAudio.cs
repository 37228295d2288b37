/*
 * Plays a car engine as a chain of named sample regions on one Fabric event. Init indexes the
 * inspector-set sequences by CarAudio state, then starts the event and the Idle sequence.
 * ExecuteSequence plays one region and queues the rest, so Fabric runs them in order. Update
 * copies the dry component's current region, frequency and offsets into read-only properties,
 * which CarAudio polls to detect gear changes.
 */
using System;
using System.Linq;
using Fabric;
using UnityEngine;

[DebuggableClass(DebugPanelFlags.None)]
public class CarEngineAudio : MonoBehaviour
{
	public enum EngineRegion
	{
		Idle_Loop = 0,
		RevLimit_NestedLoop,
		UpAcc_x8,
		UpAcc_x6,
		UpAcc_x4,
		UpAcc_x2,
		UpAcc_x1,
		DownAcc_x2,
		DownAcc_1x,
		DownAcc_x065,
		UpRev_x2,
		UpRev_1x,
		UpRev_x08,
		DownRev_2x,
		DownRev_1x,
		DownRev_x08
	}

	[Serializable]
	public class CarEngineRegionData : RegionData
	{
		public EngineRegion RegionType;

		public void Init()
		{
			// The region name posted to Fabric is the enum member's name, for example UpAcc_x4.
			_regionName = RegionType.ToString();
		}
	}

	[Serializable]
	public class EngineRegionSequence
	{
		public CarAudio.eState State;

		public CarEngineRegionData[] RegionSequence;

		/// <summary>
		/// Indices into RegionSequence where playback may begin, chosen by ExecuteSequence's
		/// startMarker.
		/// </summary>
		public int[] SequenceMarkers;

		/// <summary>
		/// When true, any regions already queued are discarded before this sequence starts.
		/// </summary>
		public bool FlushQueue = true;
	}

	[SerializeField]
	private EngineRegionSequence[] EngineSequences;

	[SerializeField]
	private string[] AccelerateRegions;

	[SerializeField]
	private string GearChangeRegion;

	[SerializeField]
	private float StartingWheelspinTime = 1f;

	[DebugEdit(null)]
	private float Reverb;

	private RegionAudioComponent AudioComponentDry;

	private EngineRegionSequence[] EngineSequenceArray;

	private Enum FabricEvent;

	public float WheelSpinTime => this.StartingWheelspinTime;

	[DebugView]
	public string RegionName
	{
		get;
		private set;
	}

	[DebugView]
	public float Frequency
	{
		get;
		private set;
	}

	[DebugView]
	public float OffsetStart
	{
		get;
		private set;
	}

	[DebugView]
	public float OffsetEnd
	{
		get;
		private set;
	}

	public void Init(SFX.Car fabricEvent, RegionAudioComponent dry, float[] gearDurations, float[] gearSpeeds)
	{
		FabricEvent = fabricEvent;
		// The array is indexed by the state's int value. States without an inspector sequence stay
		// null, and if two sequences name the same state, the later one wins.
		EngineSequenceArray = new EngineRegionSequence[EnumUtils.Count<CarAudio.eState>() + 1];
		EngineRegionSequence[] engineSequences = EngineSequences;
		foreach (EngineRegionSequence engineRegionSequence in engineSequences)
		{
			CarEngineRegionData[] regionSequence = engineRegionSequence.RegionSequence;
			foreach (CarEngineRegionData carEngineRegionData in regionSequence)
			{
				carEngineRegionData.Init();
			}
			EngineSequenceArray[(int)engineRegionSequence.State] = engineRegionSequence;
		}
		AudioComponentDry = dry;
		AudioManager.PlaySfx(FabricEvent, base.gameObject);
		ExecuteSequence(CarAudio.eState.Idle, 0, null);
		// Reverb starts at -1 so that SetReverb(0) passes its change check and sets the dry volume
		// to 1.
		Reverb = -1f;
		SetReverb(0f);
		InitGears(gearDurations, gearSpeeds);
	}

	private void InitGears(float[] gearDurations, float[] gearSpeeds)
	{
	}

	public void ExecuteSequence(CarAudio.eState state, int startMarker, OnEventNotify eventNotify)
	{
		EngineRegionSequence engineRegionSequence = EngineSequenceArray[(int)state];
		if (engineRegionSequence == null)
		{
			Debug.LogWarning(Topic.FX, "Could not find an Engine Sequence for state '{0}'", state);
			return;
		}
		int num = 0;
		// Marker 0 always starts at region 0. Other markers are clamped to the last entry, so
		// markers [0,3,5] with startMarker 7 start at region 5.
		if (startMarker != 0)
		{
			startMarker = Mathf.Min(startMarker, engineRegionSequence.SequenceMarkers.Length - 1);
			num = engineRegionSequence.SequenceMarkers[startMarker];
		}
		if (engineRegionSequence.FlushQueue)
		{
			FlushQueue();
		}
		// The chosen region plays at once and each later region is queued behind it, so everything
		// from the start region to the end plays in order.
		SetRegion(engineRegionSequence.RegionSequence[num], eventNotify);
		int num2 = engineRegionSequence.RegionSequence.Length;
		num++;
		while (num < num2)
		{
			QueueRegion(engineRegionSequence.RegionSequence[num], eventNotify);
			num++;
		}
	}

	public void ExecuteStraightZoneThrottleSequence(float speed, OnEventNotify eventNotify)
	{
		CarAudio.eState index = CarAudio.eState.StraightZoneThrottle;
		EngineRegionSequence engineRegionSequence = EngineSequenceArray[(int)index];
		if (engineRegionSequence == null)
		{
			// Returns quietly, without the warning ExecuteSequence logs for a missing sequence.
			return;
		}
		int startMarker = 0;
		ExecuteSequence(index, startMarker, eventNotify);
	}

	public void SetReverb(float reverb)
	{
		// Only a changed value is applied; dry volume is 1 minus reverb, so 0.3 gives 0.7.
		if (reverb != Reverb)
		{
			this.Reverb = reverb;
			AudioComponentDry.Volume = 1f - this.Reverb;
		}
	}

	public void SetRegion(RegionData regionData, OnEventNotify eventNotify)
	{
		// All three region actions are posted to this object's instance of FabricEvent.
		AudioManager.PostEvent(FabricEvent, EventAction.PlayRegion, regionData, base.gameObject, eventNotify);
	}

	public void QueueRegion(RegionData regionData, OnEventNotify eventNotify)
	{
		AudioManager.PostEvent(FabricEvent, EventAction.QueueRegion, regionData, base.gameObject, eventNotify);
	}

	public void FlushQueue()
	{
		AudioManager.PostEvent(FabricEvent, EventAction.FlushQueue, null, base.gameObject, null);
	}

	private void Update()
	{
		// Values are cached each frame for CarAudio's gear-change check and for the debug views.
		AudioComponentDry.GetCurrentRegion(out string name, out float frequency, out float offStart, out float offEnd);
		this.OffsetStart = offStart;
		this.OffsetEnd = offEnd;
		this.Frequency = frequency;
		this.RegionName = name;
	}

	public void Pause(bool pause)
	{
		AudioComponentDry.Pause(pause);
	}

	[DebugPanelManualGUI(null)]
	private void DebugRegionInfo()
	{
		AudioComponentDry.GetCurrentRegion(out string name, out float frequency, out float offStart, out float offEnd);
		GUILayout.BeginHorizontal();
		GUILayout.Label("Current region", GUILayout.Width(200f));
		GUILayout.Label(name);
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Frequency", GUILayout.Width(200f));
		GUILayout.Label(frequency.ToString());
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Offset", GUILayout.Width(200f));
		GUILayout.Label($"{offStart:0.0000} - {offEnd:0.0000}");
		GUILayout.EndHorizontal();
	}
}
