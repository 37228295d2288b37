/*
 * Derives a car's tuned handling numbers from its upgrade state. Init stores the parameter set and
 * upgrade status, then UpdateUpgradeVars turns each upgrade line's stage and level into a progress
 * fraction, blends those into combined fractions, and lerps each tuned value between a minimum and
 * a maximum CarUpgradeParams. PackFitted picks the ranges: base and pro packs share one scale
 * running from UpgradesMin to UpgradesProPackMax, while handling and power packs start at
 * UpgradesProPackMax and end at their own maximum. The public getters blend min and max curves at
 * call time with the stored fractions, so they need Init to have run first.
 */
using UnityEngine;

public class CarUpgrades : MonoBehaviour
{
	public static float GlobalAIDriftAngleErrorMultiplier = -1f;

	public const int OldMaxUpgradeLevel = 3;

	public const int MaxUpgradeLevel = 2;

	public const int BasePack = 0;

	public const int ProPack = 1;

	public const int HandlingPack = 2;

	public const int PowerPack = 3;

	public const int MaxProPackLevel = 3;

	/// <summary>
	/// Set only by Init; every calculation reads it, so nothing here works before Init.
	/// </summary>
	private CarParams Params;

	public float AIDriftAngleErrorMultiplier
	{
		get;
		set;
	}

	public CarUpgradeStatus CarUpgradeStatus
	{
		get;
		private set;
	}

	/// <summary>
	/// Progress fraction from GetUpgradePercentage, as are the weight, handling and braking ones
	/// below; none of the four is clamped here.
	/// </summary>
	public float PowerUpgradePercentage
	{
		get;
		private set;
	}

	public float WeightUpgradePercentage
	{
		get;
		private set;
	}

	public float HandlingUpgradePercentage
	{
		get;
		private set;
	}

	public float BrakingUpgradePercentage
	{
		get;
		private set;
	}

	/// <summary>
	/// Power and weight progress blended by PowerToWeightUpgradeRatio; it drives top speed, the
	/// gear tables and straight-zone acceleration.
	/// </summary>
	public float StraightZoneSpeedToTimeUpgradePercentage
	{
		get;
		private set;
	}

	/// <summary>
	/// Braking and weight progress blended by BrakingToWeightUpgradeRatio; it drives both brake and
	/// handbrake force.
	/// </summary>
	public float BrakingForcesUpgradePercentage
	{
		get;
		private set;
	}

	public float DriftZoneBrakingForceUpgradePercentage
	{
		get;
		private set;
	}

	/// <summary>
	/// Clamped to 0 to 1; weight progress raises it while power, handling and braking progress
	/// lower it by their negative weightings.
	/// </summary>
	public float InputTimeToSteeringForceUpgradePercentage
	{
		get;
		private set;
	}

	/// <summary>
	/// 1 under the handling pack; otherwise worked out from power and handling progress and clamped
	/// to 0 to 1.
	/// </summary>
	public float DriftZoneWobbleUpgradePercentage
	{
		get;
		private set;
	}

	/// <summary>
	/// Top speed in metres per second, converted from an MPH value.
	/// </summary>
	public float MaxSpeedMS
	{
		get;
		private set;
	}

	public float BrakingForce
	{
		get;
		private set;
	}

	public float HandbrakeForce
	{
		get;
		private set;
	}

	public float TimeToSteeringForceMaxTime
	{
		get;
		private set;
	}

	public float DriftZoneSpeedScale
	{
		get;
		private set;
	}

	public float DriftZoneAccelerationForce
	{
		get;
		private set;
	}

	public float DriftZoneBrakingForce
	{
		get;
		private set;
	}

	public float DriftZoneWobbleIntervalMin
	{
		get;
		private set;
	}

	public float DriftZoneWobbleIntervalMax
	{
		get;
		private set;
	}

	public float DriftZoneWobbleScaleMin
	{
		get;
		private set;
	}

	public float DriftZoneWobbleScaleMax
	{
		get;
		private set;
	}

	/// <summary>
	/// Chosen by PackFitted; the three drift angle limits below are read from its keys.
	/// </summary>
	public AnimationCurve DriftZoneAngleToSpeedMultiplier
	{
		get;
		private set;
	}

	/// <summary>
	/// Times of the keys around the first key whose value reaches 0.99; if no key does, these keep
	/// their earlier values.
	/// </summary>
	public float DriftZoneGreatAngleStart
	{
		get;
		private set;
	}

