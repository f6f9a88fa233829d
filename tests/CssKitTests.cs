/*
 * Checks the CSS kit end to end: parsing stylesheets, the cascade that picks one declaration per
 * property, inheritance, typed property accessors, unit conversion and the stylesheet cache with
 * its imports. Sheet builds a computed stylesheet for one medium from two parsed sheets, a
 * user-agent sheet with no URL followed by the user sheet. Style loads the Topic markup afresh and
 * asks that computed sheet for the style of the element whose t attribute matches. The tests share
 * only the constant markup, except the cache test, which writes real files under the temp
 * directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class CssKitTests
    {
        /// <summary>
        /// Each element carries a t attribute so Style can pick it; p also has two classes, an id
        /// and an inline style so that specificity and style-attribute precedence can be tested,
        /// and the TorbeTra prefix is declared so the namespaced selector case has an element to
        /// match.
        /// </summary>
        const string Topic = "<html xmlns:TorbeTra='urn:teltatro:torbetra'><body><div class='note'>"
            + "<p t='p' class='a b' id='x' style='margin-left: 3pt'><span t='span'>s</span></p></div>"
            + "<TorbeTra:variable t='var'/><ul><li t='li'/></ul></body></html>";

        /// <summary>
        /// The user-agent sheet goes first and the user sheet second;
        /// FindUserRuleSearchesTheUserSheetsOfTheMedium relies on rules placed in uaCss not
        /// counting as user rules.
        /// </summary>
        static CssComputedStylesheet Sheet(string userCss, string medium = "print", string uaCss = "")
        {
            List<CssStylesheet> sheets = new List<CssStylesheet>
            {
                CssStylesheet.Parse(uaCss, null),
                CssStylesheet.Parse(userCss, new Url("/project/Styles.css"))
            };
            return new CssComputedStylesheet(sheets, medium);
        }

        static CssComputedStyle Style(string css, string t, string medium = "print")
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Topic);
            // The XPath is built by concatenation, so t must not contain a quote; every value used
            // here is a plain word.
            return Sheet(css, medium).GetStyle(doc.SelectSingleNode("//*[@t='" + t + "']"));
        }

        [Theory]
        [InlineData("p { color: red } p.a { color: blue }", "p", "color", "blue")]
        [InlineData("p.a { color: blue } p { color: red }", "p", "color", "blue")]
        [InlineData(".a.b { color: blue } #x { color: green }", "p", "color", "green")]
        [InlineData("p { color: red } p { color: blue }", "p", "color", "blue")]
        [InlineData("p { margin-left: 9pt }", "p", "margin-left", "3pt")]
        [InlineData("p { margin-left: 9pt !important }", "p", "margin-left", "9pt")]
        [InlineData("div.note p { color: red }", "p", "color", "red")]
        [InlineData("body > p { color: red }", "p", "color", null)]
        [InlineData("div > p span { color: red }", "span", "color", "red")]
        [InlineData("TorbeTra|variable { display: mc-variable }", "var", "display", "mc-variable")]
        [InlineData("* { widows: 3 }", "li", "widows", "3")]
        [InlineData("p:first-child, li { color: red }", "p", "color", null)]
        [InlineData("@media print { p { color: red } } @media screen { p { color: blue } }", "p", "color", "red")]
        [InlineData("@media screen, print { p { color: red } }", "p", "color", "red")]
        [InlineData("@media screen { p { color: blue } } @page { size: a4 }", "p", "color", null)]
        [InlineData("p { mc-heading-format: \"{A}; x\"; color: red }", "p", "mc-heading-format", "{A}; x")]
        [InlineData("/* p { color: red } */ p { margin: 1pt 2pt 3pt }", "p", "margin-bottom", "3pt")]
        [InlineData("p { border: 1px solid #000 }", "p", "border-left-style", "solid")]
        public void CascadePicksTheWinningDeclaration(string css, string t, string property, string expected)
        {
            // LookupString yields null when no declaration reaches the element, which the null
            // cases rely on.
            Assert.Equal(expected, Style(css, t).LookupString(property));
        }

        /// <summary>
        /// Color inherits from div to span, margin-top does not, mc-printer-page-size inherits from
        /// body down to var, and an explicit inherit copies the parent's 4pt.
        /// </summary>
        [Theory]
        [InlineData("div { color: red }", "span", "color", "red")]
        [InlineData("div { margin-top: 4pt }", "span", "margin-top", null)]
        [InlineData("body { mc-printer-page-size: a4 }", "var", "mc-printer-page-size", "a4")]
        [InlineData("div { margin-top: 4pt } p { margin-top: inherit }", "p", "margin-top", "4pt")]
        public void InheritedPropertiesComeFromTheParent(string css, string t, string property, string expected)
        {
            Assert.Equal(expected, Style(css, t).LookupString(property));
        }

        [Fact]
        public void FullyInheritedLookupsWalkTheAncestors()
        {
            CssComputedStyle span = Style("div { mc-footnote-position: endnote; display: block; mc-hyphenate: manual }", "span");
            // LookupFullyInheritedString walks up the ancestors even for display, which plain
            // LookupString does not inherit.
            Assert.Equal("block", span.LookupFullyInheritedString("display"));
            Assert.Null(span.LookupString("display"));
            // When no ancestor sets the property, the given default comes back.
            Assert.Equal("{n}", span.LookupFullyInheritedString("mc-footnote-format", "{n}"));
            Assert.Equal(CssHyphenate.Manual, ((CssValueExpressionItem)span.LookupFullyInherited("mc-hyphenate")).Token.ToHyphenate());
            Assert.Equal("2", Style("div { mc-toc-depth: 2 }", "p").LookupInheritedString("mc-toc-depth"));
        }

        /// <summary>
        /// The span has no font-size rule, so it takes p's computed size. With no CSS it is 12pt.
        /// 150% of 10pt gives 15 and 2em of 10pt gives 20. 16px at 0.75pt per px gives 12, large
        /// gives 12 × 1.2 = 14.4, and larger from the shorthand's 8pt gives 8 × 1.2 = 9.6.
        /// </summary>
        [Theory]
        [InlineData("", 12f)]
        [InlineData("body { font-size: 10pt } p { font-size: 150% }", 15f)]
        [InlineData("body { font-size: 10pt } p { font-size: 2em }", 20f)]
        [InlineData("p { font-size: 16px }", 12f)]
        [InlineData("p { font-size: large }", 14.4f)]
        [InlineData("body { font: bold 8pt Arial } p { font-size: larger }", 9.6f)]
        public void FontSizeResolvesAgainstTheParent(string css, float points)
        {
            Assert.Equal(points, new CssInheritedStyle(Style(css, "span")).FontSizePoints, 3);
        }

        /// <summary>
        /// A plain name maps to its enum value, but mc-proxy overrides display: block to Proxy, and
        /// run-in falls back to Inline.
        /// </summary>
        [Theory]
        [InlineData("display: list-item", CssDisplayType.ListItem)]
        [InlineData("display: table-cell", CssDisplayType.TableCell)]
        [InlineData("display: mc-footnote-link", CssDisplayType.FootnoteLink)]
        [InlineData("display: block; mc-proxy: toc", CssDisplayType.Proxy)]
        [InlineData("display: run-in", CssDisplayType.Inline)]
        public void DisplayNamesMapOntoTheEnum(string declarations, CssDisplayType expected)
        {
            Assert.Equal(expected, Style("li { " + declarations + " }", "li").DisplayType);
        }

        [Fact]
        public void TypedPropertiesParseTheirValues()
        {
            CssComputedStyle p = Style("p { list-style-type: upper-roman; color: #f00; font-weight: 700; text-transform: capitalize;"
                + " font-family: 'Times New Roman', serif; text-decoration: underline; mc-auto-number-position: mc-indent-first;"
                + " vertical-align: super; mc-heading-level: 2; line-height: 1.5 }", "p");
            Assert.Equal(CssListStyleType.UpperRomanNumeral, p.ListStyleType);
            // ToArgb includes the alpha byte, so it is masked off before comparing with red.
            Assert.Equal(0xFF0000, p.Color.ToArgb() & 0xFFFFFF);
            Assert.True(CssHelpers.IsBoldFontWeight(p.FontWeight));
            Assert.Equal(CssTextTransform.CapitalizeAllWords, p.TextTransform);
            Assert.Equal("Times New Roman", p.FontFamily1);
            Assert.Equal(CssDecoration.Line, p.TextDecorationUnderline);
            Assert.Equal(CssDecoration.None, p.TextDecorationOverline);
            Assert.Equal(CssAutoNumberPosition.mcIndentFirst, p.AutoNumberPosition);
            Assert.Equal(CssVerticalAlignKeyword.Super, p.VerticalAlign.Keyword);
            Assert.Equal(2, p.HeadingLevel);
            Assert.Equal(Unit.none, p.LineHeight.Unit);
            // With no rules, the accessors give an empty color, the Inherit enum values and a null
            // margin rather than defaults.
            CssComputedStyle li = Style("", "li");
            Assert.True(li.Color.IsEmpty);
            Assert.Equal(CssFontWeight.Inherit, li.FontWeight);
            Assert.Equal(CssDecoration.Inherit, li.TextDecorationLineThrough);
            Assert.Null(li.MarginTop);
            // Integer and percentage channels can mix: 128 becomes 0x80 and 100% becomes 0xFF.
            Assert.Equal(0x0080FF, CssHelpers.ParseColor("rgb(0, 128, 100%)").ToArgb() & 0xFFFFFF);
        }

        /// <summary>
        /// The No and Neither values keep the element's style attribute (5pt), while Yes and
        /// Paragraph skip it, so the p.Index1 rule's 1pt wins.
        /// </summary>
        [Theory]
        [InlineData(CssSkipLocalStyle.No, "5pt")]
        [InlineData(CssSkipLocalStyle.Neither, "5pt")]
        [InlineData(CssSkipLocalStyle.Yes, "1pt")]
        [InlineData(CssSkipLocalStyle.Paragraph, "1pt")]
        public void UncachedStylesSkipTheStyleAttributeOnlyWhenAsked(CssSkipLocalStyle skip, string expected)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<p class='Index1' style='margin-top: 5pt'/>");
            CssComputedStyle style = Sheet("p.Index1 { margin-top: 1pt }").GetUncachedStyle(doc.DocumentElement, doc.DocumentElement, skip);
            Assert.Equal(expected, new CssComputedStyle(style, true).MarginTop.ToString());
        }

        [Fact]
        public void FindUserRuleSearchesTheUserSheetsOfTheMedium()
        {
            CssSelectorItem item = new CssSelectorItem("span", "FootnoteNumber");
            Assert.NotNull(Sheet("@media print { span.FootnoteNumber { color: red } }", "screen").FindUserRule("print", item));
            Assert.Null(Sheet("@media print { span.FootnoteNumber { color: red } }").FindUserRule("screen", item));
            Assert.Null(Sheet("div span.FootnoteNumber { color: red }").FindUserRule("print", item));
            Assert.Null(Sheet("", "print", "span.FootnoteNumber { color: red }").FindUserRule("print", item));
        }

        /// <summary>
        /// 1in is 72pt, 12px is 9pt, 2.54cm is 72pt, 1pc is 12pt and 2em is 24pt. Spaces before the
        /// unit are dropped, a trailing ".0" is dropped, and the inch mark renders as "in". 50%
        /// comes out as 234 points.
        /// </summary>
        [Theory]
        [InlineData("1in", 72f, "1in")]
        [InlineData("12 px", 9f, "12px")]
        [InlineData("2.54cm", 72f, "2.54cm")]
        [InlineData("1pc", 12f, "1pc")]
        [InlineData("0.5\"", 36f, "0.5in")]
        [InlineData("12.0 pt", 12f, "12pt")]
        [InlineData("2em", 24f, "2em")]
        [InlineData("50%", 234f, "50%")]
        public void ValuesConvertBetweenUnits(string text, float points, string rendered)
        {
            Value value = new Value(text);
            Assert.Equal(points, value.GetPointValue(), 3);
            Assert.Equal(rendered, value.ToString());
        }

        /// <summary>
        /// Asking twice for the same URL returns the same instance, and a missing file yields null.
        /// main.css imports base.css for every medium but screen.css only for screen. Under print,
        /// color is blue because main's own rule follows the imports, and margin-top is base's 2pt,
        /// not screen's 8pt.
        /// </summary>
        [Fact]
        public void CacheFollowsImports()
        {
            string dir = Path.Combine(Path.GetTempPath(), "csskit-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "main.css"), "@import url('sub/base.css'); @import \"sub/screen.css\" screen; p { color: blue }");
            File.WriteAllText(Path.Combine(dir, "sub", "base.css"), "p { color: red; margin-top: 2pt }");
            File.WriteAllText(Path.Combine(dir, "sub", "screen.css"), "p { margin-top: 8pt }");
            CssStylesheetsCache cache = new CssStylesheetsCache();
            CssStylesheet main = cache.GetStylesheet(new Url(Path.Combine(dir, "main.css")));
            Assert.Same(main, cache.GetStylesheet(new Url(Path.Combine(dir, "main.css"))));
            Assert.Null(cache.GetStylesheet(new Url(Path.Combine(dir, "missing.css"))));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<p/>");
            CssComputedStyle style = new CssComputedStylesheet(new List<CssStylesheet> { main }, "print").GetStyle(doc.DocumentElement);
            Assert.Equal("blue", style.LookupString("color"));
            Assert.Equal("2pt", style.LookupString("margin-top"));
            Directory.Delete(dir, true);
        }
    }
}
