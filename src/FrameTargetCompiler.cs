using System;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.MifKit;
using TELTATRO.MimicFlareIntegrationKit;
using TELTATRO.EchoFlareIntegrationKit;
using TELTATRO.CatapultCompilerKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.FramePluginKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlPageKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;

namespace TELTATRO.CatapultCompilerFrameKit
{
	public partial class FrameTargetCompiler: PrinterBasedTargetCompiler
	{

		//
		// Relationship description members
		//
		MifDocument mRelationshipProxyChapter;
		MifNode mRelationshipParaHolder;
		string mRelationshipXrefFormat;
		Dictionary<string, UrlList> mRelLinks;

		//
		// Mini-TOC description members
		//
		MifDocument mMiniTocProxyChapter;
		string mMiniTocXrefFormat;
		MifNode mMiniTocHolder;
		MifNode mMiniTocTextFlow;
		int mMiniTocStartDepth;
		int mMiniTocEndDepth;

		//
		// List-of description members
		//
		MifNode mListOfParaHolder;
		string mListEntryPgfName;
		string mListOfXrefFormat;
		MifDocument mCurrentListProxyChapter;
		MifDocument mCurrentStyleChapter;

		private string mAsianFontName;
		private bool mAsianFontInit;
		private MifDocument mBook;
		private MifNode mCurrentBookComponent;
		private MifDocument mCurrentChapter;
		private MifNode mCurrentPara;
		private MifNode mLastParagraph;
		private MifNode mCurrentParaLine;
		private MifNode mCurrentTextFlow;
		private XmlNode mCurrentTocNode;
		private CatapultTocFile mFrameTocFile;
		private FileVersionInfo mFrameVersionInfo;
		private MifDocument mIndexChapter;
		private MifNode mIndexParagraph;
		private string mPendingTextRectId;
		private int mNextId;
		private IUrl mPendingMasterPage;
		private IUrl mPreviousMasterPage;
		private bool mProcessingMasterPage;
		private IUrl mPendingPageLayout;
		private string mPendingPageType;
		private IUrl mPreviousPageLayout;
		private string mTocPageNumberFormat;
		private string mTocPageNumberingReset;
		private string mTocStartingPageNumber;
		private string mChapterName;
		private string mPendingAutoNumFormat;
		private string mPendingAutoNumFont;
		private CssAutoNumberPosition mPendingAutoNumPosition;

		private Value mPageBottomMargin;
		private Value mPageFooterMargin;
		private Value mPageHeaderMargin;
		private Value mPageHeight;
		private Value mPageLeftMargin;
		private Value mPageRightMargin;
		private Value mPageTopMargin;
		private Value mPageWidth;

		private Url mBookUrl;
		private string mLastTocTitle;
		private bool mProcessedFirstParagraph;
		private bool mPoppedStyle;
		private bool mConditionNeedsToBeSet;
		private bool mUnconditionalNeedsToBeSet;
		private bool mSetPageBreakBeforeOnNextParagraph;
		private bool mProcessingHeaderFooter;
		private bool mProcessingFootnote;
		private MifNode mFNoteNode;
		private Box mCurrentRootBox;
		private FramePlugin mFramePlugin;
		private bool mForcedChapterBreak;

        //
		// Concept description members
		//
		MifDocument mConceptProxyChapter;
		MifNode mConceptParaHolder;
		CssInheritedStyle mConceptTermStyle;
		CssInheritedStyle mConceptContextStyle;
		string mConceptTermPgfName;
		string mConceptTextPgfName;
		string mConceptXrefFormat;

		// glossary entry description members
		MifDocument mGlossaryChapter;
		MifNode mGlossaryParagraph;
		CssComputedStylesheet mGlossaryStylesheet;
		string mGlossaryHeadingFormat;
		bool mGenerateGlossaryHeadings;
		bool mUpperHeadings;

		//
		// Dummy paragraph node
		//
		MifNode mDummyPgf;
		int mCurrentMaxDepth;
		XmlNode mCurrentTocEntry;
		MifNode mTocBookComponent;
		MifNode mTocPgf;
		MifDocument mTocChapter;
		IUrl mMasterStylesheet;

