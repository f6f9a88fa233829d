using TELTATRO.CoreKit;

namespace TELTATRO.MimicFlareIntegrationKit
{
    /// <summary>
    /// Movie links, which printed output cannot play.
    /// </summary>
    public static class MimicCompilerClient
    {
        /// <summary>True when the link names a movie file.</summary>
        public static bool HandlesLink(IUrl url)
        {
            return url.HasExtensionIn("mov;mp4;avi;wmv;swf;mpg;mpeg;webm");
        }
    }
}
