#region Header
/**
 * ExporterFunc.cs
 *   Delegate definition for data type exporters
 **/
#endregion

namespace LitJson
{
	/// <summary>
	/// Untyped counterpart of ExporterFunc&lt;T&gt; that takes the value as object. Because it is
	/// internal, outside callers can supply only the generic form.
	/// </summary>
	internal delegate void ExporterFunc (object obj, JsonWriter writer);

	/// <summary>
	/// Delegate type used for custom value exporters
	/// </summary>
	/// <remarks>
	/// Use this to provide a value conversion delegate to the
	/// <see cref="LitJson.JsonMapper.RegisterExporter()">
	/// JsonMapper.RegisterExporter</see> method.
	/// </remarks>
	/// <typeparam name="T">The type of value being exported</typeparam>
	/// <param name="obj">The value to be exported</param>
	/// <param name="writer">The object to receive parsed JSON data</param>
	public delegate void ExporterFunc<T> (T obj, JsonWriter writer);
}
