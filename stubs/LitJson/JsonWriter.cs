// Stand-in for the missing part of the LitJSON library: JsonWriter, writes JSON text (invariant culture, ASCII-escaped).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace LitJson
{
	public class JsonWriter
	{
		private class Context
		{
			public bool InObject;
			public int Count;
			public bool AfterName;
		}

		private static readonly NumberFormatInfo NumberFormat = NumberFormatInfo.InvariantInfo;

		private readonly TextWriter writer;
		private readonly Stack<Context> contexts = new Stack<Context>();
		private int indent;

		public bool PrettyPrint { get; set; }
		public int IndentValue { get; set; }

		public JsonWriter() : this(new StringBuilder())
		{
		}

		public JsonWriter(StringBuilder sb) : this(new StringWriter(sb, CultureInfo.InvariantCulture))
		{
		}

		public JsonWriter(TextWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			this.writer = writer;
			IndentValue = 4;
		}

		public void Reset()
		{
			contexts.Clear();
			indent = 0;
			var sw = writer as StringWriter;
			if (sw != null)
			{
				sw.GetStringBuilder().Clear();
			}
		}

		public override string ToString()
		{
			var sw = writer as StringWriter;
			return sw != null ? sw.ToString() : string.Empty;
		}

		public void Write(bool boolean)
		{
			PutValue(boolean ? "true" : "false");
		}

		public void Write(decimal number)
		{
			PutValue(number.ToString(NumberFormat));
		}

		public void Write(double number)
		{
			var str = number.ToString("R", NumberFormat);
			if (str.IndexOf('.') == -1 && str.IndexOf('E') == -1 && !double.IsNaN(number) && !double.IsInfinity(number))
			{
				str += ".0";
			}
			PutValue(str);
		}

		public void Write(float number)
		{
			var str = number.ToString("R", NumberFormat);
			if (str.IndexOf('.') == -1 && str.IndexOf('E') == -1 && !float.IsNaN(number) && !float.IsInfinity(number))
			{
				str += ".0";
			}
			PutValue(str);
		}

		public void Write(int number)
		{
			PutValue(number.ToString(NumberFormat));
		}

		public void Write(long number)
		{
			PutValue(number.ToString(NumberFormat));
		}

		public void Write(ulong number)
		{
			PutValue(number.ToString(NumberFormat));
		}

		public void Write(string str)
		{
			PutValue(str == null ? "null" : Quote(str));
		}

		public void WriteArrayStart()
		{
			PutValue("[");
			contexts.Push(new Context());
			indent++;
		}

		public void WriteArrayEnd()
		{
			End(false, ']');
		}

		public void WriteObjectStart()
		{
			PutValue("{");
			contexts.Push(new Context { InObject = true });
			indent++;
		}

		public void WriteObjectEnd()
		{
			End(true, '}');
		}

		public void WritePropertyName(string propertyName)
		{
			if (contexts.Count == 0 || !contexts.Peek().InObject || contexts.Peek().AfterName)
			{
				throw new JsonException("Can't add a property here");
			}
			var context = contexts.Peek();
			Separate(context);
			writer.Write(Quote(propertyName));
			writer.Write(PrettyPrint ? ": " : ":");
			context.AfterName = true;
		}

		private void End(bool inObject, char close)
		{
			if (contexts.Count == 0 || contexts.Peek().InObject != inObject)
			{
				throw new JsonException("Can't close " + (inObject ? "an object" : "an array") + " here");
			}
			var context = contexts.Pop();
			indent--;
			if (PrettyPrint && context.Count > 0)
			{
				NewLine();
			}
			writer.Write(close);
		}

		private void PutValue(string text)
		{
			if (contexts.Count > 0)
			{
				var context = contexts.Peek();
				if (context.InObject)
				{
					if (!context.AfterName)
					{
						throw new JsonException("Expected a property name in the object");
					}
					context.AfterName = false;
				}
				else
				{
					Separate(context);
				}
			}
			writer.Write(text);
		}

		private void Separate(Context context)
		{
			if (context.Count > 0)
			{
				writer.Write(',');
			}
			context.Count++;
			if (PrettyPrint)
			{
				NewLine();
			}
		}

		private void NewLine()
		{
			writer.Write('\n');
			writer.Write(new string(' ', indent * IndentValue));
		}

		private static string Quote(string str)
		{
			var sb = new StringBuilder(str.Length + 2);
			sb.Append('"');
			foreach (var c in str)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\f': sb.Append("\\f"); break;
					case '\b': sb.Append("\\b"); break;
					default:
						if (c < 32 || c > 126)
						{
							sb.Append("\\u").Append(((int)c).ToString("X4", NumberFormat));
						}
						else
						{
							sb.Append(c);
						}
						break;
				}
			}
			sb.Append('"');
			return sb.ToString();
		}
	}
}
