/*
 * Holds the current A/B test and cohort names as shared static state, and formats them with a
 * "{0}:{1}" pattern, or returns the baseline marker when no test name is set.
 */
using UnityEngine;

public static class CohortManager
{
	public const string BaselineString = "<baseline>";

	public static string ABTest = string.Empty;
	
	public static string Cohort = string.Empty;
	
	public static string GetCohortData()
	{
		return Description(ABTest, Cohort);
	}
	
	public static string Description()
	{
		return Description(ABTest, Cohort);
	}

	public static string Description(string abTestName, string cohortName)
	{
		return !string.IsNullOrEmpty(abTestName) ? 
			"{0}:{1}".Args(abTestName, cohortName) :
			BaselineString;
	}
}
