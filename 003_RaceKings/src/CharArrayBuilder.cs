using System;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// A fast class for building a string within a char array. Implementation inspired by
/// http://www.codeproject.com/Articles/1130336/A-Fast-StringBuilder-Class-for-Csharp , which in
/// turn was inspired by https://msdn.microsoft.com/en-gb/library/system.text.stringbuilder.aspx .
/// It must be configured with the capacity upon construction and will pre-allocate all memory
/// that it is ever going to need.
/// Builder percolates errors by throwing exceptions.
/// The maximum number of characters it will ever hold is capacity - 1 but the extra character
/// means a null terminator can always be added for speed of extracting the result as a string.
/// Adding methods for other numeric formats should be easy, if anyone ever needs them.
/// </summary>
[HasUnitTests]
public class CharArrayBuilder
{
	#region constants and storage
	
	/// <summary>
	/// Character code of '0'. Subtracting it turns a digit char into its value, and adding it turns
	/// a digit back into a char.
	/// </summary>
	private const int ZeroCode = 48;
	private const int NineCode = 57;
	private const string HexCharsUpper = "0123456789ABCDEF";
	private const string HexCharsLower = "0123456789abcdef";
	
	private int Capacity;
	private char[] Chars;
	
	#endregion
	
	#region construction
	
	public CharArrayBuilder(int capacity)
	{	Capacity = capacity;
		// One slot beyond capacity holds the terminator. CheckSize lets Length reach Capacity, and
		// every append then writes '\0' at Chars[Length]. A capacity of 16 allocates 17 chars.
		Chars = new char[capacity + 1];
	}
	
	#endregion
	
	#region derived properties
	
	public int Length {get; private set;}			//!< Index of next free space in the builder array.
	/// <summary>
	/// Set by every change to the contents and cleared only by SetClean.
	/// </summary>
	public bool Dirty {get; private set;}			//!< Mechanism for tracking changes by clients.
	
	private NumberFormatInfo CurrentNumberFormat	//!< Gets the number format settings used by appending methods.
	{	get {return Thread.CurrentThread.CurrentCulture.NumberFormat;}
	}
	
	private string DecimalSeparator					//!< Gets the decimal separator used by appending methods.
	{	get {return CurrentNumberFormat.NumberDecimalSeparator;}
	}
	
	#endregion
	
	#region access
	
	// Provides direct access to built chars for performance, e.g. for passing into a native arrays or filling RectTransform arrays.
	public char this[int key]
	{	get {return Chars[key];}
	}
	
	#endregion
	
	#region functions
	
	public void SetClean()							//!< Clears the builder's dirty flag, called by client responsible for tracking changes.
	{	Dirty = false;
	}
	
	public void Clear()								//!< Clears the builder to empty - effective only if the builder is already filled.
	{	if( Length > 0 )								//  No point if the builder is currently empty because the task is already completed.
		{	Length = 0;
			// Keeps the raw buffer null-terminated for readers of the char[] conversion. Clearing
			// an already empty builder leaves Dirty untouched.
			Chars[0] = '\0';
			Dirty = true;
		}
	}
	
	/// <summary>
	/// Searches only the first Length chars, so stale chars past the end never match.
	/// </summary>
	public int IndexOf(char ch)						//!< Finds the index at which a given character occurs in the builder's contents, or -1 not found.
	{	for( int chx=0; chx<Length; chx++ )			//  Not the fastest of algorithms, i.e. linear time, but simple and reliable for small buffers.
			if( Chars[chx] == ch )					//  If we can't find a use for CharArrayBuilder for small buffers then we won't need it.
				return chx;
		return -1;
	}

	/// <summary>
	/// size is the Length after the write. It may equal Capacity because the array keeps one more
	/// slot for the terminator.
	/// </summary>
	private void CheckSize(int size)				//!< Poor man's bounds checking to stop us writing outside the buffer.
	{	if( size > Capacity )
			throw Debug.IndexOutOfRangeException("CharArray operation would exceed capacity of {0:N0}", Capacity);
	}
	
