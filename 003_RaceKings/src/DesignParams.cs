/*
 * Holds designer-facing car tuning inputs (0–60 and 60–0 times, weight, 0–10 drift and feel
 * sliders, upgrade speeds) and turns them into physics values for each upgrade status.
 * CopyValuesFrom sets Class from the linked CarParams' base class; Class then selects both the pip
 * tables and the progression ranges used by the getters. Most force getters scale a slider by
 * MaximumPip for the status, round it to an integer pip, and pass that pip through a linear map in
 * Formulae. GetGlobalPerformanceScore blends four clamped sub-scores, two of which read CarParams
 * and fall back to 0 when it is null.
 */
using System;
using UnityEngine;

/// <summary>
/// Configuration for vehicle design and force calculations
/// </summary>
[Serializable]
public class DesignParams
{
	/// <summary>
	/// Upgrade stage passed to the getters; it picks the pip ceiling and how much of the
	/// acceleration reduction applies.
	/// </summary>
	public enum Statuses
	{
		BASE = 0,
		PROPACK = 1,
		TUNINGPACK = 2,
	}

	public enum WeightClassificationTypes
	{
		LIGHT = 0,
		AVERAGE = 1,
		HEAVY = 2,
	}

	public enum TightnessClassificationTypes
	{
		SOFT = 0,
		MEDIUM = 1,
		HARD = 2,
	}

	/// <summary>
	/// GetStraightZoneSpeedToTime turns these into fifth-steps 1..5 of a progression range, and
	/// GetSpeedScore into multipliers on the acceleration time.
	/// </summary>
	public enum UpgradeSpeed
	{
		VERY_SLOW = 0,
		SLOW = 1,
		NORMAL = 2,
		FAST = 3,
		VERY_FAST = 4
	}

	/// <summary>
	/// Acceleration time from 0 to 60 mph; drives suggestedClass, EvaluateAcceleration,
	/// GetStraightZoneSpeedToTime and GetSpeedScore, where a smaller value always means a faster
	/// car.
	/// </summary>
	public float Acc0_60_mph;

	/// <summary>
	/// This and Enginerpm are copied and compared by CopyValuesFrom and IsDifferent but feed no
	/// formula in this class.
	/// </summary>
	public int Enginebhp;

	public int Enginerpm;

	/// <summary>
	/// Braking time from 60 to 0 mph; EvaluateBraking accepts 1.5–4.5 and
	/// GetStraightZoneBrakingPerformance turns it into a 0–10 rating.
	/// </summary>
	public float Brk60_0_mph;

	/// <summary>
	/// Compared inclusively against Formulae.WeightLight (1300) and WeightMedium (1600) to give
	/// WeightClassification.
	/// </summary>
	public int WeightKg;

	/// <summary>
	/// Read as a 0–10 slider by the /10 in GetHandbrakeForce and GetBrakingScore; nothing here
	/// clamps it, so values above 10 push the pip past MaximumPip.
	/// </summary>
	public float HandbrakePerformance = 5.0f;

	public float DriftSpeed = 5.0f;

	public float DriftAcceleration = 5.0f;

	/// <summary>
	/// Inverted before use: GetDriftZoneBrakingForce feeds 10 minus this value into the pip, so
	/// higher punishment means a lower pip and a larger braking force.
	/// </summary>
	public float DriftPunishment = 5.0f;

	/// <summary>
	/// Only input to EvaluateInputTimeToSteeringForce.
	/// </summary>
	public float HeavyFeeling = 5.0f;

	/// <summary>
	/// Sets TightnessClassification and is also the argument of whichever spring-tension equation
	/// that class selects.
	/// </summary>
	public float TightnessFeeling = 5.0f;

	public UpgradeSpeed BaseToPropackUpgradeSpeed = UpgradeSpeed.NORMAL;
	
	public UpgradeSpeed PropackToTuningPackUpgradeSpeed = UpgradeSpeed.NORMAL;
	
	public string Commentary = string.Empty;

	public string DebugCarVariantColor = "Blue";
	
	/// <summary>
	/// Overwritten by CopyValuesFrom from CarParams.Performance.BaseClass, not from suggestedClass;
	/// every pip table and progression range switches on it.
	/// </summary>
	public CarPerformanceParams.CarClass Class;

