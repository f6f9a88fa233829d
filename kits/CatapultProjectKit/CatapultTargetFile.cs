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
    public class CatapultTargetFile : CatapultFile
    {
        public bool PreserveConditionTags { get; }
        public bool GenerateTOCProxy { get; }
        public bool GenerateGlossaryProxy { get; }
        public bool GenerateIndexProxy { get; }
        public bool InjectBookHeadings { get; }
        public string OutputFile { get; }
        public string Name { get; }
        public string GetTargetLanguage(bool flag) { throw new NotImplementedException(); }
        public string LookupAttribute(string name) { throw new NotImplementedException(); }
        public VariableDefinition LookupVariable(string set, string name) { throw new NotImplementedException(); }
    }
}
