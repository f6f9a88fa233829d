using System.Text.RegularExpressions;
using System.Xml;
using TELTATRO.CssKit;
using TELTATRO.XmlFormatKit;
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
            string text = sNumberToken.Replace(format, m => XmlDocumentFormatter.FormatCounter(number, m.Groups[1].Value[0]));
            XmlNode prefix = XmlDocumentWrapper.CreateElement(element.OwnerDocument, "TorbeTra:footnoteNumber");
            prefix.SetAttribute("class", "FootnoteNumber");
            prefix.InnerText = inNote ? text + " " : text;
            return prefix;
        }
    }
}