	/// <summary>
	/// Stops at the first '\0'. An array without one counts in full.
	/// </summary>
	public static int GetLength(char[] value)		//!< The Length property for our null-terminated char arrays.
	{	int limit = value.Length;
		for( int chx=0; chx<limit; chx++ )
			if( value[chx] == 0 )
				return chx;
		return limit;
	}
	
	// This could probably be implemented in C++ to a whole lot more easily with pointers
	public void Append(char[] value, int width=0)	//!< Appends the given string (assumed null-terminated if shorter than its actual length) to the end of the builder contents. Optionally left/right justified in a field of given character width.
	{	int len = GetLength(value);
		// A positive width pads on the left and a negative one on the right, up to |width|
		// characters. A longer value is never truncated: "ab" with 5 gives "   ab", and with -5
		// gives "ab   ".
		int lefts = width<=0 ? 0 : Math.Max(width-len, 0);
		int rights = width>=0 ? 0 : Math.Max(-width-len, 0);
		int copy = lefts + len + rights;			// No point if the given string is empty and unjustifed.
		if( copy == 0 )								// Even an empty string might be forced to tab across but keep it simple.
			return;
		// The whole run is checked before any write, so an overflow throws with the contents and
		// Length unchanged.
		CheckSize(Length + copy);
		for( int i=0; i<lefts; i++ )
			Chars[Length++] = ' ';
		for( int i=0; i<len; i++ )
			Chars[Length++] = value[i];
		for( int i=0; i<rights; i++ )
			Chars[Length++] = ' ';
		Chars[Length] = '\0';
		Dirty = true;
	}
	
	public void Append(string value, int width=0)	//!< Appends the given string to the end of the builder contents. Optionally left/right justified in a field of given character width.
	{	int len = value.Length;
		int lefts = width<=0 ? 0 : Math.Max(width-len, 0);
		int rights = width>=0 ? 0 : Math.Max(-width-len, 0);
		int copy = lefts + len + rights;			// No point if the given string is empty and unjustifed.
		if( copy == 0 )								// Even an empty string might be forced to tab across but keep it simple.
			return;
		CheckSize(Length + copy);
		for( int i=0; i<lefts; i++ )
			Chars[Length++] = ' ';
		for( int i=0; i<len; i++ )
			Chars[Length++] = value[i];
		for( int i=0; i<rights; i++ )
			Chars[Length++] = ' ';
		Chars[Length] = '\0';
		Dirty = true;
	}
	
	private static FormatException FormatException(string format, params object[] args)
	{	return new FormatException(format.Args(args));
	}

	private int ParsePrecision(string format, Type type)	//!< Gets the fractional part width in characters, i.e. given "F2" returns 2, and detects illegal format strings.
	{	int len = format.Length;
		if( len < 1 )
			throw FormatException("Empty format {0}", format.Quote());
		if( len == 1 )
		{	switch( format[0] )
			{	case 'C':
				case 'c':	return CurrentNumberFormat.CurrencyDecimalDigits;
				case 'D':
				case 'd':	return 0;
				case 'E':
				case 'e':	return 6;
				case 'F':
				case 'f':	return CurrentNumberFormat.NumberDecimalDigits;
				case 'G':
				// Default significant digits per type. The callers shown pass only typeof(int) or
				// typeof(float).
				case 'g':	{	if(		type == typeof(byte) || type == typeof(sbyte))	return 3;
								else if(type == typeof(int) || type == typeof(uint))	return 5;
								else if(type == typeof(long))							return 19;
								else if(type == typeof(ulong))							return 20;
								else if(type == typeof(float))							return 7;
								else if(type == typeof(double))							return 15;
								else if(type == typeof(decimal))						return 29;
								else throw FormatException("Unknown type {0} for \"G\" format", TypeUtils.Name(type, true).Quote());
							}
				case 'N':
				case 'n':	return CurrentNumberFormat.NumberDecimalDigits;
				case 'P':
				case 'p':	return CurrentNumberFormat.PercentDecimalDigits;
				case 'R':
				case 'r':	return 0;
				case 'X':
				case 'x':	return 0;
			}
		}
		int precision = 0;						// Initial value if precision is not specified explicitly.
		for( int i=1; i<len; i++ )				// i=1 because we already checked first character is format control above.
		{	char ch = format[i];				// Parse the integer part after the format control from the end of the
			if( ch < '0' || ch > '9' )			// string, e.g. "F2" = specify 2 digits for the fractional part.
				throw FormatException("Failed to parse integer precision from format {0}", format.Quote());
			precision = 10 * precision + (ch - ZeroCode);
		}
		if( precision > 99 )
			throw FormatException("Precision too high in format {0} - maximum allowed is 99", format.Quote());
		return precision;
	}
	