		/// <summary>
		/// Processes the relationship proxies found during the box layout parsing
		/// stage of compilation.
		/// </summary>
		protected void ProcessRelationshipProxies()
		{
			if(TopicsWithRelationshipsProxies.Count == 0)
			{
				// there are no relationship proxies so do nothing.
				return;
			}

			foreach(IUrl topicWithProxyUrl in TopicsWithRelationshipsProxies.Values)
			{
				// The dictionary is recreated for each topic, so one topic's relationships never
				// carry into the next.
				mRelLinks = new Dictionary<string, UrlList>();

				// collect the relationships associated with the topic that includes the 
				// relationships proxy
				CollectRelationships(topicWithProxyUrl, mRelLinks);

				if(mRelLinks.Count == 0)
				{
					// there are no relationships so do nothing.
					continue;
				}
				
				IUrl topicUrl = topicWithProxyUrl.ToPathOnly();
				if(mTopic2ChapterMap.ContainsKey(topicUrl))
				{
					//
					// The Frame book component for the proxies topic exists.
					//
					mRelationshipProxyChapter = mTopic2ChapterMap[topicUrl];
					mRelationshipXrefFormat = "relationshipXrefFormat";
					AssureXrefFormat(mRelationshipProxyChapter, mRelationshipXrefFormat);

					//
					// Retrieve the copy of the topic that included the proxy which is
					// the topic that is written out to disk in the \$Cat folder.
					//
					IUrl topicCopyUrl = ProcessedTopicCopies[topicUrl];

					XmlDocument topicDom = new XmlDocument();
					topicDom.Load(topicCopyUrl.ToFileSystemPath());
				
					using( BoxDocumentCompiler bxCompiler = CreateBoxDocumentCompiler(topicDom) )
					{
						// go through the proxy boxes and find the relationship proxy boxes
						foreach(IBox proxyBox in bxCompiler.BoxLayout.ProxyBoxes)
						{
							// A topic can hold several proxy kinds, so only the boxes marked as
							// relationships are handled here.
							if( proxyBox.GetStyle().LookupString("mc-proxy", null) == "relationships" )
							{
								string placeholderTagName = "relationshipProxyHolder";
								List<MifNode> relPlaceholders = CollectPlaceholders(mRelationshipProxyChapter, placeholderTagName);

								string placeholderId = XmlNodeWrapper.GetAttributeString(proxyBox.SourceElement, placeholderTagName, null, true, null, true);
								foreach(MifNode placeholderNode in relPlaceholders)
								{
									if(placeholderNode.Value == placeholderId )
									{
										// GenerateRelationshipsMarkup reads the holder from this
										// field, so it must be set before the call. The holder is
										// removed only afterwards, because new paragraphs are
										// positioned from its index.
										mRelationshipParaHolder = placeholderNode;	
										// generate the markup for the relationships
										GenerateRelationshipsMarkup(proxyBox );
										
										// remove the placeholder from frame flow
										mRelationshipParaHolder.Parent.RemoveChild(mRelationshipParaHolder);
										break;
									}
								}
							}
						}
					} // end using
				}
			}
		}

		/// <summary>
		/// Generates the relationships markup from the relationships in mRelLinks dictionary.
		/// </summary>
		/// <remarks>
		/// This method must be called in the context of a valid topic compilation
		/// environment.
		/// </remarks>
		protected void GenerateRelationshipsMarkup(IBox proxyBox)
		{
			MifNode placeholderNode = mRelationshipParaHolder;
			MifNode parent = placeholderNode.Parent;
			foreach(KeyValuePair<string, UrlList> pair in mRelLinks )
			{
				if(pair.Value.Count == 0)
				{
					continue;
				}

				// If none of the urls are in the TOC skip this relationship
				// note we can only check if the urls are within the toc that
				// we are compiling.
				int tocCount = 0;
				// Only one URL in the group needs to appear in the TOC for the group to be kept,
				// so the loop stops at the first match.
				foreach(Url url in pair.Value)
				{
					if(IncludedInToc(url))
					{
						tocCount++;
						break;
					}
				}
				if(tocCount == 0)
				{
					continue;
				}

				string headingStyleName = string.Format("{0}RelHeadingStyle", pair.Key); 
				CssInheritedStyle headingInheritedStyle;
				// Heading and item formats are cached by key and added to the paragraph formats
				// only once, even when several proxies use the same relationship kind.
				if(!mRelationshipHeadingStyles.TryGetValue(headingStyleName, out headingInheritedStyle))
				{
					string headingTag = proxyBox.Layout.EditorBehavior.relationshipsHeadingTag;
					headingInheritedStyle = GetInheritedStyle(proxyBox, headingTag, pair.Key, CssSkipLocalStyle.Yes);
					AddPgfFormat(headingInheritedStyle, headingStyleName, true);
					mRelationshipHeadingStyles.Add(headingStyleName, headingInheritedStyle);
				}
				
				MifNode para = mRelationshipProxyChapter.CreateNode("Para");
				mCurrentParaLine = para.AquireChildByTagName("ParaLine", true);
				MifNode pgfTag = mRelationshipProxyChapter.CreateNode("PgfTag", headingStyleName, MifKit.ValueType.String);

				para.PrependChild(pgfTag);
				// Each new paragraph goes after the one before it, so the output reads as the
				// heading followed by its items in list order.
				parent.InsertChild(placeholderNode.ComputeChildIndex() + 1, para);
				
				string text = GetLanguageSkinStyleProperty(headingInheritedStyle, "mc-label");	
				OutputFrameText(text);
				placeholderNode = para;
				
				string styleName = string.Format("{0}RelItemStyle", pair.Key);
				CssInheritedStyle itemInheritedStyle;
				if(!mRelationshipItemStyles.TryGetValue(styleName, out itemInheritedStyle))
				{
					string itemTag = proxyBox.Layout.EditorBehavior.relationshipsItemTag;
					itemInheritedStyle = GetInheritedStyle(proxyBox, itemTag, pair.Key, CssSkipLocalStyle.Yes);
					AddPgfFormat(itemInheritedStyle, styleName, true);
					mRelationshipItemStyles.Add(styleName, itemInheritedStyle);
				}

				// write out the relationship item links
				foreach( Url url in pair.Value )
				{
					para = mRelationshipProxyChapter.CreateNode("Para");
					mCurrentParaLine = para.AquireChildByTagName("ParaLine", true);
					pgfTag = mRelationshipProxyChapter.CreateNode("PgfTag", styleName, MifKit.ValueType.String);

					para.PrependChild(pgfTag);

					MifNode xrefMarker = null;
					// When a URL has no existing XRef marker, the topic's start paragraph gets one
					// and it is recorded for later use. URLs with neither are logged and dropped
					// before their paragraph is inserted, and the insertion point stays where it was.
					if(!mUrl2XRefMarkerMap.TryGetValue(url, out xrefMarker))
					{
						// use a topic start marker
						if(mTopic2StartParagraphMap.TryGetValue(url, out xrefMarker))
						{
							AddTopicXRefMarker(url, xrefMarker);
						}
						else
						{
							
							LogEntry entry = new LogEntry();
							entry.ErrorID = 40016;
							entry.Subsystem = mSubsystemUIString;
							entry.Message = string.Format(LocalizedStrings.Get(68, "Unresolved relationship link to: {0}. File may not be included in the TOC."), url.ToString());
							entry.File = url.ToFileSystemPath();
							LogWarning(entry);

							// skip this and move on to the next one.
							continue;
						}
					}

					parent.InsertChild(placeholderNode.ComputeChildIndex() + 1, para);
					// create an xref for the text (url)
					MifNode xrefNode = mCurrentParaLine.AddChild("XRef");
					string identifier = GetTopicMarkerIdentifier(url);
					xrefNode.AddChild("XRefName", mRelationshipXrefFormat);
					// XRefSrcFile is resolved to the topic's chapter file with the other pending
					// cross-references; it is left empty within the proxy's own chapter.
					xrefNode.AddChild("XRefSrcText", identifier + ":xref:marker");
					mPendingXRefs.Add(xrefNode.AddChild("XRefSrcFile", url.ToString()));
					mCurrentParaLine.AddChild("XRefEnd");
					placeholderNode = para;
				}
			}
		}
	

