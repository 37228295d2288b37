global using Topic = Debug.Topic;
global using Severity = Debug.Severity;

using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

// The game's logger: messages go out by topic, and a topic's Log/LogWarning only show while it is enabled.
// Errors always show.  Shadows UnityEngine.Debug (and System.Diagnostics.Debug) for the game's code.
public static class Debug
{
	public enum Topic
	{
		None, Default, General, Error, Ignore,
		Achievement, AI, AILadder, AITiming, AITuning, Analytics, Android, AssetBundles, AssetLoading, Audio,
		BankBox, Bay, Bets, Betting, Boot, BundleManager,
		Camera, Car, CAR_MANUAL_CHANGE, CarDealer, CarPhysics, Cars, CarSelection, CarUpgrades, Clerical,
		ClientServerSync, Clock, Config, Console, Core, Crashlytics, Cubemaps, CurrencyManager,
		DebugPanel, Economy, Event, EventFeed, Events, EventSystem,
		Facebook, FileCache, Flow, FPS, FTUE, FX,
		Game, Games, GameSparks, Garage, GarageLoadout, Graphics, GSRT, GUI,
		HubScreen, Hutch, Ingame, Input, Ladder, LapCalc, Leaderboard, Localisation,
		Memory, Multiplayer, MULTIPLAYER_CRITICAL, Navbar, Net, NetPackets, Network, Networking, NETWORKING,
		Onboarding, Packets, Performance, PlayerData, PredictByBisection, Prize, Profile, ProfileManager,
		ProfileManagerVerbose, Quadratic, Race, RaceBonusManager, RaceEvent, RaceLogic, Rank, Ranks, RankSystem,
		Realtime, Scene, Scenes, Screens, ScreenSystem, ServerCommunication, Service, Servicing, Session,
		SinglePlayerWorld, Skill, SkillMatching, Slam, Social, SocialSystem, Store, Svelte,
		Teams, Telemetry, Testdroid, Trading, Tutorial, UI, UI_TABS, UIController, UpgradesScreen,
		User, Vault, XPManager,
	}

	// Ordered: a message at Warning or above shows whatever its topic.
	public enum Severity
	{
		None, PEDANTIC, Verbose, Debug, Info, Low, Medium, High, Warning, Error,
	}

	public const Topic LogTopic_CarConfigurations = Topic.Cars;

	private const string DefaultTopicsResource = "DebugTopics";

	private static readonly Thread MainThread = Thread.CurrentThread;

	private static TopicList Current;

	public static bool isDebugBuild
	{
		get { return UnityEngine.Debug.isDebugBuild; }
	}

	public static bool RunningOnMainThread()
	{
		return Thread.CurrentThread == MainThread;
	}

	// Topics.

	public static TopicList Topics
	{
		get
		{
			if (Current == null)
			{
				Current = new TopicList();
				Current.LoadDefaults(DefaultTopicsResource);
				Current.ApplyOverrides();
			}
			return Current;
		}
	}

	public static void SetTopics(TopicList topics)
	{
		Current = new TopicList(topics);
	}

	public static void ResetTopics()
	{
		Current = new TopicList();
	}

	public static void SetAllTopics()
	{
		Current = new TopicList(EnumUtils.GetValues<Topic>());
	}

	public static bool Enabled(Topic topic)
	{
		return Topics.Contains(topic);
	}

	public static void Enable(Topic topic)
	{
		Topics.Add(topic);
	}

	public static void Disable(Topic topic)
	{
		Topics.Remove(topic);
	}

	// Logging.

	public static void Log(Severity severity, Topic topic, string format, params object[] args)
	{
		if (severity >= Severity.Warning || Enabled(topic))
		{
			Write(severity, topic.ToString(), null, format, args);
		}
	}

	public static void Log(Topic topic, string format, params object[] args)
	{
		Log(Severity.Info, topic, format, args);
	}

	public static void LogFormat(Topic topic, string format, params object[] args)
	{
		Log(Severity.Info, topic, format, args);
	}

	public static void LogWarning(Topic topic, string format, params object[] args)
	{
		Log(Severity.Warning, topic, format, args);
	}

	public static void LogWarning(Topic topic, UnityEngine.Object context, string format, params object[] args)
	{
		Write(Severity.Warning, topic.ToString(), context, format, args);
	}

	public static void LogWarning(string format, params object[] args)
	{
		Write(Severity.Warning, null, null, format, args);
	}

	public static void LogWarning(UnityEngine.Object context, string format, params object[] args)
	{
		Write(Severity.Warning, null, context, format, args);
	}

	public static void LogError(Topic topic, string format, params object[] args)
	{
		Log(Severity.Error, topic, format, args);
	}

	public static void LogError(Topic topic, UnityEngine.Object context, string format, params object[] args)
	{
		Write(Severity.Error, topic.ToString(), context, format, args);
	}

	public static void LogError<TTopic>(TTopic topic, string format, params object[] args) where TTopic : struct, Enum
	{
		Write(Severity.Error, topic.ToString(), null, format, args);
	}

	public static void LogErrorFormat(Topic topic, string format, params object[] args)
	{
		Log(Severity.Error, topic, format, args);
	}

	public static void LogError(string format, params object[] args)
	{
		Write(Severity.Error, null, null, format, args);
	}

	public static void LogError(UnityEngine.Object context, string format, params object[] args)
	{
		Write(Severity.Error, null, context, format, args);
	}

	public static void LogException(System.Exception exception)
	{
		Write(Severity.Error, null, null, FormatException(exception, "caught"), null);
	}

	public static void LogException(System.Exception exception, string format, params object[] args)
	{
		Write(Severity.Error, null, null, FormatException(exception, format, args), null);
	}

