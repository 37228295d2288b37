using System;
using UnityEngine;

// Indents the controls drawn inside the scope by a number of pixels.
public class GuiIndent : IDisposable
{
	public GuiIndent(int pixels)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Space(pixels);
		GUILayout.BeginVertical();
	}

	public void Dispose()
	{
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
	}
}
