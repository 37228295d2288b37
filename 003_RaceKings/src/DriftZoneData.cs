// What a drift zone asks of a car at one distance along the spline.
public struct DriftZoneData
{
	public float Angle;
}