		/// <summary>
		/// Processes the mini-TOC proxies found during the box layout parsing
		/// stage of compilation.
		/// </summary>
		protected void ProcessMiniTocProxies()
		{
			if(TopicsWithMiniTocProxies.Count == 0)
			{
				// there are no mini-TOC proxies so do nothing.
				return;
			}
			bool miniTocStylesAreSetup = false;

			foreach(IUrl proxyTopicUrl in TopicsWithMiniTocProxies.Values)
			{
				
				IUrl topicUrl = proxyTopicUrl.ToPathOnly();
				if(mTopic2ChapterMap.ContainsKey(topicUrl))
				{
					//
					// The Frame book component for the proxies topic exists.
					//
					//
					// Retrieve the copy of the topic that included the proxy which is
					// the topic that is written out to disk in the \$Cat folder.
					//
					IUrl topicCopyUrl = ProcessedTopicCopies[topicUrl];

					XmlDocument topicDom = new XmlDocument();
					topicDom.Load(topicCopyUrl.ToFileSystemPath());

					mMiniTocProxyChapter = mTopic2ChapterMap[topicUrl];
					using( BoxDocumentCompiler bxCompiler = CreateBoxDocumentCompiler(topicDom) )
					{
						// go through the proxy boxes and find the mini-TOC proxy boxes
						foreach(IBox proxyBox in bxCompiler.BoxLayout.ProxyBoxes)
						{
							CssComputedStyle proxyStyle = proxyBox.GetStyle();
							// only minitoc proxies are handled
							if( proxyStyle.LookupString("mc-proxy", null) != "mini-toc" )
							{
								// skip to next one.
								continue;
							}

							string depthString = proxyStyle.LookupInheritedString("mc-toc-depth");
							// TryParse writes 0 to mMiniTocEndDepth when it fails, but the proxy
							// is skipped anyway, so the 0 is never used.
							if(!Int32.TryParse(depthString, out mMiniTocEndDepth))
							{
								LogEntry entry = new LogEntry();
								entry.ErrorID = 40004;
								entry.Subsystem = mSubsystemUIString;
								entry.Message = LocalizedStrings.Get(22, "Mini-TOC proxy does not have the depth properly set. This proxy will be skipped.");
								entry.File = proxyTopicUrl.ToFileSystemPath();
								LogWarning(entry);
								continue;
							}
							// we found a mini-TOC proxy
							if(!miniTocStylesAreSetup)
							{
								SetupMiniTocStyles(proxyBox);
								miniTocStylesAreSetup = true;
							}

							mMiniTocXrefFormat = "miniTocXrefFormat";
							// The XRef format is added to each chapter at most once, however many
							// proxies that chapter holds.
							if(mMiniTocProxyChapter.LookupXRefFormat(mMiniTocXrefFormat) == null)
							{
								MifNode xrefdef = mMiniTocProxyChapter.CreateNode("XRefFormat");
								xrefdef.AddChild("XRefName", mMiniTocXrefFormat);
								xrefdef.AddChild("XRefDef", "<$paratext> \\t <$pagenum>");
								mMiniTocProxyChapter.AddXRefFormat(xrefdef);
							}

							mMiniTocTextFlow = mMiniTocProxyChapter.GetBodyPageTextFlow();
							List<MifNode> miniTocPlaceholders = new List<MifNode>();

							string placeholderTagName = "miniTocProxyHolder"; 
							mMiniTocTextFlow.CollectChildNodesByTagName(placeholderTagName, miniTocPlaceholders);
							
							// check to see if we have any tables in frame, which are children of para's in the fttextflow. table body may contain
							// minitoc placeholder for footnote proxies. in that case we need to collect placeholders from table
							MifNodeList atableList = new MifNodeList();
							// Placeholders can also sit inside table bodies, which are not
							// children of the text flow, so the tables referenced by ATbl are
							// searched separately.
							mMiniTocTextFlow.CollectSiblingsByTagName("ATbl", atableList);
							MifNodeList atablePlaceholderList = new MifNodeList();
							foreach(MifNode atbl in atableList)
							{
								string tblRef = atbl.Value;
								if( tblRef != null )
								{
									MifNode tableNode = mMiniTocProxyChapter.LookupTable( tblRef );
									MifNode tableBody = tableNode.GetChildByTagName("TblBody");
									tableBody.CollectSiblingsByTagName(placeholderTagName, atablePlaceholderList);
								}
							}
							// check to see if we found minitoc placeholders in the tables and add them to the miniTocPlaceholders list
							if( atablePlaceholderList.Count > 0 )
							{
								foreach(MifNode anode in atablePlaceholderList)
								{
									miniTocPlaceholders.Add(anode);
								}
							}

							// A placeholder is matched to its proxy box through the placeholder
							// attribute on the source element, and only the first placeholder with
							// that value is used.
							string placeholderId = XmlNodeWrapper.GetAttributeString(proxyBox.SourceElement, placeholderTagName, null, true, null, true);
							foreach(MifNode placeholderNode in miniTocPlaceholders)
							{
								if(placeholderNode.Value == placeholderId )
								{
									mMiniTocHolder = placeholderNode;
									// When no preceding heading is found, the start depth stays 1
									// and the mini-TOC lists levels 2 through the end depth.
									mMiniTocStartDepth = 1;
									// look backwards in the iteration to find the most recent paragraph that is a heading
									// to get the traversal started.
									for(MifNode previous = mMiniTocHolder.GetPreviousSibling();
										previous != null; 
										previous = previous.GetPreviousSibling())
									{
										if(previous.Name == "Para")
										{
											string pgfTag = previous.GetChildStringValue("PgfTag", null);
											IInheritedStyle inheritedStyle;
											// The pgfTag value may be null when the paragraph has
											// no PgfTag child, and a null key passed to
											// Dictionary.TryGetValue throws.
											if(mTocHeadingStyles.TryGetValue(pgfTag, out inheritedStyle))
											{
												mMiniTocStartDepth = inheritedStyle.Style.HeadingLevel;
												break;
											}
										}
									}
									// generate the markup for the mini-toc 
									GenerateMiniTocMarkup();
									
									// remove the placeholder from frame flow
									mMiniTocHolder.Parent.RemoveChild(mMiniTocHolder);
									break;
								}
							}
						}
					} // end using
				}
			}
		}

