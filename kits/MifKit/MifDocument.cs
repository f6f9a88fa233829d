using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using TELTATRO.CoreKit;

namespace TELTATRO.MifKit
{
    /// <summary>
    /// A MIF file (a book or a chapter): its statements under <see cref="RootNode"/>, with the
    /// catalogs, pages, text flows and tables that the compiler reads and changes.
    /// </summary>
    public class MifDocument
    {
        // The order FrameMaker expects of the top-level statements; new ones are placed by it.
        private static readonly string[] mTopLevelOrder =
        {
            "MIFFile", "Book", "Units", "ColorCatalog", "ConditionCatalog", "PgfCatalog", "FontCatalog",
            "RulingCatalog", "TblCatalog", "VariableFormats", "XRefFormats", "Document", "BookComponent",
            "AFrames", "Tbls", "Page", "TextFlow"
        };

        // Languages (ISO 639 codes) that FrameMaker has dictionaries and hyphenation for.
        private static readonly string[] mMifLanguages =
        {
            "en", "de", "fr", "es", "ca", "it", "pt", "da", "nl", "no", "nb", "nn", "fi", "sv", "ja", "zh", "ko"
        };

        private int mLastUnique;

        public MifDocument()
        {
            RootNode = new MifNode(this, null);
        }

        /// <summary>Whether FrameMaker supports the language ("en-us", "de"...).</summary>
        public static bool IsMifSupportedLanguage(string language)
        {
            string code = language.Split('-', '_')[0].ToLowerInvariant();
            return Array.IndexOf(mMifLanguages, code) >= 0;
        }

        public IUrl SourceUrl { get; set; }

        /// <summary>The nameless node whose children are the file's statements.</summary>
        public MifNode RootNode { get; private set; }

        /// <summary>Loads a MIF file or a resources: URL.</summary>
        public void Load(IUrl url)
        {
            using (Stream stream = FileSystem.Shared.OpenRead(url))
            {
                Load(new StreamReader(stream, Encoding.UTF8));
            }
            SourceUrl = url;
        }

        /// <summary>Parses MIF text, replacing the document's statements.</summary>
        public void Load(TextReader reader)
        {
            RootNode = new MifNode(this, null);
            mLastUnique = 0;
            new MifParser(this, reader.ReadToEnd()).Parse(RootNode);
            List<MifNode> uniques = new List<MifNode>();
            RootNode.CollectChildNodesByTagName("Unique", uniques);
            foreach (MifNode unique in uniques)
            {
                int value;
                if (int.TryParse(unique.Value, out value) && value > mLastUnique)
                {
                    mLastUnique = value;
                }
            }
        }

        public void Save(IUrl url)
        {
            using (StreamWriter writer = new StreamWriter(url.ToFileSystemPath(), false, new UTF8Encoding(false)))
            {
                Save(writer);
            }
        }

        /// <summary>
        /// Writes the MIF text. Files of version 8 and later are Unicode (UTF-8); older ones get
        /// their non-ASCII characters as FrameMaker character codes.
        /// </summary>
        public void Save(TextWriter writer)
        {
            double version;
            MifNode first = RootNode.FirstChild;
            bool unicode = first != null
                && double.TryParse(first.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out version)
                && version >= 8;
            StringBuilder sb = new StringBuilder();
            foreach (MifNode node in RootNode.ChildNodes)
            {
                Write(sb, node, 0, unicode);
            }
            writer.Write(sb.ToString());
        }

        public MifNode CreateNode()
        {
            return new MifNode(this, null);
        }

        public MifNode CreateNode(string tag)
        {
            return new MifNode(this, tag);
        }

        public MifNode CreateNode(string tag, string value, ValueType type)
        {
            MifNode node = new MifNode(this, tag);
            node.Value = value;
            node.ValueType = type;
            return node;
        }

        public MifNode LookupVariable(string name)
        {
            return LookupEntry("VariableFormats", "VariableName", name);
        }

        /// <summary>Adds a variable format; its VariableDef is text (a title, a variable's value), escaped on save.</summary>
        public void AddVariable(MifNode variableFormat)
        {
            variableFormat.GetChildByTagName("VariableDef").ValueType = ValueType.UnicodeString;
            AddEntry("VariableFormats", "VariableName", variableFormat.GetChildStringValue("VariableName", null), variableFormat);
        }

        public MifNode LookupXRefFormat(string name)
        {
            return LookupEntry("XRefFormats", "XRefName", name);
        }

        public void AddXRefFormat(MifNode xrefFormat)
        {
            AddEntry("XRefFormats", "XRefName", xrefFormat.GetChildStringValue("XRefName", null), xrefFormat);
        }

        public MifNode AquireXRefFormatCatalog()
        {
            return AquireTopLevel("XRefFormats");
        }

