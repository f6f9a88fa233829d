using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.MifKit;
using TELTATRO.CssKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;
using TELTATRO.XmlFormatKit;
using TELTATRO.XmlConditionsKit;
using TELTATRO.XmlPageKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultCompilerKit;
using ValueType = TELTATRO.MifKit.ValueType;

namespace TELTATRO.XmlTextKit
{
    public interface IBox : ITextApiBox
    {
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
