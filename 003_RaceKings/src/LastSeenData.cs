/*
 * Small records of the last cash conversion, in-app purchase and session, each with a ToString for
 * display, plus an equality comparer for onboarding flags.
 */
using UnityEngine;

public class LastCashConversionData
{
	public long GoldExchanged;
	public long CashReceived;

	public override string ToString()
	{
		return string.Format("LastCashConversionData: (GoldExchanged: {0}, CashReceived: {1})",
			GoldExchanged, CashReceived);
	}
}


public class LastInAppPurchaseData
{
	public string Price;
	public int CurrencyReceived;

	public override string ToString()
	{
		return string.Format("LastInAppPurchaseData: (Price: {0}, CurrencyReceived: {1})",
			Price, CurrencyReceived);
	}
}

public class LastKnownSessionData
{
	public int LastSessionID;
	public string LastVariantID;
	public int LastCarID;

	public override string ToString()
	{
		return string.Format("LastKnownSessionData: (Last Session ID: {0}, Last Variant ID: {1}, Last Car ID: {2})",
			LastSessionID, LastVariantID, LastCarID);
	}
}

/// <summary>
/// Equality is plain enum equality and the hash is the flag's integer value, so equal flags always
/// hash alike.
/// </summary>
class OnboardingFlagComparer : System.Collections.Generic.IEqualityComparer<eOnboardingFlag>
{
	public bool Equals(eOnboardingFlag one, eOnboardingFlag two)
	{
		return one == two;
	}

	public int GetHashCode(eOnboardingFlag flag)
	{
		return (int)flag;
	}
}
