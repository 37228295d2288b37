#region Header
/**
 * ImporterFunc.cs
 *   Delegate definition for data type importers
 **/
#endregion

namespace LitJson
{
	/// <summary>
	/// Untyped form mapping object to object. Because it is internal, outside code supplies
	/// ImporterFunc&lt;TJson, TValue&gt; instead.
	/// </summary>
	internal delegate object ImporterFunc (object input);

	/// <summary>
	/// Generic delegate responsible for decoding values of given type from
	/// the provided JSON string
	/// </summary>
	/// <remarks>
	/// Used to represent importer functions
	/// </remarks>
	/// <param name="input">String representation of the data to decode</param>
	public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