        /// <summary>
        /// The text flow of the body pages: the flow whose lines are bound to a body page's text
        /// rect; else the last flow tagged A.
        /// </summary>
        public MifNode GetBodyPageTextFlow()
        {
            List<string> bodyRectIds = new List<string>();
            MifNode lastFlowA = null;
            foreach (MifNode node in RootNode.ChildNodes)
            {
                if (node.Name == "Page" && node.GetChildStringValue("PageType", null) == "BodyPage")
                {
                    List<MifNode> rects = new List<MifNode>();
                    node.CollectChildNodesByTagName("TextRect", rects);
                    rects.ForEach(r => bodyRectIds.Add(r.GetChildStringValue("ID", null)));
                }
            }
            foreach (MifNode node in RootNode.ChildNodes)
            {
                if (node.Name != "TextFlow")
                {
                    continue;
                }
                List<MifNode> rectIds = new List<MifNode>();
                node.CollectChildNodesByTagName("TextRectID", rectIds);
                if (rectIds.Exists(r => bodyRectIds.Contains(r.Value)))
                {
                    return node;
                }
                if (node.GetChildStringValue("TFTag", null) == "A")
                {
                    lastFlowA = node;
                }
            }
            return lastFlowA;
        }

        /// <summary>The Tbl with the TblID.</summary>
        public MifNode LookupTable(string id)
        {
            return LookupEntry("Tbls", "TblID", id);
        }

        /// <summary>The paragraphs of the text flows and tables whose PgfTag is the name.</summary>
        public List<MifNode> CollectParasUsingPgf(string pgfTag)
        {
            return CollectContent(MifConst.Para_Tag, MifConst.PgfTag_Tag, pgfTag);
        }

        /// <summary>The font changes in the text flows and tables whose FTag is the name.</summary>
        public List<MifNode> CollectFontsUsingFTag(string fTag)
        {
            return CollectContent("Font", "FTag", fTag);
        }

        public void SetDocumentString(string tag, string value)
        {
            AquireDocumentCatalog().SetChildStringValue(tag, value);
        }

        public void SetDocumentBool(string tag, bool value)
        {
            AquireDocumentCatalog().SetChildValue(tag, value);
        }

        public string LookupDocumentString(string tag, string defaultValue)
        {
            return AquireDocumentCatalog().GetChildStringValue(tag, defaultValue);
        }

        public MifNode AquireDocumentCatalog()
        {
            return AquireTopLevel("Document");
        }

        /// <summary>Adds a Page after the other pages.</summary>
        public void AddPage(MifNode page)
        {
            InsertTopLevel(page);
        }

        public MifNode LookupPageByPageType(string pageType, string pageTag)
        {
            return RootNode.ChildNodes.Find(n => n.Name == "Page"
                && n.GetChildStringValue("PageType", null) == pageType
                && n.GetChildStringValue("PageTag", null) == pageTag);
        }

        /// <summary>The first TextFlow with the TFTag.</summary>
        public MifNode LookupTextFlowForTFTag(string tfTag)
        {
            return RootNode.ChildNodes.Find(n => n.Name == "TextFlow" && n.GetChildStringValue("TFTag", null) == tfTag);
        }

        /// <summary>The text flow of the tag (e.g. IX, the index specification on its reference page).</summary>
        public MifNode LookupTextFlow(string tag)
        {
            return LookupTextFlowForTFTag(tag);
        }

        /// <summary>The first paragraph of the flow with the PgfTag, or null.</summary>
        public MifNode LookupPgfTagInTextFlow(MifNode textFlow, string pgfTag)
        {
            if (textFlow == null)
            {
                return null;
            }
            List<MifNode> paras = new List<MifNode>();
            textFlow.CollectChildNodesByTagName(MifConst.Para_Tag, paras);
            return paras.Find(p => p.GetChildStringValue(MifConst.PgfTag_Tag, null) == pgfTag);
        }

        public MifNode LookupCondition(string name)
        {
            return LookupEntry("ConditionCatalog", "CTag", name);
        }

        public void AddCondition(MifNode condition)
        {
            AddEntry("ConditionCatalog", "CTag", condition.GetChildStringValue("CTag", null), condition);
        }

        public MifNode AquireConditionCatalog()
        {
            return AquireTopLevel("ConditionCatalog");
        }

        public MifNode LookupRuling(string name)
        {
            return LookupEntry("RulingCatalog", "RulingTag", name);
        }

        public void AddRuling(string name, MifNode ruling)
        {
            AddEntry("RulingCatalog", "RulingTag", name, ruling);
        }

        public MifNode AquireRulingCatalog()
        {
            return AquireTopLevel("RulingCatalog");
        }

