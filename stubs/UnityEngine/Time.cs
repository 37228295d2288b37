// Stand-in for Unity's UnityEngine.Time (no Unity here): clocks advanced by EngineLoop.Frame.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch s_frameWatch = Stopwatch.StartNew();
		static float s_lastRealtime;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float smoothDeltaTime { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
		public static float fixedTime { get; internal set; }
		public static float fixedUnscaledTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		// The simulated clock plus the real time spent inside the current frame, never going back.
		public static float realtimeSinceStartup
		{
			get
			{
				float now = unscaledTime + (float)s_frameWatch.Elapsed.TotalSeconds;
				if (now < s_lastRealtime)
					now = s_lastRealtime;
				s_lastRealtime = now;
				return now;
			}
		}

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			deltaTime = System.Math.Min(dt, maximumDeltaTime) * timeScale;
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
			smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
			s_frameWatch.Restart();
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = smoothDeltaTime = timeSinceLevelLoad = fixedTime = fixedUnscaledTime = 0f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 1f / 3f;
			s_lastRealtime = 0f;
			s_frameWatch.Restart();
		}
	}
}
