namespace TELTATRO.CssKit
{
    /// <summary>
    /// A vertical-align value (lengths count as Baseline).
    /// </summary>
    public class CssVerticalAlign
    {
        public CssVerticalAlign(CssVerticalAlignKeyword keyword)
        {
            Keyword = keyword;
        }

        public CssVerticalAlignKeyword Keyword { get; }
    }
}
