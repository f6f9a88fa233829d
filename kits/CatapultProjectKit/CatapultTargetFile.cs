using System;
using System.IO;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// A target (.fltar): options are attributes of the CatapultTarget root; variable overrides
    /// are Variables/Variable elements named "Set/Name".
    /// </summary>
    public class CatapultTargetFile : CatapultFile
    {
        internal CatapultTargetFile(CatapultProject project, IUrl sourceUrl, XmlDocument document)
            : base(project, sourceUrl, document)
        {
            Name = Path.GetFileNameWithoutExtension(sourceUrl.ToFileSystemPath());
        }

        public bool PreserveConditionTags
        {
            get { return GetBool("PreserveConditionTags"); }
        }

        public bool GenerateTOCProxy
        {
            get { return GetBool("GenerateTOCProxy"); }
        }

        public bool GenerateGlossaryProxy
        {
            get { return GetBool("GenerateGlossaryProxy"); }
        }

        public bool GenerateIndexProxy
        {
            get { return GetBool("GenerateIndexProxy"); }
        }

        public bool InjectBookHeadings
        {
            get { return GetBool("InjectBookHeadings"); }
        }

        /// <summary>Configured output file name (may hold variables); empty when unset.</summary>
        public string OutputFile
        {
            get { return LookupAttribute("OutputFile") ?? ""; }
        }

        /// <summary>Target name: the file name without extension.</summary>
        public string Name { get; }

        /// <summary>The PrimaryToc resolved, or null when absent.</summary>
        public IUrl PrimaryTocUrl
        {
            get { return Project.ResolveLocalLink(LookupAttribute("PrimaryToc")); }
        }

        /// <summary>Condition tags ("Set.Tag") whose content is left out (ExcludeConditions).</summary>
        public StringList ExcludedConditions
        {
            get { return CatapultProject.Split(LookupAttribute("ExcludeConditions"), ';', ','); }
        }

        /// <summary>The Language attribute, "en-us" when unset. The flag is not used.</summary>
        public string GetTargetLanguage(bool flag)
        {
            string language = LookupAttribute("Language");
            return String.IsNullOrEmpty(language) ? "en-us" : language;
        }

        /// <summary>Raw attribute of the target root, or null when absent.</summary>
        public string LookupAttribute(string name)
        {
            return XmlNodeWrapper.GetAttributeString(XmlRoot, name);
        }

        /// <summary>
        /// The target's override of set/name, else the variable of the project's set, else null.
        /// </summary>
        public VariableDefinition LookupVariable(string set, string name)
        {
            XmlNode variables = XmlRoot["Variables"];
            string value = CatapultProject.FindChild(variables, "Variable", set + "/" + name)?.InnerText
                ?? Project.LookupVariableValue(set, name);
            return value == null ? null : new VariableDefinition(value);
        }

        /// <summary>True when the attribute is "true" (any case).</summary>
        internal bool GetBool(string name)
        {
            return String.Equals(LookupAttribute(name), "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
