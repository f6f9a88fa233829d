/*
 * Wraps a computed style and exposes the inherited values it needs: text alignment, font size in
 * points, and the containing width that percentages resolve against.
 */
namespace TELTATRO.CssKit
{
    /// <summary>
    /// The inherited view of a computed style.
    /// </summary>
    public class CssInheritedStyle : IInheritedStyle
    {
        public CssInheritedStyle(CssComputedStyle style)
        {
            Style = style;
        }

        public CssComputedStyle Style { get; }

        public CssTextAlign TextAlign
        {
            // Text-align is read from the style's lookup and falls back to Start.
            get { return CssHelpers.ToEnum(Style.LookupString("text-align"), CssTextAlign.Start); }
        }

        public float FontSizePoints
        {
            get { return Style.FontSizePoints; }
        }

        public float WidthPixels
        {
            // A style without a parent uses 624 pixels (6.5in at 96 dpi) as its containing width.
            get { return Style.Parent != null ? Style.Parent.BoxWidthPixels : Value.DefaultWidthPixels; }
        }
    }
}