		/// <summary>
		/// Generates the mini-TOC markup from the headings that follow the mini-TOC placeholder.
		/// </summary>
		/// <remarks>
		/// This method must be called in the context of a valid topic compilation
		/// environment.
		/// </remarks>
		protected void GenerateMiniTocMarkup()
		{
			MifNode sibling = mMiniTocHolder.GetNextSibling();
			MifNode previousSibling = mMiniTocHolder;

			for(;sibling != null; sibling = sibling.GetNextSibling() )
			{
				// stop the mini-toc at the end of the toc or the next mini-toc proxy
				if(sibling.Name == "miniTocProxyHolder")
				{
					break;
				}

				if(sibling.Name == "Para")
				{
					string pgfTag = sibling.GetChildStringValue("PgfTag", null);
					IInheritedStyle inheritedStyle;
					if(mTocHeadingStyles.TryGetValue(pgfTag, out inheritedStyle))
					{
						int depth = inheritedStyle.Style.HeadingLevel;

						// A heading at or above the starting level ends this mini-TOC's section,
						// so later headings belong to another section.
						if(depth <= mMiniTocStartDepth)
						{
							// we've hit a heading above us we break
							break;
						}

						// Headings deeper than mMiniTocEndDepth are skipped, but they do not end
						// the scan.
						if(depth > mMiniTocStartDepth && 
							depth <= mMiniTocEndDepth)
						{
							// create a marker to reference (reference the para ParaLine)
							MifNode xrefMarker = sibling.Document.CreateNode("Marker");
							xrefMarker.AquireUnique();
							xrefMarker.AddChild("MType", (int)MifMarkerType.CrossRef);
							string identifier = String.Format("_MiniToc{0}", mNextMiniTocId++);
							xrefMarker.AddChild("MText", identifier + ":xref:marker");
							MifNode xrefParaLine = sibling.AquireFirstChildByTagName("ParaLine");
							xrefParaLine.PrependChild(xrefMarker);	
							
							// add mini-toc paragraph entry
							MifNode para = mMiniTocProxyChapter.CreateNode("Para");
							MifNode paraLine = para.AquireChildByTagName("ParaLine", true);
							// The entry style level is relative to the heading that owns the
							// mini-TOC: with a start depth of 2, a level-4 heading gets MiniTOC2.
							// Only MiniTOC1 to MiniTOC9 are set up, so a gap of more than 9 names
							// an undefined format.
							string pgfTagString = String.Format("MiniTOC{0}", (depth - mMiniTocStartDepth));
							MifNode pgfTagNode = mMiniTocProxyChapter.CreateNode("PgfTag", pgfTagString, MifKit.ValueType.String);
							para.PrependChild(pgfTagNode);
							// Each entry is inserted directly after the previous one, starting
							// right after the placeholder, so the entries keep the order of the
							// headings. The placeholder is removed only after this method returns,
							// so the indexes stay valid while entries are added.
							mMiniTocHolder.Parent.InsertChild(previousSibling.ComputeChildIndex() + 1, para);

							MifNode xrefNode = paraLine.AddChild("XRef");
							xrefNode.AddChild("XRefName", mMiniTocXrefFormat);
							xrefNode.AddChild("XRefSrcText", identifier + ":xref:marker");
							xrefNode.AddChild("XRefSrcFile", "");
							paraLine.AddChild("XRefEnd");

							previousSibling = para;
						}
					}
				}
			}
		}
		/// <summary>
		/// This method setups the styles cotnained within the mini-toc boxes, so that the 
		/// putput has all the correct styles.
		/// </summary>
		protected void SetupMiniTocStyles(IBox proxyBox)
		{
			// The styles used for this kind of proxy is MiniTOCx where
			// x is within the interval 1..9. We are going to build
			// a list with all the styles contained. This method is
			// only going to be called on the first mini-toc. Once
			// the proxies have been processed we will make sure
			// that this method is only executed once.
			for(int i = 1; i <= 9; i++)
			{
				string classStyle = String.Format("MiniTOC{0}", i);
				
				XmlNodeCreator nc = new XmlNodeCreator("p");
				nc.SetAttribute("class", classStyle);
				
				CssInheritedStyle cs = 
					new CssInheritedStyle(new CssComputedStyle(
					proxyBox.Layout.Stylesheet.GetUncachedStyle(nc.Node, nc.Node, CssSkipLocalStyle.No), true));

				AddPgfFormat(cs, classStyle, true);
			}
		}


