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
    public abstract class BaseBox : IBox
    {
        public XmlNode SourceElement { get; }
        public XmlNode SourceNode { get; }
        public BoxStyle CachedStyle { get; }
        public CssDisplayType UsedDisplayType { get; }
        public bool IsVisible { get; }
        public bool IsFloatingBox { get; }
        public bool IsAbsolutePositionBox { get; }
        public bool IsConsideredList { get; }
        public IBox ParentBox { get; }
        public IBox FirstVisibleChildBox { get; }
        public IBox NearestBlockBox { get; }
        public List<IBox> ChildBoxes { get; }
        public BoxLayout Layout { get; }
        public StringList Conditions { get; }
        public string SourceName { get; }
        public IBox NextBox { get; }
        public CssComputedStyle GetStyle() { throw new NotImplementedException(); }
    }
}
