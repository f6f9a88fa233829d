using System.Xml;

namespace TELTATRO.XmlKit
{
    /// <summary>Creates a detached element (in a scratch document that binds the TorbeTra prefix), e.g. for style look-ups.</summary>
    public class XmlNodeCreator
    {
        public XmlNodeCreator(string elementName)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<html xmlns:TorbeTra=\"" + TorbeTraConst.NamespaceUri + "\"/>");
            Node = XmlDocumentWrapper.CreateElement(doc, elementName);
        }

        /// <summary>The text escaped for XML.</summary>
        public static string ToXmlText(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        public void SetAttribute(string name, string value)
        {
            XmlNodeWrapper.SetAttribute(Node, name, value);
        }

        public XmlNode Node { get; }
    }
}
