using System.Globalization;

namespace TELTATRO.XmlKit
{
    /// <summary>Names of languages.</summary>
    public class XmlLanguageManager
    {
        public static XmlLanguageManager Shared { get; } = new XmlLanguageManager();

        /// <summary>The English name of a culture code ("en-us" gives "English (United States)"); the code when unknown.</summary>
        public string GetFullName(string language)
        {
            try
            {
                return CultureInfo.GetCultureInfo(language).EnglishName;
            }
            catch (System.ArgumentException)
            {
                return language;
            }
        }
    }
}
