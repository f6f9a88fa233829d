using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.MifKit;
using TELTATRO.XmlConditionsKit;
using TELTATRO.XmlFormatKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;

namespace TELTATRO.CatapultCompilerKit
{
    /// <summary>
    /// The pipeline shared by the printed-output compilers. Build runs Init, ProcessAllContent,
    /// the final TOC/index/concepts hooks and GenerateFinalTarget1; the derived compiler walks the
    /// TOC and calls ProcessTopic, which lays each topic out and hands it to UpdateSourceFile1.
    /// Proxies are handled by the derived compiler's own layout walk, so the base never calls
    /// ProcessTocProxy/ProcessIndexProxy/ProcessGlossaryProxy itself (each proxy once).
    /// </summary>
    public abstract class PrinterBasedTargetCompiler : ILanguageSkinProvider
    {
        private static readonly Regex sVariableRef = new Regex(@"\[%=([^%\]]+)%\]");
        private static readonly Regex sHeading = new Regex(@"^h([1-6])$", RegexOptions.IgnoreCase);

        private HashSet<IUrl> mTocLinkUrls = new HashSet<IUrl>();
        private CatapultTocFile mFilteredToc;
        private XmlNode mGeneratedTocEntry;
        private List<XmlNode> mGeneratedTailEntries = new List<XmlNode>();
        private XmlDocument mLastTopicDocument;
        private MifDocument mScratchMif = new MifDocument();

        protected bool mInit;
        protected int mCurrentTocDepth = -1;
        protected FilePathMap mFiles;
        protected Stack<XmlNode> mHeadingsToInject = new Stack<XmlNode>();
        protected IUrl mBrandingStylesheet;

        protected PrinterBasedTargetCompiler(CatapultTargetFile file)
        {
            Target = file;
        }

        #region Pipeline

        /// <summary>
        /// Builds the target: Init, ProcessAllContent, GenerateFinalOutputToc(FullTocFile),
        /// GenerateFinalOutputIndex, GenerateFinalOutputConcepts, GenerateFinalTarget1 and
        /// SaveOutputFiles, in that order. Returns the produced files, the final output (the one
        /// to view) first when it was written.
        /// </summary>
        public CatapultTargetOutputFile Build(ExecContext context)
        {
            ExecContext = context;
            Init();
            ProcessAllContent();
            GenerateFinalOutputToc(FullTocFile);
            GenerateFinalOutputIndex();
            GenerateFinalOutputConcepts();
            OutputFile = GenerateFinalTarget1();
            // The final target (book or PDF) is reported first, so that it is the one viewed.
            if (OutputFile != null && OutputFile.DoesFileExist())
            {
                OutputUrls.Remove(OutputFile.ToUrl());
                OutputUrls.Insert(0, OutputFile.ToUrl());
            }
            CatapultTargetOutputFile output = new CatapultTargetOutputFile();
            SaveOutputFiles(output);
            return output;
        }

        /// <summary>Opens a built output, with the given command or the compiler's default.</summary>
        public Task<bool> ViewFinalTarget(IUrl url, string openWithCommand)
        {
            return ViewFinalTargetCoreAsync(url, openWithCommand);
        }

        public abstract string DefaultOutputExtension { get; }

