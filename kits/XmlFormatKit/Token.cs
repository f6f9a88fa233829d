namespace TELTATRO.XmlFormatKit
{
    /// <summary>
    /// A token of a format string.
    /// </summary>
    public class Token
    {
        internal Token(TokenType tokenType, string text)
        {
            TokenType = tokenType;
            Text = text;
        }

        /// <summary>Kind of the token.</summary>
        public TokenType TokenType { get; }

        /// <summary>Text of the token; a command keeps its braces ("{page}").</summary>
        public string Text { get; }
    }
}
