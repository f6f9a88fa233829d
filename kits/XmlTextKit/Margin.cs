namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// Four sides in pixels (margins or padding).
    /// </summary>
    public class Margin
    {
        internal Margin(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; }
        public float Top { get; }
        public float Right { get; }
        public float Bottom { get; }
    }
}
