using UnityEngine;

// The GameSparks portal login that the debug tools' server calls use, kept on the device.
public static class GameSparksRuntimeSwagger
{
	private const int LabelWidth = 120;

	private static readonly LocalSettings Settings = new LocalSettings("GameSparksRuntimeSwagger");

	private static string UserName = Settings.GetString("UserName", string.Empty);
	private static string Password = Settings.GetString("Password", string.Empty);

	public static void RenderCredentialsDisplay()
	{
		using (new GuiHorizontal())
		{
			GUILayout.Label("User name:", GUILayout.Width(LabelWidth));
			UserName = GUILayout.TextField(UserName);
		}
		using (new GuiHorizontal())
		{
			GUILayout.Label("Password:", GUILayout.Width(LabelWidth));
			Password = GUILayout.TextField(Password);
		}
		if (GUILayout.Button("Save Login", GUILayout.Width(LabelWidth)))
		{
			Settings.SetString("UserName", UserName);
			Settings.SetString("Password", Password);
			Settings.Save();
		}
	}
}
