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

namespace TELTATRO.CoreKit
{
    public class StringManager
    {
        public static string Get(Type key, int id, string s) { throw new NotImplementedException(); }
        public static string Get(StringList langs, Type key, int id, string s) { throw new NotImplementedException(); }
        public static string GetSL(Type key, int id, string s) { throw new NotImplementedException(); }
    }
}
