/*
 * Reads the four border edges of a box from its style once, at construction; each BorderEdge
 * parses its own side's color, style and width.
 */
namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// The border edges of a box.
    /// </summary>
    public class BoxBorder
    {
        internal BoxBorder(BoxStyle style)
        {
            Left = new BorderEdge(style, "left");
            Right = new BorderEdge(style, "right");
            Top = new BorderEdge(style, "top");
            Bottom = new BorderEdge(style, "bottom");
        }

        public BorderEdge Left { get; }
        public BorderEdge Right { get; }
        public BorderEdge Top { get; }
        public BorderEdge Bottom { get; }
    }
}