	/// <summary>
	/// May be null, in which case the drifting and punishment scores count as 0.
	/// </summary>
	public CarParams CarParams;

    public static class Formulae
    {
		/// <summary>
		/// Clamp bounds of GetStraightZoneSpeedToTime; EvaluateAcceleration tests the same two
		/// numbers as literals.
		/// </summary>
		public const float StraightZoneSpeedToTimeMin = 1.25f;
		
		public const float StraightZoneSpeedToTimeMax = 7.6f;

		/// <summary>
		/// Inclusive upper bounds for SOFT and MEDIUM in TightnessClassification; anything above
		/// 7.5 is HARD.
		/// </summary>
		public const float TightnessSoft = 3.75f;
		
		public const float TightnessMedium = 7.5f;
				
		public const float WeightLight = 1300;

		public const float WeightMedium = 1600;
		
		public const float HandbrakeForcePipvalueMin = 2000.0f;

		public const float HandbrakeForcePipvalueMax = 6500.0f;
		
		public const float StraightZoneBrakingForcePipvalueMin = 5.0f;

		public const float StraightZoneBrakingForcePipvalueMax = 15.0f;
		
		public const float DriftZoneSpeedScalePipvalueMin = 0.8f;

		public const float DriftZoneSpeedScalePipvalueMax = 0.88f;
		
		public const float DriftZoneAccelerationForcePipvalueMin = 2.0f;

		public const float DriftZoneAccelerationForcePipvalueMax = 5.0f;
		
		public const float DriftZoneBrakingForcePipvalueMin = 30.0f;

		public const float DriftZoneBrakingForcePipvalueMax = 3.0f;
		
		/// <summary>
		/// Five linear maps of TightnessFeeling chosen by GetDriftZoneAngleToSpringTension; for
		/// example Eq1 gives 6.0 at tightness 10 and Eq3 gives 1.4 at tightness 2.
		/// </summary>
		public static float DriftZoneAngleToSpringTensionEq1(float zTightness) 
		{
			return 0.1f*zTightness + 5.0f;
		}

		public static float DriftZoneAngleToSpringTensionEq2(float zTightness)
		{
			return -0.05f*zTightness + 2.5f;
		}

		public static float DriftZoneAngleToSpringTensionEq3(float zTightness) 
		{
			return -0.05f*zTightness + 1.5f;
		}
		
		public static float DriftZoneAngleToSpringTensionEq4(float zTightness) 
		{
			return 0.1f*zTightness + 4;
		}

		public static float DriftZoneAngleToSpringTensionEq5(float zTightness)
		{
			return 0.1f*zTightness + 3;
		}

		/// <summary>
		/// Pip 0 gives 1000 and pip 53, the largest ceiling in the tables, gives about 5000
		/// (75.4717 × 53 ≈ 4000).
		/// </summary>
		public static float EvaluatePipHandbrakeForce(int zPip)
		{
			return 75.4717f*zPip + 1000;
		}

		/// <summary>
		/// Spans 5 at pip 0 to about 15 at pip 53.
		/// </summary>
		public static float EvaluatePipStraightZoneBrakingForce(int zPip) 
		{
			return 0.1886792f*zPip + 5;
		}

		/// <summary>
		/// Pip 0 gives 0.8 and pip 34 gives about 0.94.
		/// </summary>
		public static float EvaluatePipDriftZoneSpeedScale(int zPip) 
		{
			return 0.004117647f*zPip + 0.8f;
		}

		/// <summary>
		/// Spans 2 at pip 0 to about 5 at pip 53.
		/// </summary>
		public static float EvaluatePipDriftZoneAccelerationForce(int zPip) 
		{
			return 0.05660377f*zPip + 2;
		}

		public static float EvaluatePipDriftZoneBrakingForce(int zPip)
		{
			// Falls as the pip rises: 15 at pip 0, about 5 at pip 53.
			return -0.1886792f*zPip + 15;
		}

		/// <summary>
		/// HeavyFeeling 0 gives 0.8, 5 gives 0.5 and 10 gives 0.2, so a heavier feel yields a
		/// smaller value.
		/// </summary>
		public static float EvaluateInputTimeToSteeringForce(float zWeight)
		{
			return -0.06f*zWeight + 0.8f;
		}
    }

