namespace TELTATRO.CssKit
{
    /// <summary>
    /// One token of a CSS value (a keyword, number or string).
    /// </summary>
    public class CssToken
    {
        public CssToken(string text)
        {
            Text = text;
        }

        public string Text { get; }

        /// <summary>The mc-hyphenate keyword: none, manual, anything else auto.</summary>
        public CssHyphenate ToHyphenate()
        {
            return CssHelpers.ToEnum(Text, CssHyphenate.Auto);
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
