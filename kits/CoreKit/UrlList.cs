using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
    /// <summary>A list of URLs compared by value.</summary>
    public class UrlList : List<Url>
    {
        public UrlList() { }

        public UrlList(UrlList other) : base(other) { }

        /// <summary>Adds the URL unless an equal one is in the list.</summary>
        public void AddUnique(Url url)
        {
            if (!Contains(url))
            {
                Add(url);
            }
        }

        public void AppendUnique(UrlList other)
        {
            foreach (Url url in other)
            {
                AddUnique(url);
            }
        }
    }
}
