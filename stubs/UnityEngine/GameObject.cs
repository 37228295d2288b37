// Stand-in for Unity's UnityEngine.GameObject (no Unity here): components, hierarchy activation and the life-cycle calls that go with it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_all = new List<GameObject>();
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		bool m_activeSelf = true;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, new Type[0])
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
			m_transform = rect ? new RectTransform() : new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			s_all.Add(this);
			if (components != null)
				foreach (var t in components)
					if (!typeof(Transform).IsAssignableFrom(t))
						AddComponent(t);
		}

		// Used by Instantiate: no components beyond the transform, inactive until the copy is complete.
		internal GameObject(string name, bool rectTransform, bool active)
		{
			this.name = name;
			m_activeSelf = active;
			m_transform = rectTransform ? new RectTransform() : new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			s_all.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (var t = m_transform; t != null; t = t.m_parent)
					if (!t.m_gameObject.m_activeSelf)
						return false;
				return !m_destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (m_destroyed || m_activeSelf == value)
				return;
			bool parentActive = m_transform.m_parent == null || m_transform.m_parent.m_gameObject.activeInHierarchy;
			m_activeSelf = value;
			if (!parentActive)
				return;
			if (value)
				Activate();
			else
				Deactivate();
		}

		internal void SetActiveInternal(bool value)
		{
			m_activeSelf = value;
		}

		// This object and its children just became active in the hierarchy.
		internal void Activate()
		{
			foreach (var c in m_components.ToArray())
			{
				if (!IsAlive(c) || !activeInHierarchy)
					continue;
				c.OnActivated();
			}
			foreach (var child in m_transform.m_children.ToArray())
				if (child.m_gameObject.m_activeSelf && activeInHierarchy)
					child.m_gameObject.Activate();
		}

		internal void Deactivate()
		{
			foreach (var c in m_components.ToArray())
				if (IsAlive(c))
					c.OnDeactivated();
			foreach (var child in m_transform.m_children.ToArray())
				if (child.m_gameObject.m_activeSelf)
					child.m_gameObject.Deactivate();
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + componentType);
				return null;
			}
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && GetComponent(req) == null && !req.IsAbstract)
						AddComponent(req);
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType.IsInstanceOfType(m_transform))
					return m_transform;
				ReplaceTransform((Transform)Activator.CreateInstance(componentType, true));
				return m_transform;
			}
			var comp = (Component)Activator.CreateInstance(componentType, true);
			comp.m_gameObject = this;
			m_components.Add(comp);
			comp.Register();
			if (activeInHierarchy)
				comp.OnActivated();
			return comp;
		}

		void ReplaceTransform(Transform t)
		{
			var old = m_transform;
			t.m_gameObject = this;
			t.CopyFrom(old);
			t.m_parent = old.m_parent;
			if (t.m_parent != null)
			{
				int i = t.m_parent.m_children.IndexOf(old);
				t.m_parent.m_children[i] = t;
			}
			t.m_children.AddRange(old.m_children);
			foreach (var c in old.m_children)
				c.m_parent = t;
			old.m_children.Clear();
			old.m_destroyed = true;
			m_components[m_components.IndexOf(old)] = t;
			m_transform = t;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in m_components)
				if (IsAlive(c) && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			return Components(typeof(T)).Cast<T>().ToArray();
		}

		internal IEnumerable<Component> Components(Type type)
		{
			return m_components.Where(c => IsAlive(c) && type.IsInstanceOfType(c)).ToList();
		}

		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				yield break;
			yield return this;
			foreach (var child in m_transform.m_children.ToArray())
				foreach (var go in child.m_gameObject.SelfAndDescendants(includeInactive))
					yield return go;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T), false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return SelfAndDescendants(includeInactive).SelectMany(g => g.Components(type)).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return SelfAndDescendants(includeInactive).SelectMany(g => g.Components(typeof(T))).Cast<T>().ToArray();
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component GetComponentInParent(Type type)
		{
			for (var t = m_transform; t != null; t = t.m_parent)
			{
				if (!t.m_gameObject.activeInHierarchy)
					continue;
				var c = t.m_gameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			var list = new List<T>();
			for (var t = m_transform; t != null; t = t.m_parent)
				if (includeInactive || t.m_gameObject.activeInHierarchy)
					list.AddRange(t.m_gameObject.Components(typeof(T)).Cast<T>());
			return list.ToArray();
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (var c in m_components.OfType<MonoBehaviour>().ToArray())
				if (IsAlive(c))
					received |= ScriptMessages.Send(c, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			var parts = name.Trim('/').Split('/');
			foreach (var go in s_all.ToArray())
			{
				if (!IsAlive(go) || !go.activeInHierarchy || go.name != parts[0])
					continue;
				if (name.StartsWith("/") && go.m_transform.m_parent != null)
					continue;
				if (parts.Length == 1)
					return go;
				var t = go.m_transform.Find(string.Join("/", parts.Skip(1)));
				if (t != null && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			return new GameObject(type.ToString());
		}

		internal override void DestroyNow()
		{
			if (m_destroyed)
				return;
			if (activeInHierarchy)
				Deactivate();
			foreach (var child in m_transform.m_children.ToArray())
				child.m_gameObject.DestroyNow();
			foreach (var c in m_components.ToArray())
				if (!(c is Transform))
					c.DestroyNow();
			if (m_transform.m_parent != null)
				m_transform.m_parent.m_children.Remove(m_transform);
			m_transform.m_destroyed = true;
			m_destroyed = true;
			s_all.Remove(this);
		}
	}
}
