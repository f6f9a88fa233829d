namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// Marks the object (the project) that owns the condition tag sets of a layout.
    /// </summary>
    public interface IConditionTagProvider
    {
    }
}
