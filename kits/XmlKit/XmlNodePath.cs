/*
 * Builds an element's location by walking up through its ancestors. At each step it counts earlier
 * same-named sibling elements, which gives a 1-based position.
 */
using System.Xml;

namespace TELTATRO.XmlKit
{
    /// <summary>The position of an element in its document, e.g. "/html[1]/body[1]/p[3]".</summary>
    public class XmlNodePath
    {
        private readonly string mPath = "";

        public XmlNodePath(XmlNode node)
        {
            // The walk stops at the first ancestor that is not an element, so a detached element
            // gives only its own step.
            for (XmlNode n = node; n is XmlElement; n = n.ParentNode)
            {
                int index = 1;
                for (XmlNode s = n.PreviousSibling; s != null; s = s.PreviousSibling)
                {
                    if (s is XmlElement && s.Name == n.Name)
                    {
                        index++;
                    }
                }
                mPath = "/" + n.Name + "[" + index + "]" + mPath;
            }
        }

        public override string ToString()
        {
            return mPath;
        }
    }
}
