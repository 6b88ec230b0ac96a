/*
 * Re-indents JSON text in one pass. Outside strings it drops whitespace, breaks the line after
 * opening brackets and commas and before closing brackets, and writes ': ' after colons. String
 * contents are copied unchanged. Depth is tracked only by counting brackets, so the input is not
 * validated, and a null json throws on Length.
 */
using System;
using System.Text;

namespace Obrotro.Networking.WebSocket.Core
{
    /// <summary>Indents compact JSON text.</summary>
    public static class JsonTextFormatter
    {
        public static string Format(string json, int indentSize)
        {
            var sb = new StringBuilder();
            int depth = 0;
            bool inString = false;
            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                if (inString)
                {
                    sb.Append(c);
                    // A backslash copies the next character as well, so an escaped quote does not
                    // end the string.
                    if (c == '\\' && i + 1 < json.Length) sb.Append(json[++i]);
                    else if (c == '"') inString = false;
                    continue;
                }
                switch (c)
                {
                    case '"':
                        inString = true;
                        sb.Append(c);
                        break;
                    case '{':
                    case '[':
                        sb.Append(c);
                        // Only a bracket closed by the very next character stays as {} or []; '{
                        // }' with a space inside is broken over lines.
                        if (i + 1 < json.Length && (json[i + 1] == '}' || json[i + 1] == ']')) { sb.Append(json[++i]); break; }
                        NewLine(sb, ++depth, indentSize);
                        break;
                    case '}':
                    case ']':
                        NewLine(sb, --depth, indentSize);
                        sb.Append(c);
                        break;
                    case ',':
                        sb.Append(c);
                        NewLine(sb, depth, indentSize);
                        break;
                    case ':':
                        sb.Append(": ");
                        break;
                    default:
                        if (!Char.IsWhiteSpace(c)) sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        private static void NewLine(StringBuilder sb, int depth, int indentSize)
        {
            // Math.Max keeps unbalanced closing brackets from producing a negative indent.
            sb.Append(Environment.NewLine).Append(' ', Math.Max(depth, 0) * indentSize);
        }
    }
}
