// Stand-in for Unity's UnityEngine.Debug (no Unity here): logs to the console and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return false; } }

		internal static void Write(LogType type, string message, string stackTrace)
		{
			if (type == LogType.Log)
				Console.WriteLine(message);
			else
				Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "" : type + ": ") + message
					+ (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace) ? "\n" + stackTrace : ""));
			Application.RaiseLog(message, stackTrace ?? "", type);
		}

		public static void Log(object message) { Write(LogType.Log, Str(message), null); }
		public static void Log(object message, Object context) { Write(LogType.Log, Str(message), null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, Str(message), null); }
		public static void LogError(object message) { Write(LogType.Error, Str(message), null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, Str(message), null); }

		public static void LogException(Exception exception)
		{
			LogException(exception, null);
		}

		public static void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
		}

		public static void LogAssertion(object message)
		{
			Write(LogType.Assert, Str(message), null);
		}

		public static void Break() { }

		static string Str(object message)
		{
			return message == null ? "Null" : message.ToString();
		}
	}
}
