using System.Text;

namespace TELTATRO.CoreKit
{
    /// <summary>String helpers.</summary>
    public static class StringHelpers
    {
        /// <summary>Upper-cases the first character ("left" gives "Left").</summary>
        public static string Capitalize(string s)
        {
            return string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s.Substring(1);
        }

        /// <summary>Upper-cases the first letter of every word (CSS text-transform: capitalize).</summary>
        public static string CapitalizeAllWords(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            StringBuilder sb = new StringBuilder(s.Length);
            bool wordStart = true;
            foreach (char c in s)
            {
                sb.Append(wordStart ? char.ToUpper(c) : c);
                wordStart = char.IsWhiteSpace(c);
            }
            return sb.ToString();
        }

        /// <summary>Removes every white-space character.</summary>
        public static string RemoveWhiteSpace(string s)
        {
            if (s == null)
            {
                return s;
            }
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (!char.IsWhiteSpace(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>The string cut to at most length characters.</summary>
        public static string TruncateToLength(this string s, int length)
        {
            return s == null || s.Length <= length ? s : s.Substring(0, length);
        }
    }
}
