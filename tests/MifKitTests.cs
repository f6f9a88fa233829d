/*
 * Tests the MIF document model: loading from text or from built-in templates, saving, string
 * escaping, catalogs, book components, page and flow placement, Unique numbers and path
 * formatting. Parse reads a MIF string, Template loads a named resource under FrameCompiler/, and
 * Save writes a document back to text. Most tests compare that saved text or walk the node tree.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using TELTATRO.CoreKit;
using TELTATRO.MifKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class MifKitTests
    {
        /// <summary>
        /// Compares floats within 0.001 so that point conversions need not be exact. GetHashCode
        /// returns the same value for every float, so Equals alone decides.
        /// </summary>
        private class FloatComparer : IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return System.Math.Abs(a - b) < 0.001f; }
            public int GetHashCode(float f) { return 0; }
        }

        private static MifDocument Parse(string text)
        {
            MifDocument doc = new MifDocument();
            doc.Load(new StringReader(text));
            return doc;
        }

        private static MifDocument Template(string name)
        {
            MifDocument doc = new MifDocument();
            doc.Load(new Url("resources:FrameCompiler/" + name));
            return doc;
        }

        private static string Save(MifDocument doc)
        {
            StringWriter writer = new StringWriter();
            doc.Save(writer);
            return writer.ToString();
        }

        [Theory]
        [InlineData("Book.mif", "Book")]
        [InlineData("Chapter.mif", "MIFFile")]
        public void TemplatesRoundTrip(string name, string versionTag)
        {
            // The root's first child is the version record, which is named Book in a book and
            // MIFFile in a chapter.
            MifDocument doc = Template(name);
            Assert.Equal(versionTag, doc.RootNode.FirstChild.Name);
            // The document is saved to a temp file and loaded again, and both serializations must
            // be identical.
            Url file = new Url(Path.Combine(Path.GetTempPath(), "mifkit-" + name));
            doc.Save(file);
            MifDocument reloaded = new MifDocument();
            reloaded.Load(file);
            File.Delete(file.ToFileSystemPath());
            Assert.Equal(Save(doc), Save(reloaded));
        }

        [Fact]
        public void BookComponentsAreFoundByChapterUrl()
        {
            MifDocument book = Template("Book.mif");
            MifNode component = book.AddChapter("Intro.fm");
            // Lookup goes by the chapter's file name, so any directory holding Intro.fm matches
            // and another name does not; the file name is saved with a <c\> prefix.
            Assert.Same(component, book.LookupBookComponentForURL(new Url("/out/Intro.fm")));
            Assert.Null(book.LookupBookComponentForURL(new Url("/out/Other.fm")));
            Assert.Contains("<FileName `<c\\>Intro.fm'>", Save(book));
        }

        [Fact]
        public void ChapterTemplateHasWhatTheCompilerLooksUp()
        {
            // The chapter template must hold a Tbls record, a TOC flow, the GroupTitlesIX tag in
            // the IX flow, the Current Page # variable and an 8.5in 11in page size; the book's
            // color catalog starts with Black.
            MifDocument chapter = Template("Chapter.mif");
            Assert.NotNull(chapter.RootNode.GetChildByTagName("Tbls"));
            Assert.NotNull(chapter.LookupTextFlowForTFTag("TOC"));
            Assert.NotNull(chapter.LookupPgfTagInTextFlow(chapter.LookupTextFlow("IX"), "GroupTitlesIX"));
            Assert.NotNull(chapter.LookupVariable("Current Page #"));
            Assert.Equal("8.5in 11in", chapter.LookupDocumentString("DPageSize", null));
            Assert.Equal("Black", Template("Book.mif").AquireColorCatalog().FirstChild.GetChildStringValue("ColorTag", null));
        }

        /// <summary>
        /// In 7.00, "&gt;" saves as \&gt;, ' as \q, ` as \Q and a tab as \t. Accented Latin letters
        /// become \x codes followed by a space, and characters with no code become "?". In 8.00 the
        /// text is written unchanged. A backslash that already starts a pair such as \t or \\ is
        /// kept, while a lone one is doubled.
        /// </summary>
        [Theory]
        [InlineData("7.00", "a>b 'c' `d`\t", "`a\\>b \\qc\\q \\Qd\\Q\\t'")]
        [InlineData("7.00", "Café Ω", "`Caf\\x8e  \\xbd '")]
        [InlineData("7.00", "日本", "`??'")]
        [InlineData("8.00", "Café 日本", "`Café 日本'")]
        [InlineData("7.00", "<$paratext> \\t <$pagenum>", "`<$paratext\\> \\t <$pagenum\\>'")]
        [InlineData("7.00", "Symbols[\\ ];C:\\\\x", "`Symbols[\\\\ ];C:\\\\x'")]
        public void SaveEscapesStrings(string version, string value, string expected)
        {
            MifDocument doc = Parse("<MIFFile " + version + ">");
            doc.RootNode.AddChild("String", value);
            Assert.Contains("<String " + expected + ">", Save(doc));
        }

        [Fact]
        public void EncodedAndSymbolStringsAreNotEscapedTwice()
        {
            // Text already converted to char codes, and symbol strings, are not escaped a second
            // time. A STRING-typed child is written bare, without quotes.
            MifDocument doc = Parse("<MIFFile 7.00>");
            MifNode line = doc.RootNode.AddChild("ParaLine");
            line.AppendString(MifCharCodeConverter.ToFrameMakerString("é"));
            line.AppendSymbolString("·\t");
            line.AddChild("PgfFIndent", "18 pt", ValueType.STRING);
            string text = Save(doc);
            Assert.Contains("<String `\\x8e '>", text);
            Assert.Contains("<String `\\xb7 \\t'>", text);
            Assert.Contains("<PgfFIndent 18 pt>", text);
        }

        [Fact]
        public void ParseDecodesStringsAndSkipsComments()
        {
            // A # outside a string starts a comment that runs to the end of the line. Loading
            // turns \>, \q, \Q, \t and \x8e back into characters but leaves \\ as two backslashes,
            // and saving restores the original escapes.
            MifDocument doc = Parse("<MIFFile 7.00> # comment <X>\n<A `a\\>b\\q\\Q\\t\\x8e \\\\' # `x'\n <B 1.0 pt>>");
            MifNode a = doc.RootNode.GetChildByTagName("A");
            Assert.Equal(2, doc.RootNode.ChildNodes.Count);
            Assert.Equal("a>b'`\té\\\\", a.Value);
            Assert.Equal("1.0 pt", a.GetChildStringValue("B", null));
            Assert.Contains("<A `a\\>b\\q\\Q\\t\\x8e \\\\'", Save(doc));
        }

        [Fact]
        public void CatalogsAddReplaceAndLookUpByTag()
        {
            // Adding a font with a tag already in the catalog replaces the entry rather than
            // adding a second. EqualSource holds for a clone.
            MifDocument doc = Template("Chapter.mif");
            MifNode font = doc.CreateNode("Font");
            font.AddChild("FTag", "Emphasis");
            doc.AddFont("Emphasis", font);
            MifNode other = font.CloneNode(doc);
            doc.AddFont("Emphasis", other);
            Assert.Same(other, doc.LookupFont("Emphasis"));
            Assert.Single(doc.AquireFontCatalog().ChildNodes);
            Assert.Null(doc.LookupFont("Strong"));
            Assert.True(font.EqualSource(other));

            MifNode catalog = doc.AquireXRefFormatCatalog();
            // The cross-reference format catalog is placed ahead of the document catalog.
            Assert.True(catalog.ComputeChildIndex() < doc.AquireDocumentCatalog().ComputeChildIndex());
        }

        [Fact]
        public void PagesGoBeforeFlowsAndTheBodyFlowIsFoundByItsRect()
        {
            // AddPage inserts the page just before the text flows. GetBodyPageTextFlow picks the
            // A-tagged flow whose ParaLine points at a body page's TextRect ID (105), not the one
            // pointing at 104 or the empty one.
            MifDocument doc = Template("Chapter.mif");
            MifNode page = doc.CreateNode("Page");
            page.AddValueChild("PageType", "BodyPage");
            page.AddChild("TextRect").AddChild("ID", 105);
            doc.AddPage(page);
            MifNode master = doc.RootNode.AddChild("TextFlow");
            master.AddChild("TFTag", "A");
            master.AppendParagraph().GetChildByTagName("ParaLine").AddChild("TextRectID", 104);
            MifNode body = doc.RootNode.AddChild("TextFlow");
            body.AddChild("TFTag", "A");
            body.AppendParagraph().GetChildByTagName("ParaLine").AddChild("TextRectID", 105);
            doc.RootNode.AddChild("TextFlow").AddChild("TFTag", "A");

            Assert.Equal("Page", page.GetPreviousSibling().Name);
            Assert.Equal("TextFlow", page.GetNextSibling().Name);
            Assert.Same(body, doc.GetBodyPageTextFlow());
        }

        [Fact]
        public void UniqueIsFirstNewAndKept()
        {
            // AquireUnique adds Unique as the first child once, numbered one above the highest in
            // the document (500 becomes 501), and later calls keep it. A new paragraph then gets
            // 502, and InsertChild at 1 lands after its Unique.
            MifDocument doc = Parse("<MIFFile 7.00>\n<Para <Unique 500>>");
            MifNode marker = doc.CreateNode("Marker");
            marker.AddChild("MType", 8);
            marker.AquireUnique();
            marker.AquireUnique();
            Assert.Equal("Unique", marker.FirstChild.Name);
            Assert.Equal("501", marker.FirstChild.Value);
            Assert.Equal(2, marker.ChildNodes.Count);

            MifNode para = doc.RootNode.AddChild("TextFlow").AppendParagraph();
            para.InsertChild(1, doc.CreateNode("PgfTag", "Body", ValueType.PgfTag));
            Assert.Equal(new[] { "Unique", "PgfTag", "ParaLine" }, para.ChildNodes.ConvertAll(n => n.Name));
            Assert.Equal("502", para.FirstChild.Value);
        }

        [Fact]
        public void AppendFontReturnsTheFontAndFootnotesGoAheadOfParagraphs()
        {
            // AppendFont returns the new Font as the ParaLine's last child, and an empty tag is
            // still saved as `'.
            MifDocument doc = Template("Chapter.mif");
            MifNode flow = doc.RootNode.AddChild("TextFlow");
            MifNode line = flow.AppendParagraph().GetChildByTagName("ParaLine");
            MifNode font = line.AppendFont("");
            font.AddChild("FFamily", "Symbol");
            Assert.Same(font, line.ChildNodes[line.ChildNodes.Count - 1]);
            Assert.Equal("", font.GetChildStringValue("FTag", null));
            Assert.Contains("<FTag `'>", Save(doc));

            // AddFootnote puts the Notes record first in the flow and gives the note's parent the
            // requested ID, with a ParaLine ready for text.
            MifNode note = doc.AddFootnote(flow, 101);
            Assert.Equal("Notes", flow.FirstChild.Name);
            Assert.Equal(101, note.Parent.GetChildIntValue("ID", -1));
            Assert.NotNull(note.GetChildByTagName("ParaLine"));
        }

        /// <summary>
        /// Values are read as points: 1in and 2.54cm give 72, 0.5" gives 36, and pt values are
        /// taken as they are.
        /// </summary>
        [Theory]
        [InlineData("1in 1in 6.5in 9in", 72, 72, 468, 648)]
        [InlineData("0.5\" 10pt 1.0 pt 2.54cm", 36, 10, 1, 72)]
        public void RectangleValuesAreReadInPoints(string value, float x, float y, float w, float h)
        {
            RectangleF rect = new RectangleF();
            MifNode node = new MifDocument().CreateNode("ShapeRect", value, ValueType.STRING);
            node.GetRectangleFValue(ref rect);
            Assert.Equal(new[] { x, y, w, h }, new[] { rect.X, rect.Y, rect.Width, rect.Height }, new FloatComparer());
        }

        /// <summary>
        /// Folders are joined with &lt;c&gt;; ".." becomes &lt;u&gt;, a leading slash &lt;r&gt;,
        /// and a drive letter &lt;v&gt;.
        /// </summary>
        [Theory]
        [InlineData("Images/a.png", "<c>Images<c>a.png")]
        [InlineData("../img/a.png", "<u><c>img<c>a.png")]
        [InlineData("/tmp/a.png", "<r><c>tmp<c>a.png")]
        [InlineData("C:\\x\\a.png", "<v>C:<c>x<c>a.png")]
        public void DIPaths(string path, string expected)
        {
            Assert.Equal(expected, MifDIPathBuilder.Format(path));
        }

    }
}
