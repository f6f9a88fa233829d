/*
 * Holds HTML element names as shared constants.
 */
namespace TELTATRO.XmlKit
{
    /// <summary>HTML element names.</summary>
    public static class HtmlConst
    {
        public static readonly string P_Tag = "p";
    }
}
