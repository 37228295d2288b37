using System;
using System.Collections.Generic;

public static class FuncExtensions
{
	// Wraps |func| so that each argument's result is worked out once and then remembered.
	public static Func<TArg, TResult> Memoise<TArg, TResult>(Func<TArg, TResult> func)
	{
		Dictionary<TArg, TResult> cache = new Dictionary<TArg, TResult>();
		return arg =>
		{
			TResult result;
			if (!cache.TryGetValue(arg, out result))
			{
				result = func(arg);
				cache[arg] = result;
			}
			return result;
		};
	}
}
