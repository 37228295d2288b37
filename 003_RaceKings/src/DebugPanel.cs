using System;
using UnityEngine;

// Which side of the debug panel DebugPanelOptions' position places.
public enum HorizontalAlignment
{
	Left,
	Centre,
	Right,
}

public enum VerticalAlignment
{
	Top,
	Middle,
	Bottom,
}

// The developers' panel: a button opens it, and the debuggable classes draw in it with its styles and width.
public class DebugPanel : SingletonBehaviour<DebugPanel>
{
	private const int Margin = 10;
	private const int ButtonWidth = 200;

	// Made at first use, inside a GUI callback: GUI.skin can only be read there.
	private static GUIStyle titleStyle, openButtonStyle, closeButtonStyle;
	public static GUIStyle TitleStyle { get { return titleStyle ?? (titleStyle = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold }); } }
	public static GUIStyle OpenButtonStyle { get { return openButtonStyle ?? (openButtonStyle = new GUIStyle(GUI.skin.button)); } }
	public static GUIStyle CloseButtonStyle { get { return closeButtonStyle ?? (closeButtonStyle = new GUIStyle(GUI.skin.box)); } }

	public static bool IsOpen { get; private set; }

	public static event Action<bool> VisibilityChanged;

	public static float ContentWidth
	{
		get
		{
			var width = Instance != null ? Instance.ScreenWidth : Screen.width;
			return width - 2 * Margin;
		}
	}

	public int ScreenWidth
	{
		get { return Mathf.Min(Screen.width, DebugPanelOptions.WidthLimit); }
	}

	public int ScreenHeight
	{
		get { return Mathf.Min(Screen.height, DebugPanelOptions.HeightLimit); }
	}

	private void OnGUI()
	{
		var area = PanelRect();
		var colour = GUI.color;
		GUI.color = new Color(colour.r, colour.g, colour.b, DebugPanelOptions.Opacity);

		GUILayout.BeginArea(area);
		using (DebugPanelOptions.ShowBackground ? new GuiVertical(CloseButtonStyle) : new GuiVertical())
		{
			if (GUILayout.Button(IsOpen ? "Close" : "Debug", IsOpen ? CloseButtonStyle : OpenButtonStyle, GUILayout.Width(ButtonWidth)))
			{
				SetOpen(!IsOpen);
			}
		}
		GUILayout.EndArea();

		GUI.color = colour;
	}

	private Rect PanelRect()
	{
		float width = ScreenWidth;
		float height = ScreenHeight;

		var x = DebugPanelOptions.HorizontalPosition * Screen.width;
		if (DebugPanelOptions.HorizontalAlignment == HorizontalAlignment.Centre)
		{
			x -= width / 2;
		}
		else if (DebugPanelOptions.HorizontalAlignment == HorizontalAlignment.Right)
		{
			x -= width;
		}

		var y = DebugPanelOptions.VerticalPosition * Screen.height;
		if (DebugPanelOptions.VerticalAlignment == VerticalAlignment.Middle)
		{
			y -= height / 2;
		}
		else if (DebugPanelOptions.VerticalAlignment == VerticalAlignment.Bottom)
		{
			y -= height;
		}

		x = Mathf.Clamp(x, 0, Screen.width - width);
		y = Mathf.Clamp(y, 0, Screen.height - height);
		return new Rect(x, y, width, height);
	}

	private static void SetOpen(bool open)
	{
		IsOpen = open;
		if (VisibilityChanged != null)
		{
			VisibilityChanged(open);
		}
	}
}
