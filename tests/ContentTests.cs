/*
 * Builds the content project's Content target once and shares the result across every test here.
 * The tests check list and auto-number formats, chapter and volume numbering, tables, images,
 * indents and warning IDs. They do this by matching MIF text with Contains and regular
 * expressions.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace TELTATRO.Tests
{
    /// <summary>Lists and auto-numbers, tables and images (tests/data/content).</summary>
    [Collection("HostSettings")]
    public class ContentTests
    {
        /// <summary>
        /// Lazy in its default mode runs the build only once, even when tests read Value
        /// concurrently. If the build throws, the exception is cached and every later read of Value
        /// rethrows it.
        /// </summary>
        static readonly Lazy<ProjectRunner> sRun = new Lazy<ProjectRunner>(() => ProjectRunner.Build("content", "Content"));

        /// <summary>The catalog Pgf of a paragraph tag (the catalog comes before the text flow).</summary>
        static string CatalogPgf(string tag)
        {
            // Singleline lets . cross newlines, and the lazy .*? stops at the first "end of Pgf"
            // after the tag. The result is therefore only the first Pgf for that tag, or an empty
            // string when nothing matches.
            return Regex.Match(sRun.Value.Mif("Lists.fm"), "<PgfTag `" + tag + "'>.*?end of Pgf\n", RegexOptions.Singleline).Value;
        }

        [Fact]
        public void Content_ListsTablesAndImages()
        {
            string lists = sRun.Value.Mif("Lists.fm");
            // In the C# text, \\> is the MIF escape \> and \\t is MIF's \t.
            Assert.Contains("<PgfNumFormat `<$chapnum\\>.<n+\\> \\t'>", lists);
            Assert.Contains("<PgfNumFormat `<n=5\\>.\\t'>", lists);
            // [^`]* forbids any backquote between <Pgf and Green, so Green must be the first
            // string after the li_Circle tag.
            Assert.Matches("<PgfTag `li_Circle'>\\s*<Pgf[^`]*<String `Green'>", lists);
            string tables = sRun.Value.Mif("Tables.fm");
            Assert.Matches("<CellColumns 2>\\s*<CellContent\\s*<Para[^`]*`td'>[\\s\\S]*?`Foot span'", tables);
            Assert.Matches("<TblH\\s*<Row[\\s\\S]*<CellRows 2>[\\s\\S]*<TblF", tables);
            Assert.Contains("<TblTitlePlacement InFooter>", tables);
            Assert.Contains("<TblLIndent 0pt>", tables);
            string images = sRun.Value.Mif("Images.fm");
            Assert.Matches("<FrameType RunIntoParagraph>\\s*<AnchorAlign Left>", images);
            Assert.True(File.Exists(Path.Combine(sRun.Value.OutputFolder, "Images", "Logo_32x16.png")));
        }

        [Theory]
        [InlineData("h2", "<PgfAutoNum No>")]
        [InlineData("h3", "<PgfAutoNum No>")]
        [InlineData("p_step", "<PgfNumFormat `Step <$volnum\\>-<n+\\>:\\t'>")]
        [InlineData("h1", "<PgfNumberFont `num'>")]
        [InlineData("li_Disc", "<PgfNumFormat `A:\\xb7 \\t'>")]
        [InlineData("li_Square", "\\xa7 \\t'>")]
        [InlineData("li_UpperRoman", ":<R+\\>.\\t'>")]
        [InlineData("li_LowerAlpha", ":<a+\\>.\\t'>")]
        [InlineData("li", ":<n+\\>.\\t'>")]
        public void AutoNumberFormats(string tag, string expected)
        {
            Assert.Contains(expected, CatalogPgf(tag));
        }

        [Theory]
        [InlineData("<ChapterNumStyle UCRoman>\n <ChapterNumStart 3>")]
        [InlineData("<VolNumComputeMethod StartNumbering>\n <VolumeNumStyle Arabic>\n <VolumeNumStart 2>")]
        [InlineData("<VolNumComputeMethod UseSameNumbering>")]
        [InlineData("<ChapterNumComputeMethod ContinueNumbering>\n <ChapterNumText `Appendix'>")]
        public void ChapterAndVolumeNumbers(string expected)
        {
            Assert.Contains(expected, sRun.Value.Mif("Content.book"));
        }

        [Theory]
        [InlineData("Logo.png", "12 pt 6 pt")]
        [InlineData("Logo_32x16.png", "24 pt 12 pt")]
        [InlineData("Logo_8x4.png", "6 pt 3 pt")]
        public void ImageSizes(string file, string rect)
        {
            // In C#, <c\\\\> becomes <c\\> in the pattern, which matches the MIF text <c\>. The
            // expected sizes of the two suffixed images are three quarters of the numbers in their
            // names: 32x16 gives 24 pt 12 pt.
            Assert.Matches("<c\\\\>Images<c\\\\>" + file + "'>\\s*<ShapeRect 0\" 0\" " + rect + ">", sRun.Value.Mif("Images.fm"));
        }

        [Theory]
        [InlineData("<PgfCellMargins 6pt 6pt 6pt 6pt>")]
        [InlineData("<PgfCellMargins 2pt 2pt 2pt 2pt>")]
        [InlineData("<RulingColor `Blue'>\n  <RulingPen 0>\n  <RulingPenWidth 0.75 pt>\n  <RulingLines 2>")]
        [InlineData("<CellFill 0>\n     <CellColor `CustomColor2'>\n     <CellLRuling `ruling'>")]
        public void TableCells(string expected)
        {
            Assert.Contains(expected, sRun.Value.Mif("Tables.fm"));
        }

        [Fact]
        public void NestedBlocksAreIndentedButNotCellText()
        {
            foreach (string item in new[] { "30 pt>[^`]*`L1", "60 pt>[^`]*`L2", "90 pt>[^`]*`L3", "30 pt>[^`]*`Quote'" })
            {
                // Each nesting level adds 30 pt of left indent: L1 is 30, L2 is 60, L3 is 90.
                Assert.Matches("<PgfLIndent " + item, sRun.Value.Mif("Lists.fm"));
            }
            Assert.Contains("<TblLIndent 30pt>", sRun.Value.Mif("Tables.fm"));
            // The table itself is indented 30pt, but the paragraphs in its cells must carry no 30
            // pt indent.
            Assert.DoesNotContain("<PgfLIndent 30 pt>", sRun.Value.Mif("Tables.fm"));
        }

        [Fact]
        public void LoneHashLinksAreMalformedAndKeepTheirText()
        {
            Assert.Contains(40027, sRun.Value.WarningIds());
            Assert.Contains(100019, sRun.Value.WarningIds());
            Assert.Contains("<String `Top'>", sRun.Value.Mif("Tables.fm"));
        }

        [Theory]
        [InlineData(100017)]
        [InlineData(100018)]
        [InlineData(10124)]
        [InlineData(40019)]
        public void Warnings(int id)
        {
            // Only presence is checked, so the order and any other warnings do not matter.
            Assert.Contains(id, sRun.Value.WarningIds());
        }
    }
}
