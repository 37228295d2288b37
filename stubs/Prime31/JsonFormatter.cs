// Stand-in for Prime31's JsonFormatter (Prime31 plugins are not here): prettyPrint really indents JSON text.
using System.Text;

namespace Prime31
{
	public static class JsonFormatter
	{
		public static string prettyPrint(string input)
		{
			if (input == null)
			{
				return null;
			}

			var output = new StringBuilder(input.Length * 2);
			int depth = 0;
			bool inString = false;
			bool escaped = false;

			for (int i = 0; i < input.Length; i++)
			{
				char c = input[i];
				if (inString)
				{
					output.Append(c);
					if (escaped)
					{
						escaped = false;
					}
					else if (c == '\\')
					{
						escaped = true;
					}
					else if (c == '"')
					{
						inString = false;
					}
					continue;
				}

				switch (c)
				{
				case '"':
					inString = true;
					output.Append(c);
					break;
				case '{':
				case '[':
					output.Append(c);
					int next = SkipWhitespace(input, i + 1);
					if (next < input.Length && (input[next] == '}' || input[next] == ']'))
					{
						output.Append(input[next]);
						i = next;
					}
					else
					{
						depth++;
						NewLine(output, depth);
					}
					break;
				case '}':
				case ']':
					depth--;
					NewLine(output, depth);
					output.Append(c);
					break;
				case ',':
					output.Append(c);
					NewLine(output, depth);
					break;
				case ':':
					output.Append(": ");
					break;
				case ' ':
				case '\t':
				case '\r':
				case '\n':
					break;
				default:
					output.Append(c);
					break;
				}
			}
			return output.ToString();
		}

		static int SkipWhitespace(string input, int index)
		{
			while (index < input.Length && char.IsWhiteSpace(input[index]))
			{
				index++;
			}
			return index;
		}

		static void NewLine(StringBuilder output, int depth)
		{
			output.Append('\n');
			output.Append('\t', depth < 0 ? 0 : depth);
		}
	}
}
