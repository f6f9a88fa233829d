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

namespace TELTATRO.XmlKit
{
    public static class XmlNodeWrapper
    {
        public static string GetAttributeString(XmlNode node, string name) { throw new NotImplementedException(); }
        public static string GetAttributeString(this XmlNode node, string name, string defaultValue) { throw new NotImplementedException(); }
        public static string GetAttributeString(XmlNode node, string name, string defaultValue, bool a, string b, bool c) { throw new NotImplementedException(); }
        public static int GetAttributeInt(this XmlNode node, string name, int defaultValue) { throw new NotImplementedException(); }
        public static bool GetAttributeBool(XmlNode node, string name) { throw new NotImplementedException(); }
        public static void SetAttribute(this XmlNode node, string name, string value) { throw new NotImplementedException(); }
        public static void SetAttributeString(XmlNode node, string name, string value, bool flag) { throw new NotImplementedException(); }
        public static XmlNode ReplaceName(XmlNode node, string newName) { throw new NotImplementedException(); }
        public static XmlNodeList LookupChildren(XmlNode node, string name) { throw new NotImplementedException(); }
        public static XmlNode LookupDecendant(XmlNode node, string name) { throw new NotImplementedException(); }
        public static IList<XmlNode> AppendChildren(this XmlNode node, string xml) { throw new NotImplementedException(); }
    }
}
