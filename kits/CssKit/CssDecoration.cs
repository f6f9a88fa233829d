namespace TELTATRO.CssKit
{
    /// <summary>One text-decoration line: Line when set, None when turned off, Inherit when unset.</summary>
    public enum CssDecoration
    {
        Inherit,
        Line,
        None
    }
}
