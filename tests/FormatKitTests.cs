/*
 * Tests the auto-number formatter, the format-string tokenizer and condition filtering. Number
 * wraps a body fragment in an html shell, computes styles from the Css constant for print, and
 * runs FormatAutoNumbers over the document. It returns the body's child elements in document
 * order, so assertions index them by position. SetAttributes decides whether each number lands in
 * a TorbeTra:autonum attribute or in text inserted as the element's first child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlConditionsKit;
using TELTATRO.XmlFormatKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class FormatKitTests
    {
        /// <summary>
        /// The part before the colon names a counter series (H, L, R). {n+} steps a counter and {n}
        /// shows it, so h2 prints h1's count and then its own. {a+}, {A+}, {r+} and {R+} step and
        /// print as letters or roman numerals, and {n=10} sets the L count.
        /// </summary>
        private const string Css =
            "h1 { mc-auto-number-format: 'H:{n+}{ =0}'; }\n" +
            "h2 { mc-auto-number-format: 'H:{n}.{n+} '; }\n" +
            "p.a { mc-auto-number-format: 'L:{a+}'; }\n p.A { mc-auto-number-format: 'L:{A+}'; }\n" +
            "p.r { mc-auto-number-format: 'R:{r+}'; }\n p.R { mc-auto-number-format: 'R:{R+}'; }\n" +
            "p.set { mc-auto-number-format: 'L:{n=10}'; }\n";

        private static List<XmlElement> Number(string body, bool setAttributes)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<html xmlns:TorbeTra='urn:teltatro:torbetra'><body>" + body + "</body></html>");
            CssStylesheet sheet = CssStylesheet.Parse(Css, new Url("/work/a.css"));
            CssComputedStylesheet computed = new CssComputedStylesheet(new List<CssStylesheet> { sheet }, "print");
            XmlDocumentFormatter formatter = new XmlDocumentFormatter();
            formatter.SetAttributes = setAttributes;
            formatter.FormatAutoNumbers(doc, null, computed);
            return doc.SelectNodes("//body/*").Cast<XmlElement>().ToList();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FormatAutoNumbers_CountsPerSeriesPositionAndResets(bool setAttributes)
        {
            // The h2 count restarts after each h1, giving 1.1, 1.2 and then 2.1; h2's trailing
            // space is kept in the output.
            List<XmlElement> elements = Number("<h1>A</h1><h2>B</h2><h2>C</h2><h1>D</h1><h2>E</h2>", setAttributes);
            string[] expected = { "1", "1.1 ", "1.2 ", "2", "2.1 " };
            for (int i = 0; i < expected.Length; i++)
            {
                if (setAttributes)
                {
                    // The attribute is found both by its namespace URI and by its prefixed name.
                    Assert.Equal(expected[i], elements[i].GetAttribute("autonum", "urn:teltatro:torbetra"));
                    Assert.Equal(expected[i], elements[i].GetAttribute("TorbeTra:autonum"));
                }
                else
                {
                    Assert.False(elements[i].HasAttribute("TorbeTra:autonum"));
                    // Without attributes, the number becomes the element's first child text node.
                    Assert.Equal(expected[i], elements[i].FirstChild.Value);
                }
            }
        }

        /// <summary>
        /// Letters roll over past z, so the 28th is "ab" (26 + 2). Roman numerals come out lower or
        /// upper case by the format, e.g. ix for 9 and XIV for 14.
        /// </summary>
        [Theory]
        [InlineData("a", 28, "ab")]
        [InlineData("A", 3, "C")]
        [InlineData("r", 9, "ix")]
        [InlineData("R", 14, "XIV")]
        public void FormatAutoNumbers_LettersAndRoman(string cls, int count, string last)
        {
            string body = string.Concat(Enumerable.Repeat("<p class='" + cls + "'>x</p>", count));
            Assert.Equal(last, Number(body, true).Last().GetAttribute("TorbeTra:autonum"));
        }

        [Fact]
        public void FormatAutoNumbers_SetValueContinuesInOtherKinds()
        {
            // The set value 10 carries into the next step of the same L series, printed as the
            // 11th capital letter, K.
            List<XmlElement> elements = Number("<p class='set'>x</p><p class='A'>y</p>", true);
            Assert.Equal("10", elements[0].GetAttribute("TorbeTra:autonum"));
            Assert.Equal("K", elements[1].GetAttribute("TorbeTra:autonum"));
        }

        /// <summary>
        /// Braced text becomes a Command and the text between braces a Text token. A series prefix
        /// before a colon splits into Text plus a CommandSeparator, and an unclosed brace stays
        /// plain text. An End token always closes the list.
        /// </summary>
        [Theory]
        [InlineData("{chapnum}.{page}", "Command:{chapnum}|Text:.|Command:{page}|End:")]
        [InlineData("Page {page} of {pagecount}", "Text:Page |Command:{page}|Text: of |Command:{pagecount}|End:")]
        [InlineData("H1:{n}.{n+}", "Text:H1|CommandSeparator::|Command:{n}|Text:.|Command:{n+}|End:")]
        [InlineData("Step 1: {n+} {open", "Text:Step 1: |Command:{n+}|Text: {open|End:")]
        public void TokenCollection_Parse(string format, string expected)
        {
            // TokenCollection is disposable, so it is parsed and read inside a using block.
            using (TokenCollection tc = TokenCollection.Create(format))
            {
                tc.Parse();
                Assert.Equal(expected, string.Join("|", tc.Tokens.Select(t => t.TokenType + ":" + t.Text)));
            }
        }

        /// <summary>
        /// An element is removed when any of its conditions is excluded, matching
        /// case-insensitively (default.draft drops c), but the root's own Draft condition does not
        /// remove the root. Only b and d survive, and a survivor keeps its conditions attribute.
        /// </summary>
        [Fact]
        public void ApplyConditions_RemovesExcludedDescendantsOnly()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<div xmlns:TorbeTra='urn:teltatro:torbetra' TorbeTra:conditions='Default.Draft'>" +
                "<p TorbeTra:conditions='Default.Print; Default.ScreenOnly'>a</p>" +
                "<p TorbeTra:conditions='Default.Print'>b<span TorbeTra:conditions='default.draft'>c</span></p>" +
                "<p>d</p></div>");
            new XmlConditionApplyer(new[] { "Default.ScreenOnly", "Default.Draft" }, false).ApplyConditions(doc.DocumentElement);

            Assert.Equal("bd", doc.DocumentElement.InnerText);
            Assert.Equal("Default.Print", ((XmlElement)doc.DocumentElement.FirstChild).GetAttribute("TorbeTra:conditions"));
        }

    }
}
