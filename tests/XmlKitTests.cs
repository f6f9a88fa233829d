/*
 * Unit tests pin down how the XmlKit attribute readers and element creators behave, by parsing
 * small inline XML strings into elements and checking the values or namespaces returned.
 */
using System.Xml;
using TELTATRO.XmlKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class XmlKitTests
    {
        /// <summary>
        /// Parses the markup into a fresh document and returns its root, so each case works on its
        /// own document.
        /// </summary>
        private static XmlElement Element(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        /// <summary>
        /// A missing or empty attribute yields the given default, a present value keeps its
        /// surrounding spaces, and a prefixed name resolves through its declared namespace.
        /// </summary>
        [Theory]
        [InlineData("<p/>", "class", "dflt", "dflt")]
        [InlineData("<p class=''/>", "class", "dflt", "dflt")]
        [InlineData("<p class=' a b '/>", "class", "dflt", " a b ")]
        [InlineData("<p xmlns:TorbeTra='urn:teltatro:torbetra' TorbeTra:autonum='1.'/>", "TorbeTra:autonum", null, "1.")]
        public void ExtendedGetAttributeStringDefaultsEmptyAndKeepsText(string xml, string name, string dflt, string expected)
        {
            Assert.Equal(expected, XmlNodeWrapper.GetAttributeString(Element(xml), name, dflt, true, null, true));
        }

        /// <summary>
        /// Each row reads one attribute four ways; the number falls back to 1 for missing, empty or
        /// non-numeric text, ' 7 ' parses to 7, and only the 'True' row gives a true flag.
        /// </summary>
        [Theory]
        [InlineData("<e/>", null, "", 1, false)]
        [InlineData("<e a=''/>", "", "", 1, false)]
        [InlineData("<e a='x'/>", "x", "x", 1, false)]
        [InlineData("<e a=' 7 '/>", " 7 ", " 7 ", 7, false)]
        [InlineData("<e a='True'/>", "True", "True", 1, true)]
        public void AttributeReadersFallBackToDefaults(string xml, string plain, string withDefault, int number, bool flag)
        {
            XmlElement e = Element(xml);
            Assert.Equal(plain, XmlNodeWrapper.GetAttributeString(e, "a"));
            Assert.Equal(withDefault, e.GetAttributeString("a", ""));
            Assert.Equal(number, e.GetAttributeInt("a", 1));
            Assert.Equal(flag, XmlNodeWrapper.GetAttributeBool(e, "a"));
        }

        [Fact]
        public void CreatedTorbeTraElementsCarryTheirNamespace()
        {
            XmlElement topic = Element("<html xmlns:TorbeTra='urn:teltatro:torbetra'><p>a <TorbeTra:variable name='v'/></p></html>");
            XmlNode block = XmlDocumentWrapper.CreateElement(topic.OwnerDocument, TorbeTraConst.FootnoteBlock_Tag);
            block.InnerXml = topic.FirstChild.CloneNode(true).InnerXml;
            XmlNodeCreator creator = new XmlNodeCreator(TorbeTraConst.EndnoteBlock_Tag);
            creator.SetAttribute("TorbeTra:conditions", "Default.Print");
            creator.Node.InnerXml = block.OuterXml;
            // Reparsing the serialized markup in a new document shows the namespace declarations
            // were written out, not only held on the node objects.
            XmlElement copy = Element(creator.Node.OuterXml);
            Assert.Equal(TorbeTraConst.NamespaceUri, copy.NamespaceURI);
            Assert.Equal("Default.Print", copy.GetAttribute("conditions", TorbeTraConst.NamespaceUri));
            // FirstChild is the footnote block, and its LastChild is the copied variable element.
            Assert.Equal(TorbeTraConst.NamespaceUri, copy.FirstChild.LastChild.NamespaceURI);
            Assert.Equal("", XmlDocumentWrapper.CreateElement(topic.OwnerDocument, "span").NamespaceURI);
        }

    }
}
