using System.Collections;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine.UI;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class Testdroid
{
	#region Constants
	const string ModePrefsKey = "Testdroid.Mode";
	
	/// <summary>
	/// Seconds for a click element to wait before warning about it not being clickable
	/// </summary>
	private const int ClickWarning = 5;
	
	/// <summary>
	/// Time before potentially click element gives up and lets testdroid timeout
	/// </summary>
	private const int ClickError = 30;
	
	/// <summary>
	/// How long (in in-game seconds) we give ourselves per second of wall clock time
	/// </summary>
	private const int SpeedUpFactor = 4;
	
	private const Topic LogTopic = Topic.Testdroid;
	#endregion
	
	#region Events and properties
	/// <summary>
	/// An event called when Testdroid is enabled - you should probably use Unity's Awake or Start not this!
	/// This will be executed even if Testdroid is not enabled!
	/// </summary>
	public static event System.Action OnEnabled;
	
	/// <summary>
	/// An event called when Testdroid is disabled.
	/// This will be executed even if Testdroid is not disabled!
	/// </summary>
	public static event System.Action OnDisabled;
	
	/// <summary>
	/// Gets the current Testdroid mode
	/// </summary>
	public static TestdroidMode Mode { get; private set; }
	
	/// <summary>
	/// Gets or sets whether Testdroid support is enabled (default is false)
	/// </summary>
	[DebugEdit]
	public static bool Enabled { get { return IsEnabled; } set { SetEnabled(value); } }
	
	/// <summary>
	/// Gets or sets whether Unity's time scale should be sped up when Testdroid is enabled (default is false)
	/// </summary>
	[DebugEdit]
	private static bool SpeedUp { get { return SpeedUpEnabled; } set { SetSpeedUp(value); } }
	
	/// <summary>
	/// Gets or sets whether we should get Unity to log exceptions (default is false)
	/// </summary>
	[DebugEdit]
	private static bool CatchExceptions { get { return CatchingExceptions; } set { SetCatchExceptions(value); } }
	
	#region State
	private static bool IsEnabled;
	private static bool SpeedUpEnabled;
	private static bool SpeedUpDisabled;
	private static bool CatchingExceptions;
	private static bool ProfileNuked;
	#endregion
	#endregion
	
	#region Public methods	
	/// <summary>
	/// Call from your manager's Initialize coroutine
	/// </summary>
	public static IEnumerator Initialize()
	{
		#if !TESTDROID_MODE_NONE
		if(Enabled)
		{
			yield return SetupProfile();
		}
		#else
		yield break;
		#endif
	}
	
	/// <summary>
	/// Disables the speed up for good for this particular test (such as animation sequences, etc.)
	/// </summary>
	public static void DisableSpeedUp()
	{
		#if !TESTDROID_MODE_NONE
		if(Enabled)
		{
			Info("Disabling speed up");
			SpeedUpDisabled = true;
			SetTimeScale();
		}
		#endif
	}
	
	/// <summary>
	/// Enables an existing speed up (assuming that it's not disabled for the current test case)
	/// </summary>
	public static void EnableSpeedUp()
	{
		#if !TESTDROID_MODE_NONE
		if(Enabled)
		{
			Info("Enabling speed up");
			SpeedUpDisabled = false;
			SetTimeScale();
		}
		#endif
	}

	/// <summary>
	/// Executes an action after a time delay if Testdroid is enabled
	/// </summary>
	public static void DeferredAction(float time, System.Action action)
	{
		#if !TESTDROID_MODE_NONE
		if(Enabled)
		{
			DoAction(time, action);
		}
		#endif
	}

	/// <summary>
	/// Executes an action after a time delay if Testdroid is enabled and is in the given mode
	/// </summary>
	public static void DeferredAction(TestdroidMode mode, float time, System.Action action)
	{
		#if !TESTDROID_MODE_NONE
		if(Enabled && Mode == mode)
		{
			DoAction(time, action);
		}
		#endif
	}

	/// <summary>
	/// Clicks a button after a time delay if Testdroid is enabled
	/// </summary>
	public static void DeferredClick(float time, Button button)
	{
		#if !TESTDROID_MODE_NONE
		if(Enabled)
		{
			DoClick(time, button);
		}
		#endif
	}
	
	/// <summary>
	/// Clicks a button after a time delay if Testdroid is enabled
	/// </summary>
	public static void DeferredClick(TestdroidMode mode, float time, Button button)
	{
		#if !TESTDROID_MODE_NONE
		if(Enabled && Mode == mode)
		{
			DoClick(time, button);
		}
		#endif
	}

	/// <summary>
	/// Clicks a button once it's both active in hierachy and interactable if Testdroid is enabled
	/// </summary>
	public static void ClickWhenPossible(Button button)
	{
		#if !TESTDROID_MODE_NONE
		if(Enabled)
		{
			CoroutineHelper.StartCoroutine(DoClick(button));
		}
		#endif
	}

	/// <summary>
	/// Clicks a button once it's both active in hierachy and interactable if Testdroid is enabled
	/// </summary>
	public static void ClickWhenPossible(TestdroidMode mode, Button button)
	{
		#if !TESTDROID_MODE_NONE
		if(Enabled && Mode == mode)
		{
			CoroutineHelper.StartCoroutine(DoClick(button));
		}
		#endif
	}

	/// <summary>
	/// Informational output hook for the Testdroid automated testing suite; it currently outputs nothing.
	/// </summary>
	public static void Info(string format, params object[] args)
	{
	}
	
	public static void Warn(string format, params object[] args)
	{
		#if !TESTDROID_MODE_NONE
		Debug.LogWarning(LogTopic, format, args);
		#endif
	}
	
	public static void Error(string format, params object[] args)
	{
		// Intentionally not checking if Testdroid is enabled - all errors should be caught
		Debug.LogError(LogTopic, format, args);
	}
	#endregion
	
	#region Private methods
	private static void SetEnabled(bool enabled)
	{
		IsEnabled = enabled;

		if(enabled)
		{
			if(OnEnabled != null)
				OnEnabled();
		}
		else
		{
			if(OnDisabled != null)
				OnDisabled();
		}
	}
	
	private static void SetSpeedUp(bool enabled)
	{
		SpeedUpEnabled = enabled;
		SetTimeScale();
	}
	
	private static void SetCatchExceptions(bool enabled)
	{
		if(enabled == CatchingExceptions)
		{
			return;
		}
		
		if(enabled)
		{
			UnityEngine.Application.logMessageReceived += LogHandler;
		}
		else
		{
			UnityEngine.Application.logMessageReceived -= LogHandler;
		}
		
		CatchingExceptions = enabled;
	}
	
	private static void SetTimeScale()
	{
		int intendedTimeScale = !SpeedUpDisabled && SpeedUpEnabled ? SpeedUpFactor : 1;
		
		if(intendedTimeScale != UnityEngine.Time.timeScale)
		{
			Info("Changing time scale from {0} to {1}", UnityEngine.Time.timeScale, intendedTimeScale);
			UnityEngine.Time.timeScale = intendedTimeScale;
		}
	}

	private static void DoAction(float time, System.Action action)
	{
		string name = CallTimer.MethodName(action);
		
		Info("Will execute {0} in {1}s...", name, time);
		
		global::DeferredAction.Invoke(
			time,
			() => 
			{
				Info("... executing {0} after {1}s delay", name, time);
				action();
			}
		);
	}
	
	private static void DoClick(float time, Button button)
	{
		string path = button.Path();
		
		Info("Will fake a click on {0} in {1}s...", path.Quote(), time);
		
		global::DeferredAction.Invoke(
			time,
			() =>
			{
				if(button.ActiveAndInteractable())
				{
					Info("... clicking {0} after {1}s delay", path.Quote(), time);
					button.onClick.Invoke(); 
				}
				else
				{
					Warn("Can't click {0} after {1}s delay as it's not active & interactable", path.Quote(), time);
				}
			}
		);
	}
	
	private static IEnumerator DoClick(Button button)
	{
		string path = button.Path();
		
		Info("Will fake a click on {0} once it's active and interactable...", path.Quote());
		
		float elapsed = 0f;
		bool warned = false;
		
		while(true)
		{
			yield return null;
			
			elapsed += UnityEngine.Time.deltaTime;
			
			if(elapsed >= ClickError)
			{
				Error("Failed to click {0} after {1}s as it's not active & interactable - giving up!", path.Quote(), elapsed);
				break;
			}
			
			if(button == null)
			{
				Warn("Button at {0} got destroyed after {1}s before it became possible to click it", path.Quote(), elapsed);
				break;
			} 
			
			if(button.ActiveAndInteractable())
			{
				Info("... clicking {0} after {1}s", path.Quote(), elapsed);
				button.onClick.Invoke();
				break;
			}

			if(elapsed >= ClickWarning && !warned)
			{
				Warn("Failed to click {0} after {1}s as it's not active & interactable, will keep trying...", path.Quote(), elapsed);
				warned = true;
			}
		}
	}
	
	private static IEnumerator SetupProfile()
	{
		NukeProfile();
		while(!ProfileNuked) yield return null;
		
		PlayerProfile profile = ProfileManager.PlayerProfile;
		
		profile.Reset();
		
		Info("Finished nuking profile");
		
		switch(Mode)
		{
			case TestdroidMode.Normal:
			{
				yield return SetupNormalProfile();
				break;
			}
			
			case TestdroidMode.FtueFromStart:
			{
				// Fresh profile, let the game default to the FTUE grant, etc.
				break;
			}
			
			case TestdroidMode.FtueFromHub:
			{
				// Set to just past the first two races, then give the initial grant
				yield return profile.SetOnboardingFlagCoroutine(eOnboardingFlag.PlayedFirstRace);
				yield return profile.SetOnboardingFlagCoroutine(eOnboardingFlag.PlayedSecondRace);
				yield return FTUEServerCommands.GivePlayerInitialGrant();
				break;
			}
		}
		
		RaceInfo.OpponentDebugOptions = eOpponentDebugOptions.ForceAI;
		
		Info("Finished profile setup");

		EnableSpeedUp();
	}
	
	private static IEnumerator SetupNormalProfile()
	{
		yield return new ChangeUserDetailsRequest().SetDisplayName("Testdroid").AwaitResponse(
			response => { if(response.HasErrors) { Error("Couldn't update player name: " + response.Errors); } }
		);
		
		Info("Finished setting player name");
		
		MongzsAwesomeServerHacks.AddVariantToGarage("Subaru_BRZ/Unq_Livery_01c");
		
		yield return ProfileManager.SynchroniseProfileWithServer(eProfileData.OwnedCars);
		yield return ProfileManager.PlayerProfile.SetOnboardingFlagCoroutine(eOnboardingFlag.AllFTUEComplete);
		
		CurrencyManager.Credit(1000000, false);
		CurrencyManager.Credit(100000, true);
	}
	
	private static void LogHandler(string condition, string stackTrace, UnityEngine.LogType kind)
	{
		if(kind == UnityEngine.LogType.Exception)
		{
		}
	}
	
	private static void NukeProfile()
	{
		CurrencyManager.RemoveAllMoney(false, success => 
		{ 
			if(success)
			{
				var request = ProfileManager.Request("nukeProfile", false);

				request.LogResponse(LogTopic, ResponseFlags.AllowEmpty, response => 
				{
					if(response.HasErrors)
					{
						foreach(var pair in response.Errors.BaseData)
						{
							Error("Failed to nuke profile: {0}:{1}", pair.Key, pair.Value);
						}
					}
					else
					{
						ProfileNuked = true;
					}
				});
			}
			else
			{
				Error("Failed to nuke cash!");
			}
		});
	}
	#endregion
}
