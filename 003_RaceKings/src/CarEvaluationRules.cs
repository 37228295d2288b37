/*
 * Turns a car's upgrade status into four display bars (straights, agility, balance, grip) and
 * matching maximum bars for the fitted pack. On construction or a status update, it initialises
 * the preview upgrades component twice. The first pass uses every stage at its top and level 2 for
 * the pack, and the second uses the real status. Each pass reads the four bars and then strips the
 * car's controller, spline, networking and upgrade components. Each bar is a weighted sum of
 * tuning values normalised against fixed MIN/MAX ranges, and the public getters scale the stored
 * results for display. Static helpers turn pip counts into an upgrade status and format a status
 * as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CarEvaluationRules : IDisposable
{
    /// <summary>
    /// Chooses which pack GetPackFitted reports when the weight or brakes pip reaches the power
    /// pack threshold.
    /// </summary>
    public enum eTuningPackModes { POWERPACK, HANDLINGPACK }

    #region Constants

    //All this should be in Max, Min
    public const float StraightZoneSpeedToTime_MIN = 9.1481f; //Metros por Segundo ^tiempo
    /// <summary>
    /// Here MIN is above MAX, so EvaluateStraightZoneSpeedToTime scores lower values higher: 9.1481
    /// gives 0, 1.3 gives 1, and about 5.224 gives 0.5.
    /// </summary>
    public const float StraightZoneSpeedToTime_MAX = 1.3f;
    /// <summary>
    /// This range runs the usual way: a braking force of about 8.885 sits halfway between 2.7692
    /// and 15 and scores 0.5.
    /// </summary>
    public const float StraightZoneBraking_MIN = 2.7692f; //Metros por Segundo ^tiempo
    public const float StraightZoneBraking_MAX = 15f; // Si se tuviera que justificar realmente es la fuerza máxima y listo

    /// <summary>
    /// Handbrake force is scored linearly over 1700 to 4000, so 2850 scores 0.5 and anything
    /// outside the range is clamped.
    /// </summary>
    public const float HandbrakeForce_MIN = 1700f;
    public const float HandbrakeForce_MAX = 4000f;

    /// <summary>
    /// Drift speed scale is scored over a narrow band: about 0.83 scores 0.5, and anything below
    /// 0.7989 scores 0.
    /// </summary>
    public const float DriftZoneSpeedScale_MIN = 0.7989f;
    public const float DriftZoneSpeedScale_MAX = 0.86f;

    /// <summary>
    /// EvaluateDriftZoneAccelerationForce maps 2.0987 to 3.5 onto 0 to 1.
    /// </summary>
    public const float DriftZoneAccelerationForce_MIN = 2.0987f;
    public const float DriftZoneAccelerationForce_MAX = 3.5f;

    /// <summary>
    /// Another inverted range: lower drift braking force scores higher, with 20.572 giving 0 and 5
    /// giving 1.
    /// </summary>
    public const float DriftZoneBrakingForce_MIN = 20.572f;
    public const float DriftZoneBrakingForce_MAX = 5f;
    /// <summary>
    /// Multiplies the already clamped straights score, so the stored straights bar can reach 1.03.
    /// </summary>
    public const float StraightsFakeMultiplier = 1.03f;// To correct the disposition of the bars that are 'too small'

    public const float GripFakeMultiplier = 1f;// To correct the disposition of the bars that are 'too small'

    public const float BalanceFakeMultiplier = 1f;// To correct the disposition of the bars that are 'too small'

    /// <summary>
    /// Applied to the clamped agility score and, through BalanceFakeFactor, to the balance score as
    /// well.
    /// </summary>
    public const float AgilityFakeMultiplier = 0.9f;// To correct the disposition of the bars that are 'too small'

    #endregion

    #region Fields

    /// <summary>
    /// Display length of a full bar: the *Value getters multiply a 0-1 bar by this and divide by
    /// 100, so 1 becomes 900.
    /// </summary>
    private const float LengthOfBarsFactor = 90000f;
    //This is a question from designers.
    //When they put the bar at 100% we need MinimumValueForParameter to be at 0.99%
    private const float AllowedMaximumAllowedBarSizePercentage = 0.8f;

    //This is a question from designers.
    //When they put the bar at 0% we need MinimumValueForParameter to be at 0%
    private const float MinimumValueForParameter = 0.005f;

    /// <summary>
    /// Supplies the car class and steering ranges to the evaluations; CleanUp strips components
    /// from its game object.
    /// </summary>
    private CarParams CarParameters;

    /// <summary>
    /// Added to the straights, agility and grip sums before clamping, so a car scoring 0 on every
    /// input still gets 0.033 before the multipliers.
    /// </summary>
    private float ExtraOffset = 0.033f;
    private CarController Controller;

    /// <summary>
    /// Upgrades component re-initialised for each pass; every Current* and Evaluate* property reads
    /// from it.
    /// </summary>
    public CarUpgrades PreviewCarUpgrade;
    /// <summary>
    /// Status the current bars describe. Its pack also picks the top status used for the Max bars
    /// and the base offset in ApplyOffsetDependingOnClass.
    /// </summary>
    private CarUpgradeStatus InitCarUpgradeStatus;

    //Store variables to avoid wrong calls
    private float StoredStraights;
    private float StoredAgility;
    private float StoredBalance;
    private float StoredGrip;

    /// <summary>
    /// Bars for the fitted pack with every stage at its top and level 2, filled by the first pass
    /// of StoreVariables.
    /// </summary>
    private float StoredMaxStraights;
    private float StoredMaxAgility;
    private float StoredMaxBalance;
    private float StoredMaxGrip;

    //Variables in Unity
    public float PreviewStraightZoneSpeedToTime;
    public float PreviewInputTimeToSteeringForce; // En realidad la modificación que hay de por medio es el driftZoneWobbleIntervalMax y el driftZoneWobbleIntervalMin
    /// <summary>
    /// The Preview* fields are a snapshot that StoreUnityVariables copies after each recomputation.
    /// </summary>
    public float PreviewHandbrakeForce;
    public float PreviewStraightZoneBrakingForce;
    public float PreviewDriftZoneSpeedScale; // Calibración de la curva de traction
    public float PreviewDriftZoneAccelerationForce; //Aceleración.
    public float PreviewDriftZoneBrakingForce; // La de se frena se cambia por la de SlowZoneBrakingForce que hay en el controller
    public float PreviewDriftZoneAngleToSpringTension;
    #endregion

    #region Constructor / Dispose

    /// <summary>
    /// Does all setup in Init, so constructing the object already strips components from the car
    /// and computes every bar.
    /// </summary>
    public CarEvaluationRules(CarParams zCarParams, CarUpgradeStatus zCarUpgradeStatus, CarUpgrades carUpgrades)
    {
        Init(zCarParams, zCarUpgradeStatus, carUpgrades);
    }

    #endregion


    #region Getters

    /// <summary>
    /// Full bar length after the 0.8 cap: 90000 × 0.8 = 72000.
    /// </summary>
    public float MaximumBarSize
    {
        get { return LengthOfBarsFactor * AllowedMaximumAllowedBarSizePercentage; }
    }

    /// <summary>
    /// Scales the stored bar by 0.8 and floors it at 0.005, so a stored 0.5 gives 0.4, and a stored
    /// 0 or negative value gives 0.005. The other *01 getters follow the same rule.
    /// </summary>
    public float GetStraights01()
    {
        return Mathf.Max(AllowedMaximumAllowedBarSizePercentage * StoredStraights, MinimumValueForParameter);
    }

    /// <summary>
    /// Display number: 0.4 from GetStraights01 becomes 0.4 × 90000 / 100 = 360.
    /// </summary>
    public float GetStraightsValue()
    {
        return GetStraights01() * LengthOfBarsFactor / 100;
    }

    public float GetStraightsMax01()
    {
        return Mathf.Max(AllowedMaximumAllowedBarSizePercentage * StoredMaxStraights, MinimumValueForParameter);
    }

    /// <summary>
    /// Same scaling for the max bar, returned as text with two decimals, for example "360.00".
    /// </summary>
    public string GetStraightsMaxValue()
    {
        return String.Format("{0:F2}", GetStraightsMax01() * LengthOfBarsFactor / 100);
    }


    public float GetAgility01()
    {
        return Mathf.Max(AllowedMaximumAllowedBarSizePercentage * StoredAgility, MinimumValueForParameter);
    }

    public float GetAgilityValue()
    {
        return GetAgility01() * LengthOfBarsFactor / 100;
    }

    public float GetAgilityMax01()
    {
        return Mathf.Max(AllowedMaximumAllowedBarSizePercentage * StoredMaxAgility, MinimumValueForParameter);
    }

    public string GetAgilityMaxValue()
    {
        return String.Format("{0:F2}", GetAgilityMax01() * LengthOfBarsFactor / 100);
    }

    /// <summary>
    /// A negative stored balance, possible when the wobble ratio is large, is lifted to the 0.005
    /// floor here.
    /// </summary>
    public float GetBalance01()
    {
        return Mathf.Max(AllowedMaximumAllowedBarSizePercentage * StoredBalance, MinimumValueForParameter);
    }

    public float GetBalanceValue()
    {
        return GetBalance01() * LengthOfBarsFactor / 100;
    }

    public float GetBalanceMax01()
    {
        return Mathf.Max(AllowedMaximumAllowedBarSizePercentage * StoredMaxBalance, MinimumValueForParameter);
    }

    public string GetBalanceMaxValue()
    {
        return String.Format("{0:F2}", GetBalanceMax01() * LengthOfBarsFactor / 100);
    }

    public float GetGrip01()
    {
        return Mathf.Max(AllowedMaximumAllowedBarSizePercentage * StoredGrip, MinimumValueForParameter);
    }

    public float GetGripValue()
    {
        return GetGrip01() * LengthOfBarsFactor / 100;
    }

    public float GetGripMax01()
    {
        return Mathf.Max(AllowedMaximumAllowedBarSizePercentage * StoredMaxGrip, MinimumValueForParameter);
    }

	public string GetGripMaxValue()
    {
        return String.Format("{0:F2}", GetGripMax01() * LengthOfBarsFactor / 100);
    }

    #endregion

    #region Setters

    /// <summary>
    /// Empty body; disposing has no effect on the stored bars or on the car.
    /// </summary>
    public void Dispose()
    {
    }

    #endregion


    #region Methods

    /// <summary>
    /// All three inputs must be stored before StoreVariables, which reads each of them.
    /// </summary>
    private void Init(CarParams zCarParams, CarUpgradeStatus zCarUpgradeStatus, CarUpgrades carUpgrades)
    {
		CarParameters = zCarParams;
		PreviewCarUpgrade = carUpgrades;

		InitCarUpgradeStatus = zCarUpgradeStatus;

        StoreVariables();
    }

    /// <summary>
    /// Recomputes both the current and the max bars, since the max status follows the new status's
    /// pack.
    /// </summary>
    public void UpdateCarUpgradeStatus(CarUpgradeStatus carUpgradeStatus)
    {
        InitCarUpgradeStatus = carUpgradeStatus;
        StoreVariables();
    }

    /// <summary>
    /// Builds a status from raw pip counts. The pack is decided first from all four pips, then each
    /// attribute's stage and level come from its own pip.
    /// </summary>
    public static CarUpgradeStatus GetCarUpgradeStatusFromPips(int zPowerPip, int zHandlingPip, int zWeightPip, int zBrakesPip, eTuningPackModes zTuningPackMode)
    {

        CarUpgradeStatus tempCarUpgradeStatus = new CarUpgradeStatus();

        tempCarUpgradeStatus.PackFitted = GetPackFitted(zPowerPip, zHandlingPip, zWeightPip, zBrakesPip, zTuningPackMode);

        SetLevelAndStageDependingOnPip(tempCarUpgradeStatus.PackFitted, ref tempCarUpgradeStatus.PowerLevel, ref tempCarUpgradeStatus.PowerStage, zPowerPip, "POWER");
        SetLevelAndStageDependingOnPip(tempCarUpgradeStatus.PackFitted, ref tempCarUpgradeStatus.HandlingLevel, ref tempCarUpgradeStatus.HandlingStage, zHandlingPip, "HANDLING");
        SetLevelAndStageDependingOnPip(tempCarUpgradeStatus.PackFitted, ref tempCarUpgradeStatus.WeightLevel, ref tempCarUpgradeStatus.WeightStage, zWeightPip, "WEIGHT");
        SetLevelAndStageDependingOnPip(tempCarUpgradeStatus.PackFitted, ref tempCarUpgradeStatus.BrakingLevel, ref tempCarUpgradeStatus.BrakingStage, zBrakesPip, "BRAKES");

        return tempCarUpgradeStatus;
    }

    /// <summary>
    /// Runs the top-status pass first to fill the Max bars, then the real-status pass to fill the
    /// current bars. The real pass comes last so that the Preview* snapshot reflects the real
    /// status.
    /// </summary>
    private void StoreVariables()
    {
		PreviewCarUpgrade.Init (CarParameters, GetNextUpgradeStatus (InitCarUpgradeStatus));
		StoredMaxStraights = GetStraights();
        StoredMaxAgility = GetAgility();
        StoredMaxBalance = GetBalance();
        StoredMaxGrip = GetGrip();

        // Strips the listed components so the second Init starts with none of them on the car.
        CleanUp();

		PreviewCarUpgrade.Init (CarParameters, InitCarUpgradeStatus);
        StoredStraights = GetStraights();
        StoredAgility = GetAgility();
        StoredBalance = GetBalance();
        StoredGrip = GetGrip();

        CleanUp();

        // Must follow the real-status pass, since it copies values from PreviewCarUpgrade as that
        // pass left it.
        StoreUnityVariables();
    }

    /// <summary>
    /// Copies tuning values into the public Preview* fields; some are read directly and some are
    /// interpolated by the Current* properties.
    /// </summary>
    private void StoreUnityVariables()
    {
        PreviewStraightZoneSpeedToTime = CurrentStraightZoneSpeedToTime;
        PreviewHandbrakeForce = PreviewCarUpgrade.HandbrakeForce;
        PreviewStraightZoneBrakingForce = CurrentStraightZoneBraking;
        PreviewDriftZoneSpeedScale = PreviewCarUpgrade.DriftZoneSpeedScale;
        PreviewDriftZoneAccelerationForce = PreviewCarUpgrade.DriftZoneAccelerationForce;
        PreviewDriftZoneBrakingForce = PreviewCarUpgrade.DriftZoneBrakingForce;
        PreviewInputTimeToSteeringForce = CurrentInputTimeToSteeringForce;
        PreviewDriftZoneAngleToSpringTension = CurrentDriftZoneAngleToSpringTension;
    }

    /// <summary>
    /// Destroys every CarController, CarSplineData, CarNetworking and CarUpgrades component on the
    /// car's game object. Each list is a ToList copy, so destroying index 0 and removing it walks
    /// the list until it is empty. DestroyImmediate is called with asset destruction allowed.
    /// </summary>
    private void CleanUp()
    {
        //Reset carController
        List<CarController> tempCarControllerScript = CarParameters.gameObject.GetComponents<CarController>().ToList();

        while (tempCarControllerScript.Count > 0)
        {
            UnityEngine.Object.DestroyImmediate(tempCarControllerScript[0], true);
            tempCarControllerScript.RemoveAt(0);
        }

        //Reset CarSplineData
		List<CarSplineData> tempCarSplineData = CarParameters.gameObject.GetComponents<CarSplineData>().ToList();

        while (tempCarSplineData.Count > 0)
        {
            UnityEngine.Object.DestroyImmediate(tempCarSplineData[0], true);
            tempCarSplineData.RemoveAt(0);
        }

        //Reset CarNetworking
        List<CarNetworking> tempCarNetwork = CarParameters.gameObject.GetComponents<CarNetworking>().ToList();

        while (tempCarNetwork.Count > 0)
        {
            UnityEngine.Object.DestroyImmediate(tempCarNetwork[0], true);
            tempCarNetwork.RemoveAt(0);
        }

        //Reset CarUpgrades
        List<CarUpgrades> tempCarUpgrades = CarParameters.gameObject.GetComponents<CarUpgrades>().ToList();
        while (tempCarUpgrades.Count > 0)
        {
            UnityEngine.Object.DestroyImmediate(tempCarUpgrades[0], true);
            tempCarUpgrades.RemoveAt(0);
        }
    }

    /// <summary>
    /// Keeps only the pack, sets all four stages to the pack's stage count and all four levels to
    /// 2, then calls Validate on the result.
    /// </summary>
    private CarUpgradeStatus GetNextUpgradeStatus(CarUpgradeStatus carUpgradeStatus)
    {
        //It returns the upgrade with maximum levels for the current status of the purchased upgrades
        //starting for the pack fitted. If the pack is handling pack, returns handling pack at maximum level
        CarUpgradeStatus tempComparisonCarUpgradeStatus = new CarUpgradeStatus();
        tempComparisonCarUpgradeStatus.PackFitted = carUpgradeStatus.PackFitted;

        int numStages = CarUpgrades.GetNumStages(tempComparisonCarUpgradeStatus.PackFitted);

        tempComparisonCarUpgradeStatus.PowerStage = numStages;
        tempComparisonCarUpgradeStatus.WeightStage = numStages;
        tempComparisonCarUpgradeStatus.HandlingStage = numStages;
        tempComparisonCarUpgradeStatus.BrakingStage = numStages;

        tempComparisonCarUpgradeStatus.PowerLevel = 2;
        tempComparisonCarUpgradeStatus.HandlingLevel = 2;
        tempComparisonCarUpgradeStatus.WeightLevel = 2;
        tempComparisonCarUpgradeStatus.BrakingLevel = 2;

        tempComparisonCarUpgradeStatus.Validate();

        return tempComparisonCarUpgradeStatus;

    }

    #endregion


    #region Bars Value Getters

    //STRAIGHTS


    private float GetStraights()
    {
        // Straights weighs acceleration two thirds and braking one third. Example: 0.5 and 0.3
        // give 0.4333; adding 0.033 gives 0.4663, and times 1.03 that is about 0.480.
        float temp = 0;
        temp += EvaluateStraightZoneSpeedToTime * 0.66666f;
        temp += EvaluateStraightZoneBraking * 0.33333f;
        return StraightsFakeMultiplier * Mathf.Clamp01(ExtraOffset + temp);
    }
    //AGILITY
    private float GetAgility()
    {
        // Agility weighs handbrake 0.75 and drift braking 0.25. Handbrake 1 and drift braking 0
        // give (0.75 + 0.033) × 0.9 = 0.7047.
        float temp = 0;
        temp += EvaluateHandbrakeForce * 0.75f;
        temp += EvaluateDriftZoneBrakingForce * 0.25f;
        return AgilityFakeMultiplier * Mathf.Clamp01(ExtraOffset + temp); //75 + 25 = 1
    }
    //BALANCE
    private float GetBalance()
    {
        // Balance compares the wobble scale spread to the wobble interval spread. Example:
        // interval 2 to 4 and scale 0.5 to 0.75 give halves 1 and 0.125, so the ratio is 0.125 and
        // the factor is 0.9375. With the larger of agility and grip at 0.7, the result is 0.9375 ×
        // 0.7 × 0.9 ≈ 0.591.
        float temp = 0f;

        float zHalfWobbleIndervalValue = (PreviewCarUpgrade.DriftZoneWobbleIntervalMax - PreviewCarUpgrade.DriftZoneWobbleIntervalMin) / 2f;
        float zHalfWobbleScaleValue = (PreviewCarUpgrade.DriftZoneWobbleScaleMax - PreviewCarUpgrade.DriftZoneWobbleScaleMin) / 2f;

        // The clamp keeps the ratio within 0 to 10. An interval spread of zero with a positive
        // scale spread gives infinity, which clamps to 10.
        float zIntervalScaleRatio = Mathf.Clamp(zHalfWobbleScaleValue / zHalfWobbleIndervalValue, 0f, 10f);

        // Equals 1.0625 minus the ratio, so it exceeds 1 for ratios below 0.0625 and turns
        // negative above 1.0625. No clamp follows.
        float zRatioValue = 1f - (zIntervalScaleRatio - 0.0625f);

        // Recomputes agility and grip from PreviewCarUpgrade's present state rather than using
        // stored values, so it belongs to the same pass.
        float TotalOtherThingsThatInfluenceBalanceBar = Mathf.Max(GetAgility(), GetGrip()) * BalanceFakeFactor();

        temp = zRatioValue * TotalOtherThingsThatInfluenceBalanceBar;
        return (1f) * (temp);
    }
    //GRIP
    private float GetGrip()
    {
        // Grip weighs drift speed scale two thirds and drift acceleration one third. Scores of 0.5
        // and 0.5 give about 0.5, plus 0.033 is 0.533.
        float temp = 0;

        temp += EvaluateDriftZoneSpeedScale * 0.66666f;
        temp += EvaluateDriftZoneAccelerationForce * 0.33333f;
        return (1 * Mathf.Clamp01(ExtraOffset + temp));
    }

    #endregion

    #region EvaluateFunctions

    /// <summary>
    /// Balance reuses the agility multiplier, 0.9.
    /// </summary>
    private float BalanceFakeFactor()
    {

        return AgilityFakeMultiplier;
    }

    /// <summary>
    /// Adds a base that depends on class and pack to a quarter of (1.0625 − wobbleFactor), then
    /// clamps to 0-1. Example: class B, pack 1 and wobbleFactor 0.5625 give 0.28 + 0.5 × 0.25 =
    /// 0.405.
    /// </summary>
    private float ApplyOffsetDependingOnClass(float wobbleFactor)
    {
        float zStandardOffset = 0f;
        float zConfigValue = 0.25f;

        CarPerformanceParams.CarClass zCarClass = CarParameters.Performance.BaseClass;

        // A class not listed leaves the base at 0. Packs 2 and 3 share the top base, and any
        // unlisted pack falls to the pack 0 base.
        switch (zCarClass)
        {
            case CarPerformanceParams.CarClass.C:
                switch (InitCarUpgradeStatus.PackFitted)
                {
                    case 2:
                    case 3:
                        zStandardOffset = 0.25f;
                        break;
                    case 1:
                        zStandardOffset = 0.16f;
                        break;
                    default:
                    case 0:
                        zStandardOffset = 0.05f;
                        break;
                }
                break;

            case CarPerformanceParams.CarClass.B:
                switch (InitCarUpgradeStatus.PackFitted)
                {
                    case 2:
                    case 3:
                        zStandardOffset = 0.4f;
                        break;
                    case 1:
                        zStandardOffset = 0.28f;
                        break;
                    default:
                    case 0:
                        zStandardOffset = 0.09f;
                        break;
                }
                break;

            case CarPerformanceParams.CarClass.A:
                switch (InitCarUpgradeStatus.PackFitted)
                {
                    case 2:
                    case 3:
                        zStandardOffset = 0.59215f;
                        break;
                    case 1:
                        zStandardOffset = 0.5f;
                        break;
                    default:
                    case 0:
                        zStandardOffset = 0.291f;
                        break;
                }
                break;

            case CarPerformanceParams.CarClass.S:
                switch (InitCarUpgradeStatus.PackFitted)
                {
                    case 2:
                    case 3:
                        zStandardOffset = 1f;
                        break;
                    case 1:
                        zStandardOffset = 0.625f;
                        break;
                    default:
                    case 0:
                        zStandardOffset = 0.36f;
                        break;
                }
                break;
        }
        return Mathf.Clamp01(zStandardOffset + (1f - (wobbleFactor - 0.0625f)) * zConfigValue);
    }

    /// <summary>
    /// A pro pack counts if any pip reaches the pro threshold; a tuning pack counts only through
    /// the weight or brakes pip.
    /// </summary>
    private static int GetPackFitted(int zPowerPip, int zHandlingPip, int zWeightPip, int zBrakesPip, eTuningPackModes zTuningPackMode)
    {
        bool proPackFitted = false;
        bool tuningPackFitted = false;

        proPackFitted = zPowerPip >= ((int)CarPerformanceParams.eTuningPackNumberOfBars.PROPACK) ||
                        zHandlingPip >= ((int)CarPerformanceParams.eTuningPackNumberOfBars.PROPACK) ||
                        zWeightPip >= ((int)CarPerformanceParams.eTuningPackNumberOfBars.PROPACK) ||
                        zBrakesPip >= ((int)CarPerformanceParams.eTuningPackNumberOfBars.PROPACK);

        tuningPackFitted = zWeightPip >= ((int)CarPerformanceParams.eTuningPackNumberOfBars.POWERPACK) ||
                     zBrakesPip >= ((int)CarPerformanceParams.eTuningPackNumberOfBars.POWERPACK);

        // The tuning check runs first, so a tuning pack wins when both thresholds are met, and the
        // mode decides between the power and handling pack.
        if (tuningPackFitted)
        {
            if (zTuningPackMode == eTuningPackModes.POWERPACK)
            {
                return (int)CarUpgrades.ePacksFitted.POWERPACK;
            }
            else if (zTuningPackMode == eTuningPackModes.HANDLINGPACK)
            {
                return (int)CarUpgrades.ePacksFitted.HANDLINGPACK;
            }
        }
        if (proPackFitted)
        {
            return (int)CarUpgrades.ePacksFitted.PROPACK;
        }
        // Reached only when no threshold is met.
        return (int)CarUpgrades.ePacksFitted.BASEPACK;
    }

    /// <summary>
    /// Maps a pip to a stage and level counted from MIN_STAGE and MIN_LEVEL. Base and pro pack pips
    /// repeat the same pattern, so the pack must come from PackFitted. A pip matching no case
    /// leaves zLevel and zStage unchanged.
    /// </summary>
    private static void SetLevelAndStageDependingOnPip(int zPackFitted, ref int zLevel, ref int zStage, int zPip, string Attr)
    {

        // In case of having not the propack

        switch (zPip)
        {
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.BasePack_Stage1_Level1:
                zStage = CarUpgradeStatus.MIN_STAGE;
                zLevel = CarUpgradeStatus.MIN_LEVEL;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.BasePack_Stage1_Level2:
                zStage = CarUpgradeStatus.MIN_STAGE;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 1;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.BasePack_Stage1_Level3:
                zStage = CarUpgradeStatus.MIN_STAGE;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 2;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.BasePack_Stage1_Level4:
                zStage = CarUpgradeStatus.MIN_STAGE;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 3;
                break;

            case (int)CarPerformanceParams.eTuningPackNumberOfBars.BasePack_Stage2_Level1:
                zStage = CarUpgradeStatus.MIN_STAGE + 1;
                zLevel = CarUpgradeStatus.MIN_LEVEL;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.BasePack_Stage2_Level2:
                zStage = CarUpgradeStatus.MIN_STAGE + 1;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 1;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.BasePack_Stage2_Level3:
                zStage = CarUpgradeStatus.MIN_STAGE + 1;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 2;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.BasePack_Stage2_Level4:
                zStage = CarUpgradeStatus.MIN_STAGE + 1;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 3;
                break;

            case (int)CarPerformanceParams.eTuningPackNumberOfBars.BasePack_Stage3_Level1:
                zStage = CarUpgradeStatus.MIN_STAGE + 2;
                zLevel = CarUpgradeStatus.MIN_LEVEL;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.BasePack_Stage3_Level2:
                zStage = CarUpgradeStatus.MIN_STAGE + 2;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 1;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.BasePack_Stage3_Level3:
                zStage = CarUpgradeStatus.MIN_STAGE + 2;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 2;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.BasePack_Stage3_Level4:
                zStage = CarUpgradeStatus.MIN_STAGE + 2;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 3;
                break;

            // In case of having the propack

            case (int)CarPerformanceParams.eTuningPackNumberOfBars.ProPack_Stage1_Level1:
                zStage = CarUpgradeStatus.MIN_STAGE;
                zLevel = CarUpgradeStatus.MIN_LEVEL;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.ProPack_Stage1_Level2:
                zStage = CarUpgradeStatus.MIN_STAGE;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 1;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.ProPack_Stage1_Level3:
                zStage = CarUpgradeStatus.MIN_STAGE;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 2;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.ProPack_Stage1_Level4:
                zStage = CarUpgradeStatus.MIN_STAGE;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 3;
                break;

            case (int)CarPerformanceParams.eTuningPackNumberOfBars.ProPack_Stage2_Level1:
                zStage = CarUpgradeStatus.MIN_STAGE + 1;
                zLevel = CarUpgradeStatus.MIN_LEVEL;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.ProPack_Stage2_Level2:
                zStage = CarUpgradeStatus.MIN_STAGE + 1;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 1;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.ProPack_Stage2_Level3:
                zStage = CarUpgradeStatus.MIN_STAGE + 1;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 2;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.ProPack_Stage2_Level4:
                zStage = CarUpgradeStatus.MIN_STAGE + 1;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 3;
                break;

            case (int)CarPerformanceParams.eTuningPackNumberOfBars.ProPack_Stage3_Level1:
                zStage = CarUpgradeStatus.MIN_STAGE + 2;
                zLevel = CarUpgradeStatus.MIN_LEVEL;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.ProPack_Stage3_Level2:
                zStage = CarUpgradeStatus.MIN_STAGE + 2;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 1;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.ProPack_Stage3_Level3:
                zStage = CarUpgradeStatus.MIN_STAGE + 2;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 2;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.ProPack_Stage3_Level4:
                zStage = CarUpgradeStatus.MIN_STAGE + 2;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 3;
                break;

            // This block covers stage 1, levels 1 to 4 only.
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.PropropackStage_Stage1_Level1:
                zStage = CarUpgradeStatus.MIN_STAGE;
                zLevel = CarUpgradeStatus.MIN_LEVEL;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.PropropackStage_Stage1_Level2:
                zStage = CarUpgradeStatus.MIN_STAGE;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 1;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.PropropackStage_Stage1_Level3:
                zStage = CarUpgradeStatus.MIN_STAGE;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 2;
                break;
            case (int)CarPerformanceParams.eTuningPackNumberOfBars.PropropackStage_Stage1_Level4:
                zStage = CarUpgradeStatus.MIN_STAGE;
                zLevel = CarUpgradeStatus.MIN_LEVEL + 3;
                break;
        }
    }

    /// <summary>
    /// Any value outside the four packs yields "Unknown".
    /// </summary>
    public static string GetFittedPackFromNumber(int zPackInt)
    {
        switch (zPackInt)
        {
            case (int)CarUpgrades.ePacksFitted.BASEPACK:
                return "BasePack";
            case (int)CarUpgrades.ePacksFitted.PROPACK:
                return "ProPack";
            case (int)CarUpgrades.ePacksFitted.HANDLINGPACK:
                return "HandlingPack";
            case (int)CarUpgrades.ePacksFitted.POWERPACK:
                return "PowerPack";
            default:
                return "Unknown";
        }
    }

    #endregion

    #region Upgrade Methods / Evaluate

    #region Current States (From 0 to 1)
    /// <summary>
    /// Interpolates between the second-key values of the min and max upgrade curves by the
    /// straights upgrade percentage. Mathf.Lerp clamps that percentage to 0-1, and each curve needs
    /// at least two keys.
    /// </summary>
    private float CurrentStraightZoneSpeedToTime
    {
        get
        {
            float min = PreviewCarUpgrade.GetMinUpgrades().StraightZoneSpeedToTime.keys[1].value;
            float max = PreviewCarUpgrade.GetMaxUpgrades().StraightZoneSpeedToTime.keys[1].value;

            return Mathf.Lerp(min, max, PreviewCarUpgrade.StraightZoneSpeedToTimeUpgradePercentage);
        }
    }

    /// <summary>
    /// Taken as is from the upgrades component, with no interpolation.
    /// </summary>
    private float CurrentStraightZoneBraking
    {
        get
        {
            return PreviewCarUpgrade.BrakingForce;
        }
    }
    /// <summary>
    /// Uses the first key and takes its range from the car's base min upgrades and power pack max
    /// upgrades, not from PreviewCarUpgrade's min and max.
    /// </summary>
    private float CurrentInputTimeToSteeringForce
    {
        get
        {
            float min = CarParameters.Performance.UpgradesMin.InputTimeToSteeringForce.keys[0].value;
            float max = CarParameters.Performance.UpgradesPowerPackMax.InputTimeToSteeringForce.keys[0].value;

            return Mathf.Lerp(min, max, PreviewCarUpgrade.InputTimeToSteeringForceUpgradePercentage);
        }
    }

    /// <summary>
    /// Driven by the handling upgrade percentage, interpolating between second-key values.
    /// </summary>
    private float CurrentDriftZoneAngleToSpringTension
    {
        get
        {
            float min = PreviewCarUpgrade.GetMinUpgrades().DriftZoneAngleToSpringTension.keys[1].value;
            float max = PreviewCarUpgrade.GetMaxUpgrades().DriftZoneAngleToSpringTension.keys[1].value;

            return Mathf.Lerp(min, max, PreviewCarUpgrade.HandlingUpgradePercentage);
        }
    }

    /// <summary>
    /// Computes (value − MIN) / (MAX − MIN) clamped to 0-1. With MIN above MAX the divisor is
    /// negative, so smaller values score higher.
    /// </summary>
    private float EvaluateStraightZoneSpeedToTime
    {
        get
        {
            return Mathf.Clamp01((CurrentStraightZoneSpeedToTime - StraightZoneSpeedToTime_MIN) / (StraightZoneSpeedToTime_MAX - StraightZoneSpeedToTime_MIN));
        }
    }

    private float EvaluateStraightZoneBraking
    {
        get
        {
            return Mathf.Clamp01((CurrentStraightZoneBraking - StraightZoneBraking_MIN) / (StraightZoneBraking_MAX - StraightZoneBraking_MIN));
        }
    }

    private float EvaluateDriftZoneSpeedScale
    {
        get
        {
            float zCurrent = PreviewCarUpgrade.DriftZoneSpeedScale;
            return Mathf.Clamp01((zCurrent - DriftZoneSpeedScale_MIN) / (DriftZoneSpeedScale_MAX - DriftZoneSpeedScale_MIN));
        }
    }

    private float EvaluateDriftZoneAccelerationForce
    {
        get
        {
            float zCurrent = PreviewCarUpgrade.DriftZoneAccelerationForce;
            return Mathf.Clamp01((zCurrent - DriftZoneAccelerationForce_MIN) / (DriftZoneAccelerationForce_MAX - DriftZoneAccelerationForce_MIN));
        }
    }

    private float EvaluateDriftZoneBrakingForce
    {
        get
        {
            float zCurrent = PreviewCarUpgrade.DriftZoneBrakingForce;
            return Mathf.Clamp01((zCurrent - DriftZoneBrakingForce_MIN) / (DriftZoneBrakingForce_MAX - DriftZoneBrakingForce_MIN));
        }
    }

    private float EvaluateHandbrakeForce
    {
        get
        {
            float zCurrent = PreviewCarUpgrade.HandbrakeForce;
            return Mathf.Clamp01((zCurrent - HandbrakeForce_MIN) / (HandbrakeForce_MAX - HandbrakeForce_MIN));
        }
    }

    /// <summary>
    /// Linear map with no clamp: 0.2 gives 1.0, 0.8 gives 0, and inputs outside that range leave
    /// 0-1.
    /// </summary>
    private float EvaluateInputTimeToSteeringForce
    {
        get
        {
            return (-1.66667f * CurrentInputTimeToSteeringForce + 1.33333f);
        }
    }

    /// <summary>
    /// Linear map with no clamp: 1 gives 1.0 and 6 gives 0.
    /// </summary>
    private float EvaluateDriftZoneAngleToSpringTension
    {
        get
        {
            return (-0.2f * CurrentDriftZoneAngleToSpringTension + 1.2f);
        }
    }
    #endregion

    //Format
    //BasePack PWR 1.0 HND 1.0 WGT 1.0 BRK 1.0
    public static string ShowPipsValue(CarUpgradeStatus carUpgrade)
    {
        // Stage and level are joined with a dot, so stage 2 level 3 prints as 2.3; the result is
        // not a decimal number.
        string pips = string.Empty;
        pips += GetFittedPackFromNumber(carUpgrade.PackFitted);

        pips += " PWR " + carUpgrade.PowerStage + "." + carUpgrade.PowerLevel;
        pips += " HND " + carUpgrade.HandlingStage + "." + carUpgrade.HandlingLevel;
        pips += " WGT " + carUpgrade.WeightStage + "." + carUpgrade.WeightLevel;
        pips += " BRK " + carUpgrade.BrakingStage + "." + carUpgrade.BrakingLevel;

        return pips;
    }

    #endregion
}
