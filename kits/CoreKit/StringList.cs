using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A list of strings that is split from and joined to a text. The separator is a character,
    /// or one of the codes 'K' (keyword list: ';', items trimmed) and 'N' (lines: '\n', "\r\n").
    /// </summary>
    public class StringList : List<string>
    {
        private readonly char mSeparator = ';';

        public StringList() { }

        public StringList(IEnumerable<string> items) : base(items) { }

        /// <summary>An empty list that ToString joins with the separator.</summary>
        public StringList(char separator, bool keepEmpty)
        {
            mSeparator = separator;
        }

        /// <summary>Splits text at the separator; empty items are dropped unless keepEmpty.</summary>
        public StringList(string text, char separator, bool keepEmpty) : this(separator, keepEmpty)
        {
            if (text == null)
            {
                return;
            }
            if (separator == 'N')
            {
                text = text.Replace("\r\n", "\n");
            }
            foreach (string item in text.Split(Separator))
            {
                string value = separator == 'K' ? item.Trim() : item;
                if (keepEmpty || value.Length > 0)
                {
                    Add(value);
                }
            }
        }

        private char Separator
        {
            get { return mSeparator == 'K' ? ';' : mSeparator == 'N' ? '\n' : mSeparator; }
        }

        /// <summary>Adds the item unless it is in the list.</summary>
        public void AddUnique(string item)
        {
            if (!Contains(item))
            {
                Add(item);
            }
        }

        /// <summary>The items joined with the separator.</summary>
        public override string ToString()
        {
            return string.Join(Separator.ToString(), this);
        }
    }
}
