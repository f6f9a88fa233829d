namespace TELTATRO.CssKit
{
    /// <summary>text-align; Start when unset.</summary>
    public enum CssTextAlign
    {
        Start,
        Left,
        Center,
        Justify,
        Right,
        End
    }
}
