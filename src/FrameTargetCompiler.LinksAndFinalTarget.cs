/*
 * Turns the cross-references, hyperlinks, concept terms and foot/end notes of a laid-out topic
 * into MIF nodes in the current chapter. It also reads page numbering, margins and size from the
 * body proxy's computed style. A link or cross-reference to another topic can't be finished while
 * chapters are still being built. Its MText or XRefSrcFile node is queued in mPendingLinks or
 * mPendingXRefs, and its target topic gets a marker now or is queued for one. GenerateFinalTarget1
 * builds the final TOC, index, glossary and proxy content, including the concept lists gathered by
 * ProcessConcept. It then resolves the queued nodes, saves book and chapters as MIF, and
 * optionally converts them to fm and PDF through mFramePlugin.
 */
namespace TELTATRO.CatapultCompilerFrameKit
{
	#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using TELTATRO;
using TELTATRO.AppKit;
using TELTATRO.CatapultCompilerKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.EchoFlareIntegrationKit;
using TELTATRO.FramePluginKit;
using TELTATRO.MifKit;
using TELTATRO.MimicFlareIntegrationKit;
using TELTATRO.XmlConditionsKit;
using TELTATRO.XmlFormatKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlPageKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;

using ValueType = TELTATRO.MifKit.ValueType;

#endregion // Using Directives

	public partial class FrameTargetCompiler : PrinterBasedTargetCompiler
	{
		/// <summary>
		/// Emits an XRef ... XRefEnd pair around the span's content. A cross-topic target is
		/// recorded with its absolute URL in XRefSrcFile for later patching. A same-topic fragment
		/// is turned straight into a marker name.
		/// </summary>
		protected void ProcessCrossReference (
			SpanBox box
			)
		{
			// The chapter and paragraph must exist before mCurrentPara and mCurrentParaLine are
			// used below. Conditions are applied to the paragraph that will hold the XRef.
			AssureChapter (box);
			AssureParagraph (box);
			ApplyConditions (mCurrentPara);

			XmlNode element = box.SourceElement;
			string target = XmlNodeWrapper.GetAttributeString (element, "target", null, true, null, true);
			// A "_popup" target has no XRef form here, so only the child content is laid out.
			if (!String.IsNullOrEmpty (target) && (target == "_popup"))
			{
				ProcessTopicLayoutChildNodes (box);
				return;
			}

			string href = XmlNodeWrapper.GetAttributeString (element, "href", null, true, null, true);
			// With no href the element is dropped entirely, including its child content.
			if (String.IsNullOrEmpty (href))
			{
				return;
			}

			// An href that parses to an empty Url is reported as a warning naming the topic file,
			// with its fragment cleared. The element and its content are then skipped.
			Url absPath = new Url (href, UrlParseOptions.NoTransform, UriKind.RelativeOrAbsolute);
			if (absPath.IsEmpty)
			{
				Url topicUrl = new Url (box.SourceElement.OwnerDocument.BaseURI, UrlParseOptions.NoTransform, UriKind.RelativeOrAbsolute);
				topicUrl.Fragment = String.Empty;

				LogEntry entry = new LogEntry ();
				entry.ErrorID = 100019;
				entry.Subsystem = mSubsystemUIString;
				entry.Message = string.Format (
					LocalizedStrings.Get (11, "Malformed cross-reference: \"{0}\" in topic: {1}. It will be skipped for now."),
					href,
					topicUrl.ToFileSystemPath ()
					);
				entry.File = topicUrl.ToFileSystemPath ();
				LogWarning (entry);
				return;
			}

			// The span's font is switched on before the XRef so the reference text uses it. It is
			// reset after XRefEnd further down.
			string fontName = AcquireFontName (box.CachedStyle);
			mCurrentParaLine.AppendFont (fontName);

			MifNode xRefNode = mCurrentParaLine.AddChild ("XRef");

			// Only a URL with a path part is made absolute, against the folder of the topic being
			// laid out. A bare fragment such as "#intro" has an empty PlainPath and is left as is
			// for the same-topic branch below.
			if (!String.IsNullOrEmpty (absPath.PlainPath))
			{
				absPath = absPath.ToAbsolute (box.Layout.BoxDocument.SourceUrl.ToFolder ());
			}
			// Each target URL gets one XRef marker. If the target topic's start paragraph is
			// already known, the marker is added now. Otherwise a whole-topic link (no fragment)
			// is queued in mPendingXRefMarkers. A fragment link to a topic not yet seen is not
			// queued here.
			if (!mUrl2XRefMarkerMap.ContainsKey (absPath))
			{
				MifNode paraNode = null;
				if (mTopic2StartParagraphMap.TryGetValue (absPath, out paraNode))
				{
					AddTopicXRefMarker (absPath, paraNode);
				}
				else if (String.IsNullOrEmpty (absPath.Fragment))
				{
					mPendingXRefMarkers.Add (absPath.ToUrl ());
				}
			}
			string xrefFormat = AcquireXRefName (box);

			// Cross-topic case: XRefSrcText names the target topic's marker plus the marker
			// suffix. XRefSrcFile holds the absolute URL for now, and that node is queued in
			// mPendingXRefs so ResolveXRef can rewrite it in GenerateFinalTarget1.
			if (!String.IsNullOrEmpty (absPath.PlainPath))
			{
				string markerText = GetTopicMarkerIdentifier (absPath);

				xRefNode.AddChild ("XRefName", xrefFormat);
				xRefNode.AddChild ("XRefSrcText", markerText + MifConst.XRef_Marker_Suffix);
				MifNode xRefSrcFileNode = xRefNode.AddChild ("XRefSrcFile", absPath.ToString ());

				mPendingXRefs.Add (xRefSrcFileNode);
			}
			else
			{
				// Same-topic case: the fragment is applied to the current topic's file.
				// Substring(1) drops the first character of Fragment, so "#intro" becomes "intro".
				// No XRefSrcFile node is added here.
				Url topicUrl = new Url (box.Layout.BoxDocument.SourceUrl.ToFileSystemPath (), UrlParseOptions.NoTransform, UriKind.RelativeOrAbsolute);
				topicUrl.Fragment = absPath.Fragment.Substring (1);

				//obtain target marker name
				string markerText = GetTopicMarkerIdentifier (topicUrl);

				xRefNode.AddChild ("XRefName", xrefFormat);
				xRefNode.AddChild ("XRefSrcText", markerText + MifConst.XRef_Marker_Suffix);
			}

			// The link's own content is laid out between the XRef and XRefEnd nodes.
			ProcessTopicLayoutChildNodes (box);

			mCurrentParaLine.AddChild ("XRefEnd");

			// The default font is restored only when AcquireFontName returned a name.
			if (fontName != null)
			{
				mCurrentParaLine.AppendFont (String.Empty);
			}
		}

