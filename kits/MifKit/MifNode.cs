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

namespace TELTATRO.MifKit
{
    public class MifNode
    {
        public string Value { get; set; }
        public ValueType ValueType { get; set; }
        public string Name { get; }
        public MifNode Parent { get; }
        public MifNode FirstChild { get; }
        public MifDocument Document { get; }
        public MifNodeList ChildNodes { get; set; }
        public void AddChild(MifNode child) { throw new NotImplementedException(); }
        public MifNode AddChild(string tag) { throw new NotImplementedException(); }
        public MifNode AddChild(string tag, string value) { throw new NotImplementedException(); }
        public MifNode AddChild(string tag, string value, ValueType type) { throw new NotImplementedException(); }
        public MifNode AddChild(string tag, int value) { throw new NotImplementedException(); }
        public MifNode AddChild(string tag, bool value) { throw new NotImplementedException(); }
        public void AddValueChild(string tag, string value) { throw new NotImplementedException(); }
        public void SetChildValue(string tag, int value) { throw new NotImplementedException(); }
        public void SetChildValue(string tag, bool value) { throw new NotImplementedException(); }
        public void SetChildStringValue(string tag, string value) { throw new NotImplementedException(); }
        public MifNode GetChildByTagName(string tag) { throw new NotImplementedException(); }
        public MifNode GetChildByTagNameBackwards(string tag) { throw new NotImplementedException(); }
        public string GetChildStringValue(string tag, string defaultValue) { throw new NotImplementedException(); }
        public int GetChildIntValue(string tag, int defaultValue) { throw new NotImplementedException(); }
        public MifNode AquireChildByTagName(string tag, bool create) { throw new NotImplementedException(); }
        public MifNode AquireFirstChildByTagName(string tag) { throw new NotImplementedException(); }
        public MifNode AquireLastChildByTagName(string tag) { throw new NotImplementedException(); }
        public void CollectChildNodesByTagName(string tag, List<MifNode> result) { throw new NotImplementedException(); }
        public void CollectSiblingsByTagName(string tag, MifNodeList result) { throw new NotImplementedException(); }
        public void RemoveChild(MifNode child) { throw new NotImplementedException(); }
        public void RemoveChildNodesByTagName(string tag) { throw new NotImplementedException(); }
        public void PrependChild(MifNode child) { throw new NotImplementedException(); }
        public void InsertChild(int index, MifNode child) { throw new NotImplementedException(); }
        public int ComputeChildIndex() { throw new NotImplementedException(); }
        public MifNode GetPreviousSibling() { throw new NotImplementedException(); }
        public MifNode GetNextSibling() { throw new NotImplementedException(); }
        public void AquireUnique() { throw new NotImplementedException(); }
        public void AppendUnicodeString(string text) { throw new NotImplementedException(); }
        public void AppendString(string text) { throw new NotImplementedException(); }
        public void AppendSymbolString(string text) { throw new NotImplementedException(); }
        public MifNode AppendFont(string fontTag) { throw new NotImplementedException(); }
        public MifNode AppendParagraph() { throw new NotImplementedException(); }
        public void SetSymbolString(string text) { throw new NotImplementedException(); }
        public bool EqualSource(MifNode other) { throw new NotImplementedException(); }
        public void GetRectangleFValue(ref RectangleF rect) { throw new NotImplementedException(); }
        public MifNode CloneNode(MifDocument targetDocument) { throw new NotImplementedException(); }
    }
}
