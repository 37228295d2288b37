using System;
using UnityEngine;

// Lays controls out left to right, starting a new row when the next one would pass the given width.
public class GuiFlow : IDisposable
{
	private readonly float Width;
	private float RowWidth;

	public GuiFlow(float width)
	{
		Width = width;
		GUILayout.BeginVertical();
		GUILayout.BeginHorizontal();
	}

	public void Text(string text)
	{
		Place(GUI.skin.label, text);
		GUILayout.Label(text);
	}

	public void Format(string format, params object[] args)
	{
		Text(format.Args(args));
	}

	public bool Button(string text)
	{
		Place(GUI.skin.button, text);
		return GUILayout.Button(text);
	}

	public bool Button(GUILayoutOption option, string text)
	{
		Place(GUI.skin.button, text);
		return GUILayout.Button(text, option);
	}

	public void Dispose()
	{
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	}

	private void Place(GUIStyle style, string text)
	{
		float width = style.CalcSize(new GUIContent(text)).x + style.margin.left + style.margin.right;
		if (RowWidth > 0 && RowWidth + width > Width)
		{
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			RowWidth = 0;
		}
		RowWidth += width;
	}
}
