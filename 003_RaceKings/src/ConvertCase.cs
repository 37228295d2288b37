// How TextLocalised changes the case of its translated text.
public enum ConvertCase
{
	None,
	ToUpper,
	ToLower,
}
