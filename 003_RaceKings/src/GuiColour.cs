using System;
using UnityEngine;

// Colours the controls drawn inside the scope.
public class GuiColour : IDisposable
{
	public enum Mode
	{
		Replace,
		Tint,
	}

	private readonly Color OldColour;

	public GuiColour(Color colour, Mode mode = Mode.Replace)
	{
		OldColour = GUI.color;
		GUI.color = mode == Mode.Tint ? OldColour * colour : colour;
	}

	public void Dispose()
	{
		GUI.color = OldColour;
	}
}
