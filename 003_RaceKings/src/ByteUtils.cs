public static class ByteUtils
{
	private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

	// E.g. 1536 -> "1.5 KB".
	public static string SizeString(long bytes)
	{
		double size = bytes;
		int unit = 0;
		while (size >= 1024 && unit < Units.Length - 1)
		{
			size /= 1024;
			unit++;
		}
		return unit == 0 ? string.Format("{0} {1}", bytes, Units[0]) : string.Format("{0:0.0} {1}", size, Units[unit]);
	}
}
