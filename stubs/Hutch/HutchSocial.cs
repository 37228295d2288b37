// Stand-in for the maker's (Hutch's) social sign-in layer, HutchSocial (also spelt ZalnoviaSocial): no provider is
// available and nobody is signed in; a log-in answers at once with NetworkLogInFail.
using System;
using UnityEngine;

public class HutchSocial : MonoBehaviour
{
	[Flags]
	public enum ESocialProvider
	{
		k_eNone = 0,
		k_eFacebook = 1,
		k_eGameCenter = 2,
		k_eGooglePlayGameServices = 4,
		k_eAll = k_eFacebook | k_eGameCenter | k_eGooglePlayGameServices
	}

	public class User
	{
		public string m_sName = string.Empty;

		public string SocialId(ESocialProvider eProvider)
		{
			return string.Empty;
		}
	}

	public static event Action<ESocialProvider> NetworkLogInSuccess;
	public static event Action<ESocialProvider> NetworkLogInFail;
	public static event Action<ESocialProvider> NetworkLogOut;
	public static event Action<ESocialProvider> NewUserData;
	public static event Action<User> ProfilePictureLoaded;

	public bool m_bFacebookActive;
	public bool m_bGameCenterActive;
	public bool m_bGooglePlayGameServicesActive;
	public bool m_bTwitterActive;
	public bool m_bGameCircleActive;
	public bool m_bGetSocialActive;
	public bool m_bHutchServerActive;
	public bool m_bShareActive;

	public bool UseAchievements;

	public static HutchSocial Get
	{
		get { return HutchInstance.Find<HutchSocial>(); }
	}

	public static HutchSocial Create()
	{
		return Get;
	}

	public User PlayerUser { get; } = new User();

	public string FBLocalUserID
	{
		get { return string.Empty; }
	}

	public string FBLocalUserEmail
	{
		get { return string.Empty; }
	}

	public bool AchievementsAvailable
	{
		get { return false; }
	}

	public bool IsAvailable(ESocialProvider eProvider)
	{
		return false;
	}

	public bool IsLoggedIn(ESocialProvider eProvider)
	{
		return false;
	}

	public void LogIn(ESocialProvider eProvider, bool checkAvailable = true, bool skipSync = false)
	{
		if (NetworkLogInFail != null)
		{
			NetworkLogInFail(eProvider);
		}
	}

	public void LogOut(ESocialProvider eProvider)
	{
	}

	public WWW FetchFacebookProfilePic(string facebookId, int width, int height)
	{
		return null;
	}

	public void ReportAchievement(string achievementId, float percentComplete)
	{
	}

	public void ShowNativeAchievementsUI(ESocialProvider eProvider)
	{
	}

	public void WipeLocalAchievementCache()
	{
	}

	public bool SupportsAchievementEnumeration()
	{
		return false;
	}

	public string[] GetAchievementNames()
	{
		return new string[0];
	}

	public float GetAchievementCompletion(string achievementName)
	{
		return 0f;
	}
}
