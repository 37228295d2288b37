using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Remembers which bundle files (by hash) are in the on-device cache: one marker file per hash under CachePath.
public class BundleDownloadCache : MonoBehaviour
{
	private HashSet<string> Hashes;

	public static string CachePath
	{
		get { return Path.Combine(Application.persistentDataPath, "BundleCache"); }
	}

	void Awake()
	{
		Hashes = new HashSet<string>();
		if (!Directory.Exists(CachePath))
		{
			return;
		}
		foreach (string path in Directory.GetFiles(CachePath))
		{
			Hashes.Add(Path.GetFileName(path));
		}
	}

	public bool IsCached(string hash)
	{
		return !string.IsNullOrEmpty(hash) && Hashes.Contains(hash);
	}

	public void AddToCache(string hash)
	{
		if (!Hashes.Add(hash))
		{
			return;
		}
		Directory.CreateDirectory(CachePath);
		File.WriteAllText(Path.Combine(CachePath, hash), string.Empty);
	}
}
