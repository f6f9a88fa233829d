#region declarations
using System;
using System.Collections.Generic;

using System.IO;
using System.Xml;

using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;

using TELTATRO.CoreKit;
using TELTATRO.CommonInterfacesKit.Brain;
using TELTATRO.MifKit;
using TELTATRO.CssKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlPageKit;
using TELTATRO.XmlConditionsKit;
using TELTATRO.XmlConditionsApi;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultCompilerKit;
using TELTATRO.AppKit;
using TELTATRO.MimicFlareIntegrationKit;
using TELTATRO.EchoFlareIntegrationKit;
using TELTATRO.CommonInterfacesKit.Brain.ConditionsManager;
using TELTATRO.CommonInterfacesKit.Brain.Graphics;
using ValueType = TELTATRO.MifKit.ValueType;
#endregion
namespace TELTATRO.CatapultCompilerFrameKit
{
	/// <summary>
	/// This derived compiler is used to create an (Unstructured) FrameMaker
	/// output of the selected project.
	/// </summary>
	public partial class FrameTargetCompiler : PrinterBasedTargetCompiler 
	{
		#region methods


        /// <summary>
        /// Processes the content of a topic for inclusion as a page-level footnote.
        /// </summary>
        /// <param name="box">The topic to be included as a footnote.</param>
		protected void ProcessEndOfPageNote(IBox box)
		{
			AssureChapter(box);
			AssureParagraph(box);

			// Insert the footnote number in the current paragraph.
			string font = AcquireFootnoteNumberFont(box.Layout.Stylesheet);
			// The number marker is wrapped in the footnote number font, and an empty FTag after it
			// resets the character format for the text that follows.
			mCurrentParaLine.AddChild("Font").AddChild("FTag", font);
			// The footnote ID links the FNote marker in the text to the footnote body created
			// below, so the same value is passed to AddFootnote.
			int id = mNextId++;
			mCurrentParaLine.AddChild("FNote", id);
			mCurrentParaLine.AddChild("Font").AddChild("FTag", "");

			// Define the footnote number style of the chapter once.
			if (mCurrentChapter.AquireDocumentCatalog().GetChildByTagName("DFNoteNumStyle") == null)
			{
				string numberStyle = ConvertFootnoteNumberFormat(
					box.CachedStyle.Style.LookupFullyInheritedString("mc-footnote-format", "{n}"));
				mCurrentChapter.SetDocumentString("DFNoteNumStyle", numberStyle);
				MifNode bookComponent = mBook.LookupBookComponentForURL(mCurrentChapter.SourceUrl);
				if (bookComponent != null)
					bookComponent.AddValueChild("BFNoteNumStyle", numberStyle);
			}

			// Add a new footnote, and make it the current paragraph.
			MifNode footnoteNode = mCurrentChapter.AddFootnote(mCurrentTextFlow, id);
			// The current paragraph and line are swapped to the footnote and must be restored at
			// the end. Otherwise the following topic content would be written into the footnote.
			MifNode oldPara = mCurrentPara;
			mFNoteNode = footnoteNode.Parent;
			mCurrentPara = footnoteNode;
			mCurrentParaLine = mCurrentPara.AquireLastChildByTagName("ParaLine");

            // Wrap the footnote content in a footnote block element.
			XmlNode wrapperDiv = XmlDocumentWrapper.CreateElement(box.SourceElement.OwnerDocument, "TorbeTra:footnoteBlock");
			XmlNode clone = box.SourceElement.CloneNode(true);
			ConditionApplyer.ApplyConditions(clone);
			// A leading p inside the footnote is renamed to span, so the first text runs inline
			// after the footnote number instead of starting a new paragraph.
			if (clone.FirstChild != null && clone.FirstChild.Name == "p")
			{
				XmlNodeWrapper.ReplaceName(clone.FirstChild, "span");
			}
			wrapperDiv.InnerXml = clone.InnerXml;
			BoxLayout layout = null;
			IBox newBox = ConvertXmlToIBox(wrapperDiv.OuterXml, false, ref layout);

			// Add the actual footnote text.
			string pgfName = AcquirePgfName(newBox);
			int index = mCurrentParaLine.ComputeChildIndex();
			MifNode pgfTag =
				mCurrentChapter.CreateNode("PgfTag", pgfName, ValueType.PgfTag);
			mCurrentPara.InsertChild(index, pgfTag);

			// This flag is set while the footnote content is converted. Expanding bodies met
			// inside it then write into the current footnote instead of nesting a new one.
			mProcessingFootnote = true;
			ProcessTopicLayoutChildNodes(newBox);
			mProcessingFootnote = false;

            // Restore current para.
			layout.Dispose();
			layout = null;
			mFNoteNode = null;
			mCurrentPara = oldPara;
			mCurrentParaLine = mCurrentPara.AquireLastChildByTagName("ParaLine");
		}

