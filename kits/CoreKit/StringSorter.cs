/*
 * Holds one culture's CompareInfo and the caller's CompareOptions, so every Compare call applies
 * the same sort rules.
 */
using System.Globalization;

namespace TELTATRO.CoreKit
{
    /// <summary>Compares strings by the sort rules of a language (the invariant culture when the language is unknown).</summary>
    public class StringSorter
    {
        private readonly CompareInfo mCompareInfo;
        private readonly CompareOptions mOptions;

        public StringSorter(string language, CompareOptions options)
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            // An unrecognised name throws CultureNotFoundException, which is swallowed so
            // construction does not fail on it; a null or empty name skips the lookup.
            try
            {
                if (!string.IsNullOrEmpty(language))
                {
                    culture = CultureInfo.GetCultureInfo(language);
                }
            }
            catch (CultureNotFoundException)
            {
            }
            mCompareInfo = culture.CompareInfo;
            mOptions = options;
        }

        public int Compare(string x, string y)
        {
            // Negative, zero or positive as x sorts before, equal to or after y.
            return mCompareInfo.Compare(x, y, mOptions);
        }
    }
}
