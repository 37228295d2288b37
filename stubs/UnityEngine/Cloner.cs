// Stand-in for Unity's Instantiate (no Unity here): copies a GameObject tree with its components, remapping references into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Assembly s_stubs = typeof(Object).Assembly;

		public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3 position, Quaternion rotation, bool setPose)
		{
			if (ReferenceEquals(original, null))
				throw new ArgumentException("The Object you want to instantiate is null.");
			if (!Object.IsAlive(original))
				throw new MissingReferenceException("The object of type '" + original.GetType().Name + "' has been destroyed but you are still trying to access it.");
			var go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				var map = new Dictionary<Object, Object> { { original, copy } };
				CopyFields(original, copy, original.GetType(), map, true);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject so)
					so.Created();
				return copy;
			}

			var objectMap = new Dictionary<Object, Object>();
			var root = CreateTree(go, objectMap);
			root.name = go.name + "(Clone)";
			foreach (var pair in objectMap)
			{
				if (pair.Key is Component src && !(src is Transform))
					CopyFields(src, pair.Value, src.GetType(), objectMap, src.GetType().Assembly == s_stubs);
			}

			var rt = root.m_transform;
			var srcT = go.m_transform;
			if (setPose)
			{
				rt.SetParent(parent, false);
				rt.position = position;
				rt.rotation = rotation;
			}
			else if (parent != null)
			{
				rt.SetParent(parent, false);
				if (worldSpace)
				{
					rt.position = srcT.position;
					rt.rotation = srcT.rotation;
				}
			}

			// Activate the copy: Awake/OnEnable run now if it is active, as in Unity.
			if (go.activeSelf)
			{
				root.SetActiveInternal(true);
				if (root.activeInHierarchy)
					root.Activate();
			}
			return objectMap[original];
		}

		static GameObject CreateTree(GameObject src, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(src.name, src.m_transform is RectTransform, false);
			copy.layer = src.layer;
			copy.tag = src.tag;
			copy.hideFlags = src.hideFlags;
			copy.m_transform.CopyFrom(src.m_transform);
			map[src] = copy;
			map[src.m_transform] = copy.m_transform;
			foreach (var c in src.m_components)
			{
				if (c is Transform || !Object.IsAlive(c))
					continue;
				var cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.m_gameObject = copy;
				copy.m_components.Add(cc);
				if (c is Behaviour b)
					((Behaviour)cc).SetEnabledSilently(b.enabled);
				cc.Register();
				map[c] = cc;
			}
			foreach (var child in src.m_transform.m_children)
			{
				var cc = CreateTree(child.m_gameObject, map);
				cc.m_transform.m_parent = copy.m_transform;
				copy.m_transform.m_children.Add(cc.m_transform);
				if (child.m_gameObject.activeSelf)
					cc.SetActiveInternal(true);
			}
			return copy;
		}

		// Copies what Unity serializes (public or [SerializeField] fields) of game types, all fields of stand-in types.
		static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, bool allFields)
		{
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				bool stub = t.Assembly == s_stubs;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (!stub && !allFields && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
						continue;
					f.SetValue(dst, Remap(f.GetValue(src), map));
				}
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			switch (value)
			{
				case null:
					return null;
				case Object o:
					return map.TryGetValue(o, out var mapped) ? mapped : o;
				case Array a when a.Rank == 1:
				{
					var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++)
						copy.SetValue(Remap(a.GetValue(i), map), i);
					return copy;
				}
				case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
				{
					var copy = (IList)Activator.CreateInstance(value.GetType());
					foreach (var item in list)
						copy.Add(Remap(item, map));
					return copy;
				}
				default:
					return value;
			}
		}
	}
}
