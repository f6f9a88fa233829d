using System.Xml;
using TELTATRO.CssKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// Stands in the flow where an absolutely positioned element is; the element's own box
    /// (APBox, out of the flow) has the anchor's parent as its ParentBox.
    /// </summary>
    public class AbsolutePositionAnchorBox : InvisibleBox
    {
        internal AbsolutePositionAnchorBox(BoxLayout layout, XmlNode element, CssComputedStyle style)
            : base(layout, element, style, CssDisplayType.InvisibleBox)
        {
        }

        public IBox APBox { get; internal set; }
    }
}
