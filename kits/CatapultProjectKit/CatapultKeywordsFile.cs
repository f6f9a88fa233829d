using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// The index terms met in the topics, as a tree of level paths ("Animals:Dogs" is Dogs
    /// under Animals).
    /// </summary>
    public class CatapultKeywordsFile
    {
        private readonly IndexEntry mRoot = new IndexEntry(null);

        /// <summary>Number of entries at all levels.</summary>
        public int Count { get; private set; }

        /// <summary>The entry of a level path, or null when it is not in the index.</summary>
        public IndexEntry FindEntry(StringList levels)
        {
            return Walk(levels, false);
        }

        /// <summary>The entry of a level path, created with its missing parents.</summary>
        public IndexEntry AquireEntry(StringList levels)
        {
            return Walk(levels, true);
        }

        private IndexEntry Walk(StringList levels, bool create)
        {
            if (levels.Count == 0)
                return null;
            IndexEntry entry = mRoot;
            foreach (string level in levels)
            {
                IndexEntry child;
                if (!entry.Children.TryGetValue(level, out child))
                {
                    if (!create)
                        return null;
                    entry.Children[level] = child = new IndexEntry(level);
                    Count++;
                }
                entry = child;
            }
            return entry;
        }
    }
}
