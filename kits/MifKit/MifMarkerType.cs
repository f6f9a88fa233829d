namespace TELTATRO.MifKit
{
    /// <summary>MIF marker types (the &lt;MType n&gt; number).</summary>
    public enum MifMarkerType
    {
        Hypertext = 8,
        CrossRef = 9
    }
}
