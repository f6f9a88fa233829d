namespace TELTATRO.CoreKit
{
    /// <summary>Lists of file extensions (';'-separated, for IUrl.HasExtensionIn).</summary>
    public static class FileExtensions
    {
        /// <summary>Vector formats that are copied as they are: GDI+ cannot measure or resize them.</summary>
        public static readonly string NonNativeVector = "emf;wmf;eps;ps;svg;pdf";
    }
}
