namespace TELTATRO.CoreKit
{
    /// <summary>Options of the Url parsing constructors.</summary>
    public enum UrlParseOptions
    {
        None,
        NoTransform,
        Default
    }
}
