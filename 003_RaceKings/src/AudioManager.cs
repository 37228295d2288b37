/*
 * Loads the Fabric audio prefab and finds its SFX, Music and race SFX groups. It restores the
 * saved enabled and volume settings, and turns gameplay requests into Fabric events. Play and stop
 * calls build an event name from the enum value and post it through Fabric's event manager. Play
 * events for a disabled category are dropped. MusicShouldBePlaying and CurrentMusic record which
 * track is meant to be running. The MusicEnabled setter uses them to restart or stop that track
 * when music is toggled.
 */
using System;
using System.Linq;
using Fabric;
using UnityEngine;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class AudioManager : PersistentSingleton<AudioManager>
{
	protected override void OnLoad()
	{
		base.OnLoad();

		// Groups missing from the prefab leave their fields null. The enabled getters then report
		// false.
		var fabric = LoadChildPrefab<FabricManager>("Fabric").transform;
		FabricLogger = fabric.gameObject.GetComponent<DebugLog>();

		var sfx = fabric.Find("SFX");
		if (sfx != null) SfxGroup = sfx.GetComponent<GroupComponent>();

		var music = fabric.Find("Music");
		if (music != null) MusicGroup = music.GetComponent<GroupComponent>();

		var raceSfxTarget = fabric.Find("SFX/Race");
		if (raceSfxTarget != null)
		{
			var group = raceSfxTarget.GetComponent<GroupComponent>();
			// The race SFX fader goes on the group's object, so FadeRaceSfx can silence race
			// sounds without touching other SFX.
			RaceSfx = group.AddComponent<AudioFader>();
		}

		// Settings are applied through the properties, which also write them back to PlayerPrefs.
		// MusicShouldBePlaying is still false here, so restoring MusicEnabled starts no track.
		SfxEnabled = PlayerPrefs.GetInt("sfx_e", 1) == 1;
		SfxVolume = PlayerPrefs.GetFloat("sfx_v", DefaultSfxVolume);
		MusicEnabled = PlayerPrefs.GetInt("mus_e", 1) == 1;
		MusicVolume = PlayerPrefs.GetFloat("mus_v", DefaultMusicVolume);
	}

	void Update()
	{
		if (FabricLogger != null)
		{
			// This keeps Fabric's info logging in step with the audio log topic every frame.
			FabricLogger._enableInfos = Debug.Enabled(LogTopic);
		}
	}

	#region Actions
	public static void StartMusic()
	{
		// The flag and CurrentMusic are recorded first so that a later MusicEnabled toggle replays
		// BGM.
		MusicShouldBePlaying = true;
		CurrentMusic = SFX.Music.BGM;
		PlaySfx(SFX.Music.BGM);
	}

	public static void StopMusic()
	{
		StopSfx(SFX.Music.BGM);
		MusicShouldBePlaying = false;
	}

	public static void StartRaceMusic()
	{
		MusicShouldBePlaying = true;
		CurrentMusic = SFX.Music.Race;
		PlaySfx(SFX.Music.Race);
	}
	public static void StopRaceMusic()
	{
		StopSfx(SFX.Music.Race);
		// The flag is cleared only if race music was the current track, so a stop after StartMusic
		// leaves BGM's intent alone.
		if (CurrentMusic == SFX.Music.Race) MusicShouldBePlaying = false;
	}

	public static void StartWinSting() { PlaySfx(SFX.Music.WinSting); }
	public static void StartLoseSting() { PlaySfx(SFX.Music.LoseSting); }

	public static void FadeRaceSfx(AudioFadeType type)
	{
		if (RaceSfx)
		{
			RaceSfx.Fade(type, RaceSfxFadeDuration);
		}
		else
		{
			Warn("No Race Sfx AudioFader found");
		}
	}

	public static void PlaySfx(Enum eventName)
	{
		PostEvent(eventName, EventAction.PlaySound, null);
		TriggerHapticFeedback(eventName);
	}
	public static void StopSfx(Enum eventName) { PostEvent(eventName, EventAction.StopSound, null); }

	public static void PlaySfx(Enum eventName, GameObject target)
	{
		PostEvent(eventName, EventAction.PlaySound, null, target, null);
		TriggerHapticFeedback(eventName);
	}
	public static void StopSfx(Enum eventName, GameObject target)
	{
		PostEvent(eventName, EventAction.StopSound, null, target, null);
	}

	public static void PostEvent(Enum eventName, EventAction action, object parameter)
	{
		PostEvent(eventName, action, parameter, null, null);
	}

	public static void PostEvent(Enum eventName, EventAction action, object parameter, GameObject target,
		OnEventNotify eventNotify)
	{
		// Stop actions bypass the enabled check, so a sound that is already playing can still be
		// stopped after its category is disabled.
		if (!Enabled(eventName) &&
			action != EventAction.StopSound &&
			action != EventAction.StopAllSounds)
		{
			return;
		}

		var pathedName = GetFabricEvent(eventName);
		var eventManager = EventManager.Instance;
		if (eventManager == null)
		{
			Warn("Not posting {0} to \"{1}\" Fabric event as there's no event manager", action, pathedName);
			return;
		}

		if (Debug.Enabled(LogTopic))
		{
			Info("Posting {0} to \"{1}\" Fabric event", action, pathedName);
		}
		eventManager.PostEvent(pathedName, action, parameter, target);
		if (eventNotify != null)
		{
			eventManager.PostEventNotify(pathedName, action, parameter, target, eventNotify, null);
		}
	}

	/// <summary>
	/// Plays a list of events one after another. It posts the first and, when its notification
	/// names an event, recurses on the rest. An empty or null array ends the chain. It does not
	/// check Enabled.
	/// </summary>
	static void PostEvents(Enum[] eventNames, EventAction action, object parameter, GameObject target)
	{
		if (eventNames == null || eventNames.Length == 0)
		{
			return;
		}

		var pathedName = GetFabricEvent(eventNames[0]);
		var eventManager = EventManager.Instance;
		if (eventManager == null)
		{
			Warn("Not posting {0} to \"{1}\" Fabric event as there's no event manager", action, pathedName);
			return;
		}

		if (Debug.Enabled(LogTopic))
		{
			Info("Posting {0} to \"{1}\" Fabric event ({2} more to follow)", action, pathedName, eventNames.Length - 1);
		}
		eventManager.PostEventNotify(pathedName, action, parameter, target, ((type, eventName, info, gameObject, userdata) =>
		{
			if (Debug.Enabled(LogTopic))
			{
				Info("Got {0} notification for {1} Fabric event", type, ValueUtils.ToString(eventName));
			}
			if (!string.IsNullOrEmpty(eventName))
			{
				PostEvents(eventNames.Skip(1).ToArray(), action, parameter, target);
			}
		}), null);
	}
	#endregion

	#region Haptic
	static void TriggerHapticFeedback(Enum eventName)
	{
	}
	#endregion

	#region Predicates
	static bool Enabled(Enum eventName)
	{
		// Only events of type SFX.Music count as music. Every other enum type falls under the SFX
		// setting.
		return eventName.GetType() == typeof(SFX.Music) ? MusicEnabled : SfxEnabled;
	}
	#endregion

	#region Options
	[DebugEdit]
	public static bool SfxEnabled
	{
		// The state comes from the group's mute flag, not from PlayerPrefs.
		get { return SfxGroup != null && !SfxGroup.Mute; }
		set
		{
			SfxGroup.Mute = !value;
			PlayerPrefs.SetInt("sfx_e", value ? 1 : 0);
		}
	}


	[DebugEdit, Slider(0f, 1f)]
	public static float SfxVolume
	{
		get { return SfxGroup.Volume; }
		// The group receives the raw value, but the saved value is clamped. For example, 1.3 sets
		// the group to 1.3 and stores 1.
		set { SfxGroup.Volume = value; PlayerPrefs.SetFloat("sfx_v", Mathf.Clamp01(value)); }
	}

	[DebugEdit]
	public static bool MusicEnabled
	{
		get { return MusicGroup != null && !MusicGroup.Mute; }
		set
		{
			MusicGroup.Mute = !value;
			PlayerPrefs.SetInt("mus_e", value ? 1 : 0);
			// Toggling music starts or stops CurrentMusic only while a track is meant to be
			// playing.
			if (MusicShouldBePlaying)
			{
				if (value)
				{
					PlaySfx(CurrentMusic);
				}
				else
				{
					StopSfx(CurrentMusic);
				}
			}
		}
	}

	[DebugEdit, Slider(0f, 1f)]
	public static float MusicVolume
	{
		get { return MusicGroup.Volume; }
		set { MusicGroup.Volume = value; PlayerPrefs.SetFloat("mus_v", Mathf.Clamp01(value)); }
	}
	#endregion

	#region Attributes, constants, fields and globals
	public const float DefaultMusicVolume = 1f;
	public const float DefaultSfxVolume = 1f;
	public const float AudioThreshold = 0.01f;
	public const float RaceSfxFadeDuration = 0.5f;

	const Topic LogTopic = Topic.Audio;

	static AudioFader RaceSfx;
	static Fabric.GroupComponent SfxGroup, MusicGroup;
	static bool MusicShouldBePlaying = false;
	static SFX.Music CurrentMusic = SFX.Music.BGM;
	/// <summary>
	/// Names take the form enum type name, underscore, value. For example, SFX.Music.BGM becomes
	/// "Music_BGM". The result is cached per value.
	/// </summary>
	static Func<Enum, string> GetFabricEvent = FuncExtensions.Memoise((Enum eventName) =>
		"{0}_{1}".Args(eventName.GetType().Name, eventName));
	#endregion
	static void Info(string format, params object[] args) { }
	static void Warn(string format, params object[] args) { Debug.LogWarning(LogTopic, format, args); }
	static void Error(string format, params object[] args) { Debug.LogError(LogTopic, format, args); }
	Fabric.DebugLog FabricLogger;
}