        /// <summary>
        /// This method returns a character font that can be set on a superscript item.
        /// The font can then be used to define the font used to display footnote numbers. 
        /// </summary> 
        /// <param name="sheet">A computed stylesheet that will be used to look for styles.</param>
        /// <returns>A name corresponding to a MIF Font that loaded with footnote number format.</returns>
		protected string AcquireFootnoteNumberFont(CssComputedStylesheet sheet)
		{
			// The font is created once and then reused through the book lookup. When no user rule
			// exists, a fixed 10pt Arial superscript is used.
			string fontName = "FootnoteNumber";
			MifNode font = mBook.LookupFont(fontName);
			if (font != null)
				return fontName;

			CssSelectorItem itemSel = new CssSelectorItem("span", 
				"FootnoteNumber");
			CssSelectorRule rule = sheet.FindUserRule(
				this.Medium, itemSel);
			if (rule == null)
			{
				font = this.mBook.CreateNode("Font");
				font.AddChild("FTag", fontName);
				font.AddChild("FFamily", "Arial");
				font.AddValueChild("FSize", "10pt");
				font.AddChild("FWeight", "Regular");
				font.AddChild("FAngle", "Regular");
				font.AddValueChild("FCase", "FAsTyped");
				font.AddValueChild("FUnderlining", "FNoUnderlining");
				font.AddChild("FOverline", false);
				font.AddChild("FStrike", false);
				font.AddChild("FColor", "Black");
				font.AddValueChild("FDW", "0.0%");
				font.SetChildStringValue("FPosition", "FSuperscript");

				mBook.AddFont(fontName, font);
			}
			else
			{
				// Create an artificial span element and compute its style.
				XmlNodeCreator nodeCreator = new XmlNodeCreator("span");
				nodeCreator.SetAttribute("class", fontName);
				CssInheritedStyle inherited = 
					new CssInheritedStyle(
					new CssComputedStyle(
					sheet.GetUncachedStyle(nodeCreator.Node, nodeCreator.Node,
					CssSkipLocalStyle.False),
					true));
				font = this.AddFont(inherited, fontName);
			}

			return fontName;
		}

        /// <summary>
        /// This method processes the content of an expandingbody.
        /// </summary>
        /// <param name="box">The expandingbody to be processed.</param>
        /// <remarks>
        /// Unstructured Frame does not have an expanding text. Depending on the ExpandingTextConversion
        /// property the body is removed, expanded inline or exported as a footnote. Inside headers and
        /// footers the body is always expanded inline.
        /// </remarks>
		protected void ProcessExpandingBody(IBox box)
		{
			// "remove-body" drops the content completely, before any paragraph is opened.
			if (this.ExpandingTextConversion == "remove-body")
				return;

			AssureParagraph(box);
			ApplyConditions(mCurrentPara);

			// Expand inline.
			if (this.ExpandingTextConversion == "expand")
			{
				ProcessTopicLayoutChildNodes(box);
				return;
			}

			// Just treat this as a footnote.
            if (this.mProcessingHeaderFooter)
            {
                LogEntry entry = new LogEntry();
                entry.ErrorID = 40025;
                entry.Subsystem = mSubsystemUIString;
                entry.Message = LocalizedStrings.Get(18, "Footnotes are not allowed in Headers or Footers. Expanding effect will be auto-expanded in the output.");
                LogWarning(entry);
                ProcessTopicLayoutChildNodes(box);
                return;
            }

			MifNode oldPara = mCurrentPara;
			// Inside a footnote no new footnote is nested, and the body text is appended to the
			// current footnote paragraph.
			if (mProcessingFootnote == false)
			{
				// Insert the footnote number in the current paragraph.
				string font = AcquireFootnoteNumberFont(box.Layout.Stylesheet);
				mCurrentParaLine.AddChild("Font").AddChild("FTag", font);
				int id = mNextId++;
				mCurrentParaLine.AddChild("FNote", id);
				mCurrentParaLine.AddChild("Font").AddChild("FTag", "");

				// Add a new footnote, and make it the current paragraph.
				MifNode footnoteNode = mCurrentChapter.AddFootnote(mCurrentTextFlow, id);
				mCurrentPara = footnoteNode;
			}
			mCurrentParaLine = mCurrentPara.AquireLastChildByTagName("ParaLine");

			// Add the actual footnote text.
			string pgfName = AcquirePgfName(box);
			int index = mCurrentParaLine.ComputeChildIndex();
			MifNode pgfTag =
				mCurrentChapter.CreateNode("PgfTag", pgfName, ValueType.PgfTag);
			mCurrentPara.InsertChild(index, pgfTag);

			ProcessTopicLayoutChildNodes(box);

			// When no footnote was created, oldPara is the same paragraph, so this restore only
			// refreshes the current line.
			mCurrentPara = oldPara;
			mCurrentParaLine = mCurrentPara.AquireLastChildByTagName("ParaLine");
		}

        /// <summary>
        /// This method processes the content of a footnote.
        /// </summary>
        /// <param name="box">The footnote to be processed.</param>
        /// <remarks>
        /// Unstructured Frame does not provide a direct way to defined inline footnotes, therefore processing
        /// is delegated to other methods based on the mc-footnote-position property.
        /// </remarks>
		protected void ProcessFootnote(IBox box)
		{
			string position;

            if (this.mProcessingHeaderFooter)
            {
                LogEntry entry = new LogEntry();
                entry.ErrorID = 40023;
                entry.Subsystem = mSubsystemUIString;
                entry.Message = LocalizedStrings.Get(51, "Footnotes/Endnotes are not supported in Headers or Footers.");
                LogWarning(entry);
                return;
            }

			// Each end-note kind keeps its own counter, which is post-incremented per note. A
			// position value not listed here drops the footnote without any warning.
			position = box.CachedStyle.Style.LookupFullyInheritedString("mc-footnote-position");
			
			// Treat it as a page footnote.
			if (position == "endnote")
			{
				ProcessEndOfNote(box, this.mEndOfBookNotes, this.mNextEndOfBookNote++);
				return;
			}
			if (position == "page")
			{
				ProcessEndOfPageNote(box);
				return;
			}
			if (position == "topic")
			{
				ProcessEndOfNote(box, this.mEndOfTopicNotes, this.mNextEndOfTopicNote++);
				return;
			}
			if (position == "chapter")
			{
				ProcessEndOfNote(box, this.mEndOfChapterNotes, this.mNextEndOfChapterNote++);
				return;
			}
			if (position == "section")
			{
				ProcessEndOfNote(box, this.mEndOfSectionNotes, this.mNextEndOfSectionNote++);
				return;
			}
		}

