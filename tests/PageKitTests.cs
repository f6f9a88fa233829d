/*
 * Loads the Main.flpgl page layout from the compilerkit test data and checks the rectangles its
 * pages and frames report. It then lays out one frame's flow with a PageFlowRenderer and checks
 * that the resulting box tree holds the header text.
 */
using System;
using System.Drawing;
using System.IO;
using TELTATRO.CoreKit;
using TELTATRO.XmlPageKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class PageKitTests
    {
        /// <summary>
        /// Each call loads a new document, and the caller disposes it through using.
        /// </summary>
        private static XmlPageDocument Load()
        {
            XmlPageDocument doc = new XmlPageDocument();
            doc.Load(new Url(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "compilerkit", "Content", "Resources", "PageLayouts", "Main.flpgl")));
            return doc;
        }

        [Fact]
        public void PagesAndFramesAreMeasuredInPixels()
        {
            using (XmlPageDocument doc = Load())
            {
                PageXmlPageObject first = doc.FindPage("FirstPage");
                Assert.Equal(new Rectangle(0, 0, 816, 1056), first.GetDisplayRect());
                // This is the first frame of the header flow, as a rectangle in the same units as
                // the page.
                Assert.Equal(new Rectangle(72, 24, 672, 48), first.Flows["header"].Frames[0].GetViewRectangle());
                // A frame without a Flow attribute belongs to the flow named after it.
                Assert.Equal(new Rectangle(96, 96, 624, 864), first.Flows["body"].Frames[0].GetViewRectangle());
                // Only the size is compared here, not the position of the Normal page.
                Assert.Equal(new Size(794, 1123), doc.FindPage("Normal").GetViewRectangle().Size);
            }
        }

        [Fact]
        public void FlowRendererLaysOutTheFrameContent()
        {
            // The renderer gets the header flow and a new stylesheet cache; every other argument
            // is null.
            using (XmlPageDocument doc = Load())
            using (PageFlowRenderer renderer = new PageFlowRenderer(doc.FindPage("FirstPage").Flows["header"], null, null, null, null, new TELTATRO.CssKit.CssStylesheetsCache(), null))
            {
                // The medium is set before Layout so that print rules apply to the frame content.
                renderer.LayoutSettings.Medium = "print";
                renderer.Layout();
                // The body box's source element must hold the header flow's text.
                Assert.Contains("Header", renderer.BoxLayout.RootBox.BodyBox.SourceElement.InnerText);
            }
        }
    }
}
