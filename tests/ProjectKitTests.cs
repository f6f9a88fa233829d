/*
 * Opens the projectkit test project and checks several project features: file loading by kind,
 * project-relative link resolution, absolute link rewriting, condition tag colours, variable
 * lookup, glossary merging, index keyword parsing and index link grouping. FileUrl builds the
 * expected Url for a project-relative path so that assertions compare Url values rather than
 * strings.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class ProjectKitTests
    {
        private static readonly string sRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "projectkit");
        /// <summary>
        /// xUnit creates a new instance for each test, so the project is reopened every time; a
        /// test that changes a loaded file cannot affect the others.
        /// </summary>
        private readonly CatapultProject mProject = CatapultProject.Open(new Url(Path.Combine(sRoot, "Test.flprj")));

        private static Url FileUrl(string relativePath)
        {
            return new Url(Path.Combine(sRoot, relativePath));
        }

        [Theory]
        [InlineData("Content/Topic.htm#a", typeof(CatapultTopicFile))]
        [InlineData("Project/TOCs/Toc.fltoc", typeof(CatapultTocFile))]
        [InlineData("Project/Targets/T.fltar", typeof(CatapultTargetFile))]
        [InlineData("Test.flprj", null)]
        [InlineData("Content/Missing.htm", null)]
        public void TryLoadFile_PicksTheKindByExtension(string path, Type expected)
        {
            // The path is first resolved to a project Url. The project file itself and a missing
            // file both give null.
            CatapultFile file = mProject.TryLoadFile(mProject.ResolveLocalLink(path), false);
            Assert.Equal(expected, file?.GetType());
            if (file != null)
            {
                // SourceUrl drops the fragment, so "Topic.htm#a" compares equal to the plain file
                // path.
                Assert.Equal(FileUrl(path.Split('#')[0]), file.SourceUrl);
                // The loaded XML document's BaseURI must point at the same file as SourceUrl.
                Assert.Equal(file.SourceUrl, new Url(file.XmlRoot.OwnerDocument.BaseURI));
            }
        }

        [Fact]
        public void TryLoadFile_BadTopicCarriesTheError()
        {
            CatapultTopicFile topic = (CatapultTopicFile)mProject.TryLoadFile(FileUrl("Content/Bad.htm"), false);
            // A topic that is not well-formed XML still loads; the XmlException is kept on
            // XmlLoadException instead of being thrown.
            Assert.IsType<XmlException>(topic.XmlLoadException);
            Assert.Null(((CatapultTopicFile)mProject.TryLoadFile(FileUrl("Content/Topic.htm"), false)).XmlLoadException);
        }

        [Theory]
        [InlineData("/Content/Topic.htm", "Content/Topic.htm", "")]
        [InlineData("Content/Topic.htm", "Content/Topic.htm", "")]
        [InlineData("/Content/Sub/../Topic.htm#a", "Content/Topic.htm", "#a")]
        public void ResolveLocalLink_IsProjectRelativeAndKeepsTheFragment(string link, string path, string fragment)
        {
            IUrl url = mProject.ResolveLocalLink(link);
            // A leading slash, no slash, or a "Sub/.." step all resolve against the project root.
            // ToPathOnly removes the fragment before the comparison.
            Assert.Equal(FileUrl(path), url.ToPathOnly());
            // Fragment can be null when there is none, so ?? "" lets the no-fragment cases compare
            // with "".
            Assert.Equal(fragment, url.Fragment ?? "");
            // ResolveUrl must give the same Url as ResolveLocalLink for each of these links.
            Assert.Equal(url, mProject.ResolveUrl(link));
        }

        [Fact]
        public void MakeAbsoluteLinks_CopyStillPointsAtTheSourceFiles()
        {
            CatapultTopicFile topic = (CatapultTopicFile)mProject.TryLoadFile(FileUrl("Content/Topic.htm"), false);
            string temp = Path.Combine(Path.GetTempPath(), "projectkit-" + Guid.NewGuid().ToString("N") + ".htm");
            // MakeAbsoluteLinks runs before SourceUrl changes, so relative links are resolved
            // against the original topic's folder. The copy saved to the temp path then still
            // points at the source files.
            topic.MakeAbsoluteLinks();
            topic.SourceUrl = new Url(temp);
            topic.Save();
            XmlDocument copy = new XmlDocument();
            copy.Load(temp);
            // The temp file is deleted straight after loading, but this line is not reached if
            // Load throws.
            File.Delete(temp);
            // href and src values are collected in document order, so the indexes below depend on
            // the order of links in Topic.htm.
            string[] links = copy.SelectNodes("//@href|//@src").Cast<XmlNode>().Select(a => a.Value).ToArray();
            // The first link becomes absolute but keeps its "#b" fragment.
            Assert.Equal(FileUrl("Content/Sub/Page.htm"), new Url(links[0]).ToPathOnly());
            Assert.Equal("#b", new Url(links[0]).Fragment);
            Assert.Equal(FileUrl("Images/I.png"), new Url(links[1]));
            // A fragment-only link and an absolute web address are both left unchanged.
            Assert.Equal("#a", links[2]);
            Assert.Equal("http://example.com/", links[3]);
            Assert.Equal(FileUrl("Content/Other.htm"), new Url(links[4]));
        }

        [Theory]
        [InlineData("A.X", "#ff8000")]
        [InlineData("A.Y", null)]
        [InlineData("A.Q", null)]
        [InlineData("B.X", null)]
        public void ConditionTagColour_ComesFromTheTagSet(string tag, string colour)
        {
            // Color.Empty is expected for a tag with no colour, an unknown tag, and a tag from
            // another set.
            Color expected = colour == null ? Color.Empty : ColorTranslator.FromHtml(colour);
            Assert.Equal(expected, mProject.GetConditionTagBackgroundColor(tag));
        }

        [Theory]
        [InlineData("Over", "target")]
        [InlineData("Only", "set only")]
        [InlineData("None", null)]
        public void LookupVariable_TargetOverridesTheSet(string name, string expected)
        {
            // The target's value overrides the variable set's value. A name defined in neither
            // gives null, which the ?. operator passes through.
            Assert.Equal(expected, mProject.LoadTarget("T").LookupVariable("V", name)?.FormattedValue);
            // Set W has no variable named Only, so the lookup gives null.
            Assert.Null(mProject.LoadTarget("T").LookupVariable("W", "Only"));
        }

        [Fact]
        public void Glossary_MergesFilesFirstEntryWins()
        {
            // For the Plain target, glossary files are merged so that each term appears once. For
            // a repeated term, the first entry's sort-as and definition are kept.
            CatapultGlossaryFile merged = mProject.LoadMergedGlossary(mProject.LoadTarget("Plain"));
            Assert.Equal(new[] { "Alpha", "Beta" }, merged.Term2EntryMap.Keys.OrderBy(k => k));
            XmlNode alpha = merged.Term2EntryMap["Alpha"];
            Assert.Equal("Zed", CatapultGlossaryFile.GetSortAs(alpha));
            Assert.Equal("First", CatapultGlossaryFile.GetDefinitionInnerText(alpha));
            Assert.Equal(mProject.ResolveLocalLink("/Content/Topic.htm#a"), merged.ResolveLocalLink(CatapultGlossaryFile.GetDefinitionLink(alpha), false));
            // An entry without a sort-as value gives "" rather than null.
            Assert.Equal("", CatapultGlossaryFile.GetSortAs(merged.Term2EntryMap["Beta"]));

            CatapultGlossaryFile own = mProject.LoadMergedGlossary(mProject.LoadTarget("T"));
            // The T target's merged glossary gives an Alpha entry with no definition link.
            Assert.Equal("", CatapultGlossaryFile.GetDefinitionLink(own.Term2EntryMap["Alpha"]));
        }

        [Fact]
        public void Keywords_TermsSplitIntoLevels()
        {
            XmlDocument doc = new XmlDocument();
            // The term string has spaces around its parts and a trailing semicolon. Splitting on
            // ';' gives two trimmed terms and no empty third one.
            doc.LoadXml("<keyword term=' Animals : Dogs ;Cats;' />");
            XmlIndexKeywordWrapper keyword = new XmlIndexKeywordWrapper(doc.DocumentElement);
            Assert.Equal(new[] { "Animals : Dogs", "Cats" }, keyword.Terms);
            // GetLevels splits a term on ':' and trims each level, so "Animals : Dogs" becomes two
            // levels.
            Assert.Equal(new[] { "Animals", "Dogs" }, keyword.GetLevels(keyword.Terms[0]));

            CatapultKeywordsFile keywords = new CatapultKeywordsFile();
            Assert.Null(keywords.FindEntry(keyword.GetLevels("Animals")));
            // AquireEntry creates any missing entries along the level path; a second call with the
            // same path returns the same entry.
            IndexEntry dogs = keywords.AquireEntry(keyword.GetLevels("Animals:Dogs"));
            Assert.Same(dogs, keywords.AquireEntry(keyword.GetLevels("Animals:Dogs")));
            // The spaces around ':' don't matter because GetLevels trims each level before the
            // lookup.
            Assert.Same(dogs, keywords.FindEntry(keyword.GetLevels("Animals: Dogs")));
            Assert.NotNull(keywords.FindEntry(keyword.GetLevels("Animals")));
            // Dogs exists only under Animals, so a top-level lookup finds nothing.
            Assert.Null(keywords.FindEntry(keyword.GetLevels("Dogs")));
            // The count of 2 shows that the parent Animals entry was created along with Dogs.
            Assert.Equal(2, keywords.Count);
        }

        [Fact]
        public void IndexLinks_GroupedByTermAndType()
        {
            // All en-us index link files are compiled into one CatapultIndexLinkFile.
            CatapultIndexLinkFile links = CatapultIndexLinkFile.CompileLanguageFiles(mProject, "en-us");
            Assert.Equal(3, links.Nodes.Count);
            // Only Hounds has a See link, while the See Also links are grouped under Dogs in the
            // order Cats, Wolves.
            Assert.Equal(new[] { "Hounds" }, links.SeeTermMap.Keys);
            Assert.Equal(new[] { "Cats", "Wolves" }, links.SeeAlsoTermMap["Dogs"].Select(n => n.Attributes["LinkedTerm"].Value));
        }
    }
}
