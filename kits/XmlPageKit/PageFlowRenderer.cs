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
    public class PageFlowRenderer : IDisposable
    {
        public PageFlowRenderer(XmlPageFlow flow, ILanguageSkinProvider compiler, IUrl masterStylesheet, IUrl brandingStylesheet, object arg4, CssStylesheetsCache stylesheetsCache, object arg6) { }
        public BoxLayoutSettings LayoutSettings { get; }
        public BoxLayout BoxLayout { get; }
        public void Layout() { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
    }
}