		/// <summary>
		/// Adds a hypertext marker whose MText is "message URL " plus the URL converted with
		/// MifCharCodeConverter. The marker is inserted at the index of the line's last String
		/// child, placing it just before that text run. ProcessHyperlink lays out the link text
		/// before calling this.
		/// </summary>
		protected void ProcessExternalHyperlink (
			IBox box,
			IUrl absPath
			)
		{
			string gotoText = "message URL " + MifCharCodeConverter.ToFrameMakerString (absPath.ToString ());
			int index = mCurrentParaLine.AquireLastChildByTagName ("String").ComputeChildIndex ();
			MifNode markerNode = mCurrentChapter.CreateNode ("Marker");
			mCurrentParaLine.InsertChild (index, markerNode);

			markerNode.AddChild ("MType", (int) MifMarkerType.Hypertext);
			markerNode.AddChild ("MTypeName", "Hypertext");
			markerNode.AddChild ("MText", gotoText);

			markerNode.AquireUnique ();
		}

		/// <summary>
		/// Lays out the link text first, with its font pushed on mMifCharacterStyleStack and popped
		/// afterwards, and sets mPoppedStyle. Because of this order, a malformed or media link
		/// still keeps its text; only the marker is skipped. The URL scheme then picks an external
		/// or local marker.
		/// </summary>
		protected void ProcessHyperlink (
			IBox box,
			string href
			)
		{
			string fontName = AcquireFontName (box.CachedStyle);
			mMifCharacterStyleStack.Push (fontName);
			ProcessTopicLayoutChildNodes (box);
			mMifCharacterStyleStack.Pop ();
			mPoppedStyle = true;

			// A link that parses to an empty Url gets a warning naming the topic file and no
			// marker.
			Url absPath = new Url (href, UrlParseOptions.NoTransform, UriKind.RelativeOrAbsolute);
			if (absPath.IsEmpty)
			{
				Url topicUrl = new Url (box.SourceElement.OwnerDocument.BaseURI, UrlParseOptions.NoTransform, UriKind.RelativeOrAbsolute);
				topicUrl.Fragment = String.Empty;

				LogEntry entry = new LogEntry ();
				entry.ErrorID = 40027;
				entry.Subsystem = mSubsystemUIString;
				entry.Message = string.Format (
					LocalizedStrings.Get (12, "Malformed hyperlink: \"{0}\" in topic: {1}. It will be skipped for now."),
					href,
					topicUrl.ToFileSystemPath ()
					);
				entry.File = topicUrl.ToFileSystemPath ();
				LogWarning (entry);
				return;
			}

			// Links handled by the Mimic or Echo clients only produce a warning; their text,
			// already laid out above, stays in the output.
			if (MimicCompilerClient.HandlesLink (absPath))
			{
				Url topicUrl = new Url (box.SourceElement.OwnerDocument.BaseURI, UrlParseOptions.NoTransform, UriKind.RelativeOrAbsolute);
				topicUrl.Fragment = String.Empty;

				LogEntry entry = new LogEntry ();
				entry.ErrorID = 40002;
				entry.Subsystem = mSubsystemUIString;
				entry.Message = string.Format (
					LocalizedStrings.Get (45, "Mimic Movie link: \"{0}\" in topic: {1}. This should be conditionalized out for Print targets."),
					href,
					topicUrl.ToFileSystemPath ()
					);
				entry.File = topicUrl.ToFileSystemPath ();
				LogWarning (entry);
				return;
			}

			if (EchoCompilerClient.HandlesLink (absPath))
			{
				Url topicUrl = new Url (box.SourceElement.OwnerDocument.BaseURI, UrlParseOptions.NoTransform, UriKind.RelativeOrAbsolute);
				topicUrl.Fragment = String.Empty;

				LogEntry entry = new LogEntry ();
				entry.ErrorID = 40001;
				entry.Subsystem = mSubsystemUIString;
				entry.Message = string.Format (
					LocalizedStrings.Get (46, "Echo Audio link: \"{0}\" in topic: {1}. This should be conditionalized out for Print targets."),
					href,
					topicUrl.ToFileSystemPath ()
					);
				entry.File = topicUrl.ToFileSystemPath ();
				LogWarning (entry);
				return;
			}

			// Only these exact lowercase schemes count as external, because string.Equals is
			// ordinal. Any other value, including relative topic paths, goes to
			// ProcessLocalHyperlink.
			if (absPath.Scheme.Equals ("javascript") ||
				 absPath.Scheme.Equals ("https") ||
				 absPath.Scheme.Equals ("http") ||
				 absPath.Scheme.Equals ("file") ||
				 absPath.Scheme.Equals ("ftp") ||
				 absPath.Scheme.Equals ("gopher") ||
				 absPath.Scheme.Equals ("mailto")
				)
			{
				ProcessExternalHyperlink (box, absPath);
			}
			else
			{
				ProcessLocalHyperlink (box, absPath);
			}
		}

