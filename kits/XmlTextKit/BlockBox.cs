using System.Xml;
using TELTATRO.CssKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// A block-level box (paragraphs, headings, lists, list items, proxies, the root); it starts
    /// a paragraph of its own.
    /// </summary>
    public class BlockBox : Box
    {
        internal BlockBox(BoxLayout layout, XmlNode element, CssComputedStyle style, CssDisplayType displayType)
            : base(layout, element, style, displayType)
        {
        }
    }
}
