#region Header
/**
 * FactoryFunc.cs
 *   Delegate definition for instance factories
 **/
#endregion

namespace LitJson
{
	/// <summary>
	/// Untyped form returning object. Because it is internal, outside code supplies
	/// FactoryFunc&lt;T&gt; instead.
	/// </summary>
	internal delegate object FactoryFunc ();
	
	/// <summary>
	/// A function that returns instances of a given type
	/// </summary>
	/// <remarks>
	/// Used to provide default constructors for types
	/// </remarks>
	/// <typeparam name="T">Type provided by this delegate</typeparam>
	public delegate T FactoryFunc<T> ();
}
