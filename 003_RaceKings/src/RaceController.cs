/*
 * Runs one head-to-head race from countdown to the return to the garage. Create builds a host
 * GameObject for the component, and Init wires in both cars, the lap count, the race UI and a
 * cached best lap time, and switches off race toaster notifications. Callers run Countdown (or
 * StartCountdown) and then Race, which checks both cars for false starts before handing off to
 * NetworkRace. NetworkRace polls NetworkManager for a result, reports the local finish, waits for
 * the opponent and starts one outcome coroutine: false start, forfeit, rival wins or you win. Each
 * outcome updates the RaceInfo statics (times, streak, result state), shows a results screen and
 * starts WaitForOpponentThenReturnToFrontend, which fades out, swaps scenes and opens a rematch,
 * slam, hub or leaderboard screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// ---------------------------------------------------------------------------------------------------------------------

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class RaceController : ReloadableBehaviour
{
	/// <summary>
	/// The constructor does no setup; Create adds the component with AddComponent, and all state
	/// comes from Init.
	/// </summary>
	public RaceController()
	{
	}

	//---------------------------------------------------------------------------------------------------------------------
	public static RaceController Create(CarController localPlayerCar, CarController remotePlayerOrAICar, int laps)
	{
		// Init runs right after AddComponent, so the cars and lap count are set before the caller
		// can start any coroutine on the returned instance.
		GameObject gameObject = new GameObject("RaceController");
		RaceController raceController = gameObject.AddComponent<RaceController>();
		raceController.Init(localPlayerCar, remotePlayerOrAICar, laps);
		return raceController;
	}

	//---------------------------------------------------------------------------------------------------------------------
	private void Init(CarController localPlayerCar, CarController remotePlayerOrAICar, int laps)
	{
		this.LocalPlayerCar = localPlayerCar;
		this.RemotePlayerOrAICar = remotePlayerOrAICar;
		this.RaceLaps = laps;

		// The race UI gets the same cars and lap count; OnDestroy destroys this UI again.
		UI.Instance.RaceInfo.Init(this.LocalPlayerCar, this.RemotePlayerOrAICar, this.RaceLaps);

		// The profile's best lap time is cached in a static. A stored -1 means no time yet and
		// becomes float.MaxValue, so any real lap time compares smaller.
		RaceController.ProfileBestLapTime = ProfileManager.PlayerProfile.BestLapTime;

		if (ProfileBestLapTime == -1)
		{
			ProfileBestLapTime = float.MaxValue;
		}

		// Camera updates stay limited while the race runs; OnDestroy sets the flag back to true,
		// so the two must stay paired.
		PlodController.AllowAllCamerasUpdate = false;

		// These guards keep each false-start outcome from running twice, because Countdown and
		// Race can both detect the same false start.
		this.FalseStart = false;
		this.RivalFalseStart = false;

		// EarnCash is switched off separately from the four race types. EnableToasterNotifs does
		// not turn it back on; only the first-race win path and the hub path of the return flow
		// re-enable it.
		DisableToasterNotifs();
		Toaster.Instance.DisableNotificationType(eRankObjectiveType.EarnCash);
	}

	/// <summary>
	/// Re-enables exactly the four types that DisableToasterNotifs turns off; keep the two lists
	/// the same.
	/// </summary>
	private void EnableToasterNotifs()
	{
		Toaster.Instance.EnableNotificationType(eRankObjectiveType.Race);
		Toaster.Instance.EnableNotificationType(eRankObjectiveType.RaceWithEdge);
		Toaster.Instance.EnableNotificationType(eRankObjectiveType.Rematch);
		Toaster.Instance.EnableNotificationType(eRankObjectiveType.PlaceBet);
	}

	private void DisableToasterNotifs()
	{
		Toaster.Instance.DisableNotificationType(eRankObjectiveType.Race);
		Toaster.Instance.DisableNotificationType(eRankObjectiveType.RaceWithEdge);
		Toaster.Instance.DisableNotificationType(eRankObjectiveType.Rematch);
		Toaster.Instance.DisableNotificationType(eRankObjectiveType.PlaceBet);
	}

	//---------------------------------------------------------------------------------------------------------------------
	public IEnumerator<YieldInstruction> StartCountdown(float countdown)
	{
		// Either car may be null, so each is checked before its state is set. The returned
		// enumerator is not started here, so the caller must run it as a coroutine.
		if (LocalPlayerCar != null)
		{
			LocalPlayerCar.RaceState = CarController.eRaceState.Countdown;
		}
		if (RemotePlayerOrAICar != null)
		{
			RemotePlayerOrAICar.RaceState = CarController.eRaceState.Countdown;
		}

		return Countdown(countdown);
	}

	//---------------------------------------------------------------------------------------------------------------------
	public void SetToWaitingForRemote()
	{
		// Puts whichever cars exist into WaitingForRemote; a null car is skipped.
		if (LocalPlayerCar != null)
		{
			LocalPlayerCar.RaceState = CarController.eRaceState.WaitingForRemote;
		}
		if (RemotePlayerOrAICar != null)
		{
			RemotePlayerOrAICar.RaceState = CarController.eRaceState.WaitingForRemote;
		}
	}

	//---------------------------------------------------------------------------------------------------------------------
	protected override void OnFirstLoad()
	{
		// Do nothing
	}

	//---------------------------------------------------------------------------------------------------------------------
	protected override void OnReload()
	{
		// Do nothing
	}

	//---------------------------------------------------------------------------------------------------------------------
	private void OnDestroy()
	{
		// Restores the camera flag that Init cleared. UI.Instance is checked first because it may
		// already be gone when this object is destroyed.
		PlodController.AllowAllCamerasUpdate = true;

		if (UI.Instance != null)
		{
			UI.Instance.RaceInfo.Destroy();
		}
	}

	//---------------------------------------------------------------------------------------------------------------------
	public IEnumerator<YieldInstruction> Countdown(float countdown)
	{
		// Analytics 
		AnalyticsManager.OnRaceStart();
		Testdroid.EnableSpeedUp();

		// The UI is shown for the countdown; NetworkRace and both false-start branches in Race
		// hide it again.
		UI.Instance.Enable(true);
		bool finalSecond = false;

		// The traffic-light animator is driven only while it is active; otherwise the countdown
		// still runs, with no visuals.
		if (UI.Instance.TrafficLightsAnimator.isActiveAndEnabled)
		{
			UI.Instance.TrafficLightsAnimator.SetBool("Enabled", true);
		}

		while (countdown > 0)
		{
			// The countdown shrinks by the frame time and is clamped at zero, so the animator
			// never gets a negative value. For example, 0.01 left with a 0.016 frame becomes 0 and
			// the loop ends after that frame's checks.
			countdown -= Time.deltaTime;
			countdown = UnityEngine.Mathf.Max(countdown, 0);

			if (UI.Instance.TrafficLightsAnimator.isActiveAndEnabled)
			{
				UI.Instance.TrafficLightsAnimator.SetFloat("Countdown", countdown);
			}
            
            if (countdown < 1f && !finalSecond)
			{
				finalSecond = true;
			}

            // This check runs every frame: a local car in eRaceState.Fault, or the debug
            // false-start setting, ends the countdown early and starts the false-start flow
            // instead of letting the countdown reach zero.
            if (LocalPlayerCar.RaceState == CarController.eRaceState.Fault
                || ParticipantDebugSettings.FalseStart())
			{
				StartCoroutine(FalseStartedCoroutine());
				yield break;
			}

			// In slam events the player's car is handed to AI control and marked as
			// opponent-launched on every countdown frame, unless a debug setting keeps it on the
			// start line.
			if (RaceEventManager.CurrentRaceEvent != null && RaceEventManager.CurrentRaceEventBase.IsSlam &&
			    !ParticipantDebugSettings.StayOnStartLine())
			{
				GameObject playerCar = CarLoader.GetCar(CarLoader.eSlot.Player);
				if (playerCar != null)
				{
					CarController controller = playerCar.GetComponent<CarController>();
					if (controller != null)
					{
						controller.SetHumanPlayer(false);
						controller.Networking.SetOpponentLaunched(true);
					}
				}
			}

			// Yields once per frame so the countdown follows Time.deltaTime.
			yield return null;
		}

		yield break;
	}

	//---------------------------------------------------------------------------------------------------------------------
	public IEnumerator<YieldInstruction> Race()
	{
		// Times of -1 mean no result until an outcome coroutine writes real values; the forfeit
		// and rival-false-start outcomes keep -1.
		RaceInfo.PlayerRaceTime = -1;
		RaceInfo.OpponentRaceTime = -1;
		RaceEventManager.RacesThisSession++;

		if(ProfileManager.PlayerProfile.IsOnboardingFlagSet(eOnboardingFlag.PlayedFirstRace))
		{
			UI.Instance.RaceInfo.Show(true);
		}

		// A local car already in Fault ends the race here. UI is hidden, the false-start flow
		// starts (it returns at once if Countdown already ran it), analytics gets distance 0, and
		// NetworkRace is never reached.
		if (this.LocalPlayerCar != null)
		{
			if (this.LocalPlayerCar.RaceState != CarController.eRaceState.Fault)
			{
				LocalPlayerCar.RaceState = CarController.eRaceState.WaitForLaunch;
			}
			else
			{
				UI.Instance.Enable(false);

				StartCoroutine(FalseStartedCoroutine());

				AnalyticsManager.OnRaceComplete(this.RemotePlayerOrAICar, 0);
				yield break;
			}
		}

		// A rival in Fault counts as a win for the local player. RivalFalseStart makes sure the
		// win screen starts only once, while analytics is still reported on each such call.
		if (RemotePlayerOrAICar != null)
		{
			if (RemotePlayerOrAICar.RaceState != CarController.eRaceState.Fault)
			{
				RemotePlayerOrAICar.RaceState = CarController.eRaceState.WaitForLaunch;
			}
			else
			{
				if (RivalFalseStart == false)
				{
					UI.Instance.Enable(false);

					// Bots are told about their own false start through NetworkManager so the
					// network result matches.
					if (NetworkManager.IsOpponentBot())
					{
						NetworkManager.BotFalseStarted();
					}

					RivalFalseStart = true;
					StartCoroutine(YouWinCoroutine(-1, -1, -1, -1, true));
				}

				AnalyticsManager.OnRaceComplete(this.RemotePlayerOrAICar, 0);
				yield break;
			}
		}

		// These checks only log; the race goes on whatever they find.
		if( this.LocalPlayerCar == null )
		{
			Debug.LogWarning(Topic.RaceLogic, "LocalPlayerCar is null");
		}
		else if(this.LocalPlayerCar.IsLocalPlayer == false)
		{
			Debug.LogWarning(Topic.RaceLogic, "LocalPlayerCar is NOT local player?! Eh? (Ok if we are using Instant Chauffeur)");
		}

		if (RemotePlayerOrAICar != null && RemotePlayerOrAICar.IsLocalPlayer)
		{
			Debug.LogError(Topic.RaceLogic, "RemotePlayerOrAICar is local player?! Eh!");
		}
		// The FPS interval is reset just before the racing loop, whose end calls
		// DeviceQuality.CaptureAverageRaceFPS.
		SingletonBehaviour<FPSLogger>.Instance.ResetInterval();
		// Race finishes only when NetworkRace has chosen an outcome; the outcome coroutine it
		// starts keeps running on its own.
		yield return StartCoroutine(NetworkRace());
	}
	
	//---------------------------------------------------------------------------------------------------------------------
	private IEnumerator<YieldInstruction> FalseStartedCoroutine()
	{
		// Guard so the flow runs at most once per controller, since Countdown and Race can both
		// start it.
		if (FalseStart == true)
		{	
			yield break;
		}	

		FalseStart = true;

		RaceInfo.RaceResultState = eRaceResultState.LostFalseStart;
        
		// The network is told only while the Nrt connection is up; the local result is set either
		// way.
		if (NetworkManager.IsNrtConnected())
		{
			NetworkManager.LocalPlayerFalseStarted();
		}
        
		// A positive streak counts wins and a negative one counts losses. A loss turns any streak
		// of zero or more into -1 and deepens a losing one, so 3 becomes -1 and -2 becomes -3.
		if (RaceInfo.CurrentStreak >= 0)
		{
			RaceInfo.CurrentStreak = -1;
		}
		else
		{
			RaceInfo.CurrentStreak--;
		}
		                		
		// This path ends the race, so the race notifications come back on here.
		SetFlagsAfterRace(false);
		EnableToasterNotifs();

		List<ResultsScreenBlock> blockList = new List<ResultsScreenBlock>();
        
		// The results screen holds one false-start block; Init(true) marks the local player's own
		// false start, and YouWinCoroutine passes false for the rival's.
		ResultsScreenFalseStartBlock falseStartBlock = ResultsScreen.LoadBlock(ResultsScreen.eResultsScreenBlock.FalseStartBlock) as ResultsScreenFalseStartBlock;
		falseStartBlock.Init(true);
		blockList.Add(falseStartBlock);

		ResultsScreen resultsScreen = ScreenManager.NewScreen<ResultsScreen>(false);
		resultsScreen.Setup(blockList, false);
		
		// The lose sting and the trip back wait until the results animation ends.
		yield return StartCoroutine(resultsScreen.StartAnimation());
		
		AudioManager.StartLoseSting();
		
		// In the tutorial opponent race this coroutine does not start the return to the frontend.
		if(!OnboardingLogic.IsTutorialOpponentRace())
		{				
			// Started on CoroutineHelper rather than on this component, so the return flow is not
			// tied to this object, which the scene loads that follow may destroy.
			CoroutineHelper.StartCoroutine(WaitForOpponentThenReturnToFrontend());
		}
	}
    
	//---------------------------------------------------------------------------------------------------------------------
	private IEnumerator<YieldInstruction> PlayerForfeit(float playerAverageCornerScore, float remoteAverageCornerScore)
	{
		// A forfeit keeps both times at -1 but records the corner averages passed in from
		// NetworkRace.
		RaceInfo.PlayerRaceTime = -1;
		RaceInfo.OpponentRaceTime = -1;
		RaceInfo.PlayerCornerAverage = playerAverageCornerScore;
		RaceInfo.OpponentCornerAverage = remoteAverageCornerScore;

		RaceInfo.RaceResultState = eRaceResultState.LostForfeit;

		// Same loss streak rule as a false start: zero or above becomes -1, otherwise one more
		// loss.
		if (RaceInfo.CurrentStreak >= 0)
		{
			RaceInfo.CurrentStreak = -1;
		}
		else
		{
			RaceInfo.CurrentStreak--;
		}
        
		SetFlagsAfterRace(false);
		
	    // Event goals get -1 for both times, because no race time counts for a forfeit.
	    EventGoalProgressTracker.RaceFinished(RaceEventManager.CurrentRaceEventBase.EventName, RaceInfo.CurrentTrackData.TrackName, this.LocalPlayerCar,  RaceInfo.PlayerRaceTime, RaceInfo.OpponentRaceTime);
        
		List<ResultsScreenBlock> blockList = new List<ResultsScreenBlock>();
        
		ResultsScreenFalseStartBlock falseStartBlock = ResultsScreen.LoadBlock(ResultsScreen.eResultsScreenBlock.FalseStartBlock) as ResultsScreenFalseStartBlock;
		// Reuses the false-start block with its paused-player variant instead of a separate block
		// type.
		falseStartBlock.InitLosePlayerPaused();
		blockList.Add(falseStartBlock);

		ResultsScreen resultsScreen = ScreenManager.NewScreen<ResultsScreen>(false);
		resultsScreen.Setup(blockList, false);
		
		yield return StartCoroutine(resultsScreen.StartAnimation());

		// Unlike the false-start flow, a forfeit always returns to the frontend, tutorial or not.
		CoroutineHelper.StartCoroutine(WaitForOpponentThenReturnToFrontend());
	}

	//---------------------------------------------------------------------------------------------------------------------
	private void SetFlagsAfterRace(bool won)
	{		
		// The won argument is not read. PlayedARace is set only once ChosenCar is set, whether the
		// race was won or lost.
		PlayerProfile profile = ProfileManager.PlayerProfile;
		
		if (profile.IsOnboardingFlagSet(eOnboardingFlag.ChosenCar))
		{
			profile.SetOnboardingFlag(eOnboardingFlag.PlayedARace);
		}
	}
	
	//---------------------------------------------------------------------------------------------------------------------
	private int GetNumberOfDriftZones()
	{
		// Walks the chain car, spline data, drift zones, zone array, and logs the first missing
		// link. It returns 0 whenever any link is null.
		int numberOfDriftZones = 0;
		
		if(LocalPlayerCar != null)
		{
			if(LocalPlayerCar.SplineData != null)
			{
				if(LocalPlayerCar.SplineData.DriftZones != null)
				{
					if(LocalPlayerCar.SplineData.DriftZones.Zones != null)
					{
						numberOfDriftZones = LocalPlayerCar.SplineData.DriftZones.Zones.Length;
					}
					else
					{
						Debug.LogError(Topic.RaceLogic, "LocalPlayerCar.SplineData.DriftZones.Zones is null");
					}
				}
				else
				{
					Debug.LogError(Topic.RaceLogic, "LocalPlayerCar.SplineData.DriftZones is null");
				}
			}
			else
			{
				Debug.LogError(Topic.RaceLogic, "LocalPlayerCar.SplineData is null");
			}
		}
		else
		{
			Debug.LogError(Topic.RaceLogic, "LocalPlayerCar is null");
		}
		
		return numberOfDriftZones;
	}
	
	//---------------------------------------------------------------------------------------------------------------------
	private float FallbackForOpponentAverageCornerScore(float opponentAvgCornerScore)
	{
		// Only a score of -1 or less is replaced. It is rebuilt from the opponent car's total as
		// total / (zones × laps), so 240 over 4 zones and 3 laps gives 20. If any link in the
		// chain is null, the reported value comes back unchanged.
		if(opponentAvgCornerScore <= -1.0f)
		{
			if(RemotePlayerOrAICar != null)
			{
				if(RemotePlayerOrAICar.SplineData != null)
				{
					if(RemotePlayerOrAICar.SplineData.DriftZones != null)
					{
						if(RemotePlayerOrAICar.SplineData.DriftZones.Zones != null)
						{
							opponentAvgCornerScore = (RemotePlayerOrAICar.TotalCornerScore / (RemotePlayerOrAICar.SplineData.DriftZones.Zones.Length * RaceLaps));
						}
						else
						{
							Debug.LogError(Topic.RaceLogic, "RemotePlayerOrAICar.SplineData.DriftZones.Zones is null");
						}
					}
					else
					{
						Debug.LogError(Topic.RaceLogic, "RemotePlayerOrAICar.SplineData.DriftZones is null");
					}
				}
				else
				{
					Debug.LogError(Topic.RaceLogic, "RemotePlayerOrAICar.SplineData is null");
				}
			}
			else
			{
				Debug.LogError(Topic.RaceLogic, "RemotePlayerOrAICar is null");
			}
		}
		
		return opponentAvgCornerScore;
	}

	//---------------------------------------------------------------------------------------------------------------------
	private IEnumerator<YieldInstruction> NetworkRace()
	{
		// The drift zone count is read once before the loop because the local average needs it at
		// the finish line.
		eRaceResultState result = NetworkManager.GetRaceResult();
		int numberOfDriftZones = GetNumberOfDriftZones();
		float ourTime = 0;
		float ourAvgCornerScore = 0;
		bool finishedLocally = false;

		// The loop ends when the local car finishes or the network already reports a final
		// outcome: a false start either way, a void race or a forfeit.
		while (!finishedLocally && result != eRaceResultState.LostFalseStart && result != eRaceResultState.WonOpponentFalseStart && result != eRaceResultState.RaceVoid && result != eRaceResultState.LostForfeit)
		{
			// This is only a running frame total; the time returned by GetRaceResult after the
			// wait replaces it.
			ourTime += Time.deltaTime;

			result = NetworkManager.GetRaceResult();
			// The finish is reached when the lap count hits RaceLaps. finishedLocally also ends
			// the loop, so the finish is reported once.
			if (LocalPlayerCar != null && LocalPlayerCar.LapCount >= RaceLaps && !finishedLocally)
			{
				finishedLocally = true;
				AudioManager.PlaySfx(SFX.Car.Finishline);

				// The average is computed only when the total is positive, otherwise it stays 0.
				// For example, 180 over 3 zones and 2 laps gives 30.
				if (LocalPlayerCar.TotalCornerScore > 0)
				{
					ourAvgCornerScore = LocalPlayerCar.TotalCornerScore / (numberOfDriftZones * RaceLaps);
				}

				NetworkManager.LocalPlayerFinishedRace(LocalPlayerCar.CumulativeLapTime, ourAvgCornerScore, this.LocalPlayerCar);
			}

			yield return null;
		}
		
		DeviceQuality.CaptureAverageRaceFPS();

		// The gap between the cars is rounded to one decimal place and is used only for the
		// analytics call after the outcome starts.
		float visualDistanceDelta = (float)System.Math.Round(LocalPlayerCar.CalculateDistanceTo(RemotePlayerOrAICar), 1);

		EnableToasterNotifs();

		UI.Instance.Enable(false);

		// The result is read again after the loop, because the opponent may have answered on the
		// last frame.
		SynchScreen = null;
		result = NetworkManager.GetRaceResult();

		// Wait for other player for UI reason
		if( (result == eRaceResultState.WaitingForOpponentResponse) || (result == eRaceResultState.None) )
		{
			// While the opponent's answer is pending, a synchronising screen is shown and polled
			// for up to 12.1 seconds after its animation. If the answer comes in under half a
			// second of polling, the rest of that half second is waited out; for example, 0.2 s
			// adds 0.3 s.
			SynchScreen = ScreenManager.NewScreen<SynchronisingScreen>(false);

			yield return StartCoroutine(SynchScreen.WaitForAnimationToFinish());

			float timer = 0;
			const float TOTAL_WAIT_TIME = 12.1f;
			while (timer < TOTAL_WAIT_TIME && ((result == eRaceResultState.WaitingForOpponentResponse) || (result == eRaceResultState.None)) )
			{
				result = NetworkManager.GetRaceResult();
				
				timer += Time.deltaTime;
				yield return null;
			}
			if (timer < 0.5f)
			{
				yield return new WaitForSeconds(0.5f - timer);
			}

			// The synchronising screen is removed here only in the tutorial opponent race;
			// otherwise it is left in place when the outcome starts.
			if(OnboardingLogic.IsTutorialOpponentRace())
			{
                ScreenManager.RemoveScreen(SynchScreen, true);
			}
		}

		float opponentTime;
		float opponentAvgCornerScore;
		// The final read replaces ourTime with the network's value and also gives the opponent's
		// time and average.
		result = NetworkManager.GetRaceResult(out ourTime, out opponentTime, out opponentAvgCornerScore);
		opponentAvgCornerScore = FallbackForOpponentAverageCornerScore(opponentAvgCornerScore);
		RaceInfo.RaceResultState = result;

		// WaitingForOpponentResponse counts as a win. A timeout that still reads None or
		// WaitingForServerResponse counts as a loss, as does LostFalseStart, which here goes to
		// the rival-wins screen and not the false-start flow.
		switch (result)
		{
			case eRaceResultState.LostForfeit:
			{
				StartCoroutine(PlayerForfeit(ourAvgCornerScore, opponentAvgCornerScore));
				break;
			}
			// We are using a timeout when synhronising lobby. Otherwise you can result in no Race End, so we 
			// will let user timeout here.
			case eRaceResultState.None:
			case eRaceResultState.WaitingForServerResponse:
			case eRaceResultState.Lost:
			case eRaceResultState.LostFalseStart:
			case eRaceResultState.RaceVoid:
			{
				StartCoroutine(RivalWinsCoroutine(ourTime, opponentTime, ourAvgCornerScore, opponentAvgCornerScore));
				break;
			}
			case eRaceResultState.WaitingForOpponentResponse:
			case eRaceResultState.Won:
			case eRaceResultState.WonOpponentFalseStart:
			{
				StartCoroutine(YouWinCoroutine(ourTime, opponentTime, ourAvgCornerScore, opponentAvgCornerScore,
					result == eRaceResultState.WonOpponentFalseStart));
				break;
			}
			default:
			{
				StartCoroutine(RivalWinsCoroutine(ourTime, opponentTime, ourAvgCornerScore, opponentAvgCornerScore));
				break;
			}
		}
        
		// Analytics runs as soon as the outcome coroutine starts, not when its screens end.
		AnalyticsManager.OnRaceComplete(this.RemotePlayerOrAICar, visualDistanceDelta);
		
		if (NetworkManager.IsOpponentBot())
		{
			float predictedTotal = RaceInfo.AiPredictedTime;
			bool dnf = false;

			// A zero or negative opponent time counts as a DNF and is replaced by the prediction.
			// The error is then 0, so the dither per lap keeps its value apart from the ±0.5
			// clamp.
			if (opponentTime <= 0)
			{
				dnf = true;
				opponentTime = predictedTotal;
			}

			float error = predictedTotal - opponentTime;

			if (dnf)
			{
				Debug.LogWarning(Topic.AITiming, StringExtensions.LogRichText("Opponent DNF: should not update the AI time adjustment", Color.cyan));
			}
			else
			{	
				// The dither-inclusive figures are only logged; the adjustment below uses the
				// plain error.
				float predictedTotalIncludingDither = predictedTotal + (RaceInfo.AiDitherTimePerLap * RaceInfo.PlayerPredictedCurrentPerfectTimes.NumLaps);
				float errorIncludingDither = predictedTotalIncludingDither - opponentTime;
                
				Debug.LogWarning(Topic.AITiming, StringExtensions.LogRichText("Desired time (inc dither): {0:F4}   Actual Time: {1:F4}   Difference: {2:F4}   Laps: {3}   AiAdvantageInSecondsPerLap: {4}", Color.cyan), 
				                 predictedTotalIncludingDither, opponentTime, errorIncludingDither, RaceInfo.PlayerPredictedCurrentPerfectTimes.NumLaps, RaceInfo.AiAdvantageInSecondsPerLap);
				Debug.LogWarning(Topic.AITiming, StringExtensions.LogRichText("Desired time (target): {0:F4}   Actual Time: {1:F4}   Difference: {2:F4}   Laps: {3}   AiAdvantageInSecondsPerLap: {4}", Color.cyan), 
				                 predictedTotal, opponentTime, error, RaceInfo.PlayerPredictedCurrentPerfectTimes.NumLaps, RaceInfo.AiAdvantageInSecondsPerLap);

				Debug.LogWarning(Topic.AITiming, StringExtensions.LogRichText("Response time: {0:F4}, AIDriftAngleErrorMultiplier: {1:F4}", Color.cyan), RemotePlayerOrAICar.AIStartResponseTime, RemotePlayerOrAICar.Upgrades.AIDriftAngleErrorMultiplier);

				// The exact expected time is logged in red when it differs from the actual time
				// and in green when it matches; this is only diagnostic output.
				if (RaceInfo.Ai_DEBUG_ONLY_ExactExpectedTime > 0)
				{
					Color color = (RaceInfo.Ai_DEBUG_ONLY_ExactExpectedTime != opponentTime) ? new Color(1, 0, 0) : new Color(0, 1, 0);
					Debug.LogWarning(Topic.AITiming, StringExtensions.LogRichText("Predicted time: {0:F4}   Actual Time: {1:F4}   Difference: {2:F4}   Laps: {3}", color), RaceInfo.Ai_DEBUG_ONLY_ExactExpectedTime, opponentTime, (RaceInfo.Ai_DEBUG_ONLY_ExactExpectedTime - opponentTime), RaceInfo.PlayerPredictedCurrentPerfectTimes.NumLaps);
				}

				if (RaceInfo.AIStartResponseTime != RemotePlayerOrAICar.AIStartResponseTime)
				{
					Debug.LogError(Topic.AITiming, StringExtensions.LogRichText("RaceInfo.AIStartResponseTime: {0:F4} does not match RemotePlayerOrAICar.AIStartResponseTime: {1:F4} wtf?!",
																							Color.red),
																							RaceInfo.AIStartResponseTime, RemotePlayerOrAICar.AIStartResponseTime);
				}
			}

			int	numLaps = RaceInfo.PlayerPredictedCurrentPerfectTimes.NumLaps;

			// The per-lap error is clamped to ±0.25 and added to the dither, which is clamped to
			// ±0.5. For example, 92.0 predicted against 90.8 actual over 3 laps gives 0.4, clamped
			// to 0.25, and a dither of 0.4 becomes 0.5 instead of 0.65.
			float   unclampedErrorPerLap = error / numLaps;
			float   clampedErrorPerLap = Mathf.Clamp( unclampedErrorPerLap, -0.25f, 0.25f );

            float   oldAiDitherTime = RaceInfo.AiDitherTimePerLap;
		    float   unclampedDitherTime = RaceInfo.AiDitherTimePerLap + clampedErrorPerLap;
			RaceInfo.AiDitherTimePerLap = Mathf.Clamp( unclampedDitherTime, -0.5f, 0.5f );
            
			// Analytics gets both the clamped and unclamped values so the clamping can be seen.
			AnalyticsManager.OnUpdateAIDitherTimePerLap( oldAiDitherTime, RaceInfo.AiDitherTimePerLap, unclampedErrorPerLap, unclampedDitherTime );
            
			Debug.LogWarning(Topic.AITiming, StringExtensions.LogRichText("AI additional time adjust (per lap): {0:F4} → {1:F4}", Color.cyan), oldAiDitherTime, RaceInfo.AiDitherTimePerLap);
		}

		AnalyticsManager.DoUserUpdate();
	}
    
	//---------------------------------------------------------------------------------------------------------------------
	private IEnumerator<YieldInstruction> RivalWinsCoroutine(float playerCarRaceTime, float remoteCarRaceTime,
		float playerAverageCornerScore, float remoteAverageCornerScore)
	{
		// The results go into the RaceInfo statics, which the result blocks and later screens
		// read.
		RaceInfo.PlayerRaceTime = playerCarRaceTime;
		RaceInfo.PlayerCornerAverage = playerAverageCornerScore;
		RaceInfo.OpponentRaceTime = remoteCarRaceTime;
		RaceInfo.OpponentCornerAverage = remoteAverageCornerScore;

		// Loss streak rule: zero or above becomes -1, otherwise one more loss.
		if (RaceInfo.CurrentStreak >= 0)
		{
			RaceInfo.CurrentStreak = -1;
		}
		else
		{
			RaceInfo.CurrentStreak--;
		}
		
		// The best lap time is saved on a loss too; only a win against a false-starting rival
		// skips it.
		SaveBestLapTime();
		SetFlagsAfterRace(false);
	    
	    EventGoalProgressTracker.RaceFinished(RaceEventManager.CurrentRaceEventBase.EventName, RaceInfo.CurrentTrackData.TrackName, LocalPlayerCar, playerCarRaceTime, remoteCarRaceTime);

		int raceBonus = RaceBonusManager.GetBonusByWager(RaceInfo.CurrentBet, 0, 0);
		
		ResultsScreen resultsScreen;
		
		//If this was the Tutorial show the winnings results screen
		if (OnboardingLogic.IsTutorialOpponentRace() || RaceEventManager.CurrentLadderRaceEvent != null)
		{
			List<ResultsScreenBlock> blockList = new List<ResultsScreenBlock>();
			
			ResultsScreenResultBlock resultBlock = ResultsScreen.LoadBlock(ResultsScreen.eResultsScreenBlock.ResultBlock) as ResultsScreenResultBlock;
			resultBlock.Init(false);
			blockList.Add(resultBlock);
			
			ResultsScreenTimeBlock timeBlock = ResultsScreen.LoadBlock(ResultsScreen.eResultsScreenBlock.TimeBlock) as ResultsScreenTimeBlock;
			timeBlock.Init(false, playerCarRaceTime, remoteCarRaceTime);
			blockList.Add(timeBlock);

			resultsScreen = ScreenManager.NewScreen<ResultsScreen>(false);
			resultsScreen.Setup(blockList, false);

			yield return StartCoroutine(resultsScreen.StartAnimation());

			// The tutorial opponent race shows its results screen but does not start the return
			// here.
			if(!OnboardingLogic.IsTutorialOpponentRace())
			{
				CoroutineHelper.StartCoroutine(WaitForOpponentThenReturnToFrontend());
			}
		}
		else
		{
			CoroutineHelper.StartCoroutine(WaitForOpponentThenReturnToFrontend());

		}
		
		// Outside the tutorial and ladder paths the sting plays at once, while the return flow is
		// already fading out.
		AudioManager.StartLoseSting();
	}	

	//---------------------------------------------------------------------------------------------------------------------
	private IEnumerator<YieldInstruction> YouWinCoroutine(float playerCarRaceTime, float remoteCarRaceTime,
		float playerAverageCornerScore, float remoteAverageCornerScore, bool dueToRivalFalseStart)
	{
		RaceInfo.PlayerRaceTime = playerCarRaceTime;
		RaceInfo.PlayerCornerAverage = playerAverageCornerScore;
		RaceInfo.OpponentRaceTime = remoteCarRaceTime;
		RaceInfo.OpponentCornerAverage = remoteAverageCornerScore;

		// Only bot races overwrite the result state here; for real opponents it keeps what
		// NetworkRace stored.
		if (NetworkManager.IsOpponentBot())
		{
			RaceInfo.RaceResultState = (dueToRivalFalseStart ? eRaceResultState.WonOpponentFalseStart : eRaceResultState.Won);
		}

		AudioManager.StartWinSting();
		
		// A win turns any streak of zero or below into 1 and extends a winning one, so -3 becomes
		// 1 and 2 becomes 3.
		if (RaceInfo.CurrentStreak <= 0)
		{
			RaceInfo.CurrentStreak = 1;
		}
		else
		{
			RaceInfo.CurrentStreak++;
		}
	    
	    // A win against a rival's false start has no real race time, so the best lap time is not
	    // saved.
	    if(!dueToRivalFalseStart)
	    {
			SaveBestLapTime();
		}
	    
		PlayerProfile profile = ProfileManager.PlayerProfile;
        
		// This runs before the PlayedARace check below, so that check reads the flag after this
		// update.
		SetFlagsAfterRace(true);
	    
	    EventGoalProgressTracker.RaceFinished(RaceEventManager.CurrentRaceEventBase.EventName, RaceInfo.CurrentTrackData.TrackName, LocalPlayerCar, playerCarRaceTime, remoteCarRaceTime);
	    
		long winnings = RaceInfo.CurrentBet * 2;
		
		ResultsScreen resultsScreen;
		
		// Ladder wins show result, time and winnings blocks. The prize comes from the ladder race
		// at index RacesComplete - 1, clamped at 0: 2 complete gives index 1, and 0 complete gives
		// index 0.
		if (RaceEventManager.CurrentLadderRaceEvent != null)
		{
			//Identify which race we have won in current Event Series
			LadderRaceEvent currentLadder = RaceEventManager.CurrentLadderRaceEvent;

			List<ResultsScreenBlock> blockList = new List<ResultsScreenBlock>();
			
			ResultsScreenResultBlock resultBlock = ResultsScreen.LoadBlock(ResultsScreen.eResultsScreenBlock.ResultBlock) as ResultsScreenResultBlock;
			resultBlock.Init(true);
			blockList.Add(resultBlock);
			
			ResultsScreenTimeBlock timeBlock = ResultsScreen.LoadBlock(ResultsScreen.eResultsScreenBlock.TimeBlock) as ResultsScreenTimeBlock;
			timeBlock.Init(true, playerCarRaceTime, remoteCarRaceTime);
			blockList.Add(timeBlock);

			ResultsScreenWinningsBlock winningsBlock = ResultsScreen.LoadBlock(ResultsScreen.eResultsScreenBlock.WinningsBlock) as ResultsScreenWinningsBlock;
			winningsBlock.Init(currentLadder.Ladder.LadderRaces[Mathf.Max(0, currentLadder.RacesComplete - 1)].PrizeGold, true);
			blockList.Add(winningsBlock);

			resultsScreen = ScreenManager.NewScreen<ResultsScreen>(false);
			resultsScreen.Setup(blockList, true);

			yield return StartCoroutine(resultsScreen.StartAnimation());
			
			CoroutineHelper.StartCoroutine(WaitForOpponentThenReturnToFrontend());
		}
		else if (profile.IsOnboardingFlagSet(eOnboardingFlag.PlayedARace) == false)
		{
			List<ResultsScreenBlock> blockList = new List<ResultsScreenBlock>();
			if (dueToRivalFalseStart)
			{
				ResultsScreenFalseStartBlock FalseStartBlock = ResultsScreen.LoadBlock(ResultsScreen.eResultsScreenBlock.FalseStartBlock) as ResultsScreenFalseStartBlock;
				FalseStartBlock.Init(false);
				blockList.Add(FalseStartBlock);

				ResultsScreenResultBlock ResultBlock = ResultsScreen.LoadBlock(ResultsScreen.eResultsScreenBlock.ResultBlock) as ResultsScreenResultBlock;
				ResultBlock.Init(true);
				blockList.Add(ResultBlock);
			}
			else
			{
				ResultsScreenResultBlock ResultBlock = ResultsScreen.LoadBlock(ResultsScreen.eResultsScreenBlock.ResultBlock) as ResultsScreenResultBlock;
				ResultBlock.Init(true);
				blockList.Add(ResultBlock);
			
				ResultsScreenTimeBlock TimeBlock = ResultsScreen.LoadBlock(ResultsScreen.eResultsScreenBlock.TimeBlock) as ResultsScreenTimeBlock;
				TimeBlock.Init(true, playerCarRaceTime, remoteCarRaceTime);
				blockList.Add(TimeBlock);
			}

			resultsScreen = ScreenManager.NewScreen<ResultsScreen>(false);
			resultsScreen.Setup(blockList, true);

			yield return StartCoroutine(resultsScreen.StartAnimation());

            // EarnCash notifications, switched off in Init, come back here once the results have
            // been shown.
            Toaster.Instance.EnableNotificationType(eRankObjectiveType.EarnCash);
			if(!OnboardingLogic.IsTutorialOpponentRace())
			{
				CoroutineHelper.StartCoroutine(WaitForOpponentThenReturnToFrontend());
			}
		}
		else
		{
			// Other wins show a results screen only for a rival false start; otherwise they go
			// straight to the return flow.
			if (dueToRivalFalseStart)
			{
				List<ResultsScreenBlock> blockList = new List<ResultsScreenBlock>();
				ResultsScreenFalseStartBlock FalseStartBlock = ResultsScreen.LoadBlock(ResultsScreen.eResultsScreenBlock.FalseStartBlock) as ResultsScreenFalseStartBlock;
				FalseStartBlock.Init(false);
				blockList.Add(FalseStartBlock);

				resultsScreen = ScreenManager.NewScreen<ResultsScreen>(false);
				resultsScreen.Setup(blockList, true);
				yield return StartCoroutine(resultsScreen.StartAnimation());
			}
			CoroutineHelper.StartCoroutine(WaitForOpponentThenReturnToFrontend());			
		}		
	}
	
	//---------------------------------------------------------------------------------------------------------------------
	private IEnumerator<YieldInstruction> WaitForOpponentThenReturnToFrontend()
	{		
		// Fade to black while we cleanup
		AudioManager.FadeRaceSfx(AudioFadeType.Out);
		// The order matters: first black, then EmptyScene, then all screens but the fade screen
		// are removed, then cleanup, and only then GarageScene. The assert checks that the fade
		// screen is the one kept.
		yield return StartCoroutine(ScreenManager.FadeToBlack());
		yield return CoroutineHelper.StartCoroutine(ApplicationExtension.LoadLevelAsyncTimed("EmptyScene"));

		Debug.Assert(ScreenManager.TopScreen is FadeBlackScreen, "oops!");
		ScreenManager.RemoveAllButTopScreen();
		yield return MemoryCleanupManager.WaitForCleanup("RaceController.WaitForOpponentThenReturnToFrontend()");
		yield return CoroutineHelper.StartCoroutine(ApplicationExtension.LoadLevelAsyncTimed("GarageScene"));

		// Hmm. The car is now destroyed when we initially load the garage scene from the race controller. When the new car is loading
		// we was showing the "no car" text.
		const float TIMEOUT = 5.0f;
		float timer = 0.0f;
		// The player car is awaited in two phases, first until loading starts and then until it
		// ends, each for up to 5 seconds. A timeout only logs and the flow goes on.
		while (CarLoader.GetCarLoading(CarLoader.eSlot.Player) == false && timer < TIMEOUT)
		{
			timer += Time.deltaTime;
			yield return null;
		}
		if (timer >= TIMEOUT)
		{
			Debug.LogError(Topic.RaceLogic, "Timeout waiting for car to start loading in WaitForOpponentThenReturnToFrontend!");
		}
		timer = 0.0f;
		while (CarLoader.GetCarLoading(CarLoader.eSlot.Player) == true && timer < TIMEOUT)
		{
			timer += Time.deltaTime;
			yield return null;
		}
		if (timer >= TIMEOUT)
		{
			Debug.LogError(Topic.RaceLogic, "Timeout waiting for car to finish loading in WaitForOpponentThenReturnToFrontend!");
		}

		// Only a connected real rival is waited for; bots and lost connections skip the wait.
		if (NetworkManager.IsRTConnectedToRival() && NetworkManager.IsOpponentBot() == false)
		{
			yield return CoroutineHelper.StartCoroutine(WaitForOpponentToFinish());
		}

		// Always offer a rematch after a throwdown race (except when a forfeit has happened)
		bool offerRematch = true;
		// Slam events hand off to the slam screen and leave without the fade from black at the
		// end.
		if (RaceEventManager.CurrentRaceEventBase.IsSlam)
		{
			SlamManager.PushSlamScreen();
			yield break;
		}

		// A rematch is offered unless the race was a forfeit or part of a ladder event.
		if (RaceInfo.RaceResultState == eRaceResultState.LostForfeit)
		{
			offerRematch = false;
		}
		if( RaceEventManager.CurrentLadderRaceEvent != null )
		{
			offerRematch = false;
		}

		if( offerRematch )
		{
			// Show the Rematch Screen - which is actually a Betting Screen
			RaceInfo.RematchNumber++;

			BettingScreen bettingScreen = ScreenManager.NewScreen<BettingScreen>(false);
			yield return CoroutineHelper.StartCoroutine(bettingScreen.WaitForSnapshotsToBeGenerated());
		}
		else
		{
			// Show the Hub and leaderboard (if required)
			HubScreen hubScreen = ScreenManager.NewScreen<HubScreen>(false);
			hubScreen.IsReturningAfterRace = true;

			Toaster.Instance.EnableNotificationType(eRankObjectiveType.EarnCash);

			AudioManager.StartMusic();

			// Non-ladder races close the betting series and open the post-betting leaderboard;
			// ladder races reset RaceInfo instead.
			if (RaceEventManager.CurrentLadderRaceEvent == null)
			{
				NetworkBettingSeriesTracker.SeriesFinished(RaceEventManager.CurrentRaceEventBase.EventName);
                
				LeaderboardScreen leaderboardScreen = ScreenManager.NewScreen<LeaderboardScreen>(false);
				leaderboardScreen.ScreenMode = LeaderboardScreen.eMode.PostBetting;

				yield return CoroutineHelper.StartCoroutine(leaderboardScreen.WaitForInitialisation());
			}
			else
			{
				RaceInfo.RaceReset();
			}
		}
		
		// The fade from black comes last, once the new screens are set up.
		yield return CoroutineHelper.StartCoroutine(ScreenManager.FadeFromBlack());
	}

	//---------------------------------------------------------------------------------------------------------------------
	private IEnumerator<YieldInstruction> WaitForOpponentToFinish()
	{
		// Starting values of -1 match the "no time" marker, so a read that fills nothing counts as
		// no local result.
		float localPlayerTime = -1;
		float remotePlayerTime = -1;
		float remoteAvgCornerScore = -1;

		eRaceResultState state = eRaceResultState.Lost;
		bool wait = true;

		float timer = 0;
		// The wait ends on a final state, on a missing local time, on a remote time arriving, on a
		// lost Nrt connection, or after 10 seconds.
		while (wait && timer < 10.0f)
		{
			timer += Time.deltaTime;

			state = NetworkManager.GetRaceResult(out localPlayerTime, out remotePlayerTime, out remoteAvgCornerScore);
			if (state == eRaceResultState.Won || state == eRaceResultState.WonOpponentFalseStart || state == eRaceResultState.Lost || state == eRaceResultState.LostFalseStart || state == eRaceResultState.RaceVoid)
			{
				wait = false;
			}

			if (localPlayerTime == -1)
			{
				wait = false;
			}

			if (remotePlayerTime != -1)
			{
				wait = false;
			}

			if (NetworkManager.IsNrtConnected () == false)
			{
				wait = false;
			}

			// It yields only while still waiting, so once a stop condition holds the coroutine
			// ends in the same frame.
			if (wait)
			{
				yield return null;
			}
			
		}
	}

	//---------------------------------------------------------------------------------------------------------------------
	private void SaveBestLapTime()
	{
		// Writes ProfileBestLapTime to the profile and saves it. If no time existed and nothing
		// changed the static, the value written is float.MaxValue, not -1.
		PlayerProfile profile = ProfileManager.PlayerProfile;
		profile.BestLapTime = ProfileBestLapTime;
		profile.Save();
	}

	//---------------------------------------------------------------------------------------------------------------------
	[DebugPanelManualGUI(null)]
	static void RenderDebugPanel()
	{
		// The checks run in order and show only the first reason that is not ready: player
		// loading, no player, opponent loading, no opponent, no controller.
		if (CarLoader.GetCarLoading(CarLoader.eSlot.Player) == true)
		{
			NotReady("player car loading");
			return;
		}
		GameObject playerCar = CarLoader.GetCar(CarLoader.eSlot.Player);
		if (playerCar == null)
		{
			NotReady("no player car");
			return;
		}

		if (CarLoader.GetCarLoading(CarLoader.eSlot.Opponent) == true)
		{
			NotReady("opponent car loading");
			return;
		}
		GameObject opponentCar = CarLoader.GetCar(CarLoader.eSlot.Opponent);
		if (opponentCar == null)
		{
			NotReady("no opponent car");
			return;
		}

		CarController playerCarController = playerCar.GetComponent<CarController>();
		if (playerCarController == null)
		{
			NotReady("no player car controller");
			return;
		}
		
		using (new GuiHorizontal())
		{
			if (GUILayout.Button("Auto-Race", GUILayout.Width(150))) 
			{
				if (playerCarController != null)
				{
					// autoRace holds the new human-player value. On a human car the click passes
					// false, turns on instant chauffeur and opponent launch, and sets the drift
					// angle error to 0. On an AI car it does the reverse; AI false starts are
					// switched off both times.
					bool autoRace = !playerCarController.GetHumanPlayer ();
					playerCarController.SetHumanPlayer (autoRace);
					playerCarController.SetInstantChauffeur (!autoRace);
					playerCarController.Networking.SetOpponentLaunched (!autoRace);
					playerCarController.AIFalseStartsEnabled = false;

					if (!autoRace)
					{
						float angleError = 0.0f;
						playerCarController.Upgrades.AIDriftAngleErrorMultiplier = angleError;
					}
				}
			}
			// The label shows On when the player car is not the local player, which is the
			// auto-race state.
			GUILayout.Label(string.Format("{0}", playerCarController.IsLocalPlayer ? "Off" : "On"));
		}
	}

	//---------------------------------------------------------------------------------------------------------------------
	static void NotReady(string reason)
	{
		// The reason is shown as a disabled label in the debug panel.
		using (new GuiEnable(false))
		{
			GUILayout.Label("Not ready - {0}!".Args(reason));
		}
	}

	//---------------------------------------------------------------------------------------------------------------------

    private CarController	LocalPlayerCar;
    /// <summary>
    /// May be null; most methods check it first, but the bot timing code in NetworkRace reads it
    /// directly.
    /// </summary>
    private CarController	RemotePlayerOrAICar;
    /// <summary>
    /// The lap count to finish, also the divisor in both corner-score averages.
    /// </summary>
    private int				RaceLaps;
    /// <summary>
    /// Set once by the false-start flow and cleared only in Init; it keeps the local false-start
    /// screens from running twice.
    /// </summary>
    private bool			FalseStart;
    /// <summary>
    /// Set when the rival's false start is first handled in Race, so the win screen starts only
    /// once.
    /// </summary>
    private bool			RivalFalseStart;
    /// <summary>
    /// The synchronising screen shown while NetworkRace waits; it is reset to null for each race
    /// end.
    /// </summary>
    private SynchronisingScreen SynchScreen;

	#region Static Data
    /// <summary>
    /// A public static, so it is shared by every instance and can be changed from outside; Init
    /// loads it and SaveBestLapTime writes it back.
    /// </summary>
    public static float ProfileBestLapTime;
    #endregion
}
