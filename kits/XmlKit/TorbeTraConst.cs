namespace TELTATRO.XmlKit
{
    /// <summary>Names of the TorbeTra: namespace.</summary>
    public static class TorbeTraConst
    {
        /// <summary>Namespace URI that topics bind to the TorbeTra prefix.</summary>
        public static readonly string NamespaceUri = "urn:teltatro:torbetra";
        /// <summary>Block that holds end-of-topic/section/chapter/book notes.</summary>
        public static readonly string FootnotesBlock_Tag = "TorbeTra:footnotesBlock";
        /// <summary>Wrapper of one footnote.</summary>
        public static readonly string FootnoteBlock_Tag = "TorbeTra:footnoteBlock";
        /// <summary>Wrapper of one endnote.</summary>
        public static readonly string EndnoteBlock_Tag = "TorbeTra:endnoteBlock";
        /// <summary>Inline element (the note number).</summary>
        public static readonly string Span_Tag = "TorbeTra:span";
    }
}
