/*
 * Formats integers for display: WorkingToString through a CharArrayBuilder, ordinals with English
 * suffixes, and Scale, which shortens large numbers with a localized magnitude suffix. Scale picks
 * the IndianSuffixes table for four country codes from Locale.Default and StandardSuffixes
 * elsewhere, then keeps at most maxDigits leading digits. RunUnitTests checks Scale under forced
 * en-GB and hi-IN locales and resets the locale afterwards.
 */
using System;
using System.Threading;
using UnityEngine;

[HasUnitTests]
public static class IntegerExtensions
{
	/// <summary>
	/// One scale step: a Language key for its suffix and the power of ten it stands for, with
	/// Minimum precomputed as 10^Magnitude, the smallest number that takes the suffix.
	/// </summary>
	class NumberSuffix
	{
		public string Name;
		public int    Magnitude;
		public long   Minimum;

		public NumberSuffix(string name, int magnitude) {
			Name = name;
			Magnitude = magnitude;
			Minimum = (long)Math.Pow(10, Magnitude);
		}
	}

	/// <summary>
	/// Must stay in ascending Magnitude order, because Scale walks the array from the end and takes
	/// the first entry whose Minimum the number reaches.
	/// </summary>
	static NumberSuffix[] StandardSuffixes = {
		new NumberSuffix("TEXT_THOUSANDS_SUFFIX", 3),
		new NumberSuffix("TEXT_MILLIONS_SUFFIX", 6),
		new NumberSuffix("TEXT_BILLIONS_SUFFIX", 9),
		new NumberSuffix("TEXT_TRILLIONS_SUFFIX", 12),
		new NumberSuffix("TEXT_QUADRILLIONS_SUFFIX", 15),
		new NumberSuffix("TEXT_QUINTILLIONS_SUFFIX", 18),
	};

	/// <summary>
	/// Same ordering rule; after the thousand the steps go up two digits at a time, to 10^17.
	/// </summary>
	static NumberSuffix[] IndianSuffixes = {
		new NumberSuffix("TEXT_THOUSANDS_SUFFIX", 3),
		new NumberSuffix("TEXT_LAHK_SUFFIX", 5),
		new NumberSuffix("TEXT_CRORE_SUFFIX", 7),
		new NumberSuffix("TEXT_ARAB_SUFFIX", 9),
		new NumberSuffix("TEXT_KHARAB_SUFFIX", 11),
		new NumberSuffix("TEXT_NEEL_SUFFIX", 13),
		new NumberSuffix("TEXT_PADMA_SUFFIX", 15),
		new NumberSuffix("TEXT_SHANKH_SUFFIX", 17),
	};

	public static string WorkingToString(this int number) {
		return number.WorkingToString("G");
	}

	public static string WorkingToString(this long number) {
		return number.WorkingToString("G");
	}

	public static string WorkingToString(this int number, string format) {
		var builder = new CharArrayBuilder(16);
		builder.Append(number, format);
		return builder.ToString();
	}

	public static string WorkingToString(this long number, string format) {
		// Sized 20, the length of the longest long in G format, -9223372036854775808.
		var builder = new CharArrayBuilder(20);
		builder.Append(number, format);
		return builder.ToString();
	}