        /// <summary>
        /// This method processes the content of popup window.
        /// </summary>
        /// <param name="box">The popup window to be processed.</param> 
        /// <remarks>
        /// Unstructured Frame does not have popups. Depending on the PopupConversion property the
        /// popup body is removed, expanded inline or exported as a footnote. Inside headers and
        /// footers the popup is always expanded inline.
        /// </remarks>
		protected void ProcessPopupBody(IBox box)
		{
			if (this.PopupConversion == "remove-body")
				return;

			AssureParagraph(box);
			ApplyConditions(mCurrentPara);

			// Expand inline.
			if (this.PopupConversion == "expand")
			{
				// Before the plain text is appended, the active character style is reapplied. If a
				// style was popped, the font is reset first so the text does not inherit the
				// closed style.
				if (mMifCharacterStyleStack.Count > 0)
				{
					if (mPoppedStyle)
						mCurrentParaLine.AppendFont("");
					mCurrentParaLine.AppendFont(mMifCharacterStyleStack.Peek());
				}
				else
				{
					if (mPoppedStyle)
					{
						mCurrentParaLine.AppendFont("");
						mPoppedStyle = false;
					}
				}

				// Only the inner text of the popup is kept, preceded by a space, so any markup
				// inside the popup is lost.
				string text = " " + box.SourceElement.InnerText;
				mCurrentParaLine.AppendString(FixWhitespace(text));
				return;
			}

			// Just treat this as a footnote.
            if (this.mProcessingHeaderFooter)
            {
                LogEntry entry = new LogEntry();
                entry.ErrorID = 40024;
                entry.Subsystem = mSubsystemUIString;
                entry.Message = LocalizedStrings.Get(19, "Footnotes are not allowed in Headers or Footers. Popup will be shown as expanded in the output.");
                LogWarning(entry);

                if (mMifCharacterStyleStack.Count > 0)
                {
                    if (mPoppedStyle)
                        mCurrentParaLine.AppendFont("");
                    mCurrentParaLine.AppendFont(mMifCharacterStyleStack.Peek());
                }
                else
                {
                    if (mPoppedStyle)
                    {
                        mCurrentParaLine.AppendFont("");
                        mPoppedStyle = false;
                    }
                }
                string text = " " + box.SourceElement.InnerText;
                mCurrentParaLine.AppendString(FixWhitespace(text));
                return;
            }

			// Insert the footnote number in the current paragraph.
			string font = AcquireFootnoteNumberFont(box.Layout.Stylesheet);
			mCurrentParaLine.AddChild("Font").AddChild("FTag", font);
			int id = mNextId++;
			mCurrentParaLine.AddChild("FNote", id);
			mCurrentParaLine.AddChild("Font").AddChild("FTag", "");

			// Add a new footnote, and make it the current paragraph.
			MifNode footnoteNode = mCurrentChapter.AddFootnote(mCurrentTextFlow, id);
			MifNode oldPara = mCurrentPara;
			mCurrentPara = footnoteNode;
			mCurrentParaLine = mCurrentPara.AquireLastChildByTagName("ParaLine");

			// Add the actual footnote text.
			string pgfName = AcquirePgfName(box);
			int index = mCurrentParaLine.ComputeChildIndex();
			MifNode pgfTag =
				mCurrentChapter.CreateNode("PgfTag", pgfName, ValueType.PgfTag);
			mCurrentPara.InsertChild(index, pgfTag);

			if (mMifCharacterStyleStack.Count > 0)
			{
				if (mPoppedStyle)
					mCurrentParaLine.AppendFont("");
				mCurrentParaLine.AppendFont(mMifCharacterStyleStack.Peek());
			}
			else
			{
				if (mPoppedStyle)
				{
					mCurrentParaLine.AppendFont("");
					mPoppedStyle = false;
				}
			}

			string textStr = " " + box.SourceElement.InnerText;
			mCurrentParaLine.AppendString(FixWhitespace(textStr));

			mCurrentPara = oldPara;
			mCurrentParaLine = mCurrentPara.AquireLastChildByTagName("ParaLine");
		}

        /// <summary>
        /// Computed TOCs are not generated by this compiler.
        /// </summary>
        /// <param name="outputFile">The output file that will create a Toc.</param>
        /// <param name="depth">The depth of the Toc.</param>
        /// <returns>Always null.</returns>
		protected override CatapultTocFile GenerateComputedToc1(
			IUrl outputFile, int depth)
		{
			return null;
		}

