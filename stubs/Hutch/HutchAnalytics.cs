// Stand-in for the maker's (Hutch's) analytics layer, HutchAnalytics (also spelt ZalnoviaAnalytics): records nothing,
// starts no provider's session and has no A/B-test data, so every attribute is its default.
using System;
using System.Collections.Generic;
using UnityEngine;

public class HutchAnalytics : MonoBehaviour
{
	public enum EAnalyticsProvider
	{
		k_eNone,
		k_eFuse
	}

	public static event Action<EAnalyticsProvider> SessionStarted;

	public event Action ABTestDataReceived;

	public static HutchAnalytics Get
	{
		get { return HutchInstance.Find<HutchAnalytics>(); }
	}

	public static void StartSession()
	{
	}

	public static bool IsSessionStarted(EAnalyticsProvider eProvider)
	{
		return false;
	}

	public static void SetUserID(string sUserId, EAnalyticsProvider eProvider = EAnalyticsProvider.k_eNone)
	{
	}

	public static void Log(string sEventName)
	{
	}

	public static void Log(string sEventName, Dictionary<string, string> payload)
	{
	}

	public static void LogWithPayload(string sEventName, EAnalyticsProvider eProvider = EAnalyticsProvider.k_eNone)
	{
	}

	public static void LogWithPayload(string sEventName, Dictionary<string, string> payload, EAnalyticsProvider eProvider = EAnalyticsProvider.k_eNone)
	{
	}

	public static void LogUserUpdate(Dictionary<string, string> userData, EAnalyticsProvider eProvider = EAnalyticsProvider.k_eNone)
	{
	}

	public static void LogTutorialComplete(EAnalyticsProvider eProvider = EAnalyticsProvider.k_eNone)
	{
	}

	public static int GetABTestAttributeInt(string sAttribute, int nDefault = 0, EAnalyticsProvider eProvider = EAnalyticsProvider.k_eNone)
	{
		return nDefault;
	}

	public static float GetABTestAttributeFloat(string sAttribute, float fDefault = 0f, EAnalyticsProvider eProvider = EAnalyticsProvider.k_eNone)
	{
		return fDefault;
	}
}
