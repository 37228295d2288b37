/*
 * Holds tunable chase-camera settings as a Unity asset. These are perfect-zone blend attributes,
 * particle prefabs, camera shake values, and per-situation blocks of easing, height, yaw, roll,
 * distance and shake values. Init resets the timers of all six perfect-zone attributes so each
 * starts from its out value. On devices where DeviceQuality.EnvLod is 0 it also spawns the
 * wind-line and litter particle objects with emission at zero and publishes them through WindLines
 * and Litter. On any other EnvLod those two properties stay null, so code reading them has to
 * check first.
 */
using UnityEngine;

/// <summary>
/// As a ScriptableObject its public fields are stored in the asset, and the initializers below only
/// seed newly created assets, so editing a default here does not change values already saved in an
/// existing asset.
/// </summary>
public class CarCameraParams : ScriptableObject
{
	/// <summary>
	/// Set only by Init, and only when EnvLod is 0; otherwise null. Unity does not serialize
	/// auto-properties, so this is never stored in the asset.
	/// </summary>
	public ParticleSystem WindLines {get; private set;}
	public ParticleSystem Litter {get; private set;}
 
	/// <summary>
	/// Each vignette attribute returns a value between its own OutValue and InValue, moved by the
	/// timer its Update advances on each call; Init zeroes that timer.
	/// </summary>
	[Header("Vignette")]
	public PerfectZoneCameraFloat PerfectZoneVignetteScale;
	public PerfectZoneCameraFloat PerfectZoneVignettePower;
	public PerfectZoneCameraFloat PerfectZoneVignetteRadiusX;
	public PerfectZoneCameraFloat PerfectZoneVignetteRadiusY;
	public PerfectZoneCameraColor PerfectZoneVignetteColor;
	
	[Header("Particle Systems")]
	public PerfectZoneCameraFloat PerfectZoneWindLinesEmissionRate;
	
	/// <summary>
	/// The prefab needs a ParticleSystem on its root object, because Init reads it with
	/// GetComponent on the spawned instance and then sets its emission.
	/// </summary>
	public GameObject WindLinesPrefab;
	public float WindLinesHeight;
	
	public float WindLinesDist = 5.0f;
	
	public GameObject LitterPrefab;
	public float LitterHeight;
	
	public float LitterEmissionMinSpeed = 10.0f;
	public float LitterEmissionSpeedMul = 5.0f;
	
	public float LitterDist = 5.0f;


	[Header("Camera Shake")]
	public float CameraShakeSpringTension = 300.0f;
	public float CameraShakeSpringDamping = 5.0f;
	public float CameraShakePitchForce = 1.0f;
	public float CameraShakeYawForce = 1.0f;
	public float CameraShakeRollForce = 1.0f;
	public float CameraShakeMinForceFreq = 0.1f;
	public float CameraShakeMaxForceFreq = 0.25f;

	public bool CameraShakeTestForceEnabled;
	public float CameraShakeTestForce = 1.0f;

	/// <summary>
	/// Header attributes only group these fields in the Inspector and have no effect at run time.
	/// </summary>
	[Header("Chase Camera")]
	public float ScreenAspectFovWeighting = 1.0f;

	public float CameraDistDamping = 0.1f;

	public float LandCameraShakeMinVel = 0.5f;
	public float LandCameraShakeScale = 0.5f;
	public float LandCameraShakeMaxForce = 5.0f;
	
	public float BodyPitchForce = -0.2f;
	public float BodyPitchMax = 5.0f;
	public float BodyPitchForceSmoothing = 0.9f;

	public float TrackWidthScale = 0.25f;
	public float TrackWidthTargetScale = 0.5f;

	public float DefaultFov = 50.0f;


	[Header("Drift Zone")]
	public float DriftZoneCameraEasingDuration = 1.0f;
	public float DriftZoneCameraEasingPower = 1.0f;

	public float DriftZoneCameraTargetHeight = 0.5f;
	public float DriftZoneCameraTargetYaw;
	public float DriftZoneCameraHeight;
	public float DriftZoneCameraYaw = 10.0f;
	public float DriftZoneCameraRoll = 10.0f;

