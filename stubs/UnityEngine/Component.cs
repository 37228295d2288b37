// Stand-in for Unity's UnityEngine.Component and Behaviour (no Unity here): the link to the GameObject and the forwarding helpers.

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject?.m_transform; } }

		public override string name
		{
			get { return m_gameObject != null ? m_gameObject.name : base.name; }
			set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; }
		}

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>() { return m_gameObject.GetComponentsInParent<T>(); }

		public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }

		// Life-cycle hooks driven by GameObject and EngineLoop; MonoBehaviour calls the script's messages from them.
		internal virtual void Register() { }
		internal virtual void OnActivated() { }
		internal virtual void OnDeactivated() { }

		internal override void DestroyNow()
		{
			if (m_destroyed)
				return;
			if (this is Transform && m_gameObject != null && !m_gameObject.m_destroyed)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			OnDeactivated();
			BeforeDestroy();
			m_destroyed = true;
			m_gameObject?.m_components.Remove(this);
		}

		internal virtual void BeforeDestroy() { }
	}

	public class Behaviour : Component
	{
		bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
					return;
				m_enabled = value;
				OnEnabledChanged();
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy; }
		}

		internal virtual void OnEnabledChanged() { }

		internal void SetEnabledSilently(bool value)
		{
			m_enabled = value;
		}
	}
}
