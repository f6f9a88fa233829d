using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// One selector (a chain of simple selectors joined by descendant or child combinators) with
    /// its declarations and the medium of the @media block it is in (null outside one).
    /// </summary>
    public class CssSelectorRule
    {
        public CssSelectorRule(string selectorText, CssRulesetItem ruleset, string medium)
        {
            Selector = new List<CssSelectorItem>();
            Ruleset = ruleset;
            Medium = medium;
            char combinator = ' ';
            bool unsupported = false;
            foreach (string part in selectorText.Replace(">", " > ").Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (part == ">")
                    combinator = '>';
                else if (part == "+" || part == "~" || part.Contains("+") || part.Contains("~"))
                    unsupported = true;
                else
                {
                    CssSelectorItem item = new CssSelectorItem(part);
                    item.Combinator = combinator;
                    Selector.Add(item);
                    combinator = ' ';
                }
            }
            if (Selector.Count == 0 || unsupported)
                Selector.Add(new CssSelectorItem(null, null) { IsUnsupported = true });
        }

        /// <summary>The simple selectors from the outermost to the subject element.</summary>
        public List<CssSelectorItem> Selector { get; }

        public CssRulesetItem Ruleset { get; }

        /// <summary>The media of the enclosing @media block (comma separated), or null.</summary>
        public string Medium { get; }

        public int Specificity
        {
            get { return Selector.Sum(item => item.Specificity); }
        }

        /// <summary>True when the element is the subject of the selector.</summary>
        public bool Matches(XmlNode element)
        {
            return MatchFrom(Selector.Count - 1, element);
        }

        /// <summary>True when a medium list ("print, screen"; null or "all" for every medium) holds the medium.</summary>
        internal static bool IsForMedium(string media, string medium)
        {
            return string.IsNullOrEmpty(media) || media.Split(',').Select(m => m.Trim().ToLowerInvariant())
                .Any(m => m == "all" || (medium != null && m == medium.ToLowerInvariant()));
        }

        bool MatchFrom(int index, XmlNode node)
        {
            if (!Selector[index].Matches(node))
                return false;
            if (index == 0)
                return true;
            XmlNode parent = node.ParentNode;
            if (Selector[index].Combinator == '>')
                return MatchFrom(index - 1, parent);
            for (; parent is XmlElement; parent = parent.ParentNode)
                if (MatchFrom(index - 1, parent))
                    return true;
            return false;
        }
    }
}
