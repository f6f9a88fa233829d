namespace TELTATRO.CssKit
{
    /// <summary>font-weight (W100..W900 for numbers); Inherit when unset.</summary>
    public enum CssFontWeight
    {
        Inherit,
        Normal,
        Bold,
        Bolder,
        Lighter,
        W100,
        W200,
        W300,
        W400,
        W500,
        W600,
        W700,
        W800,
        W900
    }
}
