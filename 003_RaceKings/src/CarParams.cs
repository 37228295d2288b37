/*
 * Gathers a car's tuning data. A MonoBehaviour names the car and links its performance asset and
 * the shared global parameters. A serializable block holds upgrade curves and forces, and a
 * ScriptableObject holds per-car handling values. The performance asset also works out the class
 * shown to players: a fitted pack moves the base class one step from C towards S, whether the
 * class comes as an enum or as text from inventory data. The global parameters are loaded from
 * Resources on first read.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;

public class CarParams : MonoBehaviour
{
    public string Name;

    public CarPerformanceParams Performance;

    private GlobalCarParams _Global;
    public GlobalCarParams Global
    {
        get
        {
            // Resources.Load returns null when no asset named GlobalCarParams exists, and then the
            // load is tried again on every read.
            if (_Global == null)
            {
                _Global = Resources.Load<GlobalCarParams>("GlobalCarParams");
            }
            return _Global;
        }
    }
}

[Serializable]
public class CarUpgradeParams
{
    // for each second that player holds input down, steering
    // forces increases by this percentage
    public AnimationCurve InputTimeToSteeringForce = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);

    // The slope of this curve should be equal to physical acceleration of the car for the given input time / speed
    // ie. A car that does 0-60 in 5 seconds modeled with a force of 1250 and a mass of 1000 should have a slope of
    //      ~3.3 @ 33mph ((~15m/s * 1000kg) / 1250N = 12s @ 15 m/s)
    public AnimationCurve StraightZoneTimeToSpeed
    {
        // The curve is built once by swapping each key's time and value and inverting its
        // tangents, which turns speed-to-time into time-to-speed. With the default keys (0,0) and
        // (100,10), the result has keys (0,0) and (10,100). The result is cached, so changes to
        // StraightZoneSpeedToTime after the first read do not show up here.
        get
        {
            if (_StraightZoneTimeToSpeed == null)
            {
                var SpeedToTime = this.StraightZoneSpeedToTime;
                Keyframe[] keyframes = new Keyframe[SpeedToTime.length];
                var keys = SpeedToTime.keys;
                for (int i = 0; i < keyframes.Length; ++i)
                {
                    var frame = keys[i];
                    keyframes[i].time = frame.value;
                    keyframes[i].value = frame.time;
                    keyframes[i].inTangent = 1.0f / frame.inTangent;
                    keyframes[i].outTangent = 1.0f / frame.outTangent;
                }

                _StraightZoneTimeToSpeed = new AnimationCurve(keyframes);
            }

            return _StraightZoneTimeToSpeed;
        }
    }
    private AnimationCurve _StraightZoneTimeToSpeed;

    public AnimationCurve StraightZoneSpeedToTime = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(100.0f, 10.0f));
    public float StraightZoneBrakingForce = 10.0f;
    public float HandbrakeForce = 3750.0f;

    /// <summary>
    /// Tension falls from 5 at key 0 to 2.5 at key 90, with the curve interpolating between them.
    /// </summary>
    public AnimationCurve DriftZoneAngleToSpringTension = new AnimationCurve(new Keyframe(0.0f, 5.0f), new Keyframe(90.0f, (5.0f/2.0f)));
    public float DriftZoneSpeedScale = 1.0f;
    public float DriftZoneAccelerationForce = 10.0f;
    public float DriftZoneBrakingForce = 10.0f;
    public float DriftZoneWobbleIntervalMin = 0.2f;
    public float DriftZoneWobbleIntervalMax = 1.0f;
    public float DriftZoneWobbleScaleMin = 0.2f;
    public float DriftZoneWobbleScaleMax = 0.4f;
}

public class CarPerformanceParams : ScriptableObject
{
    public enum CarClass
    {
        C,
        B,
        A,
        S
    }

    /// <summary>
    /// The values count up from zero: BasePack entries are 0–11, ProPack 12–23 and Propropack
    /// 24–27. PROPACK equals ProPack_Stage1_Level1 (12), and POWERPACK equals
    /// PropropackStage_Stage1_Level1 (24). The aliases compare and cast to int the same as those
    /// names.
    /// </summary>
    public enum eTuningPackNumberOfBars
    {
        BasePack_Stage1_Level1,
        BasePack_Stage1_Level2,
        BasePack_Stage1_Level3,
        BasePack_Stage1_Level4,
        BasePack_Stage2_Level1,
        BasePack_Stage2_Level2,
        BasePack_Stage2_Level3,
        BasePack_Stage2_Level4,
        BasePack_Stage3_Level1,
        BasePack_Stage3_Level2,
        BasePack_Stage3_Level3,
        BasePack_Stage3_Level4,
        ProPack_Stage1_Level1,
        ProPack_Stage1_Level2,
        ProPack_Stage1_Level3,
        ProPack_Stage1_Level4,
        ProPack_Stage2_Level1,
        ProPack_Stage2_Level2,
        ProPack_Stage2_Level3,
        ProPack_Stage2_Level4,
        ProPack_Stage3_Level1,
        ProPack_Stage3_Level2,
        ProPack_Stage3_Level3,
        ProPack_Stage3_Level4,
        PropropackStage_Stage1_Level1,
        PropropackStage_Stage1_Level2,
        PropropackStage_Stage1_Level3,
        PropropackStage_Stage1_Level4,
        PROPACK = ProPack_Stage1_Level1,
        POWERPACK = PropropackStage_Stage1_Level1
    }

    /// <summary>
    /// This attribute lets data saved under the old field name "Class" load into BaseClass.
    /// </summary>
    [FormerlySerializedAs("Class")]
    public CarClass BaseClass;

    public float StartLineWobbleDriftAngleBias = 0.1f;
    public float StartLineWobbleScale = 100.0f;

    public float StraightZoneWobbleMaxDriftAngle = 30.0f;
    public float StraightZoneWobbleScale = 30.0f;

    public float StraightZoneDragForce = 5.0f;
    public AnimationCurve StraightZoneOvercookBrakingForce = new AnimationCurve(new Keyframe(0.0f, 0.0f),
                                                                                new Keyframe(70.0f, 0.0f),
                                                                                new Keyframe(90.0f, 50.0f));
    public float OvercookDamping = 2.0f;
    public float InputTimeReleaseSpeed = 1.0f;
    public AnimationCurve StraightZoneAngleToSpringTension = new AnimationCurve(new Keyframe(0.0f, 5.0f), new Keyframe(90.0f, (5.0f/2.0f)));
    public float StraightZoneSpringBackTension = 2.0f;
    public float SpringDampingMinGain = 30.0f;
    public float SpringDampingSpeedGain = 0.5f;

    /// <summary>
    /// All three upgrade blocks give the same former name, so older data stored under "UpgradesMax"
    /// is offered to each of them.
    /// </summary>
    [FormerlySerializedAs ("UpgradesMax")]
    public CarUpgradeParams UpgradesProPackMax;
    [FormerlySerializedAs("UpgradesMax")]
    public CarUpgradeParams UpgradesHandlingPackMax;
    [FormerlySerializedAs("UpgradesMax")]
    public CarUpgradeParams UpgradesPowerPackMax;
    public CarUpgradeParams UpgradesMin;

    public int NumberOfGears;
    public float VisualSuspensionClamp;

    public float BodyPitchAccelForce = -1.0f;
    public float BodyPitchAccelMax = 6.0f;
    public float BodyPitchDecelMax = 3.0f;
    public float BodyPitchHeightScale = 0.01f;
    public float BodyRollForce = -0.05f;
    public float BodyRollMax = 10.0f;
    public float BodyRollHeightScale = 0.005f;

    public CarClass VisibleClass(CarUpgradeStatus carUpgradeStatus)
    {
        return VisibleClass(carUpgradeStatus, BaseClass);
    }

    public static string VisibleClass(CarUpgradeStatus carUpgradeStatus, string baseClass)
    {
        CarClass enumValue = CarClass.C;
        // Text that does not parse logs an error and gives "C" instead of throwing.
        bool parsedValid = (EnumUtils.TryParse<CarClass>(baseClass, out enumValue));
        if (parsedValid == false)
        {
            Debug.LogError("Failed to parse class {0} in CarPerformanceParams.VisibleClass()", baseClass);
            return CarClass.C.ToString();
        }

        return VisibleClass(carUpgradeStatus, enumValue).ToString();
    }

    public static CarClass VisibleClass(CarUpgradeStatus carUpgradeStatus, CarClass baseClass)
    {
        // The enum step relies on the declaration order C, B, A, S: for example, B with a pack
        // fitted becomes A. S is never raised. A null status, or a PackFitted of 0 or less, leaves
        // the class as it is.
        if (carUpgradeStatus != null && carUpgradeStatus.PackFitted > 0 && baseClass != CarClass.S)
        {
            return baseClass + 1;
        }
        return baseClass;
    }

    /// <summary>
    /// This is the text form of the enum step: "B" gives "A", while "S" and any unknown text come
    /// back unchanged.
    /// </summary>
    public static string ClassWithProPack(string baseClass)
    {
        switch (baseClass)
        {
            case "C": return "B";
            case "B": return "A";
            case "A": return "S";
        }
        return baseClass;
    }

    public static string VisibleClass(CarInventoryInstance carInstance)
    {
        return VisibleClass(carInstance.Item, carInstance.Status.CarUpgradeStatus);
    }

    public static string VisibleClass(CarInventoryItem carItem, CarUpgradeStatus carUpgradeStatus)
    {
        string visibleClass = "?";

        // The inventory item's class text is raised only when a pack is fitted, so an unrecognised
        // class string passes through unchanged.
        visibleClass = carItem.BaseClass();

        if (carUpgradeStatus != null && carUpgradeStatus.PackFitted > 0)
        {
            return ClassWithProPack(visibleClass);
        }

        return visibleClass;
    }

    public static string Manufacturer(CarInventoryInstance carInstance)
    {
        return Manufacturer(carInstance.Item);
    }

    public static string Manufacturer(CarInventoryItem carItem)
    {
        return carItem.ModelData.Manufacturer;
    }
}