		/// <summary>
		/// Works like the XRef path in ProcessCrossReference, but uses the link-marker map,
		/// AddTopicLinkMarker and mPendingLinkMarkers. It writes a hypertext Marker instead of an
		/// XRef. The marker is inserted before the line's last String child, as in
		/// ProcessExternalHyperlink.
		/// </summary>
		protected void ProcessLocalHyperlink (
			IBox box,
			IUrl absPath
			)
		{
			int index = mCurrentParaLine.AquireLastChildByTagName ("String").ComputeChildIndex ();
			MifNode markerNode = mCurrentChapter.CreateNode ("Marker");
			mCurrentParaLine.InsertChild (index, markerNode);

			if (!String.IsNullOrEmpty (absPath.PlainPath))
			{
				absPath = absPath.ToAbsolute (box.Layout.BoxDocument.SourceUrl.ToFolder ());
			}
			// As with cross-references, the target gets one link marker. It is added now if the
			// topic's start paragraph exists, or queued only for a whole-topic URL without a
			// fragment.
			if (!mUrl2LinkMarkerMap.ContainsKey (absPath))
			{
				MifNode paraNode = null;
				if (mTopic2StartParagraphMap.TryGetValue (absPath, out paraNode))
				{
					AddTopicLinkMarker (absPath, paraNode);
				}
				else if (String.IsNullOrEmpty (absPath.Fragment))
				{
					mPendingLinkMarkers.Add (absPath.ToUrl ());
				}
			}

			// Cross-topic: MText temporarily holds the absolute URL. That node is queued in
			// mPendingLinks so ResolveLink can rewrite it once the chapters are known.
			if (!String.IsNullOrEmpty (absPath.PlainPath))
			{
				markerNode.AddChild ("MType", (int) MifMarkerType.Hypertext);
				markerNode.AddChild ("MTypeName", "Hypertext");
				MifNode mTextNode = markerNode.AddChild ("MText", absPath.ToString ());

				markerNode.AquireUnique ();

				mPendingLinks.Add (mTextNode);
			}
			else
			{
				// Same-topic: the fragment (leading character dropped) is resolved against the
				// current topic, and the marker uses a "gotolink " command with that name.
				Url topicUrl = new Url (box.Layout.BoxDocument.SourceUrl.ToFileSystemPath (), UrlParseOptions.NoTransform, UriKind.RelativeOrAbsolute);
				topicUrl.Fragment = absPath.Fragment.Substring (1);

				//obtain target marker name
				string markerText = GetTopicMarkerIdentifier (topicUrl);

				markerNode.AddChild ("MType", (int) MifMarkerType.Hypertext);
				markerNode.AddChild ("MTypeName", "Hypertext");
				markerNode.AddChild ("MText", "gotolink " + markerText);

				markerNode.AquireUnique ();
			}
		}

		/// <summary>
		/// Reads numbering, margins and page size from the same computed style of the body proxy,
		/// in that order.
		/// </summary>
		protected void ProcessBodyProxy (Box bodyProxy)
		{
			ProcessPageNumbering (bodyProxy.CachedStyle.Style);
			ProcessPageMargins (bodyProxy.CachedStyle.Style);
			ProcessPageSize (bodyProxy.CachedStyle.Style);
		}

		/// <summary>
		/// Fills the six page-margin fields, which are used elsewhere when pages are laid out. A
		/// missing property falls back to 1.25in for top and bottom, 1in for left and right, and
		/// 0.25in for header and footer. Each string is parsed by Value.
		/// </summary>
		protected void ProcessPageMargins (CssComputedStyle styles)
		{
			string str;

			str = styles.LookupString ("mc-printer-page-margin-top");
			if (str == null) str = "1.25in";

			mPageTopMargin = new Value (str);

			str = styles.LookupString ("mc-printer-page-margin-bottom");
			if (str == null) str = "1.25in";

			mPageBottomMargin = new Value (str);


			str = styles.LookupString ("mc-printer-page-margin-right");
			if (str == null) str = "1in";

			mPageRightMargin = new Value (str);


			str = styles.LookupString ("mc-printer-page-margin-left");
			if (str == null) str = "1in";

			mPageLeftMargin = new Value (str);

			str = styles.LookupString ("mc-printer-page-header-margin");
			if (str == null) str = "0.25in";

			mPageHeaderMargin = new Value (str);

			str = styles.LookupString ("mc-printer-page-footer-margin");
			if (str == null) str = "0.25in";

			mPageFooterMargin = new Value (str);

		}

