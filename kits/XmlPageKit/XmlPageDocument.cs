using System;
using System.Collections.Generic;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlPageKit
{
    /// <summary>
    /// A page layout (.flpgl): &lt;CatapultPageLayout&gt; holding &lt;Page Name Type Width Height&gt;
    /// elements, each with &lt;Frame Name Flow Left Top Width Height&gt; elements whose content is
    /// XHTML.
    /// </summary>
    public class XmlPageDocument : IDisposable
    {
        public XmlPageDocument()
        {
            Pages = new List<PageXmlPageObject>();
        }

        public IUrl SourceUrl { get; private set; }

        public List<PageXmlPageObject> Pages { get; }

        /// <summary>Reads the pages of the layout file.</summary>
        public void Load(IUrl url)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(url.ToFileSystemPath());
            SourceUrl = url;
            Pages.Clear();
            foreach (XmlElement page in doc.DocumentElement.GetElementsByTagName("Page"))
            {
                Pages.Add(new PageXmlPageObject(this, page, "Page" + (Pages.Count + 1)));
            }
        }

        /// <summary>The reference (name) of the first page of the type, or null.</summary>
        public string FindPageType(string pageType)
        {
            PageXmlPageObject page = Pages.Find(p => String.Equals(p.Type, pageType, StringComparison.OrdinalIgnoreCase));
            return page?.Name;
        }

        /// <summary>The page with the reference (name), or null.</summary>
        public PageXmlPageObject FindPage(string pageRef)
        {
            return Pages.Find(p => p.Name == pageRef);
        }

        public void Dispose()
        {
            Pages.Clear();
        }
    }
}
