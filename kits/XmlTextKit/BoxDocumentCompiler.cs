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
    public class BoxDocumentCompiler : IDisposable
    {
        public BoxLayout BoxLayout { get; }
        public BoxDocument BoxDocument { get; }
        public BoxLayoutSettings LayoutSettings { get; }
        public TELTATRO.XmlFormatKit.XmlDocumentFormatter DocumentFormatter { get; set; }
        public IUrl StylesheetOverride { get; set; }
        public string DefaultLanguage { get; set; }
        public ILanguageSkinProvider LanguageSkinProvider { get; set; }
        public bool ProcessVariables { get; set; }
        public IConditionTagProvider ConditionTagProvider { get; set; }
        public CssStylesheetsCache StylesheetsCache { get; set; }
        public void Layout(XmlDocument document) { throw new NotImplementedException(); }
        public void UpdateDocument(TELTATRO.XmlConditionsKit.XmlConditionApplyer applyer, bool flag) { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
    }
}
