using System.Collections.Generic;
using System.Xml;
using TELTATRO.CssKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// The table box of a table element: its columns and its rows (head rows first, foot rows
    /// last); the row boxes are its child boxes.
    /// </summary>
    public class TableBox : Box
    {
        readonly Dictionary<long, TableCellBlockBox> mCellOrigins = new Dictionary<long, TableCellBlockBox>();

        internal TableBox(BoxLayout layout, XmlNode element, CssComputedStyle style)
            : base(layout, element, style, CssDisplayType.Table)
        {
            Rows = new List<TableRowBox>();
        }

        public TableColumn[] Columns { get; internal set; }

        public List<TableRowBox> Rows { get; }

        /// <summary>Rows of the (first) thead.</summary>
        public int HeadRowCount { get; internal set; }

        /// <summary>Rows of the (first) tfoot.</summary>
        public int FootRowCount { get; internal set; }

        /// <summary>
        /// The cell that starts at the row and column, or null where no cell starts (also where
        /// a cell spanning from an earlier row or column covers the place).
        /// </summary>
        public TableCellBlockBox FindCellAt(int row, int column)
        {
            TableCellBlockBox cell;
            return mCellOrigins.TryGetValue(Key(row, column), out cell) ? cell : null;
        }

        internal void SetCellOrigin(int row, int column, TableCellBlockBox cell)
        {
            mCellOrigins[Key(row, column)] = cell;
        }

        static long Key(int row, int column)
        {
            return ((long)row << 32) | (uint)column;
        }
    }
}
