using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// The document a layout is built from.
    /// </summary>
    public class BoxDocument
    {
        internal BoxDocument(XmlDocument document)
        {
            XmlDocument = document;
            SourceUrl = string.IsNullOrEmpty(document.BaseURI) ? null : new Url(document.BaseURI);
        }

        /// <summary>The URL the document was loaded from (its BaseURI); null when it has none.</summary>
        public IUrl SourceUrl { get; }

        public XmlDocument XmlDocument { get; }
    }
}
