using System;
using UnityEngine;

public static class GuiUtils
{
	// One button for each value from first to last (stepping with next); the current value's is disabled.
	public static bool SequenceButtons(ref int value, int first, int last, Func<int, int> next)
	{
		var clicked = false;
		for (var n = first; n <= last; n = next(n))
		{
			using (new GuiEnable(n != value))
			{
				if (GUILayout.Button(n.ToString()))
				{
					value = n;
					clicked = true;
				}
			}
		}
		return clicked;
	}

	public static bool IntegerSlider(ref int value, int min, int max)
	{
		var newValue = Mathf.RoundToInt(GUILayout.HorizontalSlider(value, min, max));
		if (newValue == value)
		{
			return false;
		}
		value = newValue;
		return true;
	}
}
