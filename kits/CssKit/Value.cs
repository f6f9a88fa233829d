using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TELTATRO.CssKit
{
    /// <summary>
    /// A CSS length or number with its unit ("1.25in", "12 px", "150%", "1.2").
    /// </summary>
    public class Value
    {
        /// <summary>Width in pixels that percentages refer to when none is given (6.5in at 96 dpi).</summary>
        public const float DefaultWidthPixels = 624;
        /// <summary>Font size in points that em and ex refer to when none is given (CSS medium).</summary>
        public const float DefaultFontSizePoints = 12;

        static readonly Regex sPattern = new Regex(@"^\s*([+-]?(?:\d+\.?\d*|\.\d+))\s*([a-zA-Z%""]*)\s*$");

        /// <summary>Parses a number with an optional unit; text that is no number gives IsNumber false.</summary>
        public Value(string value)
        {
            Match m = value == null ? Match.Empty : sPattern.Match(value);
            if (!m.Success)
                return;
            Unit unit;
            if (!TryParseUnit(m.Groups[2].Value, out unit))
                return;
            NumberValue = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            Unit = unit;
            IsNumber = true;
        }

        public Value(Value other)
        {
            NumberValue = other.NumberValue;
            Unit = other.Unit;
            IsNumber = other.IsNumber;
        }

        public Value(float number, Unit unit)
        {
            NumberValue = number;
            Unit = unit;
            IsNumber = true;
        }

        public float NumberValue { get; set; }

        public Unit Unit { get; set; }

        /// <summary>True when the text held a number (with or without unit).</summary>
        public bool IsNumber { get; }

        /// <summary>The value converted to another unit (relative units against the defaults).</summary>
        public Value ToUnit(Unit unit)
        {
            float points = GetPointValue();
            return new Value(unit == Unit.none ? points : points / PointsPerUnit(unit, DefaultWidthPixels, DefaultFontSizePoints), unit);
        }

        /// <summary>The value in points; relative units against the default width and font size.</summary>
        public float GetPointValue()
        {
            return GetPointValue(DefaultWidthPixels, DefaultFontSizePoints);
        }

        /// <summary>The value in points, rounded to 1/precision of a point.</summary>
        public float GetPointValue(int precision)
        {
            return (float)(Math.Round((double)GetPointValue() * precision, MidpointRounding.AwayFromZero) / precision);
        }

        /// <summary>The value in points; % of widthPixels, em and ex of fontSizePoints; plain numbers are points.</summary>
        public float GetPointValue(float widthPixels, float fontSizePoints)
        {
            return NumberValue * PointsPerUnit(Unit, widthPixels, fontSizePoints);
        }

        /// <summary>The value in pixels at 96 dpi.</summary>
        public float GetPixelValue()
        {
            return GetPixelValue(96);
        }

        /// <summary>The value in pixels at the given resolution.</summary>
        public float GetPixelValue(int dpi)
        {
            return GetPointValue() * dpi / 72f;
        }

        /// <summary>Number and unit without a space ("8.5in", "12pt"), as MIF and CSS read it.</summary>
        public override string ToString()
        {
            return NumberValue.ToString("0.###", CultureInfo.InvariantCulture) + UnitText(Unit);
        }

        static float PointsPerUnit(Unit unit, float widthPixels, float fontSizePoints)
        {
            switch (unit)
            {
                case Unit.Pixels: return 0.75f;
                case Unit.Inches: return 72f;
                case Unit.Mm: return 72f / 25.4f;
                case Unit.Cm: return 72f / 2.54f;
                case Unit.Pc: return 12f;
                case Unit.Em: return fontSizePoints;
                case Unit.Ex: return fontSizePoints / 2;
                case Unit.percentage: return widthPixels * 0.75f / 100;
                default: return 1f;
            }
        }

        static string UnitText(Unit unit)
        {
            switch (unit)
            {
                case Unit.Point: return "pt";
                case Unit.Pixels: return "px";
                case Unit.Inches: return "in";
                case Unit.Mm: return "mm";
                case Unit.Cm: return "cm";
                case Unit.Pc: return "pc";
                case Unit.Em: return "em";
                case Unit.Ex: return "ex";
                case Unit.percentage: return "%";
                default: return "";
            }
        }

        static bool TryParseUnit(string text, out Unit unit)
        {
            switch (text.ToLowerInvariant())
            {
                case "": unit = Unit.none; return true;
                case "pt": case "point": case "points": unit = Unit.Point; return true;
                case "px": unit = Unit.Pixels; return true;
                case "in": case "\"": case "inch": case "inches": unit = Unit.Inches; return true;
                case "mm": unit = Unit.Mm; return true;
                case "cm": unit = Unit.Cm; return true;
                case "pc": case "pi": case "pica": unit = Unit.Pc; return true;
                case "em": unit = Unit.Em; return true;
                case "ex": unit = Unit.Ex; return true;
                case "%": unit = Unit.percentage; return true;
                default: unit = Unit.none; return false;
            }
        }
    }
}
