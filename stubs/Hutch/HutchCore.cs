// Stand-in for the maker's (Hutch's) core layer, HutchCore (also spelt ZalnoviaCore): its log calls go to its log
// events (as the real one's do, for HutchLogCapture); there is no native dialog, web view, TV or localisation table.
using System;
using UnityEngine;

public class HutchCore : MonoBehaviour
{
	// (message, channels, whether it was already written out)
	public static event Action<string, string[], bool> LogEvent;
	public static event Action<string, string[], bool> LogWarningEvent;
	public static event Action<string, string[], bool> LogErrorEvent;
	public static event Action<Exception, string[], bool> LogExceptionEvent;

	static readonly string[] NoChannels = new string[0];

	public static void Log(string sOutput)
	{
		if (LogEvent != null)
		{
			LogEvent(sOutput, NoChannels, false);
		}
	}

	public static void LogException(Exception exception)
	{
		if (LogExceptionEvent != null)
		{
			LogExceptionEvent(exception, NoChannels, false);
		}
	}

	public static bool IsDeviceTV()
	{
		return false;
	}

	public static string GetBundleVersion()
	{
		return Application.version;
	}

	// No localisation tables: the key comes back.
	public static string Localise(string sKey)
	{
		return sKey;
	}

	public static void ShowSystemDialog(string sTitle, string sMessage, string sButton1, string sButton2, Action<bool> callback)
	{
	}

	public static void ShowWebPage(string sUrl)
	{
	}
}
