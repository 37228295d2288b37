/// <summary>
/// A local notification to schedule for a race event: some seconds before its start or its end
/// </summary>
public class RaceEventNotificationData
{
	public enum eWhen
	{
		Start,
		End
	}

	public int SecondsBefore;
	public eWhen When = eWhen.End;
	public string LocalisedNotificationText = string.Empty;
}