        /// <summary>
        /// This method creates custom paragraph class that will be used to 
        /// format the final output glossary.
        /// </summary>
        /// <param name="box">The box that requested the catalog.</param>
        /// <param name="className">The name for the custom paragrpah.</param>
		protected void CreateGlossaryParagraphStyle(IBox box, string className)
		{
			// Create an artificial div element and compute its style.
			XmlNodeCreator nodeCreator = new XmlNodeCreator("div");
			nodeCreator.SetAttribute("class", className);
			CssInheritedStyle inherited = 
				new CssInheritedStyle(
				new CssComputedStyle(
				box.Layout.Stylesheet.GetUncachedStyle(nodeCreator.Node, nodeCreator.Node,
				CssSkipLocalStyle.False),
				true));
			AddPgfFormat(inherited, className, false);
		}

        /// <summary>
        /// This method creates a custom XRef format that will be used to format the Xref
        /// that will be used to jump to the concept where a term was defined.
        /// </summary>
        /// <returns>The custom Xref format name.</returns>
		protected string CreateGlossaryXrefFormat()
		{
			string name = "GlossaryXref";
			MifNode node = this.mGlossaryChapter.CreateNode("XRefFormat");
			node.AddChild("XRefName", name);
			node.AddChild("XRefDef", LocalizedStrings.Get(43, "See definition on page <$pagenum>"));
			this.mGlossaryChapter.AddXRefFormat(node);

			return name;
		}

