using System;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;


[HasUnitTests]
public static class StringExtensions
{
	/// <summary>
	/// Null and empty count as the same value, so (null, "") is true while ("a", null) is false.
	/// </summary>
	public static bool AreStringsEqual(string lhs, string rhs)
	{
		return string.IsNullOrEmpty(lhs) ? string.IsNullOrEmpty(rhs) : lhs == rhs;
	}
	
	/// <summary>
	/// Drops both UTF-16 units of each well-formed surrogate pair, updates the string through ref
	/// and reports whether anything was removed. The index only advances when nothing was removed,
	/// so back-to-back pairs are all caught; lone surrogates stay, and null returns false.
	/// </summary>
	public static bool RemoveSurrogatePairs(ref string noSurrogatesPlease)
	{
		if (noSurrogatesPlease == null) return false;
		
		bool changed = false;
		
		for (int i = 0; i < noSurrogatesPlease.Length; )
		{
			if (char.IsSurrogatePair(noSurrogatesPlease, i))
			{
				changed = true;
				noSurrogatesPlease = noSurrogatesPlease.Remove(i, 2);
			}
			else
			{
				++i;
			}
		}
		
		return changed;
	}
	
	/// <summary>
	/// With no arguments the text comes back untouched, so literal braces such as "{x}" never reach
	/// string.Format.
	/// </summary>
	public static string Args(this string format, params object[] args)
	{
		return args.Length > 0 ? string.Format(format, args) : format;
	}
	
	public static int CharCount(this string haystack, char needle)
	{
		int count = 0;
		int rawLength = haystack.Length;
		
		for (int i = 0; i < rawLength; ++i)
		{
			if (haystack[i] == needle) ++count;
		}
		
		return count;
	}
	
	/// <summary>
	/// Computes edit distance with a swap of two adjacent characters counted as a single step. The
	/// table's first row and column hold the cost of building each prefix from nothing, and each
	/// cell takes the cheapest of insert, delete, substitute or swap. Example: "ab" to "ba" gives 1
	/// through the swap check rather than 2 substitutions.
	/// </summary>
	public static int Distance(this string source, string target)
	{
		Size<int, int> size = new Size<int, int>(source.Length + 1, target.Length + 1);
		int[,] dist = new int[size.Height, size.Width];
		
		for (int i = 0; i < size.Height; ++i) dist[i, 0] = i;
		for (int i = 0; i < size.Width; ++i) dist[0, i] = i;
		
		for (int j = 1; j < size.Height; ++j)
		{
			for (int k = 1; k < size.Width; ++k)
			{
				int cost = (source[j - 1] == target[k - 1]) ? 0 : 1;
				int vIns = dist[j, k - 1] + 1;
				int vDel = dist[j - 1, k] + 1;
				int vSub = dist[j - 1, k - 1] + cost;

				int vMin = Math.Min(vIns, Math.Min(vDel, vSub));

				// Cost of transpositions is approximately half of the cost of inserts/deletes/substitutions
				if (j > 1 && k > 1 && source[j - 1] == target[k - 2] && source[j - 2] == target[k - 1])
					vMin = Math.Min(vMin, dist[j - 2, k - 2] + cost);

				dist[j,k] = vMin;
			}
		}
		
		return dist[size.Height - 1, size.Width - 1];
	}
	
	/// <summary>
	/// Copies unchanged runs between replacements into a list. If nothing needed escaping, the
	/// original instance is returned. With forceAscii, é (0xE9) becomes \xE9, and a tab becomes \t
	/// either way.
	/// </summary>
	public static string Escape(this string original, bool forceAscii = false, bool escapeRichText = false)
	{
		List<string> escaped = new List<string>();
		int length = original.Length;
		int processed = 0;
		
		for (int i = 0; i < length; ++i)
		{
			char ch = original[i];
			string replacement = null;
		
			if (escapeRichText && ch == '<')
			{
				// The bracket is kept, but an empty bold tag follows it, so the bracket is never
				// directly followed by a tag name.
				replacement = @"<<b></b>";
			}
			if (forceAscii)
			{
				if (ch == (char)0xFFFD)
				{
					// replacement character, left as is
				}
				else if (ch > 255)
				{
					// unicode (limit to 16 bits)
					replacement = string.Format(@"\u{0:X4}", (int)ch);
				}
				else if (ch > '~')
				{
					// extended ascii
					replacement = string.Format(@"\x{0:X2}", (int)ch);
				}
			}
			if (ch < ' ')
			{
				if (ch == '\n')
					replacement = @"\n";
				else if (ch == '\r')
					replacement = @"\r";
				else if (ch == '\t')
					replacement = @"\t";
				else
					replacement = string.Format(@"\x{0:X2}", (int)ch);
			}
			else
			{
				if (ch == '\\')
					replacement = @"\\";
				else if (ch == '"')
					replacement = @"\""";
			}
			
			if (replacement != null)
			{
				escaped.Add(original.Substring(processed, i - processed));
				escaped.Add(replacement);
				processed = i + 1;
			}
		}
		
		// processed stays 0 only when no replacement was made, since any replacement sets it to at
		// least 1.
		if (processed > 0)
		{
			escaped.Add(original.Substring(processed, length - processed));
			return escaped.Join(string.Empty);
		}
		
		return original;
	}
	
