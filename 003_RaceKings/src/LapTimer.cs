#define ENABLE_LAP_CALC_LOGGING
#define ENABLE_LAP_CALC_WARNING_LOGGING

using UnityEngine;
using System.Collections.Generic;	// for List<>

public class LapTimer
{
	public const int MaxTimingLaps = 2;

	private const float BisectionEpsilon = 0.01f;
	private const float QuadraticEpsilon = 0.0001f;

	private GameObject	CarGameObject;
	private CarSplineData.eLane Lane;
	private GameObject 	TrackRoot;

	private static FrameTimes FrameTimes;

	private bool ForceOnGround;
	public LapTimer( GameObject carGameObject, GameObject trackRoot )
	{
		CarGameObject	= carGameObject;
		Lane			= CarSplineData.eLane.Centre;
		TrackRoot		= trackRoot;
		ForceOnGround	= false;
	}

	private static bool MinimalPhysics = true;

	
	private static float TimeTheTrack(GameObject controllerGameObject,
		CarUpgradeStatus carUpgradeStatus, float aiDriftAngleErrorMultiplier,
		GameObject trackRoot, CarSplineData.eLane lane, bool forceOnGround, 
		float aiStartResponseTime, int laps)
	{
		LapCalculationResult result = new LapCalculationResult();

		return TimeTheTrack( result,
			controllerGameObject, carUpgradeStatus, aiDriftAngleErrorMultiplier,
			trackRoot, lane, forceOnGround, 
			aiStartResponseTime, laps);
	}

	private static float TimeTheTrack(LapCalculationResult result, GameObject controllerGameObject,
		CarUpgradeStatus carUpgradeStatus, float aiDriftAngleErrorMultiplier,
		GameObject trackRoot, CarSplineData.eLane lane, bool forceOnGround,
		float aiStartResponseTime, int numLaps)
	{
		result.Reset(numLaps);

		List<float> aiErrorMultipliers = new List<float>(result.ClampedNumLaps);

		for (int i = 0; i < result.ClampedNumLaps; i++)
		{
			aiErrorMultipliers.Add(aiDriftAngleErrorMultiplier);
		}

		List<float> lapTimes = TimeTheTrack(
			controllerGameObject, carUpgradeStatus, aiErrorMultipliers,
			trackRoot, lane, forceOnGround, 
			aiStartResponseTime);

		if (lapTimes.Count >= 1)
		{
			result.ColdLap = lapTimes[0];
		}

		if (lapTimes.Count >= 2)
		{
			result.HotLap = lapTimes[1];
		}

		if (FrameTimes != null)
		{
			FrameTimes.EmailFrameTimes();
			FrameTimes = null;
		}

		Info(Topic.LapCalc, "Got predicted time of: {0:F4}s with error mul: {1:F3}, cold: {2:F4}s, hot: {3:F4}s laps: {4}", 
			result.Time, aiDriftAngleErrorMultiplier, 
			result.ColdLap, result.HotLap,
			result.NumLaps);

		return result.ClampedTime;
	}

	private static List<float> TimeTheTrack(GameObject controllerGameObject, CarUpgradeStatus carUpgradeStatus,
		List<float> AIDriftAngleErrorMultipliers, GameObject trackRoot, CarSplineData.eLane lane,
		bool forceOnGround, float aiStartResponseTime)
	{

		CarController oldController = controllerGameObject.GetComponent<CarController>();
		if (oldController != null && oldController.TrackTiming)
		{
			Debug.LogWarning(Topic.LapCalc, "Ignoring old lap timing controller");
			oldController = null;
		}

		bool wasHumanPlayer = false;
		CarUpgradeStatus oldCarUpgradeStatus = null;
		CarSplineData.eLane oldLane = CarSplineData.eLane.None;

		if (oldController != null)
		{
			oldController.enabled = false;

			wasHumanPlayer = oldController.GetHumanPlayer();
			oldCarUpgradeStatus = oldController.Upgrades.CarUpgradeStatus;
			oldLane = oldController.SplineData.Lane;
		}


		CarController controller = CarController.Create(controllerGameObject, null, carUpgradeStatus, trackRoot, lane, aiStartResponseTime, false, true);
		if (FrameTimes != null)
		{
			FrameTimes.SetPlayerCarController(controller);
		}

		controller.SetForceOnGround(forceOnGround);
		controller.RaceState = CarController.eRaceState.WaitForLaunch;

		float oldMul = CarUpgrades.GlobalAIDriftAngleErrorMultiplier;

		long ticksBefore = System.DateTime.Now.Ticks;

		int numLaps = AIDriftAngleErrorMultipliers.Count;
		int maxIterations = 3600 * numLaps;

		List<float> lapTimes = new List<float>(numLaps);
		int iterations = 0;
		
		using( new GenericGuard(
			delegate {
				long ticksAfter = System.DateTime.Now.Ticks;
				System.TimeSpan span = new System.TimeSpan(ticksAfter - ticksBefore);

				string message = string.Format("Predicted {0} lapTimes in {1} iterations in {2}ms. Controller time: {3}",
				                                lapTimes.Count, iterations, span.TotalMilliseconds, controller.CumulativeLapTime);
				
				if (lapTimes.Count == 0)
				{
					Error(Topic.LapCalc, message);
				}
				else
				{
					Info(Topic.LapCalc, message);
				}

				CarUpgrades.GlobalAIDriftAngleErrorMultiplier = oldMul;
				controller.DestroyASAP();
				controller = null;

				if (oldController != null)
				{
					oldController.SetHumanPlayer(wasHumanPlayer);
					oldController.Upgrades.Init(oldController.Params, oldCarUpgradeStatus);
					oldController.SplineData.Lane = oldLane;
					oldController.enabled = true;
				}
			}
		) )
		{
			if (AIDriftAngleErrorMultipliers.Count > 0)
			{
				CarUpgrades.GlobalAIDriftAngleErrorMultiplier = AIDriftAngleErrorMultipliers[0];
			}
		
			while( controller.LapCount < numLaps && iterations < maxIterations )
			{
				iterations++;
				
				int oldLapCount = controller.LapCount;
				
				if (MinimalPhysics)
				{
					controller.MinimalFixedUpdate();
				}
				else
				{
					controller.FixedUpdate();
				}
				
				if (FrameTimes != null)
				{
					FrameTimes.RecordFrame();
				}
	
				if (controller.LapCount > oldLapCount)
				{
					lapTimes.Add(controller.LastLapTime);
					Info(Topic.LapCalc, "Got predicted lap time for lap: {0} of: {1} with error mul: {2} in {3} iterations", controller.LapCount, lapTimes.Last(), CarUpgrades.GlobalAIDriftAngleErrorMultiplier, iterations);

					if (controller.LapCount < numLaps)
					{
						CarUpgrades.GlobalAIDriftAngleErrorMultiplier = AIDriftAngleErrorMultipliers[controller.LapCount];
					}
				}
			}

			if (iterations >= maxIterations)
			{
				Error(Topic.LapCalc, "Hit the iteration limit of {0} after {1} laps", maxIterations, controller.LapCount);
			}
		}

		return lapTimes;
	}

	
	#region Bisection
	
