/*
 * Holds the declarations cascaded onto one element and answers typed lookups over them. Each
 * lookup reads the element's own dictionary and moves to the parent style when the property is
 * absent and inherited by name, or is set to "inherit"; CssComputedStylesheet computes the
 * parent's style before the child's. The typed getters turn the resulting text into enums through
 * CssHelpers.ToEnum, into colours through ParseColor and into lengths through Value. Font size is
 * resolved against the ancestors and cached per instance, and the box width is derived from it and
 * from the parent's box width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// The cascaded properties of one element. Lookups of inherited properties (color, font-*,
    /// text-*, list-style-*, line-height, ..., the mc-printer-page-*, mc-page-number-* and
    /// mc-footnote-* properties) fall back on the parent element's style.
    /// </summary>
    public class CssComputedStyle
    {
        /// <summary>
        /// Any property starting with one of these counts as inherited, e.g. "font-size" or
        /// "text-align"; "font" has no hyphen, so the "font" shorthand matches too.
        /// </summary>
        static readonly string[] sInheritedPrefixes = { "font", "text-", "list-style", "mc-printer-page-", "mc-page-number-", "mc-footnote-" };
        /// <summary>
        /// Compared ignoring case, so "Color" is inherited just like "color".
        /// </summary>
        static readonly HashSet<string> sInherited = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "color", "line-height", "letter-spacing", "word-spacing", "visibility", "white-space", "direction",
            "orphans", "widows", "quotes", "caption-side", "border-collapse", "border-spacing", "empty-cells",
            "mc-hyphenate", "mc-reference-separator"
        };
        /// <summary>
        /// Absolute keyword sizes in points; they do not depend on the parent's size.
        /// </summary>
        static readonly Dictionary<string, float> sFontSizes = new Dictionary<string, float>
        {
            { "xx-small", 7.2f }, { "x-small", 9f }, { "small", 10.667f }, { "medium", 12f },
            { "large", 14.4f }, { "x-large", 18f }, { "xx-large", 24f }
        };

        /// <summary>
        /// Declared values as written: possibly quoted or "inherit". Keys ignore case because both
        /// constructors are given case-insensitive dictionaries.
        /// </summary>
        readonly Dictionary<string, string> mProperties;
        /// <summary>
        /// Filled on the first FontSizePoints read and never cleared; no shown member changes
        /// mProperties or Parent after construction.
        /// </summary>
        float? mFontSizePoints;

        /// <summary>
        /// The dictionary is stored, not copied, so a later change by the caller would show in
        /// lookups but not in an already cached font size.
        /// </summary>
        internal CssComputedStyle(CssComputedStylesheet stylesheet, XmlNode element, CssComputedStyle parent, Dictionary<string, string> properties)
        {
            Stylesheet = stylesheet;
            Element = element;
            Parent = parent;
            mProperties = properties;
        }

        /// <summary>A copy of a style; with inheritParent false it stands alone (nothing is inherited).</summary>
        public CssComputedStyle(CssComputedStyle source, bool inheritParent)
            : this(source.Stylesheet, source.Element, inheritParent ? source.Parent : null,
                  new Dictionary<string, string>(source.mProperties, StringComparer.OrdinalIgnoreCase))
        {
        }

        /// <summary>The element the style was computed for.</summary>
        public XmlNode Element { get; }

        public CssComputedStylesheet Stylesheet { get; }

        /// <summary>The style inherited from (the parent element's), or null.</summary>
        public CssComputedStyle Parent { get; }

        /// <summary>The value of a property (unquoted), inherited ones from the parent; null when unset.</summary>
        public string LookupString(string property)
        {
            string value = LookupOwn(property);
            // An absent property goes to the parent only when it is inherited; an explicit
            // "inherit" goes to the parent for any property. An absent non-inherited property such
            // as margin-top reaches Unquote(null), which returns null.
            if (value == null ? IsInherited(property) : value.Equals("inherit", StringComparison.OrdinalIgnoreCase))
                return Parent == null ? null : Parent.LookupString(property);
            return CssHelpers.Unquote(value);
        }

        public string LookupString(string property, string defaultValue)
        {
            return LookupString(property) ?? defaultValue;
        }

        /// <summary>The value of the property, else the parent's value (inherited or not).</summary>
        public string LookupInheritedString(string property)
        {
            // Unlike LookupString, this also reads a non-inherited property one level up:
            // margin-top unset here but set on the parent returns the parent's value. The
            // grandparent is reached only if the property is inherited.
            return LookupString(property) ?? (Parent == null ? null : Parent.LookupString(property));
        }

        /// <summary>The value set on the element or on its nearest ancestor that sets it.</summary>
        public string LookupFullyInheritedString(string property)
        {
            return CssHelpers.Unquote(LookupFullyInheritedRaw(property));
        }

        public string LookupFullyInheritedString(string property, string defaultValue)
        {
            return LookupFullyInheritedString(property) ?? defaultValue;
        }

        /// <summary>The value set on the element or its nearest ancestor, as an expression; null when unset.</summary>
        public CssExpressionItem LookupFullyInherited(string property)
        {
            return CssExpressionItem.Parse(LookupFullyInheritedRaw(property));
        }

        public int LookupInt(string property, int defaultValue)
        {
            int result;
            // Text that is not a whole integer, such as "2.5", or an unset property gives the
            // default.
            return int.TryParse(LookupString(property), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>True for "true" or "yes", false for "false" or "no", else false.</summary>
        public bool LookupBool(string property)
        {
            return LookupBool(property, false);
        }

        public bool LookupBool(string property, bool defaultValue)
        {
            string value = (LookupString(property) ?? "").ToLowerInvariant();
            // "Yes" gives true, "no" gives false, and any other text such as "maybe" or an unset
            // property gives defaultValue.
            return value == "true" || value == "yes" || (value != "false" && value != "no" && defaultValue);
        }

        /// <summary>mc-heading-level; 0 for no heading.</summary>
        public int HeadingLevel
        {
            get { return LookupInt("mc-heading-level", 0); }
        }

        /// <summary>Proxy when mc-proxy is set, else the display value by name (Inline when unset or unknown).</summary>
        public CssDisplayType DisplayType
        {
            get
            {
                string proxy = LookupString("mc-proxy");
                // Any mc-proxy other than "none" wins over display.
                if (proxy != null && proxy != "none")
                    return CssDisplayType.Proxy;
                return CssHelpers.ToEnum(LookupString("display"), CssDisplayType.Inline);
            }
        }

        public CssListStyleType ListStyleType
        {
            get { return CssHelpers.ToEnum(LookupString("list-style-type"), CssListStyleType.Inherit); }
        }

        /// <summary>mc-auto-number-format, or null.</summary>
        public string AutoNumberFormat
        {
            get { return LookupString("mc-auto-number-format"); }
        }

        public CssAutoNumberPosition AutoNumberPosition
        {
            get { return CssHelpers.ToEnum(LookupString("mc-auto-number-position"), CssAutoNumberPosition.None); }
        }

        public CssVerticalAlign VerticalAlign
        {
            get { return new CssVerticalAlign(CssHelpers.ToEnum(LookupString("vertical-align"), CssVerticalAlignKeyword.Baseline)); }
        }

        /// <summary>The first family of font-family, unquoted; null when unset.</summary>
        public string FontFamily1
        {
            get
            {
                string families = LookupString("font-family");
                // "Arial, serif" gives "Arial". The split ignores quotes, so a comma inside a
                // quoted family name also ends the first family.
                return families == null ? null : CssHelpers.Unquote(families.Split(',')[0].Trim());
            }
        }

        public CssFontWeight FontWeight
        {
            get
            {
                string weight = LookupString("font-weight");
                // "700" becomes "W700" to match the enum member; "750" is not rewritten, and
                // ToEnum rejects it for starting with a digit, giving Inherit.
                if (weight != null && Regex.IsMatch(weight, "^[1-9]00$"))
                    weight = "W" + weight;
                return CssHelpers.ToEnum(weight, CssFontWeight.Inherit);
            }
        }

        public CssFontStyle FontStyle
        {
            get
            {
                string style = LookupString("font-style");
                // oblique has no member of its own, so it maps to Italic here.
                return style == "oblique" ? CssFontStyle.Italic : CssHelpers.ToEnum(style, CssFontStyle.Inherit);
            }
        }

        public CssFontVariant FontVariant
        {
            get { return CssHelpers.ToEnum(LookupString("font-variant"), CssFontVariant.Inherit); }
        }

        public CssTextTransform TextTransform
        {
            get
            {
                string transform = LookupString("text-transform");
                // "capitalize" is mapped explicitly because name matching would not reach
                // CapitalizeAllWords.
                return transform == "capitalize" ? CssTextTransform.CapitalizeAllWords : CssHelpers.ToEnum(transform, CssTextTransform.Inherit);
            }
        }

        public CssDecoration TextDecorationUnderline
        {
            get { return Decoration("underline"); }
        }

        public CssDecoration TextDecorationOverline
        {
            get { return Decoration("overline"); }
        }

        public CssDecoration TextDecorationLineThrough
        {
            get { return Decoration("line-through"); }
        }

        /// <summary>color; Color.Empty when unset.</summary>
        public Color Color
        {
            get { return CssHelpers.ParseColor(LookupString("color")); }
        }

        public Value LetterSpacing
        {
            get { return Length("letter-spacing"); }
        }

        public Value MarginTop
        {
            get { return Length("margin-top"); }
        }

        public Value MarginBottom
        {
            get { return Length("margin-bottom"); }
        }

        public Value MarginRight
        {
            get { return Length("margin-right"); }
        }

        public Value TextIndent
        {
            get { return Length("text-indent"); }
        }

        /// <summary>line-height: a plain number has Unit.none, a percentage Unit.percentage; null for normal.</summary>
        public Value LineHeight
        {
            get { return Length("line-height"); }
        }

        public Value Width
        {
            get { return Length("width"); }
        }

        public Value Height
        {
            get { return Length("height"); }
        }

        public CssCaptionSide CaptionSide
        {
            get { return CssHelpers.ToEnum(LookupString("caption-side"), CssCaptionSide.Inherit); }
        }

        /// <summary>font-size in points, resolved against the parent (keywords, %, em; 12pt at the root).</summary>
        internal float FontSizePoints
        {
            get
            {
                // Computing recurses through every ancestor, so caching keeps repeated reads
                // cheap.
                if (mFontSizePoints == null)
                    mFontSizePoints = ComputeFontSizePoints();
                return mFontSizePoints.Value;
            }
        }

        /// <summary>The width of this element's box in pixels (its width, else the containing width).</summary>
        internal float BoxWidthPixels
        {
            get
            {
                // Recurses up to the root, which uses Value.DefaultWidthPixels as its containing
                // width.
                float containing = Parent != null ? Parent.BoxWidthPixels : Value.DefaultWidthPixels;
                Value width = Width;
                if (width == null)
                    return containing;
                // GetPointValue yields points; dividing by 0.75 converts them to pixels, so 300
                // points give 400 pixels.
                return width.GetPointValue(containing, FontSizePoints) / 0.75f;
            }
        }

        float ComputeFontSizePoints()
        {
            float parentSize = Parent != null ? Parent.FontSizePoints : Value.DefaultFontSizePoints;
            // LookupOwn rather than LookupString: an unset font-size must take the parent's
            // resolved size, not reapply the parent's text. With a parent at 150% of 12, giving
            // 18, an unset child gets 18 rather than 27.
            string text = (LookupOwn("font-size") ?? "").Trim().ToLowerInvariant();
            float size;
            if (sFontSizes.TryGetValue(text, out size))
                return size;
            if (text == "larger" || text == "smaller")
                return text == "larger" ? parentSize * 1.2f : parentSize / 1.2f;
            Value value = new Value(text);
            // Empty text (unset), "inherit" and other non-numeric text fall back to the parent's
            // size.
            if (!value.IsNumber)
                return parentSize;
            // 150% of a 12-point parent gives 18. Other units get the parent's size as the
            // font-size argument, as CSS resolves em in font-size against the parent.
            return value.Unit == Unit.percentage ? parentSize * value.NumberValue / 100 : value.GetPointValue(Value.DefaultWidthPixels, parentSize);
        }

        string LookupOwn(string property)
        {
            string value;
            // Only this element's own raw value: no inheritance and no unquoting.
            return mProperties.TryGetValue(property, out value) ? value : null;
        }

        string LookupFullyInheritedRaw(string property)
        {
            // Walks every ancestor whether or not the property is inherited, skipping "inherit"
            // values; a margin set only on the grandparent is found.
            for (CssComputedStyle style = this; style != null; style = style.Parent)
            {
                string value = style.LookupOwn(property);
                if (value != null && !value.Equals("inherit", StringComparison.OrdinalIgnoreCase))
                    return value;
            }
            return null;
        }

        Value Length(string property)
        {
            string text = LookupString(property);
            Value value = text == null ? null : new Value(text);
            // Null for unset or non-numeric values such as "auto" or "normal", so callers need
            // only test for null.
            return value != null && value.IsNumber ? value : null;
        }

        CssDecoration Decoration(string line)
        {
            // text-decoration is inherited through the "text-" prefix, so an ancestor's value
            // applies here.
            string decoration = LookupString("text-decoration");
            if (decoration == null)
                return CssDecoration.Inherit;
            // "underline overline" gives Line for both of those lines and None for line-through;
            // "none" gives None for all three.
            return CssHelpers.SplitValue(decoration.ToLowerInvariant()).Contains(line) ? CssDecoration.Line : CssDecoration.None;
        }

        static bool IsInherited(string property)
        {
            // Exact names are checked first, then the prefixes, both ignoring case.
            return sInherited.Contains(property) || sInheritedPrefixes.Any(prefix => property.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }
    }
}
