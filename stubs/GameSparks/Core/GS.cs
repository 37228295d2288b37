// Stand-in for the GameSparks SDK's GameSparks.Core.GS (no GameSparks server here): available only while a test plays the server,
// authenticated once an authentication request is answered without errors.
namespace GameSparks.Core
{
	public static class GS
	{
		static System.Func<GSData, GSData> s_testResponder;
		static bool s_authenticated;

		// A test may play the server: the request's data in, the response's data out (null: no answer, the usual timeout).
		public static System.Func<GSData, GSData> TestResponder
		{
			get { return s_testResponder; }
			set
			{
				s_testResponder = value;
				s_authenticated &= value != null;
			}
		}

		public static bool Available
		{
			get { return s_testResponder != null; }
		}

		public static bool Authenticated
		{
			get { return Available && s_authenticated; }
		}

		internal static void Answered(GSTypedResponse response)
		{
			if (response is Api.Responses.AuthenticationResponse && !response.HasErrors)
			{
				s_authenticated = true;
			}
		}

		public static void Disconnect()
		{
			s_authenticated = false;
		}

		// No server to reconnect to.
		public static void Reconnect()
		{
		}
	}
}