	public float DriftZonePerfectAngleStart
	{
		get;
		private set;
	}

	public float DriftZonePerfectAngleEnd
	{
		get;
		private set;
	}

	/// <summary>
	/// One entry per gear: the first is always 0 and the last equals MaxSpeedMS.
	/// </summary>
	public float[] GearSpeedsMS
	{
		get;
		private set;
	}

	/// <summary>
	/// Curve time spent in each gear, the difference of blended curve values between the gear's
	/// speed bounds.
	/// </summary>
	public float[] GearDuration
	{
		get;
		private set;
	}

	/// <summary>
	/// Resets the AI multiplier to -1 and recomputes every derived value; the derived values are
	/// only recomputed here, so call it again whenever the upgrade status changes.
	/// </summary>
	public void Init(CarParams carParams, CarUpgradeStatus carUpgradeStatus)
	{
		AIDriftAngleErrorMultiplier = -1f;
		Params = carParams;
		this.CarUpgradeStatus = carUpgradeStatus;
		UpdateUpgradeVars();
	}

	private void Update()
	{
	}

	/// <summary>
	/// Builds InputTimeToSteeringForceUpgradePercentage from a baseline (num4), the room left by
	/// the current pack's tuning ceilings (num8) and the four progress fractions, so it must run
	/// after those fractions are set.
	/// </summary>
	private void UpdateInputTimeToSteeringForcePercentageVars(UpgradeClassParams classParams)
	{
		int totalUpgradeLevels = GetTotalUpgradeLevels(classParams);
		int updateInputTimeToSteeringForceBaseLevels = GetUpdateInputTimeToSteeringForceBaseLevels(classParams);
		// num, num2 and num3 are the same base-level ratio. Example for base or pro pack with
		// StagePipIncrement 0 and ProPackPipDrop 0: base levels 9 and total 18 give 8/17 each;
		// under a tuning pack base levels equal the total, so each is 1.
		float num = (float)(updateInputTimeToSteeringForceBaseLevels - 1) / (float)(totalUpgradeLevels - 1);
		float num2 = (float)(updateInputTimeToSteeringForceBaseLevels - 1) / (float)(totalUpgradeLevels - 1);
		float num3 = (float)(updateInputTimeToSteeringForceBaseLevels - 1) / (float)(totalUpgradeLevels - 1);
		float num4 = num * Params.Global.PowerInputTimeToSteeringForceNegativeWeighting + num2 * Params.Global.HandlingInputTimeToSteeringForceNegativeWeighting + num3 * Params.Global.BrakingInputTimeToSteeringForceNegativeWeighting;
		int updateInputTimeToSteeringForceTuningLevels = GetUpdateInputTimeToSteeringForceTuningLevels(classParams, eUpgradeType.Power);
		int updateInputTimeToSteeringForceTuningLevels2 = GetUpdateInputTimeToSteeringForceTuningLevels(classParams, eUpgradeType.Handling);
		int updateInputTimeToSteeringForceTuningLevels3 = GetUpdateInputTimeToSteeringForceTuningLevels(classParams, eUpgradeType.Braking);
		// One minus each line's tuning ceiling ratio; under the handling pack Power's ceiling is
		// 1, so num5 is 1 while num6 and num7 are 0.
		float num5 = 1f - (float)(updateInputTimeToSteeringForceTuningLevels - 1) / (float)(totalUpgradeLevels - 1);
		float num6 = 1f - (float)(updateInputTimeToSteeringForceTuningLevels2 - 1) / (float)(totalUpgradeLevels - 1);
		float num7 = 1f - (float)(updateInputTimeToSteeringForceTuningLevels3 - 1) / (float)(totalUpgradeLevels - 1);
		float num8 = num5 * Params.Global.PowerInputTimeToSteeringForceNegativeWeighting + num6 * Params.Global.HandlingInputTimeToSteeringForceNegativeWeighting + num7 * Params.Global.BrakingInputTimeToSteeringForceNegativeWeighting;
		float num9 = 1f - num4 + num8;
		// Weight progress is scaled by num9 = 1 - num4 + num8, and each other line's progress is
		// subtracted at its own weighting before clamping.
		InputTimeToSteeringForceUpgradePercentage = Mathf.Clamp01(num4 + WeightUpgradePercentage * num9 - PowerUpgradePercentage * Params.Global.PowerInputTimeToSteeringForceNegativeWeighting - HandlingUpgradePercentage * Params.Global.HandlingInputTimeToSteeringForceNegativeWeighting - BrakingUpgradePercentage * Params.Global.BrakingInputTimeToSteeringForceNegativeWeighting);
	}

