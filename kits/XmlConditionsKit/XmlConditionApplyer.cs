using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TELTATRO.XmlConditionsKit
{
    /// <summary>
    /// Removes the content that a target's excluded condition tags leave out.
    /// </summary>
    public class XmlConditionApplyer
    {
        private static readonly char[] sSeparators = { ',', ';' };
        private readonly HashSet<string> mExcludedTags;

        /// <summary>
        /// Creates an applyer for the excluded tags ("Set.Tag"). The TorbeTra:conditions attributes of
        /// the kept elements stay whether or not the tags are preserved, since the layout reads them.
        /// </summary>
        public XmlConditionApplyer(IEnumerable<string> excludedTags, bool preserveTags)
        {
            mExcludedTags = new HashSet<string>(excludedTags.Select(t => t.Trim()), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Removes, in place, every element below the node whose TorbeTra:conditions names an
        /// excluded tag. The node itself is kept: callers pass a detached clone or a document.
        /// </summary>
        public void ApplyConditions(XmlNode node)
        {
            List<XmlNode> children = node.ChildNodes.Cast<XmlNode>().ToList();
            foreach (XmlNode child in children)
            {
                if (child is XmlElement && IsExcluded(((XmlElement)child).GetAttribute("TorbeTra:conditions")))
                    node.RemoveChild(child);
                else
                    ApplyConditions(child);
            }
        }

        /// <summary>True when a conditions value ("Set.Tag" separated by ',' or ';') names an excluded tag.</summary>
        public bool IsExcluded(string conditions)
        {
            return SplitTags(conditions).Any(mExcludedTags.Contains);
        }

        /// <summary>The tags of a conditions value, trimmed, empty ones left out.</summary>
        public static IEnumerable<string> SplitTags(string conditions)
        {
            return conditions.Split(sSeparators).Select(tag => tag.Trim()).Where(tag => tag.Length > 0);
        }
    }
}
