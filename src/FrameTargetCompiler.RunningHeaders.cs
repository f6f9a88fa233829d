/*
 * Sets a running header or footer variable in the current chapter and places a reference to it on
 * the current paragraph line. A VariableFormat node naming the variable is built first. If the
 * chapter has no variable of that name, the format node gets the value as its definition and is
 * added. Otherwise, the existing variable's definition is overwritten. Finally, a Variable node
 * with the same name is appended to mCurrentParaLine.
 */
using System.Xml;

using TELTATRO.Win32;
using TELTATRO.AppKit;
using TELTATRO.XmlKit;
using TELTATRO.CoreKit;
using TELTATRO.MifKit;
using TELTATRO.CssKit;
using TELTATRO.CatapultCompilerKit;
using TELTATRO.FramePluginKit;

using IXPathNavigable = System.Xml.XPath.IXPathNavigable;
using XPathNavigator = System.Xml.XPath.XPathNavigator;
using XmlXpNavigator = TELTATRO.XmlFormatKit.XmlNavigator;

namespace TELTATRO.CatapultCompilerFrameKit
{
  public partial class FrameTargetCompiler : PrinterBasedTargetCompiler
  {
    #region FRAME RUNNING HEADER
    protected void ProcessRunningHFVariable(string varName, string value)
    {
      MifNode varFormat = mCurrentChapter.CreateNode("VariableFormat");
      varFormat.AddChild("VariableName", varName);

      MifNode variable = mCurrentChapter.LookupVariable(varName);
      if (variable == null)
      {
        // The variable does not yet exist in the document - add it
        varFormat.AddChild("VariableDef", value);
        mCurrentChapter.AddVariable(varFormat);
      }
      else
      {
        // The existing node is updated in place, so a later call with the same name replaces the
        // earlier value rather than adding a second definition.
        variable.SetChildStringValue("VariableDef", value);
      }

      // Create a reference on the paraline
      MifNode varRef = mCurrentParaLine.AddChild("Variable");
      varRef.AddChild("VariableName", varName);

      varRef.AquireUnique();
    }
    #endregion FRAME RUNNING HEADER
  }
}
