using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

// Marks a class whose private static RunUnitTests() holds its own test cases.
[AttributeUsage(AttributeTargets.Class)]
public class HasUnitTestsAttribute : Attribute
{
}

// One test case as a scope: give the expected result up front, SetResult() inside, and Dispose() judges it.
// Assertions that fail inside the scope fail the case too.
public class UnitTest<T> : IDisposable
{
	protected T ExpectedResult { get; private set; }

	private readonly string Description;
	private readonly int AssertionsBefore;
	private T Result;
	private bool HasResult;

	public UnitTest(T expectedResult, params object[] inputs)
	:	this(1, expectedResult, inputs)
	{
	}

	// |depth| counts the constructors between the test's own code and this one.
	protected UnitTest(int depth, T expectedResult, params object[] inputs)
	{
		ExpectedResult = expectedResult;
		MethodBase caller = new StackFrame(depth + 1).GetMethod();
		string where = caller == null ? "?" : caller.DeclaringType.Name(true) + "." + caller.Name;
		Description = string.Format("{0}({1})", where, inputs.Map(input => input is string ? (string)input : ValueUtils.ToString(input)).Join(", "));
		AssertionsBefore = UnitTest.Assertions;
	}

	public void SetResult(T result)
	{
		Result = result;
		HasResult = true;
	}

	protected void Warn(string title, string format, params object[] args)
	{
		Debug.LogWarning("Unit test {0}: {1}: {2}", Description, title, string.Format(format, args));
	}

	public virtual void Dispose()
	{
		if (!HasResult)
		{
			UnitTest.Fail(Description, "no result was set");
		}
		else if (!EqualityComparer<T>.Default.Equals(Result, ExpectedResult))
		{
			UnitTest.Fail(Description, string.Format("got {0}, expected {1}", ValueUtils.ToString(Result), ValueUtils.ToString(ExpectedResult)));
		}
		else if (UnitTest.Assertions != AssertionsBefore)
		{
			UnitTest.Fail(Description, "an assertion failed");
		}
		else
		{
			UnitTest.Pass();
		}
	}
}

// Counts and reports the cases; runs cases given as code.
public static class UnitTest
{
	public static int Passed { get; private set; }
	public static int Failed { get; private set; }
	public static int Assertions { get; private set; }

	public static void Run(string name, Action test)
	{
		int before = Assertions;
		try
		{
			test();
		}
		catch (Exception e)
		{
			Fail(name, Debug.FormatException(e, "running"));
			return;
		}
		if (Assertions != before)
		{
			Fail(name, "an assertion failed");
		}
		else
		{
			Pass();
		}
	}

	// The case passes if |test| throws a TException.
	public static void Exception<TException>(Action test, params string[] names) where TException : Exception
	{
		string name = names.Join(" ");
		try
		{
			test();
		}
		catch (TException)
		{
			Pass();
			return;
		}
		catch (Exception e)
		{
			Fail(name, string.Format("threw {0}, expected {1}", e.GetType().Name, typeof(TException).Name));
			return;
		}
		Fail(name, string.Format("threw nothing, expected {0}", typeof(TException).Name));
	}

	public static void Reset()
	{
		Passed = 0;
		Failed = 0;
	}

	internal static void AssertionFailed()
	{
		Assertions++;
	}

	internal static void Pass()
	{
		Passed++;
	}

	internal static void Fail(string name, string why)
	{
		Failed++;
		Debug.LogError("Unit test {0} FAILED: {1}", name, why);
	}
}

// Runs every [HasUnitTests] class's RunUnitTests().
public static class UnitTests
{
	private const string CommandLineSwitch = "-runUnitTests";

	public static void RunIfRequested()
	{
		if (Array.IndexOf(Environment.GetCommandLineArgs(), CommandLineSwitch) >= 0)
		{
			Run();
		}
	}

	// Returns the number of failed cases.
	public static int Run()
	{
		UnitTest.Reset();
		foreach (Type type in typeof(UnitTests).Assembly.GetTypes())
		{
			if (!type.IsDefined(typeof(HasUnitTestsAttribute), false))
			{
				continue;
			}
			MethodInfo run = type.GetMethod("RunUnitTests", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (run == null)
			{
				UnitTest.Fail(type.Name(true), "has no RunUnitTests()");
				continue;
			}
			int cases = UnitTest.Passed + UnitTest.Failed;
			int failed = UnitTest.Failed;
			int assertions = UnitTest.Assertions;
			try
			{
				run.Invoke(null, null);
			}
			catch (TargetInvocationException e)
			{
				UnitTest.Fail(type.Name(true), Debug.FormatException(e.InnerException, "running unit tests"));
				continue;
			}
			// Assertions outside any case's scope count against the class itself.
			if (UnitTest.Assertions != assertions && UnitTest.Failed == failed)
			{
				UnitTest.Fail(type.Name(true), "an assertion failed");
			}
			else if (UnitTest.Passed + UnitTest.Failed == cases)
			{
				UnitTest.Pass();
			}
		}
		Debug.LogWarning("Unit tests: {0} passed, {1} failed", UnitTest.Passed, UnitTest.Failed);
		return UnitTest.Failed;
	}
}
