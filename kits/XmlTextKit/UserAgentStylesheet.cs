/*
 * Holds the built-in CSS that every layout starts from, parsed once into a shared sheet when the
 * class is first used. Its rules give HTML elements their usual block, inline, list and table
 * display types and default margins, fonts and decorations. They map each TorbeTra element to a
 * display type the box builder picks a box kind by, such as block with an mc-proxy value for the
 * proxy elements.
 */
using TELTATRO.CssKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// The default stylesheet under every layout: display types of the HTML and TorbeTra
    /// elements and the usual rendering of HTML elements. Topic stylesheets come after it.
    /// </summary>
    internal static class UserAgentStylesheet
    {
        /// <summary>
        /// Rules in brief: head, script, style and similar elements get display none and so become
        /// boxes outside the flow. Table parts get the table display types, so table, row and cell
        /// boxes are built from them; td and th get 1px padding, which
        /// TableCellBlockBox.ComputePadding reads on every side. Heading sizes and margins are in
        /// em and so follow the font size; ol, ul, dd and blockquote indent by 40px, read through
        /// BoxStyle.Margin. The popup, text-popup and drop-down bodies get mc-topic, kept out of
        /// the visible flow. Each TorbeTra proxy element is a block whose mc-proxy value names what
        /// it stands for (toc, index, glossary, menu and so on); header and footer proxies use
        /// their own display types. Selectors with the TorbeTra| prefix match elements in that
        /// namespace only.
        /// </summary>
        const string Text = @"
html, body, div, p, h1, h2, h3, h4, h5, h6, ol, ul, dl, dt, dd, blockquote, pre, address, center, hr,
form, fieldset, figure, figcaption, header, footer, section, article, aside, nav, main,
TorbeTra|bodyProxy, TorbeTra|dropDown, TorbeTra|dropDownHead,
TorbeTra|footnoteBlock, TorbeTra|endnoteBlock, TorbeTra|footnotesBlock { display: block }
head, title, meta, link, style, script, base, param, area, map { display: none }
li { display: list-item }
table { display: table }
caption { display: table-caption }
thead { display: table-header-group }
tbody { display: table-row-group }
tfoot { display: table-footer-group }
tr { display: table-row }
td, th { display: table-cell; padding: 1px }
col { display: table-column }
colgroup { display: table-column-group }
html { mc-footnote-position: page }
h1 { font-size: 2em; margin-top: 0.67em; margin-bottom: 0.67em; mc-heading-level: 1 }
h2 { font-size: 1.5em; margin-top: 0.83em; margin-bottom: 0.83em; mc-heading-level: 2 }
h3 { font-size: 1.17em; margin-top: 1em; margin-bottom: 1em; mc-heading-level: 3 }
h4 { margin-top: 1.33em; margin-bottom: 1.33em; mc-heading-level: 4 }
h5 { font-size: 0.83em; margin-top: 1.67em; margin-bottom: 1.67em; mc-heading-level: 5 }
h6 { font-size: 0.67em; margin-top: 2.33em; margin-bottom: 2.33em; mc-heading-level: 6 }
h1, h2, h3, h4, h5, h6, th, b, strong { font-weight: bold }
p, blockquote, ol, ul, dl, pre { margin-top: 1em; margin-bottom: 1em }
ol, ul, dd, blockquote { margin-left: 40px }
ol { list-style-type: decimal }
ul { list-style-type: disc }
i, em, cite, var, address { font-style: italic }
pre, code, tt, kbd, samp { font-family: monospace }
pre { white-space: pre }
u, ins { text-decoration: underline }
s, strike, del { text-decoration: line-through }
sub { vertical-align: sub }
sup, .FootnoteNumber { vertical-align: super }
p.IndexHeading { mc-heading-format: '{A}' }
iframe, object, embed { display: mc-misc-frame }
video, TorbeTra|slideshow { display: mc-video }
TorbeTra|variable { display: mc-variable }
TorbeTra|keyword { display: mc-index }
TorbeTra|concept { display: mc-concept }
TorbeTra|xref { display: mc-xref }
TorbeTra|footnote { display: mc-footnote-link }
TorbeTra|expandingBody { display: mc-snippet }
TorbeTra|popupBody, TorbeTra|textPopupBody, TorbeTra|dropDownBody { display: mc-topic }
TorbeTra|conceptLink { display: mc-concept-link }
TorbeTra|keywordLink { display: mc-keyword-link }
TorbeTra|relatedTopics { display: mc-related-topics-link }
TorbeTra|shortcut { display: mc-shortcuts-link }
TorbeTra|pageHeader { display: mc-mdoc-header-proxy }
TorbeTra|pageFooter { display: mc-mdoc-footer-proxy }
TorbeTra|tocProxy { display: block; mc-proxy: toc }
TorbeTra|indexProxy { display: block; mc-proxy: index }
TorbeTra|glossaryProxy { display: block; mc-proxy: glossary }
TorbeTra|miniTocProxy { display: block; mc-proxy: mini-toc }
TorbeTra|relationshipsProxy { display: block; mc-proxy: relationships }
TorbeTra|listOfProxy { display: block; mc-proxy: list-of }
TorbeTra|conceptsProxy { display: block; mc-proxy: concepts }
TorbeTra|endnotesProxy { display: block; mc-proxy: endnotes }
TorbeTra|topicToolbarProxy { display: block; mc-proxy: topic-toolbar }
TorbeTra|searchBarProxy { display: block; mc-proxy: searchbar }
TorbeTra|menuProxy { display: block; mc-proxy: menu }
TorbeTra|searchResultsProxy { display: block; mc-proxy: searchresults }
TorbeTra|centralAccountProxy { display: block; mc-proxy: centralaccount }
";

        /// <summary>The parsed sheet (no SourceUrl: it is not one of the user stylesheets).</summary>
        internal static readonly CssStylesheet Sheet = CssStylesheet.Parse(Text, null);
    }
}
