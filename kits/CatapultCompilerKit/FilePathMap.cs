using System;
using System.Collections.Generic;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultCompilerKit
{
    /// <summary>
    /// The build's files by URL; the indexer creates the entry of a URL met for the first time.
    /// </summary>
    public class FilePathMap : Dictionary<IUrl, FilePath>
    {
        private readonly Func<IUrl, bool> mIsExcluded;

        /// <param name="isExcluded">Decides IsExcluded of a new entry.</param>
        public FilePathMap(Func<IUrl, bool> isExcluded)
        {
            mIsExcluded = isExcluded;
        }

        public new FilePath this[IUrl url]
        {
            get
            {
                FilePath path;
                if (!TryGetValue(url, out path))
                {
                    path = new FilePath(url, mIsExcluded(url));
                    Add(url, path);
                }
                return path;
            }
        }
    }
}
