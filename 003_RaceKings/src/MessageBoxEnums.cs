// The kinds of message box (each has its own prefab, see MessageBoxTypeExtensions.PrefabName).
public enum MessageBoxType
{
	Plain,
	Mentor,
	CollectGoal,
}

// The side of its target that a message box sits on (its arrow points the other way).
public enum MessageBoxSide
{
	Top,
	Bottom,
	Left,
	Right,
}
