// Stand-in for Unity's Instantiate (no Unity here): copies a GameObject tree with its components, remapping references into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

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
				var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
				copy.NewInstanceId();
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

		// Copies what Unity serializes (public or [SerializeField] fields of serializable types) of game types, and every field of
		// stand-in types; collections and serializable objects are copied, references into the copied tree are remapped.
		static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, bool allFields)
		{
			new Copier(map).Fields(src, dst, type, allFields);
		}

		sealed class Copier
		{
			readonly Dictionary<Object, Object> m_map;
			readonly Dictionary<object, object> m_seen = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

			public Copier(Dictionary<Object, Object> map)
			{
				m_map = map;
			}

			public void Fields(object src, object dst, Type type, bool allFields)
			{
				for (var t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
				{
					bool all = allFields || t.Assembly == s_stubs;
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsDefined(typeof(NonSerializedAttribute), false))
							continue;
						if (!all && (f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))))
							continue;
						if (Copy(f.GetValue(src), all, out var value))
							f.SetValue(dst, value);
					}
				}
			}

			// False when Unity would not serialize the value (the copy then keeps its own initial value).
			bool Copy(object value, bool all, out object result)
			{
				result = value;
				if (value == null)
					return true;
				if (value is Object o)
				{
					if (m_map.TryGetValue(o, out var mapped))
						result = mapped;
					return true;
				}
				var t = value.GetType();
				if (value is Delegate || value is Type)
					return all;
				if (t.IsValueType || value is string)
					return true;
				if (m_seen.TryGetValue(value, out result))
					return true;
				if (value is Array a && a.Rank == 1)
				{
					var copy = Array.CreateInstance(t.GetElementType(), a.Length);
					m_seen[value] = copy;
					for (int i = 0; i < a.Length; i++)
						copy.SetValue(Copy(a.GetValue(i), all, out var e) ? e : null, i);
					result = copy;
					return true;
				}
				if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(HashSet<>)
					|| (all && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))))
				{
					var copy = Activator.CreateInstance(t);
					m_seen[value] = copy;
					if (copy is IDictionary dict)
					{
						foreach (DictionaryEntry entry in (IDictionary)value)
							dict[Copy(entry.Key, all, out var k) ? k : entry.Key] = Copy(entry.Value, all, out var v) ? v : null;
					}
					else
					{
						var add = t.GetMethod("Add");
						foreach (var item in (IEnumerable)value)
							add.Invoke(copy, new[] { Copy(item, all, out var e) ? e : null });
					}
					result = copy;
					return true;
				}
				bool own = t.Assembly == s_stubs || !t.Assembly.GetName().Name.StartsWith("System") && t.Assembly != typeof(object).Assembly;
				if (own && (all || t.IsSerializable))
				{
					var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
						? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
					m_seen[value] = copy;
					Fields(value, copy, t, all);
					result = copy;
					return true;
				}
				return all;
			}
		}
	}
}