	/// <summary>
	/// Keeps the field-initializer defaults; DesignParamsContainer builds its instance this way,
	/// leaving Class at its enum default until CopyValuesFrom runs.
	/// </summary>
	public DesignParams(){}
	
	public DesignParams(DesignParams designParams, CarParams carParams)
	{
		CopyValuesFrom(designParams, carParams);
	}
	
	/// <summary>
	/// Copies the tuning fields only; Commentary, DebugCarVariantColor and the source's Class are
	/// not copied. carParams must be non-null because its Performance.BaseClass is read to reset
	/// Class.
	/// </summary>
	public void CopyValuesFrom(DesignParams designParams, CarParams carParams)
	{
		this.Acc0_60_mph = designParams.Acc0_60_mph;

		this.Brk60_0_mph = designParams.Brk60_0_mph;

		this.Enginebhp = designParams.Enginebhp;

		this.Enginerpm = designParams.Enginerpm;

		this.WeightKg = designParams.WeightKg;

		this.HandbrakePerformance = designParams.HandbrakePerformance;

		this.DriftSpeed = designParams.DriftSpeed;

		this.DriftAcceleration = designParams.DriftAcceleration;

		this.DriftPunishment = designParams.DriftPunishment;

		this.HeavyFeeling = designParams.HeavyFeeling;

		this.TightnessFeeling = designParams.TightnessFeeling;

		this.BaseToPropackUpgradeSpeed = designParams.BaseToPropackUpgradeSpeed;
		this.PropackToTuningPackUpgradeSpeed = designParams.PropackToTuningPackUpgradeSpeed;

		this.CarParams = carParams;
		Class = this.CarParams.Performance.BaseClass;
	}

	/// <summary>
	/// Checks exactly the fields CopyValuesFrom copies, with exact float equality; Class, CarParams
	/// and the two strings are ignored.
	/// </summary>
	public bool IsDifferent(DesignParams designParams)
	{
		if (this.Acc0_60_mph != designParams.Acc0_60_mph) return true;

		if (this.Brk60_0_mph != designParams.Brk60_0_mph) return true;

		if (this.Enginebhp != designParams.Enginebhp) return true;

		if (this.Enginerpm != designParams.Enginerpm) return true;

		if (this.WeightKg != designParams.WeightKg) return true;

		if (this.HandbrakePerformance != designParams.HandbrakePerformance) return true;

		if (this.DriftSpeed != designParams.DriftSpeed) return true;

		if (this.DriftAcceleration != designParams.DriftAcceleration) return true;

		if (this.DriftPunishment != designParams.DriftPunishment) return true;

		if (this.HeavyFeeling != designParams.HeavyFeeling) return true;

		if (this.TightnessFeeling != designParams.TightnessFeeling) return true;

		if (this.BaseToPropackUpgradeSpeed != designParams.BaseToPropackUpgradeSpeed) return true;
		
		if (this.PropackToTuningPackUpgradeSpeed != designParams.PropackToTuningPackUpgradeSpeed) return true;

		return false;
	}

	/// <summary>
	/// Inclusive thresholds on the 0–60 time: 3.0 gives S, 3.5 gives A, 5.0 gives B and 5.01 gives
	/// C.
	/// </summary>
	public CarPerformanceParams.CarClass suggestedClass
	{
		get 
		{
			if (this.Acc0_60_mph <= 3)
			{
				return CarPerformanceParams.CarClass.S;
			}
			else if (this.Acc0_60_mph <= 4)
			{
				return CarPerformanceParams.CarClass.A;
			}
			else if (this.Acc0_60_mph <= 5)
			{
				return CarPerformanceParams.CarClass.B;
			}
			else
			{
				return CarPerformanceParams.CarClass.C;
			}
		}
	}
	
	public string GetSuggestedClass()
	{
		return this.suggestedClass.ToString();
	}
	
	/// <summary>
	/// Outside 1.25–7.6 seconds the result is "Not valid"; otherwise 4.2 gives "B class".
	/// </summary>
	public string EvaluateAcceleration()
	{
		if (this.Acc0_60_mph < 1.25f) 
		{
			return "Not valid";
		}
		else if (this.Acc0_60_mph > 7.6f)
		{
			return "Not valid";
		}
		else
		{
			return this.suggestedClass.ToString() + " class";
		}
	}
	
