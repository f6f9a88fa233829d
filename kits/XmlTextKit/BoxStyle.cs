using System.Drawing;
using System.Xml;
using TELTATRO.CssKit;
using TELTATRO.XmlKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// The style of a box: its computed style with the values the conversion reads resolved
    /// (lengths in pixels against the containing width and the font size).
    /// </summary>
    public class BoxStyle : IInheritedStyle
    {
        readonly CssInheritedStyle mInherited;
        readonly XmlNode mElement;
        BoxBorder mBorder;

        internal BoxStyle(CssComputedStyle style, XmlNode element)
        {
            Style = style;
            mElement = element;
            mInherited = new CssInheritedStyle(style);
        }

        public CssComputedStyle Style { get; }

        public CssTextAlign TextAlign
        {
            get { return mInherited.TextAlign; }
        }

        public float FontSizePoints
        {
            get { return mInherited.FontSizePoints; }
        }

        /// <summary>Width in pixels of the containing box.</summary>
        public float WidthPixels
        {
            get { return mInherited.WidthPixels; }
        }

        public CssListStyleType ListStyleType
        {
            get { return Style.ListStyleType; }
        }

        /// <summary>background-color; Color.Empty when unset.</summary>
        public Color BackgroundColor
        {
            get { return CssHelpers.ParseColor(Style.LookupString("background-color")); }
        }

        public Color Color
        {
            get { return Style.Color; }
        }

        /// <summary>The four border edges.</summary>
        public BoxBorder Border
        {
            get
            {
                if (mBorder == null)
                    mBorder = new BoxBorder(this);
                return mBorder;
            }
        }

        /// <summary>The margins in pixels (0 where unset).</summary>
        public Margin Margin
        {
            get { return GetSides("margin-{0}"); }
        }

        public CssTextTransform TextTransform
        {
            get { return Style.TextTransform; }
        }

        /// <summary>The element's width attribute (a plain number is pixels), else the CSS width; null when neither.</summary>
        public Value UserWidth
        {
            get { return ParseLength(GetAttribute("width")) ?? Style.Width; }
        }

        /// <summary>The element's height attribute (a plain number is pixels), else the CSS height; null when neither.</summary>
        public Value UserHeight
        {
            get { return ParseLength(GetAttribute("height")) ?? Style.Height; }
        }

        /// <summary>mc-auto-number-format, or null when unset or none.</summary>
        public string AutoNumberFormat
        {
            get
            {
                string format = Style.AutoNumberFormat;
                return format == "none" ? null : format;
            }
        }

        /// <summary>The four sides of a property ("padding-{0}") in pixels.</summary>
        internal Margin GetSides(string propertyFormat)
        {
            return new Margin(GetPixels(string.Format(propertyFormat, "left")), GetPixels(string.Format(propertyFormat, "top")),
                GetPixels(string.Format(propertyFormat, "right")), GetPixels(string.Format(propertyFormat, "bottom")));
        }

        /// <summary>A length property in pixels (percentages of the containing width); 0 when unset.</summary>
        internal float GetPixels(string property)
        {
            Value value = new Value(Style.LookupString(property));
            return value.IsNumber ? ToPixels(value, WidthPixels) : 0;
        }

        internal float ToPixels(Value value, float containingPixels)
        {
            return value.GetPointValue(containingPixels, FontSizePoints) / 0.75f;
        }

        /// <summary>An HTML length attribute: a plain number is pixels; null when it is no length.</summary>
        internal static Value ParseLength(string text)
        {
            Value value = new Value(text);
            if (!value.IsNumber)
                return null;
            if (value.Unit == Unit.none)
                value.Unit = Unit.Pixels;
            return value;
        }

        string GetAttribute(string name)
        {
            return XmlNodeWrapper.GetAttributeString(mElement, name);
        }
    }
}
