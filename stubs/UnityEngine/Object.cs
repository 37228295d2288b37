// Stand-in for Unity's UnityEngine.Object (no Unity here): names, instance ids, null after Destroy, Instantiate copies, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		int m_instanceId;
		string m_name = "";
		internal bool m_destroyed;
		internal bool m_dontDestroyOnLoad;

		public Object()
		{
			m_instanceId = --s_nextId;
		}

		internal void NewInstanceId()
		{
			m_instanceId = --s_nextId;
		}

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_instanceId;
		}

		internal static bool IsAlive(Object o)
		{
			return !ReferenceEquals(o, null) && !o.m_destroyed;
		}

		public override bool Equals(object other)
		{
			if (other == null)
				return !IsAlive(this);
			var o = other as Object;
			return !ReferenceEquals(o, null) && this == o;
		}

		public override int GetHashCode()
		{
			return m_instanceId;
		}

		public override string ToString()
		{
			return (IsAlive(this) ? name : "null") + " (" + GetType().FullName + ")";
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xa = IsAlive(x), ya = IsAlive(y);
			if (!xa || !ya)
				return !xa && !ya;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return IsAlive(exists);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj))
				return;
			EngineLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (!IsAlive(obj))
				return;
			obj.DestroyNow();
		}

		// Overridden by GameObject and Component to run OnDisable/OnDestroy and unhook.
		internal virtual void DestroyNow()
		{
			m_destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (!IsAlive(target))
				return;
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.m_dontDestroyOnLoad = true;
			target.m_dontDestroyOnLoad = true;
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity, false);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, null, false, position, rotation, true);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindAll(type, false).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindAll(typeof(T), false).Cast<T>().ToArray();
		}

		// Live objects of a type: components of (active) GameObjects, GameObjects, ScriptableObjects and other registered objects.
		internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
		{
			foreach (var go in GameObject.s_all.ToArray())
			{
				if (!IsAlive(go) || (!includeInactive && !go.activeInHierarchy))
					continue;
				if (type.IsInstanceOfType(go))
					yield return go;
				foreach (var c in go.m_components.ToArray())
					if (IsAlive(c) && type.IsInstanceOfType(c))
						yield return c;
			}
			foreach (var o in s_registered.ToArray())
				if (IsAlive(o) && type.IsInstanceOfType(o))
					yield return o;
		}

		// Non-GameObject, non-Component objects that FindObjectsOfType can see (ScriptableObjects).
		internal static readonly List<Object> s_registered = new List<Object>();
	}
}
