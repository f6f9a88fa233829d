using System.Collections.Generic;

namespace TELTATRO.XmlPageKit
{
    /// <summary>
    /// A named flow of a page and the frames it runs through.
    /// </summary>
    public class XmlPageFlow
    {
        public XmlPageFlow(string name)
        {
            Name = name;
            Frames = new List<FrameXmlPageObject>();
        }

        public string Name { get; }

        public List<FrameXmlPageObject> Frames { get; }
    }
}
