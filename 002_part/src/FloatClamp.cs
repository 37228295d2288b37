// Clamp as an extension (float's own static Clamp takes the value as an argument).
public static partial class FloatExtensions
{
	public static float Clamp(this float value, float min, float max)
	{
		return value < min ? min : value > max ? max : value;
	}
}
