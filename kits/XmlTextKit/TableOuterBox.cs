using System.Xml;
using TELTATRO.CssKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// The wrapper box of a table element: its caption box (if any) and the table box.
    /// </summary>
    public class TableOuterBox : Box
    {
        internal TableOuterBox(BoxLayout layout, XmlNode element, CssComputedStyle style)
            : base(layout, element, style, CssDisplayType.Table)
        {
        }

        public TableBox InnerTable { get; internal set; }

        /// <summary>The box of the first caption, or null.</summary>
        public IBox CaptionBox { get; internal set; }
    }
}
