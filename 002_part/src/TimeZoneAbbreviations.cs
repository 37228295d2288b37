using System;
using System.IO;
using System.Text;

// A zone's short names ("GMT", "BST") read from the system's tz database, as Mono gave them in
// TimeZoneInfo.StandardName/DaylightName (.NET gives long names there).
public static class TimeZoneAbbreviations
{
    private const string ZoneInfoFolder = "/usr/share/zoneinfo";

    // The abbreviation last in use before |zonedDateTime| with the given daylight flag, or null if unknown.
    public static string Get(TimeZoneInfo zone, DateTime zonedDateTime, bool daylight)
    {
        string path = Path.Combine(ZoneInfoFolder, zone.Id);
        if (!File.Exists(path))
            return null;

        byte[] data = File.ReadAllBytes(path);
        if (data.Length < 44 || Encoding.ASCII.GetString(data, 0, 4) != "TZif")
            return null;

        // Skip the version 1 block (32-bit times) to the version 2 block (64-bit times) when there is one.
        int start = 0;
        int timeSize = 4;
        if (data[4] >= (byte)'2')
        {
            start = 44 + BlockSize(data, 0, 4);
            timeSize = 8;
        }

        int timeCount = ReadInt(data, start + 32);
        int typeCount = ReadInt(data, start + 36);
        int charCount = ReadInt(data, start + 40);
        int times = start + 44;
        int indices = times + timeCount * timeSize;
        int types = indices + timeCount;
        int chars = types + typeCount * 6;

        long instant = (long)(zonedDateTime - zone.BaseUtcOffset - DateTimeExtensions.UnixEpoch).TotalSeconds;
        string found = null;
        for (int i = 0; i < timeCount; ++i)
        {
            long time = timeSize == 8 ? ((long)ReadInt(data, times + i * 8) << 32) | (uint)ReadInt(data, times + i * 8 + 4) : ReadInt(data, times + i * 4);
            if (time > instant)
                break;
            string name = TypeName(data, types + data[indices + i] * 6, chars, charCount, daylight);
            found = name ?? found;
        }
        if (found == null)
        {
            for (int type = 0; type < typeCount && found == null; ++type)
                found = TypeName(data, types + type * 6, chars, charCount, daylight);
        }
        return found;
    }

    private static string TypeName(byte[] data, int type, int chars, int charCount, bool daylight)
    {
        if ((data[type + 4] != 0) != daylight)
            return null;
        int begin = chars + data[type + 5];
        int end = begin;
        while (end < chars + charCount && data[end] != 0)
            end++;
        return Encoding.ASCII.GetString(data, begin, end - begin);
    }

    private static int BlockSize(byte[] data, int header, int timeSize)
    {
        int isUtCount = ReadInt(data, header + 20);
        int isStdCount = ReadInt(data, header + 24);
        int leapCount = ReadInt(data, header + 28);
        int timeCount = ReadInt(data, header + 32);
        int typeCount = ReadInt(data, header + 36);
        int charCount = ReadInt(data, header + 40);
        return timeCount * (timeSize + 1) + typeCount * 6 + charCount + leapCount * (timeSize + 4) + isStdCount + isUtCount;
    }

    private static int ReadInt(byte[] data, int offset)
    {
        return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
    }
}
