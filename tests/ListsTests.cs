using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TELTATRO.CatapultCompilerFrameKit;
using TELTATRO.CatapultProjectKit;
using Xunit;

namespace TELTATRO.Tests
{
    /// <summary>
    /// Generated lists: TOC, index, glossary, concepts, relationships, mini-TOC and list-of
    /// proxies, the target's generated proxies and ComputeToc (tests/data/lists).
    /// </summary>
    [Collection("HostSettings")]
    public class ListsTests
    {
        /// <summary>The paragraph tags, strings and cross-reference sources of the body flow, joined by '|'.</summary>
        static string Flow(string mif)
        {
            string body = mif.Substring(mif.LastIndexOf("<TFTag `A'>"));
            return string.Join("|", Regex.Matches(body, @"<(?:PgfTag|String|MText|XRefSrcText|XRefSrcFile) `([^']*)'>")
                .Cast<Match>().Select(m => Regex.Replace(m.Groups[1].Value, @"^\d+:", "#:")));
        }

        [Fact]
        public void Proxies_AreFilledWithTheirLists()
        {
            ProjectRunner run = ProjectRunner.Build("lists", "Proxies");
            string book = run.Mif("Proxies.book");
            Assert.Matches(@"Contents\.fm'>(\s*<[^>]*>)*\s*<DeriveType TOC>(\s*<[^>]*>)*\s*<DeriveTag `h2'>", book);
            Assert.Contains("<DeriveType IDX>", book);
            Assert.Contains("h1|Contents|h1TOC|TOCProxy", Flow(run.Mif("Contents.fm")));
            // Mini-TOC: the h2/h3 under the proxy, not the h4 (mc-toc-depth 3); the next h1 ends it.
            Assert.Contains("MiniTOC1|_MiniToc1:xref:marker||MiniTOC2|_MiniToc2:xref:marker||MiniTOC1|_MiniToc3:xref:marker||h2|_MiniToc1:xref:marker|Beagles",
                Flow(run.Mif("Dogs.fm")));
            string cats = Flow(run.Mif("Cats.fm"));
            // Edge.htm, related but not in the TOC, is warned and leaves no empty item.
            Assert.Contains("ConceptRelHeadingStyle|Concepts|ConceptRelItemStyle|#:xref:marker|<c\\>Dogs.fm|ConceptTermStyle|", cats);
            Assert.Contains(40016, run.WarningIds());
            // The mini-TOC proxy in a table cell gets its entry in that cell.
            Assert.Contains("<XRefSrcText `_MiniToc4:xref:marker'>", run.Mif("Cats.fm").Split(new[] { "end of Tbls" }, System.StringSplitOptions.None)[0]);
            Assert.Contains("ConceptTermStyle|Felines|ConceptTextStyle|_Concept3:xref:marker||ConceptTermStyle|Pets|ConceptTextStyle|_Concept1:xref:marker|<c\\>Dogs.fm|ConceptTextStyle|_Concept2", cats);
            Assert.Contains("ListOfProxyStyle1|_ListOf1:xref:marker|<c\\>Dogs.fm|ListOfProxyStyle1|_ListOf2:xref:marker|", cats);
            Assert.Contains("GlossaryPageHeading|- B -|GlossaryPageTerm|Beagle|GlossaryPageDefinition|#:xref:marker|<c\\>Dogs.fm|GlossaryPageTerm|bulldog|GlossaryPageDefinition|A stout dog.|GlossaryPageHeading|- T -|",
                Flow(run.Mif("Glossary.fm")));
            // The index proxy's reference separator is '/', one character.
            string index = run.Mif("Index.fm");
            Assert.Contains("<MText `<$nopage\\>Hounds:See Animals:Dogs[Hounds:zzz];Animals:Dogs:See also Cats[Animals:Dogs:zzz]'>", index);
            Assert.Contains("<String `Symbols[\\\\ ];Numerics[0];A;B;C;", index);
        }

        [Fact]
        public void GeneratedProxies_AndComputeToc()
        {
            ProjectRunner run = ProjectRunner.Build("lists", "Generated");
            Assert.Equal(new[] { "Contents", "Dogs", "Cats", "Glossary", "Index" },
                Regex.Matches(run.Mif("Generated.book"), @"<FileName `<c\\>(\w+)\.fm'>").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Contains("<DeriveType TOC>", run.Mif("Generated.book"));
            Assert.Contains("GlossaryPageHeading|B|GlossaryPageTerm|Beagle", Flow(run.Mif("Glossary.fm")));
            Assert.Contains("Hounds:See Animals:Dogs", run.Mif("Index.fm"));
            // ComputeToc: the topic's headings get link targets and are grafted under its entry, to ComputedTocDepth 2.
            Assert.Contains("<MText `newlink ", run.Mif("Dogs.fm"));
            CatapultTocFile toc = (CatapultTocFile)typeof(FrameTargetCompiler).GetField("mFrameTocFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(run.Compiler);
            Assert.Equal(new[] { "Dogs", "Beagles", "Poodles", "After" },
                toc.Document.SelectNodes("//TocEntry[@SourceTag]").Cast<System.Xml.XmlElement>().Select(e => e.GetAttribute("Title")));
        }

        [Fact]
        public void GlossaryDefinitionLinkedOutsideTheToc_IsKeptAndWarned()
        {
            ProjectRunner run = ProjectRunner.Build("lists", "Generated");
            Assert.Contains("GlossaryPageTerm|Axolotl|GlossaryPageDefinition|#:xref:marker|", Flow(run.Mif("Glossary.fm")));
            Assert.Contains(run.Context.Warnings, w => w.ErrorID == 40035 && w.File.EndsWith("Edge.htm"));
        }

        [Theory]
        [InlineData(40005)]  // mini-TOC proxy first in its chapter
        [InlineData(40004)]  // mini-TOC proxy without mc-toc-depth
        [InlineData(40008)]  // list-of proxy without mc-list-of-tag
        [InlineData(100020)] // TOC proxy with no chapter break after the first link
        [InlineData(100013)] // "See" link whose term is a keyword itself
        [InlineData(100012)] // link to a term that is not a keyword
        public void ProxyMisuse_IsWarned(int errorId)
        {
            Assert.Contains(errorId, ProjectRunner.Build("lists", "Edge").WarningIds());
        }

        [Fact]
        public void GlossaryHeadings_CanBeTurnedOff()
        {
            string edge = Flow(ProjectRunner.Build("lists", "Edge").Mif("Edge.fm"));
            Assert.Contains("|GlossaryPageTerm|Beagle|GlossaryPageDefinition|#:xref:marker||GlossaryPageTerm|bulldog", edge);
            Assert.DoesNotContain("GlossaryPageHeading|", edge);
        }
    }
}