	private float BisectIllinoisFull(CarUpgradeStatus carUpgradeStatus,
	                                 float targetTime,
	                                 float lowMul, float highMul,
	                                 float lowTime, float highTime,
	                                 int maxIterations,
		float aiStartResponseTime, int laps)
	{
		lowTime -= targetTime;
		highTime -= targetTime;
		
		float aiErrorMul;
		float timeDelta = float.MinValue;
			
		float oldTimeDelta = 0;
		int iteration = 0;

		Vector2[] points = new Vector2[3];
		points[1].x = float.MinValue;

		do
		{
			iteration++;

			float lowWeight = 1;
			float highWeight = 1;
			
			if (iteration > 2 && timeDelta * oldTimeDelta > 0)
			{
				if (timeDelta > 0)
				{
					lowWeight = 0.5f;
					Info(Topic.PredictByBisection, "Force low {0} it: {1}", lowWeight, iteration);
				}
				else
				{
					highWeight = 0.5f;
					Info(Topic.PredictByBisection, "Force high {0} it: {1}", lowWeight, iteration);
				}
			}
			
			aiErrorMul = ((highWeight * highTime) * lowMul - (lowWeight * lowTime) * highMul) / (highWeight * highTime - lowWeight * lowTime);
			
			if (!(highMul >= aiErrorMul && lowMul <= aiErrorMul))
			{
				Error(Topic.PredictByBisection, "{0:F4} is not between {1:F4} & {2:F4}: iteration # {3}", aiErrorMul, lowMul, highMul, iteration);
			}
			
			oldTimeDelta = timeDelta;
			timeDelta = -targetTime + LapTimer.TimeTheTrack(CarGameObject, carUpgradeStatus, aiErrorMul, TrackRoot, Lane, ForceOnGround, aiStartResponseTime, laps);
			
			if (highTime >= timeDelta && lowTime <= timeDelta)
			{
				Info(Topic.PredictByBisection, "BisectIllinoisFull: (l:m:h): {0:F4},{1:F4}:{2:F4},{3:F4}:{4:F4},{5:F4} iteration #: {6}", lowMul, lowTime, aiErrorMul, timeDelta, highMul, highTime, iteration);

				points[0] = new Vector2(lowTime, lowMul);
				points[1] = new Vector2(timeDelta, aiErrorMul);
				points[2] = new Vector2(highTime, highMul);

				if (timeDelta > 0)
				{
					Info(Topic.PredictByBisection, "Setting high to mul: {0}, time: {1} iteration #: {2}", aiErrorMul, timeDelta, iteration);
					highMul = aiErrorMul;
					highTime = timeDelta;
				}
				else
				{
					Info(Topic.PredictByBisection, "Setting low to mul: {0}, time: {1} iteration #: {2}", aiErrorMul, timeDelta, iteration);
					lowMul = aiErrorMul;
					lowTime = timeDelta;
				}
			}
			else
			{
				if (timeDelta > highTime)
				{
					Error(Topic.PredictByBisection, "BisectIllinoisFull fail: mid time is above high time, bail (l:m:h): {0:F4},{1:F4}:{2:F4},{3:F4}:{4:F4},{5:F4} iteration #: {6}", lowTime, lowMul, timeDelta, aiErrorMul, highTime, highMul, iteration);
					timeDelta = highTime;
					aiErrorMul = highMul;
				}
				else
				{
					Error(Topic.PredictByBisection, "BisectIllinoisFull fail: mid time is below low time, bail (l:m:h): {0:F4},{1:F4}:{2:F4},{3:F4}:{4:F4},{5:F4} iteration #: {6}", lowMul, lowTime, aiErrorMul, timeDelta, highMul, highTime, iteration);
					timeDelta = lowTime;
					aiErrorMul = lowMul;
				}

				break;
			}
		} while (Mathf.Abs(timeDelta) > BisectionEpsilon && iteration < 20);
		
		Info(Topic.PredictByBisection, "BisectIllinoisFull : Mul: {0} gives time: {1} and we want {2}\nafter {3} iterations. Wheels {4} forced to ground.", 
		     aiErrorMul, timeDelta + targetTime, targetTime, iteration, (ForceOnGround ? string.Empty : "NOT "));

		return aiErrorMul;
	}
	
