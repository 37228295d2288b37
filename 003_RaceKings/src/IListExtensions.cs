using System;
using System.Collections.Generic;

// List and array helpers the game uses everywhere.
public static class IListExtensions
{
	public static T First<T>(this IList<T> list)
	{
		return list[0];
	}

	public static T Last<T>(this IList<T> list)
	{
		return list[list.Count - 1];
	}

	public static string Join<T>(this IEnumerable<T> items, string separator = "")
	{
		return string.Join(separator, items);
	}

	public static string Join<T>(this IEnumerable<T> items, char separator)
	{
		return items.Join(separator.ToString());
	}

	public static string QuoteJoin(this IEnumerable<string> items, string separator)
	{
		return items.Map(item => item.Quote()).Join(separator);
	}

	public static void AddFormat(this List<string> lines, string format, params object[] args)
	{
		lines.Add(string.Format(format, args));
	}

	public static List<TResult> Map<T, TResult>(this IEnumerable<T> items, Func<T, TResult> map)
	{
		List<TResult> results = new List<TResult>();
		foreach (T item in items)
		{
			results.Add(map(item));
		}
		return results;
	}

	// Removes the item at |index| and returns it.
	public static T TakeAt<T>(this List<T> list, int index)
	{
		T item = list[index];
		list.RemoveAt(index);
		return item;
	}

	public static T TakeFirst<T>(this List<T> list)
	{
		return list.TakeAt(0);
	}

	public static void RemoveLast<T>(this List<T> list)
	{
		list.RemoveAt(list.Count - 1);
	}

	public static void Truncate<T>(this List<T> list, int count)
	{
		if (list.Count > count)
		{
			list.RemoveRange(count, list.Count - count);
		}
	}

	// Grows with |fill| or shrinks to |size|.
	public static void Resize<T>(this List<T> list, int size, T fill)
	{
		list.Truncate(size);
		while (list.Count < size)
		{
			list.Add(fill);
		}
	}

	// A new array with |item| added at the end.
	public static T[] Append<T>(this T[] array, T item)
	{
		T[] result = new T[array.Length + 1];
		array.CopyTo(result, 0);
		result[array.Length] = item;
		return result;
	}
}
