/*
 * Static calendar helpers; the private formatter turns a DateTime into zero-padded year/month/day
 * hour:minute text.
 */
using System;

public static class Calendar {

	public static void AddEvent(string title, DateTime startDate, DateTime endDate) {
	}

	private static string DateTimeToString(DateTime date) {
		string s = string.Format("{0:D4}/{1:D2}/{2:D2} {3:D2}:{4:D2}", date.Year, date.Month, date.Day, date.Hour, date.Minute);
		return s;
	}

}
