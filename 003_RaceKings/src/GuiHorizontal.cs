using System;
using UnityEngine;

// An IMGUI horizontal group for the debug panel, closed when disposed: using (new GuiHorizontal()) { ... }
public class GuiHorizontal : IDisposable
{
	private readonly GuiAlign Align;

	public GuiHorizontal(params GUILayoutOption[] options) : this(GuiAlign.None, options)
	{
	}

	public GuiHorizontal(GuiAlign align, params GUILayoutOption[] options)
	{
		Align = align;
		GUILayout.BeginHorizontal(options);
		if (Align == GuiAlign.Centre)
		{
			GUILayout.FlexibleSpace();
		}
	}

	public void Dispose()
	{
		if (Align != GuiAlign.None)
		{
			GUILayout.FlexibleSpace();
		}
		GUILayout.EndHorizontal();
	}
}
