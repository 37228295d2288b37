// Stand-in for Unity's UnityEngine.Assertions (no Unity here): real checks that throw AssertionException.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		readonly string m_UserMessage;

		public AssertionException(string message, string userMessage) : base(message)
		{
			m_UserMessage = userMessage;
		}

		public override string Message
		{
			get { return m_UserMessage != null ? base.Message + "\n" + m_UserMessage : base.Message; }
		}
	}

	public static class Assert
	{
		public static bool raiseExceptions = true;

		static void Fail(string message, string userMessage)
		{
			if (raiseExceptions)
				throw new AssertionException(message, userMessage);
			Debug.LogAssertion(message + (userMessage != null ? "\n" + userMessage : ""));
		}

		public static void IsTrue(bool condition, string message) { if (!condition) Fail("Assertion failed. Value was False\nExpected: True", message); }
		public static void IsFalse(bool condition, string message) { if (condition) Fail("Assertion failed. Value was True\nExpected: False", message); }

		public static void AreEqual<T>(T expected, T actual, string message)
		{
			if (!EqualityComparer<T>.Default.Equals(actual, expected))
				Fail("Assertion failure. Values are not equal.\nExpected: " + expected + " == " + actual, message);
		}

		public static void AreNotEqual<T>(T expected, T actual, string message)
		{
			if (EqualityComparer<T>.Default.Equals(actual, expected))
				Fail("Assertion failure. Values are equal.\nExpected: " + expected + " != " + actual, message);
		}

		public static void AreApproximatelyEqual(float expected, float actual, float tolerance, string message)
		{
			if (Math.Abs(actual - expected) > tolerance)
				Fail("Assertion failure. Values are not close enough.\nExpected: " + expected + " == " + actual, message);
		}

		public static void IsNull<T>(T value, string message) where T : class
		{
			bool isNull = value is Object o ? o == null : value == null;
			if (!isNull)
				Fail("Assertion failure. Value was not Null\nExpected: Value was Null", message);
		}

		public static void IsNotNull<T>(T value) where T : class { IsNotNull(value, null); }

		public static void IsNotNull<T>(T value, string message) where T : class
		{
			bool isNull = value is Object o ? o == null : value == null;
			if (isNull)
				Fail("Assertion failure. Value was Null\nExpected: Value was not Null", message);
		}
	}
}