	int MinimumPip(Statuses upgradeStatus)
	{
		switch(upgradeStatus)
		{
			case Statuses.BASE:
				return MinimumPipValueBase;
			case Statuses.PROPACK:
				return MinimumPipValueProPack;
			case Statuses.TUNINGPACK:
				return MinimumPipValueTuningPack;
			default:
				return 0;
		}
	}
	
	/// <summary>
	/// Ceiling used by every pip getter: the slider's 0–10 range maps onto 0..this value; an
	/// unknown status falls back to 53.
	/// </summary>
	int MaximumPip(Statuses upgradeStatus)
	{
		switch(upgradeStatus)
		{
			case Statuses.BASE:
				return MaximumPipValueBase;
			case Statuses.PROPACK:
				return MaximumPipValueProPack;
			case Statuses.TUNINGPACK:
				return MaximumPipValueTuningPack;
			default:
				return 53;
		}
	}
	
	/// <summary>
	/// The six pip tables give bands per class and status; for class B, BASE spans 10–19, PROPACK
	/// 20–34 and TUNINGPACK 35–38. Any other class value yields 0.
	/// </summary>
	int MinimumPipValueBase
	{
		get
		{
			switch(this.Class)
			{
				case CarPerformanceParams.CarClass.C:
					return 0;
				case CarPerformanceParams.CarClass.B:
					return 10;
				case CarPerformanceParams.CarClass.A:
					return 20;
				case CarPerformanceParams.CarClass.S:
					return 25;
				default:
					return 0;
			}
		}
	}
	
	int MaximumPipValueBase
	{
		get
		{
			switch(this.Class)
			{
				case CarPerformanceParams.CarClass.C:
					return 9;
				case CarPerformanceParams.CarClass.B:
					return 19;
				case CarPerformanceParams.CarClass.A:
					return 29;
				case CarPerformanceParams.CarClass.S:
					return 34;
				default:
					return 0;
			}
		}
	}
	
	int MinimumPipValueProPack
	{
		get
		{
			switch(this.Class)
			{
				case CarPerformanceParams.CarClass.C:
					return 10;
				case CarPerformanceParams.CarClass.B:
					return 20;
				case CarPerformanceParams.CarClass.A:
					return 30;
				case CarPerformanceParams.CarClass.S:
					return 35;
				default:
					return 0;
			}
		}
	}
	
	int MaximumPipValueProPack
	{
		get
		{
			switch(this.Class)
			{
				case CarPerformanceParams.CarClass.C:
					return 24;
				case CarPerformanceParams.CarClass.B:
					return 34;
				case CarPerformanceParams.CarClass.A:
					return 44;
				case CarPerformanceParams.CarClass.S:
					return 49;
				default:
					return 0;
			}
		}
	}
	
	int MinimumPipValueTuningPack
	{
		get
		{
			switch(this.Class)
			{
				case CarPerformanceParams.CarClass.C:
					return 25;
				case CarPerformanceParams.CarClass.B:
					return 35;
				case CarPerformanceParams.CarClass.A:
					return 45;
				case CarPerformanceParams.CarClass.S:
					return 50;
				default:
					return 0;
			}
		}
	}
	
	int MaximumPipValueTuningPack
	{
		get
		{
			switch(this.Class)
			{
				case CarPerformanceParams.CarClass.C:
					return 28;
				case CarPerformanceParams.CarClass.B:
					return 38;
				case CarPerformanceParams.CarClass.A:
					return 48;
				case CarPerformanceParams.CarClass.S:
					return 53;
				default:
					return 0;
			}
		}
	}

