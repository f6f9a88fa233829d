using System.Collections.Generic;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// One or more glossaries (.flglo) merged into a CatapultGlossary of GlossaryEntry elements
    /// (Terms/Term with SortAs, Definition with Link). The first entry of a term wins.
    /// </summary>
    public class CatapultGlossaryFile : CatapultFile
    {
        internal CatapultGlossaryFile(CatapultProject project, List<IUrl> files)
            : base(project, files.Count == 1 ? files[0] : null, new XmlDocument())
        {
            Document.LoadXml("<CatapultGlossary/>");
            Term2EntryMap = new Dictionary<string, XmlNode>();
            foreach (IUrl file in files)
            {
                foreach (XmlNode entry in CatapultProject.LoadXml(file).DocumentElement.SelectNodes("GlossaryEntry"))
                {
                    XmlNode copy = XmlRoot.AppendChild(Document.ImportNode(entry, true));
                    foreach (XmlNode term in copy.SelectNodes("Terms/Term"))
                    {
                        string text = term.InnerText.Trim();
                        if (text.Length > 0 && !Term2EntryMap.ContainsKey(text))
                            Term2EntryMap[text] = copy;
                    }
                }
            }
        }

        /// <summary>Term -> its GlossaryEntry element.</summary>
        public Dictionary<string, XmlNode> Term2EntryMap { get; }

        /// <summary>SortAs of the entry's first term; empty when unset.</summary>
        public static string GetSortAs(XmlNode entry)
        {
            return XmlNodeWrapper.GetAttributeString(entry.SelectSingleNode("Terms/Term"), "SortAs") ?? "";
        }

        /// <summary>Link of the definition; empty for an inline definition.</summary>
        public static string GetDefinitionLink(XmlNode entry)
        {
            return XmlNodeWrapper.GetAttributeString(entry["Definition"], "Link") ?? "";
        }

        /// <summary>Plain text of the definition.</summary>
        public static string GetDefinitionInnerText(XmlNode entry)
        {
            return entry["Definition"]?.InnerText ?? "";
        }

        /// <summary>Resolves a definition link (project-relative). The flag is not used.</summary>
        public IUrl ResolveLocalLink(string link, bool flag)
        {
            return Project.ResolveLocalLink(link);
        }
    }
}
