using System;
using System.IO;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// An XHTML topic. Whitespace is kept; a topic whose XML cannot be read carries the error in
    /// XmlLoadException instead of throwing.
    /// </summary>
    public class CatapultTopicFile : CatapultFile
    {
        /// <summary>Extensions of topic files, for IUrl.HasExtensionIn.</summary>
        public static readonly string ExtensionList = "htm;html;xhtml";

        internal CatapultTopicFile(CatapultProject project, IUrl sourceUrl)
            : base(project, sourceUrl, new XmlDocument { XmlResolver = null, PreserveWhitespace = true })
        {
            try
            {
                Document.Load(sourceUrl.ToFileSystemPath());
            }
            catch (Exception e) when (e is XmlException || e is IOException || e is UnauthorizedAccessException)
            {
                XmlLoadException = e;
            }
        }

        /// <summary>The error met while loading the topic, or null.</summary>
        public Exception XmlLoadException { get; }

        /// <summary>
        /// Rewrites every relative href and src attribute (a, img, link, TorbeTra:xref ...) into an
        /// absolute file URL resolved against the topic's own folder, so that a copy saved
        /// elsewhere still points at the same files. Fragment-only, rooted and absolute links are
        /// left as they are.
        /// </summary>
        public void MakeAbsoluteLinks()
        {
            string folder = Path.GetDirectoryName(SourceUrl.ToFileSystemPath());
            foreach (XmlElement element in Document.GetElementsByTagName("*"))
            {
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    if (attribute.LocalName != "href" && attribute.LocalName != "src")
                        continue;
                    string link = attribute.Value;
                    if (link.Length == 0 || link[0] == '#' || link[0] == '/' || CatapultProject.HasScheme(link))
                        continue;
                    attribute.Value = CatapultProject.ResolvePath(folder, link).ToString();
                }
            }
        }

        /// <summary>Writes the DOM to SourceUrl.</summary>
        public void Save()
        {
            Document.Save(SourceUrl.ToFileSystemPath());
        }
    }
}
