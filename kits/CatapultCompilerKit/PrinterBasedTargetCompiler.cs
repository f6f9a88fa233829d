using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.MifKit;
using TELTATRO.CssKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;
using TELTATRO.XmlFormatKit;
using TELTATRO.XmlConditionsKit;
using TELTATRO.XmlPageKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultCompilerKit;
using ValueType = TELTATRO.MifKit.ValueType;

namespace TELTATRO.CatapultCompilerKit
{
    public abstract class PrinterBasedTargetCompiler : ILanguageSkinProvider
    {
        public virtual string DefaultOutputExtension { get; }
        protected virtual void Init() { throw new NotImplementedException(); }
        protected virtual void ProcessAllContent() { throw new NotImplementedException(); }
        protected virtual void SaveOutputFiles(CatapultTargetOutputFile output) { throw new NotImplementedException(); }
        protected virtual void GenerateFinalOutputConcepts() { throw new NotImplementedException(); }
        protected virtual IUrl GenerateFinalTarget1() { throw new NotImplementedException(); }
        protected virtual Task<bool> ViewFinalTargetCoreAsync(IUrl url, string openWithCommand) { throw new NotImplementedException(); }
        protected virtual CatapultTocFile GenerateComputedToc1(IUrl outputFile, int depth) { throw new NotImplementedException(); }
        protected virtual int ProcessGlossaryProxy(IBox box) { throw new NotImplementedException(); }
        protected virtual void GenerateFinalOutputIndex() { throw new NotImplementedException(); }
        protected virtual int ProcessIndexProxy(IBox box) { throw new NotImplementedException(); }
        protected virtual void GenerateFinalOutputToc(CatapultTocFile file) { throw new NotImplementedException(); }
        protected virtual int ProcessTocProxy(IBox box) { throw new NotImplementedException(); }
        protected virtual int UpdateSourceFile1(BoxDocumentCompiler comp) { throw new NotImplementedException(); }
        protected bool mInit;
        protected int mCurrentTocDepth;
        protected Dictionary<IUrl, FilePath> mFiles;
        protected Stack<XmlNode> mHeadingsToInject;
        protected IUrl mBrandingStylesheet;
        protected CatapultTargetFile Target { get; }
        protected CatapultProject Project { get; }
        protected ExecContext ExecContext { get; }
        protected string Medium { get; }
        protected XmlDocumentFormatter DocumentFormatter { get; }
        protected CssStylesheetsCache StylesheetsCache { get; }
        protected XmlConditionApplyer ConditionApplyer { get; }
        protected CatapultKeywordsFile KeywordsFile { get; }
        protected CatapultGlossaryFile MergedGlossaryFile { get; }
        protected CatapultTocFile FullTocFile { get; }
        protected CatapultFile CurrentSourceFile { get; }
        protected CatapultTopicFile CurrentTopicSourceFile { get; }
        protected IUrl OutputFolder { get; }
        protected IUrl OutputContentFolder { get; set; }
        protected IUrl TempFolder { get; }
        protected IUrl OutputFile { get; set; }
        protected UrlList OutputUrls { get; }
        protected bool IsCloudBuild { get; }
        protected bool InPreviewMode { get; }
        protected bool GeneratePdf { get; }
        protected bool DisableMasterPages { get; }
        protected bool HasIndexEntries { get; }
        protected string ExpandingTextConversion { get; }
        protected string PopupConversion { get; }
        protected List<XmlNode> TocLinks { get; }
        protected Dictionary<IUrl, IUrl> TopicsWithRelationshipsProxies { get; }
        protected Dictionary<IUrl, IUrl> TopicsWithMiniTocProxies { get; }
        protected Dictionary<IUrl, IUrl> TopicsWithListOfProxies { get; }
        protected Dictionary<IUrl, IUrl> TopicsWithConceptsProxies { get; }
        protected Dictionary<IUrl, IUrl> TopicsWithGlossaryProxies { get; }
        protected Dictionary<IUrl, IUrl> TopicsWithIndexProxies { get; }
        protected Dictionary<IUrl, IUrl> ProcessedTopicCopies { get; }
        protected Dictionary<IUrl, IUrl> TopicCopyToSourceUrlMap { get; }
        protected Dictionary<string, string> ListOfStyleMap { get; }
        protected PrinterBasedTargetCompiler(CatapultTargetFile file) { }
        protected void LogWarning(LogEntry entry) { throw new NotImplementedException(); }
        protected void LogLine(string message) { throw new NotImplementedException(); }
        protected void LogHelpControlWarning(IBox box, string controlName) { throw new NotImplementedException(); }
        protected void LogCurrentFileWarning(string message, int errorID) { throw new NotImplementedException(); }
        protected bool IncludeInBuild(IUrl url) { throw new NotImplementedException(); }
        protected IUrl GetOutputUrl(IUrl url) { throw new NotImplementedException(); }
        protected IUrl CopyLinkedFileToOutput(IUrl url) { throw new NotImplementedException(); }
        protected BoxDocumentCompiler CreateBoxDocumentCompiler(XmlDocument doc) { throw new NotImplementedException(); }
        protected string GetComputedLanguage() { throw new NotImplementedException(); }
        protected string GetLanguageSkinProperty(string language, string path, string defaultValue) { throw new NotImplementedException(); }
        protected string GetLanguageSkinStyleProperty(IInheritedStyle style, string property) { throw new NotImplementedException(); }
        protected CssInheritedStyle GetInheritedStyle(IBox box, string tag, string className, CssSkipLocalStyle skip) { throw new NotImplementedException(); }
        protected CssInheritedStyle AcquireInheritedStyle(IBox box, CssSkipLocalStyle skip) { throw new NotImplementedException(); }
        protected void CollectRelationships(IUrl topicUrl, Dictionary<string, UrlList> relationships) { throw new NotImplementedException(); }
        protected bool IncludedInToc(IUrl url) { throw new NotImplementedException(); }
        protected void SetProgress2(int value, int max) { throw new NotImplementedException(); }
        protected void IncProgress2(int delta) { throw new NotImplementedException(); }
        protected void FillTocLinkMap() { throw new NotImplementedException(); }
        protected CatapultTocFile ApplyConditions(CatapultTocFile toc) { throw new NotImplementedException(); }
        protected bool HasTocProxy(CatapultTocFile toc) { throw new NotImplementedException(); }
        protected XmlNode GenerateTOCProxy(CatapultTocFile toc) { throw new NotImplementedException(); }
        protected XmlNode GenerateGlossaryProxy(CatapultTocFile toc) { throw new NotImplementedException(); }
        protected XmlNode GenerateIndexProxy(CatapultTocFile toc) { throw new NotImplementedException(); }
        protected string ProcessVariableText(string text, CatapultTargetFile target, object arg3, object arg4) { throw new NotImplementedException(); }
        protected IBox ConvertXmlToIBox(string xml, bool flag, ref BoxLayout layout) { throw new NotImplementedException(); }
        protected bool HaveValidChapterBreaks(bool masterPagesEnabled) { throw new NotImplementedException(); }
        protected string GetIndexHeading(char c) { throw new NotImplementedException(); }
        protected float GetLeftMargin(IInheritedStyle style) { throw new NotImplementedException(); }
        protected Size CalculateDimensions(Size originalSize, IBox box) { throw new NotImplementedException(); }
        protected void ThrowOnAborted() { throw new NotImplementedException(); }
        protected int HeadingLevel(string elementName) { throw new NotImplementedException(); }
        protected int TocDepth(XmlNode tocEntry) { throw new NotImplementedException(); }
        protected void SetupAutoNumProperties(XmlNode tocEntry) { throw new NotImplementedException(); }
        protected string GetTopicTitle(CatapultTopicFile topic) { throw new NotImplementedException(); }
        protected void ProcessTopic(CatapultTopicFile topic) { throw new NotImplementedException(); }
        protected void CacheListOfData(XmlNode root, IUrl url) { throw new NotImplementedException(); }
        protected TELTATRO.MifKit.MifNode CreateXRef(IBox box) { throw new NotImplementedException(); }
    }
}