        public void AddColor(string name, MifNode color)
        {
            AddEntry("ColorCatalog", "ColorTag", name, color);
        }

        public MifNode AquireColorCatalog()
        {
            return AquireTopLevel("ColorCatalog");
        }

        public MifNode LookupFont(string name)
        {
            return LookupEntry("FontCatalog", "FTag", name);
        }

        public void AddFont(string name, MifNode font)
        {
            AddEntry("FontCatalog", "FTag", name, font);
        }

        public MifNode AquireFontCatalog()
        {
            return AquireTopLevel("FontCatalog");
        }

        public void AddPgf(string name, MifNode pgf)
        {
            AddEntry("PgfCatalog", MifConst.PgfTag_Tag, name, pgf);
        }

        public MifNode AquirePgfCatalog()
        {
            return AquireTopLevel("PgfCatalog");
        }

        public MifNode LookupTblFormat(string name)
        {
            return LookupEntry("TblCatalog", "TblTag", name);
        }

        public void AddTblFormat(string name, MifNode tblFormat)
        {
            AddEntry("TblCatalog", "TblTag", name, tblFormat);
        }

        public MifNode AquireTblFormatCatalog()
        {
            return AquireTopLevel("TblCatalog");
        }

        public MifNode AquireAFrameCatalog()
        {
            return AquireTopLevel("AFrames");
        }

        public void ReplaceColorCatalog(MifNode catalog)
        {
            ReplaceTopLevel(catalog);
        }

        public void ReplaceConditionCatalog(MifNode catalog)
        {
            ReplaceTopLevel(catalog);
        }

        public void ReplaceFontCatalog(MifNode catalog)
        {
            ReplaceTopLevel(catalog);
        }

        public void ReplacePgfCatalog(MifNode catalog)
        {
            ReplaceTopLevel(catalog);
        }

