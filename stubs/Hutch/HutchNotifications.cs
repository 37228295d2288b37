// Stand-in for the maker's (Hutch's) local-notification layer: keeps what is scheduled in memory and delivers nothing.
using System;
using System.Collections;
using System.Collections.Generic;

public static class HutchNotifications
{
	public class LocalNotification
	{
		public string Tag;
		public string Title;
		public string Body;
		public DateTime FireTimeUtc;
	}

	// What is scheduled, by tag.
	public static readonly Dictionary<string, LocalNotification> Scheduled = new Dictionary<string, LocalNotification>();

	// No push service to register with.
	public static IEnumerator RegisterForNotificationsCoroutine(bool bWaitForAuthentication)
	{
		yield break;
	}

	// Nothing is delivered, so nothing has been received.
	public static void ProcessReceivedNotifications()
	{
	}

	public static void AddLocalNotification(string tag, string title, string body, long secondsFromNow)
	{
		Scheduled[tag] = new LocalNotification
		{
			Tag = tag,
			Title = title,
			Body = body,
			FireTimeUtc = DateTime.UtcNow.AddSeconds(secondsFromNow)
		};
	}

	public static void RemoveLocalNotification(string tag)
	{
		Scheduled.Remove(tag);
	}
}
