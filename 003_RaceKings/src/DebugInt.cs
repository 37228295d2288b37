/*
 * Integer editor whose plus and minus buttons step the value by a per-instance unit size, clamped
 * to the int range. Two more buttons move that unit between 1 and 1,000,000,000 by factors of ten.
 */
using System;
using System.Reflection;
using UnityEngine;

public class DebugInt<TClass> : DebugMember<TClass, DebugInt<TClass>.Data, int> where TClass : class
{
	public DebugInt(MemberInfo member) : base(member)
	{
	}

	protected override void Show(TClass instance, DebugInt<TClass>.Data data, int value)
	{
		GUILayout.Label(value.ToString("N0"), new GUILayoutOption[0]);
	}

	protected override bool Edit(TClass instance, DebugInt<TClass>.Data data, ref int value)
	{
		bool result = false;
		using (new GuiHorizontal(new GUILayoutOption[0]))
		{
			using (new GuiEnable(value > -2147483648))
			{
				if (GUILayout.Button("  -  ", new GUILayoutOption[]
				{
					GUILayout.Width(50f)
				}))
				{
					// A non-negative value can always drop by a full unit; a negative one steps at
					// most down to int.MinValue. For example, value -2147483600 with unit 100
					// gives a step of 48.
					int num = (value >= 0) ? data.UnitSize : Math.Min(data.UnitSize, -(-2147483648 - value));
					value -= num;
					result = true;
				}
			}
			GUILayout.Label(value.ToString("N0"), DebugMember<TClass, int>.CentredLabel, new GUILayoutOption[]
			{
				GUILayout.MinWidth(150f)
			});
			using (new GuiEnable(value < int.MaxValue))
			{
				if (GUILayout.Button("  +  ", new GUILayoutOption[]
				{
					GUILayout.Width(50f)
				}))
				{
					// Mirrors the minus case: for example, value 2147483600 with unit 100 steps by
					// 47 and lands exactly on int.MaxValue.
					int num2 = (value <= 0) ? data.UnitSize : Math.Min(data.UnitSize, int.MaxValue - value);
					value += num2;
					result = true;
				}
			}
			GUILayout.Space(5f);
			// Changing the unit leaves the value alone, so it does not set result.
			using (new GuiEnable(data.UnitSize > 1))
			{
				if (GUILayout.Button("  <<  ", new GUILayoutOption[]
				{
					GUILayout.Width(50f)
				}))
				{
					data.UnitSize /= 10;
				}
			}
			GUILayout.Label(StringExtensions.Args("±{0:N0}", new object[]
			{
				data.UnitSize
			}), DebugMember<TClass, int>.CentredLabel, new GUILayoutOption[]
			{
				GUILayout.MinWidth(150f)
			});
			// Capped at 1,000,000,000 because ten times that would not fit in an int.
			using (new GuiEnable(data.UnitSize < 1000000000))
			{
				if (GUILayout.Button("  >>  ", new GUILayoutOption[]
				{
					GUILayout.Width(50f)
				}))
				{
					data.UnitSize *= 10;
				}
			}
			GUILayout.FlexibleSpace();
		}
		return result;
	}

	protected override DebugInt<TClass>.Data MakeData(TClass instance, int value)
	{
		return new DebugInt<TClass>.Data
		{
			UnitSize = 1
		};
	}

	public class Data
	{
		public int UnitSize;
	}
}