        /// <summary>
        /// Sets up the build state from the target. mInit is true only while this runs.
        /// </summary>
        protected virtual void Init()
        {
            mInit = true;
            try
            {
                Project = Target.Project;
                Medium = Target.LookupAttribute("Medium") ?? "print";
                IsCloudBuild = false;
                InPreviewMode = false;

                string folder = Target.LookupAttribute("OutputFolder");
                if (String.IsNullOrEmpty(folder))
                    folder = "Output/" + Target.Name;
                // A relative folder is inside the project; a rooted one is a file system path.
                string outputPath = Path.GetFullPath(Path.IsPathRooted(folder) ? folder : Path.Combine(Project.BaseUrl.ToFileSystemPath(), folder));
                OutputFolder = FolderUrl(outputPath);
                OutputContentFolder = OutputFolder;
                // Processed topic copies are written to "$Cat" beside the output files.
                TempFolder = FolderUrl(Path.Combine(outputPath, "$Cat"));
                OutputUrls = new UrlList();

                StylesheetsCache = new CssStylesheetsCache() { ExecContext = ExecContext };
                DocumentFormatter = new XmlDocumentFormatter();
                ConditionApplyer = new XmlConditionApplyer(Target.ExcludedConditions, Target.PreserveConditionTags);
                KeywordsFile = new CatapultKeywordsFile();
                MergedGlossaryFile = Project.LoadMergedGlossary(Target);
                FullTocFile = Project.TryLoadFile(Target.PrimaryTocUrl, false) as CatapultTocFile;
                if (FullTocFile == null && Target.PrimaryTocUrl != null)
                {
                    LogWarning(new LogEntry(SharedStrings.Compiler, "The primary TOC could not be loaded.", 10001) { File = Target.PrimaryTocUrl.ToFileSystemPath() });
                }

                GeneratePdf = Target.GetBool("GeneratePdf");
                DisableMasterPages = Target.GetBool("DisableMasterPages");
                ExpandingTextConversion = Target.LookupAttribute("ExpandingTextConversion") ?? "footnote";
                PopupConversion = Target.LookupAttribute("PopupConversion") ?? "footnote";

                mFiles = new FilePathMap(IsFileExcluded);
                mHeadingsToInject.Clear();
                mCurrentTocDepth = -1;
                mBrandingStylesheet = null;
                mFilteredToc = null;
                mGeneratedTocEntry = null;
                mGeneratedTailEntries.Clear();
                mTocLinkUrls.Clear();
                TocLinks = new List<XmlNode>();
                TopicsWithRelationshipsProxies = new Dictionary<IUrl, IUrl>();
                TopicsWithMiniTocProxies = new Dictionary<IUrl, IUrl>();
                TopicsWithListOfProxies = new Dictionary<IUrl, IUrl>();
                TopicsWithConceptsProxies = new Dictionary<IUrl, IUrl>();
                TopicsWithGlossaryProxies = new Dictionary<IUrl, IUrl>();
                TopicsWithIndexProxies = new Dictionary<IUrl, IUrl>();
                ProcessedTopicCopies = new Dictionary<IUrl, IUrl>();
                TopicCopyToSourceUrlMap = new Dictionary<IUrl, IUrl>();
                ListOfStyleMap = new Dictionary<string, string>();

                Directory.CreateDirectory(outputPath);
                Directory.CreateDirectory(TempFolder.ToFileSystemPath());
            }
            finally
            {
                mInit = false;
            }
        }

        /// <summary>Walks the content (the TOC) and calls ProcessTopic for each topic.</summary>
        protected abstract void ProcessAllContent();

        protected abstract void GenerateFinalOutputToc(CatapultTocFile file);

        protected abstract void GenerateFinalOutputIndex();

        protected abstract void GenerateFinalOutputConcepts();

        /// <summary>Writes the final output and returns its URL.</summary>
        protected abstract IUrl GenerateFinalTarget1();

        protected abstract void SaveOutputFiles(CatapultTargetOutputFile output);

        protected abstract CatapultTocFile GenerateComputedToc1(IUrl outputFile, int depth);

        protected abstract int ProcessTocProxy(IBox box);

        protected abstract int ProcessIndexProxy(IBox box);

        protected abstract int ProcessGlossaryProxy(IBox box);

