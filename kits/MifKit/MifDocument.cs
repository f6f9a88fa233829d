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
    public class MifDocument
    {
        public MifDocument() { }
        public static bool IsMifSupportedLanguage(string language) { throw new NotImplementedException(); }
        public void Load(IUrl url) { throw new NotImplementedException(); }
        public void Save(IUrl url) { throw new NotImplementedException(); }
        public IUrl SourceUrl { get; set; }
        public MifNode RootNode { get; }
        public MifNode CreateNode() { throw new NotImplementedException(); }
        public MifNode CreateNode(string tag) { throw new NotImplementedException(); }
        public MifNode CreateNode(string tag, string value, ValueType type) { throw new NotImplementedException(); }
        public MifNode LookupVariable(string name) { throw new NotImplementedException(); }
        public void AddVariable(MifNode variableFormat) { throw new NotImplementedException(); }
        public MifNode LookupXRefFormat(string name) { throw new NotImplementedException(); }
        public void AddXRefFormat(MifNode xrefFormat) { throw new NotImplementedException(); }
        public MifNode AquireXRefFormatCatalog() { throw new NotImplementedException(); }
        public MifNode GetBodyPageTextFlow() { throw new NotImplementedException(); }
        public MifNode LookupTable(string id) { throw new NotImplementedException(); }
        public List<MifNode> CollectParasUsingPgf(string pgfTag) { throw new NotImplementedException(); }
        public List<MifNode> CollectFontsUsingFTag(string fTag) { throw new NotImplementedException(); }
        public void SetDocumentString(string tag, string value) { throw new NotImplementedException(); }
        public void SetDocumentBool(string tag, bool value) { throw new NotImplementedException(); }
        public string LookupDocumentString(string tag, string defaultValue) { throw new NotImplementedException(); }
        public MifNode AquireDocumentCatalog() { throw new NotImplementedException(); }
        public void AddPage(MifNode page) { throw new NotImplementedException(); }
        public MifNode LookupPageByPageType(string pageType, string pageTag) { throw new NotImplementedException(); }
        public MifNode LookupTextFlowForTFTag(string tfTag) { throw new NotImplementedException(); }
        public MifNode LookupTextFlow(string tag) { throw new NotImplementedException(); }
        public MifNode LookupPgfTagInTextFlow(MifNode textFlow, string pgfTag) { throw new NotImplementedException(); }
        public MifNode LookupCondition(string name) { throw new NotImplementedException(); }
        public void AddCondition(MifNode condition) { throw new NotImplementedException(); }
        public MifNode AquireConditionCatalog() { throw new NotImplementedException(); }
        public MifNode LookupRuling(string name) { throw new NotImplementedException(); }
        public void AddRuling(string name, MifNode ruling) { throw new NotImplementedException(); }
        public MifNode AquireRulingCatalog() { throw new NotImplementedException(); }
        public void AddColor(string name, MifNode color) { throw new NotImplementedException(); }
        public MifNode AquireColorCatalog() { throw new NotImplementedException(); }
        public MifNode LookupFont(string name) { throw new NotImplementedException(); }
        public void AddFont(string name, MifNode font) { throw new NotImplementedException(); }
        public MifNode AquireFontCatalog() { throw new NotImplementedException(); }
        public void AddPgf(string name, MifNode pgf) { throw new NotImplementedException(); }
        public MifNode AquirePgfCatalog() { throw new NotImplementedException(); }
        public MifNode LookupTblFormat(string name) { throw new NotImplementedException(); }
        public void AddTblFormat(string name, MifNode tblFormat) { throw new NotImplementedException(); }
        public MifNode AquireTblFormatCatalog() { throw new NotImplementedException(); }
        public MifNode AquireAFrameCatalog() { throw new NotImplementedException(); }
        public void ReplaceColorCatalog(MifNode catalog) { throw new NotImplementedException(); }
        public void ReplaceConditionCatalog(MifNode catalog) { throw new NotImplementedException(); }
        public void ReplaceFontCatalog(MifNode catalog) { throw new NotImplementedException(); }
        public void ReplacePgfCatalog(MifNode catalog) { throw new NotImplementedException(); }
        public MifNode LookupBookComponentForURL(IUrl url) { throw new NotImplementedException(); }
        public MifNode AddChapter(string fileName) { throw new NotImplementedException(); }
        public MifNode AddFootnote(MifNode textFlow, int id) { throw new NotImplementedException(); }
    }
}