	private float BisectIllinoisApprox(CarUpgradeStatus carUpgradeStatus,
	                                   float targetTime,
	                                   float lowMul, float highMul,
	                                   float lowTime, float highTime,
	                                   int maxIterations,
		float aiStartResponseTime, int laps)
	{
		lowTime -= targetTime;
		highTime -= targetTime;
		
		float aiErrorMul;
		float timeDelta = float.MinValue;
		
		float oldTimeDelta = 0;
		int iteration = 0;
		
		Vector2[] points = new Vector2[3];
		points[1].x = float.MinValue;

		do
		{
			iteration++;
			
			float lowWeight = 1;
			float highWeight = 1;
			
			if (((maxIterations == 2) && (iteration == 2)) || (iteration > 2 && timeDelta * oldTimeDelta > 0))
			{
				if (timeDelta > 0)
				{
					lowWeight = 0.5f;
					Info(Topic.PredictByBisection, "Force low {0} it: {1}", lowWeight, iteration);
				}
				else
				{
					highWeight = 0.5f;
					Info(Topic.PredictByBisection, "Force high {0} it: {1}", lowWeight, iteration);
				}
			}
			
			aiErrorMul = ((highWeight * highTime) * lowMul - (lowWeight * lowTime) * highMul) / (highWeight * highTime - lowWeight * lowTime);
			
			if (!(highMul >= aiErrorMul && lowMul <= aiErrorMul))
			{
				Error(Topic.PredictByBisection, "{0:F4} is not between {1:F4} & {2:F4}: iteration # {3}", aiErrorMul, lowMul, highMul, iteration);
			}
			
			oldTimeDelta = timeDelta;
			timeDelta = -targetTime + LapTimer.TimeTheTrack(CarGameObject, carUpgradeStatus, aiErrorMul, TrackRoot, Lane, ForceOnGround, aiStartResponseTime, laps);
			
			if (highTime >= timeDelta && lowTime <= timeDelta)
			{
				Info(Topic.PredictByBisection, "BisectIllinoisApprox: (l:m:h): {0:F4},{1:F4}:{2:F4},{3:F4}:{4:F4},{5:F4} iteration #: {6}", lowMul, lowTime, aiErrorMul, timeDelta, highMul, highTime, iteration);
				
				points[0] = new Vector2(lowTime, lowMul);
				points[1] = new Vector2(timeDelta, aiErrorMul);
				points[2] = new Vector2(highTime, highMul);

				if (timeDelta > 0)
				{
					Info(Topic.PredictByBisection, "Setting high to mul: {0}, time: {1} iteration #: {2}", aiErrorMul, timeDelta, iteration);					
					highMul = aiErrorMul;
					highTime = timeDelta;
				}
				else
				{
					Info(Topic.PredictByBisection, "Setting low to mul: {0}, time: {1} iteration #: {2}", aiErrorMul, timeDelta, iteration);
					lowMul = aiErrorMul;
					lowTime = timeDelta;
				}
			}
			else
			{
				if (timeDelta > highTime)
				{
					string message = string.Format("BisectIllinoisApprox fail: mid time is above high time (using high), bail (l:m:h): {0:F4},{1:F4} : {2:F4},{3:F4} : {4:F4},{5:F4} iteration #: {6}/{7}", lowTime, lowMul, timeDelta, aiErrorMul, highTime, highMul, iteration, maxIterations);
					Warn(Topic.PredictByBisection, message);
					timeDelta = highTime;
					aiErrorMul = highMul;
				}
				else
				{
					string message = string.Format("BisectIllinoisApprox fail: mid time is below low time (using low) bail (l:m:h): {0:F4},{1:F4} : {2:F4},{3:F4} : {4:F4},{5:F4} iteration #: {6}/{7}", lowMul, lowTime, aiErrorMul, timeDelta, highMul, highTime, iteration, maxIterations);
					Warn(Topic.PredictByBisection, message);
					timeDelta = lowTime;
					aiErrorMul = lowMul;
				}
				
				break;
			}
		} while (Mathf.Abs(timeDelta) > BisectionEpsilon && iteration < maxIterations);

		if (iteration < maxIterations)
		{
			Info(Topic.PredictByBisection, "BisectIllinoisApprox : Mul: {0} gives time: {1} and we want {2}\nafter {3} iterations. Wheels {4} forced to ground.", 
			     aiErrorMul, timeDelta + targetTime, targetTime, iteration, (ForceOnGround ? string.Empty : "NOT "));

			return aiErrorMul;
		}
		
		// try quadratic for final solution
		float bisectedMul = -1;
		float aQuad;
		float bQuad;
		float cQuad;
		
		if (points[1].x > float.MinValue)
		{
			if (Quadratic.CalculateCoefficients(points, out aQuad, out bQuad, out cQuad) && Quadratic.ValidateCoefficients(points, aQuad, bQuad, cQuad, QuadraticEpsilon))
			{
				float mul = cQuad;
				// bounds check
				if (highMul >= mul && lowMul <= mul)
				{
					bisectedMul = mul;
				}
				
				Info(Topic.PredictByBisection, "BisectIllinoisApprox + quad: Mul: {0} interpolated from {1} : {2} : {3}\nand we want {4} after {5} iterations. Wheels {6}forced to ground.", 
				     mul, points[0].ToStringWithPrecision(4), points[1].ToStringWithPrecision(4), points[2].ToStringWithPrecision(4), targetTime, 
				     iteration, (ForceOnGround ? string.Empty : "NOT "));
			}
		}
		
		if (bisectedMul < 0)
		{
			// try linear for final solution
			float t = (-lowTime) / (highTime - lowTime);
			bisectedMul = Mathf.Lerp(lowMul, highMul, t);
			
			Info(Topic.PredictByBisection, "BisectIllinoisApprox + linear: Mul: {0} interpolated from {1} & {2} with times: {3} & {4} and t: {5} \nand we want {6} after {7} iterations. Wheels {8}forced to ground.", 
			     bisectedMul, lowMul, highMul, lowTime, highTime, t, targetTime, iteration, (ForceOnGround ? string.Empty : "NOT "));
		}
		
		return bisectedMul;
	}

