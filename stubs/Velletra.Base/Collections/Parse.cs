// Part of the stand-in for the absent Velletra.Base library.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Velletra.Base.Collections
{
    /// <summary>
    /// Lenient parsing of text pieces.
    /// </summary>
    public static class Parse
    {
        /// <summary>
        /// Splits at commas outside double quotes and trims white space from each part; quotes are
        /// kept. <c>"a, b", true</c> gives <c>"a, b"</c> and <c>true</c>.
        /// </summary>
        public static string[] SplitCommaSeparated(string text)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                if (c == ',' && !quoted)
                {
                    parts.Add(current.ToString().Trim());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            parts.Add(current.ToString().Trim());
            return parts.ToArray();
        }

        /// <summary>The number in invariant-culture notation, or null if the text is not one.</summary>
        public static float? ParseSingle(string text)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : null;
        }
    }
}
