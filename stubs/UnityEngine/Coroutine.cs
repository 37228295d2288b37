// Stand-in for Unity's coroutine types (no Unity here): Coroutine, YieldInstruction, the Wait* instructions, AsyncOperation, ResourceRequest.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		static readonly List<Coroutine> s_running = new List<Coroutine>();

		internal MonoBehaviour m_owner;
		internal IEnumerator m_root;
		internal string m_methodName;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		object m_wait;
		int m_waitFrame;
		float m_waitUntil;
		internal bool m_done;

		Coroutine()
		{
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var c = new Coroutine { m_owner = owner, m_root = routine, m_methodName = methodName };
			c.m_stack.Push(routine);
			s_running.Add(c);
			c.Step();
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (var c in s_running.ToArray())
				if (c.m_owner == (object)owner && match(c))
					c.Finish();
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			Stop(owner, c => true);
		}

		internal static void ResetAll()
		{
			s_running.Clear();
		}

		void Finish()
		{
			m_done = true;
			m_stack.Clear();
			s_running.Remove(this);
		}

		// Runs the routine until its next yield that must wait.
		void Step()
		{
			while (!m_done)
			{
				if (!Object.IsAlive(m_owner) || !m_owner.gameObject.activeInHierarchy)
				{
					Finish();
					return;
				}
				var top = m_stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, m_owner);
					Finish();
					return;
				}
				if (m_done)
					return;
				if (!moved)
				{
					m_stack.Pop();
					if (m_stack.Count == 0)
					{
						Finish();
						return;
					}
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator nested && !(y is Coroutine))
				{
					m_stack.Push(nested);
					continue;
				}
				m_wait = y;
				m_waitFrame = Time.frameCount;
				if (y is WaitForSeconds w)
					m_waitUntil = Time.time + w.m_Seconds;
				if (IsReady(Phase.Immediate))
					continue;
				return;
			}
		}

		internal enum Phase { Immediate, Fixed, Update, EndOfFrame }

		bool IsReady(Phase phase)
		{
			switch (m_wait)
			{
				case Coroutine c:
					return c.m_done;
				case AsyncOperation op:
					return op.isDone && phase == Phase.Update;
				case WaitForEndOfFrame _:
					return phase == Phase.EndOfFrame;
				case WaitForFixedUpdate _:
					return phase == Phase.Fixed || (phase == Phase.Update && Time.frameCount > m_waitFrame + 1);
				case WaitForSeconds _:
					return phase == Phase.Update && Time.time >= m_waitUntil;
				default:
					return phase == Phase.Update && Time.frameCount > m_waitFrame;
			}
		}

		internal static void Resume(Phase phase)
		{
			foreach (var c in s_running.ToArray())
				if (!c.m_done && c.IsReady(phase))
					c.Step();
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;

		public WaitUntil(Func<bool> predicate)
		{
			m_Predicate = predicate;
		}

		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		bool m_isDone;
		Action<AsyncOperation> m_completed;

		public bool isDone { get { return m_isDone; } }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;

		// Finishes the operation; the stand-ins finish theirs at once (no loading here).
		internal void Complete()
		{
			m_isDone = true;
			progress = 1f;
			var handler = m_completed;
			m_completed = null;
			handler?.Invoke(this);
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_asset;

		public Object asset { get { return m_asset; } }
	}
}
