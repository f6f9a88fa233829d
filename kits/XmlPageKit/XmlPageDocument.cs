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

namespace TELTATRO.XmlPageKit
{
    public class XmlPageDocument : IDisposable
    {
        public XmlPageDocument() { }
        public void Load(IUrl url) { throw new NotImplementedException(); }
        public IUrl SourceUrl { get; }
        public List<PageXmlPageObject> Pages { get; }
        public string FindPageType(string pageType) { throw new NotImplementedException(); }
        public PageXmlPageObject FindPage(string pageRef) { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
    }
}
