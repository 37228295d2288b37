#region Header
/**
 * JsonIgnoreWhen.cs
 **/
#endregion

namespace LitJson
{
	public enum JsonType {
		None,

		Object,
		Array,
		String,
		Natural,
		Real,
		Boolean,

	}

	/// <summary>
	/// These are bit flags, so Serializing | Deserializing gives 3, which covers both directions,
	/// and Never is 0.
	/// </summary>
	[System.Flags]
	public enum JsonIgnoreWhen
	{
		Never = 0,
		Serializing = 1,
		Deserializing = 2
	}
}
