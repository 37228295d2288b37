using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

// Runs coroutines for static code, on a hidden MonoBehaviour that survives scene loads.
public class CoroutineHelper : MonoBehaviour
{
	private static CoroutineHelper Host;

	private static CoroutineHelper GetHost()
	{
		if (Host == null)
		{
			GameObject gameObject = new GameObject("CoroutineHelper");
			gameObject.hideFlags = HideFlags.HideAndDontSave;
			Object.DontDestroyOnLoad(gameObject);
			Host = gameObject.AddComponent<CoroutineHelper>();
		}
		return Host;
	}

	public static new Coroutine StartCoroutine(IEnumerator routine)
	{
		return ((MonoBehaviour)GetHost()).StartCoroutine(routine);
	}

	public static new void StopCoroutine(Coroutine routine)
	{
		if (routine != null && Host != null)
		{
			((MonoBehaviour)Host).StopCoroutine(routine);
		}
	}

	public static new void StopCoroutine(IEnumerator routine)
	{
		if (routine != null && Host != null)
		{
			((MonoBehaviour)Host).StopCoroutine(routine);
		}
	}
}

// Calls an action later, from static code.
public static class DeferredAction
{
	public static Coroutine Invoke(float delay, Action action)
	{
		return CoroutineHelper.StartCoroutine(InvokeAfter(new WaitForSeconds(delay), action));
	}

	public static Coroutine InvokeNextFrame(Action action)
	{
		return CoroutineHelper.StartCoroutine(InvokeAfter(null, action));
	}

	private static IEnumerator InvokeAfter(YieldInstruction wait, Action action)
	{
		yield return wait;
		action();
	}
}

// Calls loop(t) once a frame with t going from 0 to 1 over |duration| seconds, the last call with exactly 1.
// Yield it (or pass it to StartCoroutine) to run it inside a coroutine, or Start() it on its own.
public class CoroutineLoop : IEnumerator
{
	public delegate void CoroutineLoopDelegate(float t);

	private readonly float Duration;
	private readonly CoroutineLoopDelegate Callback;
	private IEnumerator Running;

	public CoroutineLoop(float duration, CoroutineLoopDelegate loop)
	{
		Duration = duration;
		Callback = loop;
	}

	public Coroutine Start()
	{
		return CoroutineHelper.StartCoroutine(Loop());
	}

	public IEnumerator Loop()
	{
		float elapsed = 0f;
		while (elapsed < Duration)
		{
			Callback(elapsed / Duration);
			yield return null;
			elapsed += Time.deltaTime;
		}
		Callback(1f);
	}

	object IEnumerator.Current
	{
		get { return Running == null ? null : Running.Current; }
	}

	bool IEnumerator.MoveNext()
	{
		if (Running == null)
		{
			Running = Loop();
		}
		return Running.MoveNext();
	}

	void IEnumerator.Reset()
	{
		Running = null;
	}
}

// Waits in real time (ignores Time.timeScale), stopping early if |cancel| is set.
public static class WaitForRealSeconds
{
	public static IEnumerator Wait(float seconds, WrappedValue<bool> cancel)
	{
		float end = Time.realtimeSinceStartup + seconds;
		while (Time.realtimeSinceStartup < end && (cancel == null || !cancel.Value))
		{
			yield return null;
		}
	}
}

// Behaviours whose EarlyUpdate() runs before the other scripts' Update (ScriptOrder sets Unity's execution order).
[ScriptOrder(-1000)]
public abstract class EarlyUpdates : MonoBehaviour
{
	protected abstract void EarlyUpdate();

	private void Update()
	{
		EarlyUpdate();
	}
}
