namespace TELTATRO.CssKit
{
    /// <summary>
    /// A computed style with the values that depend on its ancestors resolved.
    /// </summary>
    public interface IInheritedStyle
    {
        CssComputedStyle Style { get; }

        CssTextAlign TextAlign { get; }

        /// <summary>The font size in points, resolved against the ancestors (12pt at the root).</summary>
        float FontSizePoints { get; }

        /// <summary>The width of the containing box in pixels, which percentages refer to.</summary>
        float WidthPixels { get; }
    }
}
