/*
 * Wraps PlayerPrefs with keys namespaced by a dot-joined category prefix; for example,
 * LocalSettings("audio", "music") stores Volume under audio.music.Volume. Each value type has a
 * Try getter that reports whether the key exists, a getter that falls back to a default, and a
 * setter. Bools and enums are stored as ints, and string lists as one separator-joined string.
 * Save calls PlayerPrefs.Save to write pending changes to disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class LocalSettings {
  private string Prefix;

  public LocalSettings(params string[] category) {
    Prefix = category.Join(".") + ".";
  }

  // -------

  public bool GetBool(string name) {
    return GetBool(name, defaultValue: false);
  }

  /// <summary>
  /// A stored value wins even when it equals false; the default applies only when the key is
  /// absent.
  /// </summary>
  public bool GetBool(string name, bool defaultValue) {
    var value = false;

    if (!TryGetBool(name, out value))
      value = defaultValue;

    return value;
  }

  public bool TryGetBool(string name, out bool value) {
    var key = Prefix + name;
    // HasKey is checked first because PlayerPrefs getters return a default for missing keys, which
    // could not be told apart from a stored value.
    if (!PlayerPrefs.HasKey(key)) {
      value = false;
      return false;
    }

    var iValue = PlayerPrefs.GetInt(key);
    // Any nonzero int reads as true, which matches SetBool's 1/0 encoding.
    value = iValue != 0;

    return true;
  }

  public void SetBool(string name, bool value) {
    var key = Prefix + name;
    var iValue = value ? 1 : 0;

    PlayerPrefs.SetInt(key, iValue);
  }

  // -------

  public TEnum GetEnum<TEnum>(string name) where TEnum : struct {
    return GetEnum<TEnum>(name, default(TEnum));
  }

  public TEnum GetEnum<TEnum>(string name, TEnum defaultValue) where TEnum : struct {
    // The struct constraint also admits value types that are not enums, so the enum requirement is
    // checked at run time here.
    Debug.Assert(typeof(Enum).IsAssignableFrom(typeof(TEnum)), "oops!");

    TEnum v = default(TEnum);

    if (!TryGetEnum(name, out v))
      v = defaultValue;

    return v;
  }

  public bool TryGetEnum<TEnum>(string name, out TEnum value) where TEnum : struct {
    var key = Prefix + name;
    if (!PlayerPrefs.HasKey(key)) {
      value = default(TEnum);
      return false;
    }

    var iValue = PlayerPrefs.GetInt(key);
    value = EnumUtils.GetValue<TEnum>(iValue);

    return true;
  }

  public void SetEnum<TEnum>(string name, TEnum value) where TEnum : struct {
    Debug.Assert(typeof(Enum).IsAssignableFrom(typeof(TEnum)), "oops!");

    var key = Prefix + name;
    // Unboxing the boxed enum to int succeeds only when the enum's underlying type is int; other
    // underlying types throw InvalidCastException.
    var iValue = (int)(object)value;

    PlayerPrefs.SetInt(key, iValue);
  }

  // -------

  public float GetFloat(string name) {
    return GetFloat(name, defaultValue: 0);
  }

  public float GetFloat(string name, float defaultValue) {
    var value = 0f;

    if (!TryGetFloat(name, out value))
      value = defaultValue;

    return value;
  }

  public bool TryGetFloat(string name, out float value) {
    var key = Prefix + name;
    if (!PlayerPrefs.HasKey(key)) {
      value = 0;
      return false;
    }

    value = PlayerPrefs.GetFloat(key);
    return true;
  }

  public void SetFloat(string name, float value) {
    var key = Prefix + name;
    PlayerPrefs.SetFloat(key, value);
  }

  // -------

  public int GetInt(string name) {
    return GetInt(name, defaultValue: 0);
  }

  public int GetInt(string name, int defaultValue) {
    var value = 0;

    if (!TryGetInt(name, out value))
      value = defaultValue;

    return value;
  }

  public bool TryGetInt(string name, out int value) {
    var key = Prefix + name;
    if (!PlayerPrefs.HasKey(key)) {
      value = 0;
      return false;
    }

    value = PlayerPrefs.GetInt(key);
    return true;
  }

  public void SetInt(string name, int value) {
    var key = Prefix + name;
    PlayerPrefs.SetInt(key, value);
  }

  // -------

  public string GetString(string name) {
    return GetString(name, defaultValue: null);
  }

  public string GetString(string name, string defaultValue) {
    string value = null;

    if (!TryGetString(name, out value))
      value = defaultValue;

    return value;
  }

  public bool TryGetString(string name, out string value) {
    var key = Prefix + name;
    if (!PlayerPrefs.HasKey(key)) {
      value = null;
      return false;
    }

    value = PlayerPrefs.GetString(key);
    return true;
  }

  public void SetString(string name, string value) {
    var key = Prefix + name;
    PlayerPrefs.SetString(key, value);
  }

  // -------

  public List<string> GetStringList(string name, char separator = ',') {
    // Each call gets a fresh empty list as its default, so callers can modify the result without
    // sharing it.
    return GetStringList(name, new List<string>(), separator);
  }

  public List<string> GetStringList(string name, List<string> defaultValue, char separator = ',') {
    List<string> value = null;

    if (!TryGetStringList(name, out value, separator))
      value = defaultValue;

    return value;
  }

  public bool TryGetStringList(string name, out List<string> value, char separator = ',') {
    var key = Prefix + name;
    if (!PlayerPrefs.HasKey(key)) {
      value = null;
      return false;
    }

    // An empty stored string splits into a list holding one empty string, not into an empty list.
    value = new List<string>(PlayerPrefs.GetString(key).Split(separator));
    return true;
  }

  public void SetStringList(string name, List<string> value, char separator = ',') {
    var key = Prefix + name;
    // A null list is stored as an empty string, which reads back as one empty entry. Items that
    // contain the separator split into extra entries on read.
    PlayerPrefs.SetString(key, value == null ? string.Empty : value.Join(separator));
  }

  // -------

  public void Delete(string name) {
    var key = Prefix + name;
    // The HasKey check makes deleting a name that is not stored a no-op.
    if (PlayerPrefs.HasKey(key))
      PlayerPrefs.DeleteKey(key);
  }

  public void Save() {
    PlayerPrefs.Save();
  }

  [Conditional("DEBUG_LOCAL_SETTINGS")]
  private void Info(string format, params object[] args) {
    UnityEngine.Debug.Log("[LocalSettings] " + format.Args(args));
  }
}
