using UnityEngine;
using UnityEngine.Events;
using GameSparks.Core;

public static class VersionControl
{
	// Used by the splash screen to show a dialog box that the game is too old
	private static UnityAction RedirectToGooglePlay;
	private static string AppStoreURL = "market://details?id=com.zenvalia.racingnext";
	
	// Are we too old or too new?
	private static eGameSparksResult Status = eGameSparksResult.Success;
	
	// Should we stop the game because we do not match the latest overall CMS version of our android build?
	public static bool Softlocked { get; private set; }
	/// <summary>
	/// Status starts as Success, so both checks are false until UpdateVersionControlStatus sees a
	/// key.
	/// </summary>
	public static bool ClientIsTooNew() { return Status == eGameSparksResult.ClientTooNew; }
	public static bool ClientIsTooOld() { return Status == eGameSparksResult.ClientTooOld; }
	
	// Update our version control and tooNew/Old state from the CMS settings
	public static void UpdateVersionControlStatus(GSData scriptData)
	{
		// No version control scriptData has been included so we must be fine
		if (scriptData == null)
			return;
		
		// versionControl scriptData has minimumVersion included - we are too old!
		if (scriptData.ContainsKey("minimumVersion"))
		{
			// Only key presence matters. minimumVersion is checked first, so when both keys are
			// present the client counts as too old.
			Status = eGameSparksResult.ClientTooOld;
			Debug.LogWarning("Our game version has become too old - a dialog will be shown on the HubScreen and the game will softlock");
		}
		// versionControl scriptData has maximumVersion included - we are too new!
		else if (scriptData.ContainsKey("maximumVersion"))
		{
			Status = eGameSparksResult.ClientTooNew;
			Debug.LogWarning("Our game version has become too new - a dialog will be shown on the HubScreen and the game will softlock");
		}
		else
		{
			Status = eGameSparksResult.Success;
		}
	}
	
	public static DialogBoxSettings GetVersionTooOldDialogBoxSettings()
	{
		var object2 = new DialogBoxSettings
		{
			DisableAutoTranslate = true,
			Title = Language.Get("TEXT_SPLASH_SCREEN_OLD_VERSION_DIALOG_TITLE"),
			Text = Language.Get("TEXT_SPLASH_SCREEN_OLD_VERSION_DIALOG_TEXT"),
			PrefabName = "DialogBox_Blank",
			UntranslatedAnalyticsText = "TEXT_SPLASH_SCREEN_OLD_VERSION_DIALOG_TEXT",
			IsErrorMessage = true,
			DestroyOnAction = new bool[1]
		};
		// The delegate is created once and then reused by every dialog built afterwards.
		if (RedirectToGooglePlay == null)
		{
			RedirectToGooglePlay = delegate
			{
				AudioManager.PlaySfx(SFX.UI.Select);
				// A failure to open the store is logged and not propagated to the dialog.
				try
				{
					Application.OpenURL(AppStoreURL);
				}
				catch (System.Exception e)
				{
					Debug.LogError("{0}: {1}", e.Message, e.StackTrace);
				}
			};
		}
		object2.AddButton(Language.Get("TEXT_OK"), RedirectToGooglePlay, true);
		return object2;
	}
	
	public static DialogBoxSettings GetVersionTooNewDialogBoxSettings()
	{
		var object2 = new DialogBoxSettings
		{
			DisableAutoTranslate = true,
			Title = Language.Get("TEXT_SPLASH_SCREEN_NEW_VERSION_DIALOG_TITLE"),
			Text = Language.Get("TEXT_SPLASH_SCREEN_NEW_VERSION_DIALOG_TEXT"),
			PrefabName = "DialogBox_Blank",
			UntranslatedAnalyticsText = "TEXT_SPLASH_SCREEN_NEW_VERSION_DIALOG_TEXT",
			IsErrorMessage = true,
		};		
		// This builder sets Softlocked as a side effect; the too-old builder never sets it.
		Softlocked = true; // softlock because this client is too new!
		return object2;
	}
}
