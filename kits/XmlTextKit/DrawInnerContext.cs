/*
 * Sorts a single UTF-16 character into an Asian script class by fixed code-point ranges, so text
 * output can tell Kana, Hangul and CJK text apart from other text.
 */
namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// Character classification for text output.
    /// </summary>
    public static class DrawInnerContext
    {
        /// <summary>The Asian script of a character by its Unicode block; None for any other.</summary>
        public static LanguageSet GetLanguageSet(char c)
        {
            if ((c >= '\u3040' && c <= '\u30FF') || (c >= '\u31F0' && c <= '\u31FF') || (c >= '\uFF66' && c <= '\uFF9F'))
                return LanguageSet.Kana;
            if ((c >= '\u1100' && c <= '\u11FF') || (c >= '\u3130' && c <= '\u318F') || (c >= '\uA960' && c <= '\uA97F')
                    || (c >= '\uAC00' && c <= '\uD7FF') || (c >= '\uFFA0' && c <= '\uFFDC'))
                return LanguageSet.Hangul;
            // Ranges are inclusive; the half-width and full-width forms block is split three ways:
            // FF00–FF65 here, FF66–FF9F as Kana and FFA0–FFDC as Hangul.
            if ((c >= '\u2E80' && c <= '\u2FDF') || (c >= '\u3000' && c <= '\u303F') || (c >= '\u3100' && c <= '\u312F')
                    || (c >= '\u31A0' && c <= '\u31BF') || (c >= '\u3200' && c <= '\u9FFF') || (c >= '\uF900' && c <= '\uFAFF')
                    || (c >= '\uFE30' && c <= '\uFE4F') || (c >= '\uFF00' && c <= '\uFF65') || (c >= '\uFFE0' && c <= '\uFFEE'))
                return LanguageSet.Cjk;
            // Surrogate halves (D800–DFFF) fall in no range, so a character outside the Basic
            // Multilingual Plane is None even when it is an ideograph.
            return LanguageSet.None;
        }
    }
}
