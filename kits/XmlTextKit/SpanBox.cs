using System.Xml;
using TELTATRO.CssKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// An inline box (spans, links, cross-references, variables, images, markers).
    /// </summary>
    public class SpanBox : Box
    {
        internal SpanBox(BoxLayout layout, XmlNode element, CssComputedStyle style, CssDisplayType displayType)
            : base(layout, element, style, displayType)
        {
        }
    }
}
