namespace TELTATRO.XmlFormatKit
{
    /// <summary>
    /// Helpers for variable names.
    /// </summary>
    public static class VariableFormatter
    {
        /// <summary>
        /// Splits "Set.Name" at the first '.'; a name without a set gives an empty set.
        /// </summary>
        public static void SplitLongVariable(string longName, out string set, out string name)
        {
            int dot = longName.IndexOf('.');
            set = dot < 0 ? "" : longName.Substring(0, dot);
            name = longName.Substring(dot + 1);
        }
    }
}