	/// <summary>
	/// Handling pack gives the full 1; power pack uses power progress over 2 pips; other packs
	/// subtract handling progress from power progress.
	/// </summary>
	private void UpdateWobbleVars()
	{
		if (CarUpgradeStatus.PackFitted == 2)
		{
			DriftZoneWobbleUpgradePercentage = 1f;
		}
		else if (CarUpgradeStatus.PackFitted == 3)
		{
			// Stage 1 level 2 gives 2/2 = 1; anything further clamps to 1.
			int num = 2;
			int num2 = (CarUpgradeStatus.PowerStage - 1) * 3 + CarUpgradeStatus.PowerLevel;
			float num3 = (float)num2 / (float)num;
			DriftZoneWobbleUpgradePercentage = Mathf.Clamp01(num3);
		}
		else
		{
			int num4;
			int num5;
			if (CarUpgradeStatus.PackFitted == 1)
			{
				num4 = 3;
				num5 = 3;
			}
			else
			{
				num4 = 3;
				num5 = 3;
			}
			// Divisor is 3 stages times 3 levels minus 1 = 8. Example: power stage 2 level 1 gives
			// 4/8 = 0.5, handling stage 1 level 2 gives 2/8 = 0.25, so the fraction is 0.25; more
			// handling than power clamps to 0.
			int num6 = num4 * 3 - 1;
			int num7 = (CarUpgradeStatus.PowerStage - 1) * 3 + CarUpgradeStatus.PowerLevel;
			float num8 = (float)num7 / (float)num6;
			int num9 = num5 * 3 - 1;
			int num10 = (CarUpgradeStatus.HandlingStage - 1) * 3 + CarUpgradeStatus.HandlingLevel;
			float num11 = (float)num10 / (float)num9;
			DriftZoneWobbleUpgradePercentage = Mathf.Clamp01(num8 - num11);
		}
		// The wobble range always starts at UpgradesMin, even under tuning packs where
		// GetMinUpgrades would give UpgradesProPackMax.
		CarUpgradeParams minWobbleUpgrades = GetMinWobbleUpgrades();
		CarUpgradeParams maxWobbleUpgrades = GetMaxWobbleUpgrades();
		DriftZoneWobbleIntervalMin = Mathf.Lerp(minWobbleUpgrades.DriftZoneWobbleIntervalMin, maxWobbleUpgrades.DriftZoneWobbleIntervalMin, DriftZoneWobbleUpgradePercentage);
		DriftZoneWobbleIntervalMax = Mathf.Lerp(minWobbleUpgrades.DriftZoneWobbleIntervalMax, maxWobbleUpgrades.DriftZoneWobbleIntervalMax, DriftZoneWobbleUpgradePercentage);
		DriftZoneWobbleScaleMin = Mathf.Lerp(minWobbleUpgrades.DriftZoneWobbleScaleMin, maxWobbleUpgrades.DriftZoneWobbleScaleMin, DriftZoneWobbleUpgradePercentage);
		DriftZoneWobbleScaleMax = Mathf.Lerp(minWobbleUpgrades.DriftZoneWobbleScaleMax, maxWobbleUpgrades.DriftZoneWobbleScaleMax, DriftZoneWobbleUpgradePercentage);
	}

