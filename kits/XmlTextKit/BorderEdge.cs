using System.Drawing;
using TELTATRO.CssKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// One border edge of a box (border-{side}-color, -style and -width).
    /// </summary>
    public class BorderEdge
    {
        internal BorderEdge(BoxStyle style, string side)
        {
            string prefix = "border-" + side + "-";
            Color = CssHelpers.ParseColor(style.Style.LookupString(prefix + "color"));
            Style = CssHelpers.ToEnum(style.Style.LookupString(prefix + "style"), CssBorderStyle.None);
            string width = style.Style.LookupString(prefix + "width") ?? "medium";
            if (width == "thin")
                Width = 1;
            else if (width == "medium")
                Width = 3;
            else if (width == "thick")
                Width = 5;
            else
                Width = style.GetPixels(prefix + "width");
        }

        /// <summary>Color.Empty when unset.</summary>
        public Color Color { get; }

        public CssBorderStyle Style { get; }

        /// <summary>Width in pixels (thin 1, medium 3, thick 5).</summary>
        public float Width { get; }

        /// <summary>True when the edge has a style other than none or hidden and a width.</summary>
        public bool Visible
        {
            get { return Style != CssBorderStyle.None && Style != CssBorderStyle.Hidden && Width > 0; }
        }
    }
}
