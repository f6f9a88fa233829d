/*
 * Maps lower-case paper size names to width and height strings, kept in two dictionaries under the
 * same keys; the values stay CSS lengths in inches or millimetres, not pixels.
 */
using System.Collections.Generic;

namespace TELTATRO.XmlPageKit
{
    /// <summary>
    /// Named paper sizes (lower-case names, as mc-printer-page-size gives them).
    /// </summary>
    public class PrinterPageSizes
    {
        public PrinterPageSizes()
        {
            Widths = new Dictionary<string, string>();
            Heights = new Dictionary<string, string>();
            Add("letter", "8.5in", "11in");
            Add("legal", "8.5in", "14in");
            Add("executive", "7.25in", "10.5in");
            Add("tabloid", "11in", "17in");
            // Ledger is tabloid turned sideways: the same two lengths with width and height
            // swapped.
            Add("ledger", "17in", "11in");
            Add("a3", "297mm", "420mm");
            Add("a4", "210mm", "297mm");
            Add("a5", "148mm", "210mm");
            Add("b4", "250mm", "353mm");
            Add("b5", "176mm", "250mm");
        }

        public Dictionary<string, string> Heights { get; }

        public Dictionary<string, string> Widths { get; }

        /// <summary>
        /// Sets both maps under one key, so every name has a width and a height; a repeated name
        /// overwrites.
        /// </summary>
        private void Add(string name, string width, string height)
        {
            Widths[name] = width;
            Heights[name] = height;
        }
    }
}
