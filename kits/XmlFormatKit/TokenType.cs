namespace TELTATRO.XmlFormatKit
{
    /// <summary>
    /// Kind of a format token.
    /// </summary>
    public enum TokenType
    {
        /// <summary>End of the format.</summary>
        End,
        /// <summary>The ':' that ends a leading series prefix ("H:").</summary>
        CommandSeparator,
        /// <summary>Literal text.</summary>
        Text,
        /// <summary>A command in braces ("{page}"), braces included.</summary>
        Command
    }
}