	/// <summary>
	/// Reduces the 0–60 time by a per-stage fraction. For class B with both speeds NORMAL, ProPack
	/// takes 0.25 + 3 × (0.10 / 5) = 0.31 and tuning takes 0.10 + 3 × 0.02 = 0.16. An Acc0_60_mph
	/// of 4.5 then gives 4.5 at BASE, 3.105 at PROPACK and 4.5 × 0.53 = 2.385 at TUNINGPACK, each
	/// clamped to 1.25–7.6.
	/// </summary>
	public float GetStraightZoneSpeedToTime(Statuses upgradeStatus)
	{
		float flMinValue;
		float flMaxValue;

		Vector2 vec2 = this.ProgressionSpeedDependingOnClassBaseToPropack;

		flMinValue = vec2.x;
		flMaxValue = vec2.y;

		// VERY_SLOW picks 1/5 of the span above the minimum and VERY_FAST all 5/5, landing on the
		// range maximum; an unmatched value keeps 1.
		int iXth = 1;

		if (BaseToPropackUpgradeSpeed == UpgradeSpeed.VERY_FAST)
		{
			iXth = 5;
		}
		else
		if (BaseToPropackUpgradeSpeed == UpgradeSpeed.FAST)
		{
			iXth = 4;
		}
		else
		if (BaseToPropackUpgradeSpeed == UpgradeSpeed.NORMAL)
		{
			iXth = 3;
		}
		else
		if (BaseToPropackUpgradeSpeed == UpgradeSpeed.SLOW)
		{
			iXth = 2;
		}
		else
		if (BaseToPropackUpgradeSpeed == UpgradeSpeed.VERY_SLOW)
		{
			iXth = 1;
		}

		float flMinValuePro = flMinValue + iXth*((flMaxValue-flMinValue)/5);

		Vector2 vec22 = this.ProgressionSpeedDependingOnClassPropackToTuning;
		
		float flMinValue2 = vec22.x;
		float flMaxValue2 = this.ProgressionSpeedDependingOnClassPropackToTuning.y;

		int iXth2 = 1;
		
		if (PropackToTuningPackUpgradeSpeed == UpgradeSpeed.VERY_FAST)
		{
			iXth2 = 5;
		}
		else
		if (PropackToTuningPackUpgradeSpeed == UpgradeSpeed.FAST)
		{
			iXth2 = 4;
		}
		else
		if (PropackToTuningPackUpgradeSpeed == UpgradeSpeed.NORMAL)
		{
			iXth2 = 3;
		}
		else
		if (PropackToTuningPackUpgradeSpeed == UpgradeSpeed.SLOW)
		{
			iXth2 = 2;
		}
		else
		if (PropackToTuningPackUpgradeSpeed == UpgradeSpeed.VERY_SLOW)
		{
			iXth2 = 1;
		}

		float flMinValueTuning = flMinValue2 + iXth2*((flMaxValue2-flMinValue2)/5);
		
		// BASE, and any status not listed, applies no reduction, so only the clamp acts on the raw
		// time.
		float flPercentage = 0;
		switch(upgradeStatus)
		{
			case Statuses.PROPACK:
				flPercentage = flMinValuePro;
				break;
			case Statuses.TUNINGPACK:
				// TUNINGPACK stacks both reductions rather than replacing the ProPack one.
				flPercentage = flMinValuePro + flMinValueTuning;
				break;
		}
				
		return Mathf.Clamp(this.Acc0_60_mph * (1 - flPercentage), Formulae.StraightZoneSpeedToTimeMin, Formulae.StraightZoneSpeedToTimeMax);
	}

	public float GetInputTimeToSteeringForce()
	{
		return DesignParams.Formulae.EvaluateInputTimeToSteeringForce(this.HeavyFeeling);
	}

