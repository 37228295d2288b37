/*
 * Returns a log event request's eventKey JSON entry, or an empty string when it is missing or not
 * a string.
 */
namespace GameSparks.Core
{
	public static class LogEventRequestExtensions
	{
		public static string EventKey(this Api.Requests.LogEventRequest request) {
			object value = null;
			request.JSONData.TryGetValue("eventKey", out value);
			return value as string ?? string.Empty;
		}
	}
}
