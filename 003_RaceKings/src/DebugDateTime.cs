/*
 * Shows a DateTime as a countdown plus an absolute time, and lets it be nudged with a row of
 * buttons in Unity's immediate-mode GUI. The generic class fits the static helpers to the
 * DebugMember interface, using the default label style. Edit shows the value, then draws twelve
 * buttons that step hours, minutes or seconds by 1 or 10 in either direction, and reports whether
 * anything changed.
 */
using System;
using System.Reflection;
using UnityEngine;

public class DebugDateTime<TClass> : DebugMember<TClass, DateTime> where TClass : class
{
	public DebugDateTime(MemberInfo member) : base(member)
	{
	}

	public override void Show(TClass instance, DateTime time)
	{
		DebugDateTime.Show(time, GUI.skin.label);
	}

	public override bool Edit(TClass instance, ref DateTime time)
	{
		return DebugDateTime.Edit(ref time, GUI.skin.label);
	}
}

public static class DebugDateTime
{
	public static void Show(DateTime time, GUIStyle style)
	{
		// The first argument is the span from now to the given time, so a past time gives a
		// negative span; the second uses the universal sortable format.
		GUILayout.Label(StringExtensions.Args("In {0} (at {1:u})", new object[]
		{
			(time - DateTime.UtcNow).Format(false),
			time
		}), style, new GUILayoutOption[0]);
	}

	public static bool Edit(ref DateTime time, GUIStyle style)
	{
		// Each button takes the running value and returns it adjusted or unchanged, so edits chain
		// through val while time keeps the original for the final comparison.
		DateTime val = time;
		using (new GuiVertical(new GUILayoutOption[0]))
		{
			using (new GuiHorizontal(GuiAlign.Centre, new GUILayoutOption[0]))
			{
				DebugDateTime.Show(time, style);
			}
			using (new GuiHorizontal(GuiAlign.Centre, new GUILayoutOption[0]))
			{
				val = DebugDateTime.DrawButton("H", -10, new Func<DateTime, int, DateTime>(DebugDateTime.AddHours), val);
				val = DebugDateTime.DrawButton("H", -1, new Func<DateTime, int, DateTime>(DebugDateTime.AddHours), val);
				val = DebugDateTime.DrawButton("M", -10, new Func<DateTime, int, DateTime>(DebugDateTime.AddMinutes), val);
				val = DebugDateTime.DrawButton("M", -1, new Func<DateTime, int, DateTime>(DebugDateTime.AddMinutes), val);
				val = DebugDateTime.DrawButton("S", -10, new Func<DateTime, int, DateTime>(DebugDateTime.AddSeconds), val);
				val = DebugDateTime.DrawButton("S", -1, new Func<DateTime, int, DateTime>(DebugDateTime.AddSeconds), val);
				GUILayout.Space(20f);
				val = DebugDateTime.DrawButton("S", 1, new Func<DateTime, int, DateTime>(DebugDateTime.AddSeconds), val);
				val = DebugDateTime.DrawButton("S", 10, new Func<DateTime, int, DateTime>(DebugDateTime.AddSeconds), val);
				val = DebugDateTime.DrawButton("M", 1, new Func<DateTime, int, DateTime>(DebugDateTime.AddMinutes), val);
				val = DebugDateTime.DrawButton("M", 10, new Func<DateTime, int, DateTime>(DebugDateTime.AddMinutes), val);
				val = DebugDateTime.DrawButton("H", 1, new Func<DateTime, int, DateTime>(DebugDateTime.AddHours), val);
				val = DebugDateTime.DrawButton("H", 10, new Func<DateTime, int, DateTime>(DebugDateTime.AddHours), val);
			}
		}
		// Returns true only when a button changed the value in this pass; otherwise time is left
		// untouched.
		if (val == time)
		{
			return false;
		}
		time = val;
		return true;
	}

	private static DateTime AddHours(DateTime time, int count)
	{
		return time.AddHours((double)count);
	}

	private static DateTime AddMinutes(DateTime time, int count)
	{
		return time.AddMinutes((double)count);
	}

	private static DateTime AddSeconds(DateTime time, int count)
	{
		return time.AddSeconds((double)count);
	}

	private static DateTime DrawButton(string what, int count, Func<DateTime, int, DateTime> adjust, DateTime time)
	{
		// Builds the caption from sign, magnitude and unit; for example, count -10 with "H" gives
		// "-10H".
		string text = StringExtensions.Args("{0}{1}{2}", new object[]
		{
			(count >= 0) ? "+" : "-",
			Math.Abs(count),
			what
		});
		return (!GUILayout.Button(text, new GUILayoutOption[]
		{
			GUILayout.Width(60f)
		})) ? time : adjust(time, count);
	}
}
