using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlConditionsKit;
using TELTATRO.XmlFormatKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// Lays out an XHTML document (a topic, a template page or a fragment wrapped in a document)
    /// into boxes. The styles come from the default stylesheet and, after it, the stylesheets the
    /// document links in its head, or StylesheetOverride in their place.
    /// </summary>
    public class BoxDocumentCompiler : IDisposable
    {
        public BoxDocumentCompiler()
        {
            LayoutSettings = new BoxLayoutSettings();
        }

        /// <summary>The layout of the last Layout call (null before).</summary>
        public BoxLayout BoxLayout { get; private set; }

        public BoxDocument BoxDocument { get; private set; }

        public BoxLayoutSettings LayoutSettings { get; }

        /// <summary>The formatter the caller formats auto-numbers with.</summary>
        public XmlDocumentFormatter DocumentFormatter { get; set; }

        /// <summary>The stylesheet (the target's master stylesheet) used instead of the document's linked ones.</summary>
        public IUrl StylesheetOverride { get; set; }

        public string DefaultLanguage { get; set; }

        public ILanguageSkinProvider LanguageSkinProvider { get; set; }

        /// <summary>
        /// Set false where variables must stay variables (template pages, headers and footers);
        /// the layout always keeps them as Variable boxes, which the compiler converts.
        /// </summary>
        public bool ProcessVariables { get; set; }

        public IConditionTagProvider ConditionTagProvider { get; set; }

        /// <summary>Where stylesheets are loaded; a private cache is made when none is set.</summary>
        public CssStylesheetsCache StylesheetsCache { get; set; }

        /// <summary>Lays out the document; a previous layout is disposed.</summary>
        public void Layout(XmlDocument document)
        {
            if (BoxLayout != null)
                BoxLayout.Dispose();
            if (StylesheetsCache == null)
                StylesheetsCache = new CssStylesheetsCache();
            BoxDocument = new BoxDocument(document);
            BoxLayout = new BoxLayout(BoxDocument, new CssComputedStylesheet(CollectStylesheets(), LayoutSettings.Medium));
        }

        /// <summary>
        /// Removes the content that the applyer's conditions exclude from the document; with
        /// relayout the layout is then built again, so that no box is left of removed content.
        /// </summary>
        public void UpdateDocument(XmlConditionApplyer applyer, bool relayout)
        {
            if (applyer != null)
                applyer.ApplyConditions(BoxDocument.XmlDocument);
            if (relayout)
                Layout(BoxDocument.XmlDocument);
        }

        public void Dispose()
        {
            if (BoxLayout != null)
                BoxLayout.Dispose();
        }

        /// <summary>The default sheet, then StylesheetOverride or the stylesheets linked in the head.</summary>
        List<CssStylesheet> CollectStylesheets()
        {
            List<CssStylesheet> sheets = new List<CssStylesheet> { UserAgentStylesheet.Sheet };
            if (StylesheetOverride != null)
            {
                sheets.Add(StylesheetsCache.GetStylesheet(StylesheetOverride));
                return sheets;
            }
            foreach (XmlElement link in BoxDocument.XmlDocument.GetElementsByTagName("link"))
            {
                string href = link.GetAttribute("href");
                if (href.Length == 0 || !link.GetAttribute("rel").ToLowerInvariant().Split(' ').Contains("stylesheet"))
                    continue;
                Url url = new Url(href);
                sheets.Add(StylesheetsCache.GetStylesheet(BoxDocument.SourceUrl == null ? url : url.ToAbsolute(BoxDocument.SourceUrl)));
            }
            return sheets;
        }
    }
}
