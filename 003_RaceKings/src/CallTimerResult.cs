using System;

// CallTimer.Call for delegates that return a value: CallTimer<TResult>.Call(func, ...).
public static class CallTimer<TResult>
{
	public static TResult Call(Func<TResult> func)
	{
		string name = Timing ? CallTimer.MethodName(func) : null;
		CallTimer.Push(name);
		TResult result = func();
		CallTimer.Pop(name);
		return result;
	}

	public static TResult Call<T1>(Func<T1, TResult> func, T1 arg1)
	{
		string name = Timing ? CallTimer.MethodName(func) : null;
		CallTimer.Push(name);
		TResult result = func(arg1);
		CallTimer.Pop(name);
		return result;
	}

	private static bool Timing
	{
		get { return CallTimer.Running && !CallTimer.Paused; }
	}
}
