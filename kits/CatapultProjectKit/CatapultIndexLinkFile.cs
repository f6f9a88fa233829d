using System.Collections.Generic;
using System.Xml;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// The project's index links (Project/Advanced/*.flilk): IndexLink elements with Term,
    /// LinkedTerm and Type ("See" or "SeeAlso"), grouped by Term.
    /// </summary>
    public class CatapultIndexLinkFile
    {
        private CatapultIndexLinkFile(XmlDocument document)
        {
            Nodes = document.DocumentElement.ChildNodes;
            SeeTermMap = new Dictionary<string, CustomXmlNodeList>();
            SeeAlsoTermMap = new Dictionary<string, CustomXmlNodeList>();
            foreach (XmlNode link in Nodes)
            {
                string term = XmlNodeWrapper.GetAttributeString(link, "Term");
                if (string.IsNullOrEmpty(term))
                    continue;
                Dictionary<string, CustomXmlNodeList> map = XmlNodeWrapper.GetAttributeString(link, "Type") == "SeeAlso" ? SeeAlsoTermMap : SeeTermMap;
                CustomXmlNodeList links;
                if (!map.TryGetValue(term, out links))
                    map[term] = links = new CustomXmlNodeList();
                links.Add(link);
            }
        }

        /// <summary>
        /// Collects the IndexLink elements of every Project/Advanced/*.flilk. The links apply to
        /// every language.
        /// </summary>
        public static CatapultIndexLinkFile CompileLanguageFiles(CatapultProject project, string language)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<CatapultIndexLinks/>");
            foreach (var file in project.ListFiles("Project/Advanced", "*.flilk"))
            {
                foreach (XmlNode link in CatapultProject.LoadXml(file).DocumentElement.SelectNodes("IndexLink"))
                    document.DocumentElement.AppendChild(document.ImportNode(link, true));
            }
            return new CatapultIndexLinkFile(document);
        }

        /// <summary>All IndexLink elements.</summary>
        public XmlNodeList Nodes { get; }

        /// <summary>Term -> its "SeeAlso" links.</summary>
        public Dictionary<string, CustomXmlNodeList> SeeAlsoTermMap { get; }

        /// <summary>Term -> its "See" links.</summary>
        public Dictionary<string, CustomXmlNodeList> SeeTermMap { get; }
    }
}
