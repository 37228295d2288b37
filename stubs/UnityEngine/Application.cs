// Stand-in for Unity's UnityEngine.Application (no Unity here): a desktop player with its data folders on this machine.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		Android = 11,
		LinuxPlayer = 13
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
		}

		static string s_dataRoot;

		// RACEKINGS_DATA_PATH overrides the folder; otherwise a RaceKings folder in the system temp folder.
		static string DataRoot
		{
			get
			{
				if (s_dataRoot == null)
				{
					s_dataRoot = Environment.GetEnvironmentVariable("RACEKINGS_DATA_PATH");
					if (string.IsNullOrEmpty(s_dataRoot))
						s_dataRoot = Path.Combine(Path.GetTempPath(), "RaceKings");
				}
				return s_dataRoot;
			}
		}

		static string Folder(string name)
		{
			var path = Path.Combine(DataRoot, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static string persistentDataPath { get { return Folder("persistent"); } }
		public static string temporaryCachePath { get { return Folder("cache"); } }
		public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isFocused { get { return true; } }
		public static NetworkReachability internetReachability { get { return GameSparks.Core.GS.Available ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; } }
		public static string version { get { return "1.0"; } }
		public static string identifier { get { return "com.hutchgames.racingnext"; } }
		public static int targetFrameRate { get; set; } = -1;
		public static void Quit()
		{
			if (EngineLoop.QuitRequested)
				return;
			EngineLoop.QuitRequested = true;
			EngineLoop.SendToAll("OnApplicationQuit", null, false);
		}

		public static void LoadLevel(string name)
		{
			SceneManagement.SceneManager.LoadScene(name);
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return SceneManagement.SceneManager.LoadSceneAsync(levelName);
		}

		public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }

		public static void OpenURL(string url)
		{
		}
	}
}
