/*
 * Formats floats through a CharArrayBuilder and truncates them toward negative infinity at a given
 * decimal digit.
 */
using UnityEngine;

public static partial class FloatExtensions
{
	public static string WorkingToString(this float number) {
		return number.WorkingToString("G");
	}

	public static string WorkingToString(this float number, string format) {
		var builder = new CharArrayBuilder(capacity: 16);
		builder.Append(number, format);
		return builder.ToString();
	}

	/// <summary>
	/// Example: 1.2345f.FloorTo(2) floors 123.45 to 123, giving 1.23; -1.234f gives -1.24.
	/// </summary>
	public static float FloorTo(this float number, int digits) {
		var pow = Mathf.Pow(10f, digits);
		return Mathf.Floor(number * pow) / pow;
	}
}
