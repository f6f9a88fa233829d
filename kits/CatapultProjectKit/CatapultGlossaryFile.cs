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

namespace TELTATRO.CatapultProjectKit
{
    public class CatapultGlossaryFile
    {
        public static string GetSortAs(XmlNode entry) { throw new NotImplementedException(); }
        public static string GetDefinitionLink(XmlNode entry) { throw new NotImplementedException(); }
        public static string GetDefinitionInnerText(XmlNode entry) { throw new NotImplementedException(); }
        public Dictionary<string, XmlNode> Term2EntryMap { get; }
        public IUrl ResolveLocalLink(string link, bool flag) { throw new NotImplementedException(); }
    }
}
