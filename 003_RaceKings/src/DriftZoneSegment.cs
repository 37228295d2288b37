// One point of a drift zone: the drift angle wanted at a spline distance.
[System.Serializable]
public struct DriftZoneSegment
{
	public float Distance;

	public float Angle;
}
