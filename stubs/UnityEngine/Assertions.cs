// Stand-in for Unity's UnityEngine.Assertions (no Unity here): real checks that throw AssertionException.
using System;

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

		public static void IsNotNull<T>(T value) where T : class { IsNotNull(value, null); }

		public static void IsNotNull<T>(T value, string message) where T : class
		{
			bool isNull = value is Object o ? o == null : value == null;
			if (isNull)
				Fail("Assertion failure. Value was Null\nExpected: Value was not Null", message);
		}
	}
}
