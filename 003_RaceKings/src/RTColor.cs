// Colour names for rich-text log lines (StringExtensions.RichText / LogRichText).
public static class RTColor
{
	public const string Lime = "lime";
	public const string Yellow = "yellow";
	public const string LightBlue = "lightblue";
}
