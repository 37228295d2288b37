// What a spline sign shows (SplineSign.SetType also takes "Prefab_<name>" values for prefab signs).
public enum SplineSignType
{
	Image,
}
