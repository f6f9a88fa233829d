using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// A project on disk: the .flprj file and the folder it lies in. Links inside the project are
    /// project-relative ("/Content/Topic.htm" or "Content/Topic.htm").
    /// </summary>
    public class CatapultProject : IConditionTagProvider
    {
        private static readonly Regex sSchemeRegex = new Regex(@"^[A-Za-z][A-Za-z0-9+.\-]+:");

        private readonly XmlDocument mDocument;
        private readonly string mBasePath;
        private readonly Dictionary<string, XmlDocument> mXmlCache = new Dictionary<string, XmlDocument>();

        private CatapultProject(IUrl projectFile)
        {
            string path = projectFile.ToFileSystemPath();
            mDocument = new XmlDocument();
            mDocument.Load(path);
            mBasePath = Path.GetDirectoryName(Path.GetFullPath(path));
            BaseUrl = projectFile.ToFolder();
        }

        /// <summary>Opens the project file (.flprj).</summary>
        public static CatapultProject Open(IUrl projectFile)
        {
            return new CatapultProject(projectFile);
        }

        /// <summary>The project's folder (a folder URL).</summary>
        public IUrl BaseUrl { get; }

        /// <summary>Project-wide default page layout (project-relative link), or null.</summary>
        public string MasterPageLayout
        {
            get { return XmlNodeWrapper.GetAttributeString(mDocument.DocumentElement, "MasterPageLayout"); }
        }

        /// <summary>
        /// Resolves a project-relative link against BaseUrl; a fragment is kept, an absolute URL
        /// (with a scheme) is returned as it is.
        /// </summary>
        public IUrl ResolveLocalLink(string link)
        {
            if (String.IsNullOrEmpty(link))
                return null;
            if (HasScheme(link))
                return new Url(link);
            return ResolvePath(mBasePath, link.TrimStart('/'));
        }

        /// <summary>Same as ResolveLocalLink (TOC links used as map keys).</summary>
        public IUrl ResolveUrl(string link)
        {
            return ResolveLocalLink(link);
        }

        /// <summary>
        /// Background colour of a condition tag "Set.Tag" from Project/ConditionTagSets/Set.flcts;
        /// Color.Empty when the set, the tag or its colour is unknown.
        /// </summary>
        public Color GetConditionTagBackgroundColor(string tag)
        {
            int dot = tag.IndexOf('.');
            if (dot <= 0)
                return Color.Empty;
            XmlDocument set = LoadProjectXml("Project/ConditionTagSets/" + tag.Substring(0, dot) + ".flcts");
            string color = XmlNodeWrapper.GetAttributeString(FindChild(set?.DocumentElement, "ConditionTag", tag.Substring(dot + 1)), "BackgroundColor");
            if (String.IsNullOrEmpty(color))
                return Color.Empty;
            try
            {
                return ColorTranslator.FromHtml(color);
            }
            catch (Exception)
            {
                return Color.Empty;
            }
        }

        /// <summary>The target's MasterStylesheet resolved, or null when it has none.</summary>
        public IUrl GetMasterStylesheetUrl(CatapultTargetFile target)
        {
            return ResolveLocalLink(target.LookupAttribute("MasterStylesheet"));
        }

        /// <summary>
        /// Loads a project file by extension: a topic (htm/html/xhtml; a bad topic carries its
        /// XmlLoadException), a TOC (fltoc) or a target (fltar). Null when the file does not exist
        /// or is of another kind. The flag is not used. The file is read anew on each call.
        /// </summary>
        public CatapultFile TryLoadFile(IUrl url, bool flag)
        {
            IUrl fileUrl = url?.ToPathOnly();
            if (fileUrl == null || !fileUrl.DoesFileExist())
                return null;
            string extension = Path.GetExtension(fileUrl.ToFileSystemPath()).TrimStart('.').ToLowerInvariant();
            if (CatapultTopicFile.ExtensionList.Split(';').Contains(extension))
                return new CatapultTopicFile(this, fileUrl);
            if (extension == "fltoc")
                return new CatapultTocFile(this, fileUrl, LoadXml(fileUrl));
            if (extension == "fltar")
                return new CatapultTargetFile(this, fileUrl, LoadXml(fileUrl));
            return null;
        }

        /// <summary>Loads Project/Targets/name.fltar; throws FileNotFoundException when missing.</summary>
        public CatapultTargetFile LoadTarget(string name)
        {
            IUrl url = ResolveLocalLink("Project/Targets/" + name + ".fltar");
            CatapultTargetFile target = TryLoadFile(url, false) as CatapultTargetFile;
            if (target == null)
                throw new FileNotFoundException("Target not found: " + name, url.ToFileSystemPath());
            return target;
        }

        /// <summary>
        /// The target's Glossary, else every Project/Glossaries/*.flglo merged (an empty glossary
        /// when there is none).
        /// </summary>
        public CatapultGlossaryFile LoadMergedGlossary(CatapultTargetFile target)
        {
            string link = target?.LookupAttribute("Glossary");
            List<IUrl> files = String.IsNullOrEmpty(link) ? ListFiles("Project/Glossaries", "*.flglo") : new List<IUrl> { ResolveLocalLink(link) };
            return new CatapultGlossaryFile(this, files);
        }

        /// <summary>Value of variable name of the set Project/VariableSets/set.flvar, or null.</summary>
        internal string LookupVariableValue(string set, string name)
        {
            XmlDocument doc = LoadProjectXml("Project/VariableSets/" + set + ".flvar");
            return FindChild(doc?.DocumentElement, "Variable", name)?.InnerText;
        }

        /// <summary>The files of a project folder that match pattern, in name order.</summary>
        internal List<IUrl> ListFiles(string folder, string pattern)
        {
            string path = Path.Combine(mBasePath, folder);
            if (!Directory.Exists(path))
                return new List<IUrl>();
            return Directory.GetFiles(path, pattern).OrderBy(f => f, StringComparer.Ordinal).Select(f => (IUrl)new Url(f)).ToList();
        }

        /// <summary>A project XML file (cached), or null when it does not exist.</summary>
        private XmlDocument LoadProjectXml(string relativePath)
        {
            XmlDocument doc;
            if (!mXmlCache.TryGetValue(relativePath, out doc))
            {
                string path = Path.Combine(mBasePath, relativePath);
                if (File.Exists(path))
                    doc = LoadXml(new Url(path));
                mXmlCache[relativePath] = doc;
            }
            return doc;
        }

        /// <summary>Loads an XML file from its path, so that the document keeps its BaseURI.</summary>
        internal static XmlDocument LoadXml(IUrl url)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(url.ToFileSystemPath());
            return doc;
        }

        /// <summary>The child element named elementName whose Name attribute is name, or null.</summary>
        internal static XmlNode FindChild(XmlNode parent, string elementName, string name)
        {
            if (parent == null)
                return null;
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == elementName && XmlNodeWrapper.GetAttributeString(child, "Name") == name)
                    return child;
            }
            return null;
        }

        /// <summary>Splits a list at the separators, trimming the items and dropping empty ones.</summary>
        internal static StringList Split(string text, params char[] separators)
        {
            if (text == null)
                return new StringList();
            return new StringList(text.Split(separators).Select(s => s.Trim()).Where(s => s.Length > 0));
        }

        /// <summary>True when the link starts with a URL scheme (file:, http:, mailto: ...).</summary>
        internal static bool HasScheme(string link)
        {
            return sSchemeRegex.IsMatch(link);
        }

        /// <summary>Resolves a relative (%-escaped) link with optional fragment against a folder path.</summary>
        internal static Url ResolvePath(string folderPath, string link)
        {
            int hash = link.IndexOf('#');
            string path = Uri.UnescapeDataString(hash < 0 ? link : link.Substring(0, hash));
            Url url = new Url(Path.GetFullPath(Path.Combine(folderPath, path)));
            if (hash >= 0 && hash < link.Length - 1)
                url.PlainFragment = link.Substring(hash + 1);
            return url;
        }
    }
}
