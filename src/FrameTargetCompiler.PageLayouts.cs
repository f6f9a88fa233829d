/*
 * Builds the MIF page structure for a chapter: master pages, a body page, text rects and text
 * flows, taken from a page layout document, from a template page's proxy boxes, or from fixed
 * defaults, plus helpers for condition tags. ProcessPageLayout and ProcessMasterPage put off their
 * work by storing it in pending fields while no chapter exists. Otherwise they build one master
 * page per page type, each with a body text rect and optional header and footer rects. Header and
 * footer content is written by pushing a flow on mTextFlowStack, pointing mCurrentTextFlow and
 * mPendingTextRectId at it, processing, and popping. Each builder ends by leaving the body page's
 * flow pushed and current, so later content lands there, and all share mNextId for text rect IDs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultCompilerKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.MifKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlPageKit;
using TELTATRO.XmlTextKit;
using TELTATRO.XmlTextKit.Tables.Xml;
using TELTATRO.CommonInterfacesKit;

namespace TELTATRO.CatapultCompilerFrameKit
{
	public partial class FrameTargetCompiler : PrinterBasedTargetCompiler
	{
		#region header/footer methods
		/// <summary>
		/// Converts the frame's view rectangle from pixels to millimetres and joins the values as
		/// "left top width height", the order the ShapeRect and BRect values written by AddTextRect
		/// use. The page argument is not read.
		/// </summary>
		private string GetFooterShapeRect(PageXmlPageObject page, FrameXmlPageObject frame)
		{
			Rectangle rect = frame.GetViewRectangle();

			Value top = new Value(string.Format("{0} px", rect.Top)).ToUnit(Unit.Mm);
			Value left = new Value(string.Format("{0} px", rect.Left)).ToUnit(Unit.Mm);
			Value width = new Value(string.Format("{0} px", rect.Width)).ToUnit(Unit.Mm);
			Value height = new Value(string.Format("{0} px", rect.Height)).ToUnit(Unit.Mm);

			string ret = string.Format("{0} {1} {2} {3}", left.ToString(), top.ToString(), width.ToString(), height.ToString());

			return ret;
		}

		/// <summary>
		/// Picks which page types of the layout document to turn into master pages for the
		/// requested starting type, in the order they will be built. The type name is matched
		/// without regard to case. For example, "first" with first, left and right pages present
		/// gives first, right, left; "normal" with only a right page gives right. If nothing
		/// matched, including for an unknown type name, a normal page is the only fallback, so an
		/// empty list means the document has no usable page type.
		/// </summary>
		private StringList GetPageTypesToProcess(XmlPageDocument pageLayoutDoc, string pageType)
		{
			StringList ret = new StringList();

			bool firstPageExists = (pageLayoutDoc.FindPageType("first")
											 != null);
			bool normalPageExists = (pageLayoutDoc.FindPageType("normal")
											  != null);
			bool leftPageExists = (pageLayoutDoc.FindPageType("left")
											!= null);
			bool rightPageExists = (pageLayoutDoc.FindPageType("right")
											 != null);

			// A first page is followed by its continuation pages: a left/right pair wins over
			// normal, and normal wins over a single side.
			if (string.Compare(pageType, "first", true) == 0) {
				if (firstPageExists)
					ret.Add("first");

				if (rightPageExists && leftPageExists) {
					ret.Add("right");
					ret.Add("left");
				} else if (normalPageExists) {
					ret.Add("normal");
				} else if (rightPageExists) {
					ret.Add("right");
				} else if (leftPageExists) {
					ret.Add("left");
				}
			} else if (string.Compare(pageType, "normal", true) == 0) {
				if (normalPageExists)
					ret.Add("normal");
				else if (rightPageExists)
					ret.Add("right");
			} else if (string.Compare(pageType, "left", true) == 0) {
				if (leftPageExists)
					ret.Add("left");
				if (rightPageExists)
					ret.Add("right");
			} else if (string.Compare(pageType, "right", true) == 0) {
				if (rightPageExists)
					ret.Add("right");
				if (leftPageExists)
					ret.Add("left");
			}

			// Catches requests such as "left" when the document only defines a normal page.
			if (ret.Count == 0) {
				if (normalPageExists)
					ret.Add("normal");
			}

			return ret;
		}

		/// <summary>
		/// Builds master pages from a page layout document and then the body page that receives the
		/// following content. Sets DTwoSides and DParity on the chapter document.
		/// </summary>
		protected void CreateCustomPageLayouts(XmlPageDocument pageLayoutDoc, string pageType)
		{
			string firstPageSize = null;
			// A missing type is treated as a request for normal pages.
			if (pageType == null)
				pageType = "normal";
			StringList pageTypes = GetPageTypesToProcess(pageLayoutDoc, pageType);

			// No matching page types: fall back to the default letter layout and clear the pending
			// and previous layout so it is not applied again.
			if (pageTypes.Count == 0) {
				//should only have the default custom page layout for the doc here
				CreateDefaultMasterPage();
				mPendingPageLayout = null;
				mPreviousPageLayout = null;
				mPendingPageType = null;
				return;
			}

			bool foundFirstPage = false;
			bool foundLeftPage = false;
			bool foundRightPage = false;
			foreach (string key in pageTypes) {
				string pageRef = pageLayoutDoc.FindPageType(key);
				// FindPageType gives a page reference, and FindPage resolves it to the page object
				// whose named flows are read below.
				PageXmlPageObject page = pageLayoutDoc.FindPage(pageRef);

				XmlPageFlow headerFlow = null;
				page.Flows.TryGetValue("header", out headerFlow);
				XmlPageFlow footerFlow = null;
				page.Flows.TryGetValue("footer", out footerFlow);

				XmlPageFlow bodyFlow = null;
				page.Flows.TryGetValue("body", out bodyFlow);

				// Pages without a body flow produce no master page at all, so they do not count
				// toward the first, left or right flags.
				if (bodyFlow != null) {
					ProcessPageFlows(page, bodyFlow, headerFlow, footerFlow);
					string pageTag = null;

					// Create a master page
					MifNode pageNode = mCurrentChapter.CreateNode("Page");					
					// A "normal" page is emitted as the right master page, so it also counts
					// toward two-sided output.
					if (key == "first") {
						pageTag = "First";
						foundFirstPage = true;
						pageNode.AddValueChild("PageType", "OtherMasterPage");
					} else if (key == "right" || key == "normal") {
						pageTag = "Right";
						pageNode.AddValueChild("PageType", "RightMasterPage");
						foundRightPage = true;
					} else if (key == "left") {
						pageTag = "Left";
						pageNode.AddValueChild("PageType", "LeftMasterPage");
						foundLeftPage = true;
					}
					pageNode.AddChild("PageTag", pageTag);
					mCurrentChapter.AddPage(pageNode);

					//layout for header/footers
					string shapeRectPt = GetBodyShapeRect();
					// Each master page takes consecutive IDs from mNextId: body rect first, then
					// header and footer rects when present.
					int bodyShapeId = mNextId++;
					AddTextRect(shapeRectPt, pageNode, bodyShapeId);
					// The body rect is computed only from the page margins, so the first value
					// kept here sizes the body page's text rect after the loop.
					if (firstPageSize == null) {
						firstPageSize = shapeRectPt;
					}
					string headerShapeRectPt = null;
					int headerShapeId = 0;
					if (headerFlow != null) {
						// Only the first frame of a header or footer flow is used for its rect.
						FrameXmlPageObject headerFrame = headerFlow.Frames[0];
						headerShapeRectPt = GetHeaderShapeRect(page, headerFrame);
						headerShapeId = mNextId++;
						AddTextRect(headerShapeRectPt, pageNode, headerShapeId);
					}
					string footerShapeRectPt = null;
					int footerShapeId = 0;
					if (footerFlow != null) {
						FrameXmlPageObject footerFrame = footerFlow.Frames[0];
						footerShapeRectPt = GetFooterShapeRect(page, footerFrame);
						footerShapeId = mNextId++;
						AddTextRect(footerShapeRectPt, pageNode, footerShapeId);
					}
					// The master page's body flow is tagged and starts with a paragraph bound to
					// the body rect, which ties it to that text rect.
					AddTextFlow(bodyShapeId, true, true);

					if (headerFlow != null) {
						// Header and footer flows are untagged. While a flow is pushed, content
						// produced by ProcessHeaderFooterFlow goes into it and is bound to its
						// rect through mPendingTextRectId; popping afterwards keeps the stack
						// level.
						MifNode headerFlowNode = AddTextFlow(headerShapeId, false, false);
						mTextFlowStack.Push(headerFlowNode);
						mCurrentTextFlow = headerFlowNode;
						mPendingTextRectId = headerShapeId.ToString();
						ProcessHeaderFooterFlow(page, headerFlow);
						mTextFlowStack.Pop();
					}

					if (footerFlow != null) {
						MifNode footerFlowNode = AddTextFlow(footerShapeId, false, false);
						mTextFlowStack.Push(footerFlowNode);
						mCurrentTextFlow = footerFlowNode;
						mPendingTextRectId = footerShapeId.ToString();
						ProcessHeaderFooterFlow(page, footerFlow);
						mTextFlowStack.Pop();
					}
				}

			}

			// The body page uses the First background when a first master page was built,
			// otherwise Default.
			string bodyPageType = "Default";
			if (foundFirstPage)
				bodyPageType = "First";
			MifNode bodyPageNode = AddPage("BodyPage", "");
			bodyPageNode.AddChild("PageBackground", bodyPageType);

			int bodyTextRectId = mNextId++;
			AddTextRect(firstPageSize, bodyPageNode, bodyTextRectId);
			// This body flow is left on the stack and set as current; the next content written by
			// the compiler goes into it.
			MifNode bodyTextFlow = AddTextFlow(bodyTextRectId, true, false);
			mTextFlowStack.Push(bodyTextFlow);
			mCurrentTextFlow = bodyTextFlow;
			mPendingTextRectId = bodyTextRectId.ToString();

			// Two-sided output is set only when both a left and a right (or normal) master page
			// were built.
			if (foundRightPage && foundLeftPage)
				mCurrentChapter.SetDocumentBool("DTwoSides", true);
			else
				mCurrentChapter.SetDocumentBool("DTwoSides", false);

			//set the starting page parity from the requested page type
			if (string.Compare(pageType, "left", true) == 0) {
				// The starting parity is left only for a requested "left" type, matched without
				// regard to case; anything else, including null, starts on a right page.
				mCurrentChapter.SetDocumentString("DParity", "FirstLeft");
			} else {
				//assume right
				mCurrentChapter.SetDocumentString("DParity", "FirstRight");
			}
		}

		/// <summary>
		/// Handles a page layout reference for the current chapter. A missing file only logs
		/// warning 40014, and an excluded file only logs a line, with a path relative to the
		/// project base in cloud builds. A null layout is allowed: it means the default master
		/// page.
		/// </summary>
		protected void ProcessPageLayout(IUrl pageLayout, string pageType)
		{
			if ((pageLayout != null) && !pageLayout.DoesFileExist()) {
				LogEntry entry = new LogEntry();
				entry.ErrorID = 40014;
				entry.Subsystem = mSubsystemUIString;
				entry.Message = LocalizedStrings.Get(21, "Page Layout file does not exist.");
				entry.File = pageLayout.ToFileSystemPath();
				this.LogWarning(entry);
			} else if ((pageLayout != null) && !this.IncludeInBuild(pageLayout)) {
				string message = String.Format(LocalizedStrings.Get(2, "Excluded from output:{0}."), this.IsCloudBuild ? pageLayout.ToRelative(this.Project.BaseUrl).ToString() : pageLayout.ToString());
				this.LogLine(message);
			} else {
				// Without a chapter yet, a non-null layout and its type are kept as pending so
				// they can be applied once a chapter exists; a null layout is simply dropped.
				if (mCurrentChapter == null) {
					if (pageLayout != null) {
						mPendingPageLayout = pageLayout;
						mPendingPageType = pageType;
					}
					return;

				}

				using (XmlPageDocument pageLayoutDoc = new XmlPageDocument()) {
					if (pageLayout != null) {
						// Preview mode loads the layout from its source location; otherwise the
						// copy at the output location is loaded.
						IUrl actualPageLayout = (this.InPreviewMode) ? pageLayout : GetOutputUrl(pageLayout);
						pageLayoutDoc.Load(actualPageLayout);
					}
					// A null layout or one with no pages gets the default master page, and the
					// pending and previous layout state is cleared.
					if (pageLayout == null || pageLayoutDoc.Pages.Count == 0) {
						CreateDefaultMasterPage();
						mPendingPageLayout = null;
						mPreviousPageLayout = null;
						mPendingPageType = null;
						return;
					}
					CreateCustomPageLayouts(pageLayoutDoc, pageType);
				}

				// Recorded only after custom layouts were built; the default paths above return
				// before this and leave it null.
				mPreviousPageLayout = pageLayout;
			}
		}

		/// <summary>
		/// Processes a header or footer proxy's children with mProcessingHeaderFooter set, so code
		/// reached from ProcessTopicLayoutChildNodes can tell it is writing header or footer
		/// content. The paragraph is closed afterwards, before the caller pops the header or footer
		/// flow.
		/// </summary>
		protected void ProcessHeaderFooterProxy(IBox box)
		{
			mProcessingHeaderFooter = true;
			ProcessTopicLayoutChildNodes(box);
			mProcessingHeaderFooter = false;

			CloseParagraph();
		}

		/// <summary>
		/// Lays out one header or footer flow of a page layout with the master and branding
		/// stylesheets and the target medium, then sends only the root's body box through
		/// ProcessHeaderFooterProxy. If there is no body box, nothing is written to the pushed
		/// flow. The renderer is disposed when done.
		/// </summary>
		protected void ProcessHeaderFooterFlow(PageXmlPageObject page, XmlPageFlow flow)
		{
			using (PageFlowRenderer renderer = new PageFlowRenderer(flow, this, mMasterStylesheet, mBrandingStylesheet, null, StylesheetsCache, null)) {
				renderer.LayoutSettings.Medium = base.Medium;

				renderer.Layout();

				if (renderer.BoxLayout.RootBox.BodyBox != null) {
					ProcessHeaderFooterProxy(renderer.BoxLayout.RootBox.BodyBox);
				}
			}
		}

		/// <summary>
		/// Appends to the given list, in layout order, every header proxy, footer proxy and body
		/// proxy box of the layout. The list is not cleared first.
		/// </summary>
		void GetProxyBoxes(BoxLayout layout, List<Box> boxes)
		{
			foreach (Box box in layout.Boxes) {
				if (box.UsedDisplayType == CssDisplayType.MDocHeaderProxy
						|| box.UsedDisplayType == CssDisplayType.MDocFooterProxy
						|| box.SourceName == "TorbeTra:bodyProxy") {
					boxes.Add(box);
				}
			}
		}

		/// <summary>
		/// Body text rect from the current margins: left margin, top margin, then the page width
		/// less both side margins and the height less top and bottom margins. For a 612 pt by 792
		/// pt page with 1 in (72 pt) side margins and 1.25 in (90 pt) top and bottom margins, that
		/// is 468 pt by 612 pt.
		/// </summary>
		string GetBodyShapeRect()
		{
			Value textWidth = new Value((mPageWidth.GetPointValue() - mPageLeftMargin.GetPointValue() - mPageRightMargin.GetPointValue()), Unit.Pt);
			Value textHeight = new Value((mPageHeight.GetPointValue()
											 - mPageTopMargin.GetPointValue()
											 - mPageBottomMargin.GetPointValue()),
										 Unit.Pt);
			string bodyShapeRect = String.Format("{0} {1} {2} {3}",
												 mPageLeftMargin.ToString(),
												 mPageTopMargin.ToString(),
												 textWidth.ToString(),
												 textHeight.ToString());
			return bodyShapeRect;
		}

		/// <summary>
		/// Header rect spans the text width and runs from the header margin down to the top margin.
		/// With a 0.25 in (18 pt) header margin and a 90 pt top margin it starts 18 pt from the top
		/// and is 72 pt tall.
		/// </summary>
		string GetHeaderShapeRect()
		{
			Value textWidth = new Value((mPageWidth.GetPointValue()
											 - mPageLeftMargin.GetPointValue()
											 - mPageRightMargin.GetPointValue()),
										Unit.Pt);

			// The header starts at the header margin and ends at the top margin.
			Value headerHeight = new Value((mPageTopMargin.GetPointValue() - mPageHeaderMargin.GetPointValue()), Unit.Pt);
			string headerShapeRect = String.Format("{0} {1} {2} {3}",
											mPageLeftMargin.ToString(),
											mPageHeaderMargin.ToString(),
											textWidth.ToString(),
											headerHeight.ToString());
			return headerShapeRect;
		}

		/// <summary>
		/// Footer rect starts where the body ends (page height minus bottom margin) and is the
		/// bottom margin minus the footer margin tall. On a 792 pt page with a 90 pt bottom margin
		/// and an 18 pt footer margin, it starts at 702 pt and is 72 pt tall, ending 18 pt above
		/// the page edge. The variable named footerHeight holds the top position.
		/// </summary>
		string GetFooterShapeRect()
		{
			Value textWidth = new Value((mPageWidth.GetPointValue() - mPageLeftMargin.GetPointValue() - mPageRightMargin.GetPointValue()), Unit.Pt);
			Value footerHeight = new Value((mPageHeight.GetPointValue() - mPageBottomMargin.GetPointValue()), Unit.Pt);
			Value pageNumTop = new Value((mPageBottomMargin.GetPointValue() - mPageFooterMargin.GetPointValue()), Unit.Pt);

			string footerShapeRect = String.Format("{0} {1} {2} {3}",
											mPageLeftMargin.ToString(),
											footerHeight.ToString(),
											textWidth.ToString(),
											pageNumTop.ToString());
			return footerShapeRect;
		}
		#endregion

		#region MifNode methods
		/// <summary>
		/// Single-column text rect; see the overload below.
		/// </summary>
		protected MifNode AddTextRect(string rectString, MifNode page, int rectId)
		{
			return this.AddTextRect(rectString, page, 1, rectId);
		}

		/// <summary>
		/// Adds a TextRect child to the page with fixed pen, fill, colour, runaround and column
		/// settings. The same rect string is used for both ShapeRect and BRect. TRNext is written
		/// with SetChildValue, so CreateIndexMasterPage can later replace it to chain this rect
		/// into a following one.
		/// </summary>
		protected MifNode AddTextRect(string rectString, MifNode page, int columns, int rectId)
		{
			MifNode textRectNode = page.AddChild("TextRect");
			textRectNode.AddChild("ID", rectId);
			textRectNode.AddChild("Pen", 15);
			textRectNode.AddChild("Fill", 15);
			textRectNode.AddValueChild("PenWidth", "1.0 pt");
			textRectNode.AddChild("Separation", 0);
			textRectNode.AddChild("ObColor", "Black");
			MifNode dashedPatternNode = textRectNode.AddChild("DashedPattern");
			dashedPatternNode.AddValueChild("DashedStyle", "Solid");
			textRectNode.AddValueChild("RunaroundGap", "0.0 pt");
			textRectNode.AddValueChild("RunaroundType", "None");
			textRectNode.AddValueChild("ShapeRect", rectString);
			textRectNode.AddValueChild("BRect", rectString);
			textRectNode.AddChild("TRNumColumns", columns);
			textRectNode.AddValueChild("TRColumnGap", "0.25in");
			textRectNode.AddChild("TRColumnBalance", false);
			textRectNode.AddValueChild("TRSideheadWidth", "1.5in");
			textRectNode.AddValueChild("TRSideheadGap", "0.25in");
			textRectNode.AddValueChild("TRSideheadPlacement", "Left");
			textRectNode.SetChildValue("TRNext", 0);

			return textRectNode;
		}

		/// <summary>
		/// Creates a text flow and appends it to the chapter root. Tagged flows get TFTag "A" and
		/// auto-connect; CreateIndexMasterPage later finds and removes flows by that tag. The flow
		/// ID is only used when includePara is set, as the TextRectID of the first paragraph line,
		/// which binds the flow to that rect.
		/// </summary>
		protected MifNode AddTextFlow(int flowId, bool tagged, bool includePara)
		{
			MifNode textFlowNode = mCurrentChapter.CreateNode("TextFlow");
			if (tagged) {
				textFlowNode.AddChild("TFTag", "A");
				textFlowNode.AddChild("TFAutoConnect", true);
			}
			if (includePara) {
				//make sure the flow starts with a paragraph line bound to its text rect,
				//since the text flow cannot be empty
				MifNode para = textFlowNode.AddChild("Para");
				MifNode paraLine = para.AddChild("ParaLine");
				paraLine.AddChild("TextRectID", flowId);
			}

			mCurrentChapter.RootNode.AddChild(textFlowNode);

			return textFlowNode;
		}

		/// <summary>
		/// Adds a page sized to the current page width and height.
		/// </summary>
		protected MifNode AddPage(string pageType, string pageTag)
		{
			return this.AddPage(pageType, pageTag, mPageWidth, mPageHeight);
		}

		/// <summary>
		/// Creates a page node of the given MIF page type and tag with an explicit "width height"
		/// PageSize, and adds it to the current chapter.
		/// </summary>
		protected MifNode AddPage(string pageType, string pageTag, Value pageWidth, Value pageHeight)
		{
			MifNode page = mCurrentChapter.CreateNode("Page");
			page.AquireUnique();
			page.AddValueChild("PageType", pageType);
			page.AddChild("PageTag", pageTag);
			page.AddValueChild("PageSize", String.Format("{0} {1}", pageWidth.ToString(), pageHeight.ToString()));
			mCurrentChapter.AddPage(page);

			return page;
		}

		#endregion

		#region MifDocument methods

		/// <summary>
		/// Falls back to a one-sided letter layout with a right master page and a body page. Page
		/// numbering continues, in Arabic numerals. It overwrites all page margin and size fields,
		/// so later calls to the shape rect helpers use these defaults.
		/// </summary>
		protected void CreateDefaultMasterPage()
		{
			//default values for page stuff
			//we need to create a BodyPage and a RightMasterPage
			mCurrentBookComponent.AddValueChild("PageNumbering", "Continue");
			mCurrentBookComponent.AddChild("ContPageNum", true);
			mCurrentChapter.AquireDocumentCatalog().SetChildValue("ContPageNum",
																		true);
			mCurrentBookComponent.AddValueChild("PageNumStyle", "Arabic");
			mCurrentChapter.AquireDocumentCatalog().SetChildStringValue("DPageNumStyle",
																		"Arabic");

			mPageTopMargin = new Value("1.25in");
			mPageBottomMargin = new Value("1.25in");
			mPageRightMargin = new Value("1in");
			mPageLeftMargin = new Value("1in");
			mPageHeaderMargin = new Value("0.25in");
			mPageFooterMargin = new Value("0.25in");
			PrinterPageSizes sizes = new PrinterPageSizes();
			mPageHeight = new Value(sizes.Heights["letter"]);
			mPageWidth = new Value(sizes.Widths["letter"]);
			mCurrentChapter.SetDocumentString("DPageSize", mPageWidth.ToString() + " "
																  +
																  mPageHeight.ToString());
			mCurrentChapter.SetDocumentBool("DTwoSides", false);

			MifNode rightPage = AddPage("RightMasterPage", "Right");
			// The text rect is a fixed string, used for both pages; it is not derived from the
			// margin fields set above.
			string pageRect = "1in 1in 6.5in 9in";
			// The right master rect and the body rect take two consecutive IDs from mNextId.
			int rightTextLayout = mNextId;
			AddTextRect(pageRect, rightPage, rightTextLayout);
			mNextId++;

			MifNode bodyPage = AddPage("BodyPage", "");
			bodyPage.AddChild("PageBackground", "Default");
			int bodyTextLayout = mNextId;
			AddTextRect(pageRect, bodyPage, bodyTextLayout);
			mNextId++;

			// The master page flow is bound to its rect; the body flow is left pushed and current
			// so following content lands on the body page.
			AddTextFlow(rightTextLayout, true, true);
			MifNode bodyTextFlow = AddTextFlow(bodyTextLayout, true, false);
			mTextFlowStack.Push(bodyTextFlow);
			mCurrentTextFlow = bodyTextFlow;
			mPendingTextRectId = bodyTextLayout.ToString();
		}

		#endregion

		#region master page methods

		/// <summary>
		/// Reworks the existing master and body pages for an index. On the first master page and on
		/// the body page, a header rect is placed above a multi-column rect, chained through
		/// TRNext, and all "A" flows are rebuilt. The column count comes from mc-column-count,
		/// default 2. A right master page and a page with a PageBackground child, as the builders
		/// above create, must already exist.
		/// </summary>
		protected void CreateIndexMasterPage(IBox indexProxy)
		{
			CssComputedStyle style = indexProxy.CachedStyle.Style;
			int numCols = style.LookupInt("mc-column-count", 2);

			MifNode rightMaster = mCurrentChapter.LookupPageByPageType("RightMasterPage", "Right");

			// Sets the column count on the first text rect of the right master page, and of the
			// left one when it exists.
			MifNode shapeRight = rightMaster.AquireChildByTagName("TextRect", true);
			shapeRight.SetChildValue("TRNumColumns", numCols);

			MifNode shapeLeft = null;
			MifNode leftMaster = mCurrentChapter.LookupPageByPageType("LeftMasterPage", "Left");
			if (leftMaster != null) {
				shapeLeft = leftMaster.AquireChildByTagName("TextRect", true);
				shapeLeft.SetChildValue("TRNumColumns", numCols);
			}

			RectangleF shapeRect = new RectangleF();
			// ShapeRect is read back as numbers and written out below with pt units.
			shapeRight.AquireChildByTagName("ShapeRect", true).GetRectangleFValue(ref shapeRect);

			// The index header height comes from mc-index-header-height, default 0.25 in.
			Value indexHeaderHeight = new Value(style.LookupString("mc-index-header-height", "0.25in"));
			string headerRect = String.Format("{0}pt {1}pt {2}pt {3}",
											  shapeRect.Left,
											  shapeRect.Top,
											  shapeRect.Width,
											  indexHeaderHeight.ToString());
			MifNode headerTextRect = null;

			MifNode firstMaster = mCurrentChapter.LookupPageByPageType("OtherMasterPage", "First");
			// Without a first master page, one is created holding the header rect; otherwise its
			// first text rect is reshaped to the header rect.
			if (firstMaster == null) {
				firstMaster = AddPage("OtherMasterPage", "First");
				headerTextRect = AddTextRect(headerRect, firstMaster, mNextId++);
			} else {
				headerTextRect = firstMaster.AquireChildByTagName("TextRect", true);
				headerTextRect.SetChildStringValue("ShapeRect", headerRect);
			}

			// The header rect's TRNext points at the ID of the column rect added below, so text
			// continues from the header into the columns.
			int cont = mNextId++;
			headerTextRect.SetChildValue("TRNext", cont);

			RectangleF headerRectF = new RectangleF(shapeRect.X,
													shapeRect.Y,
													shapeRect.Width,
													shapeRect.Height);
			float headerHeight = indexHeaderHeight.GetPointValue(100);
			// The column rect is the right master's body rect shifted down by the header height
			// and shortened by the same amount. A 72, 72, 468, 648 pt rect with an 18 pt header
			// gives 72, 90, 468, 630 pt.
			headerRectF.Y += headerHeight;
			headerRectF.Height -= headerHeight;

			string indexRect = String.Format("{0}pt {1}pt {2}pt {3}pt",
											 headerRectF.Left,
											 headerRectF.Top,
											 headerRectF.Width,
											 headerRectF.Height);

			AddTextRect(indexRect, firstMaster, numCols, cont);

			//reuse the body page that carries a background tag
			MifNode bodyPage = null;
			List<MifNode> pages = new List<MifNode>();
			mCurrentChapter.RootNode.CollectChildNodesByTagName("Page", pages);
			// The first page with a PageBackground child is the body page built by
			// CreateDefaultMasterPage or a custom builder.
			foreach (MifNode page in pages) {
				MifNode bg = page.GetChildByTagName("PageBackground");
				if (bg != null) {
					bodyPage = page;
					break;
				}
			}
			// The body page's existing text rect becomes its header rect and is chained to a new
			// column rect with a fresh ID, and the page takes the First background.
			MifNode bodyTextRect = bodyPage.GetChildByTagName("TextRect");
			bodyTextRect.SetChildStringValue("ShapeRect", headerRect);

			cont = mNextId++;
			bodyTextRect.SetChildValue("TRNext", cont);

			bodyPage.SetChildStringValue("PageBackground", "First");

			AddTextRect(indexRect, bodyPage, numCols, cont);

			//remove all our old text flows and start over
			MifNode tf = mCurrentChapter.LookupTextFlowForTFTag("A");
			// Every lookup finds the next remaining "A" flow, so this loop ends once all tagged
			// flows are gone.
			while (tf != null) {
				tf.Parent.RemoveChild(tf);
				tf = mCurrentChapter.LookupTextFlowForTFTag("A");
			}

			int rightMasterID = shapeRight.GetChildIntValue("ID", -1);
			AddTextFlow(rightMasterID, true, true);
			if (shapeLeft != null) {
				int leftMasterID = shapeLeft.GetChildIntValue("ID", -1);
				AddTextFlow(leftMasterID, true, true);
			}
			// With includePara false the ID argument is ignored. The index flow starts in the body
			// page's header rect through mPendingTextRectId and continues into the chained column
			// rect.
			MifNode indexTextFlow = AddTextFlow(1, true, false);
			mTextFlowStack.Push(indexTextFlow);
			mCurrentTextFlow = indexTextFlow;
			int bodyTextRectID = bodyTextRect.GetChildIntValue("ID", -1);
			mPendingTextRectId = bodyTextRectID.ToString();

			// Two-sided output depends only on whether a left master page exists.
			if (leftMaster != null)
				mCurrentChapter.SetDocumentBool("DTwoSides", true);
			else
				mCurrentChapter.SetDocumentBool("DTwoSides", false);
		}

		/// <summary>
		/// Builds First, Right and Left master pages from a template page's proxy boxes, in that
		/// order, then the body page. Only keys with a matching body proxy get a master page.
		/// Header and footer rects come from the page margins. The masterPage argument is not read.
		/// </summary>
		protected void CreateCustomMasterPages(XmlDocument masterPage, List<Box> proxyBoxes)
		{
			/*
				LeftMasterPage
				-Body
				-HFProxy (type = "left")

				RightMasterPage
				-Body
				-HFProxy (type = "right")

				OtherMasterPage
				-Body
				-HFProxy (type = "first")
				*/
			string firstPageSize = null;
			StringList pageTypes = new StringList(new string[] { "First", "Right", "Left" });
			bool foundFirstPage = false;
			bool foundLeftPage = false;
			bool foundRightPage = false;
			foreach (string key in pageTypes) {

				Box bodyPage = null;
				Box headerProxy = null;
				Box footerProxy = null;

				//find them all & store
				foreach (Box box in proxyBoxes) {
					// For each key the first matching header proxy and the first matching footer
					// proxy are kept and later ones skipped, while body proxies are checked every
					// time, so the last matching body wins.
					if ((headerProxy == null) || (box.UsedDisplayType != CssDisplayType.MDocHeaderProxy)) {
						if ((footerProxy == null) || (box.UsedDisplayType != CssDisplayType.MDocFooterProxy)) {
							string headerType = box.CachedStyle.Style.LookupString("mc-header-type");
							// mc-header-type values even, odd and first are lowered and mapped to
							// Left, Right and First; "all" or no value matches every key.
							if (!string.IsNullOrEmpty(headerType)) {
								headerType = headerType.ToLower();
								if (headerType == "even")
									headerType = "Left";
								else if (headerType == "odd")
									headerType = "Right";
								else if (headerType == "first")
									headerType = "First";
							}
							if (box.UsedDisplayType == CssDisplayType.MDocHeaderProxy) {
								if (headerType == "all" || headerType == key || headerType == null) {
									headerProxy = box;
								}
							} else if (box.UsedDisplayType == CssDisplayType.MDocFooterProxy) {
								if (headerType == "all" || headerType == key || headerType == null) {
									footerProxy = box;
								}
							} else {
								// Body proxies use mc-page-type with the same mapping and matching
								// rules.
								string pageType = box.CachedStyle.Style.LookupString("mc-page-type");
								if (!string.IsNullOrEmpty(pageType)) {
									pageType = pageType.ToLower();
									if (pageType == "even")
										pageType = "Left";
									else if (pageType == "odd")
										pageType = "Right";
									else if (pageType == "first")
										pageType = "First";
								}

								if (pageType == "all" || pageType == key || pageType == null) {
									bodyPage = box;
								}
							}
						}
					}
				}
				if (bodyPage != null) {
					//process all the bodies
					if (bodyPage != null) {
						ProcessBodyProxy(bodyPage);
					}

					// Create a master page
					MifNode pageNode = mCurrentChapter.CreateNode("Page");
					if (key == "First") {
						foundFirstPage = true;
						pageNode.AddValueChild("PageType", "OtherMasterPage");
					} else {
						if (key == "Right")
							foundRightPage = true;
						else
							foundLeftPage = true;
						// Right and Left keys become RightMasterPage and LeftMasterPage; First
						// becomes OtherMasterPage.
						pageNode.AddValueChild("PageType", key + "MasterPage");
					}
					pageNode.AddChild("PageTag", key);
					mCurrentChapter.AddPage(pageNode);
					//layout header/footer
					string shapeRectPt = GetBodyShapeRect();
					int bodyShapeId = mNextId++;
					AddTextRect(shapeRectPt, pageNode, bodyShapeId);

					if (firstPageSize == null) {
						firstPageSize = shapeRectPt;
					}
					string headerShapeRectPt = null;
					int headerShapeId = 0;
					if (headerProxy != null) {
						headerShapeRectPt = GetHeaderShapeRect();
						headerShapeId = mNextId++;
						AddTextRect(headerShapeRectPt, pageNode, headerShapeId);
					}
					string footerShapeRectPt = null;
					int footerShapeId = 0;
					if (footerProxy != null) {
						footerShapeRectPt = GetFooterShapeRect();
						footerShapeId = mNextId++;
						AddTextRect(footerShapeRectPt, pageNode, footerShapeId);
					}
					// The remaining steps match CreateCustomPageLayouts: a bound body flow on the
					// master page, header and footer content written into pushed flows, then a
					// body page whose flow stays current.
					AddTextFlow(bodyShapeId, true, true);

					if (headerProxy != null) {
						MifNode headerFlow = AddTextFlow(headerShapeId, false, false);
						mTextFlowStack.Push(headerFlow);
						mCurrentTextFlow = headerFlow;
						mPendingTextRectId = headerShapeId.ToString();
						ProcessHeaderFooterProxy(headerProxy);
						mTextFlowStack.Pop();
					}

					if (footerProxy != null) {
						MifNode footerFlow = AddTextFlow(footerShapeId, false, false);
						mTextFlowStack.Push(footerFlow);
						mCurrentTextFlow = footerFlow;
						mPendingTextRectId = footerShapeId.ToString();
						ProcessHeaderFooterProxy(footerProxy);
						mTextFlowStack.Pop();
					}
				}

			}

			string bodyPageType = "Default";
			if (foundFirstPage)
				bodyPageType = "First";
			MifNode bodyPageNode = AddPage("BodyPage", "");
			bodyPageNode.AddChild("PageBackground", bodyPageType);

			int bodyTextRectId = mNextId++;
			AddTextRect(firstPageSize, bodyPageNode, bodyTextRectId);
			MifNode bodyFlow = AddTextFlow(bodyTextRectId, true, false);
			mTextFlowStack.Push(bodyFlow);
			mCurrentTextFlow = bodyFlow;
			mPendingTextRectId = bodyTextRectId.ToString();

			if (foundRightPage && foundLeftPage)
				mCurrentChapter.SetDocumentBool("DTwoSides", true);
			else
				mCurrentChapter.SetDocumentBool("DTwoSides", false);
		}

		/// <summary>
		/// Builds master pages from a template page. A missing file logs warning 40014's sibling
		/// 40015 and an excluded file logs a line. With no chapter yet the page is kept in
		/// mPendingMasterPage.
		/// </summary>
		protected void ProcessMasterPage(IUrl masterPage)
		{
			if (!masterPage.DoesFileExist()) {
				LogEntry entry = new LogEntry();
				entry.ErrorID = 40015;
				entry.Subsystem = mSubsystemUIString;
				entry.Message = LocalizedStrings.Get(86, "Template page file does not exist.");
				entry.File = masterPage.ToFileSystemPath();
				this.LogWarning(entry);
			} else if (!this.IncludeInBuild(masterPage)) {
				string message = String.Format(LocalizedStrings.Get(2, "Excluded from output:{0}."), this.IsCloudBuild ? masterPage.ToRelative(this.Project.BaseUrl).ToString() : masterPage.ToString());
				this.LogLine(message);
			} else {
				if (mCurrentChapter == null) {
					mPendingMasterPage = masterPage;
					return;
				}

				//this is the easiest way to get all the proxy boxes
				XmlDocument docXmlDocument = new XmlDocument();
				docXmlDocument.Load(masterPage.ToFileSystemPath());
				List<Box> proxyBoxes = new List<Box>();

				using (BoxDocumentCompiler boxDocumentCompiler = this.CreateBoxDocumentCompiler(docXmlDocument)) {
					// The template is laid out fully, with conditions applied, so the proxy boxes
					// are present in the box layout.
					boxDocumentCompiler.LayoutSettings.DoQuickCompilerLayout = false;// For FM output, we need full BoxLayout
					boxDocumentCompiler.LayoutSettings.Medium = base.Medium;
					boxDocumentCompiler.DocumentFormatter = base.DocumentFormatter;
					boxDocumentCompiler.StylesheetOverride = mMasterStylesheet;
					boxDocumentCompiler.DefaultLanguage = base.GetComputedLanguage();
					boxDocumentCompiler.LanguageSkinProvider = this;
					boxDocumentCompiler.ProcessVariables = false;
					boxDocumentCompiler.ConditionTagProvider = base.Project;
					base.StylesheetsCache.ExecContext = base.ExecContext;
					boxDocumentCompiler.StylesheetsCache = base.StylesheetsCache;

					boxDocumentCompiler.Layout(docXmlDocument);
					boxDocumentCompiler.UpdateDocument(this.ConditionApplyer, true);

					//only create a master page/boxes if there is a proxy box
					GetProxyBoxes(boxDocumentCompiler.BoxLayout, proxyBoxes);
					// A template without proxy boxes changes nothing and is not recorded as the
					// previous master page.
					if (proxyBoxes.Count == 0) {
						return;
					}

					// mProcessingMasterPage is set only while the master pages are being built.
					mProcessingMasterPage = true;
					CreateCustomMasterPages(docXmlDocument, proxyBoxes);
					mProcessingMasterPage = false;
				}

				mPreviousMasterPage = masterPage;
			}
		}
		#endregion

		#region condition methods

		/// <summary>
		/// Adds to dest each InCondition child of source whose value dest does not already have.
		/// Values are compared only with dest's conditions as collected before the loop, so
		/// repeated values in source are not checked against each other.
		/// </summary>
		protected void AppendConditions(MifNode source, MifNode dest)
		{
			List<MifNode> conditions = new List<MifNode>();
			source.CollectChildNodesByTagName("InCondition", conditions);

			List<MifNode> destConds = new List<MifNode>();
			dest.CollectChildNodesByTagName("InCondition", destConds);

			foreach (MifNode cond in conditions) {
				bool found = false;
				foreach (MifNode destCond in destConds) {
					if (cond.Value == destCond.Value) {
						found = true;
						break;
					}
				}
				if (!found)
					dest.AddChild(cond);
			}
		}


		/// <summary>
		/// Writes the top condition of mConditionStack into the current paragraph line when
		/// condition tags are preserved and a condition is pending. With more than one stacked
		/// condition an Unconditional marker is added first. Returns whether a condition was
		/// written; the para argument is not read.
		/// </summary>
		protected bool ApplyConditions(MifNode para)
		{
			if (!base.Target.PreserveConditionTags) {
				return false;
			}
			if (!mConditionNeedsToBeSet || mConditionStack.Count == 0) {
				return false;
			}
			if (mConditionStack.Count > 1) {
				mCurrentParaLine.AddChild("Unconditional");
			}
			MifNode cond = mConditionStack.Peek();

			mCurrentParaLine.AddChild(cond);
			return true;
		}

		/// <summary>
		/// Same checks as ApplyConditions, but the top condition is added to the given table row.
		/// The Unconditional marker for a stack deeper than one still goes to the current paragraph
		/// line.
		/// </summary>
		protected void ApplyTableRowConditions(MifNode row)
		{
			if (!base.Target.PreserveConditionTags) {
				return;
			}
			if (!mConditionNeedsToBeSet || mConditionStack.Count == 0) {
				return;
			}
			if (mConditionStack.Count > 1) {
				mCurrentParaLine.AddChild("Unconditional");
			}
			MifNode cond = mConditionStack.Peek();

			row.AddChild(cond);
		}

		/// <summary>
		/// Builds a Conditional node with one InCondition per tag, and defines each tag once in the
		/// book, shown as is, with the project's background colour for it. The name drops the first
		/// dot, so "Set.Tag" becomes "SetTag". Each tag must contain a dot, or the Substring call
		/// fails.
		/// </summary>
		protected MifNode CreateConditionNodeForStringList(StringList localConditions)
		{
			MifNode intersectNode = mBook.CreateNode("Conditional");
			foreach (string tag in localConditions) {
				Color color = base.Project.GetConditionTagBackgroundColor(tag);

				string colorName = AcquireColorName(color);
				int index = tag.IndexOf('.');
				string newTagName = tag.Substring(0, index) + tag.Substring(index + 1);

				MifNode conditionNode = mBook.LookupCondition(newTagName);
				if (conditionNode == null) {
					conditionNode = mBook.CreateNode("Condition");
					conditionNode.AddChild("CTag", newTagName);
					conditionNode.AddValueChild("CState", "CShown");
					conditionNode.AddValueChild("CStyle", "CAsIs");
					conditionNode.AddChild("CColor", colorName);
					mBook.AddCondition(conditionNode);
				}
				intersectNode.AddChild("InCondition", newTagName);
			}
			return intersectNode;
		}

		/// <summary>
		/// Pops conditions down to and including cond, so cond must be on the stack. The closing
		/// Unconditional is written now to the last ParaLine of the current flow's last Para, or is
		/// left for later through mUnconditionalNeedsToBeSet. If conditions remain,
		/// mConditionNeedsToBeSet makes the outer one be applied again.
		/// </summary>
		protected void PopConditionStack(MifNode cond, bool addUnconditional)
		{
			MifNode pop = mConditionStack.Pop();
			while (pop != cond)
				pop = mConditionStack.Pop();
			if (addUnconditional) {
				mCurrentTextFlow.AquireLastChildByTagName("Para")
					.AquireLastChildByTagName("ParaLine")
					.AddChild("Unconditional");
			} else {
				this.mUnconditionalNeedsToBeSet = true;
			}
			if (mConditionStack.Count > 0) {
				this.mConditionNeedsToBeSet = true;
			} else {
				this.mConditionNeedsToBeSet = false;
			}
		}
		#endregion
	}
}
