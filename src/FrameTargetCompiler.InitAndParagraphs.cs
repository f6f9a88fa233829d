/*
 * Converts styled topic content into MIF paragraph and book structures and sets up the compile.
 * Init runs first: it checks the installed application through the plugin, resolves the book and
 * PDF output paths, loads the book template and picks a page layout or master page.
 * ProcessAllContent then walks the condition-filtered TOC, adds TOC, glossary and index proxies
 * where needed, flushes pending notes and closes the last chapter. The paragraph helpers translate
 * computed CSS (alignment, spacing, indents, leading, breaks, tabs, hyphenation) into Pgf property
 * nodes. The anchor and bookmark methods add hypertext and cross-reference markers and record them
 * in the URL-keyed maps declared here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CssKit;
using TELTATRO.CatapultCompilerKit;
using TELTATRO.XmlKit;
using System.IO;
using System.Xml;
using TELTATRO.MifKit;
using TELTATRO.AppKit;
using TELTATRO.FramePluginKit;

namespace TELTATRO.CatapultCompilerFrameKit
{
    public partial class FrameTargetCompiler : PrinterBasedTargetCompiler
    {
       #region members
        private int mRelationshipProxyCounter = 1;
        private int mRelationshipMarkerId = 1;
        private Dictionary<string, CssInheritedStyle> mRelationshipHeadingStyles = new Dictionary<string, CssInheritedStyle>();
        private Dictionary<string, CssInheritedStyle> mRelationshipItemStyles = new Dictionary<string, CssInheritedStyle>();
        private int mMiniTocProxyCounter = 1;
        private int mNextMiniTocId = 1;
        private int mListOfId = 1;
        private int mListOfProxyCounter = 1;
        private int mListOfStyleCounter = 1;
        private int mXrefFormatId = 1;
        private int mColorId = 1;
        /// <summary>
        /// MIF documents built for each chapter of the book.
        /// </summary>
        private List<MifDocument> mChapters = new List<MifDocument>();
        /// <summary>
        /// Localized subsystem label that Init attaches to every log entry it raises.
        /// </summary>
        private string mSubsystemUIString = LocalizedStrings.Get(42, "FrameMaker Output Compiler");
        private int mNextChapterIndex = 1;
        /// <summary>
        /// The maps below are keyed by topic or bookmark URL. The two marker maps keep the MText
        /// node of the most recent marker for a URL, while mTopic2ChapterMap keeps only the first
        /// chapter document recorded for it.
        /// </summary>
        private Dictionary<string, string> mProcessedTopics = new Dictionary<string, string>();
        /// <summary>
        /// Filled by AddTopicLinkMarker and AddTopicXRefMarker only when the URL has no entry yet,
        /// so a repeated bookmark keeps pointing at the chapter where it first appeared.
        /// </summary>
        private Dictionary<IUrl, MifDocument> mTopic2ChapterMap = new Dictionary<IUrl, MifDocument>();
        private Dictionary<IUrl, MifNode> mTopic2StartParagraphMap = new Dictionary<IUrl, MifNode>();
        private Dictionary<IUrl, CatapultTocFile> mTopic2TocMap = new Dictionary<IUrl, CatapultTocFile>();
        /// <summary>
        /// Holds the MText node of a "newlink" hypertext marker rather than the marker itself.
        /// Adding a marker again for the same URL replaces the entry.
        /// </summary>
        private Dictionary<IUrl, MifNode> mUrl2LinkMarkerMap = new Dictionary<IUrl, MifNode>();
        /// <summary>
        /// Holds the MText node of an ":xref:marker" cross-reference marker. Adding a marker again
        /// for the same URL replaces the entry.
        /// </summary>
        private Dictionary<IUrl, MifNode> mUrl2XRefMarkerMap = new Dictionary<IUrl, MifNode>();
        private Dictionary<string, MifNode> mCreatedPgfs = new Dictionary<string, MifNode>();
        private Dictionary<IUrl, Dictionary<string, MifNode>> mHtml2MifMap = new Dictionary<IUrl, Dictionary<string, MifNode>>();
        private Dictionary<string, MifNode> mTopicHtml2MifMap = new Dictionary<string, MifNode>();
        private MifNodeList mPendingLinks = new MifNodeList();
        private MifNodeList mPendingXRefs = new MifNodeList();
        private UrlList mPendingLinkMarkers = new UrlList();
        private UrlList mPendingXRefMarkers = new UrlList();
        private UrlList mUnresolvedUrls = new UrlList();
        private Stack<String> mMifCharacterStyleStack = new Stack<string>();
        private Stack<MifNode> mTextFlowStack = new Stack<MifNode>();
        private Stack<MifNode> mConditionStack = new Stack<MifNode>();
        /// <summary>
        /// Note lists paired with their next-number counters. At the end of ProcessAllContent the
        /// section and chapter pairs are passed by ref to GenerateEndOfNotesBlock, so each list and
        /// its counter must stay together.
        /// </summary>
        private List<MifNode> mEndOfBookNotes = new List<MifNode>();
        private int mNextEndOfBookNote = 1;
        private List<MifNode> mEndOfTopicNotes = new List<MifNode>();
        private int mNextEndOfTopicNote = 1;
        private List<MifNode> mEndOfSectionNotes = new List<MifNode>();
        private int mNextEndOfSectionNote = 1;
        private List<MifNode> mEndOfChapterNotes = new List<MifNode>();
        private int mNextEndOfChapterNote = 1;
        private int mNextConceptId = 1;
        private int mConceptProxyCounter = 1;
        private Dictionary<string, List<MifNode>> mConcept2BookmarkMap = new Dictionary<string, List<MifNode>>();
        private StringList mConceptTerms = new StringList();
        protected Dictionary<string, string> mShapeIdsToImagePaths = new Dictionary<string, string>();
        
        #region members - glossary processing
        private string mGlossaryDefinitionClass = "GlossaryPageDefinition";
        private string mGlossaryTermClass = "GlossaryPageTerm";
        private string mGlossaryHeadingClass = "GlossaryPageHeading";
        private Dictionary<string, string> mGeneratedGlossaryHeaders = new Dictionary<string, string>();
        #endregion
        #region members - generate list of processing
        private int mIndexColumnCount = 2;
        private Stack<XmlNode> mDepthDefinitionStack = new Stack<XmlNode>();
        private Stack<XmlNode> mListDefinitionStack = new Stack<XmlNode>();
        private Dictionary<string, int> mListStyleTable = new Dictionary<string, int>();
        private int mListCharId = 65;
        #endregion
        #region members - toc processing
        private int mNextAnchor = 1;
        private List<XmlNode> mPendingTocLinks = new List<XmlNode>();
        private StringList mTocLevels = new StringList();
        private Dictionary<string, IInheritedStyle> mTocHeadingStyles = new Dictionary<string, IInheritedStyle>();
        #endregion
        private List<String> mVariablesAlerted = new List<String>();
       #endregion

        #region constructors
       public FrameTargetCompiler(CatapultTargetFile file):base(file)
        {
            
        }
        #endregion      
        #region helper methods

        #region paragraph and text processing
        /// <summary>
        /// Maps CSS text-align onto PgfAlignment. Start is treated like Left, End like Right, and
        /// Justify becomes LeftRight. Left or Start is written only when allowLocalOverride is
        /// true, while Center, Justify, Right and End are always written. Any other value adds
        /// nothing.
        /// </summary>
        protected void SetAlignment(MifNode parent, CssComputedStyle style, CssTextAlign align, bool allowLocalOverride)
        {
            // Vertical cell styles also get their vertical alignment set, and then still fall
            // through to the horizontal mapping below.
            if (style.DisplayType == CssDisplayType.CellVertical)
            {
                SetCellVerticalAlignment(parent, style);
            }

            if (align == CssTextAlign.Left || align == CssTextAlign.Start)
            {
                if (allowLocalOverride == true)
                {
                   parent.AddValueChild("PgfAlignment", "Left");
                }
            }
            else if (align == CssTextAlign.Center)
            {
                parent.AddValueChild("PgfAlignment", "Center");
            }
            else if (align == CssTextAlign.Justify)
            {
                parent.AddValueChild("PgfAlignment", "LeftRight");
            }
            else if (align == CssTextAlign.Right)
            {
                parent.AddValueChild("PgfAlignment", "Right");
            }
            else if (align == CssTextAlign.End)
            {
                parent.AddValueChild("PgfAlignment", "Right");
            }
        }

        /// <summary>
        /// Writes PgfSpBefore into the Pgf child returned by AquireFirstChildByTagName on node. It
        /// is skipped when there is no top margin or the style is CellVertical. A negative result
        /// is dropped rather than written, so a margin-top of -4pt adds nothing.
        /// </summary>
        protected void AddParagraphSpacerBefore(MifNode node, IInheritedStyle style)
        {
            MifNode pgfFormat = node.AquireFirstChildByTagName("Pgf");
            if (style.Style.MarginTop != null && style.Style.DisplayType != CssDisplayType.CellVertical)
            {
                float spBefore = style.Style.MarginTop.GetPointValue(style.WidthPixels, style.FontSizePoints);
                if (spBefore >= 0)
                {
                    pgfFormat.AddValueChild("PgfSpBefore", String.Format("{0} pt", spBefore));
                }
            }
        }

        /// <summary>
        /// Mirror of AddParagraphSpacerBefore for the bottom margin. It writes PgfSpAfter under the
        /// Pgf child and skips CellVertical styles and negative values.
        /// </summary>
        protected void AddParagraphSpacerAfter(MifNode node, IInheritedStyle style)
        {
            MifNode pgfFormat = node.AquireFirstChildByTagName("Pgf");
            if (style.Style.MarginBottom != null && style.Style.DisplayType != CssDisplayType.CellVertical)
            {
                float spAfter = style.Style.MarginBottom.GetPointValue(style.WidthPixels, style.FontSizePoints);
                if (spAfter >= 0)
                {
                    pgfFormat.AddValueChild("PgfSpAfter", String.Format("{0} pt", spAfter));
                }
            }
        }

        /// <summary>
        /// Turns the fully inherited mc-hyphenate property into PgfHyphenate. When the property is
        /// missing, a non-local style is set to true and a local style is left unchanged so that it
        /// inherits. None writes false, Manual writes true, and Auto writes nothing.
        /// </summary>
        protected void SetHyphenation(MifNode parent, IInheritedStyle style, bool localStyle)
        {
            CssExpressionItem hypenation = style.Style.LookupFullyInherited("mc-hyphenate");

            if (hypenation == null)
            {
                if (localStyle == false)
                {
                    parent.SetChildValue("PgfHyphenate", true);
                }
                return;
            }
            
            CssHyphenate hyphenate = CssHyphenate.Auto;
            // A non-value expression leaves hyphenate at Auto, so nothing is written for it.
            if (hypenation is CssValueExpressionItem)
            {
                hyphenate = (hypenation as CssValueExpressionItem).Token.ToHyphenate();
            }

            if (hyphenate == CssHyphenate.None)
            {
                parent.SetChildValue("PgfHyphenate", false);
            }
            else if (hyphenate == CssHyphenate.Manual)
            {             
                parent.SetChildValue("PgfHyphenate", true);
            } 
        }

        /// <summary>
        /// Writes spacing, leading, left, first and right indents, and for layout cells a tab stop,
        /// directly onto parent. Top and bottom margins are skipped for CellVertical styles and
        /// when negative. A layout cell with no margin gets an explicit 0 pt.
        /// </summary>
        protected void SetMargins(MifNode parent, IInheritedStyle style)
        {
            float spBefore = 0;
            float spAfter = 0;
            if (style.Style.MarginTop != null && style.Style.DisplayType != CssDisplayType.CellVertical)
            {
                spBefore = style.Style.MarginTop.GetPointValue(style.WidthPixels, style.FontSizePoints);
                if (spBefore >= 0)
                {
                    parent.AddValueChild("PgfSpBefore", string.Format("{0} pt", spBefore));
                }
            }

            if (style.Style.MarginBottom != null && style.Style.DisplayType != CssDisplayType.CellVertical)
            {
                spAfter = style.Style.MarginBottom.GetPointValue(style.WidthPixels, style.FontSizePoints);
                if (spAfter >= 0)
                {
                    parent.AddValueChild("PgfSpAfter", string.Format("{0} pt", spAfter));
                }
            }

            // Layout cells with no bottom or top margin are pinned to 0 pt rather than left to the
            // format default.
            if (style.Style.MarginBottom == null && style.Style.DisplayType == CssDisplayType.LayoutCell)
            {
               parent.AddValueChild("PgfSpAfter", "0 pt");
            }

            if (style.Style.MarginTop == null && style.Style.DisplayType == CssDisplayType.LayoutCell)
            {
                parent.AddValueChild("PgfSpBefore", "0 pt");
            }

            // PgfLeading is the extra space over the font size, not the full line height. With a
            // 10pt font: line-height 14pt gives 4 pt, 1.5 gives 5 pt and 120% gives 2 pt. Any
            // other unit keeps the starting value of 2 pt.
            if (style.Style.LineHeight != null && style.Style.DisplayType != CssDisplayType.CellVertical)
            {
                float pt = 2;
                if (style.Style.LineHeight.Unit == Unit.pt) pt = style.Style.LineHeight.GetPointValue(style.WidthPixels, style.FontSizePoints) - (float)style.FontSizePoints;
                else if (style.Style.LineHeight.Unit == Unit.none) pt = ((float)style.FontSizePoints) * style.Style.LineHeight.NumberValue - (float)style.FontSizePoints;
                else if (style.Style.LineHeight.Unit == Unit.percentage) pt = ((float)style.FontSizePoints) * (style.Style.LineHeight.NumberValue / 100.0f) - (float)style.FontSizePoints;
                parent.AddValueChild("PgfLeading", string.Format("{0} pt", pt));
            }

            float iLeft = 0; // normal FrameMaker indent
            iLeft = GetLeftMargin(style);
            // A negative left margin writes no indents at all, and that also skips the layout-cell
            // tab stop.
            if (iLeft >= 0)
            {
                string indentValue = String.Format("{0} pt", iLeft);
                parent.AddValueChild("PgfLIndent", indentValue);
                
                if (style.Style.DisplayType == CssDisplayType.LayoutCell)
                {
                    Value indentTab = new Value("15pt");
                    float tFirst = iLeft - indentTab.GetPointValue(100);
                    MifNode fIndent = parent.AquireChildByTagName("PgfFIndent", true);
                    fIndent.Value = string.Format("{0} pt", tFirst);
                    fIndent.ValueType = TELTATRO.MifKit.ValueType.STRING;

                    Value tabX = new Value(iLeft, Unit.pt);
                    MifNode ts = parent.AddChild("TabStop");
                    ts.AddValueChild("TSX", tabX.ToString());
                    ts.AddValueChild("TSType", "Left");
                    ts.AddChild("TSLeaderStr", " ");                    
                }
                else if (style.Style.AutoNumberPosition != CssAutoNumberPosition.mcIndentFirst)
                {
                    parent.AddValueChild("PgfFIndent", indentValue);
                }
            }

            float iRight = 0;
            if (style.Style.MarginRight != null && style.Style.DisplayType != CssDisplayType.CellVertical)
            {
                iRight = style.Style.MarginRight.GetPointValue(style.WidthPixels, style.FontSizePoints);
                if (iRight >= 0)
                {
                    parent.AddValueChild("PgfRIndent", String.Format("{0} pt", iRight));
                }
            }

             float textIndent = 0;
             // text-indent is relative to the left margin and overwrites any PgfFIndent set above.
             // With a left margin of 20pt and text-indent 10pt the first line sits at 30 pt.
             // Layout cells are excluded so their hanging indent survives.
             if (style.Style.TextIndent != null && style.Style.DisplayType != CssDisplayType.LayoutCell)
            {
                textIndent = style.Style.TextIndent.GetPointValue(style.WidthPixels, style.FontSizePoints);
                textIndent += iLeft;
                MifNode fIndent = parent.AquireChildByTagName("PgfFIndent", true);
                fIndent.Value = string.Format("{0} pt", textIndent);
                fIndent.ValueType = TELTATRO.MifKit.ValueType.STRING;
            }
        }

        /// <summary>
        /// With allowLocalOverride, placement starts as Anywhere and the keep flags are written as
        /// false unless "avoid" sets them true. Without it, only the CSS values that ask for
        /// something are written.
        /// </summary>
        protected void SetPageBreaks(MifNode parent, CssComputedStyle style, bool allowLocalOverride, bool setPageBreakBefore)
        {
            if (allowLocalOverride == true)
            {
              parent.SetChildStringValue("PgfPlacement", "Anywhere");
            }
            String pBreaks = style.LookupString("page-break-before");
            // setPageBreakBefore forces a page-top start even when the CSS does not ask for it.
            if (pBreaks == "always" || setPageBreakBefore)
            {
                parent.SetChildStringValue("PgfPlacement", "PageTop");
            }
            if (pBreaks == "avoid")
            {
                parent.AddChild("PgfWithPrev", true);
            }
            else if (allowLocalOverride == true)
            {
                parent.AddChild("PgfWithPrev", false);
            }

            pBreaks = style.LookupString("page-break-after");
            if (pBreaks == "avoid")
            {
                parent.SetChildValue("PgfWithNext", true);
            }
            else if (allowLocalOverride == true)
            {
                parent.AddChild("PgfWithNext", false);
            }

            // The widows value is copied as the PgfBlockSize string without being parsed.
            pBreaks = style.LookupString("widows");
            if (!String.IsNullOrEmpty(pBreaks))
            {
                parent.SetChildStringValue("PgfBlockSize", pBreaks);
            }
        }

        /// <summary>
        /// Places the auto-number tab and hanging indent. With an explicit mc-auto-number-offset
        /// and the indent-first position, the first line moves left of the body by the offset and
        /// the method returns. For example, a left margin of 36pt with an offset of 20pt gives
        /// PgfFIndent 16 pt and a tab at 36pt. Otherwise the offset defaults to 15pt.
        /// </summary>
        protected void SetTabStops(MifNode parent, IInheritedStyle style, bool allowLocalOverride)
        {
            float iLeft = 0;
            iLeft = GetLeftMargin(style);

            string dist = style.Style.LookupString("mc-auto-number-offset");
            
            if (dist != null && style.Style.AutoNumberPosition == CssAutoNumberPosition.mcIndentFirst)
            {
                Value indentTab = new Value(dist);
                float tFirst = iLeft - indentTab.GetPointValue(100);
                MifNode fIndent = parent.AquireChildByTagName("PgfFIndent", true);
                fIndent.Value = string.Format("{0} pt", tFirst);
                fIndent.ValueType = TELTATRO.MifKit.ValueType.STRING;

                Value tabX = new Value(iLeft, Unit.pt);
                MifNode ts = parent.AddChild("TabStop");
                ts.AddValueChild("TSX", tabX.ToString());
                ts.AddValueChild("TSType", "Left");
                ts.AddChild("TSLeaderStr", " ");
                return;
            }

            if (dist == null)
            {
                dist = "15pt";
            }

            // Reached for indent-first only when no offset was given, so the hanging amount here
            // is always the 15pt default.
            if (style.Style.AutoNumberPosition == CssAutoNumberPosition.mcIndentFirst)
            {
                Value indentTab = new Value(dist);
                float tFirst = iLeft - indentTab.GetPointValue(100);
                MifNode fIndent = parent.AquireChildByTagName("PgfFIndent", true);
                fIndent.Value = string.Format("{0} pt", tFirst);
                fIndent.ValueType = TELTATRO.MifKit.ValueType.STRING;
            }

            // Every path that gets past the early return adds a left tab stop at the left margin.
            if (dist != null)
            {
                Value tabX = new Value(iLeft, Unit.pt);
                MifNode ts = parent.AddChild("TabStop");
                ts.AddValueChild("TSX", tabX.ToString());
                ts.AddValueChild("TSType", "Left");
                ts.AddChild("TSLeaderStr", " ");
            }

        }

        /// <summary>
        /// Adds a list-type suffix to the style name in place. For example, "List" with Decimal
        /// becomes "List_Numbered". List types without a case here leave the name unchanged.
        /// </summary>
        protected void AppendListType(ref string styleName, CssListStyleType type)
        {
            switch (type)
            {
                case CssListStyleType.Decimal:
                    styleName = styleName + "_Numbered";
                    break;
                case CssListStyleType.UpperAlpha:
                    styleName = styleName + "_UpperAlpha";
                    break;
                case CssListStyleType.LowerAlpha:
                    styleName = styleName + "_LowerAlpha";
                    break;
                case CssListStyleType.UpperRoman:
                    styleName = styleName + "_UpperRoman";
                    break;
                case CssListStyleType.LowerRoman:
                    styleName = styleName + "_LowerRoman";
                    break;
                case CssListStyleType.Circle:
                    styleName = styleName + "_Circle";
                    break;
                case CssListStyleType.Disc:
                    styleName = styleName + "_Disc";
                    break;
                case CssListStyleType.Square:
                    styleName = styleName + "_Square";
                    break;
            }

        }

        /// <summary>
        /// Maps the mc-leader-format keywords dot, dash and underline to ".", "-" and "_". An empty
        /// value becomes ".", and any other string is used as the leader as it is.
        /// </summary>
        private string GetLeaderFormat(IInheritedStyle style)
        {
            string leaderFormat = style.Style.LookupString("mc-leader-format");
            if (String.IsNullOrEmpty(leaderFormat))
            {
                leaderFormat = ".";
            }
            else if (leaderFormat == "dot")
            {
                leaderFormat = ".";
            }
            else if (leaderFormat == "dash")
            {
                leaderFormat = "-";
            }
            else if (leaderFormat == "underline")
            {
                leaderFormat = "_";
            }
            return leaderFormat;
        }

        /// <summary>
        /// Computes the leader tab position in points: the page width minus both page margins,
        /// minus a fixed 50 points, minus mc-leader-offset (0pt when unset). For example, a 612pt
        /// page with 72pt margins and no offset gives 418pt.
        /// </summary>
        private Value GetLeaderOffset(IInheritedStyle style)
        {
            string leaderOffset = style.Style.LookupString("mc-leader-offset");
            if (String.IsNullOrEmpty(leaderOffset))
            {
                leaderOffset = "0pt";
            }

            Value offsetValue = new Value(leaderOffset);
            float right = mPageWidth.GetPointValue(100) - mPageRightMargin.GetPointValue(100);
            right -= mPageLeftMargin.GetPointValue(100);
            right -= 50; // this compensates for approximate leader width
            Value right_side = new Value(String.Format("{0}pt", right));
            float normalized_left = right_side.GetPointValue(100) - offsetValue.GetPointValue(100);
            return new Value(String.Format("{0}pt", normalized_left));
        }

        /// <summary>
        /// Returns mc-leader-align with a leading capital, defaulting to "Right" when the property
        /// is empty.
        /// </summary>
        private string GetLeaderAlign(IInheritedStyle style)
        {
            string leaderAlign = style.Style.LookupString("mc-leader-align");
            if (String.IsNullOrEmpty(leaderAlign))
            {
                leaderAlign = "right";
            }

            return TELTATRO.CoreKit.StringHelpers.Capitalize(leaderAlign);
        }
        #endregion
        #endregion

        #region IFileCompiler Members

        /// <summary>
        /// Uses the target's FileExtension attribute when it is set, otherwise "fm".
        /// </summary>
        public override string DefaultOutputExtension
        {
            get {
                string extension = Target.LookupAttribute("FileExtension");
                if (String.IsNullOrEmpty(extension))
                {
                    return "fm";
                }
                else
                {
                    return extension;
                }
            }
        }

        /// <summary>
        /// Must run before any content is processed. It sets up mFramePlugin, OutputFile, mBookUrl,
        /// mBook, mFrameVersionInfo and the pending layout or master page that the rest of the
        /// compile depends on.
        /// </summary>
        protected override void Init()
        {
            // mInit is read before base.Init() runs, so the language check below sees the state
            // from before that call.
            bool ignoreLanguage = mInit;
            base.Init();
            mFramePlugin = new FramePlugin();

            // Stops the compile with an exception when the plugin reports no installed version. An
            // unsupported version only logs a warning and the compile continues.
            if (mFramePlugin.LookupHighestFrameMakerVersion() == null)
            {
                throw new FrameCompilerException(new LogEntry()
                {
                     ErrorID = 100000,
                     Subsystem = mSubsystemUIString,
                     LongMessage = LocalizedStrings.Get(9, "Adobe FrameMaker is not installed on the system. It is required to generate FrameMaker output.")
                }); 
            }
			
			if (!mFramePlugin.IsSupportedVersion())
			{
				LogEntry warningEntry = new LogEntry();                   
				warningEntry.ErrorID = 100021;
				warningEntry.Subsystem = mSubsystemUIString;
				warningEntry.LongMessage = LocalizedStrings.Get(85, "Warning: Your version of FrameMaker is not officially supported in this version of Flare. Results may vary.");
				ExecContext.LogWarning(warningEntry);
			}

            // if we're in the init phase of our parent class, don't check language support
            if (!ignoreLanguage && Target.GetTargetLanguage(true) != null && Target.GetTargetLanguage(true) != "none")
            {
                if (!MifDocument.IsMifSupportedLanguage(Target.GetTargetLanguage(true)))
                {
                    LogEntry warningEntry = new LogEntry();
                    warningEntry.ErrorID = 100001;
                    warningEntry.Subsystem = mSubsystemUIString;
                    warningEntry.Message = String.Format(LocalizedStrings.Get(76,"Warning: The current language is {0}. This language is not fully supported by Adobe FrameMaker. Generated content may not look similar to the source content."),XmlLanguageManager.Shared.GetFullName(Target.GetTargetLanguage(true)));             
                    LogWarning(warningEntry);
                }
            }

            Url outputUrl;

            outputUrl = OutputFolder.ToUrl();

            OutputContentFolder = outputUrl.Duplicate();
            FileSystem.Shared.CreateDirectory(OutputContentFolder);

            // With no OutputFile set, the book name comes from the target name; for example, a
            // target named "Manual" gives "Manual.book", and a target with no name gives
            // "FrameBook.book". An explicit name first goes through variable substitution.
            string outFile = Target.OutputFile;
            if (String.IsNullOrEmpty(outFile))
            {
                outFile = "FrameBook.book";
                if (!String.IsNullOrEmpty(Target.Name))
                {
                    outFile = String.Format("{0}.{1}", Target.Name, "book");
                }
            }
            else
            {
                outFile = ProcessVariableText(outFile, Target, null, null);
            }

            mBookUrl = new Url(OutputFolder, outFile);

            // Only book, pdf and fm extensions are kept. Anything else, such as "docx", is changed
            // to book.
            if (mBookUrl.Extension != "book" &&
                mBookUrl.Extension != "pdf" &&
                mBookUrl.Extension != "fm")
            {
                mBookUrl.Extension = "book";
            }

            // For PDF output, OutputFile keeps the requested path while mBookUrl is switched to a
            // .book extension, so the book is written first and the PDF is produced from it.
            // CheckDistiller runs before that switch.
            if (mBookUrl.Extension == "pdf" || GeneratePdf)
            {
                CheckDistiller();
                OutputFile = mBookUrl.ToUrl();
                mBookUrl.Extension = "book"; // need to generate the mif before we make the pdf
            }
            else
            {
                OutputFile = mBookUrl;
            }


            // The book starts from a bundled MIF template, and its SourceUrl is then pointed at
            // the resolved output path.
            IUrl bk =  new Url("resources:FrameCompiler/Book.mif");

            mBook = new MifDocument();
            mBook.Load(bk);

            mBook.SourceUrl = mBookUrl;
            mFrameVersionInfo = mFramePlugin.GetFrameMakerInstalledVersion();
            // For installed major file versions of 8 or higher, the version value on the root's
            // first child is set to "8.00".
            if (mFrameVersionInfo.FileMajorPart >= 8)
            {
                mBook.RootNode.FirstChild.Value = "8.00";
            }

            // Layout priority: the target's MasterPageLayout, then its MasterPage unless master
            // pages are disabled, then the project's MasterPageLayout. The project layout is used
            // only when the target named neither. When master pages are disabled, the project
            // layout is still used.
            bool layoutWasSpecified = false;
            string layoutPath = XmlNodeWrapper.GetAttributeString(Target.XmlRoot, "MasterPageLayout", null);
            if (!String.IsNullOrEmpty(layoutPath))
            {
                mPendingPageLayout = Project.ResolveLocalLink(layoutPath);
                layoutWasSpecified = true;
            }
            else if (!DisableMasterPages)
            {
                string masterPath = XmlNodeWrapper.GetAttributeString(Target.XmlRoot, "MasterPage", null);
                if (!String.IsNullOrEmpty(masterPath))
                {
                    mPendingMasterPage = Project.ResolveLocalLink(masterPath);
                    layoutWasSpecified = true;
                }
            }

            if (!layoutWasSpecified && !String.IsNullOrEmpty(Project.MasterPageLayout))
            {
                mPendingPageLayout = Project.ResolveLocalLink(Project.MasterPageLayout);
            }
        }

        /// <summary>
        /// The order matters. The TOC link map and progress range are set up first, then the
        /// condition-filtered TOC is processed and scanned. Proxies are added after that, pending
        /// section and chapter notes are flushed, and CloseChapter runs last to finish the final
        /// chapter.
        /// </summary>
        protected override void ProcessAllContent()
        {

            FillTocLinkMap();
            SetProgress2(0, TocLinks.Count);

            mFrameTocFile = ApplyConditions(FullTocFile);
            ProcessTocEntryChildNodes(mFrameTocFile.XmlRoot, 1);
          
            // toc entry related stuff

            if (Target.GenerateTOCProxy && !HasTocProxy(mFrameTocFile))
            {
                XmlNode tocProxy = GenerateTOCProxy(mFrameTocFile);
                ScanTocEntry(tocProxy, 1);
            }

            ScanTocEntryChildNodes(mFrameTocFile.XmlRoot, 0);

            // A glossary proxy is added only when no topic already holds one, the target asks for
            // it and the merged glossary has at least one term. The index proxy follows the same
            // rule with index entries.
            if (TopicsWithGlossaryProxies.Count == 0 && Target.GenerateGlossaryProxy)
            {
                if (MergedGlossaryFile.Term2EntryMap.Count > 0)
                {
                    XmlNode glossaryProxy = GenerateGlossaryProxy(mFrameTocFile);
                    ScanTocEntry(glossaryProxy, 1);
                }
            }

            if (TopicsWithIndexProxies.Count == 0 && Target.GenerateIndexProxy)
            {
                if (HasIndexEntries)
                {
                    XmlNode indexProxy = GenerateIndexProxy(mFrameTocFile);
                    ScanTocEntry(indexProxy, 1);
                }
            }

            // Notes still pending at the end of the content are written out here, before the
            // chapter they belong to is closed.
            GenerateEndOfNotesBlock(mEndOfSectionNotes, ref mNextEndOfSectionNote);
            GenerateEndOfNotesBlock(mEndOfChapterNotes, ref mNextEndOfChapterNote);

            CloseChapter();
        }

        protected override void SaveOutputFiles(CatapultTargetOutputFile output)
        {
            // The output file list is a new UrlList built from OutputUrls.
            output.Files = new UrlList(OutputUrls);
        }
        #endregion

        /// <summary>
        /// Puts a hypertext "newlink" marker at the start of the paragraph's ParaLine child, so
        /// topicPara must already have one. The URL then maps to the MText node, and the chapter is
        /// recorded only if the URL has none yet.
        /// </summary>
        protected void AddTopicLinkMarker(IUrl absPath, MifNode topicPara)
        {
            string markerText = GetTopicMarkerIdentifier(absPath);
            MifNode line = topicPara.GetChildByTagName("ParaLine");
            
            MifNode markerNode = line.Document.CreateNode("Marker");
            line.PrependChild(markerNode);

            // The marker is given both the numeric hypertext type and its type name.
            markerNode.AddChild("MType", (int)MifMarkerType.Hypertext);
            markerNode.AddChild("MTypeName", "Hypertext");

            MifNode textNode = markerNode.AddChild("MText", "newlink " + markerText); // construct target 
            markerNode.AquireUnique(); // remove contents so that we can check for dupes

            mUrl2LinkMarkerMap[absPath] = textNode;

            if(!mTopic2ChapterMap.ContainsKey(absPath))
            {
                mTopic2ChapterMap[absPath] = textNode.Document;
            }
        }

        /// <summary>
        /// Same as AddTopicLinkMarker but for a cross-reference marker. Its text is the topic
        /// identifier followed by ":xref:marker", and it is registered in mUrl2XRefMarkerMap.
        /// </summary>
        protected void AddTopicXRefMarker(IUrl absPath, MifNode topicPara)
        {
            string markerText = GetTopicMarkerIdentifier(absPath);
            MifNode line = topicPara.GetChildByTagName("ParaLine");
            
            MifNode markerNode = line.Document.CreateNode("Marker");
            line.PrependChild(markerNode);

            markerNode.AddChild("MType", (int)MifMarkerType.CrossRef);
            MifNode textNode = markerNode.AddChild("MText", markerText
                + ":xref:marker"); // #nnn -> nnn:xref:marker
            markerNode.AquireUnique(); // remove contents so that we can check for dupes

            mUrl2XRefMarkerMap[absPath] = textNode;

            if (!mTopic2ChapterMap.ContainsKey(absPath))
            {
                mTopic2ChapterMap[absPath] = textNode.Document;
            }
        }

        /// <summary>
        /// The chapter and paragraph are assured and conditions applied before the attributes are
        /// read, so markers and links always have a current paragraph. Attributes are checked in
        /// the order name, popup target, href. The first one present decides the handling; with
        /// none, nothing else is done.
        /// </summary>
        protected void ProcessAnchor(SpanBox box)
        {
            AssureChapter(box);
            AssureParagraph(box);
            ApplyConditions(mCurrentPara);
            XmlNode element = box.SourceElement;

            string anchor = XmlNodeWrapper.GetAttributeString(element, "name", null);
            if (!String.IsNullOrEmpty(anchor))
            {
                ProcessBookmark(box, anchor);
                return;
            }

            // A popup anchor renders only its children, so its text appears but it does not become
            // a link.
            string target = XmlNodeWrapper.GetAttributeString(element, "target", null);
            if (!String.IsNullOrEmpty(target) && target == "_popup")
            {
                // implicitly handle popup links as non-links
                ProcessTopicLayoutChildNodes(box);
                return;
            }

            string href = XmlNodeWrapper.GetAttributeString(element, "href", null);
            if(!String.IsNullOrEmpty(href))
            {
                ProcessHyperlink(box, href);
                return;
            }
        }

        /// <summary>
        /// Builds the bookmark URL from the box document's file-system path, with the bookmark as
        /// its fragment. It then adds both a hypertext marker and a cross-reference marker to
        /// mCurrentPara, so links and cross-references can both find it.
        /// </summary>
        protected void ProcessBookmark(IBox box, string bookmark)
        {
            // Note: this is for the creation of landmarks; not for the creation of hyperlinks
            // Note: This is on the box document before expanded glossary terms are rolled out into the target document
            Url saveUrl = new Url(box.Layout.BoxDocument.SourceUrl.ToFileSystemPath(), UrlParseOptions.None,
                UriKind.RelativeOrAbsolute);

            saveUrl.Fragment = bookmark;

            AddTopicLinkMarker(saveUrl, mCurrentPara);
            AddTopicXRefMarker(saveUrl, mCurrentPara);

            // Children are processed after the markers are prepended, so the bookmark's own text
            // follows the markers in the paragraph.
            ProcessTopicLayoutChildNodes(box);
        }
    }
}
