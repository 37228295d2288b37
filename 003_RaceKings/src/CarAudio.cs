/*
 * Turns race events from car logic into engine and skid sounds for one car. Init builds a
 * CarEngineAudio from a settings prefab and a separately loaded sample prefab, then finds the soft
 * and hard skid faders under the Fabric manager. After that, callers push a driving state through
 * UpdateState and feed in speed, drift quality and wheel spin. UpdateState starts engine region
 * sequences only when the state changes. Update counts down the start-line wheelspin window,
 * pauses the engine when time is slowed, and plays a gear-change sound whenever engine frequency
 * drops during a throttle run. One-shot effects play only for the human player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fabric;
using UnityEngine;

[DebuggableClass(DebugPanelFlags.None)]
public class CarAudio : TrackedObject<CarAudio>
{
	public enum eState
	{
		Idle = 0,
		StartLineThrottle,
		StartLineNoThrottle,
		StraightZoneThrottle,
		StraightZoneNoThrottle,
		StraightZoneComeToStop,
		DriftZoneThrottle,
		DriftZoneNoThrottle,
		DriftZoneTooMuch,
		DriftZoneTooLittle,
		StartingOffWheelspin
	}

	[DebugView]
	private CarAudio.eState State;

	[DebugView]
	private CarEngineAudio Engine;

	private bool Initialized;

	private bool HumanPlayer;

	private float CarSpeed;

	private bool WheelSpinning;

	protected GameObject SoundObject;

	private GameObject EngineSample;

	private bool wasPaused;

	[DebugView]
	private float SpinTime;

	private PitchMatchedFade softSkidFader;

	private PitchMatchedFade hardSkidFader;

	/// <summary>
	/// Soft/hard skid crossfade position, where 1 means all soft; it starts at 1 to match the hard
	/// fader being zeroed in Init.
	/// </summary>
	private float goodDriftValue = 1f;

	/// <summary>
	/// Engine frequency seen on the previous frame during StraightZoneThrottle, used to spot the
	/// drop that counts as a gear change.
	/// </summary>
	private float LastStraightThrottleFrequency;

	public virtual void Init(SFX.Car fabricEvent, string engineSettingsPrefabName, string engineSamplePrefabName, Transform parent, float[] gearDurations, float[] gearSpeeds, bool humanPlayer)
	{
		UnityEngine.Object @object = Resources.Load(engineSettingsPrefabName);
		// If either prefab is missing, the error is logged and Initialized stays false, so nothing
		// else is set up.
		if (@object == null)
		{
			Debug.LogError(Topic.FX, "Can't find engine audio settings prefab: " + engineSettingsPrefabName, new object[0]);
		}
		else
		{
			UnityEngine.Object object2 = Resources.Load(engineSamplePrefabName);
			if (object2 == null)
			{
				Debug.LogError(Topic.FX, "Can't find engine audio sample prefab: " + engineSamplePrefabName, new object[0]);
			}
			else
			{
				EngineSample = (UnityEngine.Object.Instantiate(object2) as GameObject);
				// The sample instance is not parented to the car and survives scene loads, which
				// is why OnDestroy destroys it explicitly.
				UnityEngine.Object.DontDestroyOnLoad(EngineSample);
				using (System.Collections.Generic.List<Transform>.Enumerator enumerator = EngineSample.transform.GetChildren().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Transform current = enumerator.Current;
						// Activating every child lets GetComponentInChildren below find the
						// RegionAudioComponent, since by default it skips inactive objects.
						current.gameObject.SetActive(value: true);
					}
				}
				GameObject gameObject = UnityEngine.Object.Instantiate(@object) as GameObject;
				Engine = gameObject.GetComponent<CarEngineAudio>();
				Engine.transform.SetParent(parent, worldPositionStays: false);
				Engine.Init(fabricEvent, EngineSample.GetComponentInChildren<RegionAudioComponent>(), gearDurations, gearSpeeds);
				SoundObject = parent.gameObject;
				State = CarAudio.eState.Idle;
				PitchMatchedFade[] componentsInChildren = FabricManager.Instance.GetComponentsInChildren<PitchMatchedFade>();
				// Each fader is the first one under the Fabric manager whose name contains "Soft"
				// or "Hard", so every CarAudio ends up driving the same two faders.
				softSkidFader = ((IEnumerable<PitchMatchedFade>)componentsInChildren).FirstOrDefault((PitchMatchedFade x) => ((UnityEngine.Object)x).name.Contains("Soft"));
				hardSkidFader = ((IEnumerable<PitchMatchedFade>)componentsInChildren).FirstOrDefault((PitchMatchedFade x) => ((UnityEngine.Object)x).name.Contains("Hard"));
				hardSkidFader.GetComponent<Fabric.Component>().SetVolume(0f);
				Initialized = true;
				HumanPlayer = humanPlayer;
			}
		}
	}

	protected override void OnDestroy()
	{
		UnityEngine.Object.Destroy(EngineSample);
		base.OnDestroy();
	}

	public virtual void UpdateState(CarAudio.eState state)
	{
		// Timer handling runs before the repeat check. Every StartLineThrottle call re-arms
		// SpinTime, and StraightZoneThrottle is dropped entirely while the timer runs, so the
		// start-line sequence keeps playing for WheelSpinTime seconds after throttle was last held
		// on the line.
		switch(state)
		{
		case CarAudio.eState.StartLineThrottle:
			this.SpinTime = this.Engine.WheelSpinTime;
			break;
		case CarAudio.eState.StartLineNoThrottle:
			this.SpinTime = 0f;
			break;
		case CarAudio.eState.StraightZoneThrottle:
			if (this.SpinTime > 0f)
			{
				return;
			}
			break;
		}
		// Repeated states return here, so a sequence already playing is not restarted on every
		// call.
		if (state == this.State)
		{
			return;
		}
		switch (state)
		{
		case CarAudio.eState.StraightZoneThrottle:
			if (this.HumanPlayer)
			{
				// Only the human player's sequence registers StraightZoneThrottleEventNotify with
				// Fabric.
				this.Engine.ExecuteStraightZoneThrottleSequence(this.CarSpeed, StraightZoneThrottleEventNotify);
			}
			else
			{
				this.Engine.ExecuteStraightZoneThrottleSequence(this.CarSpeed, null);
			}
			break;
		default:
			this.Engine.ExecuteSequence(state, 0, null);
			break;
		}
		this.State = state;
		// Coming to a stop plays a gear-change one-shot, which PlayGearChange limits to the human
		// player.
		if (this.State == CarAudio.eState.StraightZoneComeToStop)
		{
			this.PlayGearChange();
		}
	}

	private void StraightZoneThrottleEventNotify(EventNotificationType type, string eventName, object info, GameObject gameObject, object userData)
	{
	}

	public virtual void SetCarSpeed(float speed)
	{
		CarSpeed = speed;
		// Speeds from 0 to 25 map linearly onto each fader's frequency range; with Min 100 and Max
		// 400, a speed of 12.5 gives 250. Speeds above 25 are not clamped and push past
		// MaxFrequency.
		this.softSkidFader.Frequency = this.softSkidFader.MinFrequency + (this.softSkidFader.MaxFrequency - this.softSkidFader.MinFrequency) * (speed / 25f);
		this.hardSkidFader.Frequency = this.hardSkidFader.MinFrequency + (this.hardSkidFader.MaxFrequency - this.hardSkidFader.MinFrequency) * (speed / 25f);
	}

	public virtual void SetGoodDrift(bool goodDrift)
	{
		// Each call moves the crossfade at 5 per second toward soft (good) or hard, so a full
		// swing takes 0.2 s; at a deltaTime of 0.02, one call shifts it by 0.1. The two volumes
		// always sum to 1.
		float num = (!goodDrift) ? (-5f) : (5f);
		Fabric.Component component = this.softSkidFader.GetComponent<Fabric.Component>();
		Fabric.Component component2 = this.hardSkidFader.GetComponent<Fabric.Component>();
		this.goodDriftValue = Mathf.Clamp(this.goodDriftValue + num * Time.deltaTime, 0f, 1f);
		component.SetVolume(this.goodDriftValue);
		component2.SetVolume(1f - this.goodDriftValue);
	}

	public virtual void SetWheelSpin(bool spinning)
	{
		// Slowed or paused time forces spinning off, so the skid loop stops.
		if ((double)Time.timeScale < 0.5)
		{
			spinning = false;
		}
		// The skid sound only starts or stops on a change, so repeated calls with the same value
		// do not retrigger it.
		if (spinning != this.WheelSpinning)
		{
			this.WheelSpinning = spinning;
			if (this.WheelSpinning)
			{
				AudioManager.PlaySfx(SFX.Car.Skid1, this.SoundObject);
			}
			else
			{
				AudioManager.StopSfx(SFX.Car.Skid1, this.SoundObject);
			}
		}
	}

	[DebugPanelManualGUI(null)]
	private void DebugStateChanges()
	{
		// In the debug panel, the init button is usable only before Init succeeds, and the state
		// controls only after it.
		using (new GuiEnable(!this.Initialized))
		{
			if (GUILayout.Button("Init Car Audio", new GUILayoutOption[0]))
			{
				Init(SFX.Car.Engine_Dry, "Engine1/Engine1", "Engine1/Engine1_Dry", base.transform, new float[5]
				{
					1f,
					3f,
					5f,
					7f,
					9f
				}, new float[6]
				{
					0f,
					15f,
					30f,
					45f,
					60f,
					75f
				}, humanPlayer: true);
			}
		}
		using (new GuiEnable(this.Initialized))
		{
			using (new GuiHorizontal())
			{
				GUILayout.Label("Normalized Speed", GUILayout.Width(200f));
				// The slider writes CarSpeed directly, so the skid fader frequencies are not
				// updated the way SetCarSpeed updates them.
				this.CarSpeed = GUILayout.HorizontalSlider(this.CarSpeed, 0f, 200f, new GUILayoutOption[0]);
			}
			foreach (CarAudio.eState item in Enum.GetValues(typeof(CarAudio.eState)).Cast<CarAudio.eState>())
			{
				if (GUILayout.Button($"Change to {item.ToString()}", new GUILayoutOption[0]))
				{
					UpdateState(item);
				}
			}
		}
	}

	protected void Update()
	{
		if (this.SpinTime > 0f)
		{
			this.SpinTime -= Time.deltaTime;
		}
		// A time scale at or below 0.5 counts as paused, except in the onboarding tutorial
		// opponent race.
		bool flag = Time.timeScale <= 0.5f;
		if (OnboardingLogic.IsOnBoardingLogicPresent() && OnboardingLogic.IsTutorialOpponentRace())
		{
			flag = false;
		}
		// The engine pause and the forced skid stop are sent only on transitions.
		if (flag != this.wasPaused)
		{
			this.Engine.Pause(flag);
			if (flag)
			{
				this.SetWheelSpin(spinning: false);
			}
			this.wasPaused = flag;
		}
		if (this.State == CarAudio.eState.StraightZoneThrottle)
		{
			// A drop in engine frequency from one frame to the next is treated as a gear shift.
			if (this.Engine.Frequency < this.LastStraightThrottleFrequency)
			{
				this.PlayGearChange();
			}
			this.LastStraightThrottleFrequency = this.Engine.Frequency;
		}
		else
		{
			// Resetting this outside the throttle state means the first frame back in it is
			// compared against 0 rather than a stale value.
			this.LastStraightThrottleFrequency = 0f;
		}
	}

	public void PlayHandbrake()
	{
		if (this.HumanPlayer)
		{
			AudioManager.PlaySfx(SFX.Car.Handbrake, this.SoundObject);
		}
	}

	public void PlayBackfire()
	{
		if (this.HumanPlayer)
		{
			float num = UnityEngine.Random.Range(0f, 1f);
			// Roughly 5% of calls play BackfireInitial, 5% play BackfirePost and the remaining 90%
			// play plain Backfire.
			if (num < 0.05f)
			{
				AudioManager.PlaySfx(SFX.Car.BackfireInitial, this.SoundObject);
			}
			else if (num < 0.1f)
			{
				AudioManager.PlaySfx(SFX.Car.BackfirePost, this.SoundObject);
			}
			else
			{
				AudioManager.PlaySfx(SFX.Car.Backfire, this.SoundObject);
			}
		}
	}

	public void PlayGearChange()
	{
		if (this.HumanPlayer)
		{
			AudioManager.PlaySfx(SFX.Car.GearChange, this.SoundObject);
		}
	}
}
