namespace TELTATRO.CatapultCompilerKit
{
    /// <summary>
    /// Strings shared by the printed-output compilers.
    /// </summary>
    public static class SharedStrings
    {
        /// <summary>Warning for a remote image that could not be fetched ({0} = its path).</summary>
        public static readonly string ExternalImageSkipped = "External image {0} could not be retrieved. It will be skipped in the output.";

        /// <summary>Subsystem name of compiler warnings.</summary>
        public static readonly string Compiler = "Compiler";
    }
}
