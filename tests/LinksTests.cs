/*
 * Runs end-to-end checks on a built sample project. sRun builds the links project for the Links
 * target once, on first use, and every test in the class reads that build's MIF chapters and
 * warnings. One test also builds the Plain target separately. The HostSettings collection stops
 * these tests from running in parallel with other classes of that collection. Assertions are regex
 * and substring matches on the generated MIF text.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace TELTATRO.Tests
{
    /// <summary>
    /// Links, cross-references, bookmarks, variables, conditions, Unicode and Asian text,
    /// pre and help-only controls, built from tests/data/links (chapters One and Two).
    /// </summary>
    [Collection("HostSettings")]
    public class LinksTests
    {
        /// <summary>
        /// Lazy runs the build once and shares it; each test that touches Value waits for the same
        /// result.
        /// </summary>
        private static readonly Lazy<ProjectRunner> sRun = new Lazy<ProjectRunner>(() => ProjectRunner.Build("links", "Links"));

        [Fact]
        public void LinksXRefsAndContentComeOutInTheChapters()
        {
            string one = sRun.Value.Mif("One.fm");
            string two = sRun.Value.Mif("Two.fm");

            // Links and cross-references of chapter One meet the markers of the topic and of
            // its bookmark in chapter Two, and the link back meets One's start marker.
            MatchCollection links = Regex.Matches(one, @"gotolink Two\.fm:(\d+)'");
            Assert.Equal(2, links.Count);
            foreach (Match link in links)
            {
                Assert.Contains("<MText `newlink " + link.Groups[1].Value + "'>", two);
            }
            MatchCollection xrefs = Regex.Matches(one, @"XRefSrcText `(\d+):xref:marker'>\s*<XRefSrcFile `<c\\>Two\.fm'>");
            Assert.Equal(2, xrefs.Count);
            foreach (Match xref in xrefs)
            {
                Assert.Contains("<MText `" + xref.Groups[1].Value + ":xref:marker'>", two);
            }
            string back = Regex.Match(two, @"gotolink One\.fm:(\d+)'").Groups[1].Value;
            Assert.Contains("<MText `newlink " + back + "'>", one);
            // The second link's marker number is also used by a gotolink in chapter Two.
            Assert.Contains("<MText `gotolink " + links[1].Groups[1].Value + "'>", two);
            Assert.Contains("<XRefDef `<$paratext\\> (p. <$pagenum\\>)'>", one);
            // External targets, including mail and script links, become message URL markers.
            foreach (string url in new[] { "http://example.com/", "mailto:a@b.c", "javascript:f()" })
            {
                Assert.Contains("<MText `message URL " + url + "'>", one);
            }

            Assert.Contains("<VariableDef `Acme'>", one);
            Assert.Contains("<VariableDef `2.0'>", one);
            Assert.Contains("<VariableDef `Chapter One'>", one);
            // An undefined variable is written as visible placeholder text rather than dropped.
            Assert.Contains("<VariableDef `[[[Undefined variable General.Nope]]]'>", two);

            Assert.Matches(@"<CTag `DefaultPrint'>\s*<CState CShown>\s*<CStyle CAsIs>\s*<CColor `CustomColor1'>", one);
            Assert.Contains("<ColorMagenta 49.803922>", one);
            Assert.Contains("<String `shown'>", two);
            // Text under a hidden condition is left out of chapter Two entirely.
            Assert.DoesNotContain("hidden", two);

            // Non-ASCII text stays in String records, the em dash becomes a Char record, and CJK
            // text is wrapped in a Font with an empty FTag and a family name.
            Assert.Matches(@"<String `Grüße Ωmega '>\s*<Char EmDash>\s*<String ` '>\s*<Font\s*<FTag `'>\s*<FFamily `[^']+'>\s*> # end of Font\s*<String `日本語'>", one);
            // Quotes, backquotes, ">" and backslashes come out as \q, \Q, \> and \\.
            Assert.Contains("<String ` it\\qs \\Qa\\Q \\> b\\\\c.'>", one);
            // A line break in preformatted text becomes a HardReturn that ends the ParaLine, and
            // the next line starts a new one.
            Assert.Matches(@"<String `line1'>\s*<Char HardReturn>\s*> # end of ParaLine\s*<ParaLine\s*<String ` line2'>", one);
            Assert.Matches(@"<String `H'>\s*> # end of ParaLine", one);
            Assert.DoesNotContain("<String `x'>", one);
            // The count is exact, so one more or one fewer warning of this id fails the test.
            Assert.Equal(5, sRun.Value.WarningIds().Count(id => id == 40030));
        }

        [Fact]
        public void BackslashesInTextAndVariablesAreEscaped()
        {
            // Backslashes in paths are doubled, both in body text and in variable definitions.
            Assert.Contains(@"<String `At C:\\temp\\new \\\\server '>", sRun.Value.Mif("Two.fm"));
            Assert.Contains(@"<VariableDef `D:\\top'>", sRun.Value.Mif("Two.fm"));
        }

        /// <summary>
        /// Each bad target gives exactly one warning of its id, and that warning's message names
        /// the target; "bad host" is reported under two different ids.
        /// </summary>
        [Theory]
        [InlineData(40017, "Gone.htm")]
        [InlineData(40035, "One.htm#nowhere")]
        [InlineData(100010, "http://example.com/x.htm")]
        [InlineData(40027, "bad host")]
        [InlineData(100019, "bad host")]
        [InlineData(10054, "General.Nope")]
        public void BadTargetsAreWarnedOnce(int errorId, string text)
        {
            // Gone.htm is both linked and cross-referenced: one warning covers both.
            var warnings = sRun.Value.Context.Warnings.Where(w => w.ErrorID == errorId).ToList();
            Assert.Single(warnings);
            Assert.Contains(text, warnings[0].Message);
        }

        [Theory]
        [InlineData("Links", true)]
        [InlineData("Plain", false)]
        public void ConditionTagsAreKeptOnlyWhenTheTargetPreservesThem(string target, bool preserved)
        {
            // Links reuses the shared build, and any other target is built fresh. Both drop the
            // Draft text, but only Links keeps the InCondition tags.
            string all = target == "Links" ? sRun.Value.AllChapters() : ProjectRunner.Build("links", target).AllChapters();
            Assert.Equal(preserved, all.Contains("<InCondition `DefaultPrint'>"));
            Assert.Contains("Printed only.", all);
            Assert.DoesNotContain("Draft only", all);
        }
    }
}