	/// <summary>
	/// Chooses a spring-tension equation from the weight class and tightness class. For example,
	/// 1500 kg is AVERAGE and TightnessFeeling 8 is HARD, which gives Eq4: 0.1 × 8 + 4 = 4.8.
	/// </summary>
	public float GetDriftZoneAngleToSpringTension()
	{
		switch (WeightClassification)
		{
			case WeightClassificationTypes.LIGHT:
				switch (TightnessClassification)
				{
					case TightnessClassificationTypes.SOFT:
						return Formulae.DriftZoneAngleToSpringTensionEq3(TightnessFeeling);

					case TightnessClassificationTypes.MEDIUM:
						return Formulae.DriftZoneAngleToSpringTensionEq2(TightnessFeeling);

					case TightnessClassificationTypes.HARD:
						return Formulae.DriftZoneAngleToSpringTensionEq1(TightnessFeeling);
				}

			break;
			case WeightClassificationTypes.AVERAGE:
					switch (TightnessClassification)
					{
						case TightnessClassificationTypes.SOFT:
							return Formulae.DriftZoneAngleToSpringTensionEq2(TightnessFeeling);

						case TightnessClassificationTypes.MEDIUM:
							return Formulae.DriftZoneAngleToSpringTensionEq2(TightnessFeeling);

						case TightnessClassificationTypes.HARD:
							return Formulae.DriftZoneAngleToSpringTensionEq4(TightnessFeeling);
					}
				break;
			case WeightClassificationTypes.HEAVY:
					switch (TightnessClassification)
					{
						case TightnessClassificationTypes.SOFT:
							return Formulae.DriftZoneAngleToSpringTensionEq3(TightnessFeeling);

						case TightnessClassificationTypes.MEDIUM:
							return Formulae.DriftZoneAngleToSpringTensionEq2(TightnessFeeling);

						case TightnessClassificationTypes.HARD:
							return Formulae.DriftZoneAngleToSpringTensionEq5(TightnessFeeling);
					}
				break;
		}

		// Reached only for classification values outside the three named ones, which the two
		// classification properties never return.
		return 5.5f;
			
	}

	/// <summary>
	/// The pip is round(HandbrakePerformance × ceiling / 10). At 5 with class A ProPack (ceiling
	/// 44) the pip is 22 and the force is about 2660. Mathf.RoundToInt rounds halves to even, so
	/// 26.5 becomes 26.
	/// </summary>
	public float GetHandbrakeForce(Statuses upgradeStatus)
	{
		int iPip = Mathf.RoundToInt(HandbrakePerformance * (MaximumPip(upgradeStatus)) / 10f);

		float flHandbrakeForce = DesignParams.Formulae.EvaluatePipHandbrakeForce(iPip);

		return flHandbrakeForce;
	}

	/// <summary>
	/// Linear in the braking time: 1.5 s gives 10, 3.0 s about 7.69, and 8 s or more is clamped to
	/// 0.
	/// </summary>
	public float GetStraightZoneBrakingPerformance()
	{
		return Mathf.Clamp(-1.538462f * this.Brk60_0_mph + 12.30769f, 0f, 10f);
	}

	/// <summary>
	/// A rating of 7.69 with the class S TUNINGPACK ceiling of 53 gives 40.77, rounded to pip 41,
	/// and a force of about 12.74.
	/// </summary>
	public float GetStraightZoneBrakingForce(Statuses upgradeStatus)
	{
		int iPip = Mathf.RoundToInt(this.GetStraightZoneBrakingPerformance() * MaximumPip(upgradeStatus) / 10f);
		
		float flStraightZoneBrakingForce = DesignParams.Formulae.EvaluatePipStraightZoneBrakingForce(iPip);
		
		return flStraightZoneBrakingForce;
	}

	/// <summary>
	/// DriftSpeed 5 with the class C BASE ceiling of 9 gives 4.5, which rounds to even as pip 4 and
	/// yields about 0.8165.
	/// </summary>
	public float GetDriftZoneSpeedScale(Statuses upgradeStatus)
	{
		int iPip = Mathf.RoundToInt(this.DriftSpeed * MaximumPip(upgradeStatus) / 10f);

		float flDriftZoneSpeedScale = DesignParams.Formulae.EvaluatePipDriftZoneSpeedScale(iPip);

		return flDriftZoneSpeedScale;
	}

	public float GetDriftZoneAccelerationForce(Statuses upgradeStatus)
	{
		int iPip = Mathf.RoundToInt(DriftAcceleration * MaximumPip(upgradeStatus) / 10f);

		float flDriftZoneAccelerationForce = DesignParams.Formulae.EvaluatePipDriftZoneAccelerationForce(iPip);

		return flDriftZoneAccelerationForce;
	}

	/// <summary>
	/// Punishment 2 with a ceiling of 53 gives 8 × 53 / 10 = 42.4, rounded to pip 42, and a force
	/// of about 7.08; punishment 10 always gives pip 0 and 15.
	/// </summary>
	public float GetDriftZoneBrakingForce(Statuses upgradeStatus)
	{
		int iPip = Mathf.RoundToInt(((10f - this.DriftPunishment) * MaximumPip(upgradeStatus)) / 10f);
		
		float flDriftZoneBrakingForce = DesignParams.Formulae.EvaluatePipDriftZoneBrakingForce(iPip);
		
		return flDriftZoneBrakingForce;
	}

