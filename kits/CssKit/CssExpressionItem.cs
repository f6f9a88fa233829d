namespace TELTATRO.CssKit
{
    /// <summary>
    /// A parsed property value. A single token is a <see cref="CssValueExpressionItem"/>; a value of
    /// several tokens (lists, functions) is kept as text.
    /// </summary>
    public class CssExpressionItem
    {
        public CssExpressionItem(string text)
        {
            Text = text;
        }

        /// <summary>The value text as declared.</summary>
        public string Text { get; }

        /// <summary>The expression of a value text; null for null.</summary>
        public static CssExpressionItem Parse(string text)
        {
            if (text == null)
                return null;
            if (CssHelpers.SplitValue(text).Count == 1 && text.IndexOfAny(new[] { ',', '(' }) < 0)
                return new CssValueExpressionItem(new CssToken(CssHelpers.Unquote(text)));
            return new CssExpressionItem(text);
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