	public void Append(char ch)				//!< Append a character to the end of our buffer.
	{	CheckSize(Length + 1);
		Chars[Length++] = ch;
		Chars[Length] = '\0';
		Dirty = true;
	}

	public void Append(float value, string format)	//!< Appends a float or a double using the given formatting to the end of our buffer.
	{	int precision = ParsePrecision(format, typeof(float));
		switch( format[0] )
		{	case 'C':
			case 'c':	throw FormatException("TODO: implement \"C\" formats for floats");
			case 'E':
			case 'e':	int exp = GetExponent(value);
						double mantissa = value * Math.Pow(10f, -exp);
						mantissa = RoundDouble(mantissa, precision);
						// Rounding can carry the mantissa up to 10. For example, 99999 with "E3"
						// rounds 9.9999 to 10.0004, so it is divided back and the exponent raised,
						// giving "1.000E+005".
						if( Math.Abs(mantissa) >= 10f )
						{	mantissa /= 10f;
							exp++;
						}
						// Rounding is off here because the mantissa was already rounded above, and
						// a second half-unit could push a value up a digit.
						AppendDouble(mantissa, precision, false, false);
						Append(format[0]);
						if( exp >= 0 )
							Append('+');
						// This resolves to the private long overload, padding the exponent to at
						// least three digits. A negative exponent writes its own '-', so '+' is
						// added only for zero and up.
						Append(exp, 3);
						break;
			case 'F':
			case 'f':	AppendDouble(value, precision, false, true);
						break;
			case 'G':
			case 'g':	int exp2 = GetExponent(value);
						// Fixed notation is used while the exponent lies between -5 and precision.
						// The decimal count gives precision significant digits: 12345.679 with "G"
						// (7 for float) gets 7-4-1 = 2 decimals, "12345.68".
						if( exp2 > -5 && exp2 < precision )
						{	AppendDouble(value, precision - exp2 - 1, false, true);
							// With no decimals, stripping would remove integer zeros; "G4" of 1230
							// would lose its last digit, so it is skipped.
							if( precision - exp2 - 1 > 0 )
								StripZeroes();
						}
						else
						{	double mantissa2 = value * Math.Pow(10f, -exp2);
							mantissa2 = RoundDouble(mantissa2, precision-1);
							if( Math.Abs(mantissa2) >= 10f )
							{	mantissa2 /= 10f;
								exp2++;
							}
							AppendDouble(mantissa2, precision-1, false, false);
							// Drops trailing zeros and a bare separator from the mantissa, so
							// 99999 with "G4" ends as "1E+05".
							StripZeroes();
							// The exponent letter follows the case of the format letter. Here the
							// exponent is padded to two digits, not three as for "E".
							Append(format[0]=='G' ? 'E' : 'e');
							if( exp2 >= 0 )
								Append('+');
							Append(exp2, 2);
						}
						break;
			case 'N':
			case 'n':	AppendDouble(value, precision, true, true);
						break;
			case 'P':
			// Multiplied by 100 first, so 0.2468013 with "P1" gives "24.7 %".
			case 'p':	AppendDouble(value*100d, precision, false, true);
						Append(' ');
						Append('%');
						break;
			case 'R':
			case 'r':	throw FormatException("TODO: implement \"R\" formats for floats");
			default:	throw FormatException("Unsupported float format {0}", format.Quote());
		}
	}