	/// <summary>
	/// Bands are inclusive at their upper edge: 1.8 is "Excellent" and 2.4 is "Modern"; below 1.5
	/// or above 4.5 it is "Not Valid".
	/// </summary>
	public string EvaluateBraking()
	{
		if (this.Brk60_0_mph < 1.5f) 
		{
			return "Not Valid";
		}
		else if (this.Brk60_0_mph <= 1.8f)
		{
			return "Excellent";
		}
		else if (this.Brk60_0_mph <= 2.4f)
		{
			return "Modern";
		}
		else if (this.Brk60_0_mph <= 3.9f)
		{
			return "Average";
		}
		else if (this.Brk60_0_mph <= 4.5)
		{
			return "Old";
		}
		else
		{
			return "Not Valid";
		}
	}

	public WeightClassificationTypes WeightClassification
	{
		get
		{
			if (this.WeightKg <= Formulae.WeightLight) 
			{
				return WeightClassificationTypes.LIGHT;
			}
			else if (this.WeightKg <= Formulae.WeightMedium)
			{
				return WeightClassificationTypes.AVERAGE;
			}
			else
			{
				return WeightClassificationTypes.HEAVY;
			}
		}
	}

	public TightnessClassificationTypes TightnessClassification
	{
		get
		{
			if (this.TightnessFeeling <= Formulae.TightnessSoft) 
			{
				return TightnessClassificationTypes.SOFT;
			}
			else if (this.TightnessFeeling <= Formulae.TightnessMedium)
			{
				return TightnessClassificationTypes.MEDIUM;
			}
			else
			{
				return TightnessClassificationTypes.HARD;
			}
		}
	}

	/// <summary>
	/// Maps weight linearly, so 1300 kg gives about 4.71 and 1600 kg about 6.47; values are floored
	/// at 0, and the 9999 cap is effectively never reached. The result is returned as a string.
	/// </summary>
	public string EstimateHeavyFeeling()
	{
		return (Mathf.Clamp(0.005882353f * this.WeightKg - 2.941176f, 0f, 9999f)).ToString();
	}

	public string EvaluateWeight()
	{
		return this.WeightClassification.ToString();
	}
	
	/// <summary>
	/// The weights 0.30, 0.15, 0.45 and 0.10 sum to 1, and every sub-score is clamped to 0–1, so
	/// the result lies between 0 and 1000.
	/// </summary>
	public int GetGlobalPerformanceScore()
	{
		float flSpeed = this.GetSpeedScore();
		float flSpeedMultiplier = 0.30f;
		float flBraking = this.GetBrakingScore();
		float flBrakingMultiplier = 0.15f;
		float flDrifting = this.GetDriftingScore();
		float flDriftingMultiplier = 0.45f;
		float flPunishment = this.GetPunishmentScore();
		float flPunishmentMultiplier = 0.10f;

		float flResult = 0;
		flResult += flSpeed * flSpeedMultiplier;
		flResult += flBraking * flBrakingMultiplier;
		flResult += flDrifting * flDriftingMultiplier;
		flResult += flPunishment * flPunishmentMultiplier;
		
		return Mathf.RoundToInt(flResult * 1000);
	}
	
