/*
 * Pretty-prints JSON for logging in one pass over the text. A level counter sets the indentation,
 * and an in-string flag with its opening quote keeps string contents as they are. Braces and
 * brackets open and close levels, commas break lines, and colons gain a trailing space.
 */
using System.Text;

/// <summary>
/// Formats JSON text for the log.
/// </summary>
public static class JsonHelper
{
    /// <summary>
    /// Indents JSON by four spaces per level, one member per line. Text inside strings is kept as
    /// it is, escaped quotes included. Whitespace outside strings is dropped and rebuilt.
    /// </summary>
    public static string FormatJson(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return json;
        }

        StringBuilder sb = new StringBuilder(json.Length * 2);
        int level = 0;
        bool inString = false;
        // Remembers whether " or ' opened the current string, so the other kind inside it does not
        // end it.
        char quote = '"';
        for (int i = 0; i < json.Length; i++)
        {
            char c = json[i];
            if (inString)
            {
                sb.Append(c);
                // A backslash copies the next character too, so an escaped quote such as \" does
                // not close the string.
                if (c == '\\' && i + 1 < json.Length)
                {
                    sb.Append(json[++i]);
                }
                else if (c == quote)
                {
                    inString = false;
                }
                continue;
            }

            // Example: {"a":1} becomes "{", a new line, four spaces and "a": 1, then a new line
            // and "}".
            switch (c)
            {
                case '"':
                case '\'':
                    inString = true;
                    quote = c;
                    sb.Append(c);
                    break;
                case '{':
                case '[':
                    sb.Append(c);
                    // An empty object or array stays on one line.
                    int next = i + 1;
                    while (next < json.Length && char.IsWhiteSpace(json[next]))
                    {
                        next++;
                    }
                    // "{ }" becomes "{}": i jumps past the closer, so level is neither raised nor
                    // lowered.
                    if (next < json.Length && (json[next] == '}' || json[next] == ']'))
                    {
                        sb.Append(json[next]);
                        i = next;
                    }
                    else
                    {
                        newLine(sb, ++level);
                    }
                    break;
                case '}':
                case ']':
                    // Lowering level first puts the closer at its opener's indentation.
                    newLine(sb, --level);
                    sb.Append(c);
                    break;
                case ',':
                    sb.Append(c);
                    newLine(sb, level);
                    break;
                case ':':
                    sb.Append(": ");
                    break;
                default:
                    if (!char.IsWhiteSpace(c))
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        return sb.ToString();
    }

    private static void newLine(StringBuilder sb, int level)
    {
        sb.Append('\n');
        // Extra closers can make level negative; the indent then stays at zero.
        sb.Append(' ', 4 * (level < 0 ? 0 : level));
    }
}