	/// <summary>
	/// Numbers below 10^maxDigits, including zero and every negative number, are returned whole
	/// with group separators, e.g. 1234 with maxDigits 4 gives "1,234" under en-GB.
	/// </summary>
	public static string Scale(this long number, bool removeZeros = false, int maxDigits = 4) {
		if (number < (long)Mathf.Pow(10f, maxDigits)) {
			return number.WorkingToString("N0");
		}
		var magnitude = 0;
		var suffix = string.Empty;
		var country = Locale.Default.Country;
		var suffixes = (country == "IN" || country == "BD" || country == "PK" || country == "NP") ? IndianSuffixes : StandardSuffixes;
		// Takes the largest suffix whose Minimum the number reaches; if none does, magnitude stays
		// 0 and the suffix empty.
		for (var i = suffixes.Length - 1; i >= 0; i--) {
			var item = suffixes[i];
			if (number >= item.Minimum) {
				magnitude = item.Magnitude;
				suffix = Language.Get(item.Name);
				break;
			}
		}
		// count is the number of digits left of the suffix's magnitude: 12345 with the thousand
		// step gives "12345", count 2, major "12".
		var full = number.ToString();
		var count = full.Length - magnitude;
		var major = full.Substring(0, count);
		// When those leading digits already fill maxDigits, the rest is dropped by integer
		// division: 123456 with maxDigits 3 gives 123 plus the thousands suffix, "123K" in the
		// tests.
		if (count >= maxDigits) {
			return (number / (long)Mathf.Pow(10f, magnitude)).WorkingToString("N0") + suffix;
		}
		// Otherwise the fraction takes the next maxDigits - count digits, truncated not rounded:
		// 12345 with maxDigits 4 gives minor "34", so "12.34K".
		var minor = full.Substring(count, maxDigits - count);

		// Trailing zeros are stripped, so 1000000 with maxDigits 4 becomes "1" plus the millions
		// suffix instead of "1.000".
		if (removeZeros) {
			var trim = minor.Length;
			while (trim > 0 && minor[trim - 1] == '0') {
				trim--;
			}
			minor = minor.Substring(0, trim);
		}
		
		if (minor.Length > 0) {
			// Only the first character of the current culture's decimal separator is used, and
			// major is not grouped.
			var decimalSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
			return major + decimalSeparator + minor + suffix;
		}
		else {
			return major + suffix;
		}
	}

	/// <summary>
	/// Returns plain digits for zero and negatives; 11, 12 and 13 in the last two digits take "th",
	/// as in 112th, otherwise the last digit decides: 21st, 22nd, 23rd, 24th.
	/// </summary>
	public static string AppendOrdinal(this int number) {
		if (number <= 0) {
			return number.ToString();
		}
		var digit = number % 100;
		switch (digit) {
			case 11:
			case 12:
			case 13:
				return number + "th";

			default:
				digit = number % 10;
				switch (digit) {
					case 1:  return number + "st";
					case 2:  return number + "nd";
					case 3:  return number + "rd";
					default: return number + "th";
				}
		}
	}

