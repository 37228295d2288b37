using UnityEngine;

// Tuning shared by every car (the "GlobalCarParams" resource): drift, handbrake, steering, start-line and body-motion settings.
public class GlobalCarParams : ScriptableObject
{
	[Header("Drift")]
	public AnimationCurve AngleToSteeringForce = AnimationCurve.Linear(0f, 1f, 90f, 1f);
	public float DriftAngVelMax = 200f;
	public float DriftNeedleDropSpeed = 20f;
	public float DriftNeedleDropSpeedDamping = 5f;
	public float DriftSpeedBlendAngle = 10f;
	public float DriftSpeedToThrottlePersistTime = 0.01f;
	public float DriftSteerMinSpeed = 10f;
	public float DriftSteerMaxSpeed = 40f;
	public float DriftZoneExitOvercookAngleMax = 20f;
	public float DriftZoneExitSpeedScale = 0.5f;
	public float DriftZoneMaxHandbrakeAngle = 60f;
	public float DriftZoneMaxThrottleAngle = 45f;
	public float DriftZoneMaxWrongWayAngle = 10f;
	public float StraightZoneMaxAngle = 10f;
	public float MaxAngleDamping = 5f;
	public float MaxVisualCarFrontWheelAngle = 35f;

	[Header("Steering")]
	public float SteerProportionalConstant = 1f;
	public float SteerIntegralConstant = 0.1f;
	public float SteerDerivativeConstant = 0.1f;
	public float IntegralMul = 0.99f;
	public float PowerInputTimeToSteeringForceNegativeWeighting = 0.33f;
	public float HandlingInputTimeToSteeringForceNegativeWeighting = 0.33f;
	public float BrakingInputTimeToSteeringForceNegativeWeighting = 0.33f;
	public float FullSpringTensionSpeed = 30f;
	public float LowSpeedSpringDamping = 5f;
	public float LowSpeedSpringDampingMaxSpeed = 20f;
	public float SpringDampingResetSpeed = 5f;
	public float WorldAngVelForce = 10f;
	public float WorldAngVelDamping = 5f;
	public float WorldAngVelMax = 90f;

	[Header("Handbrake")]
	public AnimationCurve TimeToHandbrakeForce = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public float HandbrakeDigitalReleaseAngle = 45f;
	public float HandbrakeDigitalReleaseSpeed = 10f;
	public float HandbrakeLineFeedbackLimitOffset = 5f;
	public float HandbrakeLinePerfectPos = 0.5f;
	public float HandbrakeMinStrengthSpeed = 10f;
	public float HandbrakeMaxStrengthSpeed = 60f;
	public float HandbrakeWheelLockSpeed = 5f;
	public float HandbrakeWheelTurnInAngle = 20f;
	public float HandbrakeWheelTurnInDamping = 5f;
	public float HandbrakeWheelTurnInFadeSpeed = 20f;
	public float HandbrakeWheelTurnInReleaseDamping = 5f;

	[Header("Wheels and engine")]
	public float Gearing = 30f;
	public float MaxRevs = 8000f;
	public float TractionGainSpeed = 5f;
	public float WheelSpinForce = 1f;
	public float WheelSpinMaxSpeed = 30f;

	[Header("Start")]
	public float PerfectStartPressTimeLimit = 0.1f;
	public float OkStartPressTimeLimit = 0.3f;
	public float OkStartPressAITimeLimit = 0.3f;

	[Header("Upgrades")]
	public float PowerToWeightUpgradeRatio = 0.5f;
	public float BrakingToWeightUpgradeRatio = 0.5f;
	public float BrakingToHandlingUpgradeRatio = 0.5f;
	public UpgradeClassParams ClassCUpgradeParams = new UpgradeClassParams();
	public UpgradeClassParams ClassBUpgradeParams = new UpgradeClassParams();
	public UpgradeClassParams ClassAUpgradeParams = new UpgradeClassParams();
	public UpgradeClassParams ClassSUpgradeParams = new UpgradeClassParams();

	[Header("Corner exit")]
	public CornerExitParams ClassCCornerExitParams = new CornerExitParams();
	public CornerExitParams ClassBCornerExitParams = new CornerExitParams();
	public CornerExitParams ClassACornerExitParams = new CornerExitParams();
	public CornerExitParams ClassSCornerExitParams = new CornerExitParams();

	[Header("Body")]
	public float BodyInAirPitchForce = 1f;
	public float BodyPitchForceSmoothing = 0.1f;
	public float BodyPitchMaxForceSpeed = 60f;
	public float BodyRollForceSmoothing = 0.1f;
	public float CarPositionDeltaCorrectionForce = 1f;
	public float CarPositionDeltaMax = 0.1f;
	public float CarXRotationCorrectionForce = 1f;
	public float CarXRotationCorrectionForceStartAngle = 5f;
	public float CarXRotationMaxAngle = 10f;
	public float CarYRotationCorrectionForce = 1f;
	public float CarYRotationMaxAngle = 10f;
	public float CarZRotationCorrectionForce = 1f;
	public float CarZRotationCorrectionForceStartAngle = 5f;
	public float CarZRotationMaxAngle = 10f;

	public CornerExitParams GetCornerExitParams(CarPerformanceParams.CarClass carClass)
	{
		switch (carClass)
		{
			case CarPerformanceParams.CarClass.B:
				return ClassBCornerExitParams;
			case CarPerformanceParams.CarClass.A:
				return ClassACornerExitParams;
			case CarPerformanceParams.CarClass.S:
				return ClassSCornerExitParams;
			default:
				return ClassCCornerExitParams;
		}
	}
}
