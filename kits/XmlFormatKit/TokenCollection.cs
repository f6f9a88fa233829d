using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTATRO.XmlFormatKit
{
    /// <summary>
    /// Tokenizer for format strings such as "{chapnum}.{page}", "Page {page} of {pagecount}" or "H:{n+}.".
    /// </summary>
    public class TokenCollection : IDisposable
    {
        private readonly string mFormat;

        private TokenCollection(string format)
        {
            mFormat = format ?? "";
            Tokens = new List<Token>();
        }

        /// <summary>Creates a collection for the format; call Parse to fill Tokens.</summary>
        public static TokenCollection Create(string format)
        {
            return new TokenCollection(format);
        }

        /// <summary>
        /// Splits the format: a leading series name of letters and digits followed by ':' gives a Text
        /// and a CommandSeparator token; then Text runs and Command tokens ("{page}"); last an End
        /// token. A '{' without a closing '}' is text.
        /// </summary>
        public void Parse()
        {
            Tokens.Clear();
            int pos = 0;
            int colon = mFormat.IndexOf(':');
            if (colon > 0 && mFormat.Take(colon).All(Char.IsLetterOrDigit))
            {
                Tokens.Add(new Token(TokenType.Text, mFormat.Substring(0, colon)));
                Tokens.Add(new Token(TokenType.CommandSeparator, ":"));
                pos = colon + 1;
            }
            while (pos < mFormat.Length)
            {
                int open = mFormat.IndexOf('{', pos);
                int close = open < 0 ? -1 : mFormat.IndexOf('}', open);
                if (close < 0)
                {
                    Tokens.Add(new Token(TokenType.Text, mFormat.Substring(pos)));
                    break;
                }
                if (open > pos)
                    Tokens.Add(new Token(TokenType.Text, mFormat.Substring(pos, open - pos)));
                Tokens.Add(new Token(TokenType.Command, mFormat.Substring(open, close - open + 1)));
                pos = close + 1;
            }
            Tokens.Add(new Token(TokenType.End, ""));
        }

        /// <summary>The tokens found by Parse.</summary>
        public List<Token> Tokens { get; }

        /// <summary>Releases the tokens.</summary>
        public void Dispose()
        {
            Tokens.Clear();
        }
    }
}
