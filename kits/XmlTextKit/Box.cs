using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using TELTATRO.CssKit;
using TELTATRO.XmlKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// The box of an element.
    /// </summary>
    public class Box : BaseBox
    {
        static readonly Regex sNumberToken = new Regex(@"\{([nrRaA])\}");

        internal Box(BoxLayout layout, XmlNode element, CssComputedStyle style, CssDisplayType displayType)
            : base(layout, element, style, displayType)
        {
        }

        /// <summary>On the root box, the box of the body element (null when there is none).</summary>
        public IBox BodyBox { get; internal set; }

        /// <summary>
        /// A new TorbeTra:footnoteNumber element (class FootnoteNumber, not in the document) holding
        /// the note number written by the element's mc-footnote-format ({n}, {r}, {R}, {a}, {A};
        /// "{n}" by default). In the note body (inNote) a space follows the number.
        /// </summary>
        public XmlNode GenerateFootnotePrefixXmlFor(XmlNode element, int number, bool inNote)
        {
            string format = Layout.Stylesheet.GetStyle(element).LookupFullyInheritedString("mc-footnote-format", "{n}");
            string text = sNumberToken.Replace(format, m => FormatNumber(number, m.Groups[1].Value[0]));
            XmlNode prefix = XmlDocumentWrapper.CreateElement(element.OwnerDocument, "TorbeTra:footnoteNumber");
            prefix.SetAttribute("class", "FootnoteNumber");
            prefix.InnerText = inNote ? text + " " : text;
            return prefix;
        }

        /// <summary>The number as arabic (n), roman (r, R) or alphabetic (a, A: a..z, aa..) text.</summary>
        static string FormatNumber(int number, char style)
        {
            StringBuilder sb = new StringBuilder();
            if (style == 'r' || style == 'R')
            {
                int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
                string[] digits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
                for (int i = 0; i < values.Length; i++)
                {
                    for (; number >= values[i]; number -= values[i])
                        sb.Append(digits[i]);
                }
                return style == 'r' ? sb.ToString().ToLowerInvariant() : sb.ToString();
            }
            if (style == 'a' || style == 'A')
            {
                for (; number > 0; number = (number - 1) / 26)
                    sb.Insert(0, (char)((style == 'a' ? 'a' : 'A') + (number - 1) % 26));
                return sb.ToString();
            }
            return number.ToString();
        }
    }
}
