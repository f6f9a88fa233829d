using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// The cascade of a list of stylesheets for one medium. Rules apply in order of specificity,
    /// then of source order (imported sheets before the sheet that imports them, sheets in list
    /// order); the element's style attribute applies last, and !important declarations after all
    /// others. Sheets without a SourceUrl are user-agent sheets: they take part in the cascade but
    /// are not listed in <see cref="Stylesheets"/> nor searched by <see cref="FindUserRule"/>.
    /// </summary>
    public class CssComputedStylesheet
    {
        readonly List<RuleEntry> mRules = new List<RuleEntry>();
        readonly List<RuleEntry> mActiveRules;
        readonly Dictionary<XmlNode, CssComputedStyle> mStyles = new Dictionary<XmlNode, CssComputedStyle>();

        public CssComputedStylesheet(List<CssStylesheet> sheets, string medium)
        {
            Medium = medium;
            Stylesheets = sheets.Where(sheet => sheet != null && sheet.SourceUrl != null).ToList();
            foreach (CssStylesheet sheet in sheets)
                if (sheet != null)
                    Collect(sheet, null, sheet.SourceUrl != null, new HashSet<CssStylesheet>());
            mActiveRules = mRules.Where(entry => entry.IsForMedium(medium)).ToList();
        }

        /// <summary>The medium whose rules apply (rules of no @media block apply to every medium).</summary>
        public string Medium { get; }

        /// <summary>The user (project) stylesheets, in cascade order.</summary>
        public List<CssStylesheet> Stylesheets { get; }

        /// <summary>The style of an element in its document, computed once and cached; inherits from the parent element's style.</summary>
        public CssComputedStyle GetStyle(XmlNode element)
        {
            CssComputedStyle style;
            if (!mStyles.TryGetValue(element, out style))
            {
                style = Compute(element, element);
                mStyles[element] = style;
            }
            return style;
        }

        /// <summary>The style of a (synthetic) element, computed afresh, with the style attribute of styleNode.</summary>
        public CssComputedStyle GetUncachedStyle(XmlNode node, XmlNode styleNode)
        {
            return GetUncachedStyle(node, styleNode, CssSkipLocalStyle.No);
        }

        /// <summary>
        /// The style of a (synthetic) element, computed afresh. The style attribute of styleNode
        /// applies unless skip is Yes/True or Paragraph.
        /// </summary>
        public CssComputedStyle GetUncachedStyle(XmlNode node, XmlNode styleNode, CssSkipLocalStyle skip)
        {
            return Compute(node, skip == CssSkipLocalStyle.Yes || skip == CssSkipLocalStyle.Paragraph ? null : styleNode);
        }

        public CssInheritedStyle GetInheritedStyle(XmlNode node)
        {
            return new CssInheritedStyle(GetStyle(node));
        }

        /// <summary>The last rule of the user sheets for the medium whose whole selector is the given simple selector, or null.</summary>
        public CssSelectorRule FindUserRule(string medium, CssSelectorItem selector)
        {
            return mRules.LastOrDefault(entry => entry.IsUser && entry.IsForMedium(medium)
                && entry.Rule.Selector.Count == 1 && entry.Rule.Selector[0].Equals(selector))?.Rule;
        }

        void Collect(CssStylesheet sheet, string media, bool isUser, HashSet<CssStylesheet> importing)
        {
            if (!importing.Add(sheet))
                return;
            foreach (KeyValuePair<CssStylesheet, string> import in sheet.Imports)
                Collect(import.Key, import.Value ?? media, isUser, importing);
            foreach (CssSelectorRule rule in sheet.Rules)
                mRules.Add(new RuleEntry(rule, media, isUser, mRules.Count));
            importing.Remove(sheet);
        }

        CssComputedStyle Compute(XmlNode node, XmlNode styleNode)
        {
            XmlElement parent = node.ParentNode as XmlElement;
            CssComputedStyle parentStyle = parent == null ? null : GetStyle(parent);
            List<RuleEntry> matched = mActiveRules.Where(entry => entry.Rule.Matches(node))
                .OrderBy(entry => entry.Specificity).ThenBy(entry => entry.Order).ToList();
            XmlAttribute styleAttribute = styleNode == null || styleNode.Attributes == null ? null : styleNode.Attributes["style"];
            CssRulesetItem local = null;
            if (styleAttribute != null)
            {
                local = new CssRulesetItem();
                local.Parse(styleAttribute.Value);
            }
            Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (bool important in new[] { false, true })
            {
                foreach (RuleEntry entry in matched)
                    entry.Rule.Ruleset.ApplyTo(properties, important);
                if (local != null)
                    local.ApplyTo(properties, important);
            }
            return new CssComputedStyle(this, node, parentStyle, properties);
        }

        /// <summary>A rule with where it came from.</summary>
        class RuleEntry
        {
            public RuleEntry(CssSelectorRule rule, string importMedia, bool isUser, int order)
            {
                Rule = rule;
                ImportMedia = importMedia;
                IsUser = isUser;
                Order = order;
                Specificity = rule.Specificity;
            }

            public CssSelectorRule Rule { get; }
            public string ImportMedia { get; }
            public bool IsUser { get; }
            public int Order { get; }
            public int Specificity { get; }

            public bool IsForMedium(string medium)
            {
                return CssSelectorRule.IsForMedium(Rule.Medium, medium) && CssSelectorRule.IsForMedium(ImportMedia, medium);
            }
        }
    }
}
