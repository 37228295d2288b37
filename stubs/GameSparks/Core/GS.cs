// Stand-in for the GameSparks SDK's GameSparks.Core.GS (no GameSparks server here): never available, never authenticated.
namespace GameSparks.Core
{
	public static class GS
	{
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
	}
}
