namespace TELTATRO.CssKit
{
    /// <summary>font-style (oblique counts as Italic); Inherit when unset.</summary>
    public enum CssFontStyle
    {
        Inherit,
        Normal,
        Italic
    }
}
