using System.Text;

namespace TELTATRO.MifKit
{
    /// <summary>Builds MIF device-independent paths (ImportObFileDI, FileName).</summary>
    public static class MifDIPathBuilder
    {
        /// <summary>
        /// Turns a file-system path into a device-independent one: "../img/a.png" gives
        /// "&lt;u&gt;&lt;c&gt;img&lt;c&gt;a.png", "/tmp/a.png" gives "&lt;r&gt;&lt;c&gt;tmp&lt;c&gt;a.png" and "C:\a.png"
        /// gives "&lt;v&gt;C:&lt;c&gt;a.png". The '&gt;' are escaped when the string is saved.
        /// </summary>
        public static string Format(string path)
        {
            StringBuilder sb = new StringBuilder();
            if (path.StartsWith("/") || path.StartsWith("\\"))
            {
                sb.Append("<r>");
            }
            string[] parts = path.Split('/', '\\');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (part.Length == 0 || part == ".")
                {
                    continue;
                }
                if (part == "..")
                {
                    sb.Append("<u>");
                }
                else if (i == 0 && part.Length == 2 && part[1] == ':')
                {
                    sb.Append("<v>").Append(part);
                }
                else
                {
                    sb.Append("<c>").Append(part);
                }
            }
            return sb.ToString();
        }
    }
}
