/*
 * Formats float and nullable float values using the invariant culture, so the text does not depend
 * on the current thread's culture. A null nullable yields an empty string instead of throwing.
 */
using System;
using System.Globalization;

public static partial class FloatExtensions
{
	public static string ToStringInvariant(this float value)
	{
		return value.ToString(CultureInfo.InvariantCulture);
	}
	
	public static string ToStringInvariant(this Nullable<float> value)
	{
		return value != null ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
	}
	
	public static string ToStringInvariant(this float value, string format)
	{
		return value.ToString(format, CultureInfo.InvariantCulture);
	}

	public static string ToStringInvariant(this Nullable<float> value, string format)
	{
		return value != null ? value.Value.ToString(format, CultureInfo.InvariantCulture) : string.Empty;
	}
}
