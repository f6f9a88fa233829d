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
    public class CatapultProject : IConditionTagProvider
    {
        public IUrl BaseUrl { get; }
        public string MasterPageLayout { get; }
        public IUrl ResolveLocalLink(string link) { throw new NotImplementedException(); }
        public IUrl ResolveUrl(string link) { throw new NotImplementedException(); }
        public Color GetConditionTagBackgroundColor(string tag) { throw new NotImplementedException(); }
        public IUrl GetMasterStylesheetUrl(CatapultTargetFile target) { throw new NotImplementedException(); }
        public CatapultFile TryLoadFile(IUrl url, bool flag) { throw new NotImplementedException(); }
    }
}
