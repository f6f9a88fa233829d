/*
 * Builds the book test project through ProjectRunner for several targets and checks the MIF text,
 * the book's file names, the output file lists and the warning IDs that result. Classes in the
 * HostSettings collection do not run in parallel with each other.
 */
using System.IO;
using System.Linq;
using TELTATRO.CatapultCompilerFrameKit;
using Xunit;

namespace TELTATRO.Tests
{
    /// <summary>Building a book and the output kinds, on tests/data/book.</summary>
    [Collection("HostSettings")]
    public class BookTests
    {
        [Fact]
        public void BookWalksTheTocIntoChaptersAndSkipsBadLinks()
        {
            var run = ProjectRunner.Build("book", "Book");
            string first = run.Mif("First.fm");
            // The IndexOf comparison requires Alpha's heading to appear before Beta's heading
            // inside First.fm.
            Assert.True(first.IndexOf("`Alpha head'") < first.IndexOf("`Beta head'"));
            Assert.Contains("<PgfTag `p_Note'>\n  <PgfLineSpacing Proportional>\n  <PgfAlignment Left>\n  <PgfFont\n   <FSize 12pt>\n   <FWeight `Regular'>\n   <FAngle `Italic'>", first);
            Assert.Contains("<PgfLIndent 12 pt>", first);
            Assert.Contains("<PgfTag `h1'>\n  <PgfLineSpacing Proportional>\n  <PgfAlignment Right>", first);
            Assert.Contains("<FTag `Key'>\n  <FWeight `Bold'>\n  <FAngle `Italic'>\n  <FColor `Red'>", first);
            Assert.Contains("<FTag `Key'>\n   > # end of Font\n   <String `key'>", first);
            Assert.DoesNotContain("Alpha", run.Mif("Second.fm"));
            Assert.Contains("`Alpha head'", run.Mif("Alpha.fm"));
            Assert.DoesNotContain("Offtext", run.AllChapters());
            // Keeps only the book's FileName lines. The C# \\ in each expected line is one
            // backslash, so the MIF text reads <c\>First.fm.
            string[] components = run.Mif("Guide v1.book").Split('\n').Where(l => l.Contains("<FileName")).ToArray();
            Assert.Equal(new[] { " <FileName `<c\\>First.fm'>", " <FileName `<c\\>Second.fm'>", " <FileName `<c\\>Alpha.fm'>" }, components);
            // Array equality also fixes the order, so the build must raise exactly these three
            // warnings in this sequence.
            Assert.Equal(new[] { 10001, 10000, 100008 }, run.WarningIds());
            Assert.Contains(run.Context.Lines, l => l.StartsWith("Excluded from output:") && l.EndsWith("Off.htm."));
        }

        [Theory]
        [InlineData("Book", "Guide v1.book")]
        [InlineData("Pdf", "Guide.pdf")]
        [InlineData("GenPdf", "GenPdf.book")]
        [InlineData("Txt", "Out.book")]
        public void OutputKindsReportTheFinalTargetFirst(string target, string finalTarget)
        {
            var run = ProjectRunner.Build("book", target);
            // Output.Files[0] must be the final target, for example Guide.pdf for target Pdf.
            // Every later file must be a chapter ending in .fm.
            Assert.Equal(finalTarget, Path.GetFileName(run.Output.Files[0].ToFileSystemPath()));
            Assert.All(run.Output.Files.Skip(1), f => Assert.EndsWith(".fm", f.ToFileSystemPath()));
            // A .pdf beside the first file must exist exactly when the target name ends in Pdf.
            // GenPdf checks that GenPdf.pdf exists, and Txt checks that Out.pdf is absent.
            Assert.Equal(target.EndsWith("Pdf"), File.Exists(Path.ChangeExtension(run.Output.Files[0].ToFileSystemPath(), "pdf")));
        }

        [Fact]
        public void MifOutputKeepsMifUnconverted()
        {
            var run = ProjectRunner.Build("book", "Mif");
            Assert.StartsWith("<MIFFile 8.00>", run.Mif("Only.mif"));
            Assert.Contains("<FileName `<c\\>Only.mif'>", run.Mif("Mif.mif"));
            // The Mif target keeps its chapters as MIF, so the output folder must hold no .fm
            // file.
            Assert.Empty(Directory.GetFiles(run.OutputFolder, "*.fm"));
            Assert.Contains("`Alpha head'", run.AllChapters());
        }

        [Fact]
        public void MifOutputReportsTheMifBookFirstThenItsChapters()
        {
            var run = ProjectRunner.Build("book", "Mif");
            Assert.Equal(new[] { "Mif.mif", "Only.mif" }, run.Output.Files.Select(f => Path.GetFileName(f.ToFileSystemPath())));
        }

        [Fact]
        public void TocWithoutUsableTopicsThrows40026()
        {
            // Assert.Throws accepts exactly FrameCompilerException, not a derived type, and
            // returns it so that its ErrorID can be checked.
            FrameCompilerException e = Assert.Throws<FrameCompilerException>(() => ProjectRunner.Build("book", "Empty"));
            Assert.Equal(40026, e.ErrorID);
        }
    }
}
