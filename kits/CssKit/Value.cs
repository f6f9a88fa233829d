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

namespace TELTATRO.CssKit
{
    public class Value
    {
        public Value(string value) { }
        public Value(Value other) { }
        public Value(float number, Unit unit) { }
        public Value ToUnit(Unit unit) { throw new NotImplementedException(); }
        public float GetPointValue() { throw new NotImplementedException(); }
        public float GetPointValue(int precision) { throw new NotImplementedException(); }
        public float GetPointValue(float widthPixels, float fontSizePoints) { throw new NotImplementedException(); }
        public float GetPixelValue() { throw new NotImplementedException(); }
        public float GetPixelValue(int dpi) { throw new NotImplementedException(); }
        public float NumberValue { get; set; }
        public Unit Unit { get; set; }
        public bool IsNumber { get; }
    }
}
