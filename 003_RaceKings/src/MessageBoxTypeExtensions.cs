/// <summary>
/// Maps each message box type to the prefab name that MessageBox.Create loads from Screens/Widgets;
/// unknown types log an error and return null.
/// </summary>
public static class MessageBoxTypeExtensions
{
	public static string PrefabName(this MessageBoxType type)
	{
		switch (type)
		{
		case MessageBoxType.Plain:
			return "MessageBox";
		case MessageBoxType.Mentor:
			return "MessageBox_Mentor";
		case MessageBoxType.CollectGoal:
			return "MessageBox_CollectGoal";
		default:
			Debug.LogError(Topic.UI, "Unknown message box type {0}", type);
			return null;
		}
	}
}
