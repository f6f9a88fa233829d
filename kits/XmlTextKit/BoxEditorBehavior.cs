namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// Element names used for generated content of a layout.
    /// </summary>
    public class BoxEditorBehavior
    {
        /// <summary>Element whose style formats the headings of a relationships proxy.</summary>
        public string relationshipsHeadingTag = "p";

        /// <summary>Element whose style formats the items of a relationships proxy.</summary>
        public string relationshipsItemTag = "p";
    }
}
