using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// A parsed stylesheet: its rules in source order (those of @media blocks carry the medium)
    /// and its @import requests, which <see cref="CssStylesheetsCache"/> resolves.
    /// </summary>
    public class CssStylesheet
    {
        static readonly Regex sComments = new Regex(@"/\*.*?\*/|<!--|-->", RegexOptions.Singleline);
        static readonly Regex sImport = new Regex(@"^@import\s+(?:url\(\s*(['""]?)(.*?)\1\s*\)|(['""])(.*?)\3)\s*(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        CssStylesheet(IUrl sourceUrl)
        {
            SourceUrl = sourceUrl;
            Rules = new List<CssSelectorRule>();
            ImportRequests = new List<KeyValuePair<string, string>>();
            Imports = new List<KeyValuePair<CssStylesheet, string>>();
        }

        /// <summary>The URL the sheet was loaded from; null for a sheet made from text only (a user-agent sheet).</summary>
        public IUrl SourceUrl { get; }

        /// <summary>One rule per selector, in source order.</summary>
        public List<CssSelectorRule> Rules { get; }

        /// <summary>The @import requests: href and media (null for all).</summary>
        internal List<KeyValuePair<string, string>> ImportRequests { get; }

        /// <summary>The imported sheets with their media, filled by the stylesheets cache.</summary>
        internal List<KeyValuePair<CssStylesheet, string>> Imports { get; }

        /// <summary>Parses stylesheet text; @import requests are kept for the cache to resolve.</summary>
        public static CssStylesheet Parse(string text, IUrl sourceUrl)
        {
            CssStylesheet sheet = new CssStylesheet(sourceUrl);
            sheet.ParseBlock(sComments.Replace(text ?? "", " "), null);
            return sheet;
        }

        void ParseBlock(string text, string medium)
        {
            int pos = 0;
            while (pos < text.Length)
            {
                int stop = CssHelpers.IndexOfTopLevel(text, pos, "{;}");
                if (stop < 0)
                    break;
                string prelude = text.Substring(pos, stop - pos).Trim();
                pos = stop + 1;
                if (text[stop] != '{')
                {
                    Match import = sImport.Match(prelude);
                    if (import.Success && medium == null)
                    {
                        string media = import.Groups[5].Value.Trim();
                        ImportRequests.Add(new KeyValuePair<string, string>(import.Groups[2].Success ? import.Groups[2].Value : import.Groups[4].Value,
                            media.Length > 0 ? media : null));
                    }
                    continue;
                }
                int close = CssHelpers.IndexOfTopLevel(text, pos, "}");
                if (close < 0)
                    close = text.Length;
                string body = text.Substring(pos, close - pos);
                pos = close + 1;
                if (prelude.StartsWith("@media", StringComparison.OrdinalIgnoreCase))
                    ParseBlock(body, prelude.Substring(6).Trim());
                else if (!prelude.StartsWith("@") && prelude.Length > 0)
                {
                    CssRulesetItem ruleset = new CssRulesetItem();
                    ruleset.Parse(body);
                    foreach (string selector in prelude.Split(','))
                        if (selector.Trim().Length > 0)
                            Rules.Add(new CssSelectorRule(selector, ruleset, medium));
                }
            }
        }
    }
}
