using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// A project file held as an XML DOM: where it lives, its document and its project.
    /// </summary>
    public class CatapultFile
    {
        protected CatapultFile(CatapultProject project, IUrl sourceUrl, XmlDocument document)
        {
            Project = project;
            SourceUrl = sourceUrl;
            Document = document;
        }

        /// <summary>URL of the file (null for an in-memory file); a topic's Save writes here.</summary>
        public IUrl SourceUrl { get; set; }

        /// <summary>The file's DOM.</summary>
        public XmlDocument Document { get; }

        /// <summary>Root element of the DOM.</summary>
        public XmlNode XmlRoot
        {
            get { return Document.DocumentElement; }
        }

        /// <summary>The project the file belongs to.</summary>
        public CatapultProject Project { get; }
    }
}