	private void StripZeroes()
	{	bool change = false;
		// Callers invoke this only right after writing a fractional part; anywhere else it would
		// eat integer zeros. Only the first character of the decimal separator is compared.
		while( Chars[Length-1] == '0' )
		{	Length--;
			change = true;
		}
		if( Chars[Length-1] == DecimalSeparator[0] )
		{	Length--;
			change = true;
		}
		if( change )
		{	Chars[Length] = '\0';
			Dirty = true;
		}
	}
	
	private int GetExponent(float value)
	{	int exp = 0;
		// Zero, NaN and infinities return 0 because the scaling loops below would never end for
		// them.
		if( float.IsInfinity(value) || float.IsNegativeInfinity(value) || Single.IsNaN(value) || value == 0f )
			return exp;												// These values could go more negative but don't step the exponent.
		value = Mathf.Abs(value);									// Since we're finding a magnitude.
		// Scales the magnitude into [1, 10), so 1052.033 gives 3 and 0.0023 gives -3.
		while( value < 1f )
		{	exp--;
			value *= 10f;
		}
		while( value >= 10f )
		{	exp++;
			value /= 10f;
		}
		return exp;
	}
	
	// Essentially we're emulating the .NET behaviour here by converting the floating point to a (formatted,
	// optionally grouped) long and then applying the offset explicitly as we write the fraction.
	private void AppendDouble(double value, int precision, bool grouped, bool round=true)
	{	if( round )													// Does a rounding pre-step so that honest lossy rounding logic extracts the correct value from the quotient.
			value = RoundDouble(value, precision);					// We also do a rounding either almost immediately done by the caller, or after we've built the string, but
		int sign = value<0.0 ? -1 : +1;								// both of those are only to get us to the right cusp.  Since the goal is integer division and truncation AND
		value *= sign;												// not just rounding to a specific decimal digit, we only succeed if we round the value correctly first.
		// The sign is taken off and written separately. A value such as -0.5 still shows '-'
		// though its integer part is 0, and the fraction is never negative.
		long pred = (long)value;
		long pmod = (long)((value - pred) * Math.Pow(10f, precision));	// Precision is truncated to maximum of 99 in ParsePrecision().
		if( sign < 0 )
			Append('-');
		// The fraction is written zero-padded to precision digits. For example, 1234.567 with 2
		// decimals rounds to 1234.572, giving pred 1234 and pmod 57, so "1234.57"; a pmod of 5
		// would print "05".
		Append(pred, 0, grouped);
		if( precision > 0 )
		{	Append(DecimalSeparator);
			Append(pmod, precision);
		}
	}

	private double RoundDouble(double value, int precision)
	{	int sign = value<0.0 ? -1 : +1;								// We always have to truncate below but for rounding that includes the sign.
		double round = Math.Pow(10f, -precision) * 0.5;				// Get the last digit we're going to print, i.e. if specified precision is 2, e.g. "F2", then 0.005 here.
		double fixd = value*sign + round;							// Adding half of the last printed digit makes the later truncation round to nearest.
		return fixd * sign;											// Like printf("%.2i", 0.758f) -> 0.76.
	}

	public void Append(int value)							//!< Appends a signed integer.
	{	Append(value, "G");
	}

	public void Append(int value, string format)	//!< Appends an integer using the given formatting to the end of our buffer.
	{	char f = format[0];
		// Hex goes through uint so -1 prints as 8 digits, "ffffffff", instead of being
		// sign-extended to 16 through long.
		if( f=='X' || f=='x' )
			Append((uint)value, format);
		else
			Append((long)value, format);
	}

	public void Append(uint value, string format)		//!< Appends an unsigned integer using the given formatting to the end of our buffer.
	{	Append((long)value, format);
	}