        /// <summary>
        /// Runs the open-with command on the file; true when the program started.
        /// </summary>
        protected virtual Task<bool> ViewFinalTargetCoreAsync(IUrl url, string openWithCommand)
        {
            try
            {
                using (Process process = Process.Start(openWithCommand, "\"" + url.ToFileSystemPath() + "\""))
                {
                    return Task.FromResult(process != null);
                }
            }
            catch (Exception e) when (e is System.ComponentModel.Win32Exception || e is FileNotFoundException || e is InvalidOperationException)
            {
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Lays out one topic (pending injected headings first), records its proxies and calls
        /// UpdateSourceFile1 with the laid-out compiler.
        /// </summary>
        protected void ProcessTopic(CatapultTopicFile topic)
        {
            CurrentSourceFile = topic;
            CurrentTopicSourceFile = topic;
            try
            {
                XmlDocument doc = topic.Document;
                InjectHeadings(doc);
                using (BoxDocumentCompiler comp = CreateBoxDocumentCompiler(doc))
                {
                    RegisterProxies(comp.BoxLayout, topic.SourceUrl);
                    mLastTopicDocument = doc;
                    UpdateSourceFile1(comp);
                }
            }
            finally
            {
                CurrentTopicSourceFile = null;
            }
        }

        /// <summary>
        /// Converts a laid-out topic. The base registers the topic's index keywords
        /// (TorbeTra:keyword) in KeywordsFile and returns 0.
        /// </summary>
        protected virtual int UpdateSourceFile1(BoxDocumentCompiler comp)
        {
            foreach (XmlNode keyword in comp.BoxLayout.BoxDocument.XmlDocument.GetElementsByTagName("TorbeTra:keyword"))
            {
                XmlIndexKeywordWrapper wrapper = new XmlIndexKeywordWrapper(keyword);
                foreach (string term in wrapper.Terms)
                {
                    KeywordsFile.AquireEntry(wrapper.GetLevels(term));
                }
            }
            return 0;
        }

        /// <summary>
        /// A box compiler over the document, set up for this build, already laid out and with
        /// the target's conditions applied.
        /// </summary>
        protected BoxDocumentCompiler CreateBoxDocumentCompiler(XmlDocument doc)
        {
            BoxDocumentCompiler comp = new BoxDocumentCompiler();
            comp.LayoutSettings.DoQuickCompilerLayout = false;
            comp.LayoutSettings.Medium = Medium;
            comp.DocumentFormatter = DocumentFormatter;
            comp.StylesheetOverride = Project.GetMasterStylesheetUrl(Target);
            comp.DefaultLanguage = GetComputedLanguage();
            comp.LanguageSkinProvider = this;
            comp.ConditionTagProvider = Project;
            StylesheetsCache.ExecContext = ExecContext;
            comp.StylesheetsCache = StylesheetsCache;
            comp.Layout(doc);
            comp.UpdateDocument(ConditionApplyer, true);
            return comp;
        }

        /// <summary>
        /// Lays out an XML fragment in the context of the last topic (its stylesheets and base
        /// URI) and returns the fragment's box: the element's box, or with inner=true a paragraph
        /// box holding the fragment. The caller disposes the layout.
        /// </summary>
        protected IBox ConvertXmlToIBox(string xml, bool inner, ref BoxLayout layout)
        {
            XmlDocument doc = mLastTopicDocument != null ? (XmlDocument)mLastTopicDocument.CloneNode(true) : NewTopicDocument("");
            XmlElement body = (XmlElement)doc.GetElementsByTagName("body").Item(0) ?? doc.DocumentElement;
            while (body.HasChildNodes)
                body.RemoveChild(body.FirstChild);
            body.InnerXml = inner ? "<p>" + xml + "</p>" : xml;
            XmlNode element = body.FirstChild;

            BoxDocumentCompiler comp = CreateBoxDocumentCompiler(doc);
            layout = comp.BoxLayout;
            return FindBox(layout.RootBox, element) ?? layout.RootBox;
        }

        private static IBox FindBox(IBox box, XmlNode element)
        {
            if (box == null)
                return null;
            if (box.SourceElement == element)
                return box;
            if (box.ChildBoxes != null)
            {
                foreach (IBox child in box.ChildBoxes)
                {
                    IBox found = FindBox(child, element);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        private void InjectHeadings(XmlDocument doc)
        {
            XmlNode body = doc.GetElementsByTagName("body").Item(0);
            while (body != null && mHeadingsToInject.Count > 0)
            {
                XmlNode heading = mHeadingsToInject.Pop();
                XmlElement copy = doc.CreateElement(heading.Name, body.NamespaceURI);
                copy.InnerText = heading.InnerText;
                body.PrependChild(copy);
            }
        }

        private void RegisterProxies(BoxLayout layout, IUrl topicUrl)
        {
            IUrl key = topicUrl.ToPathOnly();
            foreach (IBox proxy in layout.ProxyBoxes)
            {
                Dictionary<IUrl, IUrl> register = null;
                switch (proxy.GetStyle().LookupString("mc-proxy", null))
                {
                    case "relationships": register = TopicsWithRelationshipsProxies; break;
                    case "mini-toc": register = TopicsWithMiniTocProxies; break;
                    case "list-of": register = TopicsWithListOfProxies; break;
                    case "concepts": register = TopicsWithConceptsProxies; break;
                    case "glossary": register = TopicsWithGlossaryProxies; break;
                    case "index": register = TopicsWithIndexProxies; break;
                }
                if (register != null)
                    register[key] = topicUrl;
            }
        }

        /// <summary>
        /// Records the list-of data of a topic: every element name ("tag") and name with class
        /// ("tag.class") that occurs, so that a list-of proxy knows its style has entries.
        /// </summary>
        protected void CacheListOfData(XmlNode root, IUrl url)
        {
            foreach (XmlElement element in root.SelectNodes("descendant-or-self::*"))
            {
                AddListOfStyle(element.Name, url);
                foreach (string cls in element.GetAttribute("class").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    AddListOfStyle(element.Name + "." + cls, url);
                }
            }
        }

        private void AddListOfStyle(string key, IUrl url)
        {
            if (!ListOfStyleMap.ContainsKey(key))
                ListOfStyleMap[key] = url.ToString();
        }

        #endregion

        #region TOC

        /// <summary>Collects the TocEntry elements of the primary TOC that have a Link.</summary>
        protected void FillTocLinkMap()
        {
            TocLinks.Clear();
            mTocLinkUrls.Clear();
            if (FullTocFile == null)
                return;
            foreach (XmlElement entry in FullTocFile.Document.GetElementsByTagName("TocEntry"))
            {
                string link = entry.GetAttribute("Link");
                if (link.Length == 0)
                    continue;
                TocLinks.Add(entry);
                mTocLinkUrls.Add(Project.ResolveLocalLink(link).ToPathOnly());
            }
        }

        /// <summary>True when the URL is linked from the TOC being compiled.</summary>
        protected bool IncludedInToc(IUrl url)
        {
            return mTocLinkUrls.Contains(url.ToPathOnly());
        }

        /// <summary>
        /// A copy of the TOC without the entries (and their children) whose TorbeTra:conditions
        /// or Conditions attribute names an excluded condition tag. An empty TOC for null.
        /// </summary>
        protected CatapultTocFile ApplyConditions(CatapultTocFile toc)
        {
            CatapultTocFile copy = CatapultTocFile.CreateTemporary(Project);
            if (toc != null)
            {
                copy.Document.ReplaceChild(copy.Document.ImportNode(toc.Document.DocumentElement, true), copy.Document.DocumentElement);
                copy.SourceUrl = toc.SourceUrl;
                foreach (XmlElement entry in copy.Document.GetElementsByTagName("TocEntry").Cast<XmlElement>().ToList())
                {
                    if (entry.ParentNode != null && IsExcludedByConditions(GetConditions(entry)))
                        entry.ParentNode.RemoveChild(entry);
                }
            }
            mFilteredToc = copy;
            return copy;
        }

        /// <summary>True when a topic linked from the TOC holds a TorbeTra:tocProxy.</summary>
        protected bool HasTocProxy(CatapultTocFile toc)
        {
            foreach (XmlElement entry in toc.Document.GetElementsByTagName("TocEntry"))
            {
                string link = entry.GetAttribute("Link");
                if (link.Length == 0)
                    continue;
                CatapultTopicFile topic = Project.TryLoadFile(Project.ResolveLocalLink(link), false) as CatapultTopicFile;
                if (topic != null && topic.XmlLoadException == null && topic.Document.GetElementsByTagName("TorbeTra:tocProxy").Count > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A chapter-break TOC entry for a generated topic that holds a TOC proxy. The first entry
        /// of the TOC gets a chapter break, so that the content does not join the TOC chapter.
        /// </summary>
        protected XmlNode GenerateTOCProxy(CatapultTocFile toc)
        {
            XmlElement first = toc.Document.DocumentElement["TocEntry"];
            if (first != null)
                first.SetAttribute("BreakType", "chapter");
            mGeneratedTocEntry = GenerateProxyEntry(toc, "Contents", "Contents", "tocProxy");
            return mGeneratedTocEntry;
        }

        /// <summary>A chapter-break TOC entry for a generated topic that holds a glossary proxy.</summary>
        protected XmlNode GenerateGlossaryProxy(CatapultTocFile toc)
        {
            XmlNode entry = GenerateProxyEntry(toc, "Glossary", "Glossary", "glossaryProxy");
            mGeneratedTailEntries.Add(entry);
            return entry;
        }

        /// <summary>A chapter-break TOC entry for a generated topic that holds an index proxy.</summary>
        protected XmlNode GenerateIndexProxy(CatapultTocFile toc)
        {
            XmlNode entry = GenerateProxyEntry(toc, "Index", "Index", "indexProxy");
            mGeneratedTailEntries.Add(entry);
            return entry;
        }

        private XmlNode GenerateProxyEntry(CatapultTocFile toc, string fileName, string title, string proxy)
        {
            XmlDocument doc = NewTopicDocument(String.Format("<TorbeTra:{0} />", proxy));
            doc.GetElementsByTagName("title")[0].InnerText = title;
            IUrl url = TempFolder.AddFile(fileName, "htm");
            doc.Save(url.ToFileSystemPath());

            string path = url.ToFileSystemPath();
            string basePath = Project.BaseUrl.ToFileSystemPath();
            string link = path.StartsWith(basePath, StringComparison.Ordinal)
                ? "/" + path.Substring(basePath.Length).TrimStart('/').Replace('\\', '/')
                : url.ToString();

            XmlElement entry = toc.Document.CreateElement("TocEntry");
            entry.SetAttribute("Title", title);
            entry.SetAttribute("Link", link);
            entry.SetAttribute("BreakType", "chapter");
            return entry;
        }

        private static XmlDocument NewTopicDocument(string bodyXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(String.Format("<html xmlns:TorbeTra=\"{0}\"><head><title /></head><body>{1}</body></html>", TorbeTraConst.NamespaceUri, bodyXml));
            return doc;
        }

        /// <summary>
        /// True when a chapter break (or, with master pages, a section start) follows the first
        /// linked entry of the TOC, generated proxy entries included: the book then holds a
        /// chapter that is not a generated list.
        /// </summary>
        protected bool HaveValidChapterBreaks(bool masterPagesEnabled)
        {
            CatapultTocFile toc = mFilteredToc ?? FullTocFile;
            List<XmlNode> entries = new List<XmlNode>();
            if (mGeneratedTocEntry != null)
                entries.Add(mGeneratedTocEntry);
            if (toc != null)
                entries.AddRange(toc.Document.GetElementsByTagName("TocEntry").Cast<XmlNode>());
            entries.AddRange(mGeneratedTailEntries);

            bool linkSeen = false;
            foreach (XmlElement entry in entries)
            {
                if (linkSeen && (CatapultTocFile.GetBreakType(entry) == "chapter" ||
                    (masterPagesEnabled && XmlNodeWrapper.GetAttributeBool(entry, "StartSection"))))
                    return true;
                linkSeen |= entry.GetAttribute("Link").Length > 0;
            }
            return false;
        }

        /// <summary>Depth of a TocEntry: 1 for an entry directly under the TOC root.</summary>
        protected int TocDepth(XmlNode tocEntry)
        {
            int depth = 0;
            for (XmlNode node = tocEntry; node is XmlElement && node != node.OwnerDocument.DocumentElement; node = node.ParentNode)
                depth++;
            return depth;
        }

        /// <summary>
        /// Prepares the numbering of a TOC entry before it is processed. FrameTargetCompiler reads
        /// the entry's ChapterNumber* and VolumeNumber* attributes itself into the book component,
        /// so the base keeps no numbers of its own.
        /// </summary>
        protected void SetupAutoNumProperties(XmlNode tocEntry)
        {
        }

        #endregion

        #region Files

        /// <summary>False when the file is excluded from the build.</summary>
        protected bool IncludeInBuild(IUrl url)
        {
            return !mFiles[url.ToPathOnly()].IsExcluded;
        }

        /// <summary>
        /// A file is excluded when its root element's TorbeTra:conditions (or Conditions) names
        /// an excluded condition tag of the target.
        /// </summary>
        private bool IsFileExcluded(IUrl url)
        {
            if (!url.HasExtensionIn(CatapultTopicFile.ExtensionList + ";flpgl;flmsp") || !url.DoesFileExist())
                return false;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(url.ToFileSystemPath(), settings))
                {
                    reader.MoveToContent();
                    return IsExcludedByConditions(reader.GetAttribute("TorbeTra:conditions") ?? reader.GetAttribute("Conditions"));
                }
            }
            catch (XmlException)
            {
                return false;
            }
        }

        private static string GetConditions(XmlElement element)
        {
            string conditions = element.GetAttribute("TorbeTra:conditions");
            return conditions.Length > 0 ? conditions : element.GetAttribute("Conditions");
        }

        private bool IsExcludedByConditions(string conditions)
        {
            return !String.IsNullOrEmpty(conditions) && ConditionApplyer.IsExcluded(conditions);
        }

        /// <summary>
        /// The output copy of a source file: below OutputContentFolder at its path inside the
        /// project's Content folder, else in OutputContentFolder/Resources. The copy is made when
        /// it is missing or older than the source.
        /// </summary>
        protected IUrl GetOutputUrl(IUrl url)
        {
            return CopyToOutput(url, false);
        }

        /// <summary>Copies a linked file (an image) to the output and returns the copy's URL.</summary>
        protected IUrl CopyLinkedFileToOutput(IUrl url)
        {
            return CopyToOutput(url, true);
        }

        private IUrl CopyToOutput(IUrl url, bool force)
        {
            string source = url.ToFileSystemPath();
            string content = Path.Combine(Project.BaseUrl.ToFileSystemPath(), "Content") + Path.DirectorySeparatorChar;
            string relative = source.StartsWith(content, StringComparison.Ordinal)
                ? source.Substring(content.Length)
                : Path.Combine("Resources", Path.GetFileName(source));
            string target = Path.Combine(OutputContentFolder.ToFileSystemPath(), relative);

            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (File.Exists(source) && (force || !File.Exists(target) || File.GetLastWriteTimeUtc(target) < File.GetLastWriteTimeUtc(source)))
                File.Copy(source, target, true);
            return new Url(target);
        }

        /// <summary>
        /// Relationship kind → related topics of a topic, from the relationship tables
        /// Project/Advanced/*.flrtb: &lt;CatapultRelationshipTable&gt;&lt;Row&gt;&lt;Topic
        /// Link="/Content/A.htm" Type="Concept"/&gt;... Every other topic of a row that holds the
        /// topic is related to it under its own Type.
        /// </summary>
        protected void CollectRelationships(IUrl topicUrl, Dictionary<string, UrlList> relationships)
        {
            string folder = Path.Combine(Project.BaseUrl.ToFileSystemPath(), "Project", "Advanced");
            if (!Directory.Exists(folder))
                return;
            IUrl topic = topicUrl.ToPathOnly();
            foreach (string file in Directory.GetFiles(folder, "*.flrtb").OrderBy(f => f, StringComparer.Ordinal))
            {
                XmlDocument table = new XmlDocument();
                table.Load(file);
                foreach (XmlElement row in table.GetElementsByTagName("Row"))
                {
                    List<XmlElement> cells = row.GetElementsByTagName("Topic").Cast<XmlElement>().ToList();
                    if (!cells.Any(c => Project.ResolveLocalLink(c.GetAttribute("Link")).ToPathOnly().Equals(topic)))
                        continue;
                    foreach (XmlElement cell in cells)
                    {
                        Url related = Project.ResolveLocalLink(cell.GetAttribute("Link")).ToPathOnly().ToUrl();
                        if (related.Equals(topic))
                            continue;
                        string kind = cell.GetAttribute("Type");
                        UrlList list;
                        if (!relationships.TryGetValue(kind, out list))
                            relationships[kind] = list = new UrlList();
                        list.AddUnique(related);
                    }
                }
            }
        }

        #endregion

        #region Text and styles

        /// <summary>The topic's title element, else its first heading, else its file name.</summary>
        protected string GetTopicTitle(CatapultTopicFile topic)
        {
            XmlNode title = topic.Document.GetElementsByTagName("title").Item(0);
            if (title != null && title.InnerText.Trim().Length > 0)
                return title.InnerText.Trim();
            foreach (XmlElement element in topic.Document.GetElementsByTagName("*"))
            {
                if (HeadingLevel(element.Name) > 0 && element.InnerText.Trim().Length > 0)
                    return element.InnerText.Trim();
            }
            return topic.SourceUrl.NameWithoutExtension;
        }

        /// <summary>Heading level of an element name: "h3" → 3, 0 for anything else.</summary>
        protected int HeadingLevel(string elementName)
        {
            Match match = sHeading.Match(elementName ?? "");
            return match.Success ? match.Groups[1].Value[0] - '0' : 0;
        }

        /// <summary>Index or glossary group of a first character: the letter, "0-9" or "Symbols".</summary>
        protected string GetIndexHeading(char c)
        {
            if (Char.IsLetter(c))
                return c.ToString();
            return Char.IsDigit(c) ? "0-9" : "Symbols";
        }

        /// <summary>
        /// Replaces variable references "[%=Set.Name%]" with the target's value (empty when the
        /// variable is not defined).
        /// </summary>
        protected string ProcessVariableText(string text, CatapultTargetFile target, object arg3, object arg4)
        {
            return sVariableRef.Replace(text, m =>
            {
                string set, name;
                VariableFormatter.SplitLongVariable(m.Groups[1].Value.Trim(), out set, out name);
                VariableDefinition variable = target.LookupVariable(set, name);
                return variable != null ? variable.FormattedValue : "";
            });
        }

        protected string GetComputedLanguage()
        {
            return Target.GetTargetLanguage(true);
        }

        /// <summary>A language skin property; no language skins ship, so the default.</summary>
        protected string GetLanguageSkinProperty(string language, string path, string defaultValue)
        {
            return defaultValue;
        }

        protected string GetLanguageSkinStyleProperty(IInheritedStyle style, string property)
        {
            return style.Style.LookupString(property);
        }

        /// <summary>
        /// Style of a synthetic element tag.className placed inside the box's element, so that
        /// the stylesheet's rules and inheritance for that context apply.
        /// </summary>
        protected CssInheritedStyle GetInheritedStyle(IBox box, string tag, string className, CssSkipLocalStyle skip)
        {
            XmlNode context = box.SourceElement;
            XmlElement element = context.OwnerDocument.CreateElement(tag, context.NamespaceURI);
            if (!String.IsNullOrEmpty(className))
                element.SetAttribute("class", className);
            context.AppendChild(element);
            try
            {
                return new CssInheritedStyle(new CssComputedStyle(box.Layout.Stylesheet.GetUncachedStyle(element, element, skip), true));
            }
            finally
            {
                context.RemoveChild(element);
            }
        }

        /// <summary>Style of the box's own element.</summary>
        protected CssInheritedStyle AcquireInheritedStyle(IBox box, CssSkipLocalStyle skip)
        {
            XmlNode element = box.SourceElement;
            return new CssInheritedStyle(new CssComputedStyle(box.Layout.Stylesheet.GetUncachedStyle(element, element, skip), true));
        }

        /// <summary>
        /// The left indent of a style in points: the CSS margin-left (0 when unset) of its element and
        /// of the enclosing blocks up to the table cell that holds them.
        /// </summary>
        protected float GetLeftMargin(IInheritedStyle style)
        {
            CssComputedStyle parent = style.Style.Parent;
            float outer = parent == null || style.Style.DisplayType == CssDisplayType.TableCell ? 0 : GetLeftMargin(new CssInheritedStyle(parent));
            string margin = style.Style.LookupString("margin-left");
            if (String.IsNullOrEmpty(margin))
                return outer;
            Value value = new Value(margin);
            return outer + (value.IsNumber ? value.GetPointValue(style.WidthPixels, style.FontSizePoints) : 0);
        }

        /// <summary>
        /// Size of an image box in pixels: the user (or CSS) width and height; when only one is
        /// given the other keeps the aspect ratio; neither gives the original size.
        /// </summary>
        protected Size CalculateDimensions(Size originalSize, IBox box)
        {
            BoxStyle style = box.CachedStyle;
            int width = ToPixels(style, style.UserWidth, style.WidthPixels);
            int height = ToPixels(style, style.UserHeight, 0);
            if (width < 0 && height < 0)
                return originalSize;
            if (height < 0)
                height = originalSize.Width == 0 ? 0 : (int)Math.Round((double)width * originalSize.Height / originalSize.Width);
            else if (width < 0)
                width = originalSize.Height == 0 ? 0 : (int)Math.Round((double)height * originalSize.Width / originalSize.Height);
            return new Size(width, height);
        }

        private static int ToPixels(BoxStyle style, Value value, float containerPixels)
        {
            if (value == null || !value.IsNumber)
                return -1;
            if (value.Unit == Unit.percentage && containerPixels <= 0)
                return -1;
            return (int)Math.Round(style.ToPixels(value, containerPixels));
        }

        /// <summary>
        /// A new MIF cross-reference format for the box (not yet in any document): an empty
        /// XRefName and the XRefDef that ConvertFormat makes of the box's mc-format.
        /// </summary>
        protected MifNode CreateXRef(IBox box)
        {
            string format = box.GetStyle().LookupString("mc-format", null) ?? "{quote}{paratext}{quote} {pageref}";
            MifNode xref = mScratchMif.CreateNode("XRefFormat");
            xref.AddChild("XRefName", "");
            xref.AddChild("XRefDef", ConvertFormat(format, box));
            return xref;
        }

        /// <summary>Converts a format's {commands} into the output's own building blocks.</summary>
        protected abstract string ConvertFormat(string format, IBox box);

        #endregion

        #region Logging and progress

        protected void LogLine(string message)
        {
            ExecContext.LogLine(message);
        }

        protected void LogWarning(LogEntry entry)
        {
            ExecContext.LogWarning(entry);
        }

        /// <summary>Warns that an online-only help control is left out of the printed output.</summary>
        protected void LogHelpControlWarning(IBox box, string controlName)
        {
            LogWarning(new LogEntry(SharedStrings.Compiler, String.Format("{0} controls are not supported in printed output. It will be removed from the output.", controlName), 40030)
            {
                File = box.Layout.BoxDocument.SourceUrl.ToFileSystemPath()
            });
        }

        /// <summary>A warning about the file being compiled.</summary>
        protected void LogCurrentFileWarning(string message, int errorID)
        {
            CatapultFile file = CurrentTopicSourceFile ?? CurrentSourceFile;
            LogWarning(new LogEntry(SharedStrings.Compiler, message, errorID) { File = file?.SourceUrl.ToFileSystemPath() });
        }

        protected void ThrowOnAborted()
        {
            ExecContext.ThrowOnAborted();
        }

        protected void SetProgress2(int value, int max)
        {
            Progress2 = value;
            Progress2Max = max;
        }

        protected void IncProgress2(int delta)
        {
            Progress2 += delta;
        }

        /// <summary>Secondary progress: units done out of Progress2Max.</summary>
        protected int Progress2 { get; private set; }

        protected int Progress2Max { get; private set; }

        #endregion

        #region State

        protected CatapultTargetFile Target { get; }
        protected CatapultProject Project { get; private set; }
        protected ExecContext ExecContext { get; private set; }
        protected string Medium { get; private set; }
        protected XmlDocumentFormatter DocumentFormatter { get; private set; }
        protected CssStylesheetsCache StylesheetsCache { get; private set; }
        protected XmlConditionApplyer ConditionApplyer { get; private set; }
        protected CatapultKeywordsFile KeywordsFile { get; private set; }
        protected CatapultGlossaryFile MergedGlossaryFile { get; private set; }
        protected CatapultTocFile FullTocFile { get; private set; }
        protected CatapultFile CurrentSourceFile { get; private set; }
        protected CatapultTopicFile CurrentTopicSourceFile { get; private set; }
        protected IUrl OutputFolder { get; private set; }
        protected IUrl OutputContentFolder { get; set; }
        protected IUrl TempFolder { get; private set; }
        protected IUrl OutputFile { get; set; }
        protected UrlList OutputUrls { get; private set; }
        protected bool IsCloudBuild { get; private set; }
        protected bool InPreviewMode { get; private set; }
        protected bool GeneratePdf { get; private set; }
        protected bool DisableMasterPages { get; private set; }
        protected string ExpandingTextConversion { get; private set; }
        protected string PopupConversion { get; private set; }
        protected List<XmlNode> TocLinks { get; private set; }

        /// <summary>True when the processed topics hold index keywords.</summary>
        protected bool HasIndexEntries
        {
            get { return KeywordsFile.Count > 0; }
        }

        /// <summary>Topics (path → URL) holding a relationships proxy; likewise below.</summary>
        protected Dictionary<IUrl, IUrl> TopicsWithRelationshipsProxies { get; private set; }
        protected Dictionary<IUrl, IUrl> TopicsWithMiniTocProxies { get; private set; }
        protected Dictionary<IUrl, IUrl> TopicsWithListOfProxies { get; private set; }
        protected Dictionary<IUrl, IUrl> TopicsWithConceptsProxies { get; private set; }
        protected Dictionary<IUrl, IUrl> TopicsWithGlossaryProxies { get; private set; }
        protected Dictionary<IUrl, IUrl> TopicsWithIndexProxies { get; private set; }

        /// <summary>Topic path → URL of its processed copy in TempFolder.</summary>
        protected Dictionary<IUrl, IUrl> ProcessedTopicCopies { get; private set; }

        /// <summary>Processed copy → topic path.</summary>
        protected Dictionary<IUrl, IUrl> TopicCopyToSourceUrlMap { get; private set; }

        /// <summary>"tag" and "tag.class" met in the topics → the first topic's URL.</summary>
        protected Dictionary<string, string> ListOfStyleMap { get; private set; }

        private static IUrl FolderUrl(string path)
        {
            return new Url(path.TrimEnd(Path.DirectorySeparatorChar) + "/");
        }

        #endregion
    }
}
