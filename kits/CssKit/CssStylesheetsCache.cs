using System;
using System.Collections.Generic;
using System.IO;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// Loads stylesheets by URL once and resolves their @import rules (relative to the importing sheet).
    /// </summary>
    public class CssStylesheetsCache
    {
        readonly Dictionary<IUrl, CssStylesheet> mSheets = new Dictionary<IUrl, CssStylesheet>();

        /// <summary>Execution context of the run; loading stops when it is aborted.</summary>
        public ExecContext ExecContext { get; set; }

        /// <summary>The sheet of the URL with its imports, loaded on first use; null when it cannot be read
        /// (missing file or resources: entry, or a web URL).</summary>
        public CssStylesheet GetStylesheet(IUrl url)
        {
            CssStylesheet sheet;
            if (mSheets.TryGetValue(url, out sheet))
                return sheet;
            if (ExecContext != null)
                ExecContext.ThrowOnAborted();
            string text = null;
            try
            {
                using (StreamReader reader = new StreamReader(FileSystem.Shared.OpenRead(url)))
                    text = reader.ReadToEnd();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is NotSupportedException)
            {
            }
            sheet = text == null ? null : CssStylesheet.Parse(text, url);
            mSheets[url] = sheet;
            if (sheet != null)
            {
                foreach (KeyValuePair<string, string> request in sheet.ImportRequests)
                {
                    CssStylesheet imported = GetStylesheet(new Url(request.Key).ToAbsolute(url));
                    if (imported != null)
                        sheet.Imports.Add(new KeyValuePair<CssStylesheet, string>(imported, request.Value));
                }
            }
            return sheet;
        }
    }
}