	private void Append(long value, string format)	//!< Appends an integral type using the given formatting to the end of our buffer.
	{	int precision = ParsePrecision(format, typeof(int));
		switch( format[0] )
		{	case 'C':
			case 'c':	throw FormatException("TODO: implement \"C\" formats for longs");
			case 'D':
			case 'd':	Append(value, precision);
						break;
			case 'E':
			// "E" and "G" reuse the float path, so 12345 with "G4" gives "1.235E+04".
			case 'e':	Append((float)value, format);
						break;
			case 'F':
			case 'f':	AppendDouble(value, precision, false);		// Almost meaningless as an entirely zero fraction precision gets printed.
						break;
			case 'G':
			case 'g':	Append((float)value, format);
						break;
			case 'N':
			// Integers have no fraction, so N and P write precision zeros after the separator:
			// 8395 with "N01" gives "8,395.0".
			case 'n':	Append(value, 0, true);
						if( precision > 0 )
						{	Append(DecimalSeparator, 0);
							Append(0L, precision);
						}
						break;
			case 'P':
			// Scaled by 100 with no grouping, and the " %" suffix is written for every culture.
			case 'p':	Append(100*value, 0);
						if( precision > 0 )
						{	Append(DecimalSeparator, 0);
							Append(0L, precision);
						}
						Append(' ');
						Append('%');
						break;
			case 'X':
			case 'x':	AppendHex((ulong)value, precision, format[0]=='X');
						break;
			default:	throw FormatException("Unsupported integer format {0}", format.Quote());
		}
	}
	
	private void AppendHex(ulong value, int precision, bool uppercase)
	{	bool anything = false;
		int bitPosition = 16;
		ulong hexMask = 0xF000000000000000;
		while( bitPosition > 0 )
		{	bitPosition--;
			int indx = (int)((value & hexMask) >> (bitPosition*4));
			if( anything || indx!=0 || bitPosition<precision || bitPosition==0 )
			{	Append(uppercase ? HexCharsUpper[indx] : HexCharsLower[indx]);
				anything = true;
			}
			hexMask >>= 4;
		}
	}

	private bool GroupPosition(int position)			//!< Determines whether to print a group separator after the char at the given reverse position.
	{	if( position <= 0 )
			return false;
		int[] g = CurrentNumberFormat.NumberGroupSizes;
		int offset = 0;
		int gx = 0;
		while( offset < position )
		{	offset += g[gx];
			if( gx < g.Length-1 )
				gx++;
		}
		return position == offset;
	}
	
	private void Append(long value, int leftzeros, bool grouped=false, int position=0)	//!< Appends recursively so that left zeros can be formatted, then a digit
	{	if( value < 0 )
		{	Append('-');
			Append(-value, leftzeros, grouped, position);
			return;
		}
		leftzeros--;												// We'll recurse in a moment and convert the right-most digit then.
		// Recursion writes the most significant digit first. leftzeros drops by one per level, so
		// at least that many digits appear: 42 with 4 gives "0042", and zero with no padding still
		// writes "0".
		if( value >= 10 || leftzeros > 0 )
		{	Append(value / 10, leftzeros, grouped, position+1);
			value %= 10;
		}
		Append((char)(ZeroCode + value));
		if( grouped )												// This is unnecessary as a wasted comparison for .NET but the options make it a
			if( GroupPosition(position) )							// lot more optional for us as we default to NOT grouped cases unlike the .NET.
				Append(CurrentNumberFormat.NumberGroupSeparator);
	}
	
	#endregion
	
	#region conversion and propagation
	
	/// <summary>
	/// Uses Length, not the terminator, to end the string.
	/// </summary>
	public override string ToString()
	{	return new String(Chars, 0, Length);
	}
	
	/// <summary>
	/// Hands out the live buffer itself, not a copy. Later appends change it, and readers must stop
	/// at the '\0' written after Length.
	/// </summary>
	public static implicit operator char[](CharArrayBuilder builder)	//!< Gives direct access to the underlying null-terminated buffer.
	{	return builder.Chars;
	}
	
	#endregion
	
	#region unit tests
	
