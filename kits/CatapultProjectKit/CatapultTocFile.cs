using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// A TOC (.fltoc): a CatapultToc root holding nested TocEntry elements.
    /// </summary>
    public class CatapultTocFile : CatapultFile
    {
        internal CatapultTocFile(CatapultProject project, IUrl sourceUrl, XmlDocument document)
            : base(project, sourceUrl, document)
        {
        }

        /// <summary>An empty in-memory TOC (no SourceUrl).</summary>
        public static CatapultTocFile CreateTemporary(CatapultProject project)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<CatapultToc/>");
            return new CatapultTocFile(project, null, document);
        }

        /// <summary>The entry's BreakType ("chapter", "pageLayout" ...), "none" when unset.</summary>
        public static string GetBreakType(XmlNode tocEntry)
        {
            string breakType = XmlNodeWrapper.GetAttributeString(tocEntry, "BreakType");
            return string.IsNullOrEmpty(breakType) ? "none" : breakType;
        }
    }
}
