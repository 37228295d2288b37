public static class CharExtensions
{
	// The value of a decimal digit, or -1 if |ch| isn't one.
	public static int ToDigit(this char ch)
	{
		return ch >= '0' && ch <= '9' ? ch - '0' : -1;
	}
}
