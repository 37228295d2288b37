/*
 * Serializable tuning containers: fixed stage counts per upgrade status, per-class pip adjustments
 * with drift-angle speed curves for each pack, and corner-exit auto-throttle settings. Unity
 * stores the serializable classes inline wherever they appear as fields. The FormerlySerializedAs
 * attributes let values saved under older field names load into the current fields.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Compile-time counts of upgrade stages: three base, three ProPack and one tuning, seven in all.
/// </summary>
public class UpgradeStageCounts {
	public const int Base		= 3;
	public const int ProPack	= 3;
	public const int TuningPack	= 1;
	public const int MinStage	= 1;
}

[System.Serializable]
public class UpgradeClassParams
{
	/// <summary>
	/// Values saved under the old field name still load here after the rename.
	/// </summary>
	[FormerlySerializedAs("ProPack1PipDrop")]
	[Tooltip("Pips decrement for Pro Pack. Zero for normal increment.")]
	public int ProPackPipDrop = 2;
	
	[Tooltip("Addtional pips increment for Tuning Pack. Zero for normal increment.")]
	public int TuningPackPipIncrement = 1;

	[Tooltip("Addtional pips increment at each stage. Zero for normal increment.")]
	public int StagePipIncrement = 1;
	
	/// <summary>
	/// drift angle to speed
	/// </summary>
	public AnimationCurve BaseDriftZoneAngleToSpeedMultiplier = new AnimationCurve(new Keyframe(-80, 0.6f),
	                                                                				   new Keyframe(-40, 0.8f),
	                                                                				   new Keyframe(-10, 1f),
	                                                                				   new Keyframe(10, 1f),
	                                                                				   new Keyframe(13, 0.7f),
	                                                                				   new Keyframe(50, 0.6f));

	/// <summary>
	/// Each curve maps a drift angle to a speed multiplier and starts with the same keys: 1.0
	/// between −10 and 10, 0.7 at 13 and 0.6 at 50. Unity interpolates between keys, so 0 degrees
	/// gives 1.0 and −60 lies between 0.6 and 0.8.
	/// </summary>
	[FormerlySerializedAs("ProPack1DriftZoneAngleToSpeedMultiplier")]
	public AnimationCurve ProPackDriftZoneAngleToSpeedMultiplier = new AnimationCurve(new Keyframe(-80, 0.6f),
	                                                                				   new Keyframe(-40, 0.8f),
	                                                                				   new Keyframe(-10, 1f),
	                                                                				   new Keyframe(10, 1f),
	                                                                				   new Keyframe(13, 0.7f),
	                                                                				   new Keyframe(50, 0.6f));
	
	[FormerlySerializedAs("ProPack2DriftZoneAngleToSpeedMultiplier")]
	public AnimationCurve PowerPackDriftZoneAngleToSpeedMultiplier = new AnimationCurve(new Keyframe(-80, 0.6f),
	                                                                				    new Keyframe(-40, 0.8f),
	                                                                				    new Keyframe(-10, 1f),
	                                                                				    new Keyframe(10, 1f),
	                                                                				    new Keyframe(13, 0.7f),
	                                                                				    new Keyframe(50, 0.6f));
	
	[FormerlySerializedAs("ProPack2DriftZoneAngleToSpeedMultiplier")]
	public AnimationCurve HandlingPackDriftZoneAngleToSpeedMultiplier = new AnimationCurve(new Keyframe(-80, 0.6f),
	                                                                				       new Keyframe(-40, 0.8f),
	                                                                				       new Keyframe(-10, 1f),
	                                                                				       new Keyframe(10, 1f),
	                                                                				       new Keyframe(13, 0.7f),
	                                                                				       new Keyframe(50, 0.6f));
}

/// <summary>
/// Four plain tunables with no logic; any reading of them happens where the class is used.
/// </summary>
[System.Serializable]
public class CornerExitParams
{
	public float AutoThrottleAmount = 0.75f;
	
	public float AutoThrottleFullDuration = 0.25f;
	
	public float AutoThrottleFadeDuration = 0.25f;
	
	public float AutoThrottleFullEffectSpeed = 20.0f;
}
