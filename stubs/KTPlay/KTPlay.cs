// Stand-in for the KTPlay community SDK (no KTPlay service here): never enabled; showing it does nothing.
public static class KTPlay
{
	public static bool IsEnabled()
	{
		return false;
	}

	public static void Show()
	{
	}

	public static void ShowInterstitialNotification(string identifier)
	{
	}

	public static void OpenDeepLink(string link)
	{
	}
}
