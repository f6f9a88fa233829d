namespace TELTATRO.CssKit
{
    /// <summary>font-variant; Inherit when unset.</summary>
    public enum CssFontVariant
    {
        Inherit,
        Normal,
        SmallCaps
    }
}
