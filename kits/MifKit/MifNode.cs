using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace TELTATRO.MifKit
{
    /// <summary>
    /// A MIF statement: &lt;Name value children...&gt;. A node belongs to the document that made it, or
    /// to the document of the node it was last added to.
    /// </summary>
    public class MifNode
    {
        private static readonly Regex mMeasurement = new Regex(
            @"([-+]?(?:\d+\.?\d*|\.\d+))\s*(pt|point|in|""|mm|cm|pc|pica|dd|cc)?", RegexOptions.IgnoreCase);

        private MifNodeList mChildNodes = new MifNodeList();

        internal MifNode(MifDocument document, string name)
        {
            Document = document;
            Name = name;
        }

        /// <summary>The statement's value (null: none).</summary>
        public string Value { get; set; }

        /// <summary>How Value is written.</summary>
        public ValueType ValueType { get; set; }

        /// <summary>The statement's tag; null for a root or scratch node.</summary>
        public string Name { get; }

        public MifNode Parent { get; private set; }

        public MifDocument Document { get; private set; }

        public MifNode FirstChild
        {
            get { return mChildNodes.Count > 0 ? mChildNodes[0] : null; }
        }

        /// <summary>The children; setting a new list replaces them all.</summary>
        public MifNodeList ChildNodes
        {
            get { return mChildNodes; }
            set
            {
                mChildNodes = value ?? new MifNodeList();
                foreach (MifNode child in mChildNodes)
                {
                    Adopt(child);
                }
            }
        }

        /// <summary>Appends a node (it is not taken away from another parent).</summary>
        public void AddChild(MifNode child)
        {
            Adopt(child);
            mChildNodes.Add(child);
        }

        public MifNode AddChild(string tag)
        {
            MifNode child = new MifNode(Document, tag);
            AddChild(child);
            return child;
        }

        /// <summary>Appends &lt;tag `value'&gt;.</summary>
        public MifNode AddChild(string tag, string value)
        {
            return AddChild(tag, value, ValueType.String);
        }

        public MifNode AddChild(string tag, string value, ValueType type)
        {
            MifNode child = AddChild(tag);
            child.Value = value;
            child.ValueType = type;
            return child;
        }

        public MifNode AddChild(string tag, int value)
        {
            return AddChild(tag, value.ToString(CultureInfo.InvariantCulture), ValueType.STRING);
        }

        /// <summary>Appends &lt;tag Yes&gt; or &lt;tag No&gt;.</summary>
        public MifNode AddChild(string tag, bool value)
        {
            return AddChild(tag, value ? "Yes" : "No", ValueType.STRING);
        }

        /// <summary>Appends a child with an unquoted value (keyword or measurement).</summary>
        public void AddValueChild(string tag, string value)
        {
            AddChild(tag, value, ValueType.STRING);
        }

        public void SetChildValue(string tag, int value)
        {
            SetChildStringValue(tag, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetChildValue(string tag, bool value)
        {
            SetChildStringValue(tag, value ? "Yes" : "No");
        }

        /// <summary>
        /// Sets the value of the first child with the tag, which keeps its value type; a new child
        /// is unquoted unless its tag names a text (…Text, …Def, …Tag, …Name).
        /// </summary>
        public void SetChildStringValue(string tag, string value)
        {
            MifNode child = GetChildByTagName(tag);
            if (child == null)
            {
                bool text = tag.EndsWith("Text") || tag.EndsWith("Def") || tag.EndsWith("Tag") || tag.EndsWith("Name");
                child = AddChild(tag, null, text ? ValueType.String : ValueType.STRING);
            }
            child.Value = value;
        }

        public MifNode GetChildByTagName(string tag)
        {
            return mChildNodes.Find(n => n.Name == tag);
        }

        public MifNode GetChildByTagNameBackwards(string tag)
        {
            return mChildNodes.FindLast(n => n.Name == tag);
        }

        public string GetChildStringValue(string tag, string defaultValue)
        {
            MifNode child = GetChildByTagName(tag);
            return child != null && child.Value != null ? child.Value : defaultValue;
        }

        public int GetChildIntValue(string tag, int defaultValue)
        {
            int result;
            return int.TryParse(GetChildStringValue(tag, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out result)
                ? result : defaultValue;
        }

        /// <summary>The first child with the tag; when there is none and create is set, a new one.</summary>
        public MifNode AquireChildByTagName(string tag, bool create)
        {
            MifNode child = GetChildByTagName(tag);
            if (child == null && create)
            {
                child = new MifNode(Document, tag);
                // Paragraph formats go ahead of the paragraph's lines.
                int index = tag.StartsWith("Pgf") ? mChildNodes.FindIndex(n => n.Name == "ParaLine") : -1;
                InsertChild(index < 0 ? mChildNodes.Count : index, child);
            }
            return child;
        }

        public MifNode AquireFirstChildByTagName(string tag)
        {
            return AquireChildByTagName(tag, true);
        }

        /// <summary>The last child with the tag, appended when there is none.</summary>
        public MifNode AquireLastChildByTagName(string tag)
        {
            return GetChildByTagNameBackwards(tag) ?? AddChild(tag);
        }

        /// <summary>Collects every descendant with the tag, in document order.</summary>
        public void CollectChildNodesByTagName(string tag, List<MifNode> result)
        {
            foreach (MifNode child in mChildNodes)
            {
                if (child.Name == tag)
                {
                    result.Add(child);
                }
                child.CollectChildNodesByTagName(tag, result);
            }
        }

        /// <summary>Collects every descendant with the tag (ATbl anchors of a flow, holders in a TblBody).</summary>
        public void CollectSiblingsByTagName(string tag, MifNodeList result)
        {
            CollectChildNodesByTagName(tag, result);
        }

        public void RemoveChild(MifNode child)
        {
            if (mChildNodes.Remove(child) && child.Parent == this)
            {
                child.Parent = null;
            }
        }

        public void RemoveChildNodesByTagName(string tag)
        {
            foreach (MifNode child in mChildNodes.FindAll(n => n.Name == tag))
            {
                RemoveChild(child);
            }
        }

        public void PrependChild(MifNode child)
        {
            InsertChild(0, child);
        }

        public void InsertChild(int index, MifNode child)
        {
            Adopt(child);
            mChildNodes.Insert(index, child);
        }

        /// <summary>Index of this node among its parent's children (-1 when detached).</summary>
        public int ComputeChildIndex()
        {
            return Parent == null ? -1 : Parent.mChildNodes.IndexOf(this);
        }

        public MifNode GetPreviousSibling()
        {
            int index = ComputeChildIndex();
            return index > 0 ? Parent.mChildNodes[index - 1] : null;
        }

        public MifNode GetNextSibling()
        {
            int index = ComputeChildIndex();
            return index >= 0 && index + 1 < Parent.mChildNodes.Count ? Parent.mChildNodes[index + 1] : null;
        }

        /// <summary>
        /// Gives the node a first child &lt;Unique n&gt; with a number not used elsewhere in its
        /// document; a node that has one keeps it.
        /// </summary>
        public void AquireUnique()
        {
            if (GetChildByTagName("Unique") == null)
            {
                MifNode unique = new MifNode(Document, "Unique");
                unique.Value = Document.NextUnique().ToString(CultureInfo.InvariantCulture);
                PrependChild(unique);
            }
        }

        /// <summary>Appends &lt;String `text'&gt; (FrameMaker-encoded text passes through).</summary>
        public void AppendString(string text)
        {
            AddChild("String", text, ValueType.String);
        }

        /// <summary>Appends &lt;String `text'&gt;; the text is Unicode and is encoded on save.</summary>
        public void AppendUnicodeString(string text)
        {
            AddChild("String", text, ValueType.UnicodeString);
        }

        /// <summary>Appends a &lt;String&gt; whose characters are codes of a symbol font, written as they are.</summary>
        public void AppendSymbolString(string text)
        {
            AddChild("String").SetSymbolString(text);
        }

        /// <summary>Sets the value to codes of a symbol font: each code above 0x7F becomes "\xNN ".</summary>
        public void SetSymbolString(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c > 0x7F || c < 0x20 && c != '\t')
                {
                    sb.AppendFormat("\\x{0:x2} ", c & 0xFF);
                }
                else
                {
                    MifDocument.AppendEscaped(sb, c);
                }
            }
            Value = sb.ToString();
            ValueType = ValueType.IgnoreEscapeSequences;
        }

        /// <summary>Appends &lt;Font &lt;FTag `fontTag'&gt;&gt; ("" goes back to the paragraph font) and returns the Font.</summary>
        public MifNode AppendFont(string fontTag)
        {
            MifNode font = AddChild("Font");
            font.AddChild("FTag", fontTag);
            return font;
        }

        /// <summary>Appends &lt;Para &lt;Unique n&gt; &lt;ParaLine&gt;&gt; to a text flow or footnote and returns it.</summary>
        public MifNode AppendParagraph()
        {
            MifNode para = AddChild(MifConst.Para_Tag);
            para.AquireUnique();
            para.AddChild(MifConst.ParaLine_Tag);
            return para;
        }

        /// <summary>Whether both nodes write the same MIF source.</summary>
        public bool EqualSource(MifNode other)
        {
            return other != null && MifDocument.ToSource(this) == MifDocument.ToSource(other);
        }

        /// <summary>Reads a "left top width height" value (each with its unit) into points.</summary>
        public void GetRectangleFValue(ref RectangleF rect)
        {
            MatchCollection matches = mMeasurement.Matches(Value ?? "");
            if (matches.Count < 4)
            {
                return;
            }
            float[] points = new float[4];
            for (int i = 0; i < 4; i++)
            {
                float number = float.Parse(matches[i].Groups[1].Value, CultureInfo.InvariantCulture);
                points[i] = number * PointsPerUnit(matches[i].Groups[2].Value.ToLowerInvariant());
            }
            rect = new RectangleF(points[0], points[1], points[2], points[3]);
        }

        /// <summary>A deep copy owned by the target document.</summary>
        public MifNode CloneNode(MifDocument targetDocument)
        {
            MifNode clone = new MifNode(targetDocument, Name);
            clone.Value = Value;
            clone.ValueType = ValueType;
            foreach (MifNode child in mChildNodes)
            {
                clone.AddChild(child.CloneNode(targetDocument));
            }
            return clone;
        }

        private static float PointsPerUnit(string unit)
        {
            switch (unit)
            {
                case "in":
                case "\"":
                    return 72f;
                case "mm":
                    return 72f / 25.4f;
                case "cm":
                    return 72f / 2.54f;
                case "pc":
                case "pica":
                    return 12f;
                case "dd":
                    return 1.0657f;
                case "cc":
                    return 12.7888f;
                default:
                    return 1f;
            }
        }

        private void Adopt(MifNode child)
        {
            child.Parent = this;
            child.SetDocument(Document);
        }

        private void SetDocument(MifDocument document)
        {
            if (Document != document)
            {
                Document = document;
                foreach (MifNode child in mChildNodes)
                {
                    child.SetDocument(document);
                }
            }
        }
    }
}
