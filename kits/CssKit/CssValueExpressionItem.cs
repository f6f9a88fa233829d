namespace TELTATRO.CssKit
{
    /// <summary>
    /// A value that is one token.
    /// </summary>
    public class CssValueExpressionItem : CssExpressionItem
    {
        public CssValueExpressionItem(CssToken token)
            : base(token.Text)
        {
            Token = token;
        }

        public CssToken Token { get; }
    }
}