	public static void LogException(Topic topic, System.Exception exception)
	{
		Write(Severity.Error, topic.ToString(), null, FormatException(exception, "caught"), null);
	}

	public static void LogException(Topic topic, System.Exception exception, string format, params object[] args)
	{
		Write(Severity.Error, topic.ToString(), null, FormatException(exception, format, args), null);
	}

	public static void Break()
	{
		UnityEngine.Debug.Break();
	}

	// Assertions log an error and carry on, as Unity's do; a running unit test counts them as failures.

	public static void Assert(bool condition, string message)
	{
		if (!condition)
		{
			AssertFailed(message);
		}
	}

	public static void AssertEqual<T>(T value, T expected, string name = "value")
	{
		if (!EqualityComparer<T>.Default.Equals(value, expected))
		{
			AssertFailed(string.Format("{0} is {1}, expected {2}", name, ValueUtils.ToString(value), ValueUtils.ToString(expected)));
		}
	}

	public static void AssertNotEqual<T>(T value, T unexpected, string name = "value")
	{
		if (EqualityComparer<T>.Default.Equals(value, unexpected))
		{
			AssertFailed(string.Format("{0} is {1}, expected anything else", name, ValueUtils.ToString(value)));
		}
	}

	private static void AssertFailed(string message)
	{
		UnitTest.AssertionFailed();
		Write(Severity.Error, null, null, "Assertion failed: " + message, null);
	}

	// Exception factories: callers throw what these return.

	public static System.Exception Exception(string format, params object[] args)
	{
		return new System.Exception(Format(format, args));
	}

	public static System.ArgumentException ArgumentException(string parameter, string format, params object[] args)
	{
		return new System.ArgumentException(Format(format, args), parameter);
	}

	public static System.NotImplementedException NotImplementedException(string format, params object[] args)
	{
		return new System.NotImplementedException(Format(format, args));
	}

	public static System.IndexOutOfRangeException IndexOutOfRangeException(string format, params object[] args)
	{
		return new System.IndexOutOfRangeException(Format(format, args));
	}

	public static string FormatException(System.Exception exception, string format, params object[] args)
	{
		return string.Format("{0} {1}: {2}\n{3}", exception.GetType().Name, Format(format, args), exception.Message, exception.StackTrace);
	}

	private static string Format(string format, object[] args)
	{
		return args == null || args.Length == 0 ? format : string.Format(format, args);
	}

	private static void Write(Severity severity, string topic, UnityEngine.Object context, string format, object[] args)
	{
		string message = Format(format, args);
		if (topic != null)
		{
			message = "[" + topic + "] " + message;
		}
		if (Application.platform == RuntimePlatform.Android)
		{
			Logger.Log(severity, context, new List<string>(message.Split('\n')));
		}
		else if (severity >= Severity.Error)
		{
			UnityEngine.Debug.LogError(message, context);
		}
		else if (severity >= Severity.Warning)
		{
			UnityEngine.Debug.LogWarning(message, context);
		}
		else
		{
			UnityEngine.Debug.Log(message, context);
		}
	}
}

// The set of enabled topics.  Defaults come from the DebugTopics text resource (one topic per line);
// overrides are kept on the device through PlayerPrefs.
public class TopicList : IEnumerable<Topic>
{
	private const string OverridesKey = "DebugTopics";

	private readonly HashSet<Topic> Set = new HashSet<Topic>();

	public TopicList()
	{
		Set.Add(Topic.Error);
	}

	public TopicList(IEnumerable<Topic> topics)
	{
		Set.UnionWith(topics);
	}

	public int Count
	{
		get { return Set.Count; }
	}

	public bool Contains(Topic topic)
	{
		return Set.Contains(topic);
	}

	public void Add(Topic topic)
	{
		Set.Add(topic);
	}

	public void Remove(Topic topic)
	{
		Set.Remove(topic);
	}

	public void LoadDefaults(string resourceName)
	{
		TextAsset asset = Resources.Load<TextAsset>(resourceName);
		if (asset == null)
		{
			return;
		}
		Set.Clear();
		Set.UnionWith(Parse(new List<string>(asset.text.Split('\n'))));
	}

	public void ApplyOverrides()
	{
		if (PlayerPrefs.HasKey(OverridesKey))
		{
			Set.Clear();
			Set.UnionWith(Parse(new List<string>(PlayerPrefs.GetString(OverridesKey).Split(','))));
		}
	}

	public void SaveOverrides()
	{
		List<string> names = new List<string>();
		foreach (Topic topic in this)
		{
			names.Add(topic.ToString());
		}
		PlayerPrefs.SetString(OverridesKey, string.Join(",", names.ToArray()));
		PlayerPrefs.Save();
	}

	public static TopicList Parse(List<string> names)
	{
		TopicList list = new TopicList(new Topic[0]);
		foreach (string name in names)
		{
			Topic topic;
			string trimmed = name.Trim();
			if (trimmed.Length > 0 && !trimmed.StartsWith("#") && EnumUtils.TryParse(trimmed, out topic))
			{
				list.Add(topic);
			}
		}
		return list;
	}

	public override bool Equals(object obj)
	{
		TopicList other = obj as TopicList;
		return other != null && Set.SetEquals(other.Set);
	}

	public override int GetHashCode()
	{
		return Set.Count;
	}

	public IEnumerator<Topic> GetEnumerator()
	{
		foreach (Topic topic in EnumUtils.GetValues<Topic>())
		{
			if (Set.Contains(topic))
			{
				yield return topic;
			}
		}
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}

// Topic names as LogTopics keeps them locally, in alphabetical order.
public class DebugTopicList : List<string>
{
}
