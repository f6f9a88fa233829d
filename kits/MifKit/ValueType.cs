namespace TELTATRO.MifKit
{
    /// <summary>
    /// How the value of a <see cref="MifNode"/> is written. The string kinds but UnicodeString are one
    /// kind under several names: a `quoted' string whose special and non-ASCII characters are escaped
    /// on save, the MIF escapes already in it kept.
    /// </summary>
    public enum ValueType
    {
        /// <summary>Written as it is, unquoted: keywords, numbers, measurements (&lt;PgfFIndent 18 pt&gt;).</summary>
        STRING = 0,
        /// <summary>A `quoted' string, escaped on save.</summary>
        String = 1,
        MifString = String,
        PgfTag = String,
        TvString = String,
        Symbol = String,
        /// <summary>A `quoted' string of plain text (topic text, variable values): a backslash too is escaped on save.</summary>
        UnicodeString = 3,
        /// <summary>A `quoted' string that already holds its MIF escapes (symbol-font codes); written as it is.</summary>
        IgnoreEscapeSequences = 2
    }
}
