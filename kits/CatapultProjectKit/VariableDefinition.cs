using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// A user variable's definition. OutputFile and VariableNode are the context of its use;
    /// the plain text values of project variables need none of it.
    /// </summary>
    public class VariableDefinition
    {
        private readonly string mValue;

        public VariableDefinition(string value)
        {
            mValue = value;
        }

        public IUrl OutputFile { get; set; }
        public XmlNode VariableNode { get; set; }

        /// <summary>The variable's text.</summary>
        public string FormattedValue
        {
            get { return mValue; }
        }
    }
}
