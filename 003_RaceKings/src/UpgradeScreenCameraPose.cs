using System;
using UnityEngine;

// Where the upgrades screen's camera looks from: orbit angles and distance around a target.
[Serializable]
public struct UpgradeScreenCameraPose
{
	public float Rotation;
	public float Height;
	public float Roll;
	public float Distance;
	public float FieldOfView;
	public Vector3 Target;
}
