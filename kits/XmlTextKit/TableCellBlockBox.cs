using System.Xml;
using TELTATRO.CssKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// The box of a table cell (td, th).
    /// </summary>
    public class TableCellBlockBox : BlockBox
    {
        internal TableCellBlockBox(BoxLayout layout, XmlNode element, CssComputedStyle style, int colSpan, int rowSpan)
            : base(layout, element, style, CssDisplayType.TableCell)
        {
            ColSpan = colSpan;
            RowSpan = rowSpan;
        }

        /// <summary>The column the cell starts in.</summary>
        public TableColumn TableColumn { get; internal set; }

        public int ColSpan { get; }

        public int RowSpan { get; }

        /// <summary>The cell's padding in pixels.</summary>
        public Margin ComputePadding()
        {
            return CachedStyle.GetSides("padding-{0}");
        }
    }
}
