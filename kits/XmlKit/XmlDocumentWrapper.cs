using System.Xml;

namespace TELTATRO.XmlKit
{
    /// <summary>XmlDocument helpers.</summary>
    public static class XmlDocumentWrapper
    {
        /// <summary>
        /// Creates an element of the document. A prefix ("TorbeTra:x") takes the namespace the
        /// document element binds it to (TorbeTraConst.NamespaceUri for TorbeTra when unbound); a
        /// plain name takes the document's default namespace.
        /// </summary>
        public static XmlNode CreateElement(XmlDocument doc, string name)
        {
            int colon = name.IndexOf(':');
            string prefix = colon < 0 ? "" : name.Substring(0, colon);
            return doc.CreateElement(name, XmlNodeWrapper.LookupNamespace(doc.DocumentElement, prefix));
        }
    }
}
