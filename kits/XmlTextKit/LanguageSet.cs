namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// Script class of a character: None for non-Asian text.
    /// </summary>
    public enum LanguageSet
    {
        None,
        /// <summary>Han ideographs, CJK symbols and punctuation, bopomofo, full-width forms.</summary>
        Cjk,
        /// <summary>Hiragana and katakana (half-width too).</summary>
        Kana,
        /// <summary>Hangul syllables and jamo.</summary>
        Hangul
    }
}
