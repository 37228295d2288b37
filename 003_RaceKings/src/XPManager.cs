using GameSparks.Api.Messages;
using GameSparks.Platforms;
using GameSparks.RT;
using GameSparks.Core;
using UnityEngine; 
using System;

/// <summary>
/// Static class for managing XP.
/// 
/// The server sends a ScriptMessage with ExtCode "XPMessage" whenever a player's XP or level changes.
/// </summary>
[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class XPManager
{
	private const Topic LogTopic = Topic.XPManager;
	
	private static int TotalXPMessages = 0;
	
	// Holds the level typed into the debug panel.
	private static string DebugLevelTextField = string.Empty;
	
	public static void StartListening()
	{
		if (Array.Find(ScriptMessage.Listener.GetInvocationList(), x => x.Method.Name == "GetXPMessages") != null)
		{
			Warn("Ignoring StartListening request because we're already listening for XP updates!");
			return;
		}
		
		ScriptMessage.Listener += GetXPMessages;
		
		Info("Started listening for XP messages.");
	}
	
	public static void StopListening()
	{
		if (Array.Find(ScriptMessage.Listener.GetInvocationList(), x => x.Method.Name == "GetXPMessages") == null)
		{
			Warn("Can't stop listening for XP updates when we're not listening!");
			return;
		}
		
		ScriptMessage.Listener -= GetXPMessages;
		
		Info("Stopped listening for XP messages.");
	}
	
	private static void GetXPMessages(ScriptMessage message)
	{
		if (message.ExtCode != "XPMessage")
		{
			return;
		}
		
		UpdateXP(message.Data);
	}
	
	public static void UpdateXP(GSData data)
	{
		if (data == null)
		{
			Error("ARG; the received XPMessage has null GSData!");
			return;
		}
		
		PlayerProfile profile = ProfileManager.PlayerProfile;
		
		int newXP = data.GetInt("TotalXP") ?? profile.TotalXP;
		int newLevel = data.GetInt("Level") ?? profile.Level;
		int initialXPThisLevel = data.GetInt("InitialXPThisLevel") ?? profile.InitialXPThisLevel;
		int totalXPForNextLevel = data.GetInt("TotalXPForNextLevel") ?? profile.TotalXPForNextLevel;
		
		if (newXP < profile.TotalXP && TotalXPMessages > 0)
		{
			return;
		}
		
		if (data.GetInt("TotalXP") == null)
		{
			Error("ARG; the recieved XPMessage contained a null TotalXP value!");
		}
		
		if (data.GetInt("Level") == null)
		{
			Error("ARG; the recieved XPMessage contained a null Level value!");
		}
		
		if (data.GetInt("InitialXPThisLevel") == null)
		{
			Error("ARG; the recieved XPMessage contained a null InitialXPThisLevel value!");
		}
		
		if (data.GetInt("TotalXPForNextLevel") == null)
		{
			Error("ARG; the recieved XPMessage contained a null TotalXPForNextLevel value!");
		}
		
		UpdateXP(newXP, newLevel, initialXPThisLevel, totalXPForNextLevel);
		
		CashExchangeRateManager.Synchronise(data);
		
		++TotalXPMessages;
	}
	
	public static void ShowLevelUpScreen(int newLevel)
	{
		DialogBoxSettings settings = new DialogBoxSettings
		{
			DisableAutoTranslate = true,
			Title = "TEXT_LEVEL_UP_TITLE",
			Text = "TEXT_LEVEL_UP_BODY",
			OptionToTriggerOnBackButton = 0,
			PrefabName = "DialogBox_LevelUp",
			UntranslatedAnalyticsText = "TEXT_LEVEL_UP_BODY"
		};
		
		DialogBoxLevelUp box = UIScreen.ShowDialogBox<DialogBoxLevelUp>(settings);
		box.SetLevel(newLevel);
		
		ProfileManager.PlayerProfile.ShownLevelUpScreen();
	}
	
	#region Private and protected methods
	
	private static void UpdateXP(int newXP, int newLevel, int initialXPThisLevel, int totalXPForNextLevel)
	{
		PlayerProfile profile = ProfileManager.PlayerProfile;
		
		if (newXP != profile.TotalXP)
		{
			Info("XP change: {0:N0} → {1:N0}", profile.TotalXP, newXP);
			
			profile.TotalXP = newXP;
		}
		
		if (newLevel != profile.Level)
		{
			if (newLevel > profile.Level)
			{
				Info("Level up!! ({0:N0} → {1:N0})".LogRichText(Color.green), profile.Level, newLevel);
			}
			else
			{
				Info("Level down! ({0:N0} ← {1:N0})".LogRichText(Color.red), newLevel, profile.Level);
			}
			
			HutchSingleton<IAPManager>.Get.RefreshIAPVirtualGoodsInfo();
			
			profile.Level = newLevel;
		}
		
		RaceBonusManager.QueryBonusesForLevel(newLevel);
		
		profile.InitialXPThisLevel = initialXPThisLevel;
		profile.TotalXPForNextLevel = totalXPForNextLevel;
		
		profile.Save();
		
		CrashlyticsUserData.UpdateLevel();
		
		MaybeShowLevelUpScreen();
	}
	
	public static void MaybeShowLevelUpScreen()
	{
		// Trigger the screen on the EventFeed or Hub if we've leveled up.
		
		PlayerProfile profile = ProfileManager.PlayerProfile;
		
		if (!profile.ShowLevelUpScreen())
		{
			return;
		}
		
		if (ScreenManager.ScreenBlanker.Visible)
		{
			return;
		}
		
		UIScreen topScreen = ScreenManager.TopScreen;
		if (!(topScreen is EventFeedScreen || topScreen is HubScreen))
		{
			return;
		}
		
		ShowLevelUpScreen(profile.Level);
	}
	
	#if UNITY_EDITOR || (DISABLE_FOR_RELEASE == false)
	
	[DebugPanelManualGUI]
	private static void RenderDebugPanel()
	{
		PlayerProfile profile = ProfileManager.PlayerProfile;
		
		GUILayout.Label(String.Format("Level {0}", profile.Level));
		
		using (new GuiHorizontal(GuiAlign.Left))
		{
			GUILayout.Label("Make Me Level");
			
			// Set the debug texfield
			DebugLevelTextField = GUILayout.TextField(DebugLevelTextField, 2 /* max chars */, GUILayout.Width(50f));
			
			if (GUILayout.Button("Do eet nao", GUILayout.Width(150f)))
			{
				int newLevel = 0;
				if (Int32.TryParse(DebugLevelTextField, out newLevel))
				{
					TotalXPMessages = 0; // allow XP messages to come back.
					MongzsAwesomeServerHacks.AdjustLevel(newLevel);
				}
				else
				{
					Warn("Can't adjust level because you didn't type in a number!");
				}
			}
		}

		float percentageToNextLevel = (float)(profile.TotalXP - profile.InitialXPThisLevel) / (float)(profile.TotalXPForNextLevel - profile.InitialXPThisLevel);
		
		GUILayout.Label(String.Format("XP: {0}/{1} ({2:P1} TNL)", profile.TotalXP, profile.TotalXPForNextLevel, percentageToNextLevel));
		
		using (new GuiHorizontal())
		{
			if (GUILayout.Button("+100 XP", GUILayout.Width(150.0f)))
			{
				MongzsAwesomeServerHacks.AdjustXP(100);
			}
			
			if (GUILayout.Button("+1,000 XP", GUILayout.Width(150.0f)))
			{
				MongzsAwesomeServerHacks.AdjustXP(1000);
			}
			
			if (GUILayout.Button("+10,000 XP", GUILayout.Width(150.0f)))
			{
				MongzsAwesomeServerHacks.AdjustXP(10000);
			}
		}
	}
	
	#endif
	#endregion
		
	#region Debug
	
	private static void Info(string format, params object[] args) { }
	private static void Warn(string format, params object[] args) { Debug.LogWarning(LogTopic, format, args); }
	private static void Error(string format, params object[] args) { Debug.LogError(LogTopic, format, args); }
	
	#endregion
}
