/*
 * Writes one log line for each GameSparks request and response pair. Severity is raised to Medium
 * by server-side log output, by errors, or by a response with neither errors nor script data. The
 * three public generic overloads only supply defaults (networking topic, allowEmpty false) and
 * pass the request's JSON to the private formatter.
 */
using GameSparks.Core;
using UnityEngine;

public static class NetworkLogger
{
  private const string ServerLogKey = "log";
  public static void LogGS<TRequest, TResponse>(GSTypedRequest<TRequest, TResponse> request, TResponse response, string description) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse
  {
    NetworkLogger.LogGS(request.JSONString, (GSTypedResponse) response, Topic.NETWORKING, false, description);
  }

  public static void LogGS<TRequest, TResponse>(GSTypedRequest<TRequest, TResponse> request, TResponse response, Topic topic, string description) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse
  {
    NetworkLogger.LogGS(request.JSONString, (GSTypedResponse) response, topic, false, description);
  }

  public static void LogGS<TRequest, TResponse>(GSTypedRequest<TRequest, TResponse> request, TResponse response, Topic topic, bool allowEmpty, string description) where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse
  {
    NetworkLogger.LogGS(request.JSONString, (GSTypedResponse) response, topic, allowEmpty, description);
  }

  private static void LogGS(string request, GSTypedResponse response, Topic topic, bool allowEmpty, string description)
  {
    // Severity only rises, because each condition takes the max with Medium. It stays Low only for
    // an error-free response that carries script data without a server log, or an empty one that
    // allowEmpty permits.
    Severity severity = Severity.Low;
    string str1 = string.Empty;
    GSData scriptData = response.ScriptData;
    // A "log" entry in the script data holds text from the server and is appended to the message.
    if (scriptData != null && scriptData.ContainsKey(ServerLogKey))
    {
      str1 = string.Format("\n<{0}>: {1}", (object) "SERVER LOG".LogRichText("cyan"), (object) scriptData.GetString(ServerLogKey));
      severity = EnumUtils.Max<Severity>(severity, Severity.Medium);
    }
    string message = "OK";
    // Errors take priority over the malformed check, and their JSON is also sent to analytics
    // together with the request.
    if (response.HasErrors)
    {
      message = "ERROR";
      severity = EnumUtils.Max<Severity>(severity, Severity.Medium);
      AnalyticsManager.OnServerErrorReceived(request, response.Errors.JSON);
    }
    else if (scriptData == null && !allowEmpty)
    {
      message = "MALFORMED";
      str1 = "\n" + "Response has no errors and no script data!".LogRichText("red");
      severity = EnumUtils.Max<Severity>(severity, Severity.Medium);
    }
    string str2 = str1 + "\nREQUEST: {0}".Args((object) request);
    // Null Errors prints a green OK; otherwise the error JSON is shown in orange, followed by any
    // server log and the request JSON.
    Debug.Log(severity, topic, "{0} response for [{1}]: {2}{3}", (object) message, (object) description, response.Errors == null ? (object) "OK".LogRichText("lime") : (object) response.Errors.JSON.LogRichText("orange"), (object) str2);
  }
}
