/*
 * Formats the message, logs the exception locally under the topic, then reports it to Crashlytics
 * labelled "topic: EXCEPTION: message" with the exception's text and stack trace.
 */
using System;
using Fabric.Crashlytics;

public static class CrashlyticsExtensions
{
	public static void RecordException(this Topic topic, Exception exception, string format, params object[] args) {
		var description = format.Args(args);
		Debug.LogException(topic, exception, ": " + description);
		Crashlytics.RecordCustomException("{0}: EXCEPTION: {1}".Args(topic, description), exception.ToString(), exception.StackTrace);
	}
}