	/// <summary>
	/// Order matters: the four progress fractions feed the blends and the steering fraction, and
	/// the straight-zone fraction and curve end times computed here are reused further down for the
	/// gear tables.
	/// </summary>
	private void UpdateUpgradeVars()
	{
		UpgradeClassParams classParams = GetClassParams();
		PowerUpgradePercentage = GetUpgradePercentage(classParams, CarUpgradeStatus.PowerStage, CarUpgradeStatus.PowerLevel);
		WeightUpgradePercentage = GetUpgradePercentage(classParams, CarUpgradeStatus.WeightStage, CarUpgradeStatus.WeightLevel);
		HandlingUpgradePercentage = GetUpgradePercentage(classParams, CarUpgradeStatus.HandlingStage, CarUpgradeStatus.HandlingLevel);
		BrakingUpgradePercentage = GetUpgradePercentage(classParams, CarUpgradeStatus.BrakingStage, CarUpgradeStatus.BrakingLevel);
		// Example: with a ratio of 0.7, full power and no weight progress give 0.7.
		StraightZoneSpeedToTimeUpgradePercentage = PowerUpgradePercentage * Params.Global.PowerToWeightUpgradeRatio + WeightUpgradePercentage * (1f - Params.Global.PowerToWeightUpgradeRatio);
		BrakingForcesUpgradePercentage = BrakingUpgradePercentage * Params.Global.BrakingToWeightUpgradeRatio + WeightUpgradePercentage * (1f - Params.Global.BrakingToWeightUpgradeRatio);
		UpdateInputTimeToSteeringForcePercentageVars(classParams);
		CarUpgradeParams minUpgrades = GetMinUpgrades();
		CarUpgradeParams maxUpgrades = GetMaxUpgrades();
		// The last key time of each speed-to-time curve is read as a top speed in MPH, then
		// blended by the power/weight fraction.
		float curveMaxTime = GetCurveMaxTime(minUpgrades.StraightZoneSpeedToTime);
		float curveMaxTime2 = GetCurveMaxTime(maxUpgrades.StraightZoneSpeedToTime);
		float num = Mathf.Lerp(curveMaxTime, curveMaxTime2, StraightZoneSpeedToTimeUpgradePercentage);
		MaxSpeedMS = num * MathUtils.MPH2MS;
		BrakingForce = Mathf.Lerp(minUpgrades.StraightZoneBrakingForce, maxUpgrades.StraightZoneBrakingForce, BrakingForcesUpgradePercentage);
		HandbrakeForce = Mathf.Lerp(minUpgrades.HandbrakeForce, maxUpgrades.HandbrakeForce, BrakingForcesUpgradePercentage);
		float curveMaxTime3 = GetCurveMaxTime(minUpgrades.InputTimeToSteeringForce);
		float curveMaxTime4 = GetCurveMaxTime(maxUpgrades.InputTimeToSteeringForce);
		TimeToSteeringForceMaxTime = Mathf.Lerp(curveMaxTime3, curveMaxTime4, InputTimeToSteeringForceUpgradePercentage);
		DriftZoneSpeedScale = Mathf.Lerp(minUpgrades.DriftZoneSpeedScale, maxUpgrades.DriftZoneSpeedScale, HandlingUpgradePercentage);
		DriftZoneAccelerationForce = Mathf.Lerp(minUpgrades.DriftZoneAccelerationForce, maxUpgrades.DriftZoneAccelerationForce, HandlingUpgradePercentage);
		// Drift braking mixes braking and handling by BrakingToHandlingUpgradeRatio, unlike drift
		// speed and acceleration, which follow handling alone.
		DriftZoneBrakingForceUpgradePercentage = BrakingUpgradePercentage * Params.Global.BrakingToHandlingUpgradeRatio + HandlingUpgradePercentage * (1f - Params.Global.BrakingToHandlingUpgradeRatio);
		DriftZoneBrakingForce = Mathf.Lerp(minUpgrades.DriftZoneBrakingForce, maxUpgrades.DriftZoneBrakingForce, DriftZoneBrakingForceUpgradePercentage);
		UpdateWobbleVars();
		// Any PackFitted value other than 1, 2 or 3 falls through to the base curve.
		if (CarUpgradeStatus.PackFitted == 3)
		{
			DriftZoneAngleToSpeedMultiplier = classParams.PowerPackDriftZoneAngleToSpeedMultiplier;
		}
		else if (CarUpgradeStatus.PackFitted == 2)
		{
			DriftZoneAngleToSpeedMultiplier = classParams.HandlingPackDriftZoneAngleToSpeedMultiplier;
		}
		else if (CarUpgradeStatus.PackFitted == 1)
		{
			DriftZoneAngleToSpeedMultiplier = classParams.ProPackDriftZoneAngleToSpeedMultiplier;
		}
		else
		{
			DriftZoneAngleToSpeedMultiplier = classParams.BaseDriftZoneAngleToSpeedMultiplier;
		}
		// Takes the first key at or above 0.99 as the perfect start and its neighbours as the
		// great start and perfect end, so the curve needs a key on each side of it.
		for (int i = 0; i < DriftZoneAngleToSpeedMultiplier.length; i++)
		{
			if (DriftZoneAngleToSpeedMultiplier.keys[i].value >= 0.99f)
			{
				DriftZoneGreatAngleStart = DriftZoneAngleToSpeedMultiplier.keys[i - 1].time;
				DriftZonePerfectAngleStart = DriftZoneAngleToSpeedMultiplier.keys[i].time;
				DriftZonePerfectAngleEnd = DriftZoneAngleToSpeedMultiplier.keys[i + 1].time;
				break;
			}
		}
		// Gear fractions of top speed: the five-gear table steps in quarters, the other in fifths;
		// the repeated trailing 1 gives array4 one more bound than there are gears.
		float[] array = new float[6]
		{
			0f,
			0.25f,
			0.5f,
			0.75f,
			1f,
			1f
		};
		float[] array2 = new float[7]
		{
			0f,
			0.2f,
			0.4f,
			0.6f,
			0.8f,
			1f,
			1f
		};
		int numberOfGears = Params.Performance.NumberOfGears;
		// A count of 0 falls back to the class, 5 gears for C and B and 6 for S and A; any count
		// other than 5 uses the fifths table.
		if (numberOfGears == 0)
		{
			switch (Params.Performance.BaseClass)
			{
			case CarPerformanceParams.CarClass.C:
			case CarPerformanceParams.CarClass.B:
				numberOfGears = 5;
				break;
			case CarPerformanceParams.CarClass.S:
			case CarPerformanceParams.CarClass.A:
				numberOfGears = 6;
				break;
			}
		}
		float[] array3 = (numberOfGears != 5) ? array2 : array;
		GearSpeedsMS = new float[array3.Length - 1];
		float[] array4 = new float[array3.Length];
		for (int j = 0; j < GearSpeedsMS.Length; j++)
		{
			// Both the share of top speed and the upgrade blend grow with gear position. Example:
			// fraction 0.5 with an upgrade fraction of 0.8 reads top speed at 0.4 between the min
			// and max curve ends, then halves it.
			float num2 = Mathf.Lerp(curveMaxTime, curveMaxTime2, Mathf.Lerp(0f, StraightZoneSpeedToTimeUpgradePercentage, array3[j])) * MathUtils.MPH2MS;
			GearSpeedsMS[j] = array3[j] * num2;
		}
		// The same speeds kept in MPH for curve lookups, with an extra last entry as the top
		// gear's upper bound.
		for (int k = 0; k < array4.Length; k++)
		{
			float num3 = Mathf.Lerp(curveMaxTime, curveMaxTime2, Mathf.Lerp(0f, StraightZoneSpeedToTimeUpgradePercentage, array3[k]));
			array4[k] = array3[k] * num3;
		}
		GearDuration = new float[GearSpeedsMS.Length];
		// Blended curve time at the gear's upper bound minus that at its lower bound; the last
		// gear pairs the two trailing 1 entries, so its duration comes out 0.
		for (int l = 0; l < GearDuration.Length; l++)
		{
			float num4 = Mathf.Lerp(minUpgrades.StraightZoneSpeedToTime.Evaluate(array4[l]), maxUpgrades.StraightZoneSpeedToTime.Evaluate(array4[l]), StraightZoneSpeedToTimeUpgradePercentage);
			float num5 = Mathf.Lerp(minUpgrades.StraightZoneSpeedToTime.Evaluate(array4[l + 1]), maxUpgrades.StraightZoneSpeedToTime.Evaluate(array4[l + 1]), StraightZoneSpeedToTimeUpgradePercentage);
			GearDuration[l] = num5 - num4;
		}
	}

