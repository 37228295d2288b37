using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using JetBrains.Annotations;


// Intercepts Hutch logs, parses them, extracts the relevant info and forwards to Unity.
// NB: We attempt to extract a topic from the prefix of log messages.
public static class HutchLogCapture
{
  // Matches HutchChannel[Tag] text, where [Tag] is optional.
  private static readonly Regex LogTagRegex = new Regex(@"^(Hutch[A-Za-z\d_]+)((?:\[[A-Za-z\d_]+\])?)(?::| -)? (.*)$", RegexOptions.Singleline);

  // Registers callbacks with Hutch.
  [PublicAPI]
  public static void Start()
  {
    // Handlers are added on every call, so calling Start twice makes each message reach Unity
    // twice.
    HutchCore.LogEvent += OnHutchCoreLog;
    HutchCore.LogWarningEvent += OnHutchCoreLogWarning;
    HutchCore.LogErrorEvent += OnHutchCoreLogError;
    HutchCore.LogExceptionEvent += OnHutchCoreLogException;
  }

  // Plain logs are not forwarded to Unity.
  private static void OnHutchCoreLog(string sOutput, string[] channels, bool bWasOutput)
  {
    if (bWasOutput)
    {
      return;
    }
  }

  // Forwards warnings to Unity, extracting topics if we can.
  private static void OnHutchCoreLogWarning(string sOutput, string[] channels, bool bWasOutput)
  {
    if (bWasOutput)
    {
      return;
    }
    // ExtractTopic may rewrite sOutput to drop the Hutch prefix, so it has to run before the
    // message is logged.
    Topic topic = ExtractTopic(ref sOutput);
    Debug.LogWarning(topic, sOutput);
  }

  /// <summary>
  /// Forwards errors to Unity, extracting topics the same way as warnings.
  /// </summary>
  private static void OnHutchCoreLogError(string sOutput, string[] channels, bool bWasOutput)
  {
    if (bWasOutput)
    {
      return;
    }
    Topic topic = ExtractTopic(ref sOutput);
    Debug.LogError(topic, sOutput);
  }

  private static void OnHutchCoreLogException(Exception exception, string[] channels, bool bWasOutput)
  {
    if (bWasOutput)
    {
      return;
    }
    // Can't get a topic out of an exception (since we've just got an exception, not a string).
    Debug.LogException(Topic.Hutch, exception);
  }

  // Extracts topic, if present and valid, and modifies message to reflect it.
  private static Topic ExtractTopic(ref string message)
  {
    Topic topic = Topic.Hutch;
    Match match = LogTagRegex.Match(message);
    if (!match.Success)
    {
      return topic;
    }

    string platformPrefix = match.Groups[1].Value;
    string localPrefix = match.Groups[2].Value;
    string trimmedMessage = match.Groups[3].Value;
    Topic result = Topic.Error;
    // If the channel name is not a Topic member, the message keeps its full prefix and is logged
    // under Topic.Hutch.
    if (!EnumUtils.TryParse(platformPrefix, out result))
    {
      return topic;
    }

    // Example: "HutchX[Net]: lost" becomes "[Net] lost" when HutchX names a Topic, and "HutchX
    // lost" becomes "lost". The tag group keeps its brackets.
    message = (localPrefix == string.Empty ? trimmedMessage : "{0} {1}".Args(localPrefix, trimmedMessage));
    return result;
  }
}
