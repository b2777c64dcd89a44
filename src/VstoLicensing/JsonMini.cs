/*
 * Reads and writes just enough JSON for the service clients by plain text search rather than
 * parsing. Lookups find the first occurrence of the quoted key and read the value after the next
 * colon; nesting and escaped characters inside values are not interpreted.
 */
using System;

namespace CaptionRefAssist.VstoLicensing
{
    /// <summary>
    /// Minimal single-key JSON reader/writer for the service clients.
    /// </summary>
    public static class JsonMini
    {
        /// <summary>Return the string value of <paramref name="key"/> from compact service JSON, or null.</summary>
        public static string ExtractString(string json, string key)
        {
            if (json == null || key == null) return null;
            string needle = "\"" + key + "\"";
            // The first match anywhere in the text is used, so the key should be unique in the
            // reply.
            int index = json.IndexOf(needle, StringComparison.Ordinal);
            if (index < 0) return null;
            int colon = json.IndexOf(':', index + needle.Length);
            if (colon < 0) return null;
            int open = json.IndexOf('"', colon + 1);
            if (open < 0) return null;
            int close = json.IndexOf('"', open + 1);
            if (close < 0) return null;
            // Example: {"a":"x","firstRun":"2-part"} with key firstRun returns the characters
            // between the two quotes after the colon.
            return json.Substring(open + 1, close - open - 1);
        }

        /// <summary>True when JSON has "key": true (whitespace-tolerant).</summary>
        public static bool HasTrue(string json, string key)
        {
            if (json == null || key == null) return false;
            string needle = "\"" + key + "\"";
            int index = json.IndexOf(needle, StringComparison.Ordinal);
            if (index < 0) return false;
            int colon = json.IndexOf(':', index + needle.Length);
            if (colon < 0) return false;
            int start = colon + 1;
            while (start < json.Length && char.IsWhiteSpace(json[start])) start++;
            // The comparison ignores case, so True and TRUE also match.
            if (start + 4 > json.Length || string.Compare(json, start, "true", 0, 4, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }
            int end = start + 4;
            // "true" must end at the end of the text, whitespace, a comma or a closing brace, so a
            // value such as trueish does not count.
            return end == json.Length || char.IsWhiteSpace(json[end]) || json[end] == ',' || json[end] == '}';
        }

        /// <summary>JSON-quote a string value (escape backslash and double-quote).</summary>
        public static string Quote(string value)
        {
            if (value == null) return "null";
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again.
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
