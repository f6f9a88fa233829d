using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using TELTATRO.CssKit;
using TELTATRO.XmlKit;

namespace TELTATRO.XmlFormatKit
{
    /// <summary>
    /// Expands the mc-auto-number-format of the elements of a document.
    /// </summary>
    /// <remarks>
    /// The format keeps to the syntax the printed output passes on to FrameMaker: an optional series
    /// name before ':' ("H:{n}.{n+}"); the k-th counter command of a format addresses the k-th counter
    /// of its series. A counter command is a kind (n decimal, a/A letters, r/R roman, ' ' hidden)
    /// optionally followed by '+' (increment) or '=N' (set). Other commands give no text.
    /// </remarks>
    public class XmlDocumentFormatter
    {
        private static readonly Regex sCounter = new Regex(@"^\{([naArR ])(\+|=(\d+))?\}$");
        private static readonly string[] sRomanDigits = { "m", "cm", "d", "cd", "c", "xc", "l", "xl", "x", "ix", "v", "iv", "i" };
        private static readonly int[] sRomanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };

        /// <summary>
        /// When true the formatted number goes into the element's TorbeTra:autonum attribute;
        /// otherwise it is inserted as the element's first text.
        /// </summary>
        public bool SetAttributes { get; set; }

        /// <summary>
        /// Numbers the elements of the document, in document order, that have an
        /// mc-auto-number-format. Counters start at zero for each document.
        /// </summary>
        public void FormatAutoNumbers(XmlDocument document, object unused, CssComputedStylesheet stylesheet)
        {
            Dictionary<string, List<int>> series = new Dictionary<string, List<int>>();
            foreach (XmlElement element in document.SelectNodes("//*"))
            {
                string format = stylesheet.GetStyle(element).AutoNumberFormat;
                if (format == null || format == "none")
                    continue;

                string number = Format(format, series);
                if (SetAttributes)
                {
                    XmlAttribute attr = document.CreateAttribute("TorbeTra:autonum", TorbeTraConst.NamespaceUri);
                    attr.Value = number;
                    element.Attributes.SetNamedItem(attr);
                }
                else
                {
                    element.PrependChild(document.CreateTextNode(number));
                }
            }
        }

        private static string Format(string format, Dictionary<string, List<int>> series)
        {
            StringBuilder sb = new StringBuilder();
            string seriesName = "";
            int position = 0;
            using (TokenCollection tc = TokenCollection.Create(format))
            {
                tc.Parse();
                foreach (Token tok in tc.Tokens)
                {
                    if (tok.TokenType == TokenType.Text)
                    {
                        sb.Append(tok.Text);
                    }
                    else if (tok.TokenType == TokenType.CommandSeparator)
                    {
                        // The text so far is the series name, which is not shown.
                        seriesName = sb.ToString();
                        sb.Clear();
                    }
                    else if (tok.TokenType == TokenType.Command)
                    {
                        Match m = sCounter.Match(tok.Text);
                        if (!m.Success)
                            continue;

                        List<int> counters;
                        if (!series.TryGetValue(seriesName, out counters))
                            series[seriesName] = counters = new List<int>();
                        while (counters.Count <= position)
                            counters.Add(0);

                        if (m.Groups[2].Value == "+")
                            counters[position]++;
                        else if (m.Groups[3].Success)
                            counters[position] = int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
                        sb.Append(FormatCounter(counters[position], m.Groups[1].Value[0]));
                        position++;
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>The value as arabic (n), alphabetic (a, A: a..z, aa..) or roman (r, R) text.</summary>
        internal static string FormatCounter(int value, char kind)
        {
            if (kind == 'n')
                return value.ToString(CultureInfo.InvariantCulture);

            StringBuilder sb = new StringBuilder();
            if (kind == 'a' || kind == 'A')
            {
                // 1 = a, 26 = z, 27 = aa.
                for (int v = value; v > 0; v = (v - 1) / 26)
                    sb.Insert(0, (char)('a' + (v - 1) % 26));
            }
            else if (kind == 'r' || kind == 'R')
            {
                int v = value;
                for (int i = 0; i < sRomanValues.Length; i++)
                {
                    for (; v >= sRomanValues[i]; v -= sRomanValues[i])
                        sb.Append(sRomanDigits[i]);
                }
            }
            return char.IsUpper(kind) ? sb.ToString().ToUpperInvariant() : sb.ToString();
        }
    }
}
