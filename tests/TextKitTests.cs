/*
 * Lays out XHTML with BoxDocumentCompiler and inspects the resulting box tree. It checks display
 * types, styles, whitespace in text boxes, lists, preformatted text, auto-numbering, hidden
 * elements, table rows, columns, spans and padding, proxies, and conditions before and after
 * filtering. It also checks how characters are sorted into language sets. LayoutTopic lays out the
 * textkit Topic.htm for print with an optional master stylesheet, and LayoutXml wraps a body
 * fragment in a page that declares the TorbeTra prefix. Find returns the first box in the layout
 * with a given source name.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlConditionsKit;
using TELTATRO.XmlTextKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class TextKitTests
    {
        static readonly string sData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "textkit");

        /// <summary>
        /// With master null the topic's linked stylesheet is used; given a master, that stylesheet
        /// replaces it. The caller disposes the returned compiler.
        /// </summary>
        static BoxDocumentCompiler LayoutTopic(IUrl master = null)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(sData, "Topic.htm"));
            BoxDocumentCompiler comp = new BoxDocumentCompiler { StylesheetOverride = master };
            // The medium must be set before Layout so that print rules apply.
            comp.LayoutSettings.Medium = "print";
            comp.Layout(doc);
            return comp;
        }

        static BoxLayout LayoutXml(string body)
        {
            XmlDocument doc = new XmlDocument();
            // The TorbeTra prefix is declared on html, so fragments can use prefixed elements;
            // without it LoadXml would reject them.
            doc.LoadXml("<html xmlns:TorbeTra=\"urn:teltatro:torbetra\"><head/><body>" + body + "</body></html>");
            BoxDocumentCompiler comp = new BoxDocumentCompiler();
            comp.Layout(doc);
            // Only the box layout is returned, and this compiler is never disposed.
            return comp.BoxLayout;
        }

        static IBox Find(BoxLayout layout, string name)
        {
            // First throws when no box has that name, which fails the test at the lookup.
            return layout.Boxes.First(b => b.SourceName == name);
        }

        [Fact]
        public void TopicGivesTheBoxesTheCompilerWalks()
        {
            using (BoxDocumentCompiler comp = LayoutTopic())
            {
                BoxLayout layout = comp.BoxLayout;
                Assert.IsType<BlockBox>(layout.RootBox);
                Assert.Equal("body", layout.RootBox.BodyBox.SourceName);
                IBox h1 = Find(layout, "h1");
                Assert.Equal(1, h1.GetStyle().HeadingLevel);
                // Single requires the h1 to have exactly one child box, which holds its text.
                Assert.Equal("Getting Started", ((BaseBox)h1.ChildBoxes.Single()).SourceNode.InnerText);

                IBox xref = Find(layout, "TorbeTra:xref");
                Assert.IsType<SpanBox>(xref);
                Assert.Equal(CssDisplayType.XRef, xref.UsedDisplayType);
                // The xref's first child box is built from its text node.
                Assert.Equal("the options", ((BaseBox)xref.ChildBoxes[0]).SourceNode.Value);
                // Every box made from an a element must be a popup link.
                Assert.All(layout.Boxes.Where(b => b.SourceName == "a"), b => Assert.Equal(CssDisplayType.PopupLink, b.UsedDisplayType));
                Assert.Equal(CssDisplayType.Image, Find(layout, "img").UsedDisplayType);
                // The image's width style gives 40 pixels.
                Assert.Equal(40, Find(layout, "img").CachedStyle.UserWidth.GetPixelValue());
                IBox variable = Find(layout, "TorbeTra:variable");
                Assert.Equal(CssDisplayType.Variable, variable.UsedDisplayType);
                // The variable element gets no child boxes.
                Assert.Empty(variable.ChildBoxes);
                IBox footnote = Find(layout, "TorbeTra:footnote");
                Assert.Equal(CssDisplayType.FootnoteLink, footnote.UsedDisplayType);
                Assert.Equal("endnote", footnote.CachedStyle.Style.LookupFullyInheritedString("mc-footnote-position"));
                Assert.Equal(CssDisplayType.Index, Find(layout, "TorbeTra:keyword").UsedDisplayType);
                // The text after the image keeps its leading space; the one before the variable its trailing one.
                Assert.Equal(new[] { " By ", "." }, footnote.ParentBox.ChildBoxes.OfType<StringSimpleBox>().Select(b => b.SourceNode.Value));

                IBox list = Find(layout, "ul");
                Assert.True(list.IsConsideredList);
                IBox item = list.ChildBoxes[0];
                Assert.Equal(CssDisplayType.ListItem, item.UsedDisplayType);
                // Here the list item's first child is also its first visible child.
                Assert.Same(item.ChildBoxes[0], item.FirstVisibleChildBox);
                // This flattens one level: a leaf child stays as it is and any other child is
                // replaced by its own children, giving the item's text "Two " and "draft".
                Assert.Equal(new[] { "Two ", "draft" }, ((BaseBox)list.ChildBoxes[1]).ChildBoxes.SelectMany(b => b.ChildBoxes.Count == 0 ? new[] { b } : b.ChildBoxes.ToArray()).Select(b => ((BaseBox)b).SourceNode.Value));

                StringSimpleBox pre = (StringSimpleBox)Find(layout, "pre").ChildBoxes.Single();
                // The text box inside pre keeps its newline and both leading spaces.
                Assert.Equal("a\n  b", pre.SourceNode.Value);
                Assert.Equal("pre", ((BaseBox)pre).ParentBox.SourceName);
                // The nearest block box of the pre text is the pre box itself.
                Assert.Same(Find(layout, "pre"), pre.NearestBlockBox);

                // Only the p element is auto-numbered by the topic's own stylesheet.
                Assert.Equal(new[] { "p" }, layout.AutoNumberedBoxes.Select(b => b.SourceName));
                IBox hidden = Find(layout, "div");
                // The hidden div becomes an InvisibleBox that reports itself as not visible.
                Assert.IsType<InvisibleBox>(hidden);
                Assert.False(hidden.IsVisible);
            }
        }

        [Fact]
        public void TableHasRowsColumnsAndSpans()
        {
            using (BoxDocumentCompiler comp = LayoutTopic())
            {
                TableOuterBox outer = (TableOuterBox)Find(comp.BoxLayout, "table");
                TableBox table = outer.InnerTable;
                Assert.Equal("caption", outer.CaptionBox.SourceName);
                // The table has three rows: one is a head row and none are foot rows.
                Assert.Equal(3, table.Rows.Count);
                Assert.Equal(1, table.HeadRowCount);
                Assert.Equal(0, table.FootRowCount);
                // Column widths are listed in column order.
                Assert.Equal(new float[] { 100, 250, 250 }, table.Columns.Select(c => c.Width));
                Assert.Equal(new[] { "Default.Wide" }, table.Columns[0].LocalConditions);
                Assert.Null(table.Columns[1].LocalConditions);

                // FindCellAt(row, column) returns the cell that starts in that slot. The head cell
                // spans two columns, so slot (0, 1) gives null.
                TableCellBlockBox head = table.FindCellAt(0, 0);
                Assert.Equal(2, head.ColSpan);
                Assert.Null(table.FindCellAt(0, 1));
                // The cell at (1, 0) spans rows 1 and 2, which fills slot (2, 0).
                Assert.Equal(2, table.FindCellAt(1, 0).RowSpan);
                // The rowspan pushes the second row's first cell to column 1.
                Assert.Null(table.FindCellAt(2, 0));
                // The cell reads D, and its TableColumn is the same object as column 1.
                Assert.Equal("D", table.FindCellAt(2, 1).SourceElement.InnerText);
                Assert.Same(table.Columns[1], table.FindCellAt(2, 1).TableColumn);
                Assert.Same(table, table.Rows[2].Table);
                Assert.Equal(2, table.Rows[2].RowIndex);

                Margin padding = table.FindCellAt(1, 1).ComputePadding();
                // The padding values are compared in the order left, top, right, bottom.
                Assert.Equal(new float[] { 2, 4, 2, 4 }, new[] { padding.Left, padding.Top, padding.Right, padding.Bottom });
                // The head cell has a left padding of 1, unlike the other cell's 2.
                Assert.Equal(1, head.ComputePadding().Left);
            }
        }

        [Fact]
        public void ConditionsAndProxies()
        {
            // Master.css is passed as the master stylesheet, replacing the topic's own.
            using (BoxDocumentCompiler comp = LayoutTopic(new Url(Path.Combine(sData, "Master.css"))))
            {
                BoxLayout layout = comp.BoxLayout;
                // The proxy boxes come in document order: toc first, then index.
                Assert.Equal(new[] { "toc", "index" }, layout.ProxyBoxes.Select(b => b.GetStyle().LookupString("mc-proxy")));
                Assert.All(layout.ProxyBoxes, b => Assert.Equal(CssDisplayType.Proxy, b.UsedDisplayType));
                // The master stylesheet replaces the linked one.
                Assert.Equal(3, Find(layout, "h1").GetStyle().HeadingLevel);
                // Under Master.css no box is auto-numbered.
                Assert.Empty(layout.AutoNumberedBoxes);

                IBox draft = Find(layout, "span");
                // The span's conditions are passed down to its child box, while the h1 has none.
                Assert.Equal(new[] { "Default.PrintOnly", "Default.Draft" }, draft.Conditions);
                Assert.Equal(new[] { "Default.PrintOnly", "Default.Draft" }, draft.ChildBoxes[0].Conditions);
                Assert.Empty(Find(layout, "h1").Conditions);

                // The conditions are applied with Default.Draft given, and the layout is rebuilt.
                // After that the span is gone and the second list item holds only "Two".
                comp.UpdateDocument(new XmlConditionApplyer(new[] { "Default.Draft" }, false), true);
                Assert.DoesNotContain(comp.BoxLayout.Boxes, b => b.SourceName == "span");
                Assert.Equal("Two", ((BaseBox)Find(comp.BoxLayout, "ul").ChildBoxes[1].ChildBoxes.Single()).SourceNode.Value);
            }
        }

        [Theory]
        [InlineData("<TorbeTra:pageHeader><p>H</p></TorbeTra:pageHeader>", "MDocHeaderProxy", typeof(BlockBox))]
        [InlineData("<TorbeTra:pageFooter/>", "MDocFooterProxy", typeof(BlockBox))]
        [InlineData("<TorbeTra:concept term='x'/>", "Concept", typeof(SpanBox))]
        [InlineData("<TorbeTra:expandingBody>x</TorbeTra:expandingBody>", "Snippet", typeof(SpanBox))]
        [InlineData("<TorbeTra:popupBody>x</TorbeTra:popupBody>", "Topic", typeof(InvisibleBox))]
        [InlineData("<TorbeTra:slideshow/>", "Video", typeof(BlockBox))]
        [InlineData("<TorbeTra:relatedTopics/>", "RelatedTopicsLink", typeof(SpanBox))]
        [InlineData("<img src='a.png' style='float: left'/>", "Image", typeof(BlockBox))]
        [InlineData("<span style='display: mc-named-destination'/>", "NamedDestination", typeof(SpanBox))]
        [InlineData("<div style='position: absolute'/>", "InvisibleBox", typeof(AbsolutePositionAnchorBox))]
        public void ElementsGetTheirDisplayTypes(string xml, string displayType, Type boxType)
        {
            // Each fragment becomes the first child of the body box.
            IBox box = LayoutXml(xml).RootBox.BodyBox.ChildBoxes[0];
            Assert.Equal(displayType, box.UsedDisplayType.ToString());
            Assert.IsType(boxType, box);
            // An absolutely positioned div becomes an anchor box whose APBox is flagged as the
            // absolute position box.
            if (box is AbsolutePositionAnchorBox)
                Assert.True(((AbsolutePositionAnchorBox)box).APBox.IsAbsolutePositionBox);
            // A floated image must also report itself as floating.
            if (box.UsedDisplayType == CssDisplayType.Image)
                Assert.True(box.IsFloatingBox);
        }

        [Theory]
        [InlineData('a', LanguageSet.None)]
        [InlineData('\u65E5', LanguageSet.Cjk)]
        [InlineData('\u3042', LanguageSet.Kana)]
        [InlineData('\uD55C', LanguageSet.Hangul)]
        public void LanguageSetOfCharacters(char c, LanguageSet set)
        {
            // 'a' belongs to no set, and each of the other three characters maps to its own set.
            Assert.Equal(set, DrawInnerContext.GetLanguageSet(c));
        }
    }
}
