using System.Collections.Generic;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlConditionsKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// A box of a laid-out document: the box of an element (<see cref="Box"/> and its subclasses)
    /// or of a text node (<see cref="StringSimpleBox"/>).
    /// </summary>
    public abstract class BaseBox : IBox
    {
        StringList mConditions;

        internal BaseBox(BoxLayout layout, XmlNode sourceNode, CssComputedStyle style, CssDisplayType displayType)
        {
            Layout = layout;
            SourceNode = sourceNode;
            SourceElement = sourceNode is XmlElement ? sourceNode : sourceNode.ParentNode;
            CachedStyle = new BoxStyle(style, SourceElement);
            UsedDisplayType = displayType;
            ChildBoxes = new List<IBox>();
        }

        /// <summary>The element of the box; for a text box, the element that holds the text.</summary>
        public XmlNode SourceElement { get; }

        /// <summary>The node the box was made for (the text node of a text box).</summary>
        public XmlNode SourceNode { get; }

        public BoxStyle CachedStyle { get; }

        /// <summary>The display type the box is converted as (from the element and its style).</summary>
        public CssDisplayType UsedDisplayType { get; }

        /// <summary>False for invisible boxes and for visibility hidden or collapse.</summary>
        public virtual bool IsVisible
        {
            get
            {
                string visibility = CachedStyle.Style.LookupString("visibility");
                return visibility != "hidden" && visibility != "collapse";
            }
        }

        /// <summary>True for a box floated left or right.</summary>
        public bool IsFloatingBox { get; internal set; }

        /// <summary>True for a box positioned absolute or fixed (the APBox of its anchor).</summary>
        public bool IsAbsolutePositionBox { get; internal set; }

        /// <summary>True for the box of an ol or ul.</summary>
        public bool IsConsideredList
        {
            get { return SourceName == "ol" || SourceName == "ul"; }
        }

        public IBox ParentBox { get; internal set; }

        public IBox FirstVisibleChildBox
        {
            get { return ChildBoxes.Find(box => box.IsVisible); }
        }

        /// <summary>The box itself when it is a block box, else the nearest block box that holds it.</summary>
        public IBox NearestBlockBox
        {
            get { return this is BlockBox ? this : ParentBox == null ? null : ParentBox.NearestBlockBox; }
        }

        public List<IBox> ChildBoxes { get; }

        public BoxLayout Layout { get; }

        /// <summary>
        /// The condition tags ("Set.Tag") of the TorbeTra:conditions attributes of the element and
        /// its ancestors, outermost first; empty when there are none.
        /// </summary>
        public StringList Conditions
        {
            get
            {
                if (mConditions == null)
                {
                    mConditions = new StringList();
                    List<XmlNode> chain = new List<XmlNode>();
                    for (XmlNode node = SourceElement; node is XmlElement; node = node.ParentNode)
                        chain.Insert(0, node);
                    foreach (XmlNode node in chain)
                        AddConditions(mConditions, node);
                }
                return mConditions;
            }
        }

        /// <summary>The name of the source node ("p", "TorbeTra:bodyProxy", "#text").</summary>
        public string SourceName
        {
            get { return SourceNode.Name; }
        }

        /// <summary>The box that follows this one in its parent, or null.</summary>
        public IBox NextBox
        {
            get
            {
                if (ParentBox == null)
                    return null;
                List<IBox> siblings = ParentBox.ChildBoxes;
                int index = siblings.IndexOf(this);
                return index >= 0 && index + 1 < siblings.Count ? siblings[index + 1] : null;
            }
        }

        public CssComputedStyle GetStyle()
        {
            return CachedStyle.Style;
        }

        /// <summary>Adds the tags of the element's own TorbeTra:conditions attribute (once each).</summary>
        internal static void AddConditions(StringList conditions, XmlNode element)
        {
            string text = ((XmlElement)element).GetAttribute("TorbeTra:conditions");
            foreach (string tag in XmlConditionApplyer.SplitTags(text))
                conditions.AddUnique(tag);
        }

        internal void Add(BaseBox child)
        {
            child.ParentBox = this;
            ChildBoxes.Add(child);
        }
    }
}
