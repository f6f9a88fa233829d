using System.Collections.Generic;
using System.Xml;

namespace TELTATRO.XmlKit
{
    /// <summary>A list of XML nodes.</summary>
    public class CustomXmlNodeList : List<XmlNode>
    {
    }
}
