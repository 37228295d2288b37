// The case TextLocalised turns its translated text into.
public enum ConvertCase
{
	None,
	ToUpper,
	ToLower,
}