	public float DriftZoneCameraStartOffset = 5.0f;
	public float DriftZoneCameraEndOffsetScale = 0.5f;
	public float DriftZoneCameraTrackingMaxAngle = 60.0f;

	public float DriftZoneCameraDist = 2.7f;
	public float DriftZoneCameraDistForce = 2.0f;

	public float DriftZoneCameraShakeStartAng = 90.0f;
	public float DriftZoneCameraShakeEndAng = 110.0f;
	public float DriftZoneCameraShakeForce = 5.0f;


	[Header("Straight Zone")]
	public float StraightZoneCameraEasingDuration = 1.25f;
	public float StraightZoneCameraEasingPower = 1.0f;

	public float StraightZoneCameraMaxRoll;

	public float StraightZoneCameraFovEasingDuration = 1.0f;
	public float StraightZoneCameraFovEasingPower = 0.5f;
	public float StraightZoneCameraFovDelta = 10.0f;
	public float StraightZoneCameraFovDeltaStartSpeedScale = 0.2f;
	public float StraightZoneCameraFovDeltaDropDuration = 0.5f;

	public float StraightZoneCameraWindLinesMaxEmission = 100.0f;
	public float StraightZoneCameraWindLinesBoostEmission = 100.0f;
	public float StraightZoneCameraWindLinesMaxEmissionSpeed = 50.0f;

	public float StraightZoneCameraTargetHeight = 1.0f;
	public float StraightZoneCameraHeight = 1.0f;
	public float StraightZoneCameraDistMin = 3.0f;
	public float StraightZoneCameraDistMax = 4.0f;
	public float StraightZoneCameraDistCoastingForce = 0.01f;
	public float StraightZoneCameraDistThrottleForce = 0.01f;
	public float StraightZoneCameraDistThrottleMaxForce = 1.0f;
	public float StraightZoneCameraDistThrottleMaxAng = 50.0f;
	public float StraightZoneCameraDistThrottleMinAng = 30.0f;

	public float StraightZoneCameraShakeMaxSpeed = 60.0f;
	public float StraightZoneCameraShakeMaxForce = 10.0f;

	[Header("Start Line")]
	public float StartLineCameraEasingDuration = 4.0f;
	public float StartLineCameraEasingPower = 1.0f;

	public float StartLineCameraTargetHeight = 1.0f;
	public float StartLineCameraTargetYaw;
	public float StartLineCameraHeight = 1.0f;
	public float StartLineCameraYaw;
	public float StartLineCameraRoll;

	public float StartLineCameraShakeForce = 5.0f;


	[Header("Handbrake")]
	public float HandbrakeCameraEasingDuration = 0.25f;
	public float HandbrakeCameraEasingPower = 1.0f;

	public float HandbrakeCameraTargetHeight = 1.0f;
	public float HandbrakeCameraTargetYaw;
	public float HandbrakeCameraHeight = 1.0f;
	public float HandbrakeCameraYaw;
	public float HandbrakeCameraRoll;

	public float HandbrakeCameraMaxStrengthSpeed = 50.0f;
	public float HandbrakeCameraMaxWrongWayAngle = 30.0f;

	public float HandbrakeCameraDistOffset;

	public float HandbrakeCameraShakeForce = 5.0f;


	[Header("FTUE Straight")]
	public float FTUEStraightCameraHoldDuration = 2.0f;

	public float FTUEStraightCameraTargetHeight = 1.0f;
	public float FTUEStraightCameraHeight = 1.0f;
	public float FTUEStraightCameraTargetOffsetX = 0.0f;
	public float FTUEStraightCameraTargetOffsetZ = 0.0f;
	public float FTUEStraightCameraDistOffset = 2.0f;
	public float FTUEStraightCameraTargetYaw;
	public float FTUEStraightCameraYaw;
	public float FTUEStraightCameraRoll;
	public float FTUEStraightCameraFovOffset = 0.0f;

	public float FTUEStraightCameraShakeForce = 5.0f;