	/// <summary>
	/// Decodes from index up to the delimiter and leaves index on the delimiter so the caller can
	/// step past it. Running out of text first throws. Example: for a\x41" with delimiter '"'
	/// starting at 0, the result is "aA" and index ends at 5.
	/// </summary>
	public static string Unescape(this string original, ref int index, char delimiter)
	{
		List<char> unescaped = new List<char>();
		int length = original.Length;
		
		while (index < length)
		{
			char ch = original[index];
			
			if (ch == delimiter)
				return new string(unescaped.ToArray());
			
			if (ch == '\\')
			{
				ch = original[++index];
				
				switch (ch)
				{
					case '\\': ch = '\\'; break;
					case '"': ch = '"'; break;
					case 'n': ch = '\n'; break;
					case 'r': ch = '\r'; break;
					case 't': ch = '\t'; break;
					case 'u': ch = (char)original.ParseHexDigits(ref index, 4);  break;
					case 'x': ch = (char)original.ParseHexDigits(ref index, 2);  break;
					default: throw Debug.Exception("Unknown escape character '{0}'", ch);
				}
			}
			
			unescaped.Add(ch);
			++index;
		}
		
		throw Debug.Exception("Delimiter '{0}' not found", delimiter);
	}
	
	/// <summary>
	/// Reads count hex digits starting one past index, because index is pre-incremented, and leaves
	/// index on the last digit read. Each digit shifts the total left four bits, so "1F" gives 1,
	/// then 16 + 15 = 31.
	/// </summary>
	public static int ParseHexDigits(this string text, ref int index, int count)
	{
		Debug.Assert(text.Length >= index + count, "oops!");
		int val = 0;
	
		for (; count > 0; --count)
		{
			char ch = text[++index];
			
			int digit = 0;
			if (ch >= 'a' && ch <= 'f') digit = ch - 'a' + 10;
			else if (ch >= 'A' && ch <= 'F') digit = ch - 'A' + 10;
			else
			{
				digit = ch.ToDigit();
				Debug.Assert(digit >= 0, "oops!");
			}
			
			val <<= 4;
			val += digit;
		}

		return val;
	}
	
	public static string FixSlashes(this string original)
	{
		return original == null ? null : original.Replace('\\', '/');
	}
	
	/// <summary>
	/// Returns the text unchanged; the formatting arguments of this overload and the next two are
	/// not used.
	/// </summary>
	public static string LogRichText(this string original, bool bold = false, bool italics = false, int size = 0)
	{
		return original;
	}
	
	public static string LogRichText(this string original, Color colour)
	{
		return original;
	}
	
	public static string LogRichText(this string original, string colour)
	{
		return original;
	}
	
	private static readonly char[] Vowels = new char[] { 'a', 'e', 'i', 'o', 'u' };
	
	/// <summary>
	/// Applies English suffix rules based on the ending: a consonant before y becomes "ies" (city,
	/// cities), and a vowel before y just adds s (day, days). Endings s, sh and x add "es" (box,
	/// boxes), and anything else adds s. A lone "y" becomes "ies".
	/// </summary>
	public static string Pluralise(this string singular)
	{
		if (singular.EndsWith("y"))
		{
			int i = singular.Length;
			if (i > 1 && Array.IndexOf(Vowels, singular[i - 2]) >= 0)
			{
				return singular + "s";
			}
			else
			{
				return singular.Substring(0, i - 1) + "ies";
			}
		}
		else if (singular.EndsWith("s") || singular.EndsWith("sh") || singular.EndsWith("x"))
		{
			return singular + "es";
		}
		return singular + "s";
	}
	