        /// <summary>
        /// This method processes the information contained in the merged glossary
        /// and converts it into paragraphs and their formatting.
        /// </summary>
		protected void ProcessFinalGlossary()
		{
			if (this.mGlossaryChapter == null)
				return;

			LogLine(LocalizedStrings.Get(20, "Generating Final Glossary..."));

			// 1. Create a list with the terms sorted by their
			//    (sort-as or text) that we can enumerate.
			List<KeyValuePair<string, string>> sortedTerms = 
				new List<KeyValuePair<string, string>>();

			foreach (string key in this.MergedGlossaryFile.Term2EntryMap.Keys)
			{
				sortedTerms.Add(new KeyValuePair<string, string>(key,
					CatapultGlossaryFile.GetSortAs(this.MergedGlossaryFile.Term2EntryMap[key])));
			}

			StringSorter sort = new StringSorter(GetComputedLanguage(),
				 CompareOptions.IgnoreKanaType | CompareOptions.StringSort);

			sortedTerms.Sort(
				delegate(KeyValuePair<string, string> x, KeyValuePair<string, string> y)
				{
					// Terms are sorted by their sort-as value, falling back to the term itself
					// when sort-as is empty. The comparison is culture-aware for the computed
					// language.
					return sort.Compare(((!string.IsNullOrEmpty(x.Value))?x.Value:x.Key),
						((!string.IsNullOrEmpty(y.Value))?y.Value:y.Key));
				}
			);

			string xRefFormat = null;
			List<MifDocument> chaptersToSave = new List<MifDocument>();

			string headingPrefix = string.Empty;
			string headingPostfix = string.Empty;

			// "{A}" is checked before "{a}", and either selects the heading case. If neither is
			// present, upper case is used and the whole format is ignored, because prefix and
			// postfix stay empty.
			int caseSensitivePos = mGlossaryHeadingFormat.IndexOf("{A}");
			if (caseSensitivePos >= 0)
				mUpperHeadings = true;
			else
			{
				caseSensitivePos = mGlossaryHeadingFormat.IndexOf("{a}");
				if (caseSensitivePos >= 0)
					mUpperHeadings = false;
				else
					mUpperHeadings = true;	// Default is upper.
			}

			if (caseSensitivePos >= 0)
			{
				headingPrefix = mGlossaryHeadingFormat.Substring(0, caseSensitivePos);
				// Both placeholders are three characters long, so the same offset works for "{a}".
				// Example: the format "- {A} -" gives the prefix "- " and the postfix " -".
				headingPostfix = mGlossaryHeadingFormat.Substring(caseSensitivePos + 3);	// 3 = {A}

			}

			SetProgress2(0, sortedTerms.Count);

			MifNode para = mGlossaryParagraph;

			// Remove pre-existing contents.
			para.RemoveChildNodesByTagName("PgfTag");
			para.RemoveChildNodesByTagName("Pgf");
			bool firstRecord = true;

			MifNode currentFlow = mGlossaryParagraph.Parent;
			int pos = 0;

			foreach (KeyValuePair<string, string> kvp in sortedTerms)
			{
			   string term = kvp.Key;
			   IUrl url = null;

				System.Xml.XmlNode definition =
					this.MergedGlossaryFile.Term2EntryMap[term];
				string defLink = CatapultGlossaryFile.GetDefinitionLink(definition);
				string defInner = CatapultGlossaryFile.GetDefinitionInnerText(definition);

				// Each new paragraph is inserted right after the previous one in the same flow,
				// which keeps the output in sorted order.
				if (!firstRecord)
				{
					// Insert a new paragraph
					pos = para.ComputeChildIndex();
					para = this.mGlossaryChapter.CreateNode("Para");
					para.AquireUnique();
					para.AquireChildByTagName("ParaLine", true);
					currentFlow.InsertChild(pos + 1, para);
				}
				else
					firstRecord = false;

				if (mGenerateGlossaryHeadings && !string.IsNullOrEmpty(term))
				{
					// The heading letter is taken from the sort-as value when there is one,
					// otherwise from the term. Each distinct heading is emitted only once, before
					// the first term that has it.
					string heading = GetIndexHeading(string.IsNullOrEmpty(kvp.Value) ? term[0] : kvp.Value[0]).ToUpperInvariant();
					if (!mGeneratedGlossaryHeaders.ContainsKey(heading))
					{
						mGeneratedGlossaryHeaders[heading] = heading;

						string head = heading;
						if (mUpperHeadings)
							head = head.ToUpperInvariant();
						else
							head = head.ToLowerInvariant();
						head = string.Format("{0}{1}{2}", headingPrefix, head, headingPostfix);

						MifNode pgfTag =
							this.mGlossaryChapter.CreateNode("PgfTag", mGlossaryHeadingClass,
							ValueType.PgfTag);
						// Index 1 places the PgfTag right after the first child, ahead of the
						// ParaLine.
						para.InsertChild(1, pgfTag);

						MifNode paraLine = para.AquireLastChildByTagName("ParaLine");

						paraLine.AppendString(head);

						// Insert a new paragraph
						pos = para.ComputeChildIndex();
						para = this.mGlossaryChapter.CreateNode("Para");
						para.AquireUnique();
						para.AquireChildByTagName("ParaLine", true);
						currentFlow.InsertChild(pos + 1, para);
					}
				}

				// Add PGF tag.
				MifNode termPgfTag =
					this.mGlossaryChapter.CreateNode("PgfTag", mGlossaryTermClass,
					ValueType.PgfTag);
				para.InsertChild(1, termPgfTag);

				// Go to paraline.
				MifNode termParaLine = para.AquireLastChildByTagName("ParaLine");

				// Add term.
				termParaLine.AppendString(term);

				// Insert a new paragraph
				pos = para.ComputeChildIndex();
				para = this.mGlossaryChapter.CreateNode("Para");
				para.AquireUnique();
				para.AquireChildByTagName("ParaLine", true);
				currentFlow.InsertChild(pos + 1, para);

				// Add PGF tag for definition.
				MifNode definitionPgfTag =
					this.mGlossaryChapter.CreateNode("PgfTag", mGlossaryDefinitionClass,
					ValueType.PgfTag);
				para.InsertChild(1, definitionPgfTag);

				// Go to next empty paragraph line.
				MifNode definitionParaLine = para.AquireLastChildByTagName("ParaLine");

				// Add definition (term).
				if (string.IsNullOrEmpty(defLink))
				{
					definitionParaLine.AppendString(FixWhitespace(defInner));
					ExecContext.ThrowOnAborted();
					IncProgress2(1);
				}
				else
				{
					// Add the proper cross reference.
					url = this.MergedGlossaryFile.ResolveLocalLink(defLink, false);
					if (!IncludeInBuild(url))
					{
						string message = string.Format(LocalizedStrings.Get(2, "Excluded from output:{0}."),
							this.IsCloudBuild ? defLink : url.ToString());
						LogLine(message);
						ExecContext.ThrowOnAborted();
						IncProgress2(1);
					}
					else
					{
						MifNode startParaNode = null;
						// A topic start marker is added only once per URL, and only if the start
						// paragraph of the topic is known.
						if (!this.mUrl2XRefMarkerMap.ContainsKey(url))
							if (this.mTopic2StartParagraphMap.TryGetValue(url, out startParaNode))
								AddTopicXRefMarker(url, startParaNode);

						// The cross-reference format is created lazily, so glossaries without any
						// links add no format.
						if (xRefFormat == null)
							xRefFormat = CreateGlossaryXrefFormat();

						MifNode xref = definitionParaLine.AddChild("XRef");

						// Add a marker with the same identifier originally used to prefix the topic mif. This marker will bring us to the topic start, which is
						// where we want the xref to jump to.
						string markerIdentifier = GetTopicMarkerIdentifier(url);						


						xref.AddChild("XRefName", xRefFormat);
						xref.AddChild("XRefSrcText", markerIdentifier + ":xref:marker");
						MifNode xRefSrcFile = xref.AddChild("XRefSrcFile", url.ToString());
						
						// Pending cross-references are recorded so their source files can be
						// processed later.
						this.mPendingXRefs.Add(xRefSrcFile);

						// Chapters that hold referenced topics are saved again because markers may
						// have been added to them. Each chapter is saved only once.
						MifDocument chapter;
						if (this.mTopic2ChapterMap.TryGetValue(url, out chapter) && !chaptersToSave.Contains(chapter))
							chaptersToSave.Add(chapter);

						ExecContext.ThrowOnAborted();
						IncProgress2(1);
					}
				}
			}

			foreach (MifDocument chapter in chaptersToSave)
				chapter.Save(chapter.SourceUrl);

			this.mGlossaryChapter.Save(mGlossaryChapter.SourceUrl);
		}
/// <summary>
        /// This method processes the default glossary content proxy.
        /// </summary>
        /// <param name="box">The glossary box that to process.</param>
        /// <returns>0 to ignore all of the child nodes in this glossary box, 1 to include them in the final output.
        /// </returns>
		protected override int ProcessGlossaryProxy(IBox box)
		{
			CloseParagraph();
			AssureChapter(box);

			// Format-For Term.
			this.CreateGlossaryParagraphStyle(box, mGlossaryTermClass);

			// Format-For Definition.
			this.CreateGlossaryParagraphStyle(box, mGlossaryDefinitionClass);

			// Format-For Heading.
			this.CreateGlossaryParagraphStyle(box, mGlossaryHeadingClass);

			// Generate head definition
			mGenerateGlossaryHeadings = box.GetStyle().LookupBool("mc-glossary-headings", true);

			AssureParagraph(box);
			ApplyConditions(this.mCurrentPara);

			// The glossary paragraph and chapter are remembered here and filled later by
			// ProcessFinalGlossary.
			this.mGlossaryChapter = this.mCurrentChapter;
			this.mGlossaryStylesheet = box.Layout.Stylesheet;
			this.mGlossaryParagraph = this.mCurrentPara;

			XmlNodeCreator creator = new XmlNodeCreator("div");
			creator.SetAttribute("class", mGlossaryHeadingClass);
			CssInheritedStyle uncached =
				new CssInheritedStyle(
				new CssComputedStyle(
				box.Layout.Stylesheet.GetUncachedStyle(creator.Node, creator.Node,
				CssSkipLocalStyle.True),
				true));

			string heading = uncached.Style.LookupString("mc-heading-format", "{A}");

			this.mGlossaryHeadingFormat = heading;

			// Return 1 to instruct calling method to include contents.
			return 1; 
		}

