namespace TELTATRO.CssKit
{
    /// <summary>
    /// Whether a style computation skips the element's own <c>style</c> attribute. Yes/True skip it
    /// (styles of synthetic elements), Paragraph skips it for shared paragraph formats (the local
    /// overrides go into a local format); No/False/None/Neither apply it last.
    /// </summary>
    public enum CssSkipLocalStyle
    {
        No,
        False = No,
        None = No,
        Neither = No,
        Yes,
        True = Yes,
        Paragraph
    }
}
