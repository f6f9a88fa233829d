namespace TELTATRO.CoreKit
{
    /// <summary>Filter on the hidden attribute for FileSystem.CollectFiles (Off: hidden files are not filtered out).</summary>
    public enum HiddenAttributeOperation
    {
        Off
    }
}