	public static string Quote(this string original, bool forceAscii = false, bool escapeRichText = false)
	{
		return string.Format("\"{0}\"", original.Escape(forceAscii, escapeRichText));
	}
	
	/// <summary>
	/// Presizes the builder to the final length; a negative count makes that capacity negative,
	/// which StringBuilder rejects.
	/// </summary>
	public static string Repeat(this string original, int count)
	{
		// no linq
		StringBuilder text = new StringBuilder(original.Length * count);
		
		for (int i = 0; i < count; ++i)
			text.Append(original);
		
		return text.ToString();
	}
	
	public static string RichText(this string original, Color colour, bool bold = false, bool italics = false, int size = 0)
	{
		return original.RichText(colour.ToHex(), bold, italics, size);
	}

	/// <summary>
	/// Wraps the tags in a fixed nesting order, colour innermost and size outermost, so "x" with
	/// bold and size 12 gives &lt;size=12&gt;&lt;b&gt;x&lt;/b&gt;&lt;/size&gt;. A null or empty
	/// colour, or a size of 0 or less, adds no tag.
	/// </summary>
	public static string RichText(this string original, string colour = null, bool bold = false, bool italics = false, int size = 0)
	{
		string result = original;
		
		if (!string.IsNullOrEmpty(colour))
		{
			result = string.Format(@"<color={0}>{1}</color>", colour, original);
		}
		
		if (bold)
		{
			result = string.Format(@"<b>{0}</b>", result);
		}
		
		if (italics)
		{
			result = string.Format(@"<i>{0}</i>", result);
		}
		
		if (size > 0)
		{
			result = string.Format(@"<size={0}>{1}</size>", size, result);
		}
		
		return result;
	}
	
	public static string[] Split(this string original, char separator, StringSplitOptions options = StringSplitOptions.None)
	{
		return original.Split(new char[] { separator }, options);
	}
	
	public static string[] Split(this string original, char separator, int count = 0, StringSplitOptions options = StringSplitOptions.None)
	{
		return original.Split(new char[] { separator }, count, options);
	}
	
	/// <summary>
	/// Splits on a whole-string separator. Count 0 means no limit and no padding; a positive count
	/// returns exactly that many entries, the last one holding the unsplit remainder and any
	/// missing ones null. A trailing separator adds no empty final entry.
	/// </summary>
	public static string[] Split(this string original, string separator, int count = 0)
	{
		List<string> results = count == 0 ? new List<string>() : new List<string>(count);
		
		int processed = 0;
		int noSeparatorLength = original.Length;
		
		bool pad = true;
		
		if (count == 0)
		{
			count = int.MaxValue;
			pad = false;
		}
		
		// Process all but the last remaining string
		for (; count > 1; --count)
		{
			int next = original.IndexOf(separator, processed);
			
			if (next < 0)
				break;
			
			string substring = original.Substring(processed, next - processed);
			results.Add(substring);
		  
			processed = next + separator.Length;
		}
		
		// Take remainder of string, if any
		if (processed < noSeparatorLength)
		{
			string substring = original.Substring(processed);
			results.Add(substring);
			
			--count;
		}
		
		// Add null entries so the result has the desired size
		if (pad)
		{
			for (; count > 0; --count)
				results.Add(null);
		}
		
		return results.ToArray();
	}
	
	public static string[] SplitLines(this string original)
	{
		// CRLF is listed first so that it counts as one line break, not two.
		return Regex.Split(original, "\r\n|\r|\n");
	}
	
	/// <summary>
	/// Lowercasing first matters because TextInfo.ToTitleCase leaves all-caps words unchanged, so
	/// "HELLO world" becomes "Hello World".
	/// </summary>
	public static string ToTitleCase(this string original)
	{
	  // no linq
	  return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(original.ToLower());
	}
  
	public static int Utf8Length(this string original)
	{
		return Encoding.UTF8.GetBytes(original).Length;
	}

