// Stand-in for Fabric's Crashlytics Unity SDK (no crash-report service here): records nothing.
using System.Diagnostics;

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static void RecordCustomException(string name, string reason, StackTrace stackTrace)
		{
		}

		public static void RecordCustomException(string name, string reason, string stackTraceString)
		{
		}

		public static void SetKeyValue(string key, string value)
		{
		}
	}
}
