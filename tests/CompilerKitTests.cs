/*
 * Builds the Print target of a copied test project with a compiler that subclasses
 * PrinterBasedTargetCompiler. The compiler records which overridden hooks the base build calls and
 * exposes protected members to the tests. Every test calls Build afresh, so each one gets its own
 * project copy and its own Calls list. The tests then check hook order, proxy registers, condition
 * filtering, the generated TOC proxy, variable text and relationships.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.CatapultCompilerKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class CompilerKitTests
    {
        /// <summary>A compiler that walks the condition-filtered TOC and records every hook it gets.</summary>
        private class RecordingCompiler : PrinterBasedTargetCompiler
        {
            /// <summary>
            /// Entries are appended in the order the base build calls the overrides. Tests compare
            /// the whole list, so recording a new call or moving one changes the expected sequence.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Stays null until ProcessAllContent runs inside Build; GenerateToc and the filtering
            /// test read it afterwards.
            /// </summary>
            public CatapultTocFile Filtered;

            public RecordingCompiler(CatapultTargetFile target) : base(target) { }

            public override string DefaultOutputExtension => "fm";

            protected override void Init()
            {
                base.Init();
                Calls.Add("Init");
            }

            protected override void ProcessAllContent()
            {
                Calls.Add("ProcessAllContent");
                // The TOC link map is filled before conditions are applied. The test later counts
                // four links, although only three entries survive filtering.
                FillTocLinkMap();
                Filtered = ApplyConditions(FullTocFile);
                // Entries are visited in document order, so the Update calls appear in TOC order.
                // Links that IncludeInBuild rejects are skipped before any topic is loaded.
                foreach (XmlElement entry in Filtered.Document.GetElementsByTagName("TocEntry"))
                {
                    IUrl url = Project.ResolveLocalLink(entry.GetAttribute("Link"));
                    if (!IncludeInBuild(url))
                        continue;
                    // The cast throws InvalidCastException if the link loads as any other kind of
                    // file than a topic.
                    CatapultTopicFile topic = (CatapultTopicFile)Project.TryLoadFile(url, false);
                    ProcessTopic(topic);
                    CacheListOfData(topic.XmlRoot, url);
                }
            }

            protected override int UpdateSourceFile1(BoxDocumentCompiler comp)
            {
                Calls.Add("Update " + comp.BoxLayout.BoxDocument.SourceUrl.GetFileNameAndExtension());
                // Records the source file name, then returns the base result unchanged, so the
                // update itself still happens.
                return base.UpdateSourceFile1(comp);
            }

            /// <summary>
            /// The later output stages only record their names, so the build writes no TOC, index,
            /// concepts or saved files.
            /// </summary>
            protected override void GenerateFinalOutputToc(CatapultTocFile file) => Calls.Add("Toc");
            protected override void GenerateFinalOutputIndex() => Calls.Add("Index");
            protected override void GenerateFinalOutputConcepts() => Calls.Add("Concepts");
            protected override void SaveOutputFiles(CatapultTargetOutputFile output) => Calls.Add("Save");
            protected override CatapultTocFile GenerateComputedToc1(IUrl outputFile, int depth) => null;
            protected override string ConvertFormat(string format, IBox box) => format;
            protected override int ProcessTocProxy(IBox box) { Calls.Add("TocProxy"); return 1; }
            protected override int ProcessIndexProxy(IBox box) { Calls.Add("IndexProxy"); return 1; }
            protected override int ProcessGlossaryProxy(IBox box) { Calls.Add("GlossaryProxy"); return 1; }

            /// <summary>
            /// Returns the output folder as the final target; the expected Calls list has Save
            /// after Target.
            /// </summary>
            protected override IUrl GenerateFinalTarget1()
            {
                Calls.Add("Target");
                return OutputFolder;
            }

            /// <summary>
            /// Snapshots the sizes of the base's per-proxy topic collections under short keys, so
            /// that one dictionary comparison checks all six.
            /// </summary>
            public Dictionary<string, int> Registers() => new Dictionary<string, int>
            {
                { "glossary", TopicsWithGlossaryProxies.Count }, { "index", TopicsWithIndexProxies.Count },
                { "mini-toc", TopicsWithMiniTocProxies.Count }, { "relationships", TopicsWithRelationshipsProxies.Count },
                { "list-of", TopicsWithListOfProxies.Count }, { "concepts", TopicsWithConceptsProxies.Count },
            };

            public IUrl Link(string link) => Project.ResolveLocalLink(link);
            public bool Included(string link) => IncludeInBuild(Link(link));
            public bool Indexed => HasIndexEntries;
            public int TocLinkCount => TocLinks.Count;
            public bool ListOfStyle(string key) => ListOfStyleMap.ContainsKey(key);
            public XmlNode GenerateToc() => GenerateTOCProxy(Filtered);
            /// <summary>
            /// Resolves [%=...%] variables against the target, passing null for the last two
            /// arguments.
            /// </summary>
            public string Variables(string text) => ProcessVariableText(text, Target, null, null);

            /// <summary>
            /// Fills a fresh dictionary, keyed by relationship name, with the URLs that
            /// CollectRelationships finds for the resolved link.
            /// </summary>
            public Dictionary<string, UrlList> Relationships(string link)
            {
                Dictionary<string, UrlList> result = new Dictionary<string, UrlList>();
                CollectRelationships(Link(link), result);
                return result;
            }
        }

        private static RecordingCompiler Build(out ExecContext context)
        {
            // Copies every file of data/compilerkit into a new GUID-named temporary folder and
            // keeps the relative paths. As a result, builds never write into the test data or into
            // each other's copies.
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "compilerkit");
            string root = Path.Combine(Path.GetTempPath(), "compilerkit-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Substring drops the source folder and its separator, so
                // .../compilerkit/Content/A.htm becomes Content/A.htm under root.
                string copy = Path.Combine(root, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            CatapultProject project = CatapultProject.Open(new Url(Path.Combine(root, "Proj.flprj")));
            RecordingCompiler compiler = new RecordingCompiler(project.LoadTarget("Print"));
            context = new ExecContext();
            compiler.Build(context);
            return compiler;
        }

        [Fact]
        public void BuildCallsTheHooksInOrderAndRecordsProxiesOnce()
        {
            ExecContext context;
            RecordingCompiler compiler = Build(out context);

            // B.htm is dropped by its TOC entry's condition, Hidden.htm by its own; the base never
            // calls the proxy hooks itself (the derived compiler's layout walk does, once).
            Assert.Equal(new[] { "Init", "ProcessAllContent", "Update A.htm", "Update Lists.htm", "Toc", "Index", "Concepts", "Target", "Save" }, compiler.Calls);
            // Four registers hold one topic each; the list-of and concepts registers stay empty.
            Assert.Equal(new Dictionary<string, int> { { "glossary", 1 }, { "index", 1 }, { "mini-toc", 1 }, { "relationships", 1 }, { "list-of", 0 }, { "concepts", 0 } }, compiler.Registers());
            Assert.True(compiler.Indexed);
            Assert.Empty(context.Warnings);
        }

        [Fact]
        public void ConditionsFilterTheTocAndExcludeFiles()
        {
            ExecContext context;
            RecordingCompiler compiler = Build(out context);

            // Hidden stays in the filtered TOC. Its file is excluded only through IncludeInBuild,
            // which the last assertion checks.
            Assert.Equal(new[] { "A", "Lists", "Hidden" },
                compiler.Filtered.Document.GetElementsByTagName("TocEntry").Cast<XmlElement>().Select(e => e.GetAttribute("Title")));
            Assert.Equal(4, compiler.TocLinkCount);
            Assert.True(compiler.Included("/Content/A.htm"));
            Assert.False(compiler.Included("/Content/Hidden.htm"));
        }

        [Fact]
        public void GeneratedTocProxyOpensItsOwnChapter()
        {
            ExecContext context;
            RecordingCompiler compiler = Build(out context);

            XmlElement entry = (XmlElement)compiler.GenerateToc();
            Assert.Equal("chapter", entry.GetAttribute("BreakType"));
            // The indexer returns the root's first TocEntry child, and that entry must also carry
            // the chapter break.
            Assert.Equal("chapter", compiler.Filtered.Document.DocumentElement["TocEntry"].GetAttribute("BreakType"));
            XmlDocument topic = new XmlDocument();
            // Loads the generated proxy topic from disk through its Link and requires exactly one
            // tocProxy element in it.
            topic.Load(compiler.Link(entry.GetAttribute("Link")).ToFileSystemPath());
            Assert.Equal(1, topic.GetElementsByTagName("TorbeTra:tocProxy").Count);
        }

        [Fact]
        public void ProjectDataFeedsTextListsAndRelationships()
        {
            ExecContext context;
            RecordingCompiler compiler = Build(out context);

            Assert.Equal("Book 2.1.book", compiler.Variables("Book [%=General.Version%].book"));
            // A variable that does not exist is replaced by an empty string, and the literal text
            // around it is kept.
            Assert.Equal("Book .book", compiler.Variables("Book [%=General.Missing%].book"));
            Assert.True(compiler.ListOfStyle("p.note"));
            Assert.False(compiler.ListOfStyle("p.tip"));
            Dictionary<string, UrlList> relationships = compiler.Relationships("/Content/A.htm");
            Assert.Equal(new[] { "Reference" }, relationships.Keys);
            // Url equality lets the single related URL match Lists.htm when it is resolved the
            // same way.
            Assert.Equal(compiler.Link("/Content/Lists.htm"), relationships["Reference"].Single());
        }
    }
}