	/// <summary>
	/// Counts pips reached and divides by total pips minus 1. Example for the base pack with
	/// StagePipIncrement 0 and ProPackPipDrop 0: stage 2 level 1 is 4 pips of 18, giving 4/17; pro
	/// pack stage 1 level 0 gives 9/17.
	/// </summary>
	private float GetUpgradePercentage(UpgradeClassParams classParams, int currentStage, int currentLevel)
	{
		int num = 0;
		if (CarUpgradeStatus.PackFitted == 2 || CarUpgradeStatus.PackFitted == 3)
		{
			int num2 = currentStage - 1;
			int num3 = num2;
			num = num3 * 3 + currentLevel;
			num += num2 * classParams.StagePipIncrement;
			// Tuning packs count from their own start, offset by TuningPackPipIncrement.
			num += classParams.TuningPackPipIncrement;
		}
		else
		{
			int num4 = currentStage - 1;
			int num5 = num4;
			if (CarUpgradeStatus.PackFitted >= 1)
			{
				num5 += 3;
			}
			num = num5 * 3 + currentLevel;
			num += num4 * classParams.StagePipIncrement;
			if (CarUpgradeStatus.PackFitted >= 1)
			{
				// Pro pack stages sit after the three base stages and the two increments between
				// them, less ProPackPipDrop.
				num += 2 * classParams.StagePipIncrement;
				num -= classParams.ProPackPipDrop;
			}
		}
		int totalUpgradeLevels = GetTotalUpgradeLevels(classParams);
		return (float)num / (float)(totalUpgradeLevels - 1);
	}

