using System;
using System.Collections.Generic;

// The game's text lookup: localisation tags to text in the player's language. The string tables come in
// downloaded bundles ("strings/<language>"); a tag with no text in the table comes back as itself.
public static class Language
{
	private const Topic LogTopic = Topic.Localisation;

	private static readonly Dictionary<string, string> Table = new Dictionary<string, string>();

	public static bool Loaded { get; private set; }
	public static bool WaitingForDownload { get; set; }
	public static string CurrentBundleName { get; private set; }

	public static void Init()
	{
		LanguageCode language = Locale.Default;
		CurrentBundleName = "strings/" + language.ToString().ToLowerInvariant();
		Debug.Log(LogTopic, "Language {0}, strings from bundle {1}", language, CurrentBundleName);
		Loaded = true;
	}

	public static void FinishedDownload(bool success)
	{
		Debug.Log(LogTopic, "Download of {0} finished (success: {1})", CurrentBundleName, success);
		WaitingForDownload = false;
	}

	public static string Get(string loctag)
	{
		if (string.IsNullOrEmpty(loctag))
		{
			return string.Empty;
		}
		string text;
		return Table.TryGetValue(loctag, out text) ? text : loctag;
	}

	public static string Format(string loctag, params object[] args)
	{
		string text = Get(loctag);
		if (args == null || args.Length == 0)
		{
			return text;
		}
		return string.Format(text, args);
	}
}
