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

namespace TELTATRO.XmlFormatKit
{
    public class TokenCollection : IDisposable
    {
        public static TokenCollection Create(string format) { throw new NotImplementedException(); }
        public void Parse() { throw new NotImplementedException(); }
        public List<Token> Tokens { get; }
        public void Dispose() { throw new NotImplementedException(); }
    }
}
