using System;
using UnityEngine;

// A GUILayout vertical group for a using block.
public class GuiVertical : IDisposable
{
	public GuiVertical()
	{
		GUILayout.BeginVertical();
	}

	public GuiVertical(params GUILayoutOption[] options)
	{
		GUILayout.BeginVertical(options);
	}

	public GuiVertical(GUIStyle style, params GUILayoutOption[] options)
	{
		GUILayout.BeginVertical(style, options);
	}

	public GuiVertical(string title, GUIStyle style, params GUILayoutOption[] options)
	{
		GUILayout.BeginVertical(style, options);
		GUILayout.Label(title);
	}

	public void Dispose()
	{
		GUILayout.EndVertical();
	}
}
