using TELTATRO.CoreKit;

namespace TELTATRO.CatapultCompilerKit
{
    /// <summary>
    /// What the build knows of one source file: whether it is excluded and the file it is output as.
    /// </summary>
    public class FilePath
    {
        public FilePath(IUrl url, bool isExcluded)
        {
            Url = url;
            IsExcluded = isExcluded;
        }

        public IUrl Url { get; }

        /// <summary>The file written for this one (e.g. a resized image), or null.</summary>
        public FilePath OutputFile { get; set; }

        /// <summary>The file that links to this one point at, or null.</summary>
        public FilePath OutputLink { get; set; }

        /// <summary>True when the target's excluded conditions leave the file out of the build.</summary>
        public bool IsExcluded { get; }
    }
}
