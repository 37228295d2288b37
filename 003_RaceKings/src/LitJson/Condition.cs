#region Header
/**
 * Condition.cs
 *   Simple enum describing the current parser state.
 **/
#endregion

namespace LitJson
{
	/// <summary>
	/// Being internal, these states are visible only within the LitJson assembly.
	/// </summary>
	internal enum Condition
	{
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}
}
