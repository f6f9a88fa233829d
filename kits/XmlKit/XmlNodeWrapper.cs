using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace TELTATRO.XmlKit
{
    /// <summary>Attribute and child helpers for XML nodes (static and extension forms).</summary>
    public static class XmlNodeWrapper
    {
        /// <summary>The attribute's value, or null when absent.</summary>
        public static string GetAttributeString(XmlNode node, string name)
        {
            return GetAttributeString(node, name, null);
        }

        /// <summary>The attribute's value, or defaultValue when the node has no such attribute.</summary>
        public static string GetAttributeString(this XmlNode node, string name, string defaultValue)
        {
            XmlAttribute attr = node?.Attributes?[name];
            return attr == null ? defaultValue : attr.Value;
        }

        /// <summary>
        /// The attribute's value, or defaultValue when absent (or empty, with emptyIsDefault).
        /// namespaceUri null matches the qualified name; else the local name in that namespace.
        /// keepRawText keeps the value as it is; false trims it.
        /// </summary>
        public static string GetAttributeString(XmlNode node, string name, string defaultValue, bool emptyIsDefault, string namespaceUri, bool keepRawText)
        {
            XmlAttribute attr = namespaceUri == null ? node?.Attributes?[name] : node?.Attributes?[name.Substring(name.IndexOf(':') + 1), namespaceUri];
            string value = attr == null ? null : keepRawText ? attr.Value : attr.Value.Trim();
            return value == null || (emptyIsDefault && value.Length == 0) ? defaultValue : value;
        }

        /// <summary>The attribute as an integer, or defaultValue when absent or not a number.</summary>
        public static int GetAttributeInt(this XmlNode node, string name, int defaultValue)
        {
            int value;
            string text = GetAttributeString(node, name, null);
            return text != null && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <summary>True when the attribute is "true" (any case) or "1"; false otherwise or when absent.</summary>
        public static bool GetAttributeBool(XmlNode node, string name)
        {
            string text = GetAttributeString(node, name, "").Trim();
            return text == "1" || string.Equals(text, "true", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Sets an attribute of an element; a prefixed name ("TorbeTra:x") gets the prefix's namespace.</summary>
        public static void SetAttribute(this XmlNode node, string name, string value)
        {
            XmlElement element = (XmlElement)node;
            int colon = name.IndexOf(':');
            if (colon < 0)
            {
                element.SetAttribute(name, value);
                return;
            }
            string prefix = name.Substring(0, colon);
            XmlAttribute attr = element.OwnerDocument.CreateAttribute(prefix, name.Substring(colon + 1), LookupNamespace(element, prefix));
            attr.Value = value;
            element.SetAttributeNode(attr);
        }

        /// <summary>Sets an attribute; with removeWhenEmpty a null or empty value removes it instead.</summary>
        public static void SetAttributeString(XmlNode node, string name, string value, bool removeWhenEmpty)
        {
            if (removeWhenEmpty && string.IsNullOrEmpty(value))
            {
                ((XmlElement)node).RemoveAttribute(name);
            }
            else
            {
                SetAttribute(node, name, value);
            }
        }

        /// <summary>
        /// Replaces the element with a new element of the given name that takes over its attributes
        /// and children (in its parent too, when it has one); returns the new element.
        /// </summary>
        public static XmlNode ReplaceName(XmlNode node, string newName)
        {
            XmlNode replacement = XmlDocumentWrapper.CreateElement(node.OwnerDocument, newName);
            foreach (XmlAttribute attr in node.Attributes)
            {
                replacement.Attributes.Append((XmlAttribute)attr.CloneNode(true));
            }
            while (node.FirstChild != null)
            {
                replacement.AppendChild(node.FirstChild);
            }
            node.ParentNode?.ReplaceChild(replacement, node);
            return replacement;
        }

        /// <summary>The child elements with the qualified name.</summary>
        public static XmlNodeList LookupChildren(XmlNode node, string name)
        {
            return node.SelectNodes("*[name()='" + name + "']");
        }

        /// <summary>The first descendant element with the qualified name, or null.</summary>
        public static XmlNode LookupDecendant(XmlNode node, string name)
        {
            return node.SelectSingleNode(".//*[name()='" + name + "']");
        }

        /// <summary>Parses the XML fragment, appends its nodes as children and returns them.</summary>
        public static IList<XmlNode> AppendChildren(this XmlNode node, string xml)
        {
            XmlDocumentFragment fragment = node.OwnerDocument.CreateDocumentFragment();
            fragment.InnerXml = xml;
            List<XmlNode> added = fragment.ChildNodes.Cast<XmlNode>().ToList();
            node.AppendChild(fragment);
            return added;
        }

        /// <summary>The namespace bound to the prefix at the node ("" for none); TorbeTra falls back to TorbeTraConst.NamespaceUri.</summary>
        internal static string LookupNamespace(XmlNode node, string prefix)
        {
            string ns = node == null ? "" : node.GetNamespaceOfPrefix(prefix);
            return string.IsNullOrEmpty(ns) && prefix == "TorbeTra" ? TorbeTraConst.NamespaceUri : ns ?? "";
        }
    }
}
