namespace TELTATRO.CssKit
{
    /// <summary>text-transform (capitalize is CapitalizeAllWords); Inherit when unset.</summary>
    public enum CssTextTransform
    {
        Inherit,
        None,
        Uppercase,
        Lowercase,
        CapitalizeAllWords
    }
}
