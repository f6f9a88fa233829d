/*
 * Converts index proxies and keywords, index "see" and "see also" links, links, cross-references,
 * lists and tables into MIF nodes for the current chapter. The methods share the compiler's
 * current chapter, text flow, paragraph and paragraph-line fields. Captions and table cells push
 * their own text flow onto mTextFlowStack and null mCurrentPara and mCurrentParaLine so that
 * AssureParagraph starts a fresh paragraph inside that flow, then pop it again. ProcessIndexProxy
 * records the index chapter and builds the index paragraph formats and group titles;
 * ProcessIndexLinks gathers all valid link references into one index marker. Table formats are
 * reused when an equal one, compared without its tag, already sits in the chapter's catalog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;

using TELTATRO;
using TELTATRO.CatapultCompilerKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.MifKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;
using TELTATRO.XmlTextApi;
using ValueType = TELTATRO.MifKit.ValueType;


namespace TELTATRO.CatapultCompilerFrameKit
{
	public partial class FrameTargetCompiler : PrinterBasedTargetCompiler
	{
		/// <summary>
		/// Builds a single Index marker that carries every valid "see" and "see also" reference
		/// from the project's index link file. It returns without changes when no topic has an
		/// index proxy, when no such topic was placed in a chapter, when the link file has no
		/// nodes, or when the processed topic copy has no proxy box whose mc-proxy style is
		/// "index".
		/// </summary>
		protected void ProcessIndexLinks()
		{
			if ( TopicsWithIndexProxies.Count == 0 ) return;

			IUrl urlIndex = null;
			// Takes the first topic with an index proxy that is mapped to a chapter. If several
			// qualify, the enumeration order of Values decides which one is used.
			foreach (IUrl urlTop in TopicsWithIndexProxies.Values)
			{
				if (mTopic2ChapterMap.ContainsKey(urlTop.ToPathOnly()))
				{
					urlIndex = urlTop;
					break;
				}
			}
			if ( urlIndex == null ) return;

			CatapultIndexLinkFile cilf = CatapultIndexLinkFile.CompileLanguageFiles(this.Project, this.Target.GetTargetLanguage(true));
			if ( cilf.Nodes.Count == 0 ) return;

			// The processed copy of the topic is loaded and laid out again only to find the index
			// proxy box and read its style.
			IUrl urlTopicCopy = this.ProcessedTopicCopies[urlIndex.ToPathOnly()];
			XmlDocument doc = new XmlDocument();
			doc.Load(urlTopicCopy.ToFileSystemPath());
			IBox boxIndex = null;
			using (BoxDocumentCompiler bdc = this.CreateBoxDocumentCompiler(doc))
			{
				foreach (IBox box in bdc.BoxLayout.ProxyBoxes)
				{
					if (box.GetStyle().LookupString("mc-proxy", null) == "index")
					{
						boxIndex = box;
						break;
					}
				}
			}
			if (boxIndex == null) return;

			// When no separator is inherited, ", " is used, converted to XML text. Its length is
			// used later to trim the trailing separator.
			string referenceSeparator = boxIndex.CachedStyle.Style.LookupFullyInheritedString("mc-reference-separator");
			if (referenceSeparator == null) referenceSeparator = XmlNodeCreator.ToXmlText(", ");

			// The marker is prepended to the last ParaLine of the first Para in the current text
			// flow. MType 2 together with MTypeName "Index" makes it an index marker; MText is
			// added only at the end, and only if some reference survives.
			MifNode paraLine = mCurrentTextFlow.AquireFirstChildByTagName("Para").AquireLastChildByTagName("ParaLine");
			var markerNode = paraLine.Document.CreateNode("Marker");
			paraLine.PrependChild(markerNode);
			markerNode.AddChild("MType", 2);
			markerNode.AddChild("MTypeName", "Index");
			markerNode.AquireUnique();

			// The "See also" prefix comes from the language skin for the target language, with
			// "See also" as the fallback.
			string prefix = this.GetLanguageSkinProperty(this.Target.GetTargetLanguage(true), "IndexEntry/SeeAlsoReference", "See also");
			StringList seeAlsoStrings = new StringList(';', false);
			foreach (string seeAlsoTerm in cilf.SeeAlsoTermMap.Keys)
			{
				CustomXmlNodeList indexLinks = cilf.SeeAlsoTermMap[seeAlsoTerm];
				int nGoodLinks = 0;
				string seeAlsoString = prefix + " ";
				string strTerm = null;
				// A link whose LinkedTerm is not found in KeywordsFile is logged and skipped. The
				// Term attribute of the first good link names the whole group.
				foreach (XmlNode indexLink in indexLinks)
				{
					string xrefTerm = indexLink.GetAttributeString("LinkedTerm", "");
					StringList xrefLevels = new XmlIndexKeywordWrapper(indexLink).GetLevels(xrefTerm);
					IndexEntry entry = base.KeywordsFile.FindEntry(xrefLevels);
					if (entry == null)
					{
						LogEntry le = new LogEntry();
						le.ErrorID = 100012;
						le.Subsystem = mSubsystemUIString;
						le.Message = String.Format(LocalizedStrings.Get(53, "Linked index term \"{0}\" is not in the index. The link \"{1}\" will be skipped."), xrefTerm, seeAlsoTerm);
						LogWarning(le);
						continue;
					}
					nGoodLinks++;
					// Example: prefix "See also", separator ", ", and good links "Apple" and
					// "Pear" give "See also Apple, Pear, ". The trim below then leaves "See also
					// Apple, Pear".
					seeAlsoString += xrefTerm + referenceSeparator;
					if (strTerm == null) strTerm = indexLink.GetAttributeString("Term", null);
				}
				if ( nGoodLinks > 0 )
				{
					// Trims the trailing separator, whatever its length.
					seeAlsoString = seeAlsoString.Substring(0, seeAlsoString.Length - referenceSeparator.Length);
					// For term "Fruit", this yields "Fruit:See also Apple, Pear[Fruit:zzz]". If no
					// good link has a Term attribute, strTerm stays null and String.Format renders
					// it as empty text.
					string str = String.Format("{0}:{1}[{0}:zzz]", strTerm, seeAlsoString);
					// When the file major version is below 8, the text is converted through
					// MifCharCodeConverter; otherwise it is stored unchanged.
					if (mFrameVersionInfo.FileMajorPart < 8)
						seeAlsoStrings.Add(MifCharCodeConverter.ToFrameMakerString(str));
					else
						seeAlsoStrings.Add(str);
				}
			}

			prefix = this.GetLanguageSkinProperty(this.Target.GetTargetLanguage(true), "IndexEntry/SeeReference", "See");
			StringList seeStrings = new StringList(';', false);
			// "See" links have an extra check: a link is skipped when the see term itself already
			// exists as an index entry. That check runs before the check that the linked term
			// exists.
			foreach (string seeTerm in cilf.SeeTermMap.Keys)
			{
				CustomXmlNodeList indexLinks = cilf.SeeTermMap[seeTerm];
				int nGoodLinks = 0;
				string seeString = prefix + " ";
				string strTerm = null;
				foreach (XmlNode indexLink in indexLinks)
				{
					string xrefTerm = indexLink.GetAttributeString("LinkedTerm", "");
					XmlIndexKeywordWrapper xikw = new XmlIndexKeywordWrapper(indexLink);
					StringList seeLevels = xikw.GetLevels(seeTerm);
					StringList xrefLevels = xikw.GetLevels(xrefTerm);

					IndexEntry entry = base.KeywordsFile.FindEntry(seeLevels);
					if (entry != null)
					{
						LogEntry le = new LogEntry();
						le.ErrorID = 100013;
						le.Subsystem = mSubsystemUIString;
						le.Message = String.Format(LocalizedStrings.Get(54, "Index link \"{0}\" already exists in the index. It will be skipped."), seeTerm);
						LogWarning(le);
						continue;
					}
					entry = base.KeywordsFile.FindEntry(xrefLevels);
					if (entry == null)
					{
						LogEntry le = new LogEntry();
						le.ErrorID = 100012;
						le.Subsystem = mSubsystemUIString;
						le.Message = String.Format(LocalizedStrings.Get(53, "Linked index term \"{0}\" is not in the index. The link \"{1}\" will be skipped."), xrefTerm, seeTerm);
						LogWarning(le);
						continue;
					}
					nGoodLinks++;
					seeString += xrefTerm + referenceSeparator;
					if (strTerm == null) strTerm = indexLink.GetAttributeString("Term", null);
				}
				if (nGoodLinks > 0)
				{
					seeString = seeString.Substring(0, seeString.Length - referenceSeparator.Length);
					string str = String.Format("{0}:{1}[{0}:zzz]", strTerm, seeString);
					if (mFrameVersionInfo.FileMajorPart < 8)
						seeStrings.Add(MifCharCodeConverter.ToFrameMakerString(str));
					else
						seeStrings.Add(str);
				}
			}

			// With no surviving references, the marker added above stays in the paragraph line
			// without any MText.
			if (seeStrings.Count == 0 && seeAlsoStrings.Count == 0) return;

			// The text is "<$nopage>", then the "see" list, then ";" only when both lists are
			// present, then the "see also" list.
			StringBuilder sb = new StringBuilder();
			sb.Append("<$nopage>");
			if ( seeStrings.Count > 0 )
			{
				sb.Append(seeStrings.ToString());
				if (seeAlsoStrings.Count > 0) sb.Append(";");
			}
			if ( seeAlsoStrings.Count > 0 )
			{
				sb.Append(seeAlsoStrings.ToString());
			}
			markerNode.AddChild("MText", sb.ToString());
		}

		/// <summary>
		/// First registers the levels of each term in KeywordsFile, then writes the index markers.
		/// The chapter and paragraph are ensured even when the term attribute is empty and the
		/// method returns early.
		/// </summary>
		protected void ProcessIndexKeyword(IBox box)
		{
			AssureChapter(box);
			AssureParagraph(box);
			XmlNode srcNode = box.SourceElement;
			string strTerms = srcNode.GetAttributeString("term", null);
			if (String.IsNullOrEmpty(strTerms)) return;

			XmlIndexKeywordWrapper xikw = new XmlIndexKeywordWrapper(srcNode);
			foreach (string strTerm in xikw.Terms)
			{
				StringList levels = xikw.GetLevels(strTerm);
				base.KeywordsFile.AquireEntry(levels);
			}

			// One marker is created per 'K'-separated piece, and each marker receives that piece.
			foreach (string levels in new StringList(strTerms, 'K', false))
			{
				// Because each marker is prepended, the markers end up in the ParaLine in reverse
				// order of the pieces. For example, pieces X, Y, Z are written as Z, Y, X.
				MifNode markerNode = this.mCurrentParaLine.Document.CreateNode("Marker");
				this.mCurrentParaLine.PrependChild(markerNode);
				markerNode.AddChild("MType", 2);
				markerNode.AddChild("MTypeName", "Index");
				markerNode.AquireUnique();

				// Versions below 8 receive character-converted text; later versions store the
				// piece as a UnicodeString value.
				if (mFrameVersionInfo.FileMajorPart < 8)
					markerNode.AddChild("MText", MifCharCodeConverter.ToFrameMakerString(levels));
				else
					markerNode.AddChild("MText", levels, ValueType.UnicodeString);
			}
		}

		/// <summary>
		/// Turns the proxy into the start of an index chapter. It marks the book component as a
		/// derived IDX document, builds the index formats, and opens a GroupTitlesIX paragraph
		/// containing "A".
		/// </summary>
		protected override int ProcessIndexProxy(IBox box)
		{
			// The open paragraph is saved before CloseParagraph, so mIndexParagraph refers to the
			// paragraph that was open when the proxy was reached.
			if ( mCurrentPara != null ) mIndexParagraph = mCurrentPara;
			CloseParagraph();
			AssureChapter(box);

			// The warning is skipped when the chapter break was forced. The flag is then reset so
			// it affects only this proxy.
			if ( mForcedChapterBreak == false && (this.HaveValidChapterBreaks(this.DisableMasterPages == false) == false) )
			{
				LogEntry le = new LogEntry();
				le.ErrorID = 100011;
				le.Subsystem = LocalizedStrings.Get(56, "FrameMaker Output: Index Generation");
				le.Message = Branding.GetBrandedString(LocalizedStrings.Get(57, "The Index will not be generated in FrameMaker correctly. You must add at least one chapter break after the first linked TOC entry in Flare's TOC. This provides FrameMaker with at least one non-generated document in the resulting book."));
				LogWarning(le);
			}
			mForcedChapterBreak = false;

			// The book component is found by the current chapter's source URL. If none is found,
			// the derive settings are not written.
			MifNode cbBook = mBook.LookupBookComponentForURL(mCurrentChapter.SourceUrl);
			if ( cbBook != null )
			{
				cbBook.AddValueChild("DeriveType", "IDX");
				cbBook.AddValueChild("DeriveTag", "Index");
				cbBook.AddChild("DeriveLinks", true);
				cbBook.AddChild("DefaultDerive", true);
			}

			SetupIndexStyles(box);
			mIndexChapter = mCurrentChapter;

			AssureParagraph(box);
			ApplyConditions(mCurrentPara);
			mCurrentPara.GetChildByTagName("PgfTag").Value = "GroupTitlesIX";
			mCurrentParaLine.AppendString("A");
			return 1;
		}

		/// <summary>
		/// mc-column-count defaults to 2. For levels 1 to 9, a synthetic &lt;p class="IndexN"&gt;
		/// element is styled by the stylesheet to create the Level1IX to Level9IX paragraph
		/// formats. The level-1 style also creates the indexpgnum font and the SeparatorsIX and
		/// IndexIX formats.
		/// </summary>
		protected void SetupIndexStyles(IBox box)
		{
			mIndexColumnCount = box.CachedStyle.Style.LookupInt("mc-column-count", 2);

			for ( int i = 1; i <= 9; i++ )
			{
				XmlNodeCreator levelCreator = new XmlNodeCreator("p");
				levelCreator.SetAttribute("class", String.Format("Index{0}", i));
				CssInheritedStyle levelStyle = new CssInheritedStyle(new CssComputedStyle(box.Layout.Stylesheet.GetUncachedStyle(levelCreator.Node, levelCreator.Node, CssSkipLocalStyle.None), true));

				AddPgfFormat(levelStyle, String.Format("Level{0}IX", i), true);
				if (i == 1)
				{
					AddFont(levelStyle, "indexpgnum");
					AddPgfFormat(levelStyle, "SeparatorsIX", true);
					AddPgfFormat(levelStyle, "IndexIX", true);
				}
			}

			string format = null;
			XmlNodeCreator headingCreator = new XmlNodeCreator("p");
			headingCreator.SetAttribute("class", "IndexHeading");
			CssInheritedStyle headingStyle = new CssInheritedStyle(new CssComputedStyle(box.Layout.Stylesheet.GetUncachedStyle(headingCreator.Node, headingCreator.Node, CssSkipLocalStyle.None), true));
			AddPgfFormat(headingStyle, "GroupTitlesIX", true);
			// Braces are stripped from the heading format, so "{A}." becomes "A.".
			// BuildGroupTitles then splits that text around its first "A".
			format = headingStyle.Style.LookupString("mc-heading-format");
			format = format.Replace("{", string.Empty);
			format = format.Replace("}", string.Empty);

			// Group titles are appended only when mc-index-headings is true. They go into the
			// ParaLine of the GroupTitlesIX paragraph in the IX text flow.
			if (box.CachedStyle.Style.LookupBool("mc-index-headings") == true)
			{
				MifNode flow = mCurrentChapter.LookupTextFlow("IX");
				MifNode para = mCurrentChapter.LookupPgfTagInTextFlow(flow, "GroupTitlesIX").AquireChildByTagName("ParaLine", true);
				string markup = BuildGroupTitles(format);
				para.AppendString(markup);
			}
		}

		/// <summary>
		/// Wraps each group name in the text found before and after the first "A" of the format. A
		/// null format, or one with no "A", gives bare names, and spaces are removed from both
		/// parts.
		/// </summary>
		protected string BuildGroupTitles(string format)
		{
			string prefix = "";
			string append = "";

			if (format != null)
			{
				int p = format.IndexOf('A');
				if (p >= 0)
				{
					prefix = format.Substring(0, p);
					append = format.Substring(p + 1);
				}
			}

			if (prefix.IndexOf(' ') >= 0)
			{
				prefix = StringHelpers.RemoveWhiteSpace(prefix);
			}
			if (append.IndexOf(' ') >= 0)
			{
				append = StringHelpers.RemoveWhiteSpace(append);
			}

			// Example: format "A." gives "Symbols.[\ ];Numerics.[0];A.;B.;…;Z." with ";" between
			// groups and nothing after Z.
			StringBuilder sb = new StringBuilder();
			sb.Append(prefix);
			sb.Append("Symbols");
			sb.Append(append);
			sb.Append("[\\ ];");
			sb.Append(prefix);
			sb.Append("Numerics");
			sb.Append(append);
			sb.Append("[0];");

			for (int i = 'A'; i <= 'Z'; i++)
			{
				sb.Append(prefix);
				sb.Append((char)i);
				sb.Append(append);

				if (i != 'Z')
				{
					sb.Append(';');
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Linear search by SourceUrl.Equals that returns the first matching chapter, or null when
		/// none matches.
		/// </summary>
		protected MifDocument FindChapter(IUrl url)
		{
			foreach (MifDocument chapter in this.mChapters)
			{
				if (chapter.SourceUrl.Equals(url) == true) return chapter;
			}
			return null;
		}

		protected string GetTopicMarkerIdentifier(IUrl url)
		{
			// The hash is cast to uint so that negative hashes print without a minus sign; for
			// example, -1 becomes "4294967295".
			return ((uint)url.GetHashCode()).ToString();
		}

		/// <summary>
		/// Rewrites the MText to "gotolink ", then "chapterfile:" when the target topic has a
		/// chapter, then the marker identifier. For example, a target in chapter "a.htm" gives
		/// "gotolink a.htm:" followed by the number.
		/// </summary>
		protected void ResolveLink(MifNode mtext)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("gotolink ");

			String hashtag = null;
			Url xref = new Url(mtext.Value, UrlParseOptions.None);
			Debug.Assert(xref.IsExternalFile == false);
			// The fragment is removed before the chapter lookup, which uses the topic URL alone.
			// It is restored before hashing, so the marker identifier still includes the fragment.
			if (xref.Fragment != null)
			{
				hashtag = xref.Fragment;
				xref.Fragment = null;
			}

			MifDocument chapter = null;
			if ( mTopic2ChapterMap.TryGetValue(xref, out chapter) == false )
			{
				// This repeats the Debug.Assert condition because the assert runs only in debug
				// builds. mUnresolvedUrls makes each unresolved URL warn only once.
				if (xref.IsExternalFile == false && mUnresolvedUrls.IndexOf(xref) < 0)
				{
					mUnresolvedUrls.AddUnique(xref);
					LogEntry le = new LogEntry();
					le.ErrorID = 40017;
					le.Subsystem = mSubsystemUIString;
					le.Message = String.Format(LocalizedStrings.Get(58, "Unresolved link to: {0}. File may not be included in the TOC or the destination may not exist."), xref.ToString());
					le.File = xref.ToFileSystemPath();
					LogWarning(le);
				}
			}
			else
			{
				sb.Append(chapter.SourceUrl.GetFileNameAndExtension());
				sb.Append(":");
			}

			if (hashtag != null)
			{
				xref.Fragment = hashtag;
			}
			sb.Append(GetTopicMarkerIdentifier(xref));
			mtext.Value = MifCharCodeConverter.ToFrameMakerString(sb.ToString());
		}

		protected void ResolveXRef(MifNode xref)
		{
			// External targets are warned about once and their value is set to null. Unresolved
			// targets are warned about once and keep their value. Resolved targets become "<c>"
			// plus the chapter file name.
			Url refUrl = new Url(xref.Value, UrlParseOptions.None);
			if (refUrl.IsExternalFile == true)
			{
				if (mUnresolvedUrls.IndexOf(refUrl) < 0)
				{
					mUnresolvedUrls.AddUnique(refUrl);
					LogEntry le = new LogEntry();
					le.ErrorID = 100010;
					le.Subsystem = mSubsystemUIString;
					le.Message = String.Format(LocalizedStrings.Get(77, "Cross-reference to an external file: {0}. This is not supported in FrameMaker output and will be removed."), refUrl.ToString());
					le.File = refUrl.ToFileSystemPath();
					LogWarning(le);
				}
				xref.Value = null;
				return;
			}

			MifDocument chapter = null;
			if (mTopic2ChapterMap.TryGetValue(refUrl, out chapter) == false)
			{
				if (mUnresolvedUrls.IndexOf(refUrl) < 0)
				{
					mUnresolvedUrls.AddUnique(refUrl);
					LogEntry le = new LogEntry();
					le.ErrorID = 40035;
					le.Subsystem = mSubsystemUIString;
					le.Message = String.Format(LocalizedStrings.Get(78, "Unresolved cross-reference to: {0}. File may not be included in the TOC or the destination may not exist."), refUrl.ToString());
					le.File = refUrl.ToFileSystemPath();
					LogWarning(le);
				}
				return;
			}

			string xrefmarker = ("<c>" + chapter.SourceUrl.GetFileNameAndExtension());
			xref.Value = MifCharCodeConverter.ToFrameMakerString(xrefmarker);
			// When the target chapter is the document that contains this cross-reference, the
			// value is replaced with an empty string.
			if (chapter == xref.Document)
			{
				xref.Value = "";
			}
		}

		/// <summary>
		/// With a top margin, the Para that was last before the children are processed is
		/// remembered. Its next sibling is then the first paragraph the list produced, and that
		/// paragraph receives the spacing before.
		/// </summary>
		protected void ProcessList(IBox box, MifNode cond)
		{
			AssureChapter(box);

			MifNode firstParaNode = null;
			if (box.CachedStyle.Margin.Top > 0)
			{
				firstParaNode = mCurrentTextFlow.AquireLastChildByTagName("Para");
			}
			ProcessTopicLayoutChildNodes(box);
			if ( firstParaNode != null && box.CachedStyle.Margin.Top > 0 )
			{
				MifNode para = firstParaNode.GetNextSibling();
				if ( para != null ) AddParagraphSpacerBefore(para, box.CachedStyle);
			}
			if ( box.CachedStyle.Margin.Bottom > 0 )
			{
				// The bottom margin is applied to mLastParagraph, which is the last paragraph
				// written while processing the list's children.
				AddParagraphSpacerAfter(mLastParagraph, box.CachedStyle);
			}
			if ( cond != null ) PopConditionStack(cond, false);
		}

		protected void ProcessListItem(IBox box, MifNode cond)
		{
			// Each item starts a fresh paragraph. For a conditional item, PgfEndCond and
			// PgfCondFullPgf are set on its ParaLine.
			CloseParagraph();
			this.AssureParagraph(box);

			if (cond != null)
			{
				mCurrentParaLine.AddChild("PgfEndCond", true);
				mCurrentParaLine.AddChild("PgfCondFullPgf", true);
			}

			// mDummyPgf is created once from mBook and then cleared for each item, so numbering
			// settings do not carry over from one item to the next.
			if (mDummyPgf == null)
				mDummyPgf = mBook.CreateNode();
			else
				mDummyPgf.ChildNodes.Clear();

			CssInheritedStyle style = this.AcquireInheritedStyle(box, CssSkipLocalStyle.None);
			this.SetAutoNumbering(mDummyPgf, style, false);

			// use the value attribute if specified in the list item
			if (box.SourceElement.ParentNode != null && box.SourceElement.ParentNode.Name == "ol")
			{
				// -1 is the absent marker, so an explicit value="-1" is treated the same as having
				// no value attribute.
				int id = box.SourceElement.GetAttributeInt("value", -1);
				if (id != -1)
				{
					AddLocalNumFormat(mDummyPgf, id);
				}
			}

			ProcessTopicLayoutChildNodes(box);
			if (cond != null) PopConditionStack(cond, false);
		}

		/// <summary>
		/// Reuses the tag of an equal format already in the catalog. Otherwise it names the format
		/// after the element's class attribute, or its local name, adding _1, _2 and so on until
		/// the name is free. For example, if "grid" and "grid_1" exist, the new name is "grid_2".
		/// </summary>
		protected string AcquireTableFormatName(TableBox tableBox)
		{
			MifNode tblFormat = CreateTableFormat(tableBox);

			// create the format (if it doesn't already exist)
			string tableStyleName = FindEqualTableFormat(tblFormat);
			if (tableStyleName == null)
			{
				CssComputedStyle csc = tableBox.CachedStyle.Style;
				string baseName = csc.Element.GetAttributeString("class", csc.Element.LocalName);
				int i = 1;
				tableStyleName = baseName;
				while (mCurrentChapter.LookupTblFormat(tableStyleName) != null)
				{
					tableStyleName = baseName + "_" + (i++).ToString();
				}

				// The candidate's provisional TblTag is overwritten with the unique name before
				// the format is added, so later equality checks return this name.
				MifNode tblFormatTag = tblFormat.AquireChildByTagName("TblTag", true);
				tblFormatTag.Value = tableStyleName;
				tblFormatTag.ValueType = ValueType.String;

				mCurrentChapter.AddTblFormat(tableStyleName, tblFormat);
			}
			return tableStyleName;
		}

		protected MifNode AddTable(TableBox tableBox, int id)
		{
			// get the format (creating a new format for the table as it's specified in the style sheet)
			string tableStyleName = AcquireTableFormatName(tableBox);

			// The Tbl node is appended to the chapter's existing Tbls catalog and is given the
			// caller's id and the resolved format tag.
			MifNode tblCatalog = mCurrentChapter.RootNode.GetChildByTagName("Tbls");
			MifNode tbl = mCurrentChapter.CreateNode("Tbl");
			tblCatalog.AddChild(tbl);
			tbl.AddChild("TblID", id);
			tbl.AddChild("TblTag", tableStyleName);

			tbl.AquireUnique();
			return tbl;
		}

		/// <summary>
		/// Builds a candidate format that is not yet in the catalog. It has a provisional TblTag
		/// first, followed by the formatting taken from the table box.
		/// </summary>
		protected MifNode CreateTableFormat(TableBox tableBox)
		{
			CssComputedStyle csc = tableBox.CachedStyle.Style;

			// create a test table format
			MifNode tblFormat = mCurrentChapter.CreateNode("TblFormat");
			string tagName = csc.Element.GetAttributeString("class", csc.Element.Name);
			tblFormat.AddChild("TblTag", tagName);
			SetTableFormatting(tblFormat, tableBox);
			return tblFormat;
		}

		protected string FindEqualTableFormat(MifNode tblFormat)
		{
			// Only candidates with the same child count are compared. The first match in catalog
			// order wins, and null means no equal format exists.
			MifNode tblFormats = mCurrentChapter.AquireTblFormatCatalog();
			foreach (MifNode candidateTblFormat in tblFormats.ChildNodes)
			{
				// check the child node count
				if (tblFormat.ChildNodes.Count == candidateTblFormat.ChildNodes.Count)
				{
					// temporarily remove the TblTag nodes
					MifNode tblFormatTag = tblFormat.GetChildByTagName("TblTag");
					MifNode candidateTag = candidateTblFormat.GetChildByTagName("TblTag");
					// Both tags are removed so that format names do not affect equality.
					// PrependChild puts them back as the first child before any return.
					tblFormat.RemoveChild(tblFormatTag);
					candidateTblFormat.RemoveChild(candidateTag);

					// evaluate equivalency
					bool result = tblFormat.EqualSource(candidateTblFormat);

					// re-add the TblTag nodes
					tblFormat.PrependChild(tblFormatTag);
					candidateTblFormat.PrependChild(candidateTag);

					if (result == true)
					{
						return candidateTag.Value;
					}
				}
			}
			return null;
		}

		// generate a unique id
		protected int GetNextTableId()
		{
			// Counts up from 25000 until the current chapter has no table with that id; for
			// example, if 25000 and 25001 are taken, the result is 25002.
			int nextTableId = 25000;
			String id = nextTableId.ToString();
			while (mCurrentChapter.LookupTable(id) != null)
			{
				nextTableId++;
				id = nextTableId.ToString();
			}
			return nextTableId;
		}

		protected void ProcessTable(TableOuterBox tableOuterBox)
		{
			AssureChapter(tableOuterBox);

			// A table reached while the top flow is a CellContent is nested. The warning names the
			// topic file, using a URL with its fragment cleared.
			if (mTextFlowStack.Peek().Name == "CellContent")
			{
				Url url = new Url(tableOuterBox.SourceElement.OwnerDocument.BaseURI, UrlParseOptions.None);
				url.Fragment = "";
				LogEntry le = new LogEntry();
				le.ErrorID = 100009;
				le.Subsystem = mSubsystemUIString;
				le.Message = LocalizedStrings.Get(24, "FrameMaker does not support nested tables. The nested table will not appear in the output.");
				le.File = url.ToFileSystemPath();
				LogWarning(le);
			}

			TableBox innerTableBox = tableOuterBox.InnerTable;
			if (innerTableBox == null) return;

			// mNextId is a shared counter; the post-increment reserves this id for the Tbl and its
			// ATbl anchor.
			int id = mNextId++;
			MifNode tbl = this.AddTable(innerTableBox, id);

			// if the table is not the first thing in the text flow, insert an anchor here in the main text flow
			if (mCurrentPara == null)
			{
				// With no open paragraph, the last Para of the flow is reused for the anchor. If
				// the flow has none, a new Para is made with zero spacing and a 2pt font so the
				// anchor takes little space.
				mCurrentPara = mCurrentTextFlow.GetChildByTagNameBackwards("Para");
				if (mCurrentPara == null)
				{
					AssureParagraph(tableOuterBox);
					MifNode pgf = mCurrentPara.AquireChildByTagName("Pgf", true);
					pgf.SetChildStringValue("PgfSpBefore", "0pt");
					pgf.SetChildStringValue("PgfSpAfter", "0pt");
					pgf.AquireChildByTagName("PgfFont", true).SetChildStringValue("FSize", "2pt");
				}
				mCurrentParaLine = mCurrentPara.GetChildByTagNameBackwards("ParaLine");
			}
			mCurrentParaLine.AddChild("ATbl", id);
			CloseParagraph();

			// set the number of columns
			tbl.AddChild("TblNumColumns", innerTableBox.Columns.Length);

			// add all the columns
			foreach (TableColumn tc in innerTableBox.Columns)
			{
				// Each width is converted to points and 4 is added; for example, a width that
				// converts to 75 is written as "79 pt".
				tbl.AddValueChild("TblColumnWidth", $"{ConvertPixelsToPoints(tc.Width) + 4} pt");
			}

			// process the table caption if we have one
			if (tableOuterBox.CaptionBox != null)
			{
				MifNode tblFormatCell = tbl.AquireChildByTagName("TblFormat", true);
				// An Inherit caption side is treated like Top; every other side places the title
				// in the footer.
				if (tableOuterBox.CachedStyle.Style.CaptionSide == CssCaptionSide.Top || tableOuterBox.CachedStyle.Style.CaptionSide == CssCaptionSide.Inherit)
				{
					tblFormatCell.AddValueChild("TblTitlePlacement", "InHeader");
				}
				else
				{
					tblFormatCell.AddValueChild("TblTitlePlacement", "InFooter");
				}

				MifNode title = tbl.AddChild("TblTitle");
				MifNode titleContent = title.AddChild("TblTitleContent");

				// The caption is laid out inside TblTitleContent as its own flow. mCurrentTextFlow
				// is reset from the stack only at the end of the method.
				mTextFlowStack.Push(titleContent);
				mCurrentTextFlow = titleContent;
				mCurrentPara = null;
				mCurrentParaLine = null;

				AssureParagraph(tableOuterBox.CaptionBox);
				ProcessTopicLayoutChildNodes(tableOuterBox.CaptionBox);
				CloseParagraph();

				mTextFlowStack.Pop();
			}
			
			// process the rows (head first);
			int numHeadRows = innerTableBox.HeadRowCount;
			if (numHeadRows > 0)
			{
				MifNode tblMif = tbl.AddChild("TblH");

				for (int i = 0; i < numHeadRows; i++)
				{
					TableRowBox rb = innerTableBox.Rows[i];
					ProcessTableRow(rb, tblMif);
				}
			}

			// process all the rows from the body
			int numBodyRows = innerTableBox.Rows.Count - innerTableBox.HeadRowCount - innerTableBox.FootRowCount;
			MifNode tblBody = tbl.AddChild("TblBody");  // add a table body
			for (int i = numHeadRows; i < numHeadRows + numBodyRows; i++)
			{
				TableRowBox rb = innerTableBox.Rows[i];
				ProcessTableRow(rb, tblBody);
			}

			// process the foot rows (if any)
			if (innerTableBox.FootRowCount > 0)
			{
				int numFirstFootRowIndex = numHeadRows + numBodyRows;
				MifNode tblMif = tbl.AddChild("TblF");

				for (int i = numFirstFootRowIndex; i < numFirstFootRowIndex + innerTableBox.FootRowCount; i++)
				{
					TableRowBox rb = innerTableBox.Rows[i];
					ProcessTableRow(rb, tblMif);
				}
			}

			// Restores the current flow to the stack top after the caption's push and pop.
			mCurrentTextFlow = mTextFlowStack.Peek();
		}

		protected MifNode ProcessTableRow(TableRowBox rowBox, MifNode parent)
		{
			// A row without cells yields no Row node and returns null.
			if (rowBox.Cells.Count == 0) return null;

			MifNode row = parent.AddChild("Row");
			MifNode cond = ProcessBoxConditions(rowBox);
			if ( cond != null )
			{
				// In FM, conditions handling in a table row looks like this:
				// <Row <RowConditions Testing> RowPlacement Anywhere <Cell...> ...> 
				ApplyTableRowConditions(row);
			}

			CssComputedStyle csc = rowBox.CachedStyle.Style;
			if (csc.Height != null)
			{
				// The height is rounded to whole pixels away from zero before conversion to
				// points; for example, 20.5 px becomes 21 px.
				float numPts = (float)Math.Round(csc.Height.GetPixelValue(), MidpointRounding.AwayFromZero);
				numPts = (float)ConvertPixelsToPoints(numPts);
				row.AddValueChild("RowMinHeight", string.Format("{0} pt", numPts));
			}

			row.AddValueChild("RowPlacement", "Anywhere");

			// Every column index gets a Cell node. Positions where FindCellAt returns null, such
			// as those covered by a span, get an empty Cell with an empty CellContent.
			int seqColSpan = 0;

			for (int col = 0; col < rowBox.Table.Columns.Length; col++)
			{
				TableCellBlockBox cellBox = rowBox.Table.FindCellAt(rowBox.RowIndex, col);
				if (cellBox != null)
				{
					MifNode columnCondition = null;
					// Column conditions wrap only the processing of the cell's content. They are
					// popped before padding and colour are set.
					if (cellBox.TableColumn.LocalConditions != null && cellBox.TableColumn.LocalConditions.Count > 0)
					{
						columnCondition = CreateConditionNodeForStringList(cellBox.TableColumn.LocalConditions);
						if (columnCondition != null)
						{
							PushConditionStack(columnCondition);
						}
					}

					MifNode mifCell = row.AddChild("Cell");
					SetCellFormatting(mifCell, cellBox.CachedStyle);

					if (cellBox.ColSpan > 1)
					{
						seqColSpan = cellBox.ColSpan - 1;
						mifCell.AddChild("CellColumns", cellBox.ColSpan);
					}

					if (cellBox.RowSpan > 1)
					{
						mifCell.AddChild("CellRows", cellBox.RowSpan);
					}

					// Each cell gets its own flow. CloseParagraph runs before the pop so that the
					// cell's last paragraph is closed inside it.
					MifNode cellContent = mifCell.AddChild("CellContent");
					mTextFlowStack.Push(cellContent);
					mCurrentTextFlow = cellContent;
					mCurrentPara = null;
					mCurrentParaLine = null;
					ProcessTopicLayoutChildNodes(cellBox);

					if (columnCondition != null)
					{
						PopConditionStack(columnCondition, true);
					}

					SetCellPadding(cellContent, cellBox);
					SetCellForegroundColor(cellContent, cellBox);
					CloseParagraph();
					mTextFlowStack.Pop();
				}
				else
				{
					if (seqColSpan > 0)
					{
						seqColSpan--;
					}
					row.AddChild("Cell").AddChild("CellContent");
				}
			}

			if ( cond != null )
			{
				PopConditionStack(cond, true);
			}

			return row;
		}

		/// <summary>
		/// Applies only to table elements. An align attribute on the table, or else on its parent,
		/// maps "right" and "center" case-insensitively, and any other value maps to Left.
		/// </summary>
		protected void SetTableAlignment(MifNode tblFormat, TableBox tableBox)
		{
			XmlNode n = tableBox.CachedStyle.Style.Element;
			if (n.Name != "table") return;

			string strAlignment = n.GetAttributeString("align", null);

			if (strAlignment == null)
			{
				strAlignment = n.ParentNode.GetAttributeString("align", null);
			}

			if (strAlignment != null)
			{
				string s = strAlignment.ToLower();
				if (s == "right")
				{
					tblFormat.AddValueChild("TblAlignment", "Right");
					return;
				}
				if (s == "center")
				{
					tblFormat.AddValueChild("TblAlignment", "Center");
					return;
				}
				tblFormat.AddValueChild("TblAlignment", "Left");
				return;
			}

			// aah, look in the style information for a hint at alignment
			string styleAttribute = n.GetAttributeString("style", null);
			CssRulesetItem rulesetItem = new CssRulesetItem();
			rulesetItem.Parse(styleAttribute);
			bool autoLeft = false;
			bool autoRight = false;
			if (rulesetItem.LookupString("margin-left", false) == "auto") autoLeft = true;
			if (rulesetItem.LookupString("margin-right", false) == "auto") autoRight = true;
			if (autoLeft == false && autoRight == false) return;

			if (autoLeft && autoRight)
			{
				tblFormat.AddValueChild("TblAlignment", "Center");
				return;
			}
			if (autoLeft)
			{
				tblFormat.AddValueChild("TblAlignment", "Right");
				return;
			}
			if (autoRight)
			{
				tblFormat.AddValueChild("TblAlignment", "Left");
				return;
			}
		}
	}
}
