using TELTATRO.CoreKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// A column of a table.
    /// </summary>
    public class TableColumn
    {
        internal TableColumn(float width, StringList localConditions)
        {
            Width = width;
            LocalConditions = localConditions;
        }

        /// <summary>Width in pixels.</summary>
        public float Width { get; }

        /// <summary>Condition tags of the col (and its colgroup) element; null when there are none.</summary>
        public StringList LocalConditions { get; }
    }
}