	/// <summary>
	/// Cuts the text to at most byteLimit UTF-8 bytes without splitting a character. Text that is
	/// all single-byte is cut by index. Otherwise the ratio rawLength / utf8length estimates
	/// whether the kept part outweighs the dropped part, and the scan starts from the nearer end. A
	/// 4-byte sequence counts as two UTF-16 units.
	/// </summary>
	public static string Utf8Truncate(this string original, int byteLimit)
	{
		byte[] utf8bytes = Encoding.UTF8.GetBytes(original);
		int utf8length = utf8bytes.Length;
		if (utf8length <= byteLimit)
		{
			return original;
		}
		
		int rawLength = original.Length;
		if (rawLength == utf8length)
		{
			return original.Substring(0, byteLimit);
		}
		
		float bytesPerStringChar = (float)rawLength / utf8length;
		if (byteLimit * bytesPerStringChar > utf8length - byteLimit)
		{
		
			// backwards
			int i = utf8length - 1;
			while (true)
			{
				// multi-byte character 10xxxxxx
				while ((utf8bytes[i] & 0xC0) == 0x80)
					--i;
				
				--i;
				
				// NOTE: can't use string index since original
				// may contain characters requiring surrogate
				// pairs!
				rawLength -= ((utf8bytes[i + 1] & 0xF8) == 0xF0) ? 2 : 1;
				
				if (i < byteLimit)
					break;
			}
			
			return original.Substring(0, rawLength);
		}
		
		// The lead byte's high bits give the sequence length, and characters are kept while their
		// last byte still fits. Example: "•••••" is 15 bytes; with limit 10 the test 3.33 > 5
		// fails, so this path keeps chars ending at 3, 6 and 9 and stops at 12.
		rawLength = 0;
		int j = 0;
		while (true)
		{
			byte octet = utf8bytes[j];
			int byteCount = ((octet & 0x80) == 0) ? 1
				: ((octet & 0xE0) == 0xC0) ? 2
				: ((octet & 0xF0) == 0xE0) ? 3
				: ((octet & 0xF8) == 0xF0) ? 4
				: 0;
			
			Debug.AssertNotEqual(byteCount, 0);
			j += byteCount;
			
			if (j > byteLimit)
			{
				break;
			}
			
			rawLength += (byteCount == 4) ? 2 : 1;
		}
			
		return original.Substring(0, rawLength);
	}

	/// <summary>
	/// The Split cases cover no limit, a limit that leaves a remainder and a limit that pads with
	/// null. Both truncation cases use 3-byte characters, so a 10-byte limit keeps three.
	/// </summary>
	private static void RunUnitTests()
	{
		UnitTest.Run("split", delegate ()
		{
			string[] parts = StringExtensions.Split("a b c", " ", 0);
			Debug.AssertEqual(parts.Length, 3);
			Debug.AssertEqual(parts[0], "a");
			Debug.AssertEqual(parts[1], "b");
			Debug.AssertEqual(parts[2], "c");
		});
	
		UnitTest.Run("split 2", delegate ()
		{
			string[] parts = StringExtensions.Split("a b c", " ", 2);
			Debug.AssertEqual(parts.Length, 2);
			Debug.AssertEqual(parts[0], "a");
			Debug.AssertEqual(parts[1], "b c");
		});
	
		UnitTest.Run("split 4", delegate()
		{
			string[] parts = StringExtensions.Split("a b c", " ", 4);
			Debug.AssertEqual(parts.Length, 4);
			Debug.AssertEqual(parts[0], "a");
			Debug.AssertEqual(parts[1], "b");
			Debug.AssertEqual(parts[2], "c");
			Debug.AssertEqual(parts[3], null);
		});

		UnitTest.Run("utf8 truncate 1", delegate()
		{
			string text = "•••••".Utf8Truncate(10);
			Debug.AssertEqual(text, "•••");
		});
		
		UnitTest.Run("utf8 truncate 2", delegate()
		{
			string text = "••••••••".Utf8Truncate(10);
			Debug.AssertEqual(text, "•••");
		});
	}
	
	
	
	/// <summary>
	/// Splits on each occurrence of any of oldValues and rejoins with newValue, so "a-b_c" with {
	/// "-", "_" } and "+" gives "a+b+c".
	/// </summary>
	public static string Replace(this string original, string[] oldValues, string newValue)
	{
		string[] splitted = original.Split(oldValues, StringSplitOptions.None);
		return string.Join(newValue, splitted);
	}
}
