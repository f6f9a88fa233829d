using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A URL: a local file path ("file" scheme), a relative link, or a URL of another scheme
    /// (http, mailto, javascript, resources, ...). Equality and hash go by value: scheme,
    /// normalised path and fragment.
    /// </summary>
    public class Url : IUrl
    {
        private static readonly Regex sSchemeRegex = new Regex(@"^([A-Za-z][A-Za-z0-9+.\-]+):");
        private static readonly Regex sDriveRegex = new Regex(@"^[A-Za-z]:/");
        private static readonly bool sIgnoreFileCase = Path.DirectorySeparatorChar == '\\';

        private string mScheme = "";
        private string mAuthority;
        private string mPath = "";
        private string mFragment;
        private bool mIsEmpty;

        /// <summary>Parses a URL, a file path or a relative link.</summary>
        public Url(string url)
        {
            Parse(url);
        }

        /// <summary>Copies a URL.</summary>
        public Url(IUrl url)
        {
            Url other = url as Url;
            if (other == null)
            {
                Parse(url.ToString());
                return;
            }
            mScheme = other.mScheme;
            mAuthority = other.mAuthority;
            mPath = other.mPath;
            mFragment = other.mFragment;
            mIsEmpty = other.mIsEmpty;
        }

        /// <summary>The file (or relative path) fileName inside the folder URL.</summary>
        public Url(IUrl folder, string fileName) : this(folder)
        {
            mFragment = null;
            mPath = Normalize(AsFolder(mPath) + fileName.Replace('\\', '/'));
        }

        /// <summary>Parses a URL; every option parses the same way.</summary>
        public Url(string url, UrlParseOptions options) : this(url)
        {
        }

        /// <summary>Parses a URL; every option and kind parses the same way.</summary>
        public Url(string url, UrlParseOptions options, UriKind kind) : this(url)
        {
        }

        private void Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || text.Trim() == "#")
            {
                mIsEmpty = true;
                return;
            }
            text = text.Trim();
            int hash = text.IndexOf('#');
            if (hash >= 0)
            {
                Fragment = text.Substring(hash + 1);
                text = text.Substring(0, hash);
            }
            Match m = sSchemeRegex.Match(text);
            if (!m.Success)
            {
                string path = Uri.UnescapeDataString(text.Replace('\\', '/'));
                if (path.StartsWith("/") || sDriveRegex.IsMatch(path))
                {
                    mScheme = "file";
                }
                mPath = Normalize(path);
                return;
            }
            mScheme = m.Groups[1].Value.ToLowerInvariant();
            string rest = text.Substring(m.Length);
            if (rest.StartsWith("//"))
            {
                int slash = rest.IndexOf('/', 2);
                mAuthority = slash < 0 ? rest.Substring(2) : rest.Substring(2, slash - 2);
                rest = slash < 0 ? "" : rest.Substring(slash);
            }
            if (mScheme == "file")
            {
                mAuthority = null;
                rest = Uri.UnescapeDataString(rest);
                if (rest.Length > 2 && rest[0] == '/' && sDriveRegex.IsMatch(rest.Substring(1)))
                {
                    rest = rest.Substring(1);
                }
                mPath = Normalize(rest);
            }
            else
            {
                mPath = rest;
                Uri uri;
                mIsEmpty = mAuthority != null && !Uri.TryCreate(text, UriKind.Absolute, out uri);
            }
        }

        /// <summary>Resolves "." and ".." segments and doubled slashes; keeps a leading and a trailing '/'.</summary>
        private static string Normalize(string path)
        {
            if (path.Length == 0)
            {
                return path;
            }
            bool rooted = path.StartsWith("/");
            bool folder = path.EndsWith("/") || path.EndsWith("/.") || path.EndsWith("/..") || path == "." || path == "..";
            List<string> parts = new List<string>();
            foreach (string seg in path.Split('/'))
            {
                if (seg.Length == 0 || seg == ".")
                {
                    continue;
                }
                if (seg == ".." && parts.Count > 0 && parts[parts.Count - 1] != "..")
                {
                    parts.RemoveAt(parts.Count - 1);
                }
                else if (seg != ".." || !rooted)
                {
                    parts.Add(seg);
                }
            }
            string result = (rooted ? "/" : "") + string.Join("/", parts);
            return folder && parts.Count > 0 ? result + "/" : result;
        }

        private static string FolderPath(string path)
        {
            return path.Substring(0, path.LastIndexOf('/') + 1);
        }

        private static string AsFolder(string path)
        {
            return path.Length == 0 || path.EndsWith("/") ? path : path + "/";
        }

        private static string Escape(string path)
        {
            return path.Replace("%", "%25").Replace(" ", "%20").Replace("#", "%23").Replace("?", "%3F");
        }

        private bool IsLocal
        {
            get { return mScheme.Length == 0 || mScheme == "file"; }
        }

        private StringComparison PathComparison
        {
            get { return mScheme == "file" && sIgnoreFileCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal; }
        }

        private bool SameRoot(Url other)
        {
            return mScheme == other.mScheme && string.Equals(mAuthority, other.mAuthority, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Makes a file name 7-bit ASCII: accents dropped, other unsafe characters become '_'.</summary>
        public static string ToSafe7BitAsciiFilename(string name)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in name.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                {
                    continue;
                }
                bool safe = c >= ' ' && c < 127 && "<>:\"/\\|?*#%".IndexOf(c) < 0;
                sb.Append(safe ? c : '_');
            }
            return sb.ToString();
        }

        public IUrl ToPathOnly()
        {
            Url url = Duplicate();
            url.mFragment = null;
            return url;
        }

        /// <summary>The local path of a file or relative URL (no fragment); other URLs as text.</summary>
        public string ToFileSystemPath()
        {
            if (!IsLocal)
            {
                return ToPathOnly().ToString();
            }
            return mPath.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>The last path segment (file or folder name).</summary>
        public string Name
        {
            get
            {
                string path = mPath.TrimEnd('/');
                return path.Substring(path.LastIndexOf('/') + 1);
            }
        }

        public bool DoesFileExist()
        {
            if (mScheme == "resources")
            {
                try
                {
                    using (FileSystem.Shared.OpenRead(this))
                    {
                        return true;
                    }
                }
                catch (FileNotFoundException)
                {
                    return false;
                }
            }
            return IsLocal && !mIsEmpty && File.Exists(ToFileSystemPath());
        }

        /// <summary>The path from the folder of baseUrl to this URL; this URL itself when they share no root.</summary>
        public IUrl ToRelative(IUrl baseUrl)
        {
            Url b = baseUrl.ToUrl();
            if (mScheme.Length == 0 || !SameRoot(b))
            {
                return Duplicate();
            }
            string[] from = FolderPath(b.mPath).Split('/');
            string[] to = mPath.Split('/');
            int common = 0;
            while (common < from.Length - 1 && common < to.Length - 1 && string.Equals(from[common], to[common], PathComparison))
            {
                common++;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = common; i < from.Length - 1; i++)
            {
                sb.Append("../");
            }
            sb.Append(string.Join("/", to, common, to.Length - common));
            Url url = new Url(this);
            url.mScheme = "";
            url.mAuthority = null;
            url.mPath = sb.ToString();
            return url;
        }

        /// <summary>A copy of this URL.</summary>
        public Url ToUrl()
        {
            return new Url(this);
        }

        public Url Duplicate()
        {
            return new Url(this);
        }

        /// <summary>Resolves a relative URL against baseUrl (its folder when it names a file); absolute URLs are copied.</summary>
        public Url ToAbsolute(IUrl baseUrl)
        {
            if (mScheme.Length > 0 || mIsEmpty)
            {
                return Duplicate();
            }
            Url url = baseUrl.ToUrl();
            url.mFragment = mFragment;
            if (mPath.Length > 0)
            {
                url.mPath = Normalize(FolderPath(url.mPath) + mPath);
            }
            return url;
        }

        /// <summary>The folder URL (path ending in '/') that holds this file; a folder URL gives itself.</summary>
        public IUrl ToFolder()
        {
            Url url = Duplicate();
            url.mFragment = null;
            url.mPath = FolderPath(mPath);
            return url;
        }

        /// <summary>The path without scheme and fragment ("" for a fragment-only link).</summary>
        public string PlainPath
        {
            get { return mPath; }
        }

        /// <summary>"#name", or "" when there is none; set with or without the '#'; null or "" clears it.</summary>
        public string Fragment
        {
            get { return string.IsNullOrEmpty(mFragment) ? "" : "#" + mFragment; }
            set { mFragment = value != null && value.StartsWith("#") ? value.Substring(1) : value; }
        }

        /// <summary>The fragment without '#'.</summary>
        public string PlainFragment
        {
            get { return mFragment ?? ""; }
            set { mFragment = value; }
        }

        /// <summary>Extension without the dot ("" when none); setting it rewrites the file name.</summary>
        public string Extension
        {
            get
            {
                string name = mPath.Substring(mPath.LastIndexOf('/') + 1);
                int dot = name.LastIndexOf('.');
                return dot > 0 ? name.Substring(dot + 1) : "";
            }
            set
            {
                string ext = (value ?? "").TrimStart('.');
                SetFileNameAndExtension(ext.Length == 0 ? GetFileName() : GetFileName() + "." + ext);
            }
        }

        public string NameWithoutExtension
        {
            get { return GetFileName(); }
        }

        /// <summary>Lower-case scheme ("file" for paths), "" for a relative URL.</summary>
        public string Scheme
        {
            get { return mScheme; }
        }

        /// <summary>True when there was nothing to parse or the URL is malformed.</summary>
        public bool IsEmpty
        {
            get { return mIsEmpty; }
        }

        /// <summary>True for a URL that is no local file (http, mailto, ...), so not part of the book.</summary>
        public bool IsExternalFile
        {
            get { return !IsLocal; }
        }

        /// <summary>The file name without extension.</summary>
        public string GetFileName()
        {
            string name = mPath.Substring(mPath.LastIndexOf('/') + 1);
            int dot = name.LastIndexOf('.');
            return dot > 0 ? name.Substring(0, dot) : name;
        }

        public string GetFileNameAndExtension()
        {
            return Name;
        }

        /// <summary>Replaces the file name and keeps the extension.</summary>
        public void SetFileName(string name)
        {
            string ext = Extension;
            SetFileNameAndExtension(ext.Length == 0 ? name : name + "." + ext);
        }

        public void SetFileNameAndExtension(string name)
        {
            mPath = FolderPath(mPath) + name;
        }

        public bool EqualsPlainNoCase(IUrl other)
        {
            Url o = other.ToUrl();
            return SameRoot(o) && string.Equals(mPath, o.mPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True when the extension is in the ';'-separated list (case-insensitive).</summary>
        public bool HasExtensionIn(string extensions)
        {
            string ext = Extension;
            foreach (string item in extensions.Split(';'))
            {
                if (ext.Length > 0 && string.Equals(item.Trim().TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsHttp
        {
            get { return mScheme == "http" || mScheme == "https"; }
        }

        /// <summary>True when other lies in this folder or below it.</summary>
        public bool IsPrefixOf(IUrl other)
        {
            Url o = other.ToUrl();
            return SameRoot(o) && o.mPath.StartsWith(AsFolder(mPath), PathComparison);
        }

        public IUrl AddFolder(string name)
        {
            return new Url(this, name + "/");
        }

        public IUrl AddFile(string name)
        {
            return new Url(this, name);
        }

        public IUrl AddFile(string name, string extension)
        {
            return new Url(this, name + "." + extension.TrimStart('.'));
        }

        private string Key()
        {
            string path = PathComparison == StringComparison.Ordinal ? mPath : mPath.ToUpperInvariant();
            return mScheme + ":" + (mAuthority ?? "").ToLowerInvariant() + "|" + path + "#" + mFragment;
        }

        public override bool Equals(object obj)
        {
            Url other = obj as Url;
            return other != null && other.Key() == Key();
        }

        /// <summary>FNV-1a hash of the normalised URL: equal for equal URLs and the same in every run.</summary>
        public override int GetHashCode()
        {
            uint hash = 2166136261;
            foreach (char c in Key())
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }

        /// <summary>The full URL; parses back to an equal Url.</summary>
        public override string ToString()
        {
            if (mIsEmpty)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            if (mScheme == "file")
            {
                sb.Append(mPath.StartsWith("/") ? "file://" : "file:///").Append(Escape(mPath));
            }
            else if (mScheme.Length == 0)
            {
                sb.Append(Escape(mPath));
            }
            else
            {
                sb.Append(mScheme).Append(':');
                if (mAuthority != null)
                {
                    sb.Append("//").Append(mAuthority);
                }
                sb.Append(mPath);
            }
            if (!string.IsNullOrEmpty(mFragment))
            {
                sb.Append('#').Append(mFragment);
            }
            return sb.ToString();
        }
    }
}
