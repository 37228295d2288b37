using System;
using UnityEngine;

// Disables the controls drawn inside the scope (never enables what an outer scope disabled).
public class GuiEnable : IDisposable
{
	private readonly bool WasEnabled;

	public GuiEnable(bool enable)
	{
		WasEnabled = GUI.enabled;
		GUI.enabled = WasEnabled && enable;
	}

	public void Dispose()
	{
		GUI.enabled = WasEnabled;
	}
}