		/// <summary>
		/// Processes the list-of proxies found during the box layout parsing
		/// stage of compilation.
		/// </summary>
		protected void ProcessListOfProxies()
		{
			// check to see if we have any list-of proxies, otherwise leave
			if(TopicsWithListOfProxies.Count == 0)
			{
				// there are no list-of proxies so do nothing.
				return;
			}

			foreach(IUrl proxyTopicUrl in TopicsWithListOfProxies.Values)
			{
				// make sure the chapter really exists on the document
				IUrl topicUrl = proxyTopicUrl.ToPathOnly();
				if(mTopic2ChapterMap.ContainsKey(topicUrl))
				{
					//
					// The Frame book component for the proxies topic exists.
					//
					//
					// Retrieve the copy of the topic that included the proxy which is
					// the topic that is written out to disk in the \$Cat folder.
					//
					IUrl topicCopyUrl = ProcessedTopicCopies[topicUrl];

					XmlDocument topicDom = new XmlDocument();
					topicDom.Load(topicCopyUrl.ToFileSystemPath());

					using( BoxDocumentCompiler bxCompiler = CreateBoxDocumentCompiler(topicDom) )
					{
						// go through the proxy boxes and find the list-of proxy boxes
						foreach(IBox proxyBox in bxCompiler.BoxLayout.ProxyBoxes)
						{
							CssComputedStyle proxyStyle = proxyBox.GetStyle();
							// only list-of proxies are handled
							if( proxyStyle.LookupString("mc-proxy", null) != "list-of" )
							{
								// skip to next one.
								continue;
							}

							// we found a list-of proxy
							string listOfTag = proxyStyle.LookupString("mc-list-of-tag");
							string listOfClass = proxyStyle.LookupString("mc-list-of-class");
							if( listOfTag == null )
							{
								LogEntry entry = new LogEntry();
								entry.ErrorID = 40008;
								entry.Subsystem = mSubsystemUIString;
								entry.Message = LocalizedStrings.Get(31, "List Of proxy has no tag specified. It will be removed from the output.");
								entry.File = proxyTopicUrl.ToFileSystemPath();
								LogWarning(entry);
							}
							else
							{
								string paragraphStyle = listOfTag;
								string listOfKey = listOfTag;
								// The key uses the CSS form "tag.class" to look up the map, while
								// the paragraph format name uses "tag_class", the form that is
								// searched for in the chapters.
								if(!String.IsNullOrEmpty(listOfClass))
								{
									listOfKey = String.Format("{0}.{1}", listOfTag, listOfClass);
									paragraphStyle = String.Format("{0}_{1}", listOfTag, listOfClass);
								}

								if(ListOfStyleMap.ContainsKey(listOfKey))
								{
									string entryClass = proxyStyle.LookupString("mc-list-of-paragraph-class");
									// The counter gives each proxy its own entry format name, so
									// proxies with different entry classes do not overwrite each
									// other.
									mListEntryPgfName = String.Format("ListOfProxyStyle{0}", mListOfStyleCounter++);

									XmlNodeCreator nc = new XmlNodeCreator("p");
									if(entryClass != null)
									{
										nc.SetAttribute("class", entryClass);
									}
									
									CssInheritedStyle cs = 
										new CssInheritedStyle(new CssComputedStyle(
										proxyBox.Layout.Stylesheet.GetUncachedStyle(nc.Node, nc.Node, CssSkipLocalStyle.Yes), true));
				
									AddPgfFormat(cs, mListEntryPgfName, true);
                    
									mCurrentListProxyChapter = mTopic2ChapterMap[topicUrl];
									mListOfXrefFormat = "listOfXrefFormat";
									if(mCurrentListProxyChapter.LookupXRefFormat(mListOfXrefFormat) == null)
									{
										MifNode xrefdef = mCurrentListProxyChapter.CreateNode("XRefFormat");
										xrefdef.AddChild("XRefName", mListOfXrefFormat);
										xrefdef.AddChild("XRefDef", "<$paratext> \\t <$pagenum>");
										mCurrentListProxyChapter.AddXRefFormat(xrefdef);
									}

									// collect all the placeholders for this proxy
									MifNode textFlow = mCurrentListProxyChapter.GetBodyPageTextFlow();
									List<MifNode> listOfPlaceholders = new List<MifNode>();
									
									
									string placeholderTagName = "listOfProxyHolder"; 
									textFlow.CollectChildNodesByTagName(placeholderTagName, listOfPlaceholders);	

									// check to see if we have any tables in frame, which are children of para's in the fttextflow. table body may contain
									// list of placeholder for footnote proxies. in that case we need to collect placeholders from table
									MifNodeList atableList = new MifNodeList();
									textFlow.CollectSiblingsByTagName("ATbl", atableList);
									MifNodeList atablePlaceholderList = new MifNodeList();
									foreach(MifNode atbl in atableList)
									{
										string tblRef = atbl.Value;
										if( tblRef != null )
										{
											MifNode tableNode = mCurrentListProxyChapter.LookupTable( tblRef );
											MifNode tableBody = tableNode.GetChildByTagName("TblBody");
											tableBody.CollectSiblingsByTagName(placeholderTagName, atablePlaceholderList);
										}
									}
									// check to see if we found list-of placeholders in the tables and add them to the listOfPlaceholders list
									if( atablePlaceholderList.Count > 0 )
									{
										foreach(MifNode anode in atablePlaceholderList)
										{
											listOfPlaceholders.Add(anode);
										}
									}

									string placeholderId = XmlNodeWrapper.GetAttributeString(proxyBox.SourceElement, placeholderTagName, null, true, null, true);
									foreach(MifNode placeholderNode in listOfPlaceholders)
									{
										if(placeholderNode.Value == placeholderId )
										{
											mListOfParaHolder = placeholderNode;
											bool foundMatchingStyle = false;
											// we need to scan the styles map for this style first we try
											// paragraphs
											foreach(MifDocument chapter in mChapters)
											{
												mCurrentStyleChapter = chapter;
												if(ProcessListOfParaStyle(paragraphStyle))
												{
													foundMatchingStyle = true;
												}
												// second try span styles
												else if(ProcessListOfSpanStyle(listOfClass))
												{
													foundMatchingStyle = true;
												}
											}

											// if we didn't find any paragraphs then we need to remove the placeholder
											if(!foundMatchingStyle && mListOfParaHolder.Parent != null)
											{
												mListOfParaHolder.Parent.RemoveChild(mListOfParaHolder);
											}
											break;
										}
									}
								}
							}	
						}
					} // end using
				}
			}
		}

