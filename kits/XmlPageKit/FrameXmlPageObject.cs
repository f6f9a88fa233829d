using System;
using System.Drawing;
using System.Xml;
using TELTATRO.CssKit;

namespace TELTATRO.XmlPageKit
{
    /// <summary>
    /// A frame of a page: its place on the page and its XHTML content.
    /// </summary>
    public class FrameXmlPageObject
    {
        private readonly Rectangle mRectangle;

        internal FrameXmlPageObject(PageXmlPageObject page, XmlElement element)
        {
            Page = page;
            Element = element;
            string flow = element.GetAttribute("Flow");
            FlowName = (flow.Length > 0 ? flow : element.GetAttribute("Name")).ToLowerInvariant();
            mRectangle = new Rectangle(ToPixels(element.GetAttribute("Left"), "0"), ToPixels(element.GetAttribute("Top"), "0"),
                ToPixels(element.GetAttribute("Width"), "0"), ToPixels(element.GetAttribute("Height"), "0"));
        }

        public PageXmlPageObject Page { get; }

        /// <summary>The Frame element; its children are the frame's content.</summary>
        public XmlElement Element { get; }

        /// <summary>Lower-case flow name (the Flow attribute, else the frame's Name).</summary>
        public string FlowName { get; }

        /// <summary>The frame in pixels (96 dpi), relative to the page.</summary>
        public Rectangle GetViewRectangle()
        {
            return mRectangle;
        }

        internal static int ToPixels(string length, string defaultLength)
        {
            Value value = new Value(String.IsNullOrEmpty(length) ? defaultLength : length);
            return value.IsNumber ? (int)Math.Round(value.GetPixelValue()) : 0;
        }
    }
}
