// Where a bundle manifest came from.
public enum DataSource
{
	BuiltIn,
	Cached,
	Fetched,
}