	/// <summary>
	/// Fast upgrade speeds shrink the time and so raise the score. Acc 4 with FAST then NORMAL
	/// gives 3.6, which maps to about 0.498; a time of 1 maps to 1 and about 6.18 maps to 0.
	/// </summary>
	private float GetSpeedScore()
	{
		float flResult = 0;
		// Acceleration
		flResult += Acc0_60_mph;

		if 		(this.BaseToPropackUpgradeSpeed == UpgradeSpeed.VERY_FAST) 	flResult *= 0.75f;
		else if (this.BaseToPropackUpgradeSpeed == UpgradeSpeed.FAST) 		flResult *= 0.9f;
		else if (this.BaseToPropackUpgradeSpeed == UpgradeSpeed.SLOW) 		flResult *= 1.1f;
		else if (this.BaseToPropackUpgradeSpeed == UpgradeSpeed.VERY_SLOW) 	flResult *= 1.25f;

		if 		(this.PropackToTuningPackUpgradeSpeed == UpgradeSpeed.VERY_FAST) 	flResult *= 0.8f;
		else if (this.PropackToTuningPackUpgradeSpeed == UpgradeSpeed.FAST) 		flResult *= 0.95f;
		else if (this.PropackToTuningPackUpgradeSpeed == UpgradeSpeed.SLOW) 		flResult *= 1.05f;
		else if (this.PropackToTuningPackUpgradeSpeed == UpgradeSpeed.VERY_SLOW) 	flResult *= 1.1f;

		flResult = -0.1930502f * flResult + 1.19305f;

		return Mathf.Clamp01(flResult);
	}
	
	/// <summary>
	/// Braking time 1.5 scores 1 and 4.5 scores 0; handbrake counts twice as much. Brk 3.0 (0.5)
	/// with handbrake 5 (0.5) gives 0.5.
	/// </summary>
	private float GetBrakingScore()
	{
		// Braking
		float flBraking = -0.333333f * this.Brk60_0_mph + 1.5f;
		float flHandbrake = this.HandbrakePerformance / 10;

		return Mathf.Clamp01(flBraking * 0.33334f + flHandbrake * 0.66667f);
	}
	
	/// <summary>
	/// Reads the handling-pack maximum values. Speed scale 0.8 to 1.1 and acceleration 2 to 5 each
	/// map onto 0–1; they are blended 0.8/0.2 and then doubled, so a blend of 0.5 already saturates
	/// at 1.
	/// </summary>
	private float GetDriftingScore()
	{
		if(CarParams == null) return 0;
		// Drifting
		float flDriftSpeedScale = 3.33333f * CarParams.Performance.UpgradesHandlingPackMax.DriftZoneSpeedScale - 2.666667f;
		float flDriftAccelerationForce = 0.333333f * CarParams.Performance.UpgradesHandlingPackMax.DriftZoneAccelerationForce - 0.666667f;

		return Mathf.Clamp01((flDriftSpeedScale * 0.8f + flDriftAccelerationForce * 0.2f)*2);
	}
	
	/// <summary>
	/// A braking force of 15 scores 0 and 10 or less saturates at 1 after doubling.
	/// </summary>
	private float GetPunishmentScore()
	{
		if(CarParams == null) return 0;
		// Drifting
		float flPunishment = -0.1f * this.CarParams.Performance.UpgradesHandlingPackMax.DriftZoneBrakingForce + 1.5f;

		return Mathf.Clamp01(flPunishment * 2);
	}
	
	// Class Proggression Speed
	private Vector2 ProgressionSpeedDependingOnClassBaseToPropack
	{
		get
		{
			// x and y bound the fraction cut from the 0–60 time at ProPack; an unknown class gives
			// zero, meaning no reduction.
			switch(this.Class)
			{
				case CarPerformanceParams.CarClass.C:
					return new Vector2(0.2f, 0.3f);
				case CarPerformanceParams.CarClass.B:
					return new Vector2(0.25f, 0.35f);
				case CarPerformanceParams.CarClass.A:
					return new Vector2(0.3f, 0.4f);
				case CarPerformanceParams.CarClass.S:
					return new Vector2(0.35f, 0.5f);
				default:
					return Vector2.zero;
			}
		}
	}
	
	// Class Proggression Speed
	private Vector2 ProgressionSpeedDependingOnClassPropackToTuning
	{
		get
		{
			// Same bounds for the extra tuning-pack cut, which GetStraightZoneSpeedToTime adds on
			// top of the ProPack fraction.
			switch(this.Class)
			{
				case CarPerformanceParams.CarClass.C:
				return new Vector2(0.05f, 0.15f);
				case CarPerformanceParams.CarClass.B:
				return new Vector2(0.1f, 0.2f);
				case CarPerformanceParams.CarClass.A:
				return new Vector2(0.15f, 0.25f);
				case CarPerformanceParams.CarClass.S:
				return new Vector2(0.2f, 0.3f);
				default:
					return Vector2.zero;
			}
		}
	}
}