        /// <summary>The BookComponent whose FileName names the URL's file.</summary>
        public MifNode LookupBookComponentForURL(IUrl url)
        {
            string name = url.GetFileNameAndExtension();
            return RootNode.ChildNodes.Find(n => n.Name == "BookComponent"
                && FileNameOfDIPath(n.GetChildStringValue("FileName", "")).Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Adds a BookComponent for a file beside the book and returns it.</summary>
        public MifNode AddChapter(string fileName)
        {
            MifNode component = CreateNode("BookComponent");
            component.AddChild("FileName", MifDIPathBuilder.Format(fileName));
            InsertTopLevel(component);
            return component;
        }

        /// <summary>
        /// Adds &lt;FNote &lt;ID id&gt; &lt;Para&gt;&gt; to the Notes of the text flow and returns the
        /// footnote's paragraph.
        /// </summary>
        public MifNode AddFootnote(MifNode textFlow, int id)
        {
            MifNode notes = textFlow.GetChildByTagName("Notes");
            if (notes == null)
            {
                // Notes come ahead of the flow's paragraphs.
                notes = CreateNode("Notes");
                int index = textFlow.ChildNodes.FindIndex(n => n.Name == MifConst.Para_Tag);
                textFlow.InsertChild(index < 0 ? textFlow.ChildNodes.Count : index, notes);
            }
            MifNode note = notes.AddChild("FNote");
            note.AddChild("ID", id);
            return note.AppendParagraph();
        }

        internal int NextUnique()
        {
            return ++mLastUnique;
        }

        /// <summary>The MIF text of a node, as Save writes it in a Unicode file.</summary>
        internal static string ToSource(MifNode node)
        {
            StringBuilder sb = new StringBuilder();
            Write(sb, node, 0, true);
            return sb.ToString();
        }

        /// <summary>Appends a character of a string value, escaping the MIF specials.</summary>
        internal static void AppendEscaped(StringBuilder sb, char c)
        {
            switch (c)
            {
                case '\t': sb.Append("\\t"); break;
                case '>': sb.Append("\\>"); break;
                case '\'': sb.Append("\\q"); break;
                case '`': sb.Append("\\Q"); break;
                case '\\': sb.Append("\\\\"); break;
                default: sb.Append(c); break;
            }
        }

        private static void Write(StringBuilder sb, MifNode node, int depth, bool unicode)
        {
            if (node.Name == null)
            {
                foreach (MifNode child in node.ChildNodes)
                {
                    Write(sb, child, depth, unicode);
                }
                return;
            }
            sb.Append(' ', depth).Append('<').Append(node.Name);
            if (node.ValueType == ValueType.STRING)
            {
                if (node.Value != null)
                {
                    sb.Append(' ').Append(node.Value);
                }
            }
            else
            {
                sb.Append(" `");
                if (node.ValueType == ValueType.IgnoreEscapeSequences)
                {
                    sb.Append(node.Value);
                }
                else
                {
                    AppendString(sb, node.Value ?? "", unicode, node.ValueType == ValueType.String);
                }
                sb.Append('\'');
            }
            if (node.ChildNodes.Count == 0)
            {
                sb.Append(">\n");
                return;
            }
            sb.Append('\n');
            foreach (MifNode child in node.ChildNodes)
            {
                Write(sb, child, depth + 1, unicode);
            }
            sb.Append(' ', depth).Append("> # end of ").Append(node.Name).Append('\n');
        }

        /// <summary>
        /// Writes a string value. MIF escapes already in the text (\t, \>, \q, \Q, \\, \xNN ) pass
        /// through when passEscapes is set; other specials are escaped; non-ASCII characters are
        /// written as they are in a Unicode file, else as FrameMaker codes ('?' when the set lacks them).
        /// </summary>
        private static void AppendString(StringBuilder sb, string text, bool unicode, bool passEscapes)
        {
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                int escape = c == '\\' && passEscapes ? EscapeLength(text, i) : 0;
                if (escape > 0)
                {
                    sb.Append(text, i, escape);
                    i += escape - 1;
                }
                else if (c < 0x20 && c != '\t' || c > 0x7E && !unicode)
                {
                    int code = MifCharCodeConverter.MapUnicode2FrameMaker(c);
                    if (code < 0)
                    {
                        sb.Append('?');
                    }
                    else
                    {
                        sb.AppendFormat("\\x{0:x2} ", code);
                    }
                }
                else
                {
                    AppendEscaped(sb, c);
                }
            }
        }

        /// <summary>Length of the MIF escape that starts at text[i] (a backslash), 0 if none.</summary>
        private static int EscapeLength(string text, int i)
        {
            if (i + 1 >= text.Length)
            {
                return 0;
            }
            char next = text[i + 1];
            if ("t>qQ\\".IndexOf(next) >= 0)
            {
                return 2;
            }
            if (next == 'x' && i + 4 < text.Length && IsHex(text[i + 2]) && IsHex(text[i + 3]) && text[i + 4] == ' ')
            {
                return 5;
            }
            return 0;
        }

        private static bool IsHex(char c)
        {
            return Uri.IsHexDigit(c);
        }

        private static string FileNameOfDIPath(string path)
        {
            int index = path.LastIndexOf('>');
            return index < 0 ? path : path.Substring(index + 1);
        }

        private MifNode LookupEntry(string catalogTag, string keyTag, string name)
        {
            MifNode catalog = RootNode.GetChildByTagName(catalogTag);
            return catalog == null ? null : catalog.ChildNodes.Find(n => n.GetChildStringValue(keyTag, null) == name);
        }

        /// <summary>Adds a catalog entry, replacing the entry of the same name.</summary>
        private void AddEntry(string catalogTag, string keyTag, string name, MifNode entry)
        {
            MifNode catalog = AquireTopLevel(catalogTag);
            int index = catalog.ChildNodes.FindIndex(n => n.GetChildStringValue(keyTag, null) == name);
            if (index >= 0)
            {
                catalog.RemoveChild(catalog.ChildNodes[index]);
                catalog.InsertChild(index, entry);
            }
            else
            {
                catalog.AddChild(entry);
            }
        }

        private MifNode AquireTopLevel(string tag)
        {
            MifNode node = RootNode.GetChildByTagName(tag);
            if (node == null)
            {
                node = CreateNode(tag);
                InsertTopLevel(node);
            }
            return node;
        }

        private void ReplaceTopLevel(MifNode node)
        {
            MifNode old = RootNode.GetChildByTagName(node.Name);
            if (old == null)
            {
                InsertTopLevel(node);
                return;
            }
            int index = old.ComputeChildIndex();
            RootNode.RemoveChild(old);
            RootNode.InsertChild(index, node);
        }

        /// <summary>Inserts a top-level statement before the first one that comes after it in MIF order.</summary>
        private void InsertTopLevel(MifNode node)
        {
            int order = Array.IndexOf(mTopLevelOrder, node.Name);
            int index = RootNode.ChildNodes.FindIndex(n => Array.IndexOf(mTopLevelOrder, n.Name) > order);
            RootNode.InsertChild(index < 0 ? RootNode.ChildNodes.Count : index, node);
        }

        private List<MifNode> CollectContent(string tag, string keyTag, string name)
        {
            List<MifNode> nodes = new List<MifNode>();
            foreach (MifNode node in RootNode.ChildNodes)
            {
                if (node.Name == "TextFlow" || node.Name == "Tbls")
                {
                    node.CollectChildNodesByTagName(tag, nodes);
                }
            }
            return nodes.FindAll(n => n.GetChildStringValue(keyTag, null) == name);
        }
    }
}
