// Stand-in for Unity's scene loading (no Unity here, no scene files): a load destroys the scene's objects, keeps DontDestroyOnLoad ones and sends OnLevelWasLoaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0
	}

	public struct Scene
	{
		internal string m_name;
		internal int m_index;

		public string name { get { return m_name; } }
		public int buildIndex { get { return m_index; } }
		public bool isLoaded { get { return m_name != null; } }
	}

	public static class SceneManager
	{
		static readonly List<string> s_names = new List<string>();
		static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_pending = new List<(string, LoadSceneMode, AsyncOperation)>();
		// The game starts in its first scene, Boot (what the start program stands for).
		static Scene s_active = Named("Boot");

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		internal static Scene Named(string name)
		{
			int i = s_names.IndexOf(name);
			if (i < 0)
			{
				s_names.Add(name);
				i = s_names.Count - 1;
			}
			return new Scene { m_name = name, m_index = i };
		}

		public static Scene GetActiveScene()
		{
			return s_active;
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			s_pending.Add((sceneName, mode, null));
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			op.progress = 0.9f;
			s_pending.Add((sceneName, mode, op));
			return op;
		}

		// Called by EngineLoop at the end of a frame: performs the loads asked for during it.
		internal static void ProcessPending()
		{
			foreach (var p in s_pending.ToArray())
			{
				if (p.op != null && !p.op.allowSceneActivation)
					continue;
				s_pending.Remove(p);
				var old = s_active;
				if (p.mode == LoadSceneMode.Single)
				{
					foreach (var go in GameObject.s_all.ToArray())
						if (go.transform.parent == null && !go.m_dontDestroyOnLoad && Object.IsAlive(go))
							go.DestroyNow();
					if (old.isLoaded)
						sceneUnloaded?.Invoke(old);
				}
				var scene = Named(p.name);
				s_active = scene;
				Time.timeSinceLevelLoad = 0f;
				try
				{
					p.op?.Complete();
					sceneLoaded?.Invoke(scene, p.mode);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				if (p.mode == LoadSceneMode.Single)
				{
					activeSceneChanged?.Invoke(old, scene);
					EngineLoop.SendToAll("OnLevelWasLoaded", scene.buildIndex, true);
				}
			}
		}

		internal static void Reset()
		{
			s_pending.Clear();
			s_active = Named("Boot");
		}
	}
}
