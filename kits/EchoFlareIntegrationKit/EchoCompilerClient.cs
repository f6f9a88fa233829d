using TELTATRO.CoreKit;

namespace TELTATRO.EchoFlareIntegrationKit
{
    /// <summary>
    /// Audio links, which printed output cannot play.
    /// </summary>
    public static class EchoCompilerClient
    {
        /// <summary>True when the link names an audio file.</summary>
        public static bool HandlesLink(IUrl url)
        {
            return url.HasExtensionIn("mp3;wav;wma;ogg;m4a;aac");
        }
    }
}
