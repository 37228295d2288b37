// Whether a tracked asset was first seen in the latest memory snapshot or was already there.
public enum TrackedObjectState
{
	New,
	Current,
}
