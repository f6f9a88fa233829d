/*
 * The contract callers use for URLs and file paths. Url is the implementation shown; ToUrl and
 * ToAbsolute return it, giving access to members such as Scheme and IsExternalFile.
 */
namespace TELTATRO.CoreKit
{
    /// <summary>A URL (Url is the implementation; see it for the rules).</summary>
    public interface IUrl
    {
        IUrl ToPathOnly();
        string ToFileSystemPath();
        string Name { get; }
        bool DoesFileExist();
        IUrl ToRelative(IUrl baseUrl);
        /// <summary>
        /// Url's version returns a new copy, so changing the result leaves the original unchanged.
        /// </summary>
        Url ToUrl();
        Url ToAbsolute(IUrl baseUrl);
        IUrl ToFolder();
        string PlainPath { get; }
        string Fragment { get; }
        string Extension { get; }
        string NameWithoutExtension { get; }
        string GetFileName();
        string GetFileNameAndExtension();
        bool EqualsPlainNoCase(IUrl other);
        bool HasExtensionIn(string extensions);
        bool IsHttp { get; }
        bool IsPrefixOf(IUrl other);
        IUrl AddFolder(string name);
        IUrl AddFile(string name);
        IUrl AddFile(string name, string extension);
    }
}
