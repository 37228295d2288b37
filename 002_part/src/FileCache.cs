using System;
using System.IO;
using UnityEngine;

public class FileCache {
  /// <summary>
  /// Seconds in a day: 86400.
  /// </summary>
  public const int OneDay = 1 * 24 * 60 * 60;

  // -------

#pragma warning disable 0162

  private const Topic LogTopic = Topic.FileCache;

#pragma warning restore 0162

  // -------

  public int Version = 1;
  public int CacheCleanPeriod = OneDay; // if the cache hasn't been cleaned in this amount of time, do another clean now.
  /// <summary>
  /// 2 * 7 * 86400 = 1209600 seconds.
  /// </summary>
  public int CacheMaxAge = 2 * 7 * OneDay; // delete anything from the cache this many secs old.
  public string Extension = "png";

  private readonly string CacheDir;
  private int LastCacheClean;

  public FileCache(string directoryName) {
    CacheDir = System.IO.Path.Combine(Application.temporaryCachePath, directoryName);
  }

  public bool FileIsCached(string basename) {
    var now = DateTime.UtcNow.ToUnixTimestamp();

    // Cleaning runs lazily from lookups, at most once per CacheCleanPeriod. LastCacheClean starts
    // at 0, so the first lookup always cleans.
    if (now - LastCacheClean >= CacheCleanPeriod) {
      Clean((int)(now - CacheMaxAge)); // do a regular self-maintenance clean of the cache
      LastCacheClean = now;
    }

    var path = Path.Combine(CacheDir, GetCacheFilename(basename));

    var inCache = File.Exists(path);
    Info("in cache? [{0}] @ [{1}]", inCache, path);

    return inCache;
  }

  public Texture2D LoadPngFromCache(string basename, bool readable) {
    var bytes = LoadFromCache(basename);
    return TextureFromPngBytes(bytes, basename, Extension, readable);
  }

  public byte[] LoadFromCache(string basename) {
    if (!FileIsCached(basename))
      return null;

    var path = Path.Combine(CacheDir, GetCacheFilename(basename));
    var timePath = Path.Combine(CacheDir, GetCacheFilename(basename, "time"));

    // Recreating the empty .time companion resets its last-write time. Clean ages entries by that
    // time, so each read keeps an entry alive for another CacheMaxAge.
    File.Delete(timePath);
    File.WriteAllText(timePath, string.Empty);

    var bytes = File.ReadAllBytes(path);

    if (bytes != null)
      Info("Loaded [{0}] from cache", path);
    else
      Error("Could not load [{0}] from cache, even though we thought it was there!?", path);

    return bytes;
  }

  // writes the Texture2D to png format
  //
  // this is tricky because it seems that the ONLY way to do this is with 
  // Texture2D.EncodeToPNG, which only works on textures that are readable. FML
  // once saved out, you might need to change this setting again with
  // SetTextureReadable

  public byte[] SavePngToCache(Texture2D readableTexture, string basename) {
    var bytes = readableTexture.EncodeToPNG();
    SaveToCache(bytes, basename);
    return bytes;
  }

  public void SaveToCache(byte[] bytes, string basename) {
    var path = Path.Combine(CacheDir, GetCacheFilename(basename));

    try {
      // The basename may contain subdirectories, and CacheDir may not exist yet, so the parent
      // folder is created first. Clean searches all subdirectories to match this.
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllBytes(path, bytes);

      var timePath = Path.Combine(CacheDir, GetCacheFilename(basename, "time"));
      File.WriteAllText(timePath, string.Empty);

      Info("Wrote file to cache at {0}", path.Quote());
    } catch (IOException e) {
      Debug.LogException(Topic.FileCache, e, "writing {0}", path.Quote());
    }
  }

  private static Texture2D TextureFromPngBytes(byte[] bytes, string basename, string extension, bool readable) {
    var name = string.Format("{0}.{1}", basename, extension);
    return TextureFromPngBytes(bytes, name, readable);
  }

  public static Texture2D TextureFromPngBytes(byte[] bytes, string name, bool readable) {
    if (bytes == null)
      return null;

    // The 0x0 size is a placeholder; LoadImage resizes the texture to the PNG's dimensions.
    // Passing !readable marks the texture non-readable when the caller doesn't need pixel access.
    var texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);