	private float BisectFull(CarUpgradeStatus carUpgradeStatus,
	                         float targetTime,
	                         float lowMul, float highMul,
	                         float lowTime, float highTime,
	                         int maxIterations,
		float aiStartResponseTime, int laps)
	{
		float aiErrorMul; // mul
		float timeDelta;
		
		int iteration = 0;
		
		do
		{
			iteration++;
			
			aiErrorMul = (highMul + lowMul)/ 2;
			
			timeDelta = LapTimer.TimeTheTrack(CarGameObject, carUpgradeStatus, aiErrorMul, TrackRoot, Lane, ForceOnGround, aiStartResponseTime, laps);
			
			Info(Topic.PredictByBisection, "BisectFull: (l:m:h): {0:F4},{1:F4}:{2:F4},{3:F4}:{4:F4},{5:F4} iteration #: {6}", lowTime, lowMul, timeDelta, aiErrorMul, highTime, highMul, iteration);
			
			if (highTime >= timeDelta && lowTime <= timeDelta)
			{
				if (timeDelta > targetTime)
				{
					highMul = aiErrorMul;
					highTime = timeDelta;
				}
				else
				{
					lowMul = aiErrorMul;
					lowTime = timeDelta;
				}
			}
			else
			{
				if (timeDelta > highTime)
				{
					Error(Topic.PredictByBisection, "BisectFull fail: mid time is above high time, bail (l:m:h): {0:F4},{1:F4}:{2:F4},{3:F4}:{4:F4},{5:F4} iteration #: {6}", lowTime, lowMul, timeDelta, aiErrorMul, highTime, highMul, iteration);
					timeDelta = highTime;
					aiErrorMul = highMul;
				}
				else
				{
					Error(Topic.PredictByBisection, "BisectFull fail: mid time is below low time, bail (l:m:h): {0:F4},{1:F4}:{2:F4},{3:F4}:{4:F4},{5:F4} iteration #: {3}", lowTime, lowMul, timeDelta, aiErrorMul, highTime, highMul, iteration);
					timeDelta = lowTime;
					aiErrorMul = lowMul;
				}
				
				break;
			}
		} while (Mathf.Abs(targetTime - timeDelta) > BisectionEpsilon && iteration < 20);
		
		Info(Topic.PredictByBisection, "Bisect full: Mul: {0} gives time: {1} and we want {2}\nafter {3} iterations. Wheels {4} forced to ground.", 
		     aiErrorMul, timeDelta, targetTime, iteration, (ForceOnGround ? string.Empty : "NOT "));
		
		return aiErrorMul;
	}
	
