using System.Xml;
using TELTATRO.CssKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// A box that is not shown in the flow: content with display none (UsedDisplayType
    /// InvisibleBox) or a popup or drop-down body (UsedDisplayType Topic). It has no child boxes.
    /// </summary>
    public class InvisibleBox : Box
    {
        internal InvisibleBox(BoxLayout layout, XmlNode element, CssComputedStyle style, CssDisplayType displayType)
            : base(layout, element, style, displayType)
        {
        }

        public override bool IsVisible
        {
            get { return false; }
        }
    }
}
