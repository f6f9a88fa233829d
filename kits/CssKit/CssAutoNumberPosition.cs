/*
 * Keywords of the auto-number position property; CssComputedStyle maps the property's text onto
 * them by name through CssHelpers.ToEnum.
 */
namespace TELTATRO.CssKit
{
    /// <summary>mc-auto-number-position; None when unset.</summary>
    public enum CssAutoNumberPosition
    {
        None,
        Trailing,
        AfterWhitespace,
        Before,
        Inline,
        mcIndentFirst,
        Prefix,
        Run,
        Tab,
        Block
    }
}
