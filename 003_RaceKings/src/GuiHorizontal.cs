using System;
using UnityEngine;

// A GUILayout horizontal group for a using block.
public class GuiHorizontal : IDisposable
{
	private readonly GuiAlign Align;
	private readonly GuiEnable Enable;

	public GuiHorizontal()
	{
		GUILayout.BeginHorizontal();
	}

	public GuiHorizontal(params GUILayoutOption[] options)
	{
		GUILayout.BeginHorizontal(options);
	}

	public GuiHorizontal(GUIStyle style, params GUILayoutOption[] options)
	{
		GUILayout.BeginHorizontal(style, options);
	}

	public GuiHorizontal(GuiAlign align, params GUILayoutOption[] options)
	{
		GUILayout.BeginHorizontal(options);
		Align = align;
		if (Align == GuiAlign.Centre)
		{
			GUILayout.FlexibleSpace();
		}
	}

	public GuiHorizontal(bool enable)
	{
		GUILayout.BeginHorizontal();
		Enable = new GuiEnable(enable);
	}

	public void Dispose()
	{
		if (Enable != null)
		{
			Enable.Dispose();
		}
		if (Align != GuiAlign.None)
		{
			GUILayout.FlexibleSpace();
		}
		GUILayout.EndHorizontal();
	}
}
