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
    public class BoxLayout : IDisposable
    {
        public List<IBox> ProxyBoxes { get; }
        public List<IBox> Boxes { get; }
        public List<IBox> AutoNumberedBoxes { get; }
        public Box RootBox { get; }
        public CssComputedStylesheet Stylesheet { get; }
        public BoxDocument BoxDocument { get; }
        public BoxEditorBehavior EditorBehavior { get; }
        public SharedResourcesManager SharedResourcesManager { get; }
        public void Dispose() { throw new NotImplementedException(); }
    }
}
