// Stand-in for Unity's UnityEngine.Application (no Unity here): a desktop player with its data folders on this machine.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
		Hungarian = Hugarian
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
		public static string dataPath { get { return Folder("Data"); } }

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return false; } }
		public static bool isConsolePlatform { get { return false; } }
		public static bool isFocused { get { return true; } }
		public static NetworkReachability internetReachability { get { return GameSparks.Core.GS.Available ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static string version { get { return "1.0"; } }
		public static string bundleIdentifier { get { return identifier; } }
		public static string identifier { get { return "com.hutchgames.racingnext"; } }
		public static string productName { get { return "Race Kings"; } }
		public static string companyName { get { return "Hutch Games"; } }
		public static string unityVersion { get { return "5.4.0f3"; } }
		public static string cloudProjectId { get { return ""; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static void Quit()
		{
			if (EngineLoop.QuitRequested)
				return;
			EngineLoop.QuitRequested = true;
			EngineLoop.SendToAll("OnApplicationQuit", null, false);
		}

		public static void Quit(int exitCode)
		{
			Quit();
		}

		public static void LoadLevel(string name)
		{
			SceneManagement.SceneManager.LoadScene(name);
		}

		public static void LoadLevel(int index)
		{
			SceneManagement.SceneManager.LoadScene(index);
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return SceneManagement.SceneManager.LoadSceneAsync(levelName);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return SceneManagement.SceneManager.LoadSceneAsync(levelName, SceneManagement.LoadSceneMode.Additive);
		}

		public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }
		public static int loadedLevel { get { return SceneManagement.SceneManager.GetActiveScene().buildIndex; } }
		public static bool isLoadingLevel { get { return false; } }

		public static void OpenURL(string url)
		{
		}
	}
}
