using System;
using System.Collections.Generic;

using UnityEngine;

// Unity-/platform-specific methods for picking a locale
// This class will throw exceptions if platform data is opaque
public static class Locale {
  private const string OverrideResource = "ForceLocale";
  private const Topic LogTopic = Topic.Localisation;

  /// <summary>
  /// Runs Reset once, so every static member is populated before first use; an Android exception
  /// thrown there surfaces as a TypeInitializationException on the first access.
  /// </summary>
  static Locale() {
    Reset();
  }

  // Try to get real data from platform
  // Will throw exceptions if underlying platform data is opaque
  // - if we get to this point, the game will still crash if we pick a language that doesn't exist
  public static eTimeFormat GetTimeFormat() {
    // https://answers.unity.com/questions/1107820/timezone.html
    using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
    using (var dateFormat = new AndroidJavaClass("android.text.format.DateFormat"))
    using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
      // is24HourFormat needs a Context, and the current activity serves as that.
      bool is24Hour = dateFormat.CallStatic<bool>("is24HourFormat", currentActivity);
      return is24Hour ? eTimeFormat.Clock24H : eTimeFormat.Clock12H;
    }
  }

  // These are both explicitly not referenced, as Application.SystemLanguage etc. return enums
  // which require huge switch statements to map to actual language codes etc.
  // C.f. UnityEngine.CultureInfo, UnityEngine.RegionInfo
  // Get the users preferred languages, in descending order of preference
  private static readonly LanguageCode Fallback = new LanguageCode("en");
  public static List<LanguageCode> PreferredLanguages() {
    try {
      return DefaultLocaleList();
    } catch (AndroidJavaException e) {
      string message = Debug.FormatException(e, "getting default LocaleList");
      Debug.LogWarning(LogTopic, message);
    }

    // Used only when the LocaleList lookup throws, so the result holds a single entry;
    // ProbeDefault can itself throw.
    return new List<LanguageCode> { ProbeDefault() };
  }

  // Get the users default language code
  public static LanguageCode ProbeDefault() {
    using (var locale = new AndroidJavaClass("java.util.Locale"))
    using (var __default = locale.CallStatic<AndroidJavaObject>("getDefault")) {
      return LocaleLanguageCode(__default);
    }
  }

  /// <summary>
  /// Keeps the platform's order, so index 0 is the most preferred; the list is empty when the
  /// platform reports no locales.
  /// </summary>
  private static List<LanguageCode> DefaultLocaleList() {
    var locales = new List<LanguageCode>();
    using (var localeList = new AndroidJavaClass("android.os.LocaleList"))
    using (var __default = localeList.CallStatic<AndroidJavaObject>("getDefault")) {
      int size = __default.Call<int>("size");
      for (int i = 0; i < size; ++i) {
        var __out = __default.Call<AndroidJavaObject>("get", i);
        locales.Add(LocaleLanguageCode(__out));
      }
    }

    return locales;
  }

  private static LanguageCode LocaleLanguageCode(AndroidJavaObject locale) {
    string language = GetString(locale, "getLanguage");
    string script = GetString(locale, "getScript");
    string country = GetString(locale, "getCountry");

    return new LanguageCode(language, script, country);
  }

  /// <summary>
  /// Returns null instead of throwing, so one failing accessor (such as getScript) doesn't lose the
  /// whole locale; LanguageCode then receives null for that part.
  /// </summary>
  private static string GetString(AndroidJavaObject locale, string methodName) {
    try {
      return locale.Call<string>(methodName);
    } catch (AndroidJavaException e) {
      string message = Debug.FormatException(e, "getting string from {0} method of {1}",
          methodName, locale);
      Debug.LogWarning(LogTopic, message);
      return null;
    }
  }

  // Event that docode who cares about locales can listen to
  public static event Action OnChange;
  public static bool Forced { get; private set; }
  public static LanguageCode Default { get; private set; }
  public static List<LanguageCode> Preferred { get; private set; }
  public static LanguageCode Chosen { get; private set; }
  public static eTimeFormat TimeFormat { get; private set; }

  /// <summary>
  /// The override resource wins over probing: a forced locale returns before Preferred is probed,
  /// and Forced stays true. TimeFormat is probed in both cases, and OnChange fires through
  /// SetDefault in both.
  /// </summary>
  public static void Reset() {
    TimeFormat = GetTimeFormat();
    var forceLocale = Resources.Load<TextAsset>(OverrideResource);
    if (forceLocale != null) {
      Info("Forcing locale to value in {0} resource", OverrideResource.Quote());
      // Trailing CR/LF is removed so a text file ending in a newline gives the bare code, e.g.
      // "de-DE\r\n" becomes "de-DE".
      Force(forceLocale.text.TrimEnd('\r', '\n'));
      return;
    }

    Info("Setting Locale.Preferred & Locale.Default to values probed from system");
    Preferred = PreferredLanguages();
    // The ?? only covers a null result; an exception from ProbeDefault propagates.
    SetDefault(ProbeDefault() ?? Fallback);

    Forced = false;
  }

  // Choose the index of the language we can use from an array of supported language
  public static string ChooseLanguage(List<string> available) {
    // Cache loop bounds to avoid recalculating them in the loop
    int preferredCount = Preferred.Count;
    Info("Choosing best of {0} for {1}", available.Count.Item("available language"),
        preferredCount.Item("preferred language"));

    // Order is:
    // 1) {language}-{script}-{country}
    // 2) {language}-{country}
    // 3) {language}-{script}
    // 4) {language}
    for (int i = 0; i < preferredCount; ++i) {
      LanguageCode language = Preferred[i];
      var possibilities = new string[] {
          "{0}-{1}-{2}",
          "{0}-{2}",
          "{0}-{1}",  // C.f. two beta reports of `Missing required file "ru.lang"`
          "{0}",
      };

      foreach (string format in possibilities) {
        // Add language if it is in preferred and available languages
        string identifier = format.Args(language.Language, language.Script, language.Country);
        if (available.Contains(identifier)) {
          Info("Using available language {0} for preferred language {1} at index {2}",
              identifier.Quote(), language.ToString().Quote(), i);
          Chosen = LanguageCode.Parse(identifier);
          return identifier;
        }
      }

      Info("No available language found that matched preferred language {0} at index {1}",
          language.ToString().Quote(), i);
    }

    // Reached when nothing matched or Preferred is empty; available must then hold at least one
    // entry, or indexing throws ArgumentOutOfRangeException.
    string first = available[0];
    Info("Falling back to default available language of {0}", first.Quote());
    Chosen = LanguageCode.Parse(first);
    return first;
  }

  /// <summary>
  /// Replaces the probed list with this single code; Forced stays true until a Reset finds no
  /// override resource.
  /// </summary>
  public static void Force(string langCode) {
    LanguageCode code = LanguageCode.Parse(langCode);
    Preferred = new List<LanguageCode>() { code };
    SetDefault(code);
    Forced = true;
  }

  /// <summary>
  /// NumberFormat is reinitialised before listeners run, so handlers already see the matching
  /// number format. The null check keeps an event with no subscribers from throwing.
  /// </summary>
  private static void SetDefault(LanguageCode langCode) {
    Default = langCode;
    Info("Set Locale.Default to {0}", Default.ToString().Quote());
    NumberFormat.Init(Default.Language, Default.Country);

    if (OnChange != null) {
      OnChange();
    }
  }

  // Helper functions that enforce ugly formatting but don't require DH.Log
  private static void Info(string format, params object[] args) {
  }

  private static void Warn(string format, params object[] args) {
    Debug.LogWarning(LogTopic, format.Args(args));
  }

  private static void Error(string format, params object[] args) {
    Debug.LogError(LogTopic, format.Args(args));
  }
}
