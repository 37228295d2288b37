/// <summary>
/// The car class shown on a race event's tile
/// </summary>
public enum eDisplayedClass
{
	None,
	C,
	B,
	A,
	S,
	Special
}
