using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

// A MonoBehaviour of which there is one: Instance is the first that was enabled (or the one found in the scene).
public abstract class SingletonBehaviour<T> : LoadableBehaviour where T : MonoBehaviour
{
	private static T s_Instance;

	public static T Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = Object.FindObjectOfType<T>();
			}
			return s_Instance;
		}
	}

	protected override void OnEnable()
	{
		if (s_Instance == null)
		{
			s_Instance = this as T;
		}
		base.OnEnable();
	}

	protected override void OnLoad()
	{
	}

	protected virtual void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
	}
}

// Names the child of the persistent root that a PersistentSingleton lives on (managers may share one).
[AttributeUsage(AttributeTargets.Class)]
public class PersistSubPathAttribute : Attribute
{
	public readonly string Path;

	public PersistSubPathAttribute(string path)
	{
		Path = path;
	}
}

// A manager that lives across scene loads, under one persistent root GameObject.
public abstract class PersistentSingleton<T> : SingletonBehaviour<T> where T : MonoBehaviour
{
	private const string RootName = "Persistent";

	public static T Create()
	{
		if (Instance != null)
		{
			return Instance;
		}
		GameObject root = GameObject.Find(RootName);
		if (root == null)
		{
			root = new GameObject(RootName);
			Object.DontDestroyOnLoad(root);
			DestroyableSingleton.Add(root);
		}
		PersistSubPathAttribute subPath = typeof(T).GetClassAttribute<PersistSubPathAttribute>();
		string name = subPath != null ? subPath.Path : typeof(T).Name;
		Transform child = root.transform.Find(name);
		if (child == null)
		{
			child = new GameObject(name).transform;
			child.SetParent(root.transform, false);
		}
		return child.gameObject.AddComponent<T>();
	}

	protected TComponent LoadChildPrefab<TComponent>(string path) where TComponent : Component
	{
		return MonoBehaviourExtensions.LoadChildPrefab<TComponent>(this, path);
	}
}

// A component of which there is one, made on first use if none is in the scene.
public abstract class SimpleSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T s_Instance;

	public static T Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = Object.FindObjectOfType<T>();
				if (s_Instance == null)
				{
					CreateInstance();
				}
			}
			return s_Instance;
		}
	}

	public static T CreateInstance()
	{
		if (s_Instance == null)
		{
			GameObject gameObject = new GameObject(typeof(T).Name);
			Object.DontDestroyOnLoad(gameObject);
			DestroyableSingleton.Add(gameObject);
			s_Instance = gameObject.AddComponent<T>();
		}
		return s_Instance;
	}
}

// The singletons' GameObjects, so that a restart (Boot.Kickback) can destroy them all before Boot makes them anew.
public static class DestroyableSingleton
{
	private static readonly List<GameObject> GameObjects = new List<GameObject>();

	public static void Add(GameObject gameObject)
	{
		GameObjects.Add(gameObject);
	}

	public static void DestroyAll()
	{
		foreach (GameObject gameObject in GameObjects)
		{
			if (gameObject != null)
			{
				Object.Destroy(gameObject);
			}
		}
		GameObjects.Clear();
	}
}

// The platform services' singleton: made and destroyed explicitly by Boot.
public class HutchSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T s_Instance;

	// The one made by Create(), or one made some other way (e.g. from a prefab); made on first use, since the game
	// reads some (the store, support) before Boot creates them.
	public static T Get
	{
		get { return Create(); }
	}

	public static bool Exists
	{
		get { return Find() != null; }
	}

	public static T Create()
	{
		if (Find() == null)
		{
			GameObject gameObject = new GameObject(typeof(T).Name);
			Object.DontDestroyOnLoad(gameObject);
			s_Instance = gameObject.AddComponent<T>();
		}
		return s_Instance;
	}

	private static T Find()
	{
		if (s_Instance == null)
		{
			s_Instance = Object.FindObjectOfType<T>();
		}
		return s_Instance;
	}

	public static void Destroy()
	{
		if (Find() != null)
		{
			Object.DestroyImmediate(s_Instance.gameObject);
		}
		s_Instance = null;
	}
}