	private static void RunUnitTests()
	{	Test("en-GB", 1234, "D", "1234");
		Test("en-GB", -1234, "D6", "-001234");
		Test("en-GB", 12345, "D", "12345");
		Test("en-GB", 12345, "D8", "00012345");
		Test("en-GB", -12345, "D", "-12345");
		Test("en-GB", -12345, "D8", "-00012345");
		Test("en-US", 8395, "D6", "008395");
		Test("en-US", 1052.033f, "E", "1.052033E+003");
		Test("fr-FR", 1052.033f, "e", "1,052033e+003");
		Test("en-US", -1052.033f, "e2", "-1.05e+003");
		Test("fr-FR", -1052.033f, "E2", "-1,05E+003");
		Test("en-GB", 12345.679f, "E", "1.234568E+004");
		Test("en-GB", 12345.679f, "e4", "1.2346e+004");
		Test("fr-FR", 12345.679f, "E", "1,234568E+004");
		Test("en-US", 10761.93750f, "E03", "1.076E+004");
		Test("en-US", 8395, "E03", "8.395E+003");
		Test("en-US", 1234.5670f, "F", "1234.57");
		Test("de-DE", 1234.5670f, "F", "1234,57");
		Test("en-US", 1234, "F1", "1234.0");
		Test("de-DE", 1234, "F1", "1234,0");
		Test("en-GB", 17843, "F", "17843.00");
		Test("en-GB", -29541, "F3", "-29541.000");
		Test("en-GB", 18934.1875f, "F", "18934.19");
		Test("en-GB", 18934.1875f, "F0", "18934");
		Test("en-US", 8395, "F01", "8395.0");
		Test("en-US", -123.456f, "G", "-123.456");
		Test("sv-SE", -123.456f, "G", "-123,456");
		Test("en-US", 123.4546f, "G4", "123.5");
		Test("sv-SE", 123.4546f, "G4", "123,5");
		Test("en-GB", 12345.679f, "G", "12345.68");
		Test("fr-FR", 12345.679f, "G", "12345,68");
		Test("en-GB", 2.3e-06f, "G", "2.3E-06");
		Test("fr-FR", 2.3e-06f, "G", "2,3E-06");
		Test("en-GB", 0.0023f, "G", "0.0023");
		Test("en-GB", 1234f, "G2", "1.2E+03");
		Test("en-GB", 3.1415927f, "G5", "3.1416");
		Test("en-US", 8395, "G", "8395");
		Test("en-US", 1234.567f, "N", "1,234.57");
		Test("ru-RU", 1234.567f, "N", "1\u00A0234,57");
		Test("en-US", 1234f, "N1", "1,234.0");
		Test("ru-RU", 1234f, "N1", "1\u00A0234,0");
		Test("en-US", -1234.56f, "N3", "-1,234.560");
		Test("ru-RU", -1234.56f, "N3", "-1\u00A0234,560");
		Test("en-GB", -12445.679f, "N", "-12,445.68");
		Test("sv-SE", -12445.679f, "N1", "-12\u00A0445,7");
		Test("en-GB", 123456789, "N1", "123,456,789.0");
		Test("en-US", 8395, "N01", "8,395.0");
		Test("en-US", 1f, "P", "100.00 %");
		Test("fr-FR", 1f, "P", "100,00 %");
		Test("en-US", -0.39678f, "P1", "-39.7 %");
		Test("fr-FR", -0.39678f, "P1", "-39,7 %");
		Test("en-US", 0.2468013f, "P", "24.68 %");
		Test("en-US", 0.2468013f, "P1", "24.7 %");
		Test("en-US", 1.0761938f, "P02", "107.62 %");
		Test("en-US", 0.8395f, "P02", "83.95 %");
		Test("en-GB", 255, "X", "FF");
		Test("en-GB", -1, "x", "ffffffff");
		Test("en-GB", 255, "x4", "00ff");
		Test("en-GB", -1, "X4", "FFFFFFFF");
		Test("en-GB", 132190, "x", "2045e");
		Test("en-GB", 132190, "X", "2045E");
		Test("en-GB", 132190, "X8", "0002045E");
		Test("en-GB", 123456789, "X", "75BCD15");
		Test("en-GB", 123456789, "X2", "75BCD15");
		Test("en-US", 8395, "X", "20CB");
		Test("en-GB", 1000000000, "N0", "1,000,000,000");
		Test("fr-FR", 100000000, "N1", "100\u00A0000\u00A0000,0");
		Test("de-DE", 10000000, "N2", "10.000.000,00");
		Test("it-CH", 1000000, "N3", "1'000'000.000");
		Test("ar-EY", 100000, "N4", "100٬000٫0000");
		Test("en-US", 10000, "N5", "10,000.00000");
		Test("hi-IN", 1000000000, "N0", "1,00,00,00,000");
		Test("hi-IN", 100000000, "N1", "10,00,00,000.0");
		Test("hi-IN", 10000000, "N2", "1,00,00,000.00");
		Test("hi-IN", 1000000, "N3", "10,00,000.000");
		Test("hi-IN", 100000, "N4", "1,00,000.0000");
		Test("hi-IN", 10000, "N5", "10,000.00000");
		Test("en-GB", 12345, "E3", "1.235E+004");
		Test("en-GB", 99999, "E3", "1.000E+005");
		Test("en-GB", 12345, "G4", "1.235E+04");
		Test("en-GB", 99999, "G4", "1E+05");
		// Each test switches NumberFormat to its own locale, so the default is restored once all
		// have run.
		NumberFormat.Init(Locale.Default.Language, Locale.Default.Country);
	}
	
