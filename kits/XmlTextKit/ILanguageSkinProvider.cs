namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// Marks the object (the target compiler) that supplies language skin texts to a layout.
    /// </summary>
    public interface ILanguageSkinProvider
    {
    }
}