		/// <summary>
		/// Processes the list of para style styles in the mCurrentStyleChapter.
		/// </summary>
		protected bool ProcessListOfParaStyle(string stylename)
		{
			// see if this chapter holds paragraphs which use this style
			List<MifNode> pgfList = mCurrentStyleChapter.CollectParasUsingPgf(stylename);
			if(pgfList.Count > 0)
			{
				ProcessListOfParaNodes(pgfList);
				return true;
			}
			return false;
		}

		protected bool ProcessListOfSpanStyle(string stylename)
		{
			// see if this chapter holds span fonts which use this style
			List<MifNode> fontList = mCurrentStyleChapter.CollectFontsUsingFTag(stylename);
			if(fontList.Count > 0)
			{
				ProcessListOfFontNodes(fontList);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Processes Paragraph lists
		/// </summary>
		protected void ProcessListOfParaNodes(List<MifNode> list)
		{
			foreach(MifNode styleNode in list)
			{
				MifNode xrefMarker = mCurrentStyleChapter.CreateNode("Marker");
				xrefMarker.AquireUnique();
				xrefMarker.AddChild("MType", (int)MifMarkerType.CrossRef);
				string identifier = String.Format("_ListOf{0}", mListOfId++);
				xrefMarker.AddChild("MText", identifier + ":xref:marker");
				MifNode xrefParaLine = styleNode.AquireFirstChildByTagName("ParaLine");
				xrefParaLine.PrependChild(xrefMarker);	
				// create paragraph and add it to the markup.
				AddListOfEntry(identifier);
			}
		}

		/// <summary>
		/// Processes Font lists
		/// </summary>
		protected void ProcessListOfFontNodes(List<MifNode> list)
		{
			foreach(MifNode styleNode in list)
			{
				MifNode xrefMarker = mCurrentStyleChapter.CreateNode("Marker");
				xrefMarker.AquireUnique();
				xrefMarker.AddChild("MType", (int)MifMarkerType.CrossRef);
				string identifier = String.Format("_ListOf{0}", mListOfId++);
				xrefMarker.AddChild("MText", identifier + ":xref:marker");
				// For span matches the marker goes just before the font node within the same
				// parent, so it lands where the styled text starts.
				styleNode.Parent.InsertChild(styleNode.ComputeChildIndex(), xrefMarker);	
				// create paragraph and add it to the markup.
				AddListOfEntry(identifier);
			}
		}

		/// <summary>
		/// This functions adds an entry to the list of generated paragraphs
		/// </summary>
		/// <param name="markerId">This is the identifier we use for the xref source.</param>
		protected void AddListOfEntry(string markerId)
		{
			MifNode parent = mListOfParaHolder.Parent;
			MifNode para = mCurrentListProxyChapter.CreateNode("Para");
			MifNode paraLine = para.AquireChildByTagName("ParaLine", true);
			if(mListEntryPgfName != null)
			{
				MifNode pgfTag = mCurrentListProxyChapter.CreateNode("PgfTag", mListEntryPgfName, MifKit.ValueType.String);
				para.PrependChild(pgfTag);
			}
			// Each entry goes after the previous one. The original placeholder is removed once the
			// first entry is in place, and from then on mListOfParaHolder points at the last entry
			// that was added.
			parent.InsertChild(mListOfParaHolder.ComputeChildIndex() + 1, para);
			if(mListOfParaHolder.Name == "listOfProxyHolder")
			{
				parent.RemoveChild(mListOfParaHolder);
			}
			mListOfParaHolder = para;
			// create an xref for the text (url)
			MifNode xrefNode = paraLine.AddChild("XRef");
			xrefNode.AddChild("XRefName", mListOfXrefFormat);
			xrefNode.AddChild("XRefSrcText", markerId + ":xref:marker");
			MifNode srcFileNode = xrefNode.AddChild("XRefSrcFile", "");
			// A reference into another chapter needs that chapter's file name. It is written with
			// a "<c>" prefix and converted to FrameMaker characters, and same-chapter references
			// keep an empty source file.
			if(!mCurrentListProxyChapter.SourceUrl.EqualsPlainNoCase(mCurrentStyleChapter.SourceUrl))
			{
				string str = "<c>" + mCurrentStyleChapter.SourceUrl.GetFileNameAndExtension();
				srcFileNode.Value = MifCharCodeConverter.ToFrameMakerString(str);
			}
			paraLine.AddChild("XRefEnd");
		}


		/// <summary>
		/// The endnote placeholder is replaced with actual endnote MIF data.
		/// </summary>
		protected void ProcessEndnotesProxy(IBox box)
		{
			AssureChapter(box);
			AssureParagraph(box);

			// The collected notes are added to the current text flow after the paragraph is
			// assured.
			foreach(MifNode note in mEndOfBookNotes)
			{
				mCurrentTextFlow.AddChild(note);
			}
			CloseParagraph();

			// The list is emptied and numbering goes back to 1, so a later endnotes proxy shows
			// only the notes collected after this one.
			mEndOfBookNotes = new List<MifNode>();
			mNextEndOfBookNote = 1;
		}

		/// <summary>
		/// Parses the returned page to get the actual size
		/// </summary>
		/// <param name="page"></param>
		/// <param name="bodyFlow">The bodyFlow frame </param>
		/// <param name="headerFlow">The headerFlow frame.</param>
		/// <param name="footerFlow">The footerFlow frame.</param>
		protected void ProcessPageFlows(PageXmlPageObject page, XmlPageFlow bodyFlow,
			XmlPageFlow headerFlow, XmlPageFlow footerFlow)
		{

			if(bodyFlow.Frames.Count > 1)
			{

				IUrl pageUrl = page.Document.SourceUrl; 
				LogEntry entry = new LogEntry();
				entry.ErrorID = 40013;
				entry.Subsystem = mSubsystemUIString;
				entry.Message = String.Format(LocalizedStrings.Get(23, "Page layout \"{0}\" contains more than one body frame. Only the first body frame will be used."), pageUrl.Name);
				entry.File = pageUrl.ToFileSystemPath();
				LogWarning(entry);
			}

			// Only the first body frame sets the margins, which matches the warning above. A
			// layout with no body frame would fail on this index, because only the case of more
			// than one frame is checked.
			FrameXmlPageObject frame = bodyFlow.Frames[0];
			// Margins are measured in pixels against the page view rectangle and converted to
			// points: for a page 816 px wide with a frame ending at Right 720, the right margin is
			// 96 px, which becomes 72 points.
			ProcessPageLayoutMargins(page, frame);
			ProcessPageLayoutSize(page);
		}
		protected void ProcessPageLayoutMargins(PageXmlPageObject page, FrameXmlPageObject frame)
		{
			// get the margin values
			Rectangle frameViewRectangle = frame.GetViewRectangle();
			Rectangle pageViewRectangle = page.GetViewRectangle();
			
			string leftMarginValueString = String.Format("{0} px", frameViewRectangle.Left);
			mPageLeftMargin = new Value(leftMarginValueString).ToUnit(Unit.Point);

			// The right margin is the gap between the frame's right edge and the page width, not
			// the frame's own Right coordinate. A frame wider than the page would give a negative
			// margin here.
			int rightMargin = pageViewRectangle.Width - frameViewRectangle.Right;
			string rightMarginValueString = String.Format("{0} px", rightMargin);
			mPageRightMargin = new Value(rightMarginValueString).ToUnit(Unit.Point);

			string topMarginValueString = String.Format("{0} px", frameViewRectangle.Top);
			mPageTopMargin = new Value(topMarginValueString).ToUnit(Unit.Point);

			// The bottom margin is the page height minus the frame's bottom edge, the counterpart
			// of the right margin computation above.
			int bottomMargin = pageViewRectangle.Height - frameViewRectangle.Bottom;
			string pageBottomMarginString = String.Format("{0} px", bottomMargin);
			mPageBottomMargin = new Value(pageBottomMarginString).ToUnit(Unit.Point);
		}
		protected void ProcessPageLayoutSize(PageXmlPageObject page)
		{
			// Size comes from the display rectangle, while the margins come from the view
			// rectangles, so the two are not measured against the same rectangle.
			string heightValueString = String.Format("{0} px", page.GetDisplayRect().Height);
			mPageHeight = new Value(heightValueString).ToUnit(Unit.Point);

			string widthValueString = String.Format("{0} px", page.GetDisplayRect().Width);
			mPageWidth = new Value(widthValueString).ToUnit(Unit.Point);

			// The page size is written to the current chapter only, as "width height" in points,
			// so mCurrentChapter must be set before this runs.
			mCurrentChapter.SetDocumentString("DPageSize", mPageWidth.ToString() + " " + mPageHeight.ToString());
		}

		private string GetHeaderShapeRect(PageXmlPageObject page, FrameXmlPageObject frame)
		{
			Rectangle frameViewRectangle = frame.GetViewRectangle();

			Value top = new Value(String.Format("{0} px", frameViewRectangle.Top)).ToUnit(Unit.Point);
			Value left = new Value(String.Format("{0} px", frameViewRectangle.Left)).ToUnit(Unit.Point);
			Value width = new Value(String.Format("{0} px", frameViewRectangle.Width)).ToUnit(Unit.Point);
			Value height = new Value(String.Format("{0} px", frameViewRectangle.Height)).ToUnit(Unit.Point);
			// The result is ordered left, top, width, height, all in points.
			return string.Format("{0} {1} {2} {3}", left.ToString(), top.ToString(),
				width.ToString(),	height.ToString());
		}
	}
}
