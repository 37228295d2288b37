public enum TrackedObjectState
{
	New,
	Current,
}