	/// <summary>
	/// Tuning ceiling per upgrade line: the line a tuning pack leaves out gets 1, other tuning
	/// lines get 3 plus TuningPackPipIncrement, and base or pro pack lines get 9 plus two stage
	/// increments.
	/// </summary>
	private int GetUpdateInputTimeToSteeringForceTuningLevels(UpgradeClassParams classParams, eUpgradeType type)
	{
		if (CarUpgradeStatus.PackFitted == 2 && type == eUpgradeType.Power)
		{
			return 1;
		}
		if (CarUpgradeStatus.PackFitted == 3 && type == eUpgradeType.Handling)
		{
			return 1;
		}
		if (CarUpgradeStatus.PackFitted == 2 || CarUpgradeStatus.PackFitted == 3)
		{
			int num = 1;
			return num * 3 + classParams.TuningPackPipIncrement + 0 * classParams.StagePipIncrement;
		}
		int num2 = 3;
		return num2 * 3 + 2 * classParams.StagePipIncrement;
	}

	/// <summary>
	/// Pips at the end of the base stages; under tuning packs this equals GetTotalUpgradeLevels.
	/// </summary>
	private int GetUpdateInputTimeToSteeringForceBaseLevels(UpgradeClassParams classParams)
	{
		if (CarUpgradeStatus.PackFitted == 2 || CarUpgradeStatus.PackFitted == 3)
		{
			int num = 0;
			int num2 = num * 3 + 3;
			num2 += 0 * classParams.StagePipIncrement;
			return num2 + classParams.TuningPackPipIncrement;
		}
		int num3 = 3;
		return num3 * 3 + 2 * classParams.StagePipIncrement;
	}

	/// <summary>
	/// Tuning packs: 3 plus TuningPackPipIncrement; base and pro packs: six stages of 3, minus
	/// ProPackPipDrop, plus four stage increments.
	/// </summary>
	private int GetTotalUpgradeLevels(UpgradeClassParams classParams)
	{
		if (CarUpgradeStatus.PackFitted == 2 || CarUpgradeStatus.PackFitted == 3)
		{
			int num = 1;
			return num * 3 + classParams.TuningPackPipIncrement + 0 * classParams.StagePipIncrement;
		}
		int num2 = 6;
		return num2 * 3 - classParams.ProPackPipDrop + 4 * classParams.StagePipIncrement;
	}

	/// <summary>
	/// Time of the last key, the largest input the curve covers.
	/// </summary>
	private float GetCurveMaxTime(AnimationCurve curve)
	{
		return curve.keys[curve.length - 1].time;
	}

	/// <summary>
	/// Always the base minimum, whatever pack is fitted.
	/// </summary>
	public CarUpgradeParams GetMinWobbleUpgrades()
	{
		return Params.Performance.UpgradesMin;
	}

	public CarUpgradeParams GetMaxWobbleUpgrades()
	{
		if (CarUpgradeStatus.PackFitted == 2)
		{
			return Params.Performance.UpgradesHandlingPackMax;
		}
		if (CarUpgradeStatus.PackFitted == 3)
		{
			return Params.Performance.UpgradesPowerPackMax;
		}
		return Params.Performance.UpgradesProPackMax;
	}

	/// <summary>
	/// Tuning packs begin where the pro pack ends.
	/// </summary>
	public CarUpgradeParams GetMinUpgrades()
	{
		if (CarUpgradeStatus.PackFitted == 2 || CarUpgradeStatus.PackFitted == 3)
		{
			return Params.Performance.UpgradesProPackMax;
		}
		return Params.Performance.UpgradesMin;
	}