	static void RunUnitTests() {
		// Scale reads Locale.Default on every call, so each block of cases must run after its
		// Locale.Force; the expectations assume the Language suffixes resolve to K, M, B, T, P, E
		// and, for hi-IN, K, L, CR, AR, KH, NE, PA, SH.
		Locale.Force("en-GB");
		Test(      0L,                 "0", 4);
		Test(      1L,                 "1", 4);
		Test(      9L,                 "9", 4);
		Test(     12L,                "12", 4);
		Test(     99L,                "99", 4);
		Test(    123L,               "123", 4);
		Test(    999L,               "999", 4);

		Test(   1234L,          "1K",      1);
		Test(   1234L,          "1.23K",   3);
		Test(   1234L,          "1,234",   4);
		Test(   9999L,          "9,999",   4);

		Test(  12345L,          "12.3K",   3);
		Test(  12345L,          "12.34K",  4);
		Test(  99990L,          "99.99K",  4);

		Test( 123456L,         "123K",     3);
		Test( 123456L,         "123.4K",   4);
		Test( 999900L,         "999.9K",   4);

		Test(1234567L,         "1.23M",    3);
		Test(1234567L,         "1.234M",   4);
		Test(9999000L,         "9.999M",   4);

		Test(12345678L,        "12.3M",    3);
		Test(12345678L,        "12.34M",   4);
		Test(99990000L,        "99.99M",   4);

		Test( 123456789L,      "123M",     3);
		Test( 123456789L,      "123.4M",   4);
		Test( 999900000L,      "999.9M",   4);

		Test(1234567890L,      "1.23B",    3);
		Test(1234567890L,      "1.234B",   4);
		Test(2147483647L,      "2.147B",   4);
		Test(2147483648L,      "2.147B",   4);
		Test(9999000000L,      "9.999B",   4);

		Test(12345678900L,     "12.3B",    3);
		Test(12345678900L,     "12.34B",   4);
		Test(99990000000L,     "99.99B",   4);

		Test(123456789000L,    "123B",     3);
		Test(123456789000L,    "123.4B",   4);
		Test(999900000000L,    "999.9B",   4);

		Test(1234567890000L,   "1.23T",    3);
		Test(1234567890000L,   "1.234T",   4);
		Test(9999000000000L,   "9.999T",   4);

		Test(12345678900000L,  "12.3T",    3);
		Test(12345678900000L,  "12.34T",   4);
		Test(99990000000000L,  "99.99T",   4);

		Test(123456789000000L, "123T",     3);
		Test(123456789000000L, "123.4T",   4);
		Test(999900000000000L, "999.9T",   4);

		Test( 1234567890000000L, "1.23P",  3);
		Test( 1234567890000000L, "1.234P", 4);
		Test( 9999000000000000L, "9.999P", 4);

		Test( 12345678900000000L, "12.3P",  3);
		Test( 12345678900000000L, "12.34P", 4);
		Test( 99990000000000000L, "99.99P", 4);

		Test(123456789000000000L, "123P",   3);
		Test(123456789000000000L, "123.4P", 4);
		Test(999900000000000000L, "999.9P", 4);

		Test(1234567890000000000L, "1.23E",  3);
		Test(1234567890000000000L, "1.234E", 4);
		Test(9223372036854775807L, "9.223E", 4);

		Locale.Force("hi-IN");
		Test(      0L,                "0", 4);
		Test(      1L,                "1", 4);
		Test(      9L,                "9", 4);
		Test(     12L,               "12", 4);
		Test(     99L,               "99", 4);
		Test(    123L,              "123", 4);
		Test(    999L,              "999", 4);

		Test(   1234L,         "1,234",   4);
		Test(   9999L,         "9,999",   4);

		Test(  12345L,         "12.34K",  4);
		Test(  99990L,         "99.99K",  4);

		Test( 123456L,         "1.234L",  4);
		Test( 999900L,         "9.999L",  4);

		Test(1234567L,         "12.34L",  4);
		Test(9999000L,         "99.99L",  4);

		Test(12345678L,        "1.234CR", 4);
		Test(99990000L,        "9.999CR", 4);

		Test(123456789L,       "12.34CR", 4);
		Test(999900000L,       "99.99CR", 4);

		Test(1234567890L,      "1.234AR", 4);
		Test(2147483647L,      "2.147AR", 4);
		Test(2147483648L,      "2.147AR", 4);
		Test(9999000000L,      "9.999AR", 4);

		Test(12345678900L,     "12.34AR", 4);
		Test(99990000000L,     "99.99AR", 4);

		Test(123456789000L,    "1.234KH", 4);
		Test(999900000000L,    "9.999KH", 4);

		Test(1234567890000L,   "12.34KH", 4);
		Test(9999000000000L,   "99.99KH", 4);

		Test(12345678900000L,  "1.234NE", 4);
		Test(99990000000000L,  "9.999NE", 4);

		Test(123456789000000L, "12.34NE",  4);
		Test(999900000000000L, "99.99NE",  4);

		Test(1234567890000000L,  "1.234PA", 4);
		Test(9999000000000000L,  "9.999PA", 4);

		Test(12345678900000000L, "12.34PA", 4);
		Test(99990000000000000L, "99.99PA", 4);

		Test(123456789000000000L, "1.234SH", 4);
		Test(999900000000000000L, "9.999SH", 4);

		Test(1234567890000000000L, "12.34SH", 4);
		Test(9223372036854775807L, "92.23SH", 4);

		Locale.Reset();
	}

	/// <summary>
	/// Wraps each case in a disposable UnitTest built from the expected string and input, handing
	/// it the Scale output with zeros kept.
	/// </summary>
	static void Test(long value, string expectedResult, int maxDigits = 4) {
		using (var test = new UnitTest<string>(expectedResult, value)) {
			test.SetResult(value.Scale(removeZeros: false, maxDigits: maxDigits));
		}
	}
}
