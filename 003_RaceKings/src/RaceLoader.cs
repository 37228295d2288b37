/*
 * Drives race setup and teardown as coroutines: loading the track scene, spawning the player and
 * opponent cars through CarLoader, assigning lanes, and running LapTimer passes that fill the
 * predicted times and AI start response time in RaceInfo. The expected order is track, player car,
 * opponent car, then timing and AI tuning. This order matters because opponent setup writes the
 * lane into the player controller, and the timing coroutines wait for or read controllers built
 * earlier. UnloadRace deletes both cars and clears their references, and a debug panel can force
 * the player's lane.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class RaceLoader
{
	private readonly static Vector3 CarLabelOffset = new Vector3(0f, 1.4f, 0f);

	private readonly static Vector3 CarLabelRotation = Vector3.up * 180f;

	private static CarSplineData.eLane DebugPlayerLane = CarSplineData.eLane.None;
	private static List<CarSplineData.eLane> DebugLanes = new List<CarSplineData.eLane>
	{
		CarSplineData.eLane.None,
		CarSplineData.eLane.Left,
		CarSplineData.eLane.Right,
	};

	public static IEnumerator LoadTrack(string track)
	{
		// The active level of detail scene is loaded first. Onboarding is then added only for
		// players below rank 2, off the FTUE trainyard track, and when no onboarding logic already
		// exists.
		yield return ApplicationExtension.LoadLevelAsyncTimed(Scene.GetActiveLodSceneName(track));

		string sceneName = Scene.GetHighLodSceneName(track);
		bool finishedFTUE = ProfileManager.PlayerProfile.Rank.Rank >= 2;
		if (sceneName != "TrackTrainyardFTUE" && !finishedFTUE && !OnboardingLogic.IsOnBoardingLogicPresent())
		{
			UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Onboarding/OnboardingLogic"));
		}
	}

	public static IEnumerator SetupPlayerCarCoroutine(GameObject trackRoot)
	{
		if (BundleManager.CheckedLatestManifest)
		{
			yield return CoroutineHelper.StartCoroutine(WaitForBundleManifest());
		}

		GameObject localPlayerCar = null;
		bool instantiateCarGlows = true;
		// The car object arrives through the callback, so localPlayerCar is set only once the load
		// coroutine has finished.
		yield return CoroutineHelper.StartCoroutine(
			CarLoader.LoadCoroutine(
				CarLoader.eSlot.Player, RaceInfo.PlayerCarVariantID, instantiateCarGlows,
				obj =>
				{
					localPlayerCar = obj;
				}));
		RaceInfo.PlayerCarController = CarController.Create
			(
				localPlayerCar,
				RaceInfo.PlayerForcedPerformanceParams,
				RaceInfo.PlayerUpgradeStatus,
				trackRoot,
				CarSplineData.eLane.Centre,
				0f,
				true,
				false
			);
		AugmentedHudController.Create(RaceInfo.PlayerCarController);

		// Under automated testing the player car is switched from human control to instant
		// chauffeur, and the opponent is marked launched so the race can start unattended.
		if (Testdroid.Enabled)
		{
			Testdroid.Info("Setting up player car controller to be automated");
			RaceInfo.PlayerCarController.SetHumanPlayer(false);
			RaceInfo.PlayerCarController.SetInstantChauffeur(true);
			RaceInfo.PlayerCarController.Networking.SetOpponentLaunched(true);
			Testdroid.DisableSpeedUp();
		}
	}

	public static IEnumerator SetupOpponentCarCoroutine(GameObject trackRoot)
	{
		// Cleared first so that a race without an opponent variant leaves no controller from a
		// previous race.
		RaceInfo.OpponentCarController = null;
		if (!string.IsNullOrEmpty(RaceInfo.OpponentCarVariantID))
		{
			GameObject opponentCar = null;
			bool instantiateCarGlows = true;
			yield return CoroutineHelper.StartCoroutine(
				CarLoader.LoadCoroutine(
					CarLoader.eSlot.Opponent,
					RaceInfo.OpponentCarVariantID,
					instantiateCarGlows,
					obj =>
					{
						opponentCar = obj;
					}));
			// Against a networked opponent the host takes the left lane and the other side the
			// right, so both clients agree. Against a bot a forced lane wins; otherwise
			// Random.Range(0,2) picks 0 or 1 for Left or Right. A debug lane set in the panel
			// overrides all of these.
			CarSplineData.eLane playerCarLane = CarSplineData.eLane.None;
			if (!NetworkManager.IsOpponentBot())
			{
				playerCarLane = NetworkManager.AreWeHost() ? CarSplineData.eLane.Left : CarSplineData.eLane.Right;
			}
			else if (string.IsNullOrEmpty(RaceInfo.OpponentCarVariantID))
			{
				playerCarLane = CarSplineData.eLane.Centre;
			}
			else if (RaceInfo.ForcePlayerCarLane != CarSplineData.eLane.None)
			{
				playerCarLane = RaceInfo.ForcePlayerCarLane;
			}
			else
			{
				playerCarLane = UnityEngine.Random.Range(0,2) == 0 ? CarSplineData.eLane.Left : CarSplineData.eLane.Right;
			}
			if (DebugPlayerLane != CarSplineData.eLane.None)
			{
				playerCarLane = DebugPlayerLane;
			}
			RaceInfo.PlayerCarController.SplineData.Lane = playerCarLane;
			// The opponent takes the other side: player Left gives opponent Right, and any other
			// player lane, including Right or Centre, gives opponent Left.
			CarSplineData.eLane opponentCarLane = playerCarLane == CarSplineData.eLane.Left ? CarSplineData.eLane.Right : CarSplineData.eLane.Left;
			
			RaceInfo.OpponentCarController = CarController.Create
				(
					opponentCar,
					RaceInfo.OpponentForcedPerformanceParams,
					RaceInfo.OpponentUpgradeStatus,
					trackRoot,
					opponentCarLane,
					RaceInfo.AIStartResponseTime,
					false,
					false);
			// Both the controller and its networking component are flagged so each treats this car
			// as the opponent.
			RaceInfo.OpponentCarController.OpponentCar = true;
			RaceInfo.OpponentCarController.Networking.OpponentCar = true;
			
		}
	}

	public static IEnumerator<YieldInstruction> PerfectTimesCoroutine(GameObject trackRoot, int numLaps, bool useCurrentTimeForSession)
	{
		// Waits one frame at a time, logging an error each frame, until the player controller
		// exists.
		while(RaceInfo.PlayerCarController == null)
		{
			Debug.LogError(Topic.Race, "PerfectTimesCoroutine() RaceInfo.PlayerCarController is null ?!");
			yield return null;
		}


		LapTimer lapTimer = new LapTimer(RaceInfo.PlayerCarController.gameObject, trackRoot);
		LapCalculationResult result = new LapCalculationResult();
		// The first pass times a perfect run with the car's current upgrades.
		yield return CoroutineHelper.StartCoroutine(lapTimer.TimeTheTrackPerfectCoroutine(result, RaceInfo.PlayerCarController.Upgrades.CarUpgradeStatus, numLaps));
		RaceInfo.PlayerPredictedCurrentPerfectTimes.FromLapCalculationResult(result);
		// The current times are reused for the session when the caller asks for it or when the
		// upgrades still equal the session's initial upgrades. Otherwise a second pass reuses the
		// same result object with the initial upgrades.
		if (useCurrentTimeForSession || RaceInfo.PlayerCarController.Upgrades.CarUpgradeStatus.EqualTo(SimpleSingleton<SessionManager>.Instance.InitialSessionCarUpgradeStatus))
		{
			RaceInfo.PlayerPredictedSessionPerfectTimes = RaceInfo.PlayerPredictedCurrentPerfectTimes;
		}
		else
		{
			// If we want timings based upon the initial upgrades, which should be the norm, then calculate that now.
			yield return CoroutineHelper.StartCoroutine(lapTimer.TimeTheTrackPerfectCoroutine(result, SimpleSingleton<SessionManager>.Instance.InitialSessionCarUpgradeStatus, numLaps));
			RaceInfo.PlayerPredictedSessionPerfectTimes.FromLapCalculationResult(result);
		}

		// AI predictions start from the session times; AIEdgeTimeCoroutine later fills them from a
		// pass with the opponent's upgrades.
		RaceInfo.AIPredictedCurrentPerfectTimesWithUpgrades = RaceInfo.PlayerPredictedSessionPerfectTimes;
	}

	public static IEnumerator<YieldInstruction> AIEdgeTimeCoroutine(GameObject trackRoot, int numLaps)
	{
		while (RaceInfo.PlayerCarController == null)
		{
			Debug.LogError(Topic.Race, "Foo() RaceInfo.PlayerCarController is null ?!");
			yield return null;
		}

		LapTimer lapTimer = new LapTimer(RaceInfo.PlayerCarController.gameObject, trackRoot);
		LapCalculationResult result = new LapCalculationResult();
		// Times the opponent's upgrade status using the player car's object on this track, and
		// stores the result as the AI's predicted perfect times.
		yield return CoroutineHelper.StartCoroutine(
			lapTimer.TimeTheTrackPerfectCoroutine(result, RaceInfo.OpponentUpgradeStatus, numLaps));
		RaceInfo.AIPredictedCurrentPerfectTimesWithUpgrades.FromLapCalculationResult(result);

		float skill = SimpleSingleton<SessionManager>.Instance.TrackAndClassSkill;
	}

	public static IEnumerator TuneAITimeCoroutine(GameObject trackRoot, float skill, float aiAdvantageInSecondsPerLap)
	{
		// Captured before the tuning pass, so the bot is tuned against whatever the perfect time
		// coroutines last stored.
		PredictedTimes predictedPerfectTimes = RaceInfo.AIPredictedCurrentPerfectTimesWithUpgrades;
		if (RaceInfo.OpponentCarController != null)
		{
			LapTimer lapTimer = new LapTimer(RaceInfo.OpponentCarController.gameObject, trackRoot);
			AITuningResult aiStartResponseTime = new AITuningResult();
			yield return CoroutineHelper.StartCoroutine(
				lapTimer.TuneAITimeForBotOpponentCoroutine(
					aiStartResponseTime,
					RaceInfo.OpponentCarController.Upgrades.CarUpgradeStatus,
					skill,
					aiAdvantageInSecondsPerLap,
					predictedPerfectTimes));
			// The tuning result is converted to the float start response time when stored.
			RaceInfo.AIStartResponseTime = aiStartResponseTime;
			// Checked again because the opponent controller can be cleared, for example by
			// UnloadRace, while the tuning coroutine was running.
			if (RaceInfo.OpponentCarController != null)
				RaceInfo.OpponentCarController.SetAIStartResponseTime(RaceInfo.AIStartResponseTime);
		}
		else
		{
			Debug.LogError(Topic.Race, "RemotePlayerOrAICarController is null. Eh? Where's the opponent?");
			if (RaceInfo.PlayerCarController == null)
			{
				Debug.LogError(Topic.Race, "LocalPlayerCarController is null. Eh? Where's the player?");
			}
		}
	}

	public static IEnumerator TuneAITimeForSetTimeCoroutine(GameObject trackRoot, PredictedTimes predictedTimes, bool randomStartResponseTime)
	{
		if (RaceInfo.OpponentCarController != null)
		{
			LapTimer lapTimer = new LapTimer(RaceInfo.OpponentCarController.gameObject, trackRoot);
			AITuningResult aiStartResponseTime = new AITuningResult();
			yield return CoroutineHelper.StartCoroutine(
				lapTimer.TuneAITimeForSetTimeCoroutine(
					aiStartResponseTime,
					RaceInfo.OpponentCarController.Upgrades.CarUpgradeStatus,
					predictedTimes,
					randomStartResponseTime));
			// Same flow as TuneAITimeCoroutine, but tuned against fixed predicted times from the
			// caller instead of skill and advantage.
			RaceInfo.AIStartResponseTime = aiStartResponseTime;
			RaceInfo.OpponentCarController.SetAIStartResponseTime(RaceInfo.AIStartResponseTime);
		}
		else
		{
			Debug.LogError(Topic.Race, "RaceInfo.OpponentCarController is null. Eh? Where's the opponent?");
			if (RaceInfo.PlayerCarController == null)
			{
				Debug.LogError(Topic.Race, "RaceInfo.PlayerCarController is null. Eh? Where's the player?");
			}
		}
	}

	static IEnumerator WaitForBundleManifest()
	{
		// A do-while, so at least one frame is yielded even if the manifest was already checked.
		do
		{
			yield return null;
		}while (!BundleManager.CheckedLatestManifest);
	}

	static CarLabel AddCarLabel(GameObject car, int number)
	{
		// Label 0 is shifted 0.6 to the right and any other number 0.6 to the left, giving (0.6,
		// 1.4, 0) or (-0.6, 1.4, 0); the label starts hidden.
		Vector3 offset = CarLabelOffset + (number == 0 ? Vector3.right : Vector3.left) * 0.6f;
		CarLabel label = CarLabel.Create(car.transform, offset, CarLabelRotation, number);
		label.gameObject.SetActive(false);
		return label;
	}

	/// <summary>
	/// To be called when we exit/result from the race.
	/// </summary>
	public static void UnloadRace()
	{
		// Each slot is deleted only when its controller is set, so a second call does nothing.
		if (RaceInfo.PlayerCarController != null)
		{
			CarLoader.DeleteCar(CarLoader.eSlot.Player);
			RaceInfo.PlayerCarController = null;
		}
		if (RaceInfo.OpponentCarController != null)
		{
			CarLoader.DeleteCar(CarLoader.eSlot.Opponent);
			RaceInfo.OpponentCarController = null;
		}
	}

	[DebugPanelManualGUI]
	static void RenderDebugPanel()
	{
		GUILayout.Label("Select Race Lane:");
		using (new GuiHorizontal(GuiAlign.Left))
		{
			GUILayout.Label(DebugPlayerLane.ToString(), GUILayout.Width(100));

			// An unknown lane falls back to index 0, None. The float slider value is truncated, so
			// 1.9 selects Left and only the far end, 2, selects Right.
			int index = DebugLanes.FindIndex(x => { return x == DebugPlayerLane; });
			if (index < 0) { index = 0; }
			float value = GUILayout.HorizontalSlider(index, 0, 2, GUILayout.Width(150));
			DebugPlayerLane = DebugLanes[(int)value];
		}
	}
}