	[Header("FTUE Drift Start")]
	public float FTUEDriftStartCameraEasingDuration = 2.0f;

	public float FTUEDriftStartCameraTargetHeight = 1.0f;
	public float FTUEDriftStartCameraHeight = 1.0f;
	public float FTUEDriftStartCameraDistOffset = 2.0f;
	public float FTUEDriftStartCameraTargetYaw;
	public float FTUEDriftStartCameraYaw;
	public float FTUEDriftStartCameraRoll;
	public float FTUEDriftStartCameraFovOffset = 0.0f;

	public float FTUEDriftStartCameraShakeForce = 5.0f;


	[Header("FTUE Drift End")]
	public float FTUEDriftEndCameraEasingDuration = 2.0f;

	public float FTUEDriftEndCameraTargetHeight = 1.0f;
	public float FTUEDriftEndCameraHeight = 1.0f;
	public float FTUEDriftEndCameraDistOffset = 2.0f;
	public float FTUEDriftEndCameraTargetYaw;
	public float FTUEDriftEndCameraYaw;
	public float FTUEDriftEndCameraRoll;
	public float FTUEDriftEndCameraFovOffset;

	public float FTUEDriftEndCameraShakeForce = 5.0f;


	[Header("FTUE Handbrake")]
	public float FTUEHandbrakeCameraEasingDuration = 0.5f;

	public float FTUEHandbrakeCameraTargetOffsetX = 0.0f;
	public float FTUEHandbrakeCameraTargetOffsetZ = 0.0f;
	public float FTUEHandbrakeCameraTargetHeight = 1.0f;
	public float FTUEHandbrakeCameraTargetYaw;
	public float FTUEHandbrakeCameraHeight = 1.0f;
	public float FTUEHandbrakeCameraYaw;
	public float FTUEHandbrakeCameraRoll = 0.0f;
	public float FTUEHandbrakeCameraFovOffset = 0.0f;

	public float FTUEHandbrakeCameraStartDistOffset = 10.0f;
	public float FTUEHandbrakeCameraDistOffset = 2.0f;
	
	[Header("Chase Cam Weightings")]
	public float ChaseCamCarLengthWeighting = 0.5f;
	public float ChaseCamCarHeightWeighting = 0.5f;
	public float ChaseCamCarBounceWeighting = 1.0f;
	public float ChaseCamBodyRollWeighting = 1.0f;

	/// <summary>
	/// Both default to false, and nothing in this class reads them.
	/// </summary>
	[Header("Fake Flags")]
	public bool FakeInPerfect = false;
	public bool FakeInStraight = false;


	/// <summary>
	/// Resets the six perfect-zone timers. Each call at EnvLod 0 instantiates fresh particle
	/// objects, so a second call leaves the earlier ones in the scene while WindLines and Litter
	/// point only at the newest.
	/// </summary>
	public void Init()
	{

		this.PerfectZoneVignetteScale.Init();
		this.PerfectZoneVignettePower.Init();
		this.PerfectZoneVignetteRadiusX.Init();
		this.PerfectZoneVignetteRadiusY.Init();
		this.PerfectZoneVignetteColor.Init();
		this.PerfectZoneWindLinesEmissionRate.Init();

		// Particles are created only when EnvLod is 0; at any other value no prefab is
		// instantiated and both properties stay null.
		if(DeviceQuality.EnvLod == 0)
		{
			// Instantiate clones the prefab into the scene as a new object; the prefab field
			// itself is left unchanged.
			GameObject windLineObj = GameObject.Instantiate(this.WindLinesPrefab) as GameObject;
			this.WindLines = windLineObj.GetComponent<ParticleSystem>();
			// Emission starts at zero so the spawned systems emit nothing until a rate is set
			// later.
			this.WindLines.SetEmissionRate(0.0f);

			GameObject litterObj = GameObject.Instantiate(this.LitterPrefab) as GameObject;
			this.Litter = litterObj.GetComponent<ParticleSystem>();
			this.Litter.SetEmissionRate(0.0f);
		}
	}
}
