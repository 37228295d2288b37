using System;

// Unix timestamps (whole seconds since 1970-01-01 UTC) to and from DateTime.
public static class DateTimeExtensions
{
	public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static int ToUnixTimestamp(this DateTime dateTime)
	{
		return (int)Math.Floor((dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds);
	}

	public static DateTime FromUnixTimestamp(this int timestamp)
	{
		return UnixEpoch.AddSeconds(timestamp);
	}

	public static int UnixUtcNow()
	{
		return DateTime.UtcNow.ToUnixTimestamp();
	}
}
