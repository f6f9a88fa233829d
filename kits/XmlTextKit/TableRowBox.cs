using System.Collections.Generic;
using System.Xml;
using TELTATRO.CssKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// The box of a table row; its cell boxes are its child boxes.
    /// </summary>
    public class TableRowBox : Box
    {
        internal TableRowBox(BoxLayout layout, XmlNode element, CssComputedStyle style, TableBox table, int rowIndex)
            : base(layout, element, style, CssDisplayType.TableRow)
        {
            Table = table;
            RowIndex = rowIndex;
            Cells = new List<TableCellBlockBox>();
        }

        public List<TableCellBlockBox> Cells { get; }

        public TableBox Table { get; }

        /// <summary>Index of the row in Table.Rows.</summary>
        public int RowIndex { get; }
    }
}
