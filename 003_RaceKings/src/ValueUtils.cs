using System;
using System.Collections;
using System.Globalization;
using System.Text;

// Values written out for logs: null as null, strings quoted, Unity objects by name, collections by item.
public static class ValueUtils
{
	public static string ToString(object value)
	{
		if (value is UnityEngine.Object unityObject)
		{
			return unityObject == null ? "null" : string.Format("\"{0}\" ({1})", unityObject.name, unityObject.GetType().Name);
		}
		if (value == null)
		{
			return "null";
		}
		if (value is string text)
		{
			return text.Quote();
		}
		if (value is IEnumerable items)
		{
			StringBuilder list = new StringBuilder("[");
			foreach (object item in items)
			{
				list.Append(list.Length > 1 ? ", " : string.Empty).Append(ToString(item));
			}
			return list.Append(']').ToString();
		}
		if (value is IFormattable formattable)
		{
			return formattable.ToString(null, CultureInfo.InvariantCulture);
		}
		return value.ToString();
	}
}
