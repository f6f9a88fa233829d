using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// Conversions of CSS value text (keywords, colours, strings).
    /// </summary>
    public static class CssHelpers
    {
        static readonly Regex sRgb = new Regex(@"^rgba?\(\s*([\d.]+%?)\s*,\s*([\d.]+%?)\s*,\s*([\d.]+%?)\s*(?:,\s*[\d.]+\s*)?\)$", RegexOptions.IgnoreCase);

        /// <summary>True for bold, bolder and 600 to 900.</summary>
        public static bool IsBoldFontWeight(CssFontWeight weight)
        {
            return weight == CssFontWeight.Bold || weight == CssFontWeight.Bolder || weight >= CssFontWeight.W600;
        }

        /// <summary>
        /// Maps a keyword onto an enum value by name, ignoring case, hyphens and an "mc-" prefix
        /// ("list-item" -> ListItem, "mc-footnote-link" -> FootnoteLink); otherwise the default.
        /// </summary>
        public static T ToEnum<T>(string value, T defaultValue) where T : struct
        {
            T result;
            return TryEnum(value, out result) ? result : defaultValue;
        }

        internal static bool TryEnum<T>(string value, out T result) where T : struct
        {
            result = default(T);
            string name = value == null ? "" : value.Trim().Replace("-", "");
            if (name.Length == 0 || !Regex.IsMatch(name, "^[A-Za-z][A-Za-z0-9]*$"))
                return false;
            return Enum.TryParse(name, true, out result)
                || (name.StartsWith("mc", StringComparison.OrdinalIgnoreCase) && Enum.TryParse(name.Substring(2), true, out result));
        }

        /// <summary>
        /// Parses a named colour, #rgb, #rrggbb or rgb(r, g, b); Color.Empty when the text is none of these.
        /// </summary>
        public static Color ParseColor(string value)
        {
            if (value == null)
                return Color.Empty;
            value = value.Trim();
            int argb;
            if (value.StartsWith("#") && int.TryParse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
            {
                if (value.Length == 4)
                    return Color.FromArgb((argb >> 8) * 17, ((argb >> 4) & 15) * 17, (argb & 15) * 17);
                if (value.Length == 7)
                    return Color.FromArgb(argb >> 16, (argb >> 8) & 255, argb & 255);
                return Color.Empty;
            }
            Match m = sRgb.Match(value);
            if (m.Success)
                return Color.FromArgb(RgbPart(m.Groups[1].Value), RgbPart(m.Groups[2].Value), RgbPart(m.Groups[3].Value));
            Color named = Color.FromName(value);
            return named.IsKnownColor ? named : Color.Empty;
        }

        /// <summary>The text of a quoted CSS string without its quotes; other text as it is.</summary>
        public static string Unquote(string value)
        {
            if (value != null && value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0]
                && value.IndexOf(value[0], 1) == value.Length - 1)
                return value.Substring(1, value.Length - 2);
            return value;
        }

        /// <summary>Splits a value at white space that is outside quotes and parentheses.</summary>
        internal static List<string> SplitValue(string value)
        {
            List<string> parts = new List<string>();
            int start = 0;
            int depth = 0;
            char quote = '\0';
            for (int i = 0; i <= value.Length; i++)
            {
                char c = i < value.Length ? value[i] : ' ';
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '"' || c == '\'')
                    quote = c;
                else if (c == '(')
                    depth++;
                else if (c == ')')
                    depth--;
                else if (char.IsWhiteSpace(c) && depth <= 0)
                {
                    if (i > start)
                        parts.Add(value.Substring(start, i - start));
                    start = i + 1;
                }
            }
            return parts;
        }

        /// <summary>
        /// Index of the first of the stop characters at or after start that is outside quotes,
        /// parentheses and nested braces; -1 when there is none.
        /// </summary>
        internal static int IndexOfTopLevel(string text, int start, string stops)
        {
            int depth = 0;
            char quote = '\0';
            for (int i = start; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0')
                {
                    if (c == '\\')
                        i++;
                    else if (c == quote)
                        quote = '\0';
                }
                else if (c == '"' || c == '\'')
                    quote = c;
                else if (depth == 0 && stops.IndexOf(c) >= 0)
                    return i;
                else if (c == '(' || c == '{')
                    depth++;
                else if (c == ')' || c == '}')
                    depth--;
            }
            return -1;
        }

        static int RgbPart(string text)
        {
            double number = double.Parse(text.TrimEnd('%'), CultureInfo.InvariantCulture);
            if (text.EndsWith("%"))
                number = number * 255 / 100;
            return (int)Math.Max(0, Math.Min(255, Math.Round(number)));
        }
    }
}
