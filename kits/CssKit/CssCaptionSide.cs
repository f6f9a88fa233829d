namespace TELTATRO.CssKit
{
    /// <summary>caption-side; Inherit when unset.</summary>
    public enum CssCaptionSide
    {
        Inherit,
        Top,
        Bottom
    }
}
