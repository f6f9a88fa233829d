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
    public class CssComputedStyle
    {
        public CssComputedStyle(CssComputedStyle source, bool flag) { }
        public string LookupString(string property) { throw new NotImplementedException(); }
        public string LookupString(string property, string defaultValue) { throw new NotImplementedException(); }
        public string LookupInheritedString(string property) { throw new NotImplementedException(); }
        public string LookupFullyInheritedString(string property) { throw new NotImplementedException(); }
        public string LookupFullyInheritedString(string property, string defaultValue) { throw new NotImplementedException(); }
        public CssExpressionItem LookupFullyInherited(string property) { throw new NotImplementedException(); }
        public int LookupInt(string property, int defaultValue) { throw new NotImplementedException(); }
        public bool LookupBool(string property) { throw new NotImplementedException(); }
        public bool LookupBool(string property, bool defaultValue) { throw new NotImplementedException(); }
        public int HeadingLevel { get; }
        public CssDisplayType DisplayType { get; }
        public CssListStyleType ListStyleType { get; }
        public string AutoNumberFormat { get; }
        public CssAutoNumberPosition AutoNumberPosition { get; }
        public XmlNode Element { get; }
        public CssComputedStylesheet Stylesheet { get; }
        public CssVerticalAlign VerticalAlign { get; }
        public string FontFamily1 { get; }
        public CssFontWeight FontWeight { get; }
        public CssFontStyle FontStyle { get; }
        public CssFontVariant FontVariant { get; }
        public CssTextTransform TextTransform { get; }
        public CssDecoration TextDecorationUnderline { get; }
        public CssDecoration TextDecorationOverline { get; }
        public CssDecoration TextDecorationLineThrough { get; }
        public Color Color { get; }
        public Value LetterSpacing { get; }
        public Value MarginTop { get; }
        public Value MarginBottom { get; }
        public Value MarginRight { get; }
        public Value TextIndent { get; }
        public Value LineHeight { get; }
        public Value Width { get; }
        public Value Height { get; }
        public CssCaptionSide CaptionSide { get; }
    }
}
