using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// The box tree of a document, built from its elements and their computed styles: block
    /// boxes, inline boxes, text boxes, invisible boxes and tables (a wrapper box around the
    /// table box, its rows and cells).
    /// </summary>
    public class BoxLayout : IDisposable
    {
        static readonly Regex sWhiteSpace = new Regex("[ \t\r\n]+");

        /// <summary>Display types laid out as inline boxes (all others are block-level).</summary>
        static readonly HashSet<CssDisplayType> sInlineTypes = new HashSet<CssDisplayType>
        {
            CssDisplayType.Inline, CssDisplayType.InlineBlock, CssDisplayType.Image, CssDisplayType.Index,
            CssDisplayType.Concept, CssDisplayType.NamedDestination, CssDisplayType.ConceptLink,
            CssDisplayType.KeywordLink, CssDisplayType.RelatedTopicsLink, CssDisplayType.ShortcutsLink,
            CssDisplayType.Snippet, CssDisplayType.PopupLink, CssDisplayType.XRef, CssDisplayType.FootnoteLink,
            CssDisplayType.Variable
        };

        /// <summary>Display types the compiler converts whole: their content gets no boxes.</summary>
        static readonly HashSet<CssDisplayType> sWholeTypes = new HashSet<CssDisplayType>
        {
            CssDisplayType.Image, CssDisplayType.Variable, CssDisplayType.FootnoteLink, CssDisplayType.Index,
            CssDisplayType.Concept, CssDisplayType.NamedDestination, CssDisplayType.ConceptLink,
            CssDisplayType.KeywordLink, CssDisplayType.RelatedTopicsLink, CssDisplayType.ShortcutsLink
        };

        // White space state of the line being built: at its start, and the text box whose
        // trailing space goes when the line ends.
        bool mAtLineStart = true;
        StringSimpleBox mTrailingSpaceBox;

        internal BoxLayout(BoxDocument document, CssComputedStylesheet stylesheet)
        {
            BoxDocument = document;
            Stylesheet = stylesheet;
            ProxyBoxes = new List<IBox>();
            Boxes = new List<IBox>();
            AutoNumberedBoxes = new List<IBox>();
            EditorBehavior = new BoxEditorBehavior();
            SharedResourcesManager = new SharedResourcesManager();

            XmlElement root = document.XmlDocument.DocumentElement;
            if (root != null)
            {
                CssComputedStyle style = stylesheet.GetStyle(root);
                RootBox = Register(new BlockBox(this, root, style, UsedDisplayType(root, style)));
                BuildChildren(RootBox, root);
                EndLine();
            }
        }

        /// <summary>The boxes with UsedDisplayType Proxy (mc-proxy set), in document order.</summary>
        public List<IBox> ProxyBoxes { get; }

        /// <summary>Every element box (every <see cref="Box"/>; text boxes are not listed), in document order.</summary>
        public List<IBox> Boxes { get; }

        /// <summary>The block boxes whose style has an mc-auto-number-format.</summary>
        public List<IBox> AutoNumberedBoxes { get; }

        /// <summary>The block box of the document element; BodyBox is the body's box.</summary>
        public Box RootBox { get; }

        public CssComputedStylesheet Stylesheet { get; }

        public BoxDocument BoxDocument { get; }

        public BoxEditorBehavior EditorBehavior { get; }

        public SharedResourcesManager SharedResourcesManager { get; }

        public void Dispose()
        {
            ProxyBoxes.Clear();
            Boxes.Clear();
            AutoNumberedBoxes.Clear();
        }

        /// <summary>
        /// The display type of an element: its style's, except that an img is an Image and an a
        /// shown inline with an href or a name is a PopupLink (a link or a bookmark).
        /// </summary>
        static CssDisplayType UsedDisplayType(XmlElement element, CssComputedStyle style)
        {
            CssDisplayType display = style.DisplayType;
            if (element.Name == "img" && display != CssDisplayType.None)
                return CssDisplayType.Image;
            if (element.Name == "a" && display == CssDisplayType.Inline && (element.HasAttribute("href") || element.HasAttribute("name")))
                return CssDisplayType.PopupLink;
            return display;
        }

        T Register<T>(T box) where T : BaseBox
        {
            if (box is Box)
                Boxes.Add(box);
            if (box.UsedDisplayType == CssDisplayType.Proxy)
                ProxyBoxes.Add(box);
            if (box is BlockBox && box.CachedStyle.AutoNumberFormat != null)
                AutoNumberedBoxes.Add(box);
            return box;
        }

        void BuildChildren(Box box, XmlNode element)
        {
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement)
                    BuildElement((XmlElement)child, box);
                else if (child is XmlCharacterData && !(child is XmlComment))
                    BuildText(child, box);
            }
        }

        void BuildElement(XmlElement element, Box parent)
        {
            CssComputedStyle style = Stylesheet.GetStyle(element);
            CssDisplayType display = UsedDisplayType(element, style);
            if (display == CssDisplayType.None || display == CssDisplayType.Topic)
            {
                parent.Add(Register(new InvisibleBox(this, element, style, display == CssDisplayType.None ? CssDisplayType.InvisibleBox : display)));
                return;
            }
            string position = style.LookupString("position");
            string floating = style.LookupString("float");
            if (position != "absolute" && position != "fixed")
            {
                bool isFloating = floating == "left" || floating == "right";
                BuildFlowBox(element, style, display, parent, isFloating).IsFloatingBox = isFloating;
                return;
            }

            // An absolutely positioned box is out of the flow: an anchor takes its place, and the
            // line around it goes on as if the box were not there.
            AbsolutePositionAnchorBox anchor = Register(new AbsolutePositionAnchorBox(this, element, style));
            parent.Add(anchor);
            bool atLineStart = mAtLineStart;
            StringSimpleBox trailingSpaceBox = mTrailingSpaceBox;
            mTrailingSpaceBox = null;
            Box box = BuildFlowBox(element, style, display, null, true);
            box.ParentBox = parent;
            box.IsAbsolutePositionBox = true;
            anchor.APBox = box;
            mAtLineStart = atLineStart;
            mTrailingSpaceBox = trailingSpaceBox;
        }

        /// <summary>
        /// The box of an element in the flow (added to parent when there is one); blockify makes
        /// an inline element (a floated or positioned one) a block box.
        /// </summary>
        Box BuildFlowBox(XmlElement element, CssComputedStyle style, CssDisplayType display, Box parent, bool blockify)
        {
            bool block = blockify || !sInlineTypes.Contains(display);
            if (block)
                EndLine();
            Box box;
            if (display == CssDisplayType.Table)
                box = new TableOuterBox(this, element, style);
            else if (block)
                box = new BlockBox(this, element, style, display);
            else
                box = new SpanBox(this, element, style, display);
            Register(box);
            if (parent != null)
                parent.Add(box);
            if (element.Name == "body" && parent == RootBox)
                RootBox.BodyBox = box;

            if (box is TableOuterBox)
                BuildTable((TableOuterBox)box, element);
            else if (element.Name == "br")
                EndLine();
            else if (!sWholeTypes.Contains(display))
                BuildChildren(box, element);
            else if (display == CssDisplayType.Image || display == CssDisplayType.Variable || display == CssDisplayType.FootnoteLink)
            {
                // Shown content: white space after it is kept.
                mAtLineStart = false;
                mTrailingSpaceBox = null;
            }
            if (block)
                EndLine();
            return box;
        }

        /// <summary>
        /// A text box for a text node. Outside white-space pre, pre-wrap and pre-line the node's
        /// text is collapsed in place as HTML renders it: runs of white space become one space,
        /// and spaces at the start and end of a line go. Text left empty gets no box.
        /// </summary>
        void BuildText(XmlNode node, Box parent)
        {
            CssComputedStyle style = parent.CachedStyle.Style;
            string whiteSpace = style.LookupString("white-space");
            bool preserve = whiteSpace == "pre" || whiteSpace == "pre-wrap" || whiteSpace == "pre-line";
            string text = node.Value;
            if (!preserve)
            {
                text = sWhiteSpace.Replace(text, " ");
                if (text.StartsWith(" ") && (mAtLineStart || mTrailingSpaceBox != null))
                    text = text.Substring(1);
                if (text != node.Value)
                    node.Value = text;
            }
            if (text.Length == 0)
                return;
            StringSimpleBox box = new StringSimpleBox(this, node, style);
            parent.Add(box);
            mAtLineStart = false;
            mTrailingSpaceBox = !preserve && text.EndsWith(" ") ? box : null;
        }

        /// <summary>Ends the current line: its trailing space goes, and the next text starts a line.</summary>
        void EndLine()
        {
            if (mTrailingSpaceBox != null)
            {
                XmlNode node = mTrailingSpaceBox.SourceNode;
                node.Value = node.Value.Substring(0, node.Value.Length - 1);
                if (node.Value.Length == 0)
                    mTrailingSpaceBox.ParentBox.ChildBoxes.Remove(mTrailingSpaceBox);
                mTrailingSpaceBox = null;
            }
            mAtLineStart = true;
        }

        /// <summary>
        /// Lays out a table: the caption, the table box with its rows (thead rows first, then the
        /// tbody and direct rows, then tfoot rows), the cells placed on the grid as their spans
        /// allow, and the columns.
        /// </summary>
        void BuildTable(TableOuterBox outer, XmlElement element)
        {
            TableBox table = Register(new TableBox(this, element, outer.CachedStyle.Style));
            outer.InnerTable = table;
            List<XmlElement> head = new List<XmlElement>();
            List<XmlElement> body = new List<XmlElement>();
            List<XmlElement> foot = new List<XmlElement>();
            List<XmlElement> columns = new List<XmlElement>();
            bool hasHead = false;
            bool hasFoot = false;
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                CssComputedStyle style = Stylesheet.GetStyle(child);
                switch (style.DisplayType)
                {
                    case CssDisplayType.TableCaption:
                        if (outer.CaptionBox == null)
                        {
                            BlockBox caption = Register(new BlockBox(this, child, style, CssDisplayType.TableCaption));
                            outer.Add(caption);
                            outer.CaptionBox = caption;
                            BuildChildren(caption, child);
                            EndLine();
                        }
                        break;
                    case CssDisplayType.TableHeaderGroup:
                        (hasHead ? body : head).AddRange(ChildrenOfType(child, CssDisplayType.TableRow));
                        hasHead = true;
                        break;
                    case CssDisplayType.TableFooterGroup:
                        (hasFoot ? body : foot).AddRange(ChildrenOfType(child, CssDisplayType.TableRow));
                        hasFoot = true;
                        break;
                    case CssDisplayType.TableRowGroup:
                        body.AddRange(ChildrenOfType(child, CssDisplayType.TableRow));
                        break;
                    case CssDisplayType.TableRow:
                        body.Add(child);
                        break;
                    case CssDisplayType.TableColumn:
                    case CssDisplayType.TableColumnGroup:
                        columns.Add(child);
                        break;
                }
            }
            outer.Add(table);
            table.HeadRowCount = head.Count;
            table.FootRowCount = foot.Count;

            List<XmlElement> rows = head.Concat(body).Concat(foot).ToList();
            HashSet<long> covered = new HashSet<long>();
            List<KeyValuePair<TableCellBlockBox, int>> cells = new List<KeyValuePair<TableCellBlockBox, int>>();
            int columnCount = 0;
            for (int r = 0; r < rows.Count; r++)
            {
                TableRowBox row = Register(new TableRowBox(this, rows[r], Stylesheet.GetStyle(rows[r]), table, r));
                table.Add(row);
                table.Rows.Add(row);
                int column = 0;
                foreach (XmlElement cellElement in ChildrenOfType(rows[r], CssDisplayType.TableCell))
                {
                    while (covered.Contains(((long)r << 32) | (uint)column))
                        column++;
                    int colSpan = Math.Max(1, cellElement.GetAttributeInt("colspan", 1));
                    int rowSpan = Math.Min(Math.Max(1, cellElement.GetAttributeInt("rowspan", 1)), rows.Count - r);
                    TableCellBlockBox cell = Register(new TableCellBlockBox(this, cellElement, Stylesheet.GetStyle(cellElement), colSpan, rowSpan));
                    row.Add(cell);
                    row.Cells.Add(cell);
                    table.SetCellOrigin(r, column, cell);
                    cells.Add(new KeyValuePair<TableCellBlockBox, int>(cell, column));
                    for (int y = r; y < r + rowSpan; y++)
                    {
                        for (int x = column; x < column + colSpan; x++)
                            covered.Add(((long)y << 32) | (uint)x);
                    }
                    EndLine();
                    BuildChildren(cell, cellElement);
                    EndLine();
                    column += colSpan;
                    columnCount = Math.Max(columnCount, column);
                }
            }
            table.Columns = BuildColumns(table, columns, columnCount);
            foreach (KeyValuePair<TableCellBlockBox, int> cell in cells)
                cell.Key.TableColumn = table.Columns[cell.Value];
        }

        /// <summary>
        /// The columns of a table: as many as the grid or the col elements need. A col (or a
        /// colgroup without cols) gives its span of columns its width attribute or CSS width and
        /// its conditions; the other columns share what is left of the table width equally.
        /// </summary>
        TableColumn[] BuildColumns(TableBox table, List<XmlElement> columnElements, int gridColumns)
        {
            List<KeyValuePair<Value, StringList>> specs = new List<KeyValuePair<Value, StringList>>();
            foreach (XmlElement element in columnElements)
            {
                List<XmlElement> cols = ChildrenOfType(element, CssDisplayType.TableColumn);
                if (cols.Count == 0)
                    cols.Add(element);
                foreach (XmlElement col in cols)
                {
                    StringList conditions = new StringList();
                    if (col != element)
                        BaseBox.AddConditions(conditions, element);
                    BaseBox.AddConditions(conditions, col);
                    Value width = BoxStyle.ParseLength(col.GetAttribute("width")) ?? Stylesheet.GetStyle(col).Width
                        ?? BoxStyle.ParseLength(element.GetAttribute("width"));
                    for (int i = Math.Max(1, col.GetAttributeInt("span", 1)); i > 0; i--)
                        specs.Add(new KeyValuePair<Value, StringList>(width, conditions.Count > 0 ? conditions : null));
                }
            }
            int count = Math.Max(gridColumns, specs.Count);
            BoxStyle style = table.CachedStyle;
            float tableWidth = style.UserWidth == null ? style.WidthPixels : style.ToPixels(style.UserWidth, style.WidthPixels);
            float[] widths = new float[count];
            float given = 0;
            int free = 0;
            for (int i = 0; i < count; i++)
            {
                Value width = i < specs.Count ? specs[i].Key : null;
                widths[i] = width == null ? -1 : style.ToPixels(width, tableWidth);
                if (width == null)
                    free++;
                else
                    given += widths[i];
            }
            float share = free == 0 ? 0 : (tableWidth - given) / free;
            if (share <= 0)
                share = tableWidth / Math.Max(1, count);
            TableColumn[] columns = new TableColumn[count];
            for (int i = 0; i < count; i++)
                columns[i] = new TableColumn(widths[i] < 0 ? share : widths[i], i < specs.Count ? specs[i].Value : null);
            return columns;
        }

        List<XmlElement> ChildrenOfType(XmlElement element, CssDisplayType displayType)
        {
            return element.ChildNodes.OfType<XmlElement>().Where(child => Stylesheet.GetStyle(child).DisplayType == displayType).ToList();
        }
    }
}
