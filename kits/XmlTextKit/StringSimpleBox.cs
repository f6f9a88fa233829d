using System.Xml;
using TELTATRO.CssKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// The box of a text node; its SourceNode holds the text with its white space collapsed (kept
    /// as it is under white-space pre, pre-wrap and pre-line). The style is the parent element's.
    /// </summary>
    public class StringSimpleBox : BaseBox
    {
        internal StringSimpleBox(BoxLayout layout, XmlNode text, CssComputedStyle style)
            : base(layout, text, style, CssDisplayType.Inline)
        {
        }
    }
}
