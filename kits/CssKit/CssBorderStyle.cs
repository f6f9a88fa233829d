/*
 * The border-style keywords as enum members; None comes first, so it is the enum's default value.
 */
namespace TELTATRO.CssKit
{
    /// <summary>border-style.</summary>
    public enum CssBorderStyle
    {
        None,
        Hidden,
        Dotted,
        Dashed,
        Solid,
        Double,
        Groove,
        Ridge,
        Inset,
        Outset
    }
}