    // NOTE that if you upload a PNG using https, it probably has a different
    // gamma value than if it were local. This leads to textures looking slightly
    // different on iOS and in editor.
    //
    // BUT if you turn mipChain off then it looks the same.
    //
    // Everywhere I look on the Web says that the gamma
    // approach is the correct one to render in the gamma colour space. NOT mip
    // chained seems to be a workaround i.e. not really ideal.

    texture.LoadImage(bytes, !readable);
    texture.name = name ?? string.Empty;

    return texture;
  }

  private string GetCacheFilename(string basename, string overrideExtension = null) {
    // Data and timestamp files share a name. For example, "car" with Version 1 gives "car-1.png"
    // and "car-1.time". Changing Version makes older entries unreachable by name, but they still
    // age out.
    return string.Format("{0}-{1}.{2}", basename, Version, overrideExtension ?? Extension);
  }

  public void CleanWithShortenedMaxAge(int reducedMaxAge) {
    if (reducedMaxAge > CacheMaxAge)
      Error("You're trying to force a cache clean with a max age greater than the default. What's the point?");

    var now = DateTime.UtcNow.ToUnixTimestamp();

    Clean((int)(now - reducedMaxAge));
    LastCacheClean = now;
  }

  public void CleanForFileWithShortenedMaxAge(int reducedMaxAge, string basename) {
    if (reducedMaxAge > CacheMaxAge)
      Error("#2 You're trying to force a cache clean with a max age greater than the default. What's the point?");

    if (!Directory.Exists(CacheDir))
      return;

    var now = DateTime.UtcNow.ToUnixTimestamp();
    var cutoff = now - reducedMaxAge;

    var path = Path.Combine(CacheDir, GetCacheFilename(basename, "time"));

    if (File.GetLastWriteTimeUtc(path).ToUnixTimestamp() >= cutoff)
      return;

    Info("#2 Deleting {0}", path.Quote());
    File.Delete(path);

    var pngPath = path.Replace(".time", "." + Extension);
    Info("#2 Deleting {0}", pngPath.Quote());
    File.Delete(pngPath);
  }

  /// <summary>
  /// cutoff is a Unix timestamp in seconds. Any .time file last written before it is deleted
  /// together with its data file.
  /// </summary>
  private void Clean(int cutoff) {
    if (!Directory.Exists(CacheDir))
      return;

    var files = Directory.GetFiles(CacheDir, "*.time", SearchOption.AllDirectories);

    foreach (var path in files) {
      if (File.GetLastWriteTimeUtc(path).ToUnixTimestamp() >= cutoff)
        continue;

      Info("Deleting {0}", path.Quote());
      File.Delete(path);

      // The data file is found by swapping the .time extension for the current Extension.
      var pngPath = path.Replace(".time", "." + Extension);
      Info("Deleting {0}", pngPath.Quote());
      File.Delete(pngPath);
    }
  }

  public bool Exists() {
    return Directory.Exists(CacheDir);
  }

  public string Delete() {
    var numImages = Directory.GetFiles(CacheDir, "*.*", SearchOption.AllDirectories).Length;

    // GetFiles and Delete both need CacheDir to exist, so check Exists() first. The count includes
    // the .time companions.
    Directory.Delete(CacheDir, recursive: true);

    var score = 0;

    // Worked scores: 1-4 files add 200, 400, 800 and 1600 (3000 total), the 5th adds 2400, and
    // more add 3200 for each file beyond 5. For example, 10 files score 5400 + 16000 = 21400.
    for (var i = 1; i <= Mathf.Min(6, numImages); ++i) {
      if (i <= 4)
        score += (int)Mathf.Pow(2, i) * 100;
      else if (i == 5)
        score += 24 * 100;
      else
        score += 32 * 100 * (numImages - 5);
    }

    if (numImages >= 100)
      return string.Format("Pac-Man ate {0}, scored {1}, and is now ranked pretty highly on the Ghost Combo leaderboards.", numImages.Item("car snapshot"), score.Item("point"));

    return string.Format("Pac-Man ate {0} and scored {1}.", numImages.Item("car snapshot"), score.Item("point"));
  }

  // -------

#pragma warning disable 0162

  private static void Info(string format, params object[] args) {
  }

  private static void Warn(string format, params object[] args) {
    Debug.LogWarning(LogTopic, format, args);
  }

  private static void Error(string format, params object[] args) {
    Debug.LogError(LogTopic, format, args);
  }

#pragma warning restore 0162

}
