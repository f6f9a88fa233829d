/*
 * Turns table box styles into MIF table-format nodes and walks the TOC XML tree to build
 * FrameMaker chapters from linked topics. ScanTocEntry recurses through TOC entries via
 * ScanTocEntryChildNodes. For each linked topic it builds a mini TOC of the topic's headings
 * (GenerateToc, GenerateTocEntries), grafts those mini TOCs under the entry (GenerateFullToc),
 * processes the topic, and saves a copy with absolute links to the temp folder. At a chapter break
 * or section start, pending notes are flushed, CloseChapter files the current chapter, and
 * ProcessChapterBreak records the numbering and layout for the next one. AssureChapter and
 * AssureParagraph then create the next chapter and paragraph lazily, the first time content needs
 * them. ProcessTocProxy remembers where the TOC goes, and ProcessFinalToc later turns that book
 * component into a derived TOC; all of this shares state through the m-prefixed fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultCompilerKit;
using TELTATRO.MifKit;
using TELTATRO.MimicFlareIntegrationKit;
using TELTATRO.EchoFlareIntegrationKit;
using TELTATRO.XmlKit;
using TELTATRO.FramePluginKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;
using TELTATRO.CssKit;

namespace TELTATRO.CatapultCompilerFrameKit
{
    public partial class FrameTargetCompiler : PrinterBasedTargetCompiler
    {
        #region virtual methods

        #region tables

        /// <summary>
        /// Adds one TblColumn per column, numbered from 0 in the order of tableBox.Columns. Each
        /// width is the pixel width converted to points plus 2, so a column that converts to 72 is
        /// written as "74 pt".
        /// </summary>
        protected void SetTableColumns(MifNode tblFormat, TableBox tableBox)
        {
            int i = 0;
            foreach (var column in tableBox.Columns)
            {
                MifNode tblColumn = tblFormat.AddChild("TblColumn");
                tblColumn.AddChild("TblColumnNum", i++);
                tblColumn.AddValueChild("TblColumnWidth", string.Format("{0} pt", ConvertPixelsToPoints(column.Width) + 2));
            }
        }

        /// <summary>
        /// The calls run in a fixed order, so the table-format children appear in this order:
        /// columns, margins, alignment, placement, title placement, then rulings.
        /// </summary>
        protected void SetTableFormatting(MifNode tblFormat, TableBox tableBox)
        {
            SetTableColumns(tblFormat, tableBox);
            SetTableMargins(tblFormat, tableBox);
            SetTableAlignment(tblFormat, tableBox);
            SetTablePlacement(tblFormat, tableBox);
            SetTableTitlePlacement(tblFormat, tableBox);
            SetTableRulings(tblFormat, tableBox);
        }

        /// <summary>
        /// TblLIndent is always written, using GetLeftMargin. The right, top and bottom values are
        /// written only when the style sets them.
        /// </summary>
        protected void SetTableMargins(MifNode tblFormat, TableBox tableBox)
        {
            // apply left margin with indent
            CssComputedStyle tableStyle = tableBox.CachedStyle.Style;
            tblFormat.AddValueChild("TblLIndent", String.Format("{0}pt", GetLeftMargin(tableBox.CachedStyle)));
            // The right margin goes through GetPixelValue and the pixel-to-point conversion,
            // whereas top and bottom use GetPointValue with the box width and font size as
            // reference values.
            if (tableStyle.MarginRight != null)
            {
                tblFormat.AddValueChild("TblRIndent", String.Format("{0} pt",
                    ConvertPixelsToPoints(tableStyle.MarginRight.GetPixelValue()))
                );
            }
            if (tableStyle.MarginTop != null)
            {
                float top = tableStyle.MarginTop.GetPointValue(tableBox.CachedStyle.WidthPixels,
                    tableBox.CachedStyle.FontSizePoints);
                // A negative top margin, for example -4, produces no TblSpBefore node at all,
                // rather than a negative spacing value.
                if (top >= 0) tblFormat.AddValueChild("TblSpBefore", string.Format("{0} pt", top));
            }
            if (tableStyle.MarginBottom != null)
            {
                float bottom = tableStyle.MarginBottom.GetPointValue(tableBox.CachedStyle.WidthPixels,
                    tableBox.CachedStyle.FontSizePoints);
                // Negative bottom margins are dropped the same way, so no TblSpAfter node is
                // written for them.
                if (bottom >= 0) tblFormat.AddValueChild("TblSpAfter", string.Format("{0} pt", bottom));
            }
        }

        protected void SetTablePlacement(MifNode tblFormat, TableBox tableBox)
        {
            // Every table gets the same placement, whatever the box style says.
            tblFormat.AddValueChild("TblPlacement", "Anywhere");
        }

        protected void SetTableRulings(MifNode tblFormat, TableBox tableBox)
        {
            // Without a border object, no ruling nodes are added. Otherwise each side is written
            // only when that side exists and is visible, using its own MIF tag.
            if (tableBox.CachedStyle.Border == null) return;
            BoxStyle style = tableBox.CachedStyle;
            if (style.Border.Left != null && style.Border.Left.Visible)
            {
                SetCellRuling(tblFormat, "TblLRuling", style.Border.Left);
            }
            if (style.Border.Right != null && style.Border.Right.Visible)
            {
                SetCellRuling(tblFormat, "TblRRuling", style.Border.Right);
            }
            if (style.Border.Top != null && style.Border.Top.Visible)
            {
                SetCellRuling(tblFormat, "TblTRuling", style.Border.Top);
            }
            if (style.Border.Bottom != null && style.Border.Bottom.Visible)
            {
                SetCellRuling(tblFormat, "TblBRuling", style.Border.Bottom);
            }
        }

        protected void SetTableTitlePlacement(MifNode tblFormat, TableBox tableBox)
        {
            // The title placement is fixed at None for every table.
            tblFormat.AddValueChild("TblTitlePlacement", "None");
        }

        #endregion
        #region TOC generation

        /// <summary>
        /// No MIF is written at this point. The TOC paragraph comes from ProcessTocProxy, and its
        /// derived settings come from ProcessFinalToc.
        /// </summary>
        protected override void GenerateFinalOutputToc(CatapultTocFile file)
        {
            // For FrameMaker, we just generate a placeholder for the table of contents.
            // We will come back and fill it in when we know what page numbers to use.
        }

        #endregion

        #endregion

        #region parsing protected methods

        #region TOC processing

        /// <summary>
        /// Expands a TOC entry in place. Children are handled first, so deeper entries are pruned
        /// or grafted before their parent. Then, for a linked entry, an excluded topic without
        /// children is removed, or the computed mini TOC of the linked topic is appended under the
        /// entry.
        /// </summary>
        protected void GenerateFullToc(XmlNode entry)
        {
            // first, descend into all children
            int i = 0;
            // The loop runs backwards because a recursive call can remove that child from
            // entry.ChildNodes; walking down from the last index keeps the indices still to be
            // visited valid.
            for (i = entry.ChildNodes.Count - 1; i >= 0; i--)
            {
                XmlNode child = entry.ChildNodes[i];
                if (child.NodeType == XmlNodeType.Element && child.Name == "TocEntry")
                {
                    GenerateFullToc(child);
                }
            }

            // if this node has a link, we see if we have TOCs we can graft into this one
            string link = XmlNodeWrapper.GetAttributeString(entry, "Link");
            XmlNodeWrapper.GetAttributeString(entry, "ComputedTocAction", "Insert");
            XmlNodeWrapper.GetAttributeInt(entry, "ComputedTocDepth", 1);
            bool computeToc = XmlNodeWrapper.GetAttributeBool(entry, "ComputeToc");
            if (!String.IsNullOrEmpty(link))
            {
                IUrl url = Project.ResolveUrl(link);
                // An excluded topic is removed only when the entry has no children, so an excluded
                // entry that still holds sub-entries stays in the tree.
                if (mFiles[url].IsExcluded && entry.ChildNodes.Count == 0)
                {
                    entry.ParentNode.RemoveChild(entry);
                }
                else
                {
                    CatapultTocFile tocFile = null;
                    // Grafting happens only when the entry asks for a computed TOC and GenerateToc
                    // has already stored one for this URL.
                    if (computeToc && mTopic2TocMap.ContainsKey(url))
                    {
                        tocFile = mTopic2TocMap[url];
                    }

                    if (tocFile != null)
                    {
                        // The stored TOC's inner XML is copied as new children. Each added
                        // TocEntry is then passed through this method too, so the exclusion check
                        // and grafting also apply to them.
                        IList<XmlNode> addedEntries = entry.AppendChildren(tocFile.Document.DocumentElement.InnerXml);
                        foreach (XmlNode addedEntry in addedEntries)
                        {
                            if (addedEntry.NodeType == XmlNodeType.Element && addedEntry.Name == "TocEntry")
                            {
                                GenerateFullToc(addedEntry);
                            }
                        }
                    }
                }
            }
        }

        #region topic based processing

        /// <summary>
        /// Builds a temporary TOC from the heading elements of one topic and stores it in
        /// mTopic2TocMap under the topic's source URL. Entries without ComputeToc get nothing;
        /// ComputedTocDepth defaults to 1.
        /// </summary>
        protected void GenerateToc(CatapultTopicFile topic, XmlNode tocEntry)
        {
            int depth = XmlNodeWrapper.GetAttributeInt(tocEntry, "ComputedTocDepth", 1);
            bool computeToc = XmlNodeWrapper.GetAttributeBool(tocEntry, "ComputeToc");
            if (!computeToc)
                return;

            // create our temporary file
            CatapultTocFile tempToc = CatapultTocFile.CreateTemporary(Project);

            // now, we need to scan all of the linked topics for their headings to populate
            // our temporary TOC for this topic and copy the heading in
            mCurrentTocEntry = null;
            // The nesting cursor is cleared and the depth limit is set before the walk, so entries
            // from a previous topic never become parents of this topic's headings.
            mCurrentMaxDepth = depth;
            GenerateTocEntries(topic.XmlRoot, tempToc);

            // Save to TopicToToc map
            mTopic2TocMap[topic.SourceUrl] = tempToc;
        }

        /// <summary>
        /// Visits children before the node itself, so headings that sit inside containers are still
        /// reached, and sibling headings are handled in document order. For each heading, an anchor
        /// is inserted into the source topic and a TocEntry that links to it is placed, using
        /// mCurrentTocEntry as the cursor.
        /// </summary>
        protected void GenerateTocEntries(XmlNode srcNode, CatapultTocFile tocFile)
        {
            foreach (XmlNode child in srcNode.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    GenerateTocEntries(child, tocFile);
                }
            }
            XmlDocument srcDoc = srcNode.OwnerDocument;
            XmlDocument tocDoc = tocFile.Document;
            // make sure this is a heading
            int heading = HeadingLevel(srcNode.Name);
            // A HeadingLevel of 0 means the element is not a heading; it gets no anchor and no TOC
            // entry.
            if (heading == 0)
                return;

            // we need to modify the source topic so that we have a link target
            string name = "_gen_" + (mNextAnchor++);
            XmlElement newAnchor = srcDoc.CreateElement("a");
            newAnchor.SetAttribute("name", name);
            // The anchor becomes the first child because the heading's markup is rewritten through
            // InnerXml, which rebuilds all of the heading's child nodes.
            srcNode.InnerXml = newAnchor.OuterXml + srcNode.InnerXml;

            // create an element in our TOC
            XmlNode tocElement = tocDoc.CreateElement("TocEntry");
            // The link is the source document's base URI with the new anchor name as its fragment.
            Url srcUrl = new Url(srcDoc.BaseURI);
            srcUrl.PlainFragment = name; // name is guaranteed unique in source topic (auto-generated).
            string link = srcUrl.ToString();
            tocElement.SetAttribute("SourceTag", srcNode.Name);
            tocElement.SetAttribute("Link", link);
            tocElement.SetAttribute("Title", srcNode.InnerText);

            // Climbs from the cursor until it finds an entry whose source heading ranks higher
            // than the new heading, then nests the new entry there; with no such entry, the new
            // entry goes at the root. Trace for h1, h2, h2, h1: the first h1 goes to the root; h2
            // nests under it; the second h2 climbs to the h1 and nests there; the last h1 climbs
            // past the root, so the cursor becomes null and the h1 is appended at top level.
            for (;;)
            {
                // see if we need to add this node to the TOC
                if (mCurrentTocEntry == null)
                {
                    tocFile.Document.DocumentElement.AppendChild(tocElement);
                    mCurrentTocEntry = tocElement;
                    return;
                }
                // get the heading level of the element at the depth of our current node
                int td = TocDepth(mCurrentTocEntry);
                // An entry without a SourceTag is treated as an h1.
                string st = XmlNodeWrapper.GetAttributeString(mCurrentTocEntry, "SourceTag", "h1");
                if (HeadingLevel(st) < heading)
                {
                    // When the parent candidate already sits at the depth limit, the heading is
                    // left out of the TOC, even though its anchor is already in the topic. The
                    // cursor does not move.
                    if (td >= mCurrentMaxDepth)
                        return;
                    mCurrentTocEntry.AppendChild(tocElement);
                    mCurrentTocEntry = tocElement;
                    return;
                }
                mCurrentTocEntry = mCurrentTocEntry.ParentNode;
                // make sure we didn't go up a level too many
                if (mCurrentTocEntry == mCurrentTocEntry.OwnerDocument.DocumentElement)
                    mCurrentTocEntry = null;
            }
        }

        /// <summary>
        /// Handles one TOC entry and then, through ScanTocEntryChildNodes, its subtree. The order
        /// is: flush notes, close the chapter, record the break settings, then process the linked
        /// topic, so the notes land in the chapter being closed and the topic's content goes into
        /// the chapter AssureChapter opens next. Each early return below also skips this entry's
        /// children.
        /// </summary>
        protected void ScanTocEntry(XmlNode node, int depth)
        {
            mCurrentTocNode = node;
            SetupAutoNumProperties(node);
            bool chapterBreak = (CatapultTocFile.GetBreakType(node) == "chapter");
            bool startSection = XmlNodeWrapper.GetAttributeBool(node, "StartSection");
            if (chapterBreak)
            {
                // The chapter name set here takes priority over any title when AssureChapter names
                // the next chapter file.
                mChapterName = XmlNodeWrapper.GetAttributeString(node, "ChapterName");
            }
            string title = XmlNodeWrapper.GetAttributeString(node, "Title");
            if (!String.IsNullOrEmpty(title))
            {
                mLastTocTitle = title;
            }

            // Section notes are written before chapter notes, so at a chapter break that also
            // starts a section, the section notes come first.
            if (startSection)
            {
                // generate section notes
                GenerateEndOfNotesBlock(mEndOfSectionNotes, ref mNextEndOfSectionNote);
            }

            if (chapterBreak || startSection)
            {
                if (chapterBreak)
                {
                    // generate chapter notes
                    GenerateEndOfNotesBlock(mEndOfChapterNotes, ref mNextEndOfChapterNote);
                }
                // The chapter is only closed here. The next one is created by AssureChapter when
                // content first needs it.
                CloseChapter();
                ProcessChapterBreak(node, chapterBreak);
            }
            string link = XmlNodeWrapper.GetAttributeString(node, "Link");
            if (!String.IsNullOrEmpty(link))
            {
                // This is a reference to a page in the Flare Project - we need to go to that page next.
                IUrl sourceUrl = Project.ResolveLocalLink(link);
                // A link to a file whose extension is not a topic extension is logged as a
                // warning, and the whole subtree is skipped.
                if (!sourceUrl.HasExtensionIn(CatapultTopicFile.ExtensionList))
                {
                    // log a warning - probably a link to a non-html source file
                    LogEntry entry = new LogEntry();
                    entry.ErrorID = 100008;
                    entry.Subsystem = mSubsystemUIString;
                    entry.Message = LocalizedStrings.Get(25, "File can not be generated to FrameMaker output");
                    entry.File = sourceUrl.ToFileSystemPath();
                    LogWarning(entry);
                    return;
                }
                // When the topic is not in the build, nothing is logged here, but the entry's
                // children are still scanned below.
                if (IncludeInBuild(sourceUrl))
                {
                // first - make sure this file exists
                    if (!sourceUrl.DoesFileExist())
                    {
                        LogEntry entry = new LogEntry();
                        entry.ErrorID = 10001;
                        entry.Subsystem = mSubsystemUIString;
                        // In a cloud build, a file under the project folder is reported by its
                        // project-relative path.
                        if(this.IsCloudBuild && this.Project.BaseUrl.IsPrefixOf(sourceUrl))
                            entry.Message = String.Format(LocalizedStrings.Get(60, "Missing linked source file {0}"), sourceUrl.ToRelative(Project.BaseUrl).ToFileSystemPath());
                        else
                            entry.Message = String.Format(LocalizedStrings.Get(60, "Missing linked source file {0}"), sourceUrl.ToFileSystemPath());
                        // The warning points at the full TOC file, because the missing topic has
                        // no file to point at.
                        entry.File = FullTocFile.SourceUrl.ToFileSystemPath();
                        LogWarning(entry);
                        return;
                    }
                    else
                    {
                        CatapultTopicFile topic = (CatapultTopicFile)Project.TryLoadFile(sourceUrl, false);
                        if (topic.XmlLoadException != null)
                        {
                            LogEntry entry = new LogEntry();
                            entry.ErrorID = 10000;
                            entry.Subsystem = mSubsystemUIString;
                            entry.Message = LocalizedStrings.Get(26, "File could not be loaded. ") + topic.XmlLoadException.Message;
                            entry.File = sourceUrl.ToFileSystemPath();
                            LogWarning(entry);
                            return;
                        }
                        else
                        {
                            // The topic's title replaces the entry title, so a chapter that starts
                            // with this topic is named after the topic.
                            mLastTocTitle = GetTopicTitle(topic); // we will use the first topic title as the filename
                            GenerateToc(topic, node);
                            GenerateFullToc(node);
                            bool shouldProcess = true; // only process if this topic is not already processed
                            string key;
                            // Repeats are detected by the path without its fragment. A repeat with
                            // no fragment is logged and processed again; a repeat that targets a
                            // fragment is skipped.
                            bool alreadyProcessed = mProcessedTopics.TryGetValue(sourceUrl.PlainPath, out key);
                            if (alreadyProcessed)
                            {
                                if (String.IsNullOrEmpty(sourceUrl.Fragment))
                                {
                                    string message = LocalizedStrings.Get(27, "Topic was included in the Flare TOC more than once. The content will still be exported to the output more than once.");
                                    LogLine(Branding.GetBrandedString(message));
                                }
                                else
                                {
                                    shouldProcess = false;
                                }
                            }

                            if (shouldProcess)
                            {
                                LogLine(string.Format(LocalizedStrings.Get(44, "Processing topic: {0}"), sourceUrl.Name));
                                // mCurrentTocDepth holds the entry depth only while ProcessTopic
                                // runs, and is reset to -1 afterwards.
                                mCurrentTocDepth = depth;
                                ProcessTopic(topic);
                                mCurrentTocDepth = -1;
                                mProcessedTopics[sourceUrl.PlainPath] = sourceUrl.PlainPath;

                                // Write this topic back out as a copy of itself
                                IUrl origUrl = topic.SourceUrl;
                                // The copy's name is the original file name plus the URL hash read
                                // as unsigned, keeping the original extension. A hash of -1
                                // becomes 4294967295, so no minus sign ends up in the name.
                                IUrl newUrl = this.TempFolder.AddFile(origUrl.GetFileName() + ((uint)origUrl.GetHashCode()).ToString(), origUrl.Extension);
                                // Make this a file making use of absolute links (FM needs this since it does not use the "current directory" that we do...)
                                topic.MakeAbsoluteLinks();
                                // The loaded topic is changed in place. After Save, its SourceUrl
                                // points at the copy, and the two maps link the original path and
                                // the copy in both directions.
                                topic.SourceUrl = newUrl;
                                topic.Save();
                                ProcessedTopicCopies[origUrl.ToPathOnly()] = newUrl;
                                TopicCopyToSourceUrlMap[newUrl] = sourceUrl.ToPathOnly();

                                // Data caching runs only for the first occurrence of a topic path.
                                if (!alreadyProcessed)
                                {
                                    CacheListOfData(topic.XmlRoot, origUrl.ToPathOnly());
                                }
                                ExecContext.ThrowOnAborted();
                                IncProgress2(1);
                            }
                        }
                    }
                }
            }
            // Book headings are injected only for entries without a link. The heading level equals
            // the entry depth, so an entry at depth 2 produces an h2 containing the entry title.
            if (Target.InjectBookHeadings && (String.IsNullOrEmpty(link)))
            {
                XmlNodeCreator h = new XmlNodeCreator(string.Format("h{0}", depth.ToString()));
                h.Node.InnerText = title;
                mHeadingsToInject.Push(h.Node);
            }
            ScanTocEntryChildNodes(node, depth);
        }

        /// <summary>
        /// Children are one level deeper than the parent. The abort check runs after each child
        /// subtree.
        /// </summary>
        protected void ScanTocEntryChildNodes(XmlNode parent, int depth)
        {
            depth++;
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement)
                {
                    ScanTocEntry(node, depth);
                    ThrowOnAborted();
                }
            }
        }
        #endregion

        /// <summary>
        /// Stores the numbering and layout settings that the next chapter will use, and starts the
        /// page layout or master page for this break.
        /// </summary>
        protected void ProcessChapterBreak(XmlNode node, bool chapterBreak)
        {
            mTocPageNumberFormat = ConvertNumberFormat(XmlNodeWrapper.GetAttributeString(node, "PageNumberFormat"));
            if (string.Equals(XmlNodeWrapper.GetAttributeString(node, "PageNumberReset"), "reset"))
            {
                mTocPageNumberingReset = "Restart";
                string num = XmlNodeWrapper.GetAttributeString(node, "PageNumber");
                // A non-numeric reset value is logged, and mTocStartingPageNumber keeps whatever
                // value it had before.
                if (new Value(num).IsNumber)
                {
                    mTocStartingPageNumber = num;
                }
                else
                {
                    // log a warning
                    string title = XmlNodeWrapper.GetAttributeString(node, "Title");
                    LogEntry entry = new LogEntry();
                    entry.ErrorID = 40012;
                    entry.Subsystem = mSubsystemUIString;
                    entry.Message = string.Format(LocalizedStrings.Get(71, "TOC entry \"{0}\" has a non-numeric value \"{1}\" for the \"Reset to:\" field. This is not supported in Word or Frame outputs and will not be used."), title, num);
                    LogWarning(entry);
                }
            }
            else
            {
                // Continuing the numbering clears any starting page number that was stored
                // earlier.
                mTocPageNumberingReset = "Continue";
                mTocStartingPageNumber = null;
            }
            mPendingPageType = XmlNodeWrapper.GetAttributeString(node, "PageType", "Normal");

            // The layout is taken from the entry first, then from the target's MasterPageLayout,
            // then, under the conditions below, from the project.
            string link = XmlNodeWrapper.GetAttributeString(node, "PageLayout");
            if (link == null)
            {
                link = Target.LookupAttribute("MasterPageLayout");
                // As in Init, the project's layout applies when neither the entry nor the target
                // names a layout or, with master pages enabled, a template page.
                if (link == null && !String.IsNullOrEmpty(Project.MasterPageLayout) && (DisableMasterPages ||
                    (XmlNodeWrapper.GetAttributeString(node, "MasterPage") == null && Target.LookupAttribute("MasterPage") == null)))
                {
                    link = Project.MasterPageLayout;
                }
                // A chapter break with no layout at all, after a layout was used earlier, calls
                // ProcessPageLayout with nulls and returns without looking at master pages.
                if (chapterBreak && link == null && mPreviousPageLayout != null)
                {
                    ProcessPageLayout(null, null);
                    return;
                }
            }
            // A layout is applied only at a chapter break. A section start falls through to the
            // master-page branch even when the entry names a layout.
            if (chapterBreak && link != null)
            {
                IUrl pageLayout = Project.ResolveLocalLink(link);
                ProcessPageLayout(pageLayout, mPendingPageType);
            }
            else if (!DisableMasterPages)
            {
                // The entry's master page wins over the target's. When neither exists,
                // mPreviousMasterPage is cleared.
                link = XmlNodeWrapper.GetAttributeString(node, "MasterPage");
                if (link != null)
                {
                    IUrl masterPage = Project.ResolveLocalLink(link);
                    ProcessMasterPage(masterPage);
                }
                else
                {
                    link = Target.LookupAttribute("MasterPage");
                    if (link != null)
                    {
                        IUrl masterPageUrl = Project.ResolveLocalLink(link);
                        ProcessMasterPage(masterPageUrl);
                    }
                    if (link == null && mPreviousMasterPage != null)
                    {
                        mPreviousMasterPage = null;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the TOC without producing output. A subtree stops at a non-topic link, an excluded
        /// topic, which is logged, or a linked entry with no title; otherwise the walk goes on to
        /// the children at depth + 1.
        /// </summary>
        protected void ProcessTocEntry(XmlNode node, int depth)
        {
            string link = XmlNodeWrapper.GetAttributeString(node, "Link");
            if (!String.IsNullOrEmpty(link))
            {
                IUrl sourceUrl = Project.ResolveLocalLink(link);
                if (!sourceUrl.HasExtensionIn(CatapultTopicFile.ExtensionList))
                {
                    return;
                }
                if (!IncludeInBuild(sourceUrl))
                {
                    // In a cloud build, the raw link text is logged instead of the resolved URL.
                    string message = string.Format(LocalizedStrings.Get(2, "Excluded from output:{0}."), IsCloudBuild ? link : sourceUrl.ToString());
                    LogLine(message);
                    return;
                }
                string title = XmlNodeWrapper.GetAttributeString(node, "Title");
                if (String.IsNullOrEmpty(title))
                {
                    return;
                }
            }
            ProcessTocEntryChildNodes(node, depth + 1);
        }

        protected void ProcessTocEntryChildNodes(XmlNode parent, int depth)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement)
                {
                    ProcessTocEntry(node, depth);
                    ThrowOnAborted();
                }
            }
        }

        /// <summary>
        /// Puts a placeholder paragraph holding the text "TOCProxy" into the current chapter. It
        /// records that chapter, its book component and the paragraph's PgfTag node, so
        /// ProcessFinalToc can later turn them into the generated TOC.
        /// </summary>
        protected override int ProcessTocProxy(IBox box)
        {
            CloseParagraph();
            AssureChapter(box);
            // The argument passes whether master pages are enabled. When the chapter-break check
            // fails, only a warning is logged and the proxy is still written.
            if (!HaveValidChapterBreaks(!DisableMasterPages))
            {
                LogEntry entry = new LogEntry();
                entry.ErrorID = 100020;
                entry.Subsystem = LocalizedStrings.Get(28, "FrameMaker Output: TOC Generation");
                string localizedContentTypeName = LocalizedStrings.Get(72, "TOC");
                entry.Message = string.Format(Branding.GetBrandedString(LocalizedStrings.Get(29, "The {0} will not be generated in FrameMaker correctly. You must add at least one chapter break after the first linked TOC entry in Flare's TOC. This provides FrameMaker with at least one non-generated document in the resulting book.")), localizedContentTypeName);
                LogWarning(entry);
            }
            mTocBookComponent = mBook.LookupBookComponentForURL(mCurrentChapter.SourceUrl);
            mTocChapter = mCurrentChapter;

            AssureParagraph(box);
            ApplyConditions(mCurrentPara);
            // AssureParagraph inserted this PgfTag node. Keeping a reference to it lets
            // ProcessFinalToc change its value later.
            mTocPgf = mCurrentPara.GetChildByTagName("PgfTag");
            mCurrentParaLine.AppendString("TOCProxy");

            return 1;
        }

        /// <summary>
        /// Runs only after ProcessTocProxy has recorded a book component. It marks that component
        /// as a derived TOC and, when SetupTocStyles finds a TOC format, gives the proxy paragraph
        /// that format.
        /// </summary>
        private void ProcessFinalToc()
        {
            if (mTocBookComponent == null)
                return;
            mTocBookComponent.AddValueChild("DeriveType", "TOC");
            mTocBookComponent.AddChild("DeriveLinks", true);
            mTocBookComponent.AddChild("DefaultDerive", true);
            String pgfFormat = SetupTocStyles(mTocBookComponent);
            if (pgfFormat != null)
            {
                mTocPgf.Value = pgfFormat;
            }
        }

        /// <summary>
        /// For each collected heading style, computes the style of a temporary p element with class
        /// TOC{level} from the same stylesheet and registers it as a paragraph format named after
        /// the heading format plus "TOC". For example, "Heading1" at level 1 gives class "TOC1" and
        /// format "Heading1TOC". Returns the first format enumerated, or null after a warning when
        /// there were none.
        /// </summary>
        protected string SetupTocStyles(MifNode bookComponent)
        {

            string firstTocFormat = null;
            foreach (var kvp in mTocHeadingStyles)
            {
                string pgfName = kvp.Key;
                IInheritedStyle parentStyle = kvp.Value;
                int level = parentStyle.Style.HeadingLevel;
                XmlNodeCreator creator = new XmlNodeCreator("p");
                creator.SetAttribute("class", string.Format("TOC{0}", level));
                CssComputedStyle computed = parentStyle.Style.Stylesheet.GetUncachedStyle(creator.Node, creator.Node);
                CssInheritedStyle style = new CssInheritedStyle(new CssComputedStyle(computed, true));
                string tocFormat = pgfName + "TOC";
                if (firstTocFormat == null)
                    firstTocFormat = tocFormat;

                AddPgfFormat(style, tocFormat, true);
                // The derive tags and template paragraphs are added only when both a book
                // component and a TOC chapter exist. AssureChapter calls this with no book
                // component, in which case only the formats are registered.
                if (bookComponent != null && mTocChapter != null)
                {
                    bookComponent.AddChild("DeriveTag", pgfName);
                    MifNode tocPara = mTocChapter.LookupTextFlowForTFTag("TOC").AddChild("Para");
                    tocPara.AquireUnique();
                    tocPara.AddChild("PgfTag", tocFormat);
                    MifNode paraLine = tocPara.AquireChildByTagName("ParaLine", true);
                    if (parentStyle.Style.AutoNumberFormat != null)
                    {
                        // A number in prefix or before position is placed ahead of the paragraph
                        // text; any other position puts it after the text. Either way, a tab and
                        // the page number follow.
                        if (parentStyle.Style.AutoNumberPosition == CssAutoNumberPosition.Prefix || parentStyle.Style.AutoNumberPosition == CssAutoNumberPosition.Before)
                            paraLine.AddChild("String", "<$paranum> <$paratext>");
                        else
                            paraLine.AddChild("String", "<$paratext> <$paranum>");
                    }
                    else
                    {
                        paraLine.AddChild("String", "<$paratext>");
                    }
                    paraLine.AddValueChild("Char", "Tab");
                    paraLine.AddChild("String", "<$pagenum>");
                }
            }
            if (firstTocFormat == null)
            {
                LogEntry entry = new LogEntry();
                entry.ErrorID = 100007;
                entry.Subsystem = mSubsystemUIString;
                entry.Message = LocalizedStrings.Get(30, "TOC will not be generated correctly, since there were no CSS styles with the mc-heading-level property set. See the help system for more details.");
                LogWarning(entry);
            }
            return firstTocFormat;
        }


        /// <summary>
        /// Creates a chapter from the bundled template only when none is open; otherwise only the
        /// TOC page numbering is reapplied. Identifiers restart at 100 in each chapter, and the
        /// template's paragraph and font catalogs are emptied so that only formats added later
        /// remain.
        /// </summary>
        protected void AssureChapter(IBox box)
        {
            if (mCurrentChapter == null)
            {
                mNextId = 100;
                IUrl baseChapterUrl = new Url("resources:FrameCompiler/Chapter.mif");
                mCurrentChapter = new MifDocument();
                mCurrentChapter.Load(baseChapterUrl);
                if (mFrameVersionInfo.FileMajorPart >= 8)
                {
                    // For FrameMaker 8 or later, the template's first root value is changed to
                    // "8.00".
                    mCurrentChapter.RootNode.FirstChild.Value = "8.00";
                }
                var mifPgfCatalog = mCurrentChapter.AquirePgfCatalog();
                if (mifPgfCatalog != null)
                {
                    mifPgfCatalog.ChildNodes = new MifNodeList();
                }
                var mifFontCatalog = mCurrentChapter.AquireFontCatalog();
                if (mifFontCatalog != null)
                {
                    mifFontCatalog.ChildNodes = new MifNodeList();
                }
                // The chapter index increases on every new chapter, even when a title replaces the
                // default name. The chapter name beats the last TOC title, which beats "ChapterN";
                // each one is cleared once it has been used.
                string chapterTitle = string.Format("Chapter{0}.{1}", mNextChapterIndex++, DefaultOutputExtension);
                if (!String.IsNullOrEmpty(mLastTocTitle))
                {
                    chapterTitle = mLastTocTitle;
                    mLastTocTitle = null;
                }
                if (!string.IsNullOrEmpty(mChapterName))
                {
                    chapterTitle = mChapterName;
                    mChapterName = null;
                }
                IUrl chapterUrl = OutputContentFolder.AddFile(chapterTitle);
                string baseFileName = chapterTitle.TruncateToLength(16);
                // The file name is the title cut to 16 characters, made 7-bit ASCII safe, with the
                // output extension added, and then made unique by ToUniqueChapterFilename.
                IUrl outputChapter = OutputContentFolder.AddFile(Url.ToSafe7BitAsciiFilename(baseFileName) + "." + DefaultOutputExtension);
                chapterUrl = ToUniqueChapterFilename(outputChapter);
                mCurrentChapter.SourceUrl = chapterUrl;
                mCurrentBookComponent = mBook.AddChapter(chapterUrl.GetFileNameAndExtension());

                mCurrentBookComponent.AddValueChild("PgfNumbering", "Continue");
                // PgfNumbering must be set to Continue on the new book component before the TOC
                // auto-numbering is applied.
                ProcessTocAutoNumbering();

                // A pending page layout wins over a pending master page; only one of them is
                // applied. Without either, or when neither made a body flow (a missing or
                // excluded file, a template page without proxies), a default master page is
                // created.
                int textFlowCount = mTextFlowStack.Count;
                if (mPendingPageLayout != null)
                {
                    ProcessPageLayout(mPendingPageLayout, mPendingPageType);
                    mPendingPageLayout = null;
                }
                else if (mPendingMasterPage != null && !DisableMasterPages)
                {
                    ProcessMasterPage(mPendingMasterPage);
                    mPendingMasterPage = null;
                }
                if (mTextFlowStack.Count == textFlowCount)
                {
                    CreateDefaultMasterPage();
                }
            }
            // Page numbering is applied on every call, including when a chapter was already open.
            ProcessTocPageNumbering();
        }


        /// <summary>
        /// Opens a paragraph only when none is open. Inside a footnote it goes into the footnote;
        /// otherwise it goes into the text flow on top of the stack. Any pending one-shot settings
        /// are applied, and the paragraph is registered against its source element and, if it
        /// starts a topic, against that topic.
        /// </summary>
        protected void AssureParagraph(IBox box)
        {
            if (mCurrentPara != null)
                return;

            if (mFNoteNode != null && mProcessingFootnote)
            {
                mCurrentPara = mFNoteNode.AppendParagraph();
                mCurrentParaLine = mCurrentPara.AquireLastChildByTagName("ParaLine");
            }
            else
            {
                mCurrentTextFlow = mTextFlowStack.Peek();
                mCurrentPara = mCurrentTextFlow.AppendParagraph();
                mCurrentParaLine = mCurrentPara.AquireLastChildByTagName("ParaLine");
            }

            string tag = AcquirePgfName(box.NearestBlockBox);
            // Unconditional and the pending text rectangle are one-shot settings: only the next
            // paragraph to open receives them, and they are cleared at once.
            if (mUnconditionalNeedsToBeSet)
            {
                mCurrentParaLine.AddChild("Unconditional");
                mUnconditionalNeedsToBeSet = false;
            }
            if (mPendingTextRectId != null)
            {
                mCurrentParaLine.AddValueChild("TextRectID", mPendingTextRectId);
                mPendingTextRectId = null;
            }
            MifNode pgfTag = mCurrentChapter.CreateNode("PgfTag", tag, MifKit.ValueType.String);
            // The PgfTag is inserted at child index 1, not appended, so it sits ahead of the
            // paragraph lines.
            mCurrentPara.InsertChild(1, pgfTag);
            var key = new XmlNodePath(box.SourceElement);
            // The key is the path of the source element as a string, which lets a later lookup
            // find the MIF paragraph for an HTML element.
            mTopicHtml2MifMap[key.ToString()] = mCurrentPara;

            SetupAutoNumFormat(box);

            // Check to see if this is the first paragraph of this topic we are processing. If
            // so, see if it has an anchor - if so, this is where we will link to the anchor.
            if (CurrentTopicSourceFile != null && !mProcessingHeaderFooter)
            {
                // Create our topic lookup key
                Url url = new Url(CurrentTopicSourceFile.SourceUrl.ToFileSystemPath());
                // see if we've processed anything for this topic yet
                if (!mProcessedFirstParagraph && !mTopic2StartParagraphMap.ContainsKey(url))
                {
                    // Only the first paragraph of a topic is recorded as its start and chapter.
                    // Header and footer content never counts.
                    mProcessedFirstParagraph = true;
                    mTopic2StartParagraphMap[url] = mCurrentPara;
                    mTopic2ChapterMap[url] = mCurrentChapter;

                    // Link and cross-reference markers that were waiting for this topic are
                    // attached now. IndexOf removes only the first waiting entry of each kind.
                    int i = mPendingLinkMarkers.IndexOf(url);
                    if (i >= 0)
                    {
                        AddTopicLinkMarker(url, mCurrentPara);
                        mPendingLinkMarkers.RemoveAt(i);
                    }
                    i = mPendingXRefMarkers.IndexOf(url);
                    if (i >= 0)
                    {
                        AddTopicXRefMarker(url, mCurrentPara);
                        mPendingXRefMarkers.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the open chapter to mChapters. The next call to AssureChapter starts a new one.
        /// </summary>
        protected void CloseChapter()
        {
            if (mCurrentChapter != null)
            {
                mChapters.Add(mCurrentChapter);
                mCurrentChapter = null;
            }
        }

        /// <summary>
        /// Keeps the closed paragraph in mLastParagraph and clears the paragraph and line, so the
        /// next AssureParagraph opens a new paragraph.
        /// </summary>
        protected void CloseParagraph()
        {
            if (mCurrentPara != null)
            {
                mLastParagraph = mCurrentPara;
                mCurrentPara = null;
                mCurrentParaLine = null;
            }
        }

        #endregion
        #endregion
    }
}