	private static void Test(string locale, int value, string format, string expectedResult)
	{	using( new CharArrayBuilderTestInt(expectedResult, locale, value, format) )
		{}
	}

	private static void Test(string locale, float value, string format, string expectedResult)
	{	using( new CharArrayBuilderTestFloat(expectedResult, locale, value, format) )
		{}
	}
	
	#endregion
}

#region unit tests

public abstract class CharArrayBuilderTest<T> : UnitTest<string>
{
	protected T Value {get; private set;}
	protected string Format {get; private set;}
	protected CharArrayBuilder Builder {get; private set;}
	protected CharArrayBuilderTest(int depth, string expectedResult, string locale, T value, string format)
	:	base(depth+1, expectedResult, locale, value, format)
	{	Value = value;
		Format = format;
		// Capacity 16 must fit every expected result; longer output makes CheckSize throw.
		Builder = new CharArrayBuilder(16);
		NumberFormat.Init(locale);
		CheckSystemResult();
		BuildString();
	}
	
	private void CheckSystemResult()
	{	if( NumberFormat.Country=="IN" && Format.StartsWith("N") )
			return;														// System lib doesn't support Indian grouping, though our own builder does.
		string systemLocale = "{0}-{1}".Args(NumberFormat.Language, NumberFormat.Country);
		if( systemLocale == "ar-EY" )
			return;														// System lib doesn't handle Persian, though our own builder does.
		string systemResult = GetSystemResult(System.Globalization.CultureInfo.GetCultureInfo(systemLocale));
		// A mismatch only logs a warning; the builder is still run and its output recorded.
		if( systemResult != ExpectedResult )
		{  Warn("WARNING", "expected result {0} differs from system result {1}", ValueUtils.ToString((object)ExpectedResult), ValueUtils.ToString((object)systemResult));
		}
	}
	
	protected abstract string GetSystemResult(System.Globalization.CultureInfo culture);

	protected abstract void BuildString();
	
	public override void Dispose()
	{	SetResult(Builder.ToString());									// Calls the mother's method and then destroys us.
		base.Dispose();
	}
}
		
public class CharArrayBuilderTestInt : CharArrayBuilderTest<int>
{	public CharArrayBuilderTestInt(string expectedResult, string locale, int value, string format)
	:	base(1, expectedResult, locale, value, format)
	{}

	protected override string GetSystemResult(System.Globalization.CultureInfo culture)
	{	return Value.ToString(Format, culture);
	}
	
	protected override void BuildString()
	{	Builder.Append(Value, Format);
	}
}

public class CharArrayBuilderTestFloat : CharArrayBuilderTest<float>
{	public CharArrayBuilderTestFloat(string expectedResult, string locale, float value, string format)
	:	base(1, expectedResult, locale, value, format)
	{}
	
	protected override string GetSystemResult(System.Globalization.CultureInfo culture)
	{	return Value.ToString(Format, culture);
	}
	
	protected override void BuildString()
	{	Builder.Append(Value, Format);
	}
}

#endregion
