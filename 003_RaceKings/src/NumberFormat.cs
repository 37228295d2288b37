using System.Globalization;
using System.Threading;

// Sets the thread's culture (which the game's number formatting reads) from a language and country,
// with the game's own separators where the platform's differ from what the game shows.
public static class NumberFormat
{
	public static string Language { get; private set; }
	public static string Country { get; private set; }

	// |locale| as "en-GB" (or "en_GB", or just "en").
	public static void Init(string locale)
	{
		string[] parts = locale.Split('-', '_');
		Init(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : null);
	}

	public static void Init(string language, string country)
	{
		Language = language;
		Country = country;

		CultureInfo culture = CultureInfo.InvariantCulture;
		if (!string.IsNullOrEmpty(language))
		{
			try
			{
				culture = CultureInfo.GetCultureInfo(string.IsNullOrEmpty(country) ? language : language + "-" + country);
			}
			catch (CultureNotFoundException)
			{
			}
		}
		culture = (CultureInfo)culture.Clone();

		NumberFormatInfo format = culture.NumberFormat;
		format.NumberDecimalDigits = 2;
		format.PercentDecimalDigits = 2;
		if (language == "fr")
		{
			format.NumberGroupSeparator = "\u00A0";
		}
		if (country == "CH")
		{
			format.NumberGroupSeparator = "'";
		}
		Thread.CurrentThread.CurrentCulture = culture;
	}
}
