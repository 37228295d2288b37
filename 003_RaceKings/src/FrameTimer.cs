using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

// Times work within a frame: named custom timings (added once, started and stopped each time) and single calls.
public static class FrameTimer
{
	// Returns a token for StopCustom().
	public static int StartCustom(int id)
	{
		FrameTimerReport.Timings[id].Started = Stopwatch.GetTimestamp();
		return id;
	}

	public static void StopCustom(int token)
	{
		FrameTimerReport.Timing timing = FrameTimerReport.Timings[token];
		timing.Ticks += Stopwatch.GetTimestamp() - timing.Started;
	}

	// Returns the ticks (Stopwatch) the call took.
	public static long TimeCall(Action action)
	{
		long start = Stopwatch.GetTimestamp();
		action();
		return Stopwatch.GetTimestamp() - start;
	}

	public static long TimeCall<T>(Action<T> action, T arg)
	{
		long start = Stopwatch.GetTimestamp();
		action(arg);
		return Stopwatch.GetTimestamp() - start;
	}
}

// The custom timings that FrameTimer fills in, each with a colour for display.
public static class FrameTimerReport
{
	public class Timing
	{
		public string Name;
		public Color Colour;
		public long Ticks;
		public long Started;
	}

	public static readonly List<Timing> Timings = new List<Timing>();

	// Returns the id to pass to FrameTimer.StartCustom().
	public static int AddCustomTiming(string name, Color colour)
	{
		Timings.Add(new Timing { Name = name, Colour = colour });
		return Timings.Count - 1;
	}
}