		#region Images

        /// <summary>
        /// This method computes the dimensions of a graphic.
        /// </summary>
        /// <param name="style">The style of the box representing the graphic.</param>
        /// <param name="url">The url of the graphic.</param>
        /// <param name="size">Size struct with the dimensions of the image.</param>
		protected void ComputeGraphicDimensions(BoxStyle style, IUrl url, ref Size size)
		{
			// First, look for user-specified width and height.
			if (style.UserWidth != null && style.UserHeight != null)
			{
				int width = (int)style.UserWidth.GetPixelValue();
				int height = (int)style.UserHeight.GetPixelValue();
				int leftMargin = (int)GetLeftMargin(style);
				size = FitToPage(leftMargin, 0, width, height);
				return;
			}

			// Second, look for width and height CSS properties.
			if (style.Style.Width != null && style.Style.Height != null)
			{
				int width = (int)style.Style.Width.GetPixelValue();
				int height = (int)style.Style.Height.GetPixelValue();
				int leftMargin = (int)GetLeftMargin(style);
				size = FitToPage(leftMargin, 0, width, height);
				return;
			}

			// Lastly, just default to the size as reported by GdiPlus
			// (see method implementation below.)
			GetComputedImageSize(style, url, ref size);
		}

		/// <summary>
		/// This method computes the size of an image by asking GdiPlus
		/// the dimensions of the image and fitting them to the page.
		/// </summary>
		/// <param name="style">The style of the box representing the image.</param>
		/// <param name="url">The url of the image.</param>
		/// <param name="size">Receives the computed size.</param>
		/// <remarks>
		/// This is a helper function designed to be called by ComputeGraphicDimensions.
		/// </remarks>
		protected void GetComputedImageSize(BoxStyle style, IUrl url, ref Size size)
		{
			// Missing files and vector formats handled outside GDI+ leave the size untouched. The
			// caller then sees an empty Size and falls back to its own value.
			if (url.DoesFileExist() == false
				|| url.HasExtensionIn(FileExtensions.NonNativeVector))
			{
				return;
			}

			Image picture = null;
			string sFilename = url.ToFileSystemPath();
			try
			{
				picture = Image.FromFile(sFilename);
			}
			catch (Exception ex)
			{
				LogEntry entry = new LogEntry();
				entry.ErrorID = 40021;
				entry.Subsystem = mSubsystemUIString;
				entry.Message = (LocalizedStrings.Get(52, "Failed to add image to FrameMaker document. Error: ")) + ex.Message;
				entry.File = sFilename;
				LogWarning(entry);
				return;
			}

			int defaultResolution = 96;
			int zoom = defaultResolution;

			int currentHeight = picture.Height;
			int currentWidth = picture.Width;

			// HorizontalResolution, VerticalResolution 
			if ((int)picture.HorizontalResolution > defaultResolution
							&& picture.RawFormat.Guid != ImageFormat.Emf.Guid &&
							picture.RawFormat.Guid != ImageFormat.Wmf.Guid)
			{
				// Scaling by resolution/96 maps the image to 96 dpi pixel units. Example: a 3000
				// px wide image at 300 dpi becomes 3000 / (300 / 96) = 960 px. Metafiles are left
				// as reported because their resolution does not describe pixel density.
				currentWidth = (int)(picture.Width / (picture.HorizontalResolution / zoom));
				currentHeight = (int)(picture.Height / (picture.VerticalResolution / zoom));
			}
			picture.Dispose();

			int leftMargin = (int)GetLeftMargin(style);
			size = FitToPage(leftMargin, 0, currentWidth, currentHeight);
		}

