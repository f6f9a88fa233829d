using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TELTATRO.XmlKit;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// A simple selector: element name (TorbeTra|variable names "TorbeTra:variable"; null for *),
    /// classes and id. Pseudo-classes and attribute selectors are not supported: such a selector
    /// matches nothing.
    /// </summary>
    public class CssSelectorItem
    {
        public CssSelectorItem(string element, string className)
        {
            Element = element == "*" ? null : element;
            Classes = new List<string>();
            if (!string.IsNullOrEmpty(className))
                Classes.Add(className);
        }

        /// <summary>Parses a simple selector such as "span.FootnoteNumber", "*", ".note" or "TorbeTra|variable".</summary>
        public CssSelectorItem(string text)
            : this(null, null)
        {
            text = text.Trim().Replace("\\:", "|");
            int i = ReadName(text, 0);
            string name = text.Substring(0, i);
            int bar = name.IndexOf('|');
            if (bar >= 0)
                name = bar == 0 || name.StartsWith("*|") ? name.Substring(bar + 1) : name.Substring(0, bar) + ":" + name.Substring(bar + 1);
            Element = name.Length == 0 || name == "*" ? null : name;
            while (i < text.Length)
            {
                char kind = text[i];
                int end = ReadName(text, i + 1);
                string ident = text.Substring(i + 1, end - i - 1);
                if (kind == '.' && ident.Length > 0)
                    Classes.Add(ident);
                else if (kind == '#' && ident.Length > 0)
                    Id = ident;
                else
                {
                    IsUnsupported = true;
                    break;
                }
                i = end;
            }
        }

        /// <summary>The element name, or null for any element.</summary>
        public string Element { get; private set; }

        public List<string> Classes { get; }

        public string Id { get; private set; }

        /// <summary>True when the selector uses a part that is not supported (it then matches nothing).</summary>
        public bool IsUnsupported { get; internal set; }

        /// <summary>'>' when this item must be a child of the one before it, ' ' for a descendant.</summary>
        public char Combinator { get; internal set; }

        internal int Specificity
        {
            get { return (Id != null ? 10000 : 0) + Classes.Count * 100 + (Element != null ? 1 : 0); }
        }

        /// <summary>True when the element has this name, classes and id.</summary>
        public bool Matches(XmlNode node)
        {
            if (IsUnsupported || !(node is XmlElement))
                return false;
            if (Element != null && !string.Equals(node.Name, Element, StringComparison.OrdinalIgnoreCase))
                return false;
            if (Id != null && XmlNodeWrapper.GetAttributeString(node, "id") != Id)
                return false;
            if (Classes.Count == 0)
                return true;
            string[] classes = (XmlNodeWrapper.GetAttributeString(node, "class") ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            return Classes.All(c => classes.Contains(c));
        }

        public override bool Equals(object obj)
        {
            CssSelectorItem other = obj as CssSelectorItem;
            return other != null && string.Equals(Element, other.Element, StringComparison.OrdinalIgnoreCase) && Id == other.Id
                && IsUnsupported == other.IsUnsupported && Classes.Count == other.Classes.Count && Classes.All(c => other.Classes.Contains(c));
        }

        public override int GetHashCode()
        {
            return (Element ?? "").ToLowerInvariant().GetHashCode() ^ Classes.Count;
        }

        public override string ToString()
        {
            return (Element ?? "*") + (Id != null ? "#" + Id : "") + string.Concat(Classes.Select(c => "." + c));
        }

        static int ReadName(string text, int i)
        {
            while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '-' || text[i] == '_' || text[i] == '|' || text[i] == '*'))
                i++;
            return i;
        }
    }
}