		protected void ProcessPageNumbering (CssComputedStyle styles)
		{
			bool startOverride = false;
			// When any TOC numbering setting is present, the body's numbering properties are
			// ignored and the book component is left untouched.
			if (this.mTocStartingPageNumber != null || this.mTocPageNumberFormat != null || this.mTocPageNumberingReset != null)
			{
				return;
			}

			// A start value that parses as an int restarts numbering. For example, "5" sets
			// PageNumStart and DStartPage to 5 and turns continuous numbering off in both the book
			// component and the document catalog. A non-numeric value falls through to the
			// Continue branch.
			string startValue = styles.LookupString ("mc-page-number-start-value");
			if (startValue != null)
			{
				int num = -1;
				if (int.TryParse (startValue, out num))
				{
					mCurrentBookComponent.SetChildValue ("PageNumStart", num);
					mCurrentChapter.AquireDocumentCatalog ().SetChildValue ("DStartPage", num);
					mCurrentBookComponent.SetChildStringValue ("PageNumbering", "Restart");
					mCurrentBookComponent.SetChildValue ("ContPageNum", false);
					mCurrentChapter.AquireDocumentCatalog ().SetChildValue ("ContPageNum", false);
					startOverride = true;
				}
			}
			if (!startOverride)
			{
				mCurrentBookComponent.SetChildStringValue ("PageNumbering", "Continue");
				mCurrentBookComponent.SetChildValue ("ContPageNum", true);
				mCurrentChapter.AquireDocumentCatalog ().SetChildValue ("ContPageNum", true);
			}

			// The number format is converted and written in both the restart and continue cases,
			// even when the property is absent.
			string mifNumberFormat = ConvertNumberFormat (styles.LookupString ("mc-page-number-format"));
			mCurrentBookComponent.SetChildStringValue ("PageNumStyle", mifNumberFormat);
			mCurrentChapter.AquireDocumentCatalog ().SetChildStringValue ("DPageNumStyle", mifNumberFormat);
		}

		/// <summary>
		/// Sets mPageHeight and mPageWidth, then writes DPageSize to the chapter as "width height".
		/// A named size is lowercased and looked up in the PrinterPageSizes tables, with "letter"
		/// used when the property is absent. "custom" reads the custom height and width properties
		/// instead.
		/// </summary>
		protected void ProcessPageSize (CssComputedStyle styles)
		{
			string pageSize = styles.LookupString ("mc-printer-page-size");
			if (pageSize == null)
			{
				pageSize = "letter";
			}
			else
			{
				pageSize = pageSize.ToLower ();
			}
			if (pageSize != "custom")
			{
				PrinterPageSizes sizes = new PrinterPageSizes ();
				mPageHeight = new Value (sizes.Heights [pageSize]);
				mPageWidth = new Value (sizes.Widths [pageSize]);
			}
			else
			{
				mPageHeight = new Value (styles.LookupString ("mc-printer-page-custom-height"));
				mPageWidth = new Value (styles.LookupString ("mc-printer-page-custom-width"));
			}

			string orientation = styles.LookupString ("mc-printer-page-orientation");
			if (orientation == null)
			{
				orientation = "portrait";
			}
			else
			{
				orientation = orientation.ToLower ();
			}
			// Landscape swaps the two values, so a page W wide and H high becomes H wide and W
			// high. The orientation test is case-insensitive because of the ToLower above.
			if (orientation == "landscape")
			{
				Value tempWidth = mPageHeight;
				mPageHeight = mPageWidth;
				mPageWidth = tempWidth;
			}

			mCurrentChapter.SetDocumentString ("DPageSize", mPageWidth.ToString () + " " + mPageHeight.ToString ());
		}

		/// <summary>
		/// Left empty. Concept lists are built by ProcessConceptProxies, which GenerateFinalTarget1
		/// calls.
		/// </summary>
		protected override void GenerateFinalOutputConcepts ()
		{
		}

