/*
 * Turns the layout boxes' styles into MIF nodes for FrameMaker output, and covers five areas. It
 * keeps the condition-tag stack. It writes TOC volume, chapter and page numbering to both the
 * current book component and the chapter's document catalog. It builds paragraph autonumber
 * formats from CSS list styles. It creates cross-reference and ruling formats and reuses an equal
 * catalog entry where one exists. It styles table cells: fill, borders, padding, vertical
 * alignment and text colour. The remaining helpers write text according to the FrameMaker file
 * version, collect placeholder nodes, check that FrameMaker and Distiller versions can work
 * together, and convert lengths and number formats. Most methods share instance state:
 * mCurrentChapter and mCurrentBookComponent are the output targets, mListCharId and mXrefFormatId
 * are counters that advance whenever a list prefix or default cross-reference name is made, and a
 * stack holds condition nodes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Xml;
using System.Diagnostics;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;
using TELTATRO.CssKit;
using TELTATRO.FramePluginKit;
using TELTATRO.MifKit;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultCompilerKit;
using ValueType = TELTATRO.MifKit.ValueType;


namespace TELTATRO.CatapultCompilerFrameKit
{
        #region class FrameTargetCompiler

        public partial class FrameTargetCompiler : PrinterBasedTargetCompiler
        {
        #region condition methods

                /// <summary>
                /// Builds a condition node from the box's condition list and pushes it onto the
                /// condition stack. It returns null without touching the stack when the target does
                /// not keep condition tags or the box has no conditions.
                /// </summary>
                protected MifNode ProcessBoxConditions(IBox box)
                {
                        if (!Target.PreserveConditionTags)
                                return null;
                        if (box.Conditions == null || box.Conditions.Count == 0)
                                return null;

                        // The chapter is made sure to exist before the condition node is created
                        // in it.
                        AssureChapter(box);
                        MifNode cond = CreateConditionNodeForStringList(box.Conditions);
                        if (cond != null)
                        {
                                // The node is pushed only when one was created, so a null result
                                // leaves the stack unchanged.
                                PushConditionStack(cond);
                        }
                        return cond;
                }

                /// <summary>
                /// Pushes a condition node and marks the condition state as needing to be written
                /// again for the text that follows.
                /// </summary>
                protected void PushConditionStack(MifNode condNode)
                {
                        mConditionNeedsToBeSet = true;

                        // When the stack already holds an entry, the top node and the new node go
                        // through AppendConditions before the push, so the enclosing entry's
                        // conditions are combined with the nested one. A null top entry is
                        // skipped.
                        if (mConditionStack.Count > 0)
                        {
                                MifNode oldNode = mConditionStack.Peek();
                                if (oldNode != null)
                                {
                                        AppendConditions(oldNode, condNode);
                                }
                        }
                        mConditionStack.Push(condNode);
                }

        #endregion

        #region toc-specific methods

                /// <summary>
                /// Gives the current paragraph a local autonumber format that starts at a fixed
                /// value. It expects pgf to carry a PgfNumFormat child.
                /// </summary>
                protected void AddLocalNumFormat(MifNode pgf, int value)
                {
                        // Every "+" in the inherited format becomes "=value". For example,
                        // "<n+>.\t" with value 5 becomes "<n=5>.\t". The result goes into the
                        // current paragraph's Pgf, which is created if it is missing.
                        string newNumFormat = pgf.GetChildByTagName("PgfNumFormat").Value.Replace("+", String.Format("={0}", value));
                        mCurrentPara.AquireChildByTagName("Pgf", true).AddChild("PgfNumFormat", newNumFormat);
                }

                /// <summary>
                /// Volume numbering reads the "Volume…" TOC attributes but writes compute-method
                /// tags with the "Vol" prefix. Chapter numbering uses "Chapter" for both.
                /// </summary>
                protected void ProcessTocAutoNumbering()
                {
                        ProcessTocAutoNumberingType("Volume", "Vol"); 
                        ProcessTocAutoNumberingType("Chapter", "Chapter"); 
                }
                /// <summary>
                /// Copies the reset mode, number style and start number (or literal text) for one
                /// kind of number from the current TOC node. Each value goes to both the book
                /// component and the chapter's document catalog, so the two carry the same
                /// settings.
                /// </summary>
                protected void ProcessTocAutoNumberingType(string prefix, string computeMethodPrefix)
                {
                        // For prefix "Volume" this reads VolumeNumberReset and writes
                        // VolNumComputeMethod.
                        string attName = String.Format("{0}NumberReset", prefix); 
                        string numReset = XmlNodeWrapper.GetAttributeString(mCurrentTocNode, attName, null, true, null, true); 
                        MifNode docCat = mCurrentChapter.AquireDocumentCatalog();
                        attName = String.Format("{0}NumComputeMethod", computeMethodPrefix); 
                        // "reset" maps to StartNumbering and "same" to UseSameNumbering. Any other
                        // value, including a missing attribute, gives ContinueNumbering.
                        if (numReset == "reset")
                        {
                                mCurrentBookComponent.AddValueChild(attName, "StartNumbering"); 
                                docCat.SetChildStringValue(attName, "StartNumbering"); 
                        }
                        else if (numReset == "same")
                        {
                                mCurrentBookComponent.AddValueChild(attName, "UseSameNumbering"); 
                                docCat.SetChildStringValue(attName, "UseSameNumbering"); 
                        }
                        else
                        {
                                mCurrentBookComponent.AddValueChild(attName, "ContinueNumbering"); 
                                docCat.SetChildStringValue(attName, "ContinueNumbering"); 
                        }
                        // The format attribute decides between a literal text number and a numeric
                        // style.
                        attName = String.Format("{0}NumberFormat", prefix); 
                        string numFormat = XmlNodeWrapper.GetAttributeString(mCurrentTocNode, attName, null, true, null, true); 
                        string startNumberAttName = string.Format("{0}Number", prefix); 
                        // For the "text" format, the {prefix}Number attribute is taken as the
                        // literal number text and written as {prefix}NumText. The method then
                        // returns early, so no style or start number is written and
                        // ConvertNumberFormat's "text" warning is never logged from here.
                        if (numFormat == "text")
                        {
                                numFormat = XmlNodeWrapper.GetAttributeString(mCurrentTocNode, startNumberAttName, null, true, null, true); 
                                attName = String.Format("{0}NumText", prefix); 
                                mCurrentBookComponent.AddChild(attName, numFormat); 
                                docCat.SetChildStringValue(attName, numFormat); 
                                return; 
                        }
                        // An unknown or missing format comes back from ConvertNumberFormat as
                        // "Arabic".
                        numFormat = ConvertNumberFormat(numFormat); 
                        attName = String.Format("{0}NumStyle", prefix); 
                        mCurrentBookComponent.AddValueChild(attName, numFormat); 
                        docCat.SetChildStringValue(attName, numFormat); 
                        // int.MinValue marks a missing or unreadable start number. Only a real
                        // value writes {prefix}NumStart.
                        int startNumber = XmlNodeWrapper.GetAttributeInt(mCurrentTocNode, startNumberAttName, int.MinValue);
                        if (startNumber != int.MinValue)
                        {
                                attName = string.Format("{0}NumStart", prefix); 
                                mCurrentBookComponent.AddChild(attName, startNumber);
                                docCat.SetChildValue(attName, startNumber); 
                        }
                }

                /// <summary>
                /// Applies the pending TOC page-numbering values to the book component and the
                /// document catalog. Each value is cleared once used, so it is applied only once.
                /// </summary>
                protected void ProcessTocPageNumbering()
                {
                        // Nothing is written while master pages are being processed. The pending
                        // values then stay in place for a later call.
                        if (mProcessingMasterPage)
                                return;
                        // When none of the three values is pending, the method returns before
                        // touching ContPageNum.
                        if (mTocPageNumberingReset == null && mTocPageNumberFormat == null && mTocStartingPageNumber == null)
                                return;
                        // Only the book component gets the reset mode. The document catalog has no
                        // matching tag here.
                        if (mTocPageNumberingReset != null)
                        {
                                mCurrentBookComponent.SetChildStringValue("PageNumbering", mTocPageNumberingReset); 
                                mTocPageNumberingReset = null; 
                        }
                        // An explicit start page turns continuous page numbering off in both
                        // places. Without a start page, numbering is marked continuous in both.
                        if (mTocStartingPageNumber != null)
                        {
                                mCurrentBookComponent.SetChildStringValue("PageNumStart", mTocStartingPageNumber); 
                                MifNode docCat = mCurrentChapter.AquireDocumentCatalog();
                                docCat.SetChildStringValue("DStartPage", mTocStartingPageNumber); 
                                mTocStartingPageNumber = null; 
                                mCurrentBookComponent.SetChildValue("ContPageNum", false); 
                                docCat.SetChildValue("ContPageNum", false); 
                        }
                        else
                        {
                                mCurrentBookComponent.SetChildValue("ContPageNum", true); 
                                MifNode docCat = mCurrentChapter.AquireDocumentCatalog();
                                docCat.SetChildValue("ContPageNum", true); 
                        }
                        // The style is written as PageNumStyle on the book component and as
                        // DPageNumStyle on the document catalog.
                        if (mTocPageNumberFormat != null)
                        {
                                mCurrentBookComponent.SetChildStringValue("PageNumStyle", mTocPageNumberFormat); 
                                MifNode docCat = mCurrentChapter.AquireDocumentCatalog();
                                docCat.SetChildStringValue("DPageNumStyle", mTocPageNumberFormat); 
                                mTocPageNumberFormat = null; 
                        }
                }

        #endregion

                /// <summary>
                /// Appends a decimal autonumber to the buffer and switches autonumbering on. The
                /// caller is responsible for writing the buffer as PgfNumFormat.
                /// </summary>
                protected void GenerateDecimalList(StringBuilder sb, MifNode parent, bool allowLocalOverride)
                {
                        // With a local override, the format starts with the next character from
                        // mListCharId and a colon. The counter advances on every use.
                        if (allowLocalOverride)
                        {
                                sb.Append((char)mListCharId++);
                                sb.Append(":");
                        }
                        // The result after any prefix is "<n+>.\t": the incrementing number, a
                        // period and a tab.
                        sb.Append("<n+>.\t");
                        SetNumberFont(parent, "");
                        parent.AddChild("PgfAutoNum", true);
                        
                }

                /// <summary>
                /// Writes the number format and, only when numbering was applied, the number
                /// position and tab stops. When no numbering applies and a local override is
                /// allowed, PgfNumTabs is set to 0.
                /// </summary>
                protected void SetAutoNumbering(MifNode parent, IInheritedStyle style, bool allowLocalOverride)
                {
                        if (SetAutoNumFormat(parent, style, allowLocalOverride))
                        {
                                SetNumberingAtEnd(parent, style.Style.AutoNumberPosition, allowLocalOverride);
                                SetTabStops(parent, style, allowLocalOverride);
                        }
                        else
                        {
                                if (allowLocalOverride)
                                {
                                        parent.AddChild("PgfNumTabs", 0);
                                }
                        }
                }

                /// <summary>
                /// Maps the style to a PgfNumFormat and returns whether autonumbering was switched
                /// on. Bullet styles write their own PgfNumFormat and return early. All other
                /// styles build the format in formatBuffer and write it at the end according to the
                /// FrameMaker file version.
                /// </summary>
                protected bool SetAutoNumFormat(MifNode parent, IInheritedStyle style, bool allowLocalOverride)
                {
                        bool numberingApplied = true;
                        StringBuilder formatBuffer = new StringBuilder();
                        // The list style counts only for list-item boxes. Any other display type
                        // is treated as Inherit and so goes to the branch that uses the style's
                        // own auto-number format.
                        CssListStyleType listStyle = CssListStyleType.Inherit;
                        if (style.Style.DisplayType == CssDisplayType.ListItem)
                        {
                                listStyle = style.Style.ListStyleType;
                        }
                        // Disc, circle and square share the same steps and differ only in the
                        // appended character. The buffer is stored through SetSymbolString with
                        // escape sequences ignored.
                        if (listStyle == CssListStyleType.Disc)
                        {
                                if (allowLocalOverride)
                                {
                                        formatBuffer.Append((char)mListCharId++);
                                        formatBuffer.Append(":");
                                }
                                string fontName = AcquireBulletFont(listStyle);
                                SetNumberFont(parent, fontName);
                                parent.AddChild("PgfAutoNum", true);
                                formatBuffer.Append("·\t");
                                // Because this branch writes PgfNumFormat here and returns, it
                                // skips the version-dependent write at the end of the method.
                                MifNode numFormat = parent.AddChild("PgfNumFormat");
                                numFormat.ValueType = ValueType.IgnoreEscapeSequences;
                                numFormat.SetSymbolString(formatBuffer.ToString());
                                return true;
                        }
                        else if (listStyle == CssListStyleType.Circle)
                        {
                                if (allowLocalOverride)
                                {
                                        formatBuffer.Append((char)mListCharId++);
                                        formatBuffer.Append(":");
                                }
                                string fontName = AcquireBulletFont(listStyle);
                                SetNumberFont(parent, fontName);
                                parent.AddChild("PgfAutoNum", true);
                                formatBuffer.Append("o\t");
                                MifNode numFormat = parent.AddChild("PgfNumFormat");
                                numFormat.ValueType = ValueType.IgnoreEscapeSequences;
                                numFormat.SetSymbolString(formatBuffer.ToString());
                                return true;
                        }
                        else if (listStyle == CssListStyleType.Square)
                        {
                                if (allowLocalOverride)
                                {
                                        formatBuffer.Append((char)mListCharId++);
                                        formatBuffer.Append(":");
                                }
                                string fontName = AcquireBulletFont(listStyle);
                                SetNumberFont(parent, fontName);
                                parent.AddChild("PgfAutoNum", true);
                                formatBuffer.Append("§\t");
                                MifNode numFormat = parent.AddChild("PgfNumFormat");
                                numFormat.ValueType = ValueType.IgnoreEscapeSequences;
                                numFormat.SetSymbolString(formatBuffer.ToString());
                                return true;
                        }
                        else if (listStyle == CssListStyleType.Decimal ||
                                        listStyle == CssListStyleType.DecimalLeadingZero)
                        {
                                // decimal-leading-zero logs a warning on every use and is then
                                // handled like decimal.
                                if (listStyle == CssListStyleType.DecimalLeadingZero)
                                {
                                        LogEntry entry = new LogEntry();
                                        entry.ErrorID = 100017;
                                        entry.Subsystem = mSubsystemUIString;
                                        entry.Message = LocalizedStrings.Get(41, "The 'decimal-leading-zero' list style is not supported in Frame output. The 'decimal' style will be used instead.");
                                        LogWarning(entry);
                                }
                                GenerateDecimalList(formatBuffer, parent, allowLocalOverride);
                        }
                        else if (listStyle == CssListStyleType.UpperAlpha ||
                                        listStyle == CssListStyleType.UpperLatin)
                        {
                                // The alpha and roman branches follow the decimal pattern but use
                                // "<A+>", "<a+>", "<R+>" or "<r+>" in place of "<n+>".
                                if (allowLocalOverride)
                                {
                                        formatBuffer.Append((char)mListCharId++);
                                        formatBuffer.Append(":");
                                }
                                formatBuffer.Append("<A+>.\t");
                                SetNumberFont(parent, "");
                                parent.AddChild("PgfAutoNum", true);
                        }
                        else if (listStyle == CssListStyleType.LowerAlpha ||
                                        listStyle == CssListStyleType.LowerLatin)
                        {
                                if (allowLocalOverride)
                                {
                                        formatBuffer.Append((char)mListCharId++);
                                        formatBuffer.Append(":");
                                }
                                formatBuffer.Append("<a+>.\t");
                                SetNumberFont(parent, "");
                                parent.AddChild("PgfAutoNum", true);
                        }
                        else if (listStyle == CssListStyleType.UpperRomanNumeral)
                        {
                                if (allowLocalOverride)
                                {
                                        formatBuffer.Append((char)mListCharId++);
                                        formatBuffer.Append(":");
                                }
                                formatBuffer.Append("<R+>.\t");
                                SetNumberFont(parent, "");
                                parent.AddChild("PgfAutoNum", true);
                        }
                        else if (listStyle == CssListStyleType.LowerRomanNumeral)
                        {
                                if (allowLocalOverride)
                                {
                                        formatBuffer.Append((char)mListCharId++);
                                        formatBuffer.Append(":");
                                }
                                formatBuffer.Append("<r+>.\t");
                                SetNumberFont(parent, "");
                                parent.AddChild("PgfAutoNum", true);
                        }
                        else if (listStyle == CssListStyleType.None ||
                                        listStyle == CssListStyleType.Inherit)
                        {
                                // Reached for none, inherit, and for every non-list-item box.
                                string autoNumberFormat = style.Style.AutoNumberFormat;
                                // Without a local override, without a format and outside a list
                                // item, the method returns false and writes nothing at all.
                                if (!allowLocalOverride && autoNumberFormat == null &&
                                                style.Style.DisplayType != CssDisplayType.ListItem)
                                        return false;

                                // A list item with no format falls back to decimal. A non-list
                                // item with no format explicitly switches autonumbering off.
                                if (autoNumberFormat == null)
                                {
                                        if (style.Style.DisplayType == CssDisplayType.ListItem)
                                        {
                                                GenerateDecimalList(formatBuffer, parent, allowLocalOverride);
                                        }
                                        else
                                        {
                                                parent.AddChild("PgfAutoNum", false);
                                                numberingApplied = false;
                                        }
                                }
                                else
                                {
                                        // A format the helpers reject switches autonumbering off.
                                        // The format is still appended to the buffer, but the
                                        // buffer is never written because numberingApplied is
                                        // false.
                                        if (HasFormatAutoNumbering(autoNumberFormat) || HasIncompatibleFormat(autoNumberFormat))
                                        {
                                                parent.AddChild("PgfAutoNum", false);
                                                numberingApplied = false;
                                        }
                                        else
                                        {
                                                // Converts brace syntax into building blocks. For
                                                // example, "Chapter {chapnum}.{n+}" becomes "Chapter
                                                // <$chapnum>.<n+>".
                                                autoNumberFormat = autoNumberFormat.Replace('{', '<');
                                                autoNumberFormat = autoNumberFormat.Replace('}', '>');
                                                autoNumberFormat = autoNumberFormat.Replace("chapnum", "$chapnum");
                                                autoNumberFormat = autoNumberFormat.Replace("volnum", "$volnum");

                                                string nameString = "";
                                                // When mc-auto-number-class is set, a temporary span
                                                // with that class is resolved against the
                                                // stylesheet, and its font name becomes the number
                                                // font. Otherwise the number font is the empty
                                                // string.
                                                string autoNumberClass = style.Style.LookupString("mc-auto-number-class", null);
                                                if (autoNumberClass != null)
                                                {
                                                        XmlNode tempNode = XmlDocumentWrapper.CreateElement(style.Style.Element.OwnerDocument, "span");
                                                        XmlNodeWrapper.SetAttribute(tempNode, "class", autoNumberClass);
                                                        CssInheritedStyle tempStyle = style.Style.Stylesheet.GetInheritedStyle(tempNode);
                                                        nameString = AcquireFontName(tempStyle);
                                                }
                                                SetNumberFont(parent, nameString);
                                                parent.AddChild("PgfAutoNum", true);
                                        }
                                        // A format taken from the style gets no mListCharId
                                        // prefix, even when a local override is allowed.
                                        formatBuffer.Append(autoNumberFormat);
                                        formatBuffer.Append("\t");
                                }
                        }
                        else
                        {
                                // Any list style not matched above is written as decimal.
                                GenerateDecimalList(formatBuffer, parent, allowLocalOverride);
                        }
                        if (numberingApplied)
                        {
                                // Files with a major version below 8 get the format converted with
                                // MifCharCodeConverter.ToFrameMakerString. Version 8 and later get
                                // the buffer as it stands.
                                if (mFrameVersionInfo.FileMajorPart < 8)
                                {
                                        parent.AddChild("PgfNumFormat", MifCharCodeConverter.ToFrameMakerString(formatBuffer.ToString()));
                                }
                                else
                                {
                                        parent.AddChild("PgfNumFormat", formatBuffer.ToString());
                                }
                        }
                        return numberingApplied;
                }

                protected void SetNumberFont(MifNode parent, string charFormat)
                {
                        parent.AddChild("PgfNumberFont", charFormat);
                }

                /// <summary>
                /// Trailing and after-whitespace positions set PgfNumAtEnd to true. For any other
                /// position, false is written only under a local override; otherwise the tag is
                /// left unset.
                /// </summary>
                protected void SetNumberingAtEnd(MifNode parent, CssAutoNumberPosition pos, bool allowLocalOverride)
                {
                        if (pos == CssAutoNumberPosition.Trailing ||
                                pos == CssAutoNumberPosition.AfterWhitespace)
                        {
                                parent.AddChild("PgfNumAtEnd", true);
                        }
                        else
                        {
                                if (allowLocalOverride)
                                {
                                        parent.AddChild("PgfNumAtEnd", false);
                                }
                        }
                }

                /// <summary>
                /// Returns the name of a cross-reference format equal to the one built for this
                /// box. If none exists, it creates the format under a fresh name and adds it to the
                /// chapter.
                /// </summary>
                protected string AcquireXRefName(IBox box)
                {
                        MifNode xref = CreateXRef(box);
                        string xrefName = FindEqualXRef(xref);

                        if (xrefName == null)
                        {
                                // The name is based on the class attribute of the nearest block
                                // box's element.
                                BoxStyle style = ((BaseBox)box.NearestBlockBox).CachedStyle;
                                XmlNode styleNode = style.Style.Element;
                                // The default "xref{n}" is formatted before the call, so
                                // mXrefFormatId advances even when the element has a class.
                                xrefName = XmlNodeWrapper.GetAttributeString(styleNode, "class", String.Format("xref{0}", mXrefFormatId++), true, null, true);
                                string tempName = xrefName;
                                int i = 1;
                                // Clashing names get a suffix: if "note" and "note_1" already
                                // exist, the new format becomes "note_2".
                                while (mCurrentChapter.LookupXRefFormat(xrefName) != null)
                                {
                                        xrefName = tempName + "_" + i++;
                                }
                                MifNode xrefNameNode = xref.AquireChildByTagName("XRefName", true);
                                xrefNameNode.Value = xrefName;
                                xrefNameNode.ValueType = ValueType.Symbol;
                                mCurrentChapter.AddXRefFormat(xref);
                                // A new format for a block with a real list style also advances
                                // mListCharId.
                                if (style.ListStyleType != CssListStyleType.None &&
                                                style.ListStyleType != CssListStyleType.Inherit)
                                {
                                        mListCharId++;
                                }
                        }
                        return xrefName;
                }

                /// <summary>
                /// Looks for a catalog entry that matches xref in everything except the XRefName
                /// child and returns that entry's name, or null if there is none.
                /// </summary>
                protected string FindEqualXRef(MifNode xref)
                {
                        foreach (MifNode otherXref in mCurrentChapter.AquireXRefFormatCatalog().ChildNodes)
                        {
                                // Comparing child counts first skips entries that cannot be equal.
                                if (xref.ChildNodes.Count == otherXref.ChildNodes.Count)
                                {
                                        MifNode xrefName = xref.GetChildByTagName("XRefName");
                                        MifNode otherXrefName = otherXref.GetChildByTagName("XRefName");
                                        // Both name children are detached so EqualSource compares
                                        // only the definitions. They are put back at the front of
                                        // their nodes before either result is used.
                                        xref.RemoveChild(xrefName);
                                        otherXref.RemoveChild(otherXrefName);
                                        bool xrefFound = xref.EqualSource(otherXref);
                                        xref.PrependChild(xrefName);
                                        otherXref.PrependChild(otherXrefName);
                                        if (xrefFound)
                                                return otherXrefName.Value;
                                }
                        }
                        return null;
                }

                /// <summary>
                /// Returns the tag of an equal existing ruling, or registers this one under the
                /// first free name among "ruling", "ruling1", "ruling2" and so on.
                /// </summary>
                protected string AcquireRulingName(BorderEdge edge)
                {
                        MifNode ruling = CreateRuling(edge);
                        string rulingName = FindEqualRuling(ruling);
                        if (rulingName == null)
                        {
                                rulingName = "ruling";
                                int i = 1;
                                while (mCurrentChapter.LookupRuling(rulingName) != null)
                                {
                                        rulingName = "ruling" + i++;
                                }
                                // The placeholder tag set by CreateRuling is replaced with the
                                // chosen name, typed as a symbol.
                                MifNode rulingTagNode = ruling.AquireChildByTagName("RulingTag", true);
                                rulingTagNode.Value = rulingName;
                                rulingTagNode.ValueType = ValueType.Symbol;
                                mCurrentChapter.AddRuling(rulingName, ruling);
                        }
                        return rulingName;
                }

                /// <summary>
                /// The "ruling" tag is added before the format children. This keeps it first, which
                /// is where FindEqualRuling puts tags back.
                /// </summary>
                protected MifNode CreateRuling(BorderEdge edge)
                {
                        MifNode ruling = mCurrentChapter.CreateNode("Ruling");
                        string tag = "ruling";
                        ruling.AddChild("RulingTag", tag);
                        SetRulingFormat(ruling, edge);
                        return ruling;
                }

                /// <summary>
                /// Works like FindEqualXRef, with RulingTag as the child that is left out of the
                /// comparison.
                /// </summary>
                protected string FindEqualRuling(MifNode ruling)
                {
                        foreach (MifNode other in mCurrentChapter.AquireRulingCatalog().ChildNodes)
                        {
                                if (ruling.ChildNodes.Count == other.ChildNodes.Count)
                                {
                                        MifNode tag = ruling.GetChildByTagName("RulingTag");
                                        MifNode otherTag = other.GetChildByTagName("RulingTag");
                                        ruling.RemoveChild(tag);
                                        other.RemoveChild(otherTag);
                                        bool rulingFound = ruling.EqualSource(other);
                                        ruling.PrependChild(tag);
                                        other.PrependChild(otherTag);
                                        if (rulingFound)
                                                return otherTag.Value;
                                }
                        }
                        return null;
                }

                /// <summary>
                /// Adds the ruling colour and pen 0. An empty colour becomes light grey. If no
                /// colour name can be acquired, neither child is added.
                /// </summary>
                protected void SetRulingColor(MifNode parent, Color color)
                {
                        string colorTag = null;
                        if (color.IsEmpty)
                        {
                                colorTag = AcquireColorName(Color.LightGray);
                        }
                        else
                        {
                                colorTag = AcquireColorName(color);
                        }
                        if (colorTag != null)
                        {
                                parent.AddChild("RulingColor", colorTag);
                                parent.AddChild("RulingPen", 0);
                        }
                }

                /// <summary>
                /// Colour, then width, then line count, in that order.
                /// </summary>
                protected void SetRulingFormat(MifNode ruling, BorderEdge edge)
                {
                        SetRulingColor(ruling, edge.Color);
                        SetRulingWidth(ruling, edge);
                        SetRulingLines(ruling, edge.Style);
                }

                /// <summary>
                /// Double gives 2 lines, none and hidden give 0, and every other style gives 1.
                /// </summary>
                protected void SetRulingLines(MifNode parent, CssBorderStyle style)
                {
                        if (style == CssBorderStyle.Double)
                        {
                                parent.AddChild("RulingLines", 2);
                        }
                        else if (style == CssBorderStyle.None ||
                                        style == CssBorderStyle.Hidden)
                        {
                                parent.AddChild("RulingLines", 0);
                        }
                        else
                        {
                                // Single and all other styles
                                parent.AddChild("RulingLines", 1);
                        }
                }

                /// <summary>
                /// A zero or negative width adds no pen width. For a double border the width is
                /// halved, since it is spread over two lines; a 4-pixel double border converts 2
                /// pixels.
                /// </summary>
                protected void SetRulingWidth(MifNode parent, BorderEdge edge)
                {
                        float width = edge.Width;
                        if (width <= 0.0)
                                return;

                        if (edge.Style == CssBorderStyle.Double)
                                width = width / 2.0f;

                        parent.AddValueChild("RulingPenWidth", 
                                        String.Format("{0} pt", ConvertPixelsToPoints(width)));
                }

                /// <summary>
                /// An empty background adds nothing. Otherwise the cell gets fill 0 and the colour
                /// tag, and both are skipped if no tag is acquired.
                /// </summary>
                protected void SetBackgroundColor(MifNode cell, BoxStyle style)
                {
                        if (style.BackgroundColor.IsEmpty)
                                return;

                        string colorTag = AcquireColorName(style.BackgroundColor);
                        if (colorTag != null)
                        {
                                cell.AddChild("CellFill", 0);
                                cell.AddChild("CellColor", colorTag);
                        }
                }

                /// <summary>
                /// Only edges that are present and visible get a ruling. Cells with equal edges
                /// share one catalog entry through AcquireRulingName.
                /// </summary>
                protected void SetCellBorders(MifNode cell, BoxStyle style)
                {
                        if (style.Border.Left != null && style.Border.Left.Visible)
                                SetCellRuling(cell, "CellLRuling", style.Border.Left);
                        if (style.Border.Right != null && style.Border.Right.Visible)
                                SetCellRuling(cell, "CellRRuling", style.Border.Right);
                        if (style.Border.Top != null && style.Border.Top.Visible)
                                SetCellRuling(cell, "CellTRuling", style.Border.Top);
                        if (style.Border.Bottom != null && style.Border.Bottom.Visible)
                                SetCellRuling(cell, "CellBRuling", style.Border.Bottom);
                }

                protected void SetCellFormatting(MifNode cell, BoxStyle style)
                {
                        SetBackgroundColor(cell, style);
                        // SetCellBorders reads the Border members, so it is called only when
                        // Border is set.
                        if (style.Border != null)
                                SetCellBorders(cell, style);
                }

                /// <summary>
                /// Gives the cell's text colour to every collected paragraph whose PgfFont has no
                /// FColor, so a colour already set on a paragraph is kept. Pgf and PgfFont are
                /// created when missing.
                /// </summary>
                protected void SetCellForegroundColor(MifNode cellContent, TableCellBlockBox cellBox)
                {
                        if (cellBox.CachedStyle.Color.IsEmpty)
                                return;

                        List<MifNode> paras = new List<MifNode>();
                        cellContent.CollectChildNodesByTagName("Para", paras);
                        foreach (MifNode para in paras)
                        {
                                MifNode font = para.AquireFirstChildByTagName("Pgf").AquireFirstChildByTagName("PgfFont");
                                if (font.GetChildByTagName("FColor") == null)
                                {
                                        SetColor(font, cellBox.CachedStyle.Color);
                                }
                        }
                }

                /// <summary>
                /// Sets cell margins on the first paragraph's Pgf only, creating the Para and Pgf
                /// if needed.
                /// </summary>
                protected void SetCellPadding(MifNode cellContent, TableCellBlockBox cellBox)
                {
                        MifNode firstPgf = cellContent.AquireFirstChildByTagName("Para").AquireFirstChildByTagName("Pgf");
                        Margin paddings = cellBox.ComputePadding();
                        Value leftPadding = GetRoundedPadding(paddings.Left);
                        Value topPadding = GetRoundedPadding(paddings.Top);
                        Value rightPadding = GetRoundedPadding(paddings.Right);
                        Value bottomPadding = GetRoundedPadding(paddings.Bottom);

                        // The order is left, top, right, bottom. Each side is also marked fixed.
                        firstPgf.AddValueChild("PgfCellMargins",
                                        String.Format("{0} {1} {2} {3}",
                                                        leftPadding.ToString(), topPadding.ToString(), rightPadding.ToString(), bottomPadding.ToString()));
                        firstPgf.AddChild("PgfCellLMarginFixed", true);
                        firstPgf.AddChild("PgfCellTMarginFixed", true);
                        firstPgf.AddChild("PgfCellRMarginFixed", true);
                        firstPgf.AddChild("PgfCellBMarginFixed", true);
                }

                /// <summary>
                /// Converts a pixel padding to whole points, with a minimum of 2. For example, 1.4
                /// pt rounds to 1 and is raised to 2, and 2.5 pt becomes 3.
                /// </summary>
                protected Value GetRoundedPadding(float padding)
                {
                        Value temp = new Value(padding, Unit.Pixels);
                        temp = temp.ToUnit(Unit.Pt);
                        // The value is rounded to a whole number of points, with halves going away
                        // from zero. Whenever the result is below 2 points, it is set to 2 points.
                        temp.NumberValue = (float)Math.Round(temp.NumberValue, MidpointRounding.AwayFromZero);
                        if (temp.GetPointValue() < 2)
                        {
                                temp.NumberValue = 2.0F;
                        }
                        return temp;
                }

                /// <summary>
                /// A null tag from AcquireRulingName leaves the cell edge unset.
                /// </summary>
                protected void SetCellRuling(MifNode cell, string tag, BorderEdge edge)
                {
                        string rulingTag = AcquireRulingName(edge);
                        if (rulingTag != null)
                        {
                                cell.AddChild(tag, rulingTag);
                        }
                }

                /// <summary>
                /// Middle and bottom map directly. Every other keyword, such as baseline, becomes
                /// Top.
                /// </summary>
                protected void SetCellVerticalAlignment(MifNode cell, CssComputedStyle style)
                {
                        string VAlign = "Top";
                        if (style.VerticalAlign.Keyword == CssVerticalAlignKeyword.Middle)
                        {
                                VAlign = "Middle";
                        }
                        else if (style.VerticalAlign.Keyword == CssVerticalAlignKeyword.Bottom)
                        {
                                VAlign = "Bottom";
                        }
                        cell.AddValueChild("PgfCellAlignment", VAlign);
                }

                /// <summary>
                /// Adds a default cross-reference format only when the chapter has none by that
                /// name, so an existing definition is never replaced. The default is paragraph
                /// text, a tab, then the page number.
                /// </summary>
                protected void AssureXrefFormat(MifDocument chapter, string xrefName)
                {
                        if (chapter.LookupXRefFormat(xrefName) == null)
                        {
                                MifNode xref = chapter.CreateNode("XRefFormat");
                                xref.AddChild("XRefName", xrefName);
                                xref.AddChild("XRefDef", "<$paratext> \\t <$pagenum>");
                                chapter.AddXRefFormat(xref);
                        }
                }

		/// <summary>
		/// Whitespace is fixed first. Files below version 8 send text containing symbols through
		/// OutputSymbolText and append all other text as a Unicode string. Version 8 and later send
		/// everything through OutputUnicodeText.
		/// </summary>
		protected void OutputFrameText(string text)
		{
			text = FixWhitespace(text);
			if (mFrameVersionInfo.FileMajorPart < 8)
			{
				if (DoesContainSymbol(text))
				{
					OutputSymbolText(text);
					return;
				}
				else
				{
					mCurrentParaLine.AppendUnicodeString(text);
				}
			}
			else
			{
				OutputUnicodeText(text);
			}	
		}

                /// <summary>
                /// Collects nodes of holderType from the body-page text flow, then from the bodies
                /// of tables anchored in that flow. The flow's own matches come first in the list.
                /// </summary>
                protected List<MifNode> CollectPlaceholders(MifDocument chapter, string holderType)
                {
                        MifNode textFlow = chapter.GetBodyPageTextFlow();
                        List<MifNode> placeholders = new List<MifNode>();
                        textFlow.CollectChildNodesByTagName(holderType, placeholders);

                        MifNodeList tblAnchors = new MifNodeList();
                        // Each ATbl anchor's value is a table ID looked up in the chapter. Anchors
                        // without a value are skipped.
                        textFlow.CollectSiblingsByTagName("ATbl", tblAnchors);
                        MifNodeList tableBodyPlaceholders = new MifNodeList();
                        foreach (MifNode anchor in tblAnchors)
                        {
                                string tblID = anchor.Value;
                                if (tblID != null)
                                {
                                        MifNode tbl = chapter.LookupTable(tblID);
                                        MifNode tblBody = tbl.GetChildByTagName("TblBody");
                                        tblBody.CollectSiblingsByTagName(holderType, tableBodyPlaceholders);
                                }
                        }
                        if (tableBodyPlaceholders.Count > 0)
                        {
                                foreach (MifNode tbp in tableBodyPlaceholders)
                                {
                                        placeholders.Add(tbp);
                                }
                        }

                        return placeholders;
                }

                /// <summary>
                /// Throws a compiler exception with a localized message when Distiller is not
                /// found, its executable is missing, or its version cannot be used with the
                /// installed FrameMaker. The checks run in order and stop at the first failure.
                /// </summary>
                public void CheckDistiller()
                {
                        IUrl distillerPath = mFramePlugin.LookupDistillerPath();

                        if (distillerPath == null)
                        {
                                LogEntry entry = new LogEntry();
                                entry.ErrorID = 100016;
                                entry.Subsystem = mSubsystemUIString;
                                entry.LongMessage = LocalizedStrings.Get(3, "Can't find Adobe Distiller.\n\nAdobe Distiller is required to generate PDF files.");
                                throw new FrameCompilerException(entry);
                        }
                        else if (!distillerPath.DoesFileExist())
                        {
                                LogEntry entry = new LogEntry(); 
                                entry.ErrorID = 100016; 
                                entry.Subsystem = mSubsystemUIString; 
                                entry.LongMessage = string.Format(LocalizedStrings.Get(4, "Found the path\n\t{0}\n\tto Adobe Distiller but the executable doesn't exist.\n\nAdobe Distiller is required to generate PDF files."), distillerPath.ToFileSystemPath()); 
                                throw new FrameCompilerException(entry);
                        }
                        FileVersionInfo distillerVerInfo = mFramePlugin.GetDistillerInstalledVersion();
                        int distillerMajorVersion = distillerVerInfo.FileMajorPart;
                        int distillerMinorVersion = distillerVerInfo.FileMinorPart;
                        int distillerBuildVersion = distillerVerInfo.FileBuildPart;

                        // The highest-version lookup is called only for its effect, before the
                        // installed version is read; its return value is not used.
                        mFramePlugin.LookupHighestFrameMakerVersion();
                        FileVersionInfo frameVerInfo = mFramePlugin.GetFrameMakerInstalledVersion();
                        int frameMajorVersion = frameVerInfo.FileMajorPart;
                        int frameMinorVersion = frameVerInfo.FileMinorPart;

                        // FrameMaker 6 or earlier with Distiller 6 or later fails. For example,
                        // FrameMaker 6.0 with Distiller 6.0.1.
                        if (frameMajorVersion <= 6 && distillerMajorVersion >= 6)
                        {
                                LogEntry entry = new LogEntry(); 
                                entry.ErrorID = 100015; 
                                entry.Subsystem = mSubsystemUIString; 
                                entry.LongMessage = String.Format(LocalizedStrings.Get(5, "Adobe FrameMaker {0}.{1} is not compatible with Adobe Distiller {2}.{3}.{4}.\n\nTo generate a PDF, upgrade FrameMaker to version 7.0 or higher or downgrade Distiller to the version included on the Adobe FrameMaker 6 CD.\n\nTo simply avoid this error, uncheck the option for \"Generate PDF\" in the Target Editor's Printed Output tab."), frameMajorVersion, frameMinorVersion, distillerMajorVersion, distillerMinorVersion, distillerBuildVersion); 
                                throw new FrameCompilerException(entry);
                        }
                        else if (frameMajorVersion == 7 && frameMinorVersion == 0 && distillerMajorVersion >= 7)
                        {
                                // FrameMaker 7.0 exactly with Distiller 7 or later fails.
                                LogEntry entry = new LogEntry(); 
                                entry.ErrorID = 100015; 
                                entry.Subsystem = mSubsystemUIString; 
                                entry.LongMessage = String.Format(LocalizedStrings.Get(6, "Adobe FrameMaker {0}.{1} is not compatible with Adobe Distiller {2}.{3}.{4}.\n\nTo generate a PDF, upgrade FrameMaker to version 7.2 or higher or downgrade Distiller to the version included on the Adobe FrameMaker 7 CD.\n\nTo simply avoid this error, uncheck the option for \"Generate PDF\" in the Target Editor's Printed Output tab."), frameMajorVersion, frameMinorVersion, distillerMajorVersion, distillerMinorVersion, distillerBuildVersion); 
                                throw new FrameCompilerException(entry);
                        }
                        else if (frameMajorVersion >= 7)
                        {
                                // For FrameMaker 7 and later, Distiller below 5.0.5 fails. For
                                // example, 5.0.4 is rejected and 5.0.5 passes.
                                if ((distillerMajorVersion < 5) ||
                                                ((distillerMajorVersion == 5) && (distillerMinorVersion == 0) &&
                                                 (distillerBuildVersion < 5)))
                                {
                                        LogEntry entry = new LogEntry(); 
                                        entry.ErrorID = 100015; 
                                        entry.Subsystem = mSubsystemUIString; 
                                        entry.LongMessage = String.Format(LocalizedStrings.Get(7, "Adobe FrameMaker {0}.{1} is not compatible with Adobe Distiller {2}.{3}.{4}.\n\nTo generate a PDF, upgrade your copy of Distiller to version 5.0.5 or higher.\n\nTo simply avoid this error, uncheck the option for \"Generate PDF\" in the Target Editor's Printed Output tab."), frameMajorVersion, 
                                                        frameMinorVersion, distillerMajorVersion, distillerMinorVersion, distillerBuildVersion); 
                                        throw new TargetCompilerException(entry);
                                }
                        }
                        // FrameMaker 7.x above 7.0 also needs Distiller 6. For example, FrameMaker
                        // 7.2 with Distiller 5.0.5 passes the check above and fails here.
                        if (frameMajorVersion == 7 && frameMinorVersion > 0 && distillerMajorVersion < 6)
                        {
                                LogEntry entry = new LogEntry(); 
                                entry.ErrorID = 100015; 
                                entry.Subsystem = mSubsystemUIString; 
                                entry.LongMessage = String.Format(LocalizedStrings.Get(8, "Adobe FrameMaker {0}.{1} is not compatible with Adobe Distiller {2}.{3}.{4}.\n\nTo generate a PDF, upgrade your copy of Distiller to version 6 or higher.\n\nTo simply avoid this error, uncheck the option for \"Generate PDF\" in the Target Editor's Printed Output tab."), frameMajorVersion, 
                                                frameMinorVersion, distillerMajorVersion, distillerMinorVersion, distillerBuildVersion); 
                                throw new FrameCompilerException(entry);
                        }
                }

                /// <summary>
                /// Null passes through as null. Otherwise the length is converted to points,
                /// multiplied by 20 and rounded half away from zero. For example, 12pt gives "240",
                /// and 10.025 pt gives 200.5, which rounds to "201".
                /// </summary>
                protected string ConvertLengthToTwips(string length)
                {
                        if (length == null)
                        {
                                return null;
                        }

                        Value value = new Value(length);
                        double points = value.GetPointValue();
                        points *= 20;
			
                        int twips = Convert.ToInt32(Math.Round(points, MidpointRounding.AwayFromZero));
                        return twips.ToString();
                }

                protected string ConvertLengthToPoints(string length)
                {
                        if (length == null)
                        {
                                return null;
                        }

                        // Nothing fancy yet - we can't convert pixels with precision because
                        // the actual length of a pixel is dependent on the monitor.
                        Value value = new Value(length);
                        // The result is a string such as "12 pt".
                        return String.Format("{0} pt", value.GetPointValue(100));
                }

                /// <summary>
                /// Used by SetRulingWidth for pen widths.
                /// </summary>
                protected float ConvertPixelsToPoints(float pixels)
                {
                        Value value = new Value(pixels, Unit.Pixels);
                        return value.GetPointValue(100);
                }

                /// <summary>
                /// Maps a TOC number format to a FrameMaker numbering style. Unknown values and
                /// null give "Arabic" without a warning.
                /// </summary>
                protected string ConvertNumberFormat(string format)
                {
                        if (format == "decimal")
                        {
                                return "Arabic";
                        }
                        else if (format == "decimal-dash")
                        {
                                // decimal-dash maps to plain Arabic, so the dash is dropped.
                                return "Arabic";
                        }
                        else if (format == "lower-roman")
                        {
                                return "LCRoman";
                        }
                        else if (format == "upper-roman")
                        {
                                return "UCRoman";
                        }
                        else if (format == "lower-alpha")
                        {
                                return "LCAlpha";
                        }
                        else if (format == "upper-alpha")
                        {
                                return "UCAlpha";
                        }
                        else if (format == "text")
                        {
                                // Just a heads up, we don't deal with textual page numbers in Frame yet.
                                LogEntry entry = new LogEntry();
                                // "text" logs a warning and then falls through to the Arabic
                                // default.
                                entry.ErrorID = 40022;
                                entry.Subsystem = mSubsystemUIString;
                                entry.Message = LocalizedStrings.Get(69, "The \"text\" page number format is not supported in Word or Frame outputs. \"Arabic\" will be used instead.");
                                LogWarning(entry);
                        }
                        // Default...
                        return "Arabic";
                }

                /// <summary>
                /// Only the exact string "{n}" is matched in full; the other styles are matched by
                /// prefix. For example, "{R}." gives UCRoman, and "{n}." falls to the Arabic
                /// default.
                /// </summary>
                protected string ConvertFootnoteNumberFormat(string format)
                {
                        if (format == "{n}")
                        {
                                return "Arabic";
                        }
                        else if (format.StartsWith("{r}"))
                        {
                                return "LCRoman";
                        }
                        else if (format.StartsWith("{R}"))
                        {
                                return "UCRoman";
                        }
                        else if (format.StartsWith("{a}"))
                        {
                                return "LCAlpha";
                        }
                        else if (format.StartsWith("{A}"))
                        {
                                return "UCAlpha";
                        }
                        // Default...
                        return "Arabic";
                }


        }
        #endregion

}
