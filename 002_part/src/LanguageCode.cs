/*
 * Parses and normalises locale codes made of a language, an optional four-letter script, and then
 * either a three-digit region or a two-letter country. Every constructor runs Fix, which sets the
 * case of each part and, for Chinese with no script, infers the script from the country. ToString
 * joins the parts that are present with hyphens. For example, Parse("zh_tw") yields language zh,
 * country TW and inferred script Hant, which prints as zh-Hant-TW.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

public class LanguageCode {
  // -------

#pragma warning disable 0162

  private const Topic LogTopic = Topic.Localisation;

#pragma warning restore 0162

  // -------

  public string Language;   // language is always downcased "en", "zh" etc.
  public string Script;     // script is always upcased "Hant", "Hans" etc.
  public string Country;    // country is always upcased "GB", "US" etc.
  /// <summary>
  /// A numeric region such as 419; 0 means none, and ToString then omits it.
  /// </summary>
  public int Region;

  public LanguageCode(string language) { Language = language; Fix(); }
  public LanguageCode(string language, string script) { Language = language; Script = script; Fix(); }
  public LanguageCode(string language, string script, int region) { Language = language; Script = script; Region = region; Fix(); }
  public LanguageCode(string language, string script, string country) { Language = language; Script = script; Country = country; Fix(); }

  /// <summary>
  /// Group 1 is the language, 2 the script, 3 a numeric region and 4 a two-letter country. Groups 3
  /// and 4 are alternatives, so a parsed code never carries both.
  /// </summary>
  public static readonly Regex LanguageCodeRegex = new Regex("^([a-z]{2,3})(?:[_-]([a-z]{4}))?(?:[_-](\\d{3})|[_-]([a-z]{2}))?$", RegexOptions.IgnoreCase);

  public override string ToString() {
    // assemble unicode locale code
    var parts = new List<string> { Language };
    if (!string.IsNullOrEmpty(Script)) parts.Add(Script);
    if (!string.IsNullOrEmpty(Country)) parts.Add(Country);
    if (Region > 0) parts.Add(Region.ToString());
    return parts.Join('-');
  }

  private LanguageCode Fix() {
    var culture = CultureInfo.InvariantCulture;

    // QUICK-N-DIRTY humanize to uppercase/downcase

    if (!string.IsNullOrEmpty(Language)) Language = Language.ToLower(culture);
    // Title-cases the script, so hANT becomes Hant.
    if (!string.IsNullOrEmpty(Script)) Script = char.ToUpper(Script[0], culture) + Script.Substring(1).ToLower(culture);
    if (!string.IsNullOrEmpty(Country)) Country = Country.ToUpper(culture);

    // deduce a missing script where the language needs one

    if (!string.IsNullOrEmpty(Script))
      return this;

    // Only Chinese triggers script deduction; for any other language a missing script stays empty.
    var hardMode = Language == "zh";
    if (!hardMode) {
      return this;
    }

    if (string.IsNullOrEmpty(Country)) {
      Warn("Language {0} should have a script, but none is specified and nor is a country", Language.Quote());
      return this;
    }

    switch (Language) {
    case "zh":
      Script = PickChineseScript(Country);
      Info("Using {0} script for Chinese in country {1}", Script.Quote(), Country.Quote());
      break;
    default:
      Warn("Language {0} should have a script, but I don't know how to deduce one for country {1}", Language.Quote(), Country.Quote());
      return this;
    }
    return this;
  }

  private string PickChineseScript(string country) {
    switch (country) {
    case "CN":      // mainland China
    case "SG":      // Singapore
      return "Hans";
    case "HK":      // Hong Kong
    case "MO":      // Macau
    case "TW":      // Taiwan
      return "Hant";
    default:
      Warn("Picking Traditional Chinese for unsupported Chinese country {0}", country);
      // Any other country falls back to Hant after a warning.
      return "Hant";
    }
  }

  public static LanguageCode Parse(string input) {
    // Strips a trailing six-character _POSIX or -POSIX before matching, so en_US_POSIX parses as
    // en-US. A null input throws here.
    if (input.EndsWith("_POSIX") || input.EndsWith("-POSIX"))
      input = input.Substring(0, input.Length - 6);

    var match = LanguageCodeRegex.Match(input);
    if (!match.Success) {
      Error("Invalid language code {0} - doesn't match regular expression {1}", input.Quote(), LanguageCodeRegex.ToString().Quote());
      return null;
    }

    var groups = match.Groups;
    var language = groups[1].Value;
    var script = groups[2].Value;
    var region = 0;

    // When the numeric group did not match, its Value is empty, TryParse fails and region stays 0,
    // so the country branch runs; the country may also be empty.
    if (int.TryParse(groups[3].Value, out region))
      return new LanguageCode(language, script, region);

    var country = groups[4].Value;

    return new LanguageCode(language, script, country);
  }

#pragma warning disable 0162

  private static void Info(string format, params object[] args) {
  }

  private static void Warn(string format, params object[] args) {
    Debug.LogWarning(LogTopic, format.Args(args));
  }

  private static void Error(string format, params object[] args) {
    Debug.LogError(LogTopic, format.Args(args));
  }

#pragma warning restore 0162

}