		/// <summary>
		/// Fills concept proxies once all topics are compiled. For each proxy topic that became a
		/// chapter, its processed copy is reloaded and laid out again to find proxy boxes with
		/// mc-proxy "concepts". For each such box, paragraph styles and an XRef format are set up.
		/// The placeholder node whose value matches the box's conceptProxyHolder attribute is then
		/// replaced by the generated list.
		/// </summary>
		protected void ProcessConceptProxies ()
		{
			if (TopicsWithConceptsProxies.Count == 0)
			{
				return;
			}
			// The terms are sorted once, so every proxy lists them in the same order.
			mConceptTerms.Sort ();
			foreach (IUrl proxyTopicUrl in TopicsWithConceptsProxies.Values)
			{
				// Lookups use ToPathOnly, so a fragment in the proxy URL doesn't matter. Topics
				// without a chapter are skipped.
				if (mTopic2ChapterMap.ContainsKey (proxyTopicUrl.ToPathOnly ()))
				{
					IUrl copiedTopic = ProcessedTopicCopies [proxyTopicUrl.ToPathOnly ()];

					XmlDocument xDocument = new XmlDocument ();
					xDocument.Load (copiedTopic.ToFileSystemPath ());
					// The compiler is disposed once its proxy boxes have been handled.
					using (BoxDocumentCompiler compiler = CreateBoxDocumentCompiler (xDocument))
					{
						foreach (IBox box in compiler.BoxLayout.ProxyBoxes)
						{
							if (box.GetStyle ().LookupString ("mc-proxy", null) != "concepts")
							{
								continue;
							}

							mConceptTermStyle = GetInheritedStyle (box, "p", "Concept", CssSkipLocalStyle.Yes);
							mConceptTermPgfName = "ConceptTermStyle";
							AddPgfFormat (mConceptTermStyle, mConceptTermPgfName, true);

							mConceptContextStyle = GetInheritedStyle (box, "p", "ConceptContext", CssSkipLocalStyle.Yes);
							mConceptTextPgfName = "ConceptTextStyle";
							AddPgfFormat (mConceptContextStyle, mConceptTextPgfName, true);

							mConceptProxyChapter = mTopic2ChapterMap [proxyTopicUrl.ToPathOnly ()];

							mConceptXrefFormat = "conceptXrefFormat";
							AssureXrefFormat (mConceptProxyChapter, mConceptXrefFormat);

							string holderName = "conceptProxyHolder";
							List<MifNode> lstPlaceholders = CollectPlaceholders (mConceptProxyChapter, holderName);
							string mcConceptProxyIndex = XmlNodeWrapper.GetAttributeString (box.SourceElement, holderName, null, true, null, true);
							// Only the first placeholder with a matching value is filled. The
							// break stops the search after that placeholder has been removed.
							foreach (MifNode currPH in lstPlaceholders)
							{
								if (currPH.Value == mcConceptProxyIndex)
								{
									mConceptParaHolder = currPH;
									GenerateConceptsMarkup ();
									mConceptParaHolder.Parent.RemoveChild (mConceptParaHolder);
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Inserts the concept list right after mConceptParaHolder. Each term gets a paragraph,
		/// followed by one cross-reference paragraph per marker recorded for it. Every new Para is
		/// inserted after prevNode, which keeps the order term A, A's links, term B, and so on.
		/// Terms without a map entry are skipped.
		/// </summary>
		protected void GenerateConceptsMarkup ()
		{
			MifNode prevNode = mConceptParaHolder;
			MifNode parent = mConceptParaHolder.Parent;
			for (int i = 0; i < mConceptTerms.Count; ++i)
			{
				string strCurrKey = mConceptTerms [i];
				List<MifNode> topicLinks;
				if (mConcept2BookmarkMap.TryGetValue (strCurrKey, out topicLinks))
				{

					//generate concept term markup (highest in hierarchy)
					MifNode conTermNode = mConceptProxyChapter.CreateNode (MifConst.Para_Tag);
					MifNode paraLine = conTermNode.AquireChildByTagName (MifConst.ParaLine_Tag, true);

					MifNode conTermPgfTag = mConceptProxyChapter.CreateNode (
						MifConst.PgfTag_Tag,
						mConceptTermPgfName,
						ValueType.String
						);
					conTermNode.PrependChild (conTermPgfTag);

					parent.InsertChild (prevNode.ComputeChildIndex () + 1, conTermNode);

					// Terms that contain symbols go through OutputSymbolText, followed by a font
					// reset on the term's line. Other terms are appended as Unicode text.
					string processedConTerm = FixWhitespace (strCurrKey);
					if (DoesContainSymbol (processedConTerm))
					{ // bullets and such
						OutputSymbolText (processedConTerm);
						paraLine.AppendFont (String.Empty);
					}
					else
					{ // non-symbols
						paraLine.AppendUnicodeString (processedConTerm);
					}

					prevNode = conTermNode;

					//generate properly indent bookmark markup
					foreach (MifNode currNode in topicLinks)
					{
						// The MText value set by ProcessConcept must contain ':'. The text before
						// the first ':' is the bookmark name, which gets the suffix again in
						// XRefSrcText.
						int index = currNode.Value.IndexOf (':');
						string bookmarkName = currNode.Value.Substring (0, index);

						//generate target carrier paragraph hook
						MifNode paraNode = mConceptProxyChapter.CreateNode (MifConst.Para_Tag);
						paraLine = paraNode.AquireChildByTagName (MifConst.ParaLine_Tag, true);

						MifNode pgfTag = mConceptProxyChapter.CreateNode (
							MifConst.PgfTag_Tag,
							mConceptTextPgfName,
							ValueType.String
							);
						paraNode.PrependChild (pgfTag);

						parent.InsertChild (prevNode.ComputeChildIndex () + 1, paraNode);

						//generate cross-reference to marker
						MifNode xRefNode = paraLine.AddChild ("XRef");
						xRefNode.AddChild ("XRefName", mConceptXrefFormat);
						xRefNode.AddChild ("XRefSrcText", bookmarkName + MifConst.XRef_Marker_Suffix);

						// XRefSrcFile stays empty when the marker is in the proxy chapter itself.
						// Otherwise it gets "<c>" plus the marker document's file name, converted
						// with MifCharCodeConverter.
						MifNode xRefSrcFileNode = xRefNode.AddChild ("XRefSrcFile", "");
						if (!mConceptProxyChapter.SourceUrl.EqualsPlainNoCase (currNode.Document.SourceUrl))
						{
							string docFileName = "<c>" + currNode.Document.SourceUrl.GetFileNameAndExtension ();
							xRefSrcFileNode.Value = MifCharCodeConverter.ToFrameMakerString (docFileName);
						}

						paraLine.AddChild ("XRefEnd");

						prevNode = paraNode;
					}
				}
			}
		}

		/// <summary>
		/// Records each key of the term attribute, split by StringList, as a concept. A key seen
		/// for the first time gets a map entry and is added to mConceptTerms. Every key, duplicates
		/// included, gets its own cross-reference marker prepended to the current paragraph's first
		/// ParaLine. Its MText node is kept so GenerateConceptsMarkup can point at it and tell
		/// which document holds it.
		/// </summary>
		protected void ProcessConcept (IBox box)
		{
			AssureChapter (box);
			AssureParagraph (box);

			string termWord = XmlNodeWrapper.GetAttributeString (box.SourceElement, "term", null, true, null, true);
			if (String.IsNullOrEmpty (termWord))
			{
				return;
			}

			var keys = new StringList (termWord, 'K', false);
			foreach (string key in keys)
			{
				List<MifNode> topicLinks;
				if (!mConcept2BookmarkMap.TryGetValue (key, out topicLinks)) // topic no in list yet
				{
					topicLinks = new List<MifNode> ();
					mConcept2BookmarkMap.Add (key, topicLinks);
					mConceptTerms.Add (key);
				}

				MifNode bookmarkNode = mCurrentPara.Document.CreateNode ("Marker");
				bookmarkNode.AquireUnique ();

				bookmarkNode.AddChild (MifConst.MType_Tag, (int) MifMarkerType.CrossRef);

				// Names come from a running counter: for example, mNextConceptId 7 gives
				// "_Concept7" plus the marker suffix, and the counter moves to 8.
				string uniqueBookmarkName = String.Format ("_Concept{0}", mNextConceptId++);
				MifNode bookmarkText = bookmarkNode.AddChild ("MText", uniqueBookmarkName + MifConst.XRef_Marker_Suffix);

				mCurrentPara.AquireFirstChildByTagName (MifConst.ParaLine_Tag).PrependChild (bookmarkNode);
				topicLinks.Add (bookmarkText);
			}
		}

		/// <summary>
		/// Replaces the chapter's color, condition, font and paragraph catalogs with clones of the
		/// book's. Each clone is made for targetDoc, so its nodes belong to that document. It is
		/// called before each chapter is saved, so all chapters share the book's definitions.
		/// </summary>
		protected void CopyBookCatalogs (MifDocument targetDoc)
		{
			MifNode clrCatalog = mBook.AquireColorCatalog ();
			targetDoc.ReplaceColorCatalog (clrCatalog.CloneNode (targetDoc));

			MifNode cndCatalog = mBook.AquireConditionCatalog ();
			targetDoc.ReplaceConditionCatalog (cndCatalog.CloneNode (targetDoc));

			MifNode fontCatalog = mBook.AquireFontCatalog ();
			targetDoc.ReplaceFontCatalog (fontCatalog.CloneNode (targetDoc));

			MifNode pgfCatalog = mBook.AquirePgfCatalog ();
			targetDoc.ReplacePgfCatalog (pgfCatalog.CloneNode (targetDoc));
		}

		/// <summary>
		/// An empty chapter list stops the build with an exception rather than writing an empty
		/// book.
		/// </summary>
		protected override IUrl GenerateFinalTarget1 ()
		{
			if (mChapters.Count == 0)
			{
				throw new FrameCompilerException (new LogEntry ()
				{
					ErrorID = 40026,
					Subsystem = mSubsystemUIString,
					LongMessage = LocalizedStrings.Get (87, "No content was generated. The Primary TOC is either empty, does not contain links to valid topics, or all content has been conditionalized out.")
				});
			}

			// Proxy and final-section content is generated before pending links and XRefs are
			// patched.
			ProcessFinalToc ();
			ProcessFinalIndex ();
			ProcessFinalGlossary ();
			ProcessListOfProxies ();
			ProcessConceptProxies ();
			ProcessMiniTocProxies ();
			ProcessRelationshipProxies ();

			LogLine(LocalizedStrings.Get(14, "Patching links and page references..."));
			// The progress total is the number of pending links plus pending XRefs. Each resolved
			// node advances it by one, and an abort is checked after each.
			SetProgress2(0, mPendingLinks.Count + mPendingXRefs.Count);
			foreach (MifNode markerTextNode in mPendingLinks)
			{
				ResolveLink(markerTextNode);
				ExecContext.ThrowOnAborted ();
				IncProgress2(1);
			}

			foreach (MifNode xrefSrcFileNode in mPendingXRefs)
			{
				ResolveXRef(xrefSrcFileNode);
				ExecContext.ThrowOnAborted ();
			  IncProgress2(1);
			}

			LogLine(LocalizedStrings.Get(15, "Saving FrameMaker book..."));
			// The book is always saved as MIF next to its source URL. When the output isn't MIF
			// and the book URL ends in fm or book, the MIF is converted, and then the intermediate
			// MIF and its lock file are deleted.
			Url mifUrl = new Url(mBook.SourceUrl);
			mifUrl.Extension = "mif";
			mBook.Save(mifUrl);

			if (DefaultOutputExtension != "mif")
			{
				if (mBookUrl.Extension == "fm" || mBookUrl.Extension == "book")
				{
					mFramePlugin.ConvertToFm (mifUrl, mBookUrl, true, true);
					FileSystem.Shared.DeleteFile (mifUrl);

					Url lockUrl = new Url (mBookUrl.ToFolder (), mBookUrl.GetFileNameAndExtension () + MifConst.Lock_Extension);
					FileSystem.Shared.DeleteFile (lockUrl);

					ExecContext.ThrowOnAborted ();
				}
			}

			LogLine(LocalizedStrings.Get(16, "Saving FrameMaker chapters..."));
			SetProgress2(0, mChapters.Count);
			// Each chapter gets the book catalogs, is saved as MIF, and is converted only if its
			// own URL ends in fm. In that case the MIF and lock files are removed.
			foreach (MifDocument chapter in mChapters)
			{
				CopyBookCatalogs (chapter);

				Url chapterMifUrl = new Url(chapter.SourceUrl);
				chapterMifUrl.Extension = "mif";
				chapter.Save (chapterMifUrl);

				if (chapter.SourceUrl.Extension == "fm")
				{
					mFramePlugin.ConvertToFm (chapterMifUrl, chapter.SourceUrl, true, true);
					FileSystem.Shared.DeleteFile (chapterMifUrl);

					Url lockUrl = new Url (chapter.SourceUrl.ToFolder (), chapter.SourceUrl.GetFileNameAndExtension () + MifConst.Lock_Extension);
					FileSystem.Shared.DeleteFile (lockUrl);
				}

				ExecContext.ThrowOnAborted ();
			  IncProgress2(1);
			}

			if (DefaultOutputExtension != "mif")
			{
				// The book is updated after every chapter has been written and converted.
				mFramePlugin.UpdateBook (mBookUrl);
			}

			//Cleanup backup files if any
			foreach (Url currUrl in FileSystem.Shared.CollectFiles(mBookUrl.ToFolder (), "*" + MifConst.Backup_FM_Extension, FileTreeOperation.DoNotRecurse, HiddenAttributeOperation.Off))
			{
				FileSystem.Shared.DeleteFile (currUrl);
			}

			// With mif output the MIF book and chapters are the output files.
			UrlList fmUrlList = FileSystem.Shared.CollectFiles(mBookUrl.ToFolder(), "*." + (DefaultOutputExtension == "mif" ? "mif" : MifConst.Fm_Extension), FileTreeOperation.DoNotRecurse, HiddenAttributeOperation.Off);
			// Every matching file in the folder is added, not just those written in this run.
			// AppendUnique keeps entries from repeating.
			OutputUrls.AppendUnique(fmUrlList);

			// A PDF is made from the book when the output file ends in pdf or GeneratePdf is set.
			// The PDF takes the output file's name with a pdf extension.
			if (OutputFile.Extension == "pdf" || GeneratePdf)
			{
				Url pdfUrl = new Url (OutputFile);
				pdfUrl.Extension = "pdf";
				LogLine(LocalizedStrings.Get(17, "Converting output to PDF format..."));
				mFramePlugin.ConvertToPdf(mBookUrl, pdfUrl, true);

				ExecContext.ThrowOnAborted ();
			}

			// MIF output returns the book's MIF URL. Any other output returns OutputFile.
			return DefaultOutputExtension == "mif" ? mifUrl : OutputFile;
		}

	  /// <summary>
	  /// With an explicit command, the base viewer is used. Otherwise the file is sent to the
	  /// "default" handler and that call's result is returned.
	  /// </summary>
	  protected override async Task<bool> ViewFinalTargetCoreAsync (IUrl url, string openWithCommand)
		{
			if (openWithCommand != null)
			{
				return await base.ViewFinalTargetCoreAsync (url, openWithCommand);
			}
			return FileSystem.Shared.TrySendFile ("default", url);
		}

		/// <summary>
		/// Resets nextNote to 1 whether or not notes are waiting. If notes were collected, it
		/// appends a block paragraph styled from a generated footnotes-block element, then moves
		/// every collected note paragraph into the current flow and clears the list.
		/// </summary>
		protected void GenerateEndOfNotesBlock (List<MifNode> noteList, ref int nextNote)
		{
			nextNote = 1;
			if (noteList.Count > 0)
			{
				XmlNode block = XmlDocumentWrapper.CreateElement (
					mCurrentRootBox.SourceElement.OwnerDocument,
					TorbeTraConst.FootnotesBlock_Tag
					);
				BoxLayout layout = null;
				// The element is converted to a box only to get a paragraph format name for the
				// block paragraph.
				IBox fnBlock = ConvertXmlToIBox (block.OuterXml, false, ref layout);

				mCurrentTextFlow = mTextFlowStack.Peek ();
				mCurrentPara = mCurrentTextFlow.AppendParagraph ();

				// So the conversion to PgfFormat does not create double pipes in the PgfFormatName after doing the aquire, we will just do this here...
				mCurrentParaLine = mCurrentPara.AquireLastChildByTagName ("ParaLine");

				string footnoteBlockPgfName = AcquirePgfName (fnBlock.NearestBlockBox);
				MifNode fnBlockPgfTag = mCurrentChapter.CreateNode (
					MifConst.PgfTag_Tag,
					footnoteBlockPgfName,
					ValueType.String
					);
				// The PgfTag is inserted as the paragraph's second child.
				mCurrentPara.InsertChild (1, fnBlockPgfTag);
				// The layout is disposed right after the name is taken, since the box isn't used
				// again.
				layout.Dispose ();
				layout = null;

				CloseParagraph ();

				foreach (MifNode note in noteList)
				{
					mCurrentTextFlow.AddChild (note);
				}
				noteList.Clear ();
			}
		}

		/// <summary>
		/// Lays out a note's number and content in new paragraphs at the end of the current flow,
		/// then moves them into notesList for GenerateEndOfNotesBlock. Finally it writes the
		/// in-text note number into the paragraph that held the note. currentNote supplies both
		/// numbers.
		/// </summary>
		protected void ProcessEndOfNote (IBox box, List<MifNode> notesList, int currentNote)
		{
			AssureChapter (box);
			AssureParagraph(box);

			Box boxAsBox = box as Box;

			XmlNode noteNumberNode = boxAsBox.GenerateFootnotePrefixXmlFor (box.SourceElement, currentNote, true);
			noteNumberNode = XmlNodeWrapper.ReplaceName (noteNumberNode, TorbeTraConst.Span_Tag);
			string footnotePosition = TorbeTraConst.FootnoteBlock_Tag;
			// The inherited mc-footnote-position picks an endnote block when it is "endnote"; any
			// other value gives a footnote block.
			if (box.CachedStyle.Style.LookupFullyInheritedString ("mc-footnote-position") == "endnote")
			{
				footnotePosition = TorbeTraConst.EndnoteBlock_Tag;
			}
			XmlNode footnoteBlockNode = XmlDocumentWrapper.CreateElement (
				box.SourceElement.OwnerDocument,
				footnotePosition
				);
			// A deep clone is conditioned, so the source element itself is not changed.
			XmlNode clone = box.SourceElement.CloneNode (true);

			base.ConditionApplyer.ApplyConditions (clone);

			// The block's content is the generated number span followed by the note's conditioned
			// children.
			footnoteBlockNode.InnerXml = noteNumberNode.OuterXml + clone.InnerXml;
			BoxLayout layout = null;
			IBox fnBlock = ConvertXmlToIBox (footnoteBlockNode.OuterXml, false, ref layout);

			mCurrentTextFlow = mTextFlowStack.Peek ();
			mCurrentPara = mCurrentTextFlow.AppendParagraph ();

			// So the conversion to PgfFormat does not create double pipes in the PgfFormatName after doing the aquire, we will just do this here...
			mCurrentParaLine = mCurrentPara.AquireLastChildByTagName ("ParaLine");

			string footnoteBlockPgfName = AcquirePgfName (fnBlock.NearestBlockBox);
			MifNode fnBlockPgfTag = mCurrentChapter.CreateNode (
				MifConst.PgfTag_Tag,
				footnoteBlockPgfName,
				ValueType.String
				);
			mCurrentPara.InsertChild (1, fnBlockPgfTag);
			// startNode is the paragraph holding the note number. The move below counts from it.
			MifNode startNode = mCurrentPara;
			ProcessTopicLayoutChildNodes (fnBlock);
			layout.Dispose ();
			layout = null;

			// Remove the paragraph in the note block from the main text
			XmlNodeList paragraphList = XmlNodeWrapper.LookupChildren(footnoteBlockNode, "p");
			// The note's paragraphs are moved out of the text flow into notesList: startNode (the
			// number) and one per p child after it. The loop stops early at the end of the flow.
			// Without p children, only startNode is moved.
			if (paragraphList.Count > 0)
			{
				MifNode current = startNode;
				for (int numParagraph = paragraphList.Count + 1; numParagraph > 0; --numParagraph)
				{
					if (current == null)
					{
						break;
					}
					MifNode next = current.GetNextSibling ();
					current.Parent.RemoveChild (current);
					notesList.Add (current);
					current = next;
				}
			}
			else
			{
				startNode.Parent.RemoveChild (startNode);
				notesList.Add (startNode);
			}

			// With the note paragraphs gone, the last Para in the flow is again the one where the
			// note occurred.
			mCurrentPara = mCurrentTextFlow.AquireLastChildByTagName ("Para");
			mCurrentParaLine = mCurrentPara.AquireLastChildByTagName ("ParaLine");

			// The second prefix call (false argument) gives the reference number shown in the
			// running text.
			noteNumberNode = boxAsBox.GenerateFootnotePrefixXmlFor (box.SourceElement, currentNote, false);
			noteNumberNode = XmlNodeWrapper.ReplaceName (noteNumberNode, TorbeTraConst.Span_Tag);
			footnoteBlockNode = XmlDocumentWrapper.CreateElement (
				box.SourceElement.OwnerDocument,
				HtmlConst.P_Tag
				);
			footnoteBlockNode.InnerXml = noteNumberNode.OuterXml;

			// The inner XML is converted with the second argument set to true. It is laid out into
			// the current paragraph line rather than a new paragraph.
			fnBlock = ConvertXmlToIBox (footnoteBlockNode.InnerXml, true, ref layout);
			ProcessTopicLayoutChildNodes (fnBlock);
			layout.Dispose ();
			layout = null;

			mCurrentPara = mCurrentTextFlow.AquireLastChildByTagName ("Para");
			mCurrentParaLine = mCurrentPara.AquireLastChildByTagName ("ParaLine");
		}
	}
}
