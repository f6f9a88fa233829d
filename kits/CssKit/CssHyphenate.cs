/*
 * Keywords of the mc-hyphenate property, as CssToken.ToHyphenate reads them.
 */
namespace TELTATRO.CssKit
{
    /// <summary>mc-hyphenate.</summary>
    public enum CssHyphenate
    {
        Auto,
        None,
        Manual
    }
}
