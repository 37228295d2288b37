// Part of the stand-in for the maker's (Hutch's) platform layer: how its services are found, one per scene.
using UnityEngine;

static class HutchInstance
{
	// The service already in the scene (made by the game's singleton Create or an earlier Get), or a new one.
	internal static T Find<T>() where T : MonoBehaviour
	{
		T found = Object.FindObjectOfType<T>();
		if (found == null)
		{
			GameObject gameObject = new GameObject(typeof(T).Name);
			Object.DontDestroyOnLoad(gameObject);
			found = gameObject.AddComponent<T>();
		}
		return found;
	}
}
