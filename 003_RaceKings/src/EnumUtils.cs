using System;

// Generic helpers for enums (the callers' enum type parameters are only constrained to struct).
public static class EnumUtils
{
	public static bool TryParse<T>(string text, out T value) where T : struct
	{
		if (string.IsNullOrEmpty(text))
		{
			value = default(T);
			return false;
		}
		return Enum.TryParse<T>(text, out value);
	}

	public static T Parse<T>(this string text) where T : struct
	{
		return Enum.Parse<T>(text);
	}

	public static T[] GetValues<T>() where T : struct
	{
		return (T[])Enum.GetValues(typeof(T));
	}

	public static Array GetValues(Type enumType)
	{
		return Enum.GetValues(enumType);
	}

	public static T GetValue<T>(int value) where T : struct
	{
		return (T)Enum.ToObject(typeof(T), value);
	}

	public static int Count<T>() where T : struct
	{
		return Enum.GetValues(typeof(T)).Length;
	}

	// The value after |value| in declaration order, wrapping round to the first.
	public static T NextValue<T>(T value) where T : struct
	{
		T[] values = GetValues<T>();
		int index = Array.IndexOf(values, value);
		return values[(index + 1) % values.Length];
	}

	public static T Max<T>(T a, T b) where T : struct
	{
		return Convert.ToInt64(a) >= Convert.ToInt64(b) ? a : b;
	}

	public static bool CheckValid<T>(T value, bool throwIfInvalid = true) where T : struct
	{
		if (Enum.IsDefined(typeof(T), value))
		{
			return true;
		}
		string message = string.Format("{0} is not a valid {1}", value, typeof(T).Name);
		if (throwIfInvalid)
		{
			throw new ArgumentException(message);
		}
		Debug.LogError(message);
		return false;
	}
}
