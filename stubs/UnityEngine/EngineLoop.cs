// The host's side of the Unity stand-in (not Unity API): the frame loop that the start program and tests drive.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<(Object obj, float time)> s_pendingDestroy = new List<(Object, float)>();
		static float s_fixedAccumulator;
		static readonly List<System.Action> s_deliveries = new List<System.Action>();

		// What the host hands in from outside (server answers, downloads): delivered at the start of the next frame.
		internal static void Deliver(System.Action delivery)
		{
			s_deliveries.Add(delivery);
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			s_pendingDestroy.Add((obj, Time.time + t));
		}

		// One frame: clocks, fixed steps, pending Starts, Update, coroutines, LateUpdate, end-of-frame yields, then destroys.
		public static void Frame(float deltaTime)
		{
			Time.Advance(deltaTime);
			var deliveries = s_deliveries.ToArray();
			s_deliveries.Clear();
			foreach (var delivery in deliveries)
			{
				try
				{
					delivery();
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}
			}

			s_fixedAccumulator += Time.deltaTime;
			float frameTime = Time.time, frameDelta = Time.deltaTime;
			int steps = 0;
			while (s_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f && steps < 10)
			{
				s_fixedAccumulator -= Time.fixedDeltaTime;
				steps++;
				Time.fixedTime += Time.fixedDeltaTime;
				Time.time = Time.fixedTime;
				Time.deltaTime = Time.fixedDeltaTime;
				StartPending();
				foreach (var b in Live())
					if (b.m_started)
						ScriptMessages.Call(b, "FixedUpdate");
				Coroutine.Resume(Coroutine.Phase.Fixed);
			}
			Time.time = frameTime;
			Time.deltaTime = frameDelta;

			StartPending();
			foreach (var b in Live())
				if (b.m_started)
					ScriptMessages.Call(b, "Update");
			Coroutine.Resume(Coroutine.Phase.Update);
			StartPending();
			foreach (var b in Live())
				if (b.m_started)
					ScriptMessages.Call(b, "LateUpdate");
			Coroutine.Resume(Coroutine.Phase.EndOfFrame);
			DestroyPending();
			SceneManagement.SceneManager.ProcessPending();
		}

		public static void Run(int frames, float deltaTime)
		{
			for (int i = 0; i < frames && !QuitRequested; i++)
				Frame(deltaTime);
		}

		// Destroys every object and resets the clocks and the in-memory PlayerPrefs, so a test starts from a clean world.
		public static void Reset()
		{
			foreach (var go in GameObject.s_all.ToArray())
				if (go.transform.parent == null)
					Object.DestroyImmediate(go);
			foreach (var o in Object.s_registered.ToArray())
				Object.DestroyImmediate(o);
			GameObject.s_all.Clear();
			Object.s_registered.Clear();
			s_behaviours.Clear();
			s_pendingDestroy.Clear();
			s_deliveries.Clear();
			Coroutine.ResetAll();
			s_fixedAccumulator = 0f;
			Time.Reset();
			PlayerPrefs.DeleteAll();
			SceneManagement.SceneManager.Reset();
			QuitRequested = false;
		}

		// Behaviours whose Update runs this frame: alive, on an active GameObject and enabled.
		static IEnumerable<MonoBehaviour> Live()
		{
			foreach (var b in s_behaviours.ToArray())
				if (Object.IsAlive(b) && b.m_enableCalled)
					yield return b;
		}

		static void StartPending()
		{
			foreach (var b in Live())
			{
				if (b.m_started || !b.m_enableCalled || !Object.IsAlive(b))
					continue;
				b.m_started = true;
				ScriptMessages.Call(b, "Start");
			}
		}

		static void DestroyPending()
		{
			if (s_pendingDestroy.Count == 0)
				return;
			var due = s_pendingDestroy.Where(p => p.time <= Time.time).ToList();
			s_pendingDestroy.RemoveAll(p => p.time <= Time.time);
			foreach (var p in due)
				if (Object.IsAlive(p.obj))
					p.obj.DestroyNow();
		}

		// Set by Application.Quit (after OnApplicationQuit went to every script): the host ends its loop.
		public static bool QuitRequested { get; internal set; }

		// Application.Quit and scene loads: the messages Unity sends to every script.
		internal static void SendToAll(string message, object arg, bool hasArg)
		{
			foreach (var b in s_behaviours.ToArray())
			{
				if (!Object.IsAlive(b) || !b.m_enableCalled)
					continue;
				if (hasArg)
					ScriptMessages.Call(b, message, arg);
				else
					ScriptMessages.Call(b, message);
			}
		}
	}
}
