/// <summary>
/// Mirrors the int count-labelling helpers for long values. A count of exactly 1 uses the singular
/// form or suffix. Every other count, including 0 and negatives, uses the supplied plural or
/// Pluralise of the singular. Plural has no dual form here. Item formats the number with N0 group
/// separators, so 2500 with "item" gives "2,500 items" in an English culture.
/// </summary>
public static class Int64Extensions
{
	public static string Item(this long number, string singular)
	{
		return number.Item(singular, null);
	}
	
	public static string Item(this long number, string singular, string plural)
	{
		if (number == 1)
			return string.Format("1 {0}", singular);

		return string.Format("{0:N0} {1}", number, plural ?? singular.Pluralise());
	}
	
	public static string Item(this long number, string singularPrefix, string pluralPrefix, string singularSuffix)
	{
		return number.Item(singularPrefix, pluralPrefix, singularSuffix, null);
	}
	
	public static string Item(this long number, string singularPrefix, string pluralPrefix, string singularSuffix, string pluralSuffix)
	{
		if (number == 1)
			return string.Format("{0} 1 {1}", singularPrefix, singularSuffix);
		
		return string.Format("{0} {1:N0} {2}", pluralPrefix, number, pluralSuffix ?? singularSuffix.Pluralise());
	}
	
	public static string Plural(this long number, string singular)
	{
		return Plural(number, singular, null);
	}
	
	public static string Plural(this long number, string singular, string plural)
	{
		if (number == 1)
		{
			return singular;
		}

		return plural ?? singular.Pluralise();
	}
}
