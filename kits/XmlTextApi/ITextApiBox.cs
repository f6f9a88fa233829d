using System.Xml;

namespace TELTATRO.XmlTextApi
{
    /// <summary>
    /// The public view of a layout box: the XML it was made from.
    /// </summary>
    public interface ITextApiBox
    {
        /// <summary>The element of the box (for a text box, the element that holds the text).</summary>
        XmlNode SourceElement { get; }
    }
}
