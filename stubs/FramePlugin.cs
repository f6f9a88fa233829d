using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Xml;
using TELTATRO.CoreKit;










using ValueType = TELTATRO.MifKit.ValueType;

namespace TELTATRO.FramePluginKit
{
    public class FramePlugin
    {
        public FramePlugin() { }
        public string LookupHighestFrameMakerVersion() { throw new NotImplementedException(); }
        public bool IsSupportedVersion() { throw new NotImplementedException(); }
        public FileVersionInfo GetFrameMakerInstalledVersion() { throw new NotImplementedException(); }
        public IUrl LookupDistillerPath() { throw new NotImplementedException(); }
        public FileVersionInfo GetDistillerInstalledVersion() { throw new NotImplementedException(); }
        public void ConvertToFm(IUrl mifUrl, IUrl fmUrl, bool a, bool b) { throw new NotImplementedException(); }
        public void ConvertToPdf(IUrl bookUrl, IUrl pdfUrl, bool a) { throw new NotImplementedException(); }
        public void UpdateBook(IUrl bookUrl) { throw new NotImplementedException(); }
    }
}
