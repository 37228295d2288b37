using System.IO;
using UnityEngine;

public static class DirectoryUtils
{
	// Application.persistentDataPath, made to exist.
	public static string GetPersistentDataPath()
	{
		string path = Application.persistentDataPath;
		Directory.CreateDirectory(path);
		return path;
	}
}