	private float BisectInterpolateFull(CarUpgradeStatus carUpgradeStatus,
	                                    float targetTime,
	                                    float lowMul, float highMul,
	                                    float lowTime, float highTime,
		float aiStartResponseTime, int laps)
	{
		float timeDelta = float.MinValue;
		float aiErrorMul; // mul
		float t;
		
		int iteration = 0;
		
		do
		{
			iteration++;
			
			t = (targetTime - lowTime) / (highTime - lowTime);
			
			if (t < 0 || t > 1)
			{
				Error(Topic.PredictByBisection, "Bisect fail: t is not between 0 & 1: {0:F4} iteration # {1}", t, iteration);
			}
			
			aiErrorMul = Mathf.Lerp(lowMul, highMul, t);
			
			if (highMul >= aiErrorMul && lowMul <= aiErrorMul)
			{
				timeDelta = LapTimer.TimeTheTrack(CarGameObject, carUpgradeStatus, aiErrorMul, TrackRoot, Lane, ForceOnGround, aiStartResponseTime, laps);
				
				if (highTime >= timeDelta && lowTime <= timeDelta)
				{
					if (timeDelta > targetTime)
					{
						highMul = aiErrorMul;
						highTime = timeDelta;
					}
					else
					{
						lowMul = aiErrorMul;
						lowTime = timeDelta;
					}
				}
				else
				{
					if (timeDelta > highTime)
					{
						Error(Topic.PredictByBisection, "BisectInterpolateFull fail: mid time is above high time, bail (l:m:h): {0:F4},{1:F4}:{2:F4},{3:F4}:{4:F4},{5:F4} iteration #: {6}", lowMul, lowTime, aiErrorMul, timeDelta, highMul, highTime, iteration);
						timeDelta = highTime;
						aiErrorMul = highMul;
					}
					else
					{
						Error(Topic.PredictByBisection, "BisectInterpolateFull fail: mid time is below low time, bail (l:m:h): {0:F4},{1:F4}:{2:F4},{3:F4}:{4:F4},{5:F4} iteration #: {6}", lowMul, lowTime, aiErrorMul, timeDelta, highMul, highTime, iteration);
						timeDelta = lowTime;
						aiErrorMul = lowMul;
					}
					
					break;
				}
			}
			else
			{
				Error(Topic.PredictByBisection, "BisectInterpolateFull fail: mid mul is not between low and high muls (l:m:h): {0:F4},{1:F4}:{2:F4},{3:F4}:{4:F4},{5:F4} iteration #: {6}", lowMul, lowTime, aiErrorMul, timeDelta, highMul, highTime, iteration);
				break;
			}
		} while (Mathf.Abs(targetTime - timeDelta) > BisectionEpsilon && iteration < 20);
		
		Info(Topic.PredictByBisection, "Bisect full lerp: Mul: {0} gives time: {1} and we want {2}\nafter {3} iterations. Wheels {4} forced to ground.", 
		     aiErrorMul, timeDelta, targetTime, iteration, (ForceOnGround ? string.Empty : "NOT "));
		
		return aiErrorMul;
	}
	
	private float BisectApprox(CarUpgradeStatus carUpgradeStatus,
	                           float targetTime,
	                           float lowMul, float highMul,
	                           float lowTime, float highTime,
	                           int maxIterations,
		float aiStartResponseTime, int laps)
	{
		float aiErrorMul; //tryMul
		float timeDelta; //time;
		int iteration = 0;
		Vector2[] points = new Vector2[3];
		
		
		do
		{
			iteration++;
			
			aiErrorMul = (highMul + lowMul)/ 2;
			
			timeDelta = LapTimer.TimeTheTrack(CarGameObject, carUpgradeStatus, aiErrorMul, TrackRoot, Lane, ForceOnGround, aiStartResponseTime, laps);
			
			if (highTime >= timeDelta && lowTime <= timeDelta)
			{
				points[0] = new Vector2(lowTime, lowMul);
				points[1] = new Vector2(timeDelta, aiErrorMul);
				points[2] = new Vector2(highTime, highMul);
				

				if (timeDelta > targetTime)
				{
					highMul = aiErrorMul;
					highTime = timeDelta;
				}
				else
				{
					lowMul = aiErrorMul;
					lowTime = timeDelta;
				}
			}
			else
			{
				Error(Topic.PredictByBisection, "Bisect fail: mid time is not between low and high times, bail (l:m:h): {0:F4},{1:F4}:{2:F4},{3:F4}:{4:F4},{5:F4} iteration #: {3}", lowTime, lowMul, timeDelta, aiErrorMul, highTime, highMul, iteration);
				break;
			}
		} while (Mathf.Abs(targetTime - timeDelta) > BisectionEpsilon && iteration < maxIterations);
		
		float bisectedMul = -1;
		float a;
		float b;
		float c;
		
		if (points[1].x > 0)
		{
			if (Quadratic.CalculateCoefficients(points, out a, out b, out c) && Quadratic.ValidateCoefficients(points, a, b, c, QuadraticEpsilon))
			{
				float mul = a * targetTime * targetTime + b * targetTime + c;
				
				// bounds check
				if (highMul >= mul && lowMul <= mul)
				{
					bisectedMul = mul;
				}
				
				Info(Topic.PredictByBisection, "Bisect approx + quad: Mul: {0} interpolated from {1}, {2} & {3} with times: {4}, {5} & {6}\nand we want {7} after {8} iterations. Wheels {9}forced to ground.", 
				     bisectedMul, lowMul, aiErrorMul, highMul, lowTime, timeDelta, highTime, targetTime, iteration, (ForceOnGround ? string.Empty : "NOT "));
			}
		}
		
		if (bisectedMul < 0)
		{
			float t = (targetTime - lowTime) / (highTime - lowTime);
			bisectedMul = Mathf.Lerp(lowMul, highMul, t);
			Info(Topic.PredictByBisection, "Bisect approx + linear: Mul: {0} interpolated from {1} & {2} with times: {3} & {4}\nand we want {5} after {6} iterations. Wheels {7}forced to ground.",
			     bisectedMul, lowMul, highMul, lowTime, highTime, targetTime, iteration, (ForceOnGround ? string.Empty : "NOT "));
		}
		
		return bisectedMul;
	}
	#endregion
	
