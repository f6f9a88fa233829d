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

namespace TELTATRO.CssKit
{
    public class CssComputedStylesheet
    {
        public CssComputedStyle GetUncachedStyle(XmlNode node, XmlNode styleNode) { throw new NotImplementedException(); }
        public CssComputedStyle GetUncachedStyle(XmlNode node, XmlNode styleNode, CssSkipLocalStyle skip) { throw new NotImplementedException(); }
        public CssInheritedStyle GetInheritedStyle(XmlNode node) { throw new NotImplementedException(); }
        public CssSelectorRule FindUserRule(string medium, CssSelectorItem selector) { throw new NotImplementedException(); }
        public List<CssStylesheet> Stylesheets { get; }
    }
}