		/// <summary>
		/// This helper method calculates the size needed to fit a particular content
		/// within the bounds of the page, keeping its proportions.
		/// </summary>
		/// <param name="leftMargin">The left margin in pixels.</param>
		/// <param name="rightMargin">The right margin in pixels.</param>
		/// <param name="width">The width of the content in pixels.</param>
		/// <param name="height">The height of the content in pixels.</param>
		/// <returns>The size that fits the page.</returns>
		protected Size FitToPage(int leftMargin, int rightMargin, int width, int height)
		{
			Size newSize = new Size(width, height);

			int pageWidth = GetPageWidthInPixels();
			int pageHeight = GetPageHeightInPixels();

			// Only the width is reduced by the margins. Page height is used in full, because
			// callers always pass a vertical offset of zero and no top or bottom margin is
			// subtracted.
			pageWidth -= (leftMargin + rightMargin);

			// Content strictly smaller than the usable area in both directions is returned
			// unchanged. A width exactly equal to the usable width still goes through the scaling
			// path, which then leaves it the same size.
			if (width < pageWidth && height < pageHeight)
				return newSize;

			// Width is fitted first, keeping the aspect ratio. Example: usable width 600, content
			// 1200 x 800 gives 600 x (600 * 800 / 1200) = 600 x 400.
			if (width > pageWidth)
			{
				newSize.Width = pageWidth;
				newSize.Height = (pageWidth * height) / width;
			}

			// Height is checked against the already width-fitted size, so both limits hold at the
			// end. Example: 600 x 1000 on a page 900 high becomes 900 x (900 * 600 / 1000) = 540
			// wide after the width pass.
			if (newSize.Height > pageHeight)
			{
				int oldHeight = newSize.Height;
				newSize.Height = pageHeight;
				newSize.Width = (pageHeight * newSize.Width) / oldHeight;
			}


			return newSize;
		}

