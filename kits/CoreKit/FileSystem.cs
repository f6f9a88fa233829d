/*
 * Wraps System.IO and process start-up behind IUrl arguments, turning each URL into a local path
 * with ToFileSystemPath before acting. It keeps no state, so the one Shared instance serves every
 * caller. OpenRead is the only member that handles "resources" URLs, reading them from the
 * manifest resources of the assembly that holds FileSystem; Url.DoesFileExist calls it to test
 * such URLs.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace TELTATRO.CoreKit
{
    /// <summary>File operations on URLs.</summary>
    public class FileSystem
    {
        public static FileSystem Shared { get; } = new FileSystem();

        public void CreateDirectory(IUrl folder)
        {
            Directory.CreateDirectory(folder.ToFileSystemPath());
        }

        /// <summary>Deletes the file; a missing file is no error.</summary>
        public void DeleteFile(IUrl file)
        {
            string path = file.ToFileSystemPath();
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>The files of the folder (not of its subfolders) that match the wildcard pattern, sorted.</summary>
        public UrlList CollectFiles(IUrl folder, string pattern, FileTreeOperation tree, HiddenAttributeOperation hidden)
        {
            UrlList files = new UrlList();
            string path = folder.ToFileSystemPath();
            if (Directory.Exists(path))
            {
                // The tree and hidden arguments are never read: only the top folder is searched,
                // and a missing folder gives an empty list instead of an exception.
                string[] names = Directory.GetFiles(path, pattern, SearchOption.TopDirectoryOnly);
                // An ordinal sort gives the same order whatever the culture or the order the file
                // system returns names in.
                Array.Sort(names, StringComparer.Ordinal);
                foreach (string name in names)
                {
                    files.Add(new Url(name));
                }
            }
            return files;
        }

        /// <summary>Opens the file with its default handler (the verb on Windows); false on failure.</summary>
        public bool TrySendFile(string verb, IUrl file)
        {
            string path = file.ToFileSystemPath();
            if (!File.Exists(path))
            {
                return false;
            }
            ProcessStartInfo info;
            // A backslash separator means Windows, where the shell opens the file through its
            // association; "default" becomes a null verb, which runs the association's default
            // action.
            if (Path.DirectorySeparatorChar == '\\')
            {
                info = new ProcessStartInfo(path) { UseShellExecute = true, Verb = verb == "default" ? null : verb };
            }
            else
            {
                // /System/Library marks macOS, which has open; other systems use xdg-open. The
                // path is wrapped in quotes, with inner quotes escaped, so spaces survive argument
                // parsing.
                string opener = Directory.Exists("/System/Library") ? "open" : "xdg-open";
                info = new ProcessStartInfo(opener, "\"" + path.Replace("\"", "\\\"") + "\"") { UseShellExecute = false };
            }
            try
            {
                // Only the Process handle is disposed; the started program keeps running. Any
                // start failure, such as a missing opener, returns false.
                using (Process.Start(info))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Opens a file URL, or a resources: URL (an embedded resource of the kits), for reading.</summary>
        public Stream OpenRead(IUrl url)
        {
            Url u = url.ToUrl();
            if (u.Scheme == "resources")
            {
                // The name is tried with '/' and then with '\\' separators, so either style of
                // resource name is found.
                Stream stream = typeof(FileSystem).Assembly.GetManifestResourceStream(u.PlainPath)
                    ?? typeof(FileSystem).Assembly.GetManifestResourceStream(u.PlainPath.Replace('/', '\\'));
                if (stream == null)
                {
                    throw new FileNotFoundException("No such resource: " + u.PlainPath, u.ToString());
                }
                return stream;
            }
            // Any scheme other than file or none, such as http or mailto, is refused.
            if (u.IsExternalFile)
            {
                throw new NotSupportedException("Only file and resources URLs can be read: " + u);
            }
            return File.OpenRead(u.ToFileSystemPath());
        }
    }
}
