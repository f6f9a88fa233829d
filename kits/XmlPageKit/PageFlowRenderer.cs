using System;
using System.IO;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;

namespace TELTATRO.XmlPageKit
{
    /// <summary>
    /// Lays out the XHTML content of a flow's first frame (a header or footer) as a document
    /// whose body is that content: BoxLayout.RootBox.BodyBox is the flow's content. Variables are
    /// left as variables for the compiler to convert.
    /// </summary>
    public class PageFlowRenderer : IDisposable
    {
        private readonly XmlPageFlow mFlow;
        private readonly BoxDocumentCompiler mCompiler;

        /// <param name="masterStylesheet">Stylesheet of the content (else the branding one).</param>
        public PageFlowRenderer(XmlPageFlow flow, ILanguageSkinProvider compiler, IUrl masterStylesheet, IUrl brandingStylesheet, object arg4, CssStylesheetsCache stylesheetsCache, object arg6)
        {
            mFlow = flow;
            mCompiler = new BoxDocumentCompiler();
            mCompiler.LanguageSkinProvider = compiler;
            mCompiler.StylesheetOverride = masterStylesheet ?? brandingStylesheet;
            mCompiler.StylesheetsCache = stylesheetsCache;
            mCompiler.ProcessVariables = false;
            mCompiler.LayoutSettings.DoQuickCompilerLayout = false;
        }

        public BoxLayoutSettings LayoutSettings
        {
            get { return mCompiler.LayoutSettings; }
        }

        public BoxLayout BoxLayout
        {
            get { return mCompiler.BoxLayout; }
        }

        public void Layout()
        {
            FrameXmlPageObject frame = mFlow.Frames[0];
            string xml = String.Format("<html xmlns:TorbeTra=\"{0}\"><head /><body>{1}</body></html>",
                TorbeTraConst.NamespaceUri, frame.Element.InnerXml);
            // The document's base URI is the layout file, so relative links in the frame resolve.
            string baseUri = new Uri(frame.Page.Document.SourceUrl.ToFileSystemPath()).AbsoluteUri;
            XmlDocument doc = new XmlDocument();
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings(), baseUri))
            {
                doc.Load(reader);
            }
            mCompiler.Layout(doc);
        }

        public void Dispose()
        {
            mCompiler.Dispose();
        }
    }
}
