// Stand-in for Bitbar's Testdroid test-run plugin: there is never a Testdroid test run here.
public static class TestdroidManager
{
	public static class Config
	{
		public enum eTestMode
		{
			NONE
		}
	}
}
