// Stand-in for the KTPlay SDK's account manager, user and error types (no KTPlay service here): nobody is logged in,
// and a log-in or profile call answers at once with an error.
public class KTUser
{
}

public class KTError
{
	public long code;
	public string description;
}

public static class KTAccountManager
{
	public delegate void KTLoginCallBack(KTUser user, KTError error);

	public delegate void KTUpdateProfileCallBack(bool isSuccess, KTUser user, KTError error);

	public static bool isLoggedIn()
	{
		return false;
	}

	public static void LoginWithGameUser(string gameUserId, KTLoginCallBack callback)
	{
		if (callback != null)
		{
			callback(null, NotAvailable());
		}
	}

	public static void UpdateProfile(string nickname, string avatarPath, int gender, KTUpdateProfileCallBack callback)
	{
		if (callback != null)
		{
			callback(false, null, NotAvailable());
		}
	}

	static KTError NotAvailable()
	{
		return new KTError { code = -1, description = "KTPlay is not available" };
	}
}