	public System.Collections.IEnumerator TimeTheTrackPerfectCoroutine(LapCalculationResult result, CarUpgradeStatus carUpgradeStatus, int numLaps)
	{
		result.Reset(numLaps);
		
		Info(Topic.LapCalc, "TimeTheTrackPerfectCoroutine(carUpgradeStatus: {0}, numLaps: {1}, ForceOnGround? {2})", carUpgradeStatus, numLaps, ForceOnGround);
		
		yield return new WaitForFixedUpdate();
		
		if (CarGameObject == null)
		{
			Error(Topic.LapCalc, "NULL CarGameObject!? TimeTheTrackPerfectCoroutine(carUpgradeStatus: {0}, ForceOnGround? {1})", carUpgradeStatus, ForceOnGround);
			yield break;
		}
		
		int oldRandomSeed = Random.seed;
		using( new GenericGuard(
			delegate {
				Random.seed = oldRandomSeed;
			}
		) )
		{
			if(carUpgradeStatus == null)
			{
				Error(Topic.LapCalc, "Eh? car upgrades null");
				carUpgradeStatus = new CarUpgradeStatus();
			}

			TimeTheTrack( result,
				CarGameObject, carUpgradeStatus, 0.00f, TrackRoot,
			    Lane, ForceOnGround, 0f,
				numLaps);
		}
	}
	
public System.Collections.IEnumerator TuneAITimeForBotOpponentCoroutine(
	AITuningResult aiStartResponseTime, CarUpgradeStatus carUpgradeStatus,
	float skill, float aiAdvantageInSecondsPerLap, PredictedTimes predictedPerfectTimes)
{
	string message = string.Format("Skill: {0}, TuneAITimeForBotOpponentCoroutine(aiAdvantageInSecondsPerLap: {1}, predictedSessionPerfectTimes: {1})",
			skill, aiAdvantageInSecondsPerLap, predictedPerfectTimes);
	
	if(skill <= 0.0f || predictedPerfectTimes.ClampedTime <= 0.0f)
	{
		Error(Topic.AITuning, message);	
	}
	else
	{
		Info(Topic.AITuning, message);
	}


	aiStartResponseTime.Set(CarController.CalculateRandomAIStartResponseTime());
	Info(Topic.AITuning, "Set aiStartResponseTime to: {0}", aiStartResponseTime);

	MinimalPhysics = true;

	if(predictedPerfectTimes.ClampedTime <= 0.0f)
	{
		Error(Topic.AITuning, "No PredictedSessionPerfectTime set! Session: {0}", predictedPerfectTimes);
		if (CarGameObject != null)
		{
			CarController controller = CarGameObject.GetComponent<CarController>();
			if (controller != null)
			{
				controller.Upgrades.AIDriftAngleErrorMultiplier = 1.0f;
			}
		}
		yield break;
	}

	// reset AI advantage from any previous track predictions
	RaceInfo.AiPredictedTime = predictedPerfectTimes.Time * skill;
	RaceInfo.AiPredictedTime -= (aiAdvantageInSecondsPerLap * predictedPerfectTimes.NumLaps);
	Info(Topic.AITuning, "Player used skill: {0}: AI advantage per lap: {1}", skill, aiAdvantageInSecondsPerLap);

	RaceInfo.Ai_DEBUG_ONLY_ExactExpectedTime = 0.0f;

	yield return CoroutineHelper.StartCoroutine(TuneAICoroutine(
		aiStartResponseTime, carUpgradeStatus, 
		predictedPerfectTimes.ClampedTime * skill - aiAdvantageInSecondsPerLap * predictedPerfectTimes.ClampedNumLaps + RaceInfo.AiDitherTimePerLap * predictedPerfectTimes.ClampedNumLaps,
		predictedPerfectTimes.ClampedNumLaps));
}

public System.Collections.IEnumerator TuneAITimeForSetTimeCoroutine(AITuningResult aiStartResponseTime, CarUpgradeStatus carUpgradeStatus, 
                                                                         PredictedTimes predictedTimes, bool randomStartResponseTime)
{
	if (randomStartResponseTime)
	{
		aiStartResponseTime.Set(CarController.CalculateRandomAIStartResponseTime());
	}
	else
	{
		aiStartResponseTime.Set(CarController.CalculateTypicalStartResponseTime());
	}

	string message = string.Format("TuneAITimeForSetTimeCoroutine(targetAITime: {0}, predictedTimes: {1}) : aiStartResponseTime: {2})", predictedTimes.ClampedTime, predictedTimes, aiStartResponseTime);

	if (predictedTimes.ClampedTime <= 0)
	{
		Error(Topic.AITuning, message);
	}
	else
	{
		Info(Topic.AITuning, message);
	}

	float targetTime = predictedTimes.ClampedTime;
	
	if (NetworkManager.IsOpponentBot())
	{
		// this jibes with existing bot behaviour
		targetTime += (RaceInfo.AiDitherTimePerLap * predictedTimes.ClampedNumLaps);
	}

	RaceInfo.Ai_DEBUG_ONLY_ExactExpectedTime = 0.0f;
	yield return CoroutineHelper.StartCoroutine(TuneAICoroutine(aiStartResponseTime, carUpgradeStatus, targetTime, predictedTimes.ClampedNumLaps));
}