	/// <summary>
	/// Base and pro packs share UpgradesProPackMax as their ceiling.
	/// </summary>
	public CarUpgradeParams GetMaxUpgrades()
	{
		if (CarUpgradeStatus.PackFitted == 2)
		{
			return Params.Performance.UpgradesHandlingPackMax;
		}
		if (CarUpgradeStatus.PackFitted == 3)
		{
			return Params.Performance.UpgradesPowerPackMax;
		}
		return Params.Performance.UpgradesProPackMax;
	}

	public float GetStraightZoneAccelerationForce(float speedMPH)
	{
		float straightZoneAccelerationForce = GetStraightZoneAccelerationForce(GetMinUpgrades().StraightZoneSpeedToTime, speedMPH);
		float straightZoneAccelerationForce2 = GetStraightZoneAccelerationForce(GetMaxUpgrades().StraightZoneSpeedToTime, speedMPH);
		return Mathf.Lerp(straightZoneAccelerationForce, straightZoneAccelerationForce2, StraightZoneSpeedToTimeUpgradePercentage);
	}

	/// <summary>
	/// The curve maps speed in MPH to time, so this is 0.5 m/s divided by the time taken to gain
	/// it. Example: a rise of 0.25 over that step gives 2; a flat or falling step gives 0.
	/// </summary>
	private float GetStraightZoneAccelerationForce(AnimationCurve curve, float speedMPH)
	{
		float num = 0.5f;
		float num2 = curve.Evaluate(speedMPH);
		float num3 = curve.Evaluate(speedMPH + num * MathUtils.MS2MPH);
		float num4 = num3 - num2;
		return (!(num4 > 0f)) ? 0f : (num / num4);
	}

	/// <summary>
	/// Steering force for how long the input has been held, blended by the steering fraction.
	/// </summary>
	public float GetInputTimeToSteeringForce(float heldTime)
	{
		float a = GetMinUpgrades().InputTimeToSteeringForce.Evaluate(heldTime);
		float b = GetMaxUpgrades().InputTimeToSteeringForce.Evaluate(heldTime);
		return Mathf.Lerp(a, b, InputTimeToSteeringForceUpgradePercentage);
	}

	/// <summary>
	/// The absolute angle gives both drift directions the same tension; the blend follows handling
	/// progress.
	/// </summary>
	public float GetDriftZoneSpringTension(float driftAngle)
	{
		float time = Mathf.Abs(driftAngle);
		float a = GetMinUpgrades().DriftZoneAngleToSpringTension.Evaluate(time);
		float b = GetMaxUpgrades().DriftZoneAngleToSpringTension.Evaluate(time);
		return Mathf.Lerp(a, b, HandlingUpgradePercentage);
	}

	/// <summary>
	/// Handling and power packs have 1 stage; every other value gives 3.
	/// </summary>
	public static int GetNumStages(int proPackLevel)
	{
		if (proPackLevel == 2 || proPackLevel == 3)
		{
			return 1;
		}
		if (proPackLevel == 1)
		{
			return 3;
		}
		return 3;
	}

	/// <summary>
	/// Per-class upgrade tuning; a base class other than A, B, C or S yields null.
	/// </summary>
	private UpgradeClassParams GetClassParams()
	{
		if (Params.Performance.BaseClass == CarPerformanceParams.CarClass.A)
		{
			return Params.Global.ClassAUpgradeParams;
		}
		if (Params.Performance.BaseClass == CarPerformanceParams.CarClass.B)
		{
			return Params.Global.ClassBUpgradeParams;
		}
		if (Params.Performance.BaseClass == CarPerformanceParams.CarClass.C)
		{
			return Params.Global.ClassCUpgradeParams;
		}
		if (Params.Performance.BaseClass == CarPerformanceParams.CarClass.S)
		{
			return Params.Global.ClassSUpgradeParams;
		}
		return null;
	}

	public enum eCarUpgradePack
	{
		BasePack,
		ProPack,
		TuningPack
	}

	/// <summary>
	/// Names for the PackFitted values compared throughout this class.
	/// </summary>
	public enum ePacksFitted
	{
		BASEPACK = BasePack,
		PROPACK = ProPack,
		HANDLINGPACK = HandlingPack,
		POWERPACK = PowerPack
	}
}
