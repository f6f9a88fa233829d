namespace TELTATRO.CssKit
{
    /// <summary>
    /// Unit of a <see cref="Value"/>. Point, Pt, pt and PointAbsolute are one unit under four names.
    /// </summary>
    public enum Unit
    {
        /// <summary>A plain number without unit.</summary>
        none,
        Point,
        Pt = Point,
        pt = Point,
        PointAbsolute = Point,
        Pixels,
        Inches,
        Mm,
        Cm,
        Pc,
        Em,
        Ex,
        percentage
    }
}
