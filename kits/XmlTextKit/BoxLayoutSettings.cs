namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// Settings of a layout.
    /// </summary>
    public class BoxLayoutSettings
    {
        /// <summary>The medium whose @media rules apply ("print"); null applies only rules outside @media and in @media all.</summary>
        public string Medium { get; set; }

        /// <summary>Asks for a quick layout; the layout is always built in full (proxy boxes need it).</summary>
        public bool DoQuickCompilerLayout { get; set; }
    }
}
