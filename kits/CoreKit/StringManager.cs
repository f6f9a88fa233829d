using System;

namespace TELTATRO.CoreKit
{
    /// <summary>Localized strings. No translation tables ship, so every lookup gives the caller's text.</summary>
    public class StringManager
    {
        public static string Get(Type key, int id, string s)
        {
            return s;
        }

        public static string Get(StringList langs, Type key, int id, string s)
        {
            return s;
        }

        /// <summary>The text in the source language.</summary>
        public static string GetSL(Type key, int id, string s)
        {
            return s;
        }
    }
}
