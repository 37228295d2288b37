// Stand-in for the GameSparks SDK's GameSparks.Core.GS (no GameSparks server here): never available, never authenticated.
namespace GameSparks.Core
{
	public static class GS
	{
		// A test may answer requests itself: the request's data in, the response's data out (null: no answer, the usual timeout).
		public static System.Func<GSData, GSData> TestResponder;

		public static bool Available
		{
			get { return false; }
		}

		public static bool Authenticated
		{
			get { return false; }
		}

		public static void Disconnect()
		{
		}

		// No server to reconnect to.
		public static void Reconnect()
		{
		}
	}
}
