using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// Scene loading by name (the old Application.LoadLevel API, on SceneManager).
public static class ApplicationExtension
{
	public static string loadedLevelName
	{
		get { return SceneManager.GetActiveScene().name; }
	}

	public static void LoadLevel(string name)
	{
		SceneManager.LoadScene(name);
	}

	public static AsyncOperation LoadLevelAsync(string name)
	{
		return SceneManager.LoadSceneAsync(name);
	}

	// Loads the scene and logs how long it took.
	public static IEnumerator LoadLevelAsyncTimed(string name)
	{
		float start = Time.realtimeSinceStartup;
		yield return LoadLevelAsync(name);
		Debug.Log(Topic.Scene, "Loaded scene {0} in {1:0.00}s", name.Quote(), Time.realtimeSinceStartup - start);
	}
}
