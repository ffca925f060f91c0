/*
 * Converts between JSON text and trees of dictionaries, lists and plain values. Serialize walks
 * the value recursively through WriteValue, which picks a form by runtime type and sends every
 * string, key and text-like value through WriteString for escaping. Deserialize drives a Parser
 * that holds the text and a single read cursor. ParseValue dispatches on the next character to the
 * object, array, string or bare-word readers, each of which advances that shared cursor. Every
 * syntax problem surfaces as a FormatException, which Deserialize turns into a null result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJsonEL
{
    /// <summary>
    /// JSON text to and from plain object trees. Deserialize gives Dictionary&lt;string, object&gt;
    /// for objects, List&lt;object&gt; for arrays, long for integers, double for other numbers,
    /// string, bool and null; it returns null when the text is not JSON. Serialize writes any
    /// IDictionary as an object and any other IEnumerable as an array; DateTime (round-trip "o"
    /// form), enums (by name), chars and other objects are written as strings.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }

            Parser parser = new Parser(json);
            try
            {
                object result = parser.ParseValue();
                parser.SkipWhitespace();
                // Anything but whitespace after the first complete value rejects the whole text:
                // "1 2" parses 1, stops at '2' and returns null.
                return parser.AtEnd ? result : null;
            }
            catch (FormatException)
            {
                // Only FormatException is caught, and every error the parser raises, including
                // running off the end of the text, is of that type.
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            StringBuilder builder = new StringBuilder();
            WriteValue(builder, obj);
            return builder.ToString();
        }

        private static void WriteValue(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string)
            {
                WriteString(builder, (string)value);
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                // Dictionaries must be tested before IEnumerable because they are enumerable too,
                // and strings are handled above for the same reason; moving either test below the
                // IEnumerable branch would write them as arrays.
                builder.Append('{');
                bool firstPair = true;
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    if (!firstPair)
                    {
                        builder.Append(',');
                    }
                    firstPair = false;
                    // Keys of any type are written through ToString, so an int key 3 becomes "3"
                    // and reads back as a string key.
                    WriteString(builder, entry.Key.ToString());
                    builder.Append(':');
                    WriteValue(builder, entry.Value);
                }
                builder.Append('}');
            }
            else if (value is IEnumerable)
            {
                builder.Append('[');
                bool firstItem = true;
                foreach (object item in (IEnumerable)value)
                {
                    if (!firstItem)
                    {
                        builder.Append(',');
                    }
                    firstItem = false;
                    WriteValue(builder, item);
                }
                builder.Append(']');
            }
            else if (value is DateTime)
            {
                WriteString(builder, ((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
            }
            else if (value is Enum || value is char)
            {
                WriteString(builder, value.ToString());
            }
            else if (value is float)
            {
                builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is double)
            {
                // Round-trip "R" text parses back to the same value; NaN and the infinities come
                // out as the bare words NaN, Infinity and -Infinity, which ParseWord accepts.
                builder.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong || value is decimal)
            {
                // Decimal takes this path too, so 1.5m is written 1.5 and reads back as a double.
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                // Any other object is written as its ToString text, so it reads back as a string,
                // not as its original type.
                WriteString(builder, value.ToString());
            }
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }

        /// <summary>
        /// Recursive-descent reader over one string; m_index is its only state, points at the next
        /// unread character and only moves forward.
        /// </summary>
        private sealed class Parser
        {
            /// <summary>
            /// Characters that end a bare word; the word reader stops before them without consuming
            /// them.
            /// </summary>
            private const string WordBreaks = " \t\r\n,:[]{}\"";

            private readonly string m_json;
            private int m_index;

            public Parser(string json)
            {
                m_json = json;
            }

            public bool AtEnd
            {
                get { return m_index == m_json.Length; }
            }

            public void SkipWhitespace()
            {
                while (!AtEnd && char.IsWhiteSpace(m_json[m_index]))
                {
                    m_index++;
                }
            }

            private char Next()
            {
                if (AtEnd)
                {
                    throw new FormatException("Unexpected end of JSON");
                }
                return m_json[m_index++];
            }

            private void Expect(char expected)
            {
                SkipWhitespace();
                // Consumes one character even on a mismatch; the exception abandons the parse, so
                // the cursor is not restored.
                if (Next() != expected)
                {
                    throw new FormatException("Expected " + expected);
                }
            }

            private bool TrySkip(char c)
            {
                SkipWhitespace();
                // On a mismatch the cursor stays on the character, so the caller can test for
                // something else.
                if (!AtEnd && m_json[m_index] == c)
                {
                    m_index++;
                    return true;
                }
                return false;
            }

            public object ParseValue()
            {
                SkipWhitespace();
                if (AtEnd)
                {
                    throw new FormatException("Unexpected end of JSON");
                }

                switch (m_json[m_index])
                {
                    case '{':
                        m_index++;
                        Dictionary<string, object> dictionary = new Dictionary<string, object>();
                        // An empty object is accepted at once; otherwise each pass reads key,
                        // colon and value, and a repeated key keeps its last value: {"a":1,"a":2}
                        // gives a=2.
                        if (TrySkip('}'))
                        {
                            return dictionary;
                        }
                        do
                        {
                            SkipWhitespace();
                            // ParseString demands an opening quote, so a trailing comma as in
                            // {"a":1,} fails here on the '}'.
                            string key = ParseString();
                            Expect(':');
                            dictionary[key] = ParseValue();
                        }
                        while (TrySkip(','));
                        Expect('}');
                        return dictionary;
                    case '[':
                        m_index++;
                        List<object> list = new List<object>();
                        if (TrySkip(']'))
                        {
                            return list;
                        }
                        do
                        {
                            // A trailing comma as in [1,] leaves ParseValue facing ']', which
                            // becomes an empty word and fails in ParseWord.
                            list.Add(ParseValue());
                        }
                        while (TrySkip(','));
                        Expect(']');
                        return list;
                    case '"':
                        return ParseString();
                    default:
                        return ParseWord();
                }
            }

            private string ParseString()
            {
                if (Next() != '"')
                {
                    throw new FormatException("Expected a string");
                }

                StringBuilder builder = new StringBuilder();
                while (true)
                {
                    // Next throws at the end of the text, so an unterminated string fails instead
                    // of returning a partial one.
                    char c = Next();
                    if (c == '"')
                    {
                        return builder.ToString();
                    }
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }

                    char escaped = Next();
                    switch (escaped)
                    {
                        case 'b': builder.Append('\b'); break;
                        case 'f': builder.Append('\f'); break;
                        case 'n': builder.Append('\n'); break;
                        case 'r': builder.Append('\r'); break;
                        case 't': builder.Append('\t'); break;
                        case 'u':
                            // Exactly four characters are taken: "00e9" parses as hex 233 and
                            // appends é.
                            string hex = new string(new[] { Next(), Next(), Next(), Next() });
                            int code;
                            if (!int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                            {
                                throw new FormatException("Bad \\u escape");
                            }
                            builder.Append((char)code);
                            break;
                        // Any other escaped character stands for itself, which covers \", \\ and
                        // \/.
                        default: builder.Append(escaped); break;
                    }
                }
            }

            /// <summary>
            /// true, false, null or a number; NaN and Infinity read back as written by Serialize.
            /// </summary>
            private object ParseWord()
            {
                int start = m_index;
                // The word runs to the next break character or the end of the text; an empty word,
                // as at a stray ']', falls through to the error below.
                while (!AtEnd && WordBreaks.IndexOf(m_json[m_index]) < 0)
                {
                    m_index++;
                }
                string word = m_json.Substring(start, m_index - start);

                switch (word)
                {
                    case "true": return true;
                    case "false": return false;
                    case "null": return null;
                }

                long integer;
                // Integers are tried first, so 42 becomes long 42 and -5 long -5; 4.2, 1e3 and
                // integers beyond the long range, such as 9223372036854775808, fall through to
                // double.
                if (long.TryParse(word, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer))
                {
                    return integer;
                }
                double real;
                if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                {
                    return real;
                }
                throw new FormatException("Unexpected JSON token: " + word);
            }
        }
    }
}
