using System.Collections.Generic;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>A term of the index and its subterms.</summary>
    public class IndexEntry
    {
        internal IndexEntry(string term)
        {
            Term = term;
        }

        public string Term { get; }

        internal Dictionary<string, IndexEntry> Children { get; } = new Dictionary<string, IndexEntry>();
    }
}
