using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public interface IPoolable
{
	void OnAllocate();
}

// Reuses objects instead of making new ones: plain objects, or components made from a prefab resource.
public class Pool<T> where T : class, IPoolable
{
	private readonly List<T> Free_ = new List<T>();
	private string Name;
	private Transform Parent;
	private Vector3 Position;
	private Quaternion Rotation = Quaternion.identity;

	// |name| names the pool; for a component it is also the prefab resource, made under a GameObject called |parentName|.
	public void Preallocate(int count, string name, string parentName = null, Vector3 position = default(Vector3), Quaternion? rotation = null)
	{
		Name = name;
		Position = position;
		Rotation = rotation ?? Quaternion.identity;
		if (parentName != null)
		{
			Parent = new GameObject(parentName + " " + name + " pool").transform;
		}
		for (int i = 0; i < count; ++i)
		{
			Free_.Add(Create());
		}
	}

	public T Alloc()
	{
		T item;
		if (Free_.Count > 0)
		{
			item = Free_.TakeAt(Free_.Count - 1);
		}
		else
		{
			item = Create();
		}
		item.OnAllocate();
		return item;
	}

	public void Free(T item)
	{
		Free_.Add(item);
	}

	private T Create()
	{
		if (!typeof(Component).IsAssignableFrom(typeof(T)))
		{
			return (T)Activator.CreateInstance(typeof(T), true);
		}
		GameObject prefab = Name == null ? null : Resources.Load<GameObject>(Name);
		GameObject gameObject = prefab != null ? Object.Instantiate(prefab, Position, Rotation) : new GameObject(Name ?? typeof(T).Name);
		if (Parent != null)
		{
			gameObject.transform.SetParent(Parent, false);
		}
		Component component = gameObject.GetComponent(typeof(T));
		return (T)(object)(component != null ? component : gameObject.AddComponent(typeof(T)));
	}
}
