/// <summary>
/// Provides bit tricks on ints and builds count-labelled text. The power-of-two test clears the
/// lowest set bit, so 0 also passes. NextPowerOfTwo subtracts one, copies the top set bit into
/// every lower bit and adds one, so 5 gives 8, 8 stays 8 and 0 gives 0. Item and Plural treat only
/// 1 as singular; for 2, Plural tries the dual form first. Otherwise they use the given plural or
/// fall back to Pluralise. Item writes other counts with N0 group separators, such as "0 files".
/// </summary>
public static class Int32Extensions
{
	public static bool IsPowerOfTwo(this int number)
	{
		return (number & (number - 1)) == 0;
	}
	
	public static string Item(this int number, string singular)
	{
		return number.Item(singular, null);
	}
	
	public static string Item(this int number, string singular, string plural)
	{
		if (number == 1)
			return string.Format("1 {0}", singular);

		return string.Format("{0:N0} {1}", number, plural ?? singular.Pluralise());
	}
	
	public static string Item(this int number, string singularPrefix, string pluralPrefix, string singularSuffix)
	{
		return number.Item(singularPrefix, pluralPrefix, singularSuffix, null);
	}
	
	public static string Item(this int number, string singularPrefix, string pluralPrefix, string singularSuffix, string pluralSuffix)
	{
		if (number == 1)
			return string.Format("{0} 1 {1}", singularPrefix, singularSuffix);
		
		return string.Format("{0} {1:N0} {2}", pluralPrefix, number, pluralSuffix ?? singularSuffix.Pluralise());
	}

	public static int NextPowerOfTwo(this int number)
	{
		int raw = number - 1;
		
		raw |= raw >> 1;
		raw |= raw >> 2;
		raw |= raw >> 4;
		raw |= raw >> 8;
		raw |= raw >> 16;
		
		return raw + 1;
	}
	
	public static string Plural(this int number, string singular)
	{
		return Plural(number, singular, null, null);
	}
	
	public static string Plural(this int number, string singular, string plural)
	{
		return Plural(number, singular, null, plural);
	}
	
	public static string Plural(this int number, string singular, string dual, string plural)
	{
		if (number == 1)
		{
			return singular;
		}
		else if (number == 2)
		{
			return dual ?? plural ?? singular.Pluralise();
		}

		return plural ?? singular.Pluralise();
	}
}
