// Stand-in for Unity's UnityEngine.MonoBehaviour (no Unity here): script messages found by reflection as Unity does, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_enableCalled;
		internal bool m_started;

		internal override void Register()
		{
			EngineLoop.s_behaviours.Add(this);
		}

		internal override void OnActivated()
		{
			if (!m_awoken)
			{
				m_awoken = true;
				ScriptMessages.Call(this, "Awake");
			}
			if (enabled && !m_enableCalled && !m_destroyed && m_gameObject.activeInHierarchy)
			{
				m_enableCalled = true;
				ScriptMessages.Call(this, "OnEnable");
			}
		}

		internal override void OnDeactivated()
		{
			if (m_enableCalled)
			{
				m_enableCalled = false;
				ScriptMessages.Call(this, "OnDisable");
			}
			Coroutine.StopAll(this);
		}

		internal override void OnEnabledChanged()
		{
			if (!m_awoken || m_destroyed || !m_gameObject.activeInHierarchy)
				return;
			if (enabled && !m_enableCalled)
			{
				m_enableCalled = true;
				ScriptMessages.Call(this, "OnEnable");
			}
			else if (!enabled && m_enableCalled)
			{
				m_enableCalled = false;
				ScriptMessages.Call(this, "OnDisable");
			}
		}

		internal override void BeforeDestroy()
		{
			if (m_awoken)
				ScriptMessages.Call(this, "OnDestroy");
			Coroutine.StopAll(this);
			EngineLoop.s_behaviours.Remove(this);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine, null);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Coroutine.Stop(this, c => c.m_root == routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			Coroutine.Stop(this, c => c == routine);
		}

		public void StopAllCoroutines()
		{
			Coroutine.StopAll(this);
		}
	}

	// Finds and calls script messages (Awake, Update, SendMessage targets, ...) by name, any access, walking base types.
	internal static class ScriptMessages
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();

		public static MethodInfo Find(Type type, string name, int parameters)
		{
			var key = (type, name, parameters);
			if (s_cache.TryGetValue(key, out var found))
				return found;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
			{
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length == parameters && !m.ContainsGenericParameters)
					{
						found = m;
						break;
					}
				}
				if (found != null)
					break;
			}
			s_cache[key] = found;
			return found;
		}

		// Calls a parameterless message; an exception is logged and the caller goes on, as in Unity.
		public static object Call(Object target, string name)
		{
			var m = Find(target.GetType(), name, 0);
			if (m == null)
				return null;
			return Invoke(target, m, null);
		}

		public static object Call(Object target, string name, object arg)
		{
			var m = Find(target.GetType(), name, 1);
			if (m == null)
				return null;
			return Invoke(target, m, new[] { arg });
		}

		// SendMessage: a method with the name taking the value, or taking nothing.
		public static bool Send(Object target, string name, object value)
		{
			var m = Find(target.GetType(), name, 1);
			if (m != null && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
			{
				Invoke(target, m, new[] { value });
				return true;
			}
			m = Find(target.GetType(), name, 0);
			if (m == null)
				return false;
			Invoke(target, m, null);
			return true;
		}

		static object Invoke(Object target, MethodInfo m, object[] args)
		{
			try
			{
				var result = m.Invoke(target, args);
				if (result is IEnumerator routine && m.ReturnType == typeof(IEnumerator) && target is MonoBehaviour mb && Object.IsAlive(mb) && mb.gameObject.activeInHierarchy)
					mb.StartCoroutine(routine);
				return result;
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target);
			}
			catch (Exception e)
			{
				Debug.LogException(e, target);
			}
			return null;
		}
	}
}
