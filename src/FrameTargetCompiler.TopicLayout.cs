/*
 * Converts the laid-out box tree of one topic into MIF chapter, paragraph, line and marker nodes.
 * UpdateSourceFile1 prepares per-topic state, optionally opens a separate index chapter, and hands
 * the root box to ProcessTopicLayout. ProcessTopicLayout dispatches by box class and used display
 * type, and recurses through ProcessTopicLayoutChildNodes. Text, variables, markers and proxy
 * placeholders are written into the shared mCurrentPara and mCurrentParaLine, which AssureChapter
 * and AssureParagraph must set up first. Conditions pushed by ProcessBoxConditions are popped once
 * a box is done, and a character-style stack carries fonts from spans down to their strings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;

using TELTATRO;
using TELTATRO.MifKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlFormatKit;
using TELTATRO.AppKit;
using TELTATRO.XmlConditionsKit;
using TELTATRO.MimicFlareIntegrationKit;
using TELTATRO.EchoFlareIntegrationKit;
using TELTATRO.CatapultCompilerKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.XmlPageKit;

namespace TELTATRO.CatapultCompilerFrameKit
{
	public partial class FrameTargetCompiler : PrinterBasedTargetCompiler
	{
        #region Frame Proxy Processing 

        /// <summary>
        /// Chooses handling by the box's mc-proxy style value; a null or unrecognised value falls
        /// through every branch and emits nothing. Most print proxies go to dedicated handlers.
        /// Relationships, list-of, concepts and mini-toc proxies instead leave a unique placeholder
        /// key in the text flow. Web-only proxies are reported as warnings and produce no output.
        /// </summary>
        protected void ProcessProxyBlocks(IBox box)
		{
            string proxyType = box.CachedStyle.Style.LookupString("mc-proxy");


            if (proxyType == "toc")
            {
                ProcessTocProxy(box);
            }
            else if (proxyType == "index")
            {
                ProcessIndexProxy(box);
            }
            else if (proxyType == "glossary")
            {
                ProcessGlossaryProxy(box);
            }
            else if (proxyType == "header" ||
                     proxyType == "footer")
            {
                ProcessHeaderFooterProxy(box);
            }
            else if (proxyType == "endnotes")
            {
                ProcessEndnotesProxy(box);
            }
            else if (proxyType == "relationships")
            {
                // Post-increment keeps keys distinct: the first relationships proxy gets
                // "$$_relationshipsProxy0_$$" and the next gets "$$_relationshipsProxy1_$$", since
                // each kind has its own counter.
                string relationshipKey = string.Format("$$_relationshipsProxy{0}_$$", mRelationshipProxyCounter++);

                // The same key goes both on the source element and into the flow, so the
                // placeholder in the output can be matched back to the element that declared the
                // proxy.
                XmlNodeWrapper.SetAttributeString(box.SourceElement, "relationshipProxyHolder", relationshipKey, true);


                mCurrentTextFlow.AddValueChild("relationshipProxyHolder", relationshipKey);                
            }
            else if (proxyType == "list-of")
            {
                // The key is written into mCurrentTextFlow, so a chapter has to exist already. The
                // early return comes before the counter increments, so a skipped proxy uses up no
                // key number.
                if (mCurrentChapter == null)
                {
                    LogEntry le = new LogEntry();
                    le.ErrorID = 40007;
                    le.Subsystem = mSubsystemUIString;
                    le.Message = LocalizedStrings.Get(61, "List of proxy will not be converted properly when it is the first item of a chapter. This proxy will be skipped. Try inserting text in the topic before the proxy.");
                    le.File = CurrentTopicSourceFile.SourceUrl.ToFileSystemPath();
                    LogWarning(le);
                    return;
                }

                // Example: if the first two list-of proxies were placed, this one becomes
                // "$$_listOfProxy2_$$".
                string listofKey = string.Format("$$_listOfProxy{0}_$$", mListOfProxyCounter++);

                XmlNodeWrapper.SetAttributeString(box.SourceElement, "listOfProxyHolder", listofKey, true);


                mCurrentTextFlow.AddValueChild("listOfProxyHolder", listofKey);

            } 
            else if (proxyType == "concepts")
            {
                if (mCurrentChapter == null)
                {
                    LogEntry le = new LogEntry();
                    le.ErrorID = 40006;
                    le.Subsystem = mSubsystemUIString;
                    le.Message = LocalizedStrings.Get(62, "Concept proxy will not be converted properly when it is the first item of a chapter. This proxy will be skipped. Try inserting text in the topic before the proxy.");
                    le.File = CurrentTopicSourceFile.SourceUrl.ToFileSystemPath();
                    LogWarning(le);
                    return;
                }

                // Follows the same pattern as list-of, using its own counter, attribute name and
                // warning ID.
                string conceptKey = string.Format("$$_conceptProxy{0}_$$", mConceptProxyCounter++);

                XmlNodeWrapper.SetAttributeString(box.SourceElement, "conceptProxyHolder", conceptKey, true);


                mCurrentTextFlow.AddValueChild("conceptProxyHolder", conceptKey);

            }
            else if(proxyType == "mini-toc")
            {
                if (mCurrentChapter == null)
                {
                    LogEntry le = new LogEntry();
                    le.ErrorID = 40005;
                    le.Subsystem = mSubsystemUIString;
                    le.Message = LocalizedStrings.Get(63, "Mini-TOC proxy will not be converted properly when it is the first item of a chapter. This proxy will be skipped. Try inserting text in the topic before the proxy.");
                    le.File = CurrentTopicSourceFile.SourceUrl.ToFileSystemPath();
                    LogWarning(le);
                    return;
                }

                // Follows the same pattern again, using the mini-toc counter and attribute.
                string miniTocKey = string.Format("$$_miniTocProxy{0}_$$", mMiniTocProxyCounter++);

                XmlNodeWrapper.SetAttributeString(box.SourceElement, "miniTocProxyHolder", miniTocKey, true);
                
                
                mCurrentTextFlow.AddValueChild("miniTocProxyHolder", miniTocKey);

            }
            else if (proxyType == "topic-toolbar")
            {
                // The warning gives the topic path relative to the project base URL. Nothing is
                // added to the text flow, so the proxy disappears from the output.
                IUrl sourceUrl = box.Layout.BoxDocument.SourceUrl;
                LogEntry le = new LogEntry();
                le.ErrorID = 40003;
                le.Subsystem = mSubsystemUIString;
                le.File = sourceUrl.ToFileSystemPath();
                le.Message = string.Format(LocalizedStrings.Get(73, "Topic Toolbar proxy found in file: \"{0}\". It will be removed from the output."), sourceUrl.ToRelative(this.Project.BaseUrl).PlainPath);
                LogWarning(le);
            }
            else if (proxyType == "searchbar")
            {
                // Same warn-and-drop handling as the topic toolbar, with its own message and ID.
                IUrl sourceUrl = box.Layout.BoxDocument.SourceUrl;
                LogEntry le = new LogEntry();
                le.ErrorID = 40043;
                le.Subsystem = mSubsystemUIString;
                le.File = sourceUrl.ToFileSystemPath();
                le.Message = string.Format(LocalizedStrings.Get(80, "Search bar proxy found in file: \"{0}\". It will be removed from the output."), sourceUrl.ToRelative(this.Project.BaseUrl).PlainPath);
                LogWarning(le);
            }
            else if (proxyType == "menu")
            {
                IUrl sourceUrl = box.Layout.BoxDocument.SourceUrl;
                LogEntry le = new LogEntry();
                le.ErrorID = 40045;
                le.Subsystem = mSubsystemUIString;
                le.File = sourceUrl.ToFileSystemPath();
                le.Message = string.Format(LocalizedStrings.Get(81, "Menu proxy found in file: \"{0}\". It will be removed from the output."), sourceUrl.ToRelative(this.Project.BaseUrl).PlainPath);
                LogWarning(le);
            }
            else if (proxyType == "searchresults")
            {
                IUrl sourceUrl = box.Layout.BoxDocument.SourceUrl;
                LogEntry le = new LogEntry();
                le.ErrorID = 40044;
                le.Subsystem = mSubsystemUIString;
                le.File = sourceUrl.ToFileSystemPath();
                le.Message = string.Format(LocalizedStrings.Get(82, "Search results proxy found in file: \"{0}\". It will be removed from the output."), sourceUrl.ToRelative(this.Project.BaseUrl).PlainPath);
                LogWarning(le);
            }
            else if (proxyType == "centralaccount")
            {
                IUrl sourceUrl = box.Layout.BoxDocument.SourceUrl;
                LogEntry le = new LogEntry();
                le.ErrorID = 40046;
                le.Subsystem = mSubsystemUIString;
                le.File = sourceUrl.ToFileSystemPath();
                le.Message = string.Format(LocalizedStrings.Get(84, "central account proxy found in file: \"{0}\". It will be removed from the output."), sourceUrl.ToRelative(this.Project.BaseUrl).PlainPath);
                LogWarning(le);
            }
        }

        #endregion

        #region Frame Topic Processing

        /// <summary>
        /// Recursive dispatcher for one box. Invisible boxes are tested before the IsVisible check
        /// because popup topics and absolute-position anchors are invisible yet still yield output.
        /// Block boxes usually close the open paragraph and walk their children. Spans add markers,
        /// links or character styles. String boxes write text.
        /// </summary>
        protected void ProcessTopicLayout(IBox box)
		{
            if (box is InvisibleBox)
            {
                // An invisible box whose display type is Topic is treated as a popup body. Its
                // conditions wrap the popup output and are popped immediately afterwards.
                if (box.UsedDisplayType == CssDisplayType.Topic)
                {
                    MifNode cond = ProcessBoxConditions(box);
                    this.ProcessPopupBody(box);

                    if (cond != null)
                        PopConditionStack(cond, true);

                    return;
                }

                // The anchor produces nothing itself. Processing is redirected to the positioned
                // box it holds, and that box then goes through the full dispatch.
                if (box is AbsolutePositionAnchorBox && ((AbsolutePositionAnchorBox)box).APBox != null)
                {
                    this.ProcessTopicLayout(((AbsolutePositionAnchorBox)box).APBox);
                    return;
                }
            }

            // Invisible boxes that match neither case above are dropped, together with all their
            // children.
            if (!box.IsVisible)
                return;

            if (box is BlockBox)
            {
                // Floating or absolutely positioned images go through the image path with
                // conditions instead of being walked as blocks. Other floating blocks continue
                // below as normal blocks.
                if (box.IsFloatingBox || box.IsAbsolutePositionBox)
                {
                    if (box.UsedDisplayType == CssDisplayType.Image)
                    {
                        ProcessBoxesWithConditions(box);
                        return;
                    }

                }

                // Video boxes only log a help-control warning labelled "Slideshow", and their
                // content is discarded.
                if (box.UsedDisplayType == CssDisplayType.Video)
                {
                    LogHelpControlWarning(box, LocalizedStrings.Get(79,"Slideshow"));
                    return;
                }

                // For the first visible child of a list item, conditions and the paragraph close
                // below are both skipped. Its content therefore joins the paragraph that was
                // started for the list item.
                if (box.ParentBox != null && box.ParentBox.UsedDisplayType == CssDisplayType.ListItem && box.ParentBox.FirstVisibleChildBox == box)
                {
                    this.ProcessTopicLayoutChildNodes(box);
                    return;
                }

                // Conditions are obtained before branching. The list and list-item handlers
                // receive cond and own its pop, because their early returns skip the pop at the
                // end of this block.
                MifNode cond = ProcessBoxConditions(box);

                

                if (box.IsConsideredList)
                {
                    ProcessList(box, cond);
                    return;
                }
                else if (box.UsedDisplayType == CssDisplayType.ListItem)
                {
                    ProcessListItem(box, cond);
                    return;
                }
                else if (box.UsedDisplayType == CssDisplayType.Proxy)
                {
                    // A proxy block is not returned from here, so after its placeholder or handler
                    // runs, its children are also walked below.
                    ProcessProxyBlocks(box);
                }

                // MiscFrame and MiscMaker blocks produce no output and their children are not
                // visited.
                if (box.UsedDisplayType == CssDisplayType.MiscFrame)
                {
                    return;
                }

                if (box.UsedDisplayType == CssDisplayType.MiscMaker)
                    return;
                

                // Closing any open paragraph before descending makes each block begin a fresh MIF
                // paragraph instead of continuing the text that came before it.
                if (mCurrentPara != null && box.UsedDisplayType != CssDisplayType.ListItem)         
                    this.CloseParagraph();


                this.ProcessTopicLayoutChildNodes(box);


                // Block conditions are popped with false, while the inline paths in this document
                // pass true.
                if (cond != null)
                    this.PopConditionStack(cond, false);

            }
            else if (box is TableOuterBox)
            {
                this.ProcessTable(box as TableOuterBox);
            }
            else if (box is SpanBox)
            {
                // A br followed by another box ends the current ParaLine with a HardReturn and
                // opens a new ParaLine inside the same paragraph. A br with no following box falls
                // through to the general inline branch instead.
                if (((BaseBox)box).SourceElement.Name == "br" && ((BaseBox)box).NextBox != null)
                {
                    this.AssureChapter(box);
                    this.AssureParagraph(box);

                        mCurrentParaLine.AddValueChild("Char", "HardReturn");
                        this.mCurrentParaLine = this.mCurrentPara.AddChild("ParaLine");
                }
                else if (box.UsedDisplayType == CssDisplayType.Index || (box.UsedDisplayType == CssDisplayType.Concept) || (box.UsedDisplayType == CssDisplayType.NamedDestination) || (box.UsedDisplayType == CssDisplayType.ConceptLink) || (box.UsedDisplayType == CssDisplayType.KeywordLink) || (box.UsedDisplayType == CssDisplayType.RelatedTopicsLink) || (box.UsedDisplayType == CssDisplayType.ShortcutsLink))
                {
                    // These display types become markers or help-control warnings and are handled
                    // without condition push or pop.
                    this.ProcessBoxesWithoutConditions(box);
                }
                else if (box.UsedDisplayType == CssDisplayType.Image || (box.UsedDisplayType == CssDisplayType.Snippet) || (box.UsedDisplayType == CssDisplayType.PopupLink) || (box.UsedDisplayType == CssDisplayType.XRef))
                {
                    // Images, snippets, popup links and cross-references are wrapped in their own
                    // condition push and pop.
                    this.ProcessBoxesWithConditions(box);
                } 
                else if (box.UsedDisplayType == CssDisplayType.FootnoteLink)
                {
                    ProcessFootnote(box);
                }
                else
                {
                    // General inline span: its font is pushed for its strings, and its conditions
                    // wrap its children.
                    this.AssureChapter(box);      

                    MifNode cond = ProcessBoxConditions(box);



                    // The variable's text is emitted first, and its child boxes are still walked
                    // below like any other span.
                    if (box.UsedDisplayType == CssDisplayType.Variable)
                    {
                        ProcessVariable((SpanBox)box);
                    }


                    // Elements whose local name starts with "condition" only carry conditions, so
                    // they push no character style and leave the enclosing font in force.
                    bool isConditionTag = ((BaseBox)box).SourceElement.LocalName.StartsWith("condition");


                    if (!isConditionTag)
                    {
                        // The font resolved from the span's inherited style goes on the stack.
                        // ProcessTopicLayoutString reads the top of the stack for each string
                        // inside this span.
                        CssInheritedStyle style = AcquireInheritedStyle(box, CssSkipLocalStyle.None);
                        string fontName = this.AcquireFontName(style);
                        mMifCharacterStyleStack.Push(fontName);
                    }

                    ProcessTopicLayoutChildNodes(box);    

                    if (!isConditionTag)
                    {
                        mMifCharacterStyleStack.Pop();
                        // The flag tells the next string to reset the font with an empty name
                        // before applying its own, so the popped style does not carry over into
                        // following text.
                        mPoppedStyle = true;
                    }

                    if (cond != null)
                        this.PopConditionStack(cond, true);
                }

            }
            else if (box is StringSimpleBox)
            {
                this.ProcessTopicLayoutString((StringSimpleBox)box);
            }
		}


        /// <summary>
        /// Makes sure a chapter exists, then wraps exactly one of four handlers in a condition push
        /// and pop. Any other display type gets only the chapter and the empty condition wrapper.
        /// </summary>
        protected void ProcessBoxesWithConditions(IBox box)
        {
            this.AssureChapter(box);
            MifNode cond = ProcessBoxConditions(box);

            if (box.UsedDisplayType == CssDisplayType.Image)
            {
                this.ProcessImage(box);
            }
            else if (box.UsedDisplayType == CssDisplayType.Snippet)
            {
                this.ProcessExpandingBody(box);
            }
            else if (box.UsedDisplayType == CssDisplayType.PopupLink)
            {
                this.ProcessAnchor(box as SpanBox);
            }
            else if (box.UsedDisplayType == CssDisplayType.XRef)
            {
                this.ProcessCrossReference(box as SpanBox);
            }

            if (cond != null)
                this.PopConditionStack(cond, true);
        }

        /// <summary>
        /// Does not assure a chapter or paragraph itself. Index keywords, concepts and named
        /// destinations go to their handlers, and the four help-control link types only log a
        /// warning naming the control.
        /// </summary>
        protected void ProcessBoxesWithoutConditions(IBox box)
        {
            if (box.UsedDisplayType == CssDisplayType.Index)
            {
                ProcessIndexKeyword(box);
            }
            else if (box.UsedDisplayType == CssDisplayType.Concept)
            {
                ProcessConcept(box);
            }
            else if (box.UsedDisplayType == CssDisplayType.NamedDestination)
            {
                ProcessNamedDestination(box);
            }
            else if (box.UsedDisplayType == CssDisplayType.ConceptLink)
            {
                this.LogHelpControlWarning(box, LocalizedStrings.Get(32, "Concept Link"));
            }
            else if (box.UsedDisplayType == CssDisplayType.KeywordLink)
            {
                this.LogHelpControlWarning(box, LocalizedStrings.Get(33, "Keyword Link"));
            }
            else if (box.UsedDisplayType == CssDisplayType.RelatedTopicsLink)
            {
                this.LogHelpControlWarning(box, LocalizedStrings.Get(34, "Related Topic"));
            }
            else if (box.UsedDisplayType == CssDisplayType.ShortcutsLink)
            {
                this.LogHelpControlWarning(box, LocalizedStrings.Get(35, "Shortcut"));
            }
        }


        /// <summary>
        /// Turns a named destination into a hypertext marker at the start of the current line. For
        /// name "intro" the marker text is "newlink intro". Chapter and paragraph are assured
        /// before the name is checked, so a missing or empty name returns after they already exist.
        /// </summary>
        protected void ProcessNamedDestination(IBox box)
        {
            AssureChapter(box);
            AssureParagraph(box);

            string dest = XmlNodeWrapper.GetAttributeString(box.SourceElement, "name", null, true, null, true);
            if (string.IsNullOrEmpty(dest))
                return;



            // The marker is created from the line's own document and then prepended, so it comes
            // before any text already on the line.
            MifNode marker =  mCurrentParaLine.Document.CreateNode("Marker");
           

            mCurrentParaLine.PrependChild(marker);

            marker.AquireUnique();

            marker.AddChild("MType", (int)MifMarkerType.Hypertext);
            marker.AddChild("MText", "newlink " + dest);


            // Marks the paragraph as referenced because it now holds a link target.
            mCurrentPara.SetChildValue("PgfReferenced", true);
        }

        /// <summary>
        /// Walks the children, skipping any whose fully inherited display value is "none". After
        /// the children, strings, spans and invisible boxes return with the paragraph still open so
        /// inline content keeps flowing. Block boxes flush a leftover Run or Tab auto-number and
        /// close the paragraph.
        /// </summary>
        protected void ProcessTopicLayoutChildNodes(IBox box)
		{
            if (box.ChildBoxes == null)
                return;


            foreach (IBox child in box.ChildBoxes)
			{
                string displayVal = child.CachedStyle.Style.LookupFullyInheritedString("display");

                if (displayVal != "none")
                {
                    ProcessTopicLayout(child);
                }
			}


            if (box is StringSimpleBox || box is SpanBox || box.UsedDisplayType == CssDisplayType.InvisibleBox)
                return;


            // An auto-number is still pending after the children. Only the Run and Tab positions
            // are written here; other positions leave the pending values untouched, and
            // CloseParagraph still runs.
            if (mPendingAutoNumFormat != null)
            {
                if ((mPendingAutoNumPosition == CssAutoNumberPosition.Run || mPendingAutoNumPosition == CssAutoNumberPosition.Tab))
                {
                    if (mPendingAutoNumFont != null)
                        this.mCurrentParaLine.AppendFont(mPendingAutoNumFont);

                    string autoNumberText = mPendingAutoNumFormat;
                    // For Tab, a pending "1." is written as "\t1.". The auto-number font, if any,
                    // wraps the text and is reset with an empty font name afterwards.
                    if (mPendingAutoNumPosition == CssAutoNumberPosition.Tab)
                        autoNumberText = '\t' + autoNumberText;

                    this.mCurrentParaLine.AppendUnicodeString(autoNumberText);


                    if (mPendingAutoNumFont != null)
                        this.mCurrentParaLine.AppendFont("");


                    // Clearing the pending values and resetting the position to Block stops the
                    // same number from being written again into a later paragraph.
                    mPendingAutoNumFormat = null;
                    mPendingAutoNumFont = null;
                    mPendingAutoNumPosition = CssAutoNumberPosition.Block;
                }
            }

            CloseParagraph();
		}

		/// <summary>
		/// Writes one text run. The order is chapter, paragraph, conditions, font, pending
		/// auto-number, then text, so the number always comes before the text in the line. Text
		/// under a parent whose source name is "pre" is broken into lines joined by hard returns.
		/// Other text goes out as one run.
		/// </summary>
		protected void ProcessTopicLayoutString(StringSimpleBox box)
		{
			this.AssureChapter(box);
			this.AssureParagraph(box);

            MifNode cond = ProcessBoxConditions( box);
            
            this.ApplyConditions(mCurrentPara);
            

            // Example for <b>x</b>y where the b span pushed font F. For x the stack holds F and
            // the flag is false, so F is appended. The pop then sets the flag. For y the stack is
            // empty, so an empty font resets the style and the flag is cleared.
            if (mMifCharacterStyleStack.Count > 0)
            {
                // In this branch the flag is not cleared, so every later string written under a
                // non-empty stack resets the font before applying the top entry.
                if (mPoppedStyle)
                    mCurrentParaLine.AppendFont("");            
               
                
                this.mCurrentParaLine.AppendFont(mMifCharacterStyleStack.Peek());
            }
            else if (mPoppedStyle)
            {
                this.mCurrentParaLine.AppendFont("");
                mPoppedStyle = false;

            }

            // The source node's complete inner text is used, including text from any nested
            // markup.
            string finalContent = box.SourceNode.InnerText;
            
            this.ProcessPendingAutoNumber();

            if ( box.ParentBox.SourceName == "pre")
            {
                // A space is added after every newline before the text is split into lines, so
                // each continuation line of "a\nb" starts with that space.
                finalContent = finalContent.Replace("\n", "\n ");
                        
                StringList lines = new StringList(finalContent, 'N', false);


                int linesCount = lines.Count;
                
                foreach (string line in lines)
                {
                    // A paragraph closed during earlier output is reopened here. Its PgfTag, taken
                    // from the nearest block box, is inserted at child position 1 of the new
                    // paragraph.
                    if (mCurrentPara == null)
                    {
                        mCurrentPara = mCurrentTextFlow.AppendParagraph();
                        mCurrentParaLine = mCurrentPara.AquireLastChildByTagName("ParaLine");

                        string pgfName = AcquirePgfName(box.NearestBlockBox);

                        MifNode pgfTagNode = mCurrentChapter.CreateNode("PgfTag", pgfName, MifKit.ValueType.TvString);
                        mCurrentPara.InsertChild(1, pgfTagNode);
                    }


                    string tempLine = line;

                    if (box.CachedStyle.TextTransform == CssTextTransform.CapitalizeAllWords)
                        tempLine = StringHelpers.CapitalizeAllWords(tempLine);

                    // Files with a major version of 8 or later go through OutputUnicodeText. Older
                    // versions append the text directly to the line.
                    if (this.mFrameVersionInfo.FileMajorPart >= 8)
                        this.OutputUnicodeText(tempLine);
                    else
                        this.mCurrentParaLine.AppendUnicodeString(tempLine);                    

                    // The countdown puts hard returns only between lines: three lines produce two
                    // HardReturn characters and three ParaLines, and nothing follows the last
                    // line.
                    linesCount--;
                    if (linesCount != 0)
                    {
                            this.mCurrentParaLine.AddValueChild("Char", "HardReturn");
                            mCurrentParaLine = mCurrentPara.AddChild("ParaLine");
                    }
                }
            }
            else
            {
                // Non-pre text only receives the capitalise-all-words transform before
                // OutputFrameText writes it.
                if (box.CachedStyle.TextTransform == CssTextTransform.CapitalizeAllWords)
                    finalContent = StringHelpers.CapitalizeAllWords(finalContent);

                    
                this.OutputFrameText(finalContent);
            }

            if (cond != null)
                this.PopConditionStack(cond, true);
		}



        /// <summary>
        /// Entry point for one topic. The base update runs first. Auto-numbers are formatted into
        /// the topic's XML when the layout has numbered boxes. A fresh HTML-to-MIF node map is
        /// registered under the topic's source URL, and the first-paragraph flag is reset for this
        /// topic.
        /// </summary>
        protected override int UpdateSourceFile1(BoxDocumentCompiler comp)
        {
            int ret = base.UpdateSourceFile1(comp);

            if (comp.BoxLayout.AutoNumberedBoxes.Count > 0)
            {
                base.DocumentFormatter.SetAttributes = true;
                base.DocumentFormatter.FormatAutoNumbers(comp.BoxLayout.BoxDocument.XmlDocument, null, comp.BoxLayout.Stylesheet);
            }

            this.mTopicHtml2MifMap = new Dictionary<string, MifNode>();
            this.mHtml2MifMap[comp.BoxDocument.SourceUrl] = this.mTopicHtml2MifMap;



            this.mProcessedFirstParagraph = false;


            IUrl previousMasterPage = null; 


            // Only the first proxy whose mc-proxy is "index" is used. If one exists, the topic
            // gets a chapter of its own.
            IBox indexProxy = null;
            if (comp.BoxLayout.ProxyBoxes.Count > 0)
            {
                foreach (IBox proxyBox in comp.BoxLayout.ProxyBoxes)
                {
                    string proxyType = proxyBox.CachedStyle.Style.LookupString("mc-proxy");
                    if (proxyType == "index")
                    {
                        indexProxy = proxyBox;
                        break;
                    }
                }


                if (indexProxy != null)
                {
                    // The current master page is saved so it can be restored after the index
                    // chapter, keeping later topics on their previous page design.
                    if (mPreviousMasterPage != null)
                        previousMasterPage = mPreviousMasterPage;

                    // A break is forced only when earlier topics have already been processed, so
                    // an index topic that comes first in the output starts without one.
                    mForcedChapterBreak = this.mProcessedTopics.Count > 0;
                    CloseChapter();
                    AssureChapter(comp.BoxLayout.RootBox);


                    CreateIndexMasterPage(indexProxy);
                }
            }


            mCurrentRootBox = comp.BoxLayout.RootBox;



            // Resolved once and kept for later topics. The project's master stylesheet for the
            // target comes first; otherwise the first stylesheet loaded into the root box's layout
            // is used, if there is one.
            if (mMasterStylesheet == null)
            {
                this.mMasterStylesheet = this.Project.GetMasterStylesheetUrl(this.Target);
                if (mMasterStylesheet == null && mCurrentRootBox.Layout.Stylesheet.Stylesheets.Count > 0)
                {
                    CssStylesheet stylesheet = mCurrentRootBox.Layout.Stylesheet.Stylesheets[0];
                    if (stylesheet != null)
                        mMasterStylesheet = stylesheet.SourceUrl;
                }    
            }


            ProcessTopicLayout(comp.BoxLayout.RootBox);
            // End-of-topic notes are emitted after the whole tree, while the topic's chapter (the
            // index chapter when there is one) is still open.
            GenerateEndOfNotesBlock(mEndOfTopicNotes, ref mNextEndOfTopicNote);


            // Restores the saved master page, pops one text flow and closes the index chapter, so
            // the next topic does not continue inside it.
            if (indexProxy != null)
            {
                if (previousMasterPage != null)
                    mPreviousMasterPage = previousMasterPage;
                
                mTextFlowStack.Pop();
                CloseChapter();
            }

            return ret;
        }

        #endregion

		/// <summary>
		/// Builds a chapter URL that does not collide with existing chapters. It collects the
		/// distinct file paths of the chapters, sorts them, and each time an entry equals the
		/// current candidate it sets the file name to the base name plus an increasing count.
		/// Example: candidate C, with the list holding C and, later in sort order, C with 1
		/// appended. The first match renames the candidate to C1, which then matches the second
		/// entry and gives C2.
		/// </summary>
		private IUrl ToUniqueChapterFilename(IUrl url)
		{
            Url uniqueUrl = url.ToUrl();
			string baseName = uniqueUrl.GetFileName();
			int count = 0;
			
			StringList list = new StringList();

            
			foreach (MifDocument doc in mChapters)
			{
				list.AddUnique(doc.SourceUrl.ToFileSystemPath());
			}

			list.Sort();

			foreach (string item in list)
			{
				if (item == uniqueUrl.ToFileSystemPath())
				{
					count++;
                    uniqueUrl.SetFileName(baseName + count.ToString());
					
				}
			}


			return uniqueUrl;
		}

        /// <summary>
        /// Prepares auto-number text that paragraph output will insert later. Formats that use
        /// format commands only log a warning. Incompatible formats take their text from the
        /// block's TorbeTra:autonum attribute and their position from the style. Compatible formats
        /// and a null template leave the pending state unchanged.
        /// </summary>
        protected void SetupAutoNumFormat(IBox box)
        {
            BoxStyle container = box.NearestBlockBox.CachedStyle;
            string autoNumTemplate = container.AutoNumberFormat;
            if (autoNumTemplate != null)
            {
                if (HasFormatAutoNumbering(autoNumTemplate))
                {
                    LogLine(LocalizedStrings.Get(36, "Warning: Format auto-number commands can not be converted in FrameMaker output. Formatting of autonumbers should be done through the mc-auto-number-class. See the help for more information."));
                    return;
                }

                if (HasIncompatibleFormat(autoNumTemplate))
                {
                    mPendingAutoNumFormat = XmlNodeWrapper.GetAttributeString(box.NearestBlockBox.SourceElement, "TorbeTra:autonum", null, true, null, true);
                    mPendingAutoNumPosition = container.Style.AutoNumberPosition;

                    string autoNumClass = container.Style.LookupString("mc-auto-number-class");

                    if (autoNumClass != null)
                    {
                        // A detached span carrying the mc-auto-number-class value is used only to
                        // resolve that class's inherited style and font name. It is never inserted
                        // into the document.
                        XmlNode spanElem = XmlDocumentWrapper.CreateElement(container.Style.Element.OwnerDocument, "span");
                        XmlNodeWrapper.SetAttribute(spanElem, "class", autoNumClass);
                        CssInheritedStyle style = container.Style.Stylesheet.GetInheritedStyle(spanElem);
                        this.mPendingAutoNumFont = AcquireFontName(style);
                    }
                }
            }
        }


        /// <summary>
        /// Writes a variable reference into the current line. Conditions and any pending
        /// auto-number are applied first so they come before the variable. The span's font, when
        /// resolved, wraps the output and is reset with an empty name afterwards. A missing name
        /// attribute leaves only the font changes.
        /// </summary>
        protected void ProcessVariable(SpanBox box)
        {
            this.AssureChapter(box);
            this.AssureParagraph(box);




            this.ApplyConditions(mCurrentPara);


            this.ProcessPendingAutoNumber();       

            string fontName = AcquireFontName(box.CachedStyle);
            if (fontName != null)
            {
                this.mCurrentParaLine.AppendFont(fontName);
            }


            string name = XmlNodeWrapper.GetAttributeString(box.SourceElement, "name", null, true, null, true);
            string set;
            if (name != null)
            {
                // The long name is split into a set and a short name. Set "System" and set
                // "Heading" have dedicated handlers, and any other set is treated as a user
                // variable.
                VariableFormatter.SplitLongVariable(name, out set, out name);
                if (set == "System")
                {
                    this.ProcessSystemVariables(box, name);
                }
                else if (set == "Heading")
                {
                    this.ProcessHeadingVariables(box, name);
                }
                else
                {
                    this.ProcessUserVariables(box, set, name);
                }
            }

            if (fontName != null)
            {
                this.mCurrentParaLine.AppendFont("");
            }
        }        

        /// <summary>
        /// Maps system variables onto MIF built-in variable names. Page Count and both dates are
        /// always emitted. Current Page # is emitted only while a header or footer is being
        /// processed, and is otherwise refused with a warning. Title defines a new chapter
        /// variable. Any other name is dropped with a warning.
        /// </summary>
        protected void ProcessSystemVariables(SpanBox box, string name)
        {
            if (name == "PageCount")
            {
                MifNode marker = mCurrentParaLine.AddChild("Variable");
                marker.AddChild("VariableName", "Page Count");
                marker.AquireUnique();
            }
            else if (name == "LongDate")
            {
                MifNode marker = mCurrentParaLine.AddChild("Variable");
                marker.AddChild("VariableName", "Current Date (Long)");
                marker.AquireUnique();
            }
            else if (name == "ShortDate")
            {
                MifNode marker = mCurrentParaLine.AddChild("Variable");
                marker.AddChild("VariableName", "Current Date (Short)");
                marker.AquireUnique();
            }
            else if (name == "PageNumber")
            {
                if (!this.mProcessingHeaderFooter)
                {
                    string message = LocalizedStrings.Get(37, "The Page Number variable cannot be used outside of a header or footer in FrameMaker documents. Remove it or conditionalize it out of the topic.");
                    LogCurrentFileWarning(message, 100003);
                    return;
                }
                MifNode marker = mCurrentParaLine.AddChild("Variable");
                marker.AddChild("VariableName", "Current Page #");
                marker.AquireUnique();
            }
            else if (name == "Title")
            {
                // The first "title" descendant of the topic's document element supplies the text.
                // With no such element, nothing is emitted.
                XmlNode titleNode = XmlNodeWrapper.LookupDecendant(box.Layout.BoxDocument.XmlDocument.DocumentElement, "title");
                if (titleNode == null)
                    return;

                String title = titleNode.InnerText;


                int count = 1;
                string titleVarName = "Title";


                // Searches for a free variable name. If "Title" and "Title1" are already defined
                // in the chapter, this topic's title is stored as "Title2" and referenced by that
                // name.
                MifNode testNode = mCurrentChapter.LookupVariable(titleVarName);
                while (testNode != null)
                {
                    titleVarName = string.Format("Title{0}", count++);
                    testNode = mCurrentChapter.LookupVariable(titleVarName);
                }


                MifNode varFormat = mCurrentChapter.CreateNode("VariableFormat");

                varFormat.AddChild("VariableName", titleVarName);
                varFormat.AddChild("VariableDef", title);
                mCurrentChapter.AddVariable(varFormat);


               

                MifNode marker = mCurrentParaLine.AddChild("Variable");
                marker.AddChild("VariableName", titleVarName);
                marker.AquireUnique();

            }
            else
            {
                string message = string.Format(LocalizedStrings.Get(64, "FrameMaker does not support an equivalent for the system variable, {0}. This will be removed from the output."), name);
                LogCurrentFileWarning(message, 100002);
            }
        }

        /// <summary>
        /// Heading variables work only inside headers and footers. AnyLevel is refused. The
        /// glossary and index heading names are warned about once per name for the whole compile
        /// through mVariablesAlerted. All other names become running header/footer variables.
        /// </summary>
        protected void ProcessHeadingVariables(SpanBox box, string name)
        {
            if (!this.mProcessingHeaderFooter)
            {

                LogEntry le = new LogEntry();
                le.ErrorID = 100006;
                le.Subsystem = mSubsystemUIString;
                le.File = box.Layout.BoxDocument.SourceUrl.ToFileSystemPath();
                le.Message = LocalizedStrings.Get(65, "Heading variables cannot be used outside of a header or footer in FrameMaker documents. Remove it or conditionalize it out of the topic.");
                this.LogWarning(le);
            }
            else if (name == "AnyLevel")
            {
                LogEntry le = new LogEntry();
                le.ErrorID = 40010;
                le.Subsystem = mSubsystemUIString;
                le.File = box.Layout.BoxDocument.SourceUrl.ToFileSystemPath();
                le.Message = LocalizedStrings.Get(66, "Heading.AnyLevel is not a supported variable in FrameMaker documents. Levels 1 through 6 should be used instead.");
                this.LogWarning(le);
            }
            else if (name == "FirstGlossaryPageHeading" ||
                            name == "LastGlossaryPageHeading" ||
                            name == "FirstIndexHeading" ||
                            name == "LastIndexHeading" ||
                            name == "FirstIndexTerm" ||
                            name == "LastIndexTerm" ||
                            name == "FirstGlossaryPageTerm" ||
                            name == "LastGlossaryPageTerm")
            {
                if (!mVariablesAlerted.Contains(name))
                {
                    LogEntry le = new LogEntry();
                    le.ErrorID = 40009;
                    le.Subsystem = mSubsystemUIString;
                    le.File = box.Layout.BoxDocument.SourceUrl.ToFileSystemPath();
                    le.Message = string.Format(LocalizedStrings.Get(67, "Heading.{0} is not supported in FrameMaker documents and will be removed from the output."), name);
                    this.LogWarning(le);

                    mVariablesAlerted.Add(name);
                }
            }
            else
            {
                // The first five characters are dropped, so a name such as "Level3" gives "3".
                // That produces the variable "Running H/F 3" with the definition
                // "<$paratext[h3]>".
                name = name.Substring(5);
                string frameVariableName;
                string finalContent;

                frameVariableName = "Running H/F " + name;
                finalContent=string.Format("<$paratext[h{0}]>", name);
                ProcessRunningHFVariable(frameVariableName, finalContent);
            }
        }

        /// <summary>
        /// Resolves a project variable and writes it as a running header/footer variable. The name
        /// is the set and the name joined with no separator, so set "General" and name "Company"
        /// give "GeneralCompany". Names from "Running H/F 1" to "Running H/F 12" keep their own
        /// name and are refused outside a header or footer.
        /// </summary>
        protected void ProcessUserVariables(SpanBox box, string set, string name)
        {
            string frameVariableName;
            string finalContent;

            frameVariableName = set + name;

            if (name == "Running H/F 1" || name == "Running H/F 2" || name == "Running H/F 3" || name == "Running H/F 4" || name == "Running H/F 5" || name == "Running H/F 6" || name == "Running H/F 7" || name == "Running H/F 8" || name == "Running H/F 9" || name == "Running H/F 10" || name == "Running H/F 11" || name == "Running H/F 12")
            {
                if (!this.mProcessingHeaderFooter)
                {
                    LogEntry le = new LogEntry();
                    le.ErrorID = 100005;
                    le.Subsystem = mSubsystemUIString;
                    le.File = box.Layout.BoxDocument.SourceUrl.ToFileSystemPath();
                    le.Message = LocalizedStrings.Get(38, "Running Headers and Footers cannot be used outside of a header or footer in FrameMaker documents. Remove it or conditionalize it out of the topic.");

                    this.LogWarning(le);
                    return;
                }

                frameVariableName = name;
            }

            VariableDefinition def = this.Target.LookupVariable(set, name);

            finalContent = null;
            if (def != null)
            {
                // The output file and source node are set on the definition before FormattedValue
                // is read, so the value is produced for this topic and node.
                def.OutputFile = box.Layout.BoxDocument.SourceUrl;
                def.VariableNode = box.SourceNode;

                finalContent = def.FormattedValue;
            }

            // An undefined variable, or one whose formatted value is null, logs warning 10054 and
            // writes visible placeholder text. For example, "[[[Undefined variable
            // General.Company]]]", where the prefix is localised.
            if (finalContent == null)
            {
                string message = string.Format(LocalizedStrings.Get(39, "Use of undefined variable {0}.{1}."), set, name);
                LogCurrentFileWarning(message, 10054);

                finalContent = LocalizedStrings.Get(40, "[[[Undefined variable ") + set +
                    "."+
                    name+ "]]]";
            }

            ProcessRunningHFVariable(frameVariableName, finalContent);
        }
    }
}
