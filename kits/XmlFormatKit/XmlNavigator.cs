namespace TELTATRO.XmlFormatKit
{
    /// <summary>
    /// Navigator over formatted XML. Only named by a type alias in the compiler; it has no members.
    /// </summary>
    public class XmlNavigator
    {
    }
}