	private System.Collections.IEnumerator TuneAICoroutine(AITuningResult aiStartResponseTime, CarUpgradeStatus carUpgradeStatus, float clampedTargetAITime, int clampedNumLaps)
	{
		if (clampedNumLaps > MaxTimingLaps)
		{
			Error(Topic.AITuning, "Requested numLaps: {0} will be clamped to {1} for tuning. Please clamp in advance!", clampedNumLaps, MaxTimingLaps);
		}

		clampedNumLaps = System.Math.Min(clampedNumLaps, MaxTimingLaps);

		string message = string.Format("TuneAICoroutine(clampedTargetAITime: {0}, aiStartResponseTime: {1})", clampedTargetAITime, aiStartResponseTime);

		if (aiStartResponseTime < 0 || clampedTargetAITime <= 0)
		{
			Error(Topic.AITuning, message);
		}
		else
		{
			Info(Topic.AITuning, message);
		}
		
		yield return new WaitForFixedUpdate();
		
		long ticksBefore = System.DateTime.Now.Ticks;
		int oldRandomSeed = Random.seed;
		
		using( new GenericGuard(
			delegate {
				Random.seed = oldRandomSeed;
				
				long ticksAfter = System.DateTime.Now.Ticks;
				System.TimeSpan span = new System.TimeSpan(ticksAfter - ticksBefore);
				
				Info(Topic.AITuning, "TimeTheTrack predictions took: {0}ms", span.TotalMilliseconds);
			}
		) )
		{
			MinimalPhysics = true;
			
			// we need a good coarse sample to use for adjustments: the AI is never perfect after all!
			float aiErrorMul = 1.0f;
			float aiTime = LapTimer.TimeTheTrack(
				CarGameObject, 
				carUpgradeStatus,
				aiErrorMul, 
				TrackRoot, Lane, ForceOnGround,
				aiStartResponseTime, clampedNumLaps);
			
			if(clampedTargetAITime > aiTime)
			{
				// the target time is slower than AI's best, so it must be above the "typical" of mul 1
				float worstAIErrorMul = 4.0f;
				float worstAITime = LapTimer.TimeTheTrack(
					CarGameObject, 
					carUpgradeStatus,
					worstAIErrorMul, 
					TrackRoot, Lane, ForceOnGround,
					aiStartResponseTime, clampedNumLaps);
				
				if(clampedTargetAITime > worstAITime)
				{
					// ie. we can SCREAM past our WORSE-case AI!! redouble!
					aiErrorMul = worstAIErrorMul;
					aiTime = worstAITime;
					
					worstAIErrorMul = 8.0f;
					worstAITime = LapTimer.TimeTheTrack(
						CarGameObject, 
						carUpgradeStatus,
						worstAIErrorMul, 
						TrackRoot, Lane, ForceOnGround,
						aiStartResponseTime, clampedNumLaps);
					
					if(clampedTargetAITime > worstAITime)
					{
						float requiredMul = worstAIErrorMul;
						MaybeDebugTimingErrors(
							string.Format("AI mul > {0:F1}. yikes: we can't make the AI as bad as you! TODO: more range here!", worstAIErrorMul),
							carUpgradeStatus, requiredMul, aiStartResponseTime, clampedTargetAITime, clampedNumLaps,
							aiErrorMul, worstAIErrorMul, aiTime, worstAITime,
							true);
						
						if (CarGameObject != null)
						{
							CarController controller = CarGameObject.GetComponent<CarController>();
							if (controller != null)
							{
								controller.Upgrades.AIDriftAngleErrorMultiplier = requiredMul;
							}
						}
					}
					else
					{
						// no adjustment: best found:
						float requiredMul = BisectIllinoisApprox(carUpgradeStatus, clampedTargetAITime, aiErrorMul, worstAIErrorMul, aiTime, worstAITime, 2, aiStartResponseTime, clampedNumLaps);
						
						MaybeDebugTimingErrors(
							string.Format("AI mul > {0:F1}. Worse than we normaly cater for!", aiErrorMul),
							carUpgradeStatus, requiredMul, aiStartResponseTime, clampedTargetAITime, clampedNumLaps,
							aiErrorMul, worstAIErrorMul, aiTime, worstAITime,
							false);

						if (CarGameObject != null)
						{
							CarController controller = CarGameObject.GetComponent<CarController>();
							if (controller != null)
							{
								controller.Upgrades.AIDriftAngleErrorMultiplier = requiredMul;
							}
						}
					}
				}
				else
				{
					// no adjustment: best found:
					float requiredMul = BisectIllinoisApprox(carUpgradeStatus, clampedTargetAITime, aiErrorMul, worstAIErrorMul, aiTime, worstAITime, 3, aiStartResponseTime, clampedNumLaps);
					
					MaybeDebugTimingErrors(
						string.Format("{0:F1} < AI mul < {1:F1}. Worse than the typical AI.", aiErrorMul, worstAIErrorMul),
						carUpgradeStatus, requiredMul, aiStartResponseTime, clampedTargetAITime, clampedNumLaps,
						aiErrorMul, worstAIErrorMul, aiTime, worstAITime,
						false);

					if (CarGameObject != null)
					{
						CarController controller = CarGameObject.GetComponent<CarController>();
						if (controller != null)
						{
							controller.Upgrades.AIDriftAngleErrorMultiplier = requiredMul;
						}
					}
				}
			} 
			else
			{
				// what happens if our target time is better than the "typical" AI? tweak their time to reclaim what they profit: 

				float bestAIErrorMul = 0.0f;
				float bestAITime = LapTimer.TimeTheTrack(
					CarGameObject, 
					carUpgradeStatus,
                    bestAIErrorMul, 
					TrackRoot, Lane, ForceOnGround,
					aiStartResponseTime, clampedNumLaps);
				
				if(clampedTargetAITime < bestAITime)
				{
					// the AI is so good, we need to help them by a static adder to their race - this doesn't have the 
					// same curve as a race-wide error mul...
					float oldAIStartResponseTime = aiStartResponseTime;	

					float timeToRecover = bestAITime - clampedTargetAITime;

					aiStartResponseTime.Set(Mathf.Max(0, oldAIStartResponseTime - timeToRecover));

					if (timeToRecover <= oldAIStartResponseTime)
					{
						Warn(Topic.AITuning, StringExtensions.LogRichText("need to adjust the AI start time by {0} from {1} to {2} to make the AI match you!", Color.cyan), timeToRecover, oldAIStartResponseTime, aiStartResponseTime);
					}
					else
					{
						Error(Topic.AITuning, StringExtensions.LogRichText("yikes: AI can't go that fast, settings the AI start time to {0} from {1} but can't reclaim the whole {2}!", Color.red), aiStartResponseTime, oldAIStartResponseTime, timeToRecover);
					}

					if (CarGameObject != null)
					{
						CarController controller = CarGameObject.GetComponent<CarController>();
						if (controller != null)
						{
							// we can take full advantage of the AI...
							controller.Upgrades.AIDriftAngleErrorMultiplier = bestAIErrorMul;
						}
					}
				}
				else
				{
					// no adjustment: best found:
					float requiredMul = BisectIllinoisApprox(carUpgradeStatus, clampedTargetAITime, bestAIErrorMul, aiErrorMul, bestAITime, aiTime, 3, aiStartResponseTime, clampedNumLaps);
					
					MaybeDebugTimingErrors(
						string.Format("AI mul < {0:F1}. better than the typical AI", aiErrorMul),
						carUpgradeStatus, requiredMul, aiStartResponseTime, clampedTargetAITime, clampedNumLaps,
						bestAIErrorMul, aiErrorMul, bestAITime, aiTime,
						false);
					
					if (CarGameObject != null)
					{
						CarController controller = CarGameObject.GetComponent<CarController>();
						if (controller != null)
						{
							controller.Upgrades.AIDriftAngleErrorMultiplier = requiredMul;
						}
					}
				}
			}
		}
	}

