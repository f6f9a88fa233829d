/*
 * Names the vertical-align keywords; Baseline is listed first, so the enum's default value is
 * Baseline.
 */
namespace TELTATRO.CssKit
{
    /// <summary>vertical-align keyword; Baseline when unset.</summary>
    public enum CssVerticalAlignKeyword
    {
        Baseline,
        Sub,
        Super,
        Top,
        TextTop,
        Middle,
        Bottom,
        TextBottom
    }
}
