using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// An index keyword element (&lt;TorbeTra:keyword term="Animals:Dogs;Cats"/&gt;): ';' separates
    /// terms, ':' separates the levels of a term.
    /// </summary>
    public class XmlIndexKeywordWrapper
    {
        private readonly XmlNode mNode;

        public XmlIndexKeywordWrapper(XmlNode node)
        {
            mNode = node;
        }

        /// <summary>The terms of the element's term attribute.</summary>
        public StringList Terms
        {
            get { return CatapultProject.Split(XmlNodeWrapper.GetAttributeString(mNode, "term"), ';'); }
        }

        /// <summary>The level path of a term.</summary>
        public StringList GetLevels(string term)
        {
            return CatapultProject.Split(term, ':');
        }
    }
}