	private void MaybeDebugTimingErrors(
		string summary,
		CarUpgradeStatus carUpgradeStatus, float requiredMul, float clampedAIStartResponseTime, float clampedTargetAITime, int clampedNumLaps,
		float lowMul, float highMul, float lowTime, float highTime,
		bool forceWarning)
	{
		if (forceWarning)
		{
			Warn(Topic.AITuning, "{0}", summary);
		}
		else
		{
			Info(Topic.AITuning, "{0}", summary);
		}
	}
	
	#region debug trace
	private static void Info(Topic topic, string format, params object[] args)
	{
		#if ENABLE_LAP_CALC_LOGGING
		#if ENABLE_LAP_CALC_INFO_LOGGING

		Debug.LogFormat(topic, format, args);

		#endif
		#endif
	}
	
	private static void Warn(Topic topic, string format, params object[] args)
	{
		#if ENABLE_LAP_CALC_LOGGING
		#if ENABLE_LAP_CALC_WARNING_LOGGING
		
		Debug.LogWarning(topic, format, args);

		#endif
		#endif
	}
	
	private static void Error(Topic topic, string format, params object[] args)
	{
		#if ENABLE_LAP_CALC_LOGGING

		Debug.LogError(topic, format, args);

		#endif
	}
	#endregion
}
