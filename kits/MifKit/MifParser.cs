/*
 * Turns MIF text into a tree of nodes that the document creates, and all its methods share and
 * advance one cursor, mPos. Parse loops over the top level: a '<' starts a statement, and any
 * other line is dropped. ParseStatement reads the tag and then works through the statement's
 * contents. It recurses for nested '<', calls ReadString for `quoted' values and gathers bare
 * tokens until '>'. SkipBlanks runs before each look at a character, so white space and # comments
 * are passed over between all tokens. Unclosed or tagless input ends in a FormatException, and
 * nodes already added stay in their parents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TELTATRO.MifKit
{
    /// <summary>
    /// Reads MIF text into nodes: &lt;Tag value ...&gt; statements, `quoted' strings, nesting and
    /// # comments. Other top-level lines (macros, inset data) are skipped.
    /// </summary>
    internal class MifParser
    {
        private readonly MifDocument mDocument;
        private readonly string mText;
        /// <summary>
        /// Each method leaves the cursor just past what it consumed, so the next method starts
        /// where the last one stopped.
        /// </summary>
        private int mPos;

        public MifParser(MifDocument document, string text)
        {
            mDocument = document;
            mText = text;
        }

        /// <summary>Reads the statements of the whole text into parent.</summary>
        public void Parse(MifNode parent)
        {
            while (SkipBlanks())
            {
                // SkipBlanks returning true guarantees mPos is inside the text here.
                if (mText[mPos] == '<')
                {
                    mPos++;
                    ParseStatement(parent);
                }
                else
                {
                    int end = mText.IndexOf('\n', mPos);
                    // A line that does not start a statement is dropped through its newline, and a
                    // last line without a newline ends parsing.
                    mPos = end < 0 ? mText.Length : end + 1;
                }
            }
        }

        /// <summary>Reads one statement (after its '&lt;') into a new child of parent.</summary>
        private void ParseStatement(MifNode parent)
        {
            int start = mPos;
            while (mPos < mText.Length && (char.IsLetterOrDigit(mText[mPos]) || mText[mPos] == '_'))
            {
                mPos++;
            }
            // An empty tag, as in "<>" or "< x>", is rejected.
            if (mPos == start)
            {
                throw new FormatException(string.Format("MIF statement without a tag at offset {0}.", start));
            }
            MifNode node = mDocument.CreateNode(mText.Substring(start, mPos - start));
            parent.AddChild(node);
            List<string> tokens = new List<string>();
            while (SkipBlanks())
            {
                char c = mText[mPos];
                if (c == '>')
                {
                    mPos++;
                    // Bare tokens become the value only for the unquoted kind, joined by single
                    // spaces: "<PgfFIndent 18 pt>" gives "18 pt".
                    if (node.ValueType == ValueType.STRING && tokens.Count > 0)
                    {
                        node.Value = string.Join(" ", tokens);
                    }
                    return;
                }
                if (c == '<')
                {
                    mPos++;
                    ParseStatement(node);
                }
                else if (c == '`')
                {
                    mPos++;
                    // A later quoted string in the same statement overwrites an earlier one.
                    node.Value = ReadString();
                    node.ValueType = ValueType.String;
                }
                else
                {
                    start = mPos;
                    // A bare token ends at white space or at any of the four characters that start
                    // or end other syntax, so "pt>" yields "pt" and leaves '>' for the loop.
                    while (mPos < mText.Length && !char.IsWhiteSpace(mText[mPos]) && "<>`#".IndexOf(mText[mPos]) < 0)
                    {
                        mPos++;
                    }
                    tokens.Add(mText.Substring(start, mPos - start));
                }
            }
            // Reached when the text ends before the matching '>'.
            throw new FormatException(string.Format("MIF statement <{0} is not closed.", node.Name));
        }

        /// <summary>Reads a string up to its closing quote, decoding \t \&gt; \q \Q and \xNN .</summary>
        private string ReadString()
        {
            StringBuilder sb = new StringBuilder();
            while (mPos < mText.Length)
            {
                char c = mText[mPos++];
                if (c == '\'')
                {
                    return sb.ToString();
                }
                // A backslash that is the last character of the text is kept as a plain character.
                if (c != '\\' || mPos >= mText.Length)
                {
                    sb.Append(c);
                    continue;
                }
                char next = mText[mPos];
                int code;
                if (next == 't' || next == '>' || next == 'q' || next == 'Q')
                {
                    sb.Append(next == 't' ? '\t' : next == '>' ? '>' : next == 'q' ? '\'' : '`');
                    mPos++;
                }
                else if (next == 'x' && mPos + 2 < mText.Length
                    && int.TryParse(mText.Substring(mPos + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)
                    && MifCharCodeConverter.MapFrameMaker2Unicode(code) >= 0)
                {
                    sb.Append((char)MifCharCodeConverter.MapFrameMaker2Unicode(code));
                    // This skips the 'x', the two hex digits and one following space when there is
                    // one, so "\xNN " moves the cursor four places.
                    mPos += mPos + 3 < mText.Length && mText[mPos + 3] == ' ' ? 4 : 3;
                }
                else
                {
                    // \\ and the codes the set lacks stay escaped; Save writes them back as they are.
                    sb.Append(c);
                    // Consuming the second backslash keeps it from starting another escape on the
                    // next pass.
                    if (next == '\\')
                    {
                        sb.Append(next);
                        mPos++;
                    }
                }
            }
            throw new FormatException("MIF string is not closed.");
        }

        /// <summary>Skips white space and # comments; false at the end of the text.</summary>
        private bool SkipBlanks()
        {
            while (mPos < mText.Length)
            {
                char c = mText[mPos];
                if (c == '#')
                {
                    int end = mText.IndexOf('\n', mPos);
                    // The scan stops at the newline rather than past it, and the next pass skips
                    // the newline as white space.
                    mPos = end < 0 ? mText.Length : end;
                }
                else if (char.IsWhiteSpace(c))
                {
                    mPos++;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
    }
}
