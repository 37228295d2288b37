// What a Testdroid run sets the profile up for (Testdroid.Mode).
public enum TestdroidMode
{
	Normal,
	FtueFromStart,
	FtueFromHub,
}
