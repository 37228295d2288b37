// Stand-in for Unity's UnityEngine.ScriptableObject (no Unity here): CreateInstance runs Awake and OnEnable as Unity does.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.Created();
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		internal void Created()
		{
			s_registered.Add(this);
			ScriptMessages.Call(this, "Awake");
			ScriptMessages.Call(this, "OnEnable");
		}

		internal override void DestroyNow()
		{
			if (m_destroyed)
				return;
			ScriptMessages.Call(this, "OnDisable");
			ScriptMessages.Call(this, "OnDestroy");
			m_destroyed = true;
			s_registered.Remove(this);
		}
	}
}
