namespace TELTATRO.CssKit
{
    /// <summary>list-style-type; Inherit when unset. UpperRoman and UpperRomanNumeral (and the lower pair) are one value.</summary>
    public enum CssListStyleType
    {
        Inherit,
        None,
        Disc,
        Circle,
        Square,
        Decimal,
        DecimalLeadingZero,
        UpperAlpha,
        UpperLatin,
        LowerAlpha,
        LowerLatin,
        UpperRoman,
        UpperRomanNumeral = UpperRoman,
        LowerRoman,
        LowerRomanNumeral = LowerRoman
    }
}