        /// <summary>
        /// This method processes and imports an image into the FrameMaker output. 
        /// </summary>
        /// <param name="box">The image to be processed.</param>
		protected void ProcessImage(IBox box)
		{
			AssureChapter(box);
			AssureParagraph(box);

			string file = XmlNodeWrapper.GetAttributeString(box.SourceElement, "src",
					null, true, null, true);		// Keep all the text, even if we can't parse it.

			if (string.IsNullOrEmpty(file))
				return;

			IUrl url = new Url(file, UrlParseOptions.Default,
				UriKind.RelativeOrAbsolute);

			// Only these extensions are imported. Any other file is skipped with a warning that
			// names the source document.
			if (!url.HasExtensionIn("jpeg;jpg;png;bmp;gif;tif;tiff;jpe;emf;wmf;eps;ps;svg;pdf"))
			{
				Url baseUri = new Url(box.SourceElement.OwnerDocument.BaseURI, 
					UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
				baseUri.Fragment = "";

				LogEntry entry = new LogEntry();
                entry.ErrorID = 40019;
				entry.Subsystem = mSubsystemUIString;
				entry.Message = string.Format(LocalizedStrings.Get(74, "Unsupported file format. This file will be skipped in the output: {0}"), url.GetFileNameAndExtension());
				entry.File = baseUri.ToFileSystemPath();
				LogWarning(entry);

				return;
			}

			// Remote images are fetched through the shared resource manager and saved into the
			// output Resources folder. A failed fetch skips the image with a warning.
			if (url.IsHttp)
			{
				Image stockImage = box.Layout.SharedResourcesManager.GetImage(url);
				if (stockImage == null)
				{
					Url baseUri = new Url(box.SourceElement.OwnerDocument.BaseURI, 
						UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
					baseUri.Fragment = "";

					LogEntry entry = new LogEntry();
                    entry.ErrorID = 40018;
					entry.Subsystem = mSubsystemUIString;
					entry.Message = String.Format(CatapultCompilerKit.SharedStrings.ExternalImageSkipped, url.ToFileSystemPath());
					entry.File = baseUri.ToFileSystemPath();
					LogWarning(entry);
					return;
				}

				// Create holder for file.
				IUrl localImg = OutputFolder.AddFolder("Resources").
					AddFile(url.GetFileNameAndExtension()).ToUrl();

				// Save stock image.
				stockImage.Save(localImg.ToFileSystemPath());
				url = localImg;
			}

			// Relative paths are resolved against the folder of the document that contains the
			// box.
			url = url.ToAbsolute(box.Layout.BoxDocument.SourceUrl.ToFolder());

			if (url.DoesFileExist() == false)
				return;

			string picWidth = null;
			string picHeight = null;
			Size originalSize = Size.Empty;
			try
			{
				// Load it.
				using (CustomImage image = new CustomImage(url, false))
				{
					// Get original size.
					originalSize = image.Size;
				}
			}
			catch (Exception)
			{
				LogEntry entry = new LogEntry();
                entry.ErrorID = 100018;
				entry.Subsystem = CatapultCompilerKit.SharedStrings.Compiler;
				entry.File = CurrentSourceFile.SourceUrl.ToFileSystemPath();
				entry.Message = string.Format(LocalizedStrings.Get(83, "Failed to load image {0}."),
					url.ToFileSystemPath());
				LogWarning(entry);
			}

			Size newSize = CalculateDimensions(originalSize, box);
			// If a calculated dimension is zero, the original size is used. If the image also
			// failed to load, originalSize is still Size.Empty at this point.
			if (newSize.Height == 0 || newSize.Width == 0)
			{
				LogEntry entry = new LogEntry();
				entry.ErrorID = 10124;
				entry.Subsystem = mSubsystemUIString;
				entry.Message = string.Format(LocalizedStrings.Get(48, "Image {0} has invalid dimensions. Original width and height will be used."), url.GetFileNameAndExtension());
				entry.File = box.Layout.BoxDocument.SourceUrl.ToFileSystemPath();
				LogWarning(entry);

				newSize = originalSize;
			}

			Size displaySize = new Size();
			IUrl outputUrl;
			
			// An image that needs no resizing, or a vector file, is copied as is. A raster image
			// that needs a new size gets a resized copy instead.
			if (originalSize.Equals(newSize) || url.HasExtensionIn(FileExtensions.NonNativeVector))
			{
				outputUrl = CopyLinkedFileToOutput(url);
				ComputeGraphicDimensions(box.CachedStyle, outputUrl, ref displaySize);
				// If measuring the copied file produced nothing, as for vector files, the
				// calculated size is used instead.
				if (displaySize.IsEmpty)
					displaySize = newSize;
			}
			else
			{
				// Create a resized copy of the image next to the output file.
				IUrl outputImageUrl = GetOutputUrl(url);
				IUrl resizeSource = url;
				// An existing output copy is preferred as the resize source over the original
				// file.
				if (outputImageUrl.DoesFileExist())
					resizeSource = outputImageUrl;

				// The resized file name carries the target size, for example "photo_640x480.png".
				// Each distinct size of one image gets its own file, and an existing file is
				// reused rather than regenerated.
				string resizedName = string.Format("{0}_{1}x{2}.{3}",
					outputImageUrl.NameWithoutExtension, newSize.Width, newSize.Height, outputImageUrl.Extension);
				Url resizedUrl = new Url(outputImageUrl.ToFolder(), resizedName);
				if (!resizedUrl.DoesFileExist())
					GraphicsHelper.CopyAndResizeImage(resizeSource, resizedUrl, newSize);

				// Register the resized file as the output of the source file.
				Url resizedSourceUrl = new Url(url);
				resizedSourceUrl.SetFileNameAndExtension(resizedName);
				CatapultCompilerKit.FilePath sourcePath = mFiles[resizedSourceUrl];
				CatapultCompilerKit.FilePath outputPath = mFiles[resizedUrl];
				sourcePath.OutputFile = outputPath;
				sourcePath.OutputLink = outputPath;

				outputUrl = resizedUrl;
				GetComputedImageSize(box.CachedStyle, outputUrl, ref displaySize);
			}

			picWidth = string.Format("{0} pt", ConvertPixelsToPoints(displaySize.Width));
			picHeight = string.Format("{0} pt", ConvertPixelsToPoints(displaySize.Height));

			// Add a new anchored frame to the current text flow.
			MifNode afCatalog = mCurrentChapter.AquireAFrameCatalog();
			// The frame ID is taken from the same counter as footnote IDs, so IDs stay unique
			// within the output. The AFrame reference added at the end of this method points to
			// this ID.
			int id = mNextId++;
			MifNode frame = afCatalog.AddChild("Frame");
			frame.AddChild("ID", id);
			frame.AquireUnique();

			// Any float other than "none" makes the frame run into the paragraph, aligned by the
			// capitalized float value, for example "left" becomes "Left". Without a float the
			// frame is anchored inline.
			string floatValue = box.CachedStyle.Style.LookupString("float");
			if (!string.IsNullOrEmpty(floatValue) && floatValue != "none")
			{
				frame.AddValueChild("FrameType", "RunIntoParagraph");
				frame.AddValueChild("AnchorAlign", StringHelpers.Capitalize(floatValue));
			}
			else
			{
				frame.AddValueChild("FrameType", "Inline");
			}

			frame.AddChild("Tag", string.Format("Graphic{0}", id));
			frame.AddValueChild("ShapeRect",
				string.Format("0\" 0\" {0} {1}", picWidth, picHeight));

			// Add reference to imported graphic.
			MifNode imageObj = frame.AddChild("ImportObject");
			string imageObjPath = MifDIPathBuilder.Format(
				new Url(outputUrl).ToRelative(OutputContentFolder).ToFileSystemPath());
			imageObj.AddChild("ImportObFileDI",
				MifCharCodeConverter.ToFrameMakerString(imageObjPath));
			imageObj.AddValueChild("ShapeRect",
				string.Format("0\" 0\" {0} {1}", picWidth, picHeight));

			// Insert an AFrameTag for the frame that was just inserted in the
			// "A Frames" catalog.
			AssureChapter(box);
			AssureParagraph(box);
			// The paragraph state is taken again from the top of the text-flow stack, so the
			// AFrame anchor lands in the last paragraph of the active flow.
			this.mCurrentTextFlow = mTextFlowStack.Peek();
			mCurrentPara = mCurrentTextFlow.AquireLastChildByTagName("Para");
			mCurrentParaLine = mCurrentPara.AquireLastChildByTagName("ParaLine");
			ApplyConditions(mCurrentPara);
			// The anchor must refer to the ID of the frame that was added to the catalog above.
			mCurrentParaLine.AddChild("AFrame", id);
		}

		#endregion

		#region Generate Final Output

		/// <summary>
		/// The final output index is not generated by this override.
		/// </summary>
		protected override void GenerateFinalOutputIndex()
   	{
		}

		protected void ProcessFinalIndex()
		{
			if (this.mIndexChapter == null)
				return;

			ProcessIndexLinks();
		}

		#endregion


   #endregion
	}
}
