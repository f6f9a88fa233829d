/*
 * Builds targets of the pages test project and checks the MIF text of the chapters and the book.
 * It looks at page sizes, master page tags, frame rectangles, page numbering, header and footer
 * variables, and the warning ids logged for bad setups. Two lazily built runners, Bad and Layout,
 * are shared across tests, and every other target is built fresh. Assertions containing "\n "
 * match consecutive MIF statements with their exact line break and one-space indent, so they
 * depend on how the output is formatted.
 */
using System;
using Xunit;

namespace TELTATRO.Tests
{
    /// <summary>
    /// Page setup and headers/footers, built from tests/data/pages:
    /// the project's page layout, a TOC entry's layout and numbering, template pages and their
    /// CSS page properties, and the variables of header and footer flows.
    /// </summary>
    [Collection("HostSettings")]
    public class PagesTests
    {
        /// <summary>
        /// Bad is built once on first use, and each case of the warning theory checks its own id
        /// against that same build.
        /// </summary>
        private static readonly Lazy<ProjectRunner> Bad = new Lazy<ProjectRunner>(() => ProjectRunner.Build("pages", "Bad"));
        private static readonly Lazy<ProjectRunner> Layout = new Lazy<ProjectRunner>(() => ProjectRunner.Build("pages", "Layout"));

        [Fact]
        public void PageLayoutsTemplatePagesAndNumberingSetUpTheChapters()
        {
            ProjectRunner layout = Layout.Value;
            string intro = layout.Mif("Intro.fm");
            // Intro must use the Right master page and must not use First.
            Assert.Contains("<PageTag `Right'>", intro);
            Assert.DoesNotContain("<PageTag `First'>", intro);
            Assert.Contains("<ShapeRect 25.4mm 260.35mm 165.1mm 12.7mm>", intro);
            string reference = layout.Mif("Ref.fm");
            // The start page, numbering style and two-sided setting must appear as adjacent
            // statements in this order.
            Assert.Contains("<DStartPage 5>\n <DPageNumStyle LCRoman>\n <DTwoSides Yes>", reference);
            Assert.Contains("<PageType OtherMasterPage>\n <PageTag `First'>", reference);
            Assert.Contains("<ShapeRect 72pt 18pt 468pt 36pt>", reference);
            Assert.Contains("<ShapeRect 108pt 72pt 432pt 648pt>", reference);
            // The restart and its start number belong in the book file, not in a chapter.
            Assert.Contains("<PageNumbering Restart>\n <PageNumStart 5>", layout.Mif("Layout.book"));

            // The Template target is built fresh because only this test uses it.
            ProjectRunner template = ProjectRunner.Build("pages", "Template");
            intro = template.Mif("Intro.fm");
            Assert.Contains("<DPageSize 210mm 148mm>\n <DStartPage 3>\n <DPageNumStyle UCRoman>", intro);
            Assert.Contains("<ShapeRect 1in 0.5in 451.276pt 293.528pt>", intro);
            // Count gives how many times the text occurs: the cover head appears once and the
            // "Head " string twice.
            Assert.Equal(1, Count(intro, "Cover head"));
            Assert.Equal(2, Count(intro, "<String `Head '>"));
            reference = template.Mif("Ref.fm");
            Assert.Contains("<DPageSize 14in 8.5in>\n <DStartPage 1>\n <DPageNumStyle UCAlpha>\n <DTwoSides No>", reference);
            Assert.Contains("Alt footer", reference);
        }

        [Fact]
        public void HeaderAndFooterFlowsGetRunningHeadingAndPageNumberVariables()
        {
            ProjectRunner run = Layout.Value;
            string reference = run.Mif("Ref.fm");
            // The doubled backslash in the C# literal becomes a single backslash before the > in
            // the MIF text.
            Assert.Contains("<VariableName `Running H/F 1'>\n  <VariableDef `<$paratext[h1]\\>'>", reference);
            Assert.Contains("<VariableName `Running H/F 2'>\n  <VariableDef `Acme manual'>", reference);
            Assert.Contains("<String `Page '>", reference);
            // There must be exactly two definitions of the Current Page # variable, not merely
            // one.
            Assert.Equal(2, Count(reference, "<VariableName `Current Page #'>"));
            Assert.Contains(100003, run.WarningIds());
        }

        [Theory]
        [InlineData("Both")]
        [InlineData("Disabled")]
        public void TheTargetOrProjectPageLayoutWinsOverTemplatePages(string target)
        {
            // Each target is built fresh. In both, the project layout's rectangle is present and
            // the template's cover head is absent.
            string intro = ProjectRunner.Build("pages", target).Mif("Intro.fm");
            Assert.Contains("<ShapeRect 25.4mm 260.35mm 165.1mm 12.7mm>", intro);
            Assert.DoesNotContain("Cover head", intro);
        }

        [Theory]
        [InlineData(40012)]
        [InlineData(40022)]
        [InlineData(40015)]
        [InlineData(40014)]
        [InlineData(40013)]
        [InlineData(40010)]
        [InlineData(40009)]
        [InlineData(100005)]
        [InlineData(100006)]
        public void BadPageSetupsAndMisplacedVariablesAreWarned(int errorID)
        {
            Assert.Contains(errorID, Bad.Value.WarningIds());
        }

        [Fact]
        public void ALaterChapterWithoutALayoutGetsTheProjectLayout()
        {
            // Back.fm has no layout of its own, yet it still gets the same rectangle as Intro.
            Assert.Contains("<ShapeRect 25.4mm 260.35mm 165.1mm 12.7mm>", Layout.Value.Mif("Back.fm"));
        }

        [Fact]
        public void PageTypeLeftInAnyCaseStartsOnALeftPage()
        {
            // Back.fm must start on a left page.
            Assert.Contains("<DParity FirstLeft>", Layout.Value.Mif("Back.fm"));
        }

        [Theory]
        [InlineData("Gone", 40015)]
        [InlineData("GoneLayout", 40014)]
        public void AMissingTemplatePageOrLayoutGivesTheDefaultPages(string target, int errorID)
        {
            ProjectRunner run = ProjectRunner.Build("pages", target);
            Assert.Contains(errorID, run.WarningIds());
            // When the template page or layout is missing, the build still completes with the
            // default page size and the chapter's content.
            Assert.Contains("<DPageSize 8.5in 11in>", run.Mif("Intro.fm"));
            Assert.Contains("`Welcome'", run.Mif("Intro.fm"));
        }

        private static int Count(string text, string part)
        {
            // Splitting on part gives one more piece than there are occurrences. For example,
            // "aXbXc" split on "X" gives 3 pieces, so the count is 2. Matches are counted without
            // overlap.
            return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
        }
    }
}
