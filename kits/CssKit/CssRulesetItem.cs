/*
 * Parses declaration text into a case-insensitive property map, splitting on top-level semicolons
 * and removing a trailing !important flag. Declare expands shorthands into their longhands before
 * it stores the shorthand itself, so both forms can be looked up. Set keeps an !important value
 * from being replaced by a later normal one. LookupString and ApplyTo read the map back and keep
 * important and normal declarations apart, so a cascade can apply them in two passes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// A declaration block ("margin-left: auto; color: red"), as in a rule or a style attribute.
    /// Shorthands (margin, padding, border*, font, list-style, background) also set their longhands.
    /// </summary>
    public class CssRulesetItem
    {
        /// <summary>
        /// Matches !important at the end of a value with any spacing or case, so "red ! IMPORTANT"
        /// counts.
        /// </summary>
        static readonly Regex sImportant = new Regex(@"!\s*important\s*$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Used only by the border shorthand, which expands the same parts on every side.
        /// </summary>
        static readonly string[] sSides = { "top", "right", "bottom", "left" };

        readonly Dictionary<string, string> mValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds the names whose stored value came from an !important declaration.
        /// </summary>
        readonly HashSet<string> mImportant = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public CssRulesetItem()
        {
        }

        /// <summary>Adds the declarations of the text (null adds none); later ones win.</summary>
        public void Parse(string text)
        {
            if (text == null)
                return;
            int pos = 0;
            while (pos < text.Length)
            {
                int end = CssHelpers.IndexOfTopLevel(text, pos, ";");
                // Without a separator, the last declaration runs to the end of the text.
                if (end < 0)
                    end = text.Length;
                string declaration = text.Substring(pos, end - pos);
                // Moves past the semicolon; after the last declaration this passes the end of the
                // text and ends the loop.
                pos = end + 1;
                int colon = declaration.IndexOf(':');
                // A declaration with no colon ("color red") or an empty name (":red") is skipped.
                if (colon <= 0)
                    continue;
                // The name is lowercased so the switch in Declare also matches "MARGIN".
                string name = declaration.Substring(0, colon).Trim().ToLowerInvariant();
                string value = declaration.Substring(colon + 1);
                bool important = sImportant.IsMatch(value);
                // The flag is removed before trimming, so a value of only "!important" becomes
                // empty and is dropped.
                value = sImportant.Replace(value, "").Trim();
                if (name.Length > 0 && value.Length > 0)
                    Declare(name, value, important);
            }
        }

        /// <summary>
        /// The declared value of a property, or null. With important true only an !important
        /// declaration counts.
        /// </summary>
        public string LookupString(string property, bool important)
        {
            string value;
            // When important is requested, a normal declaration counts as absent.
            if (important && !mImportant.Contains(property))
                return null;
            return mValues.TryGetValue(property, out value) ? value : null;
        }

        /// <summary>The number of declared properties (longhands of shorthands included).</summary>
        public int Count
        {
            get { return mValues.Count; }
        }

        /// <summary>Copies the normal or the !important declarations into a property map.</summary>
        internal void ApplyTo(Dictionary<string, string> properties, bool important)
        {
            // Existing entries are overwritten, so applying the normal pass first and the
            // important pass second lets important values win.
            foreach (KeyValuePair<string, string> pair in mValues)
                if (mImportant.Contains(pair.Key) == important)
                    properties[pair.Key] = pair.Value;
        }

        void Declare(string name, string value, bool important)
        {
            List<string> parts = CssHelpers.SplitValue(value);
            switch (name)
            {
                case "margin":
                case "padding":
                    SetSides(name + "-{0}", parts, important);
                    break;
                case "border-width":
                case "border-style":
                case "border-color":
                    // Substring(7) drops "border-": "border-width: 1px 2px" sets border-top-width
                    // 1px and border-right-width 2px.
                    SetSides("border-{0}-" + name.Substring(7), parts, important);
                    break;
                case "border":
                    foreach (string side in sSides)
                        SetBorder("border-" + side, parts, important);
                    break;
                case "border-top":
                case "border-right":
                case "border-bottom":
                case "border-left":
                    SetBorder(name, parts, important);
                    break;
                // Only parts that parse as a list style type are used; if several do, the last one
                // wins.
                case "list-style":
                    CssListStyleType type;
                    foreach (string part in parts)
                        if (CssHelpers.TryEnum(part, out type))
                            Set("list-style-type", part, important);
                    break;
                case "background":
                    // Any part that parses as a color sets background-color; other parts are
                    // ignored.
                    foreach (string part in parts)
                        if (!CssHelpers.ParseColor(part).IsEmpty)
                            Set("background-color", part, important);
                    break;
                case "font":
                    SetFont(parts, important);
                    break;
            }
            // The shorthand is also stored under its own name, and unknown properties are stored
            // only through this step.
            Set(name, value, important);
        }

        void Set(string name, string value, bool important)
        {
            // A normal declaration never replaces an !important one, whatever their order.
            if (!important && mImportant.Contains(name))
                return;
            mValues[name] = value;
            if (important)
                mImportant.Add(name);
        }

        void SetSides(string format, List<string> parts, bool important)
        {
            int n = parts.Count;
            // No parts or more than four parts set nothing.
            if (n < 1 || n > 4)
                return;
            Set(string.Format(format, "top"), parts[0], important);
            Set(string.Format(format, "right"), parts[n > 1 ? 1 : 0], important);
            Set(string.Format(format, "bottom"), parts[n > 2 ? 2 : 0], important);
            // Example "1px 2px 3px" (n = 3): top 1px, right 2px, bottom 3px, and left takes index
            // 1, so 2px.
            Set(string.Format(format, "left"), parts[n > 3 ? 3 : n > 1 ? 1 : 0], important);
        }

        void SetBorder(string side, List<string> parts, bool important)
        {
            // Style and width reset to none and medium when the border value omits them; color is
            // set only when a color is given.
            string style = "none";
            string width = "medium";
            CssBorderStyle borderStyle;
            foreach (string part in parts)
            {
                // Each part is tried as a border style, then as a color, and anything else is
                // taken as the width; the last part of each kind wins.
                if (CssHelpers.TryEnum(part, out borderStyle))
                    style = part;
                else if (!CssHelpers.ParseColor(part).IsEmpty)
                    Set(side + "-color", part, important);
                else
                    width = part;
            }
            Set(side + "-style", style, important);
            Set(side + "-width", width, important);
        }

        void SetFont(List<string> parts, bool important)
        {
            string style = "normal", variant = "normal", weight = "normal";
            int i = 0;
            // Leading style, variant and weight keywords are consumed; the first other part (not
            // "normal") is taken as the size.
            for (; i < parts.Count; i++)
            {
                string part = parts[i].ToLowerInvariant();
                if (part == "italic" || part == "oblique")
                    style = part;
                else if (part == "small-caps")
                    variant = part;
                else if (part == "bold" || part == "bolder" || part == "lighter" || Regex.IsMatch(part, "^[1-9]00$"))
                    weight = part;
                else if (part != "normal")
                    break;
            }
            // A size and at least one family part are needed: "bold 12pt" leaves i = 1 = Count -
            // 1, so no longhand is set.
            if (i >= parts.Count - 1)
                return;
            // "12pt/1.5" sets font-size 12pt and line-height 1.5.
            string[] size = parts[i].Split('/');
            Set("font-size", size[0], important);
            if (size.Length > 1)
                Set("line-height", size[1], important);
            // The remaining parts are joined with single spaces to form the family.
            Set("font-family", string.Join(" ", parts.GetRange(i + 1, parts.Count - i - 1)), important);
            // Style, variant and weight are set only once a size and family were found; any of
            // them not given becomes normal.
            Set("font-style", style, important);
            Set("font-variant", variant, important);
            Set("font-weight", weight, important);
        }
    }
}
