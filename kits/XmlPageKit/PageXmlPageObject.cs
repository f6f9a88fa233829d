using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace TELTATRO.XmlPageKit
{
    /// <summary>
    /// A page of a page layout: its type (first, normal, left, right), size and flows.
    /// </summary>
    public class PageXmlPageObject
    {
        private readonly Size mSize;

        internal PageXmlPageObject(XmlPageDocument document, XmlElement element, string defaultName)
        {
            Document = document;
            string name = element.GetAttribute("Name");
            Name = name.Length > 0 ? name : defaultName;
            Type = element.GetAttribute("Type");
            mSize = new Size(FrameXmlPageObject.ToPixels(element.GetAttribute("Width"), "8.5in"),
                FrameXmlPageObject.ToPixels(element.GetAttribute("Height"), "11in"));

            Flows = new Dictionary<string, XmlPageFlow>();
            foreach (XmlElement frameElement in element.GetElementsByTagName("Frame"))
            {
                FrameXmlPageObject frame = new FrameXmlPageObject(this, frameElement);
                XmlPageFlow flow;
                if (!Flows.TryGetValue(frame.FlowName, out flow))
                    Flows[frame.FlowName] = flow = new XmlPageFlow(frame.FlowName);
                flow.Frames.Add(frame);
            }
        }

        public XmlPageDocument Document { get; }

        public string Name { get; }

        public string Type { get; }

        /// <summary>Flows by name ("header", "body", "footer").</summary>
        public Dictionary<string, XmlPageFlow> Flows { get; }

        /// <summary>The page in pixels (96 dpi).</summary>
        public Rectangle GetViewRectangle()
        {
            return new Rectangle(Point.Empty, mSize);
        }

        /// <summary>The displayed page in pixels (96 dpi): the page size.</summary>
        public Rectangle GetDisplayRect()
        {
            return new Rectangle(Point.Empty, mSize);
        }
    }
}
