/*
 * The members the layout's box kinds share: display and visibility flags, links up and down the
 * box tree, the owning layout and condition tags.
 */
using System.Collections.Generic;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// A box of a laid-out document.
    /// </summary>
    public interface IBox : ITextApiBox
    {
        /// <summary>
        /// The resolved wrapper over the same computed style that GetStyle returns raw; padding and
        /// margins in pixels are read through it.
        /// </summary>
        BoxStyle CachedStyle { get; }
        CssDisplayType UsedDisplayType { get; }
        bool IsVisible { get; }
        bool IsFloatingBox { get; }
        bool IsAbsolutePositionBox { get; }
        bool IsConsideredList { get; }
        IBox ParentBox { get; }
        IBox FirstVisibleChildBox { get; }
        IBox NearestBlockBox { get; }
        List<IBox> ChildBoxes { get; }
        BoxLayout Layout { get; }
        StringList Conditions { get; }
        string SourceName { get; }
        CssComputedStyle GetStyle();
    }
}
