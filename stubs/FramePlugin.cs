// Stand-in for the bridge to the host programs Adobe FrameMaker and Adobe Distiller, which are not
// rebuilt. FRAMEMAKER_EXE and DISTILLER_EXE name each program's executable (unset: not installed),
// and its file version is the installed version. Conversions are done here: FrameMaker opens MIF as
// it is, so a MIF file is written to the .fm path; the PDF is a one-font text listing of the book.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using TELTATRO.CoreKit;

namespace TELTATRO.FramePluginKit
{
    /// <summary>
    /// Finds the installed FrameMaker and Distiller and converts MIF files, books and PDF files.
    /// </summary>
    public class FramePlugin
    {
        private const string FrameMakerSetting = "FRAMEMAKER_EXE";
        private const string DistillerSetting = "DISTILLER_EXE";

        private const int LinesPerPage = 50;

        public FramePlugin()
        {
        }

        /// <summary>
        /// Returns the installed FrameMaker version as "major.minor", or null when none is installed.
        /// </summary>
        public string LookupHighestFrameMakerVersion()
        {
            string path = LookupSetting(FrameMakerSetting);
            if (path == null || !File.Exists(path))
            {
                return null;
            }
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
            return String.Format(CultureInfo.InvariantCulture, "{0}.{1}", info.FileMajorPart, info.FileMinorPart);
        }

        /// <summary>
        /// True for FrameMaker 7 and above, the versions whose Distiller rules and MIF the compiler
        /// knows.
        /// </summary>
        public bool IsSupportedVersion()
        {
            return GetFrameMakerInstalledVersion().FileMajorPart >= 7;
        }

        public FileVersionInfo GetFrameMakerInstalledVersion()
        {
            return GetInstalledVersion(FrameMakerSetting);
        }

        /// <summary>
        /// Returns the Distiller executable that the setting names (whether or not it exists), or
        /// null when the setting is unset.
        /// </summary>
        public IUrl LookupDistillerPath()
        {
            string path = LookupSetting(DistillerSetting);
            return path == null ? null : new Url(Path.GetFullPath(path));
        }

        public FileVersionInfo GetDistillerInstalledVersion()
        {
            return GetInstalledVersion(DistillerSetting);
        }

        /// <summary>
        /// Saves the MIF file as a FrameMaker document. The flags (quiet, overwrite) are the host's.
        /// </summary>
        public void ConvertToFm(IUrl mifUrl, IUrl fmUrl, bool a, bool b)
        {
            File.Copy(mifUrl.ToFileSystemPath(), fmUrl.ToFileSystemPath(), true);
        }

        /// <summary>
        /// Opens the book and its chapters as FrameMaker would to update it; throws
        /// FileNotFoundException when the book or one of its chapters is missing.
        /// </summary>
        public void UpdateBook(IUrl bookUrl)
        {
            foreach (string chapter in ReadChapters(bookUrl.ToFileSystemPath()))
            {
                if (!File.Exists(chapter))
                {
                    throw new FileNotFoundException("The book's chapter " + chapter + " was not found.", chapter);
                }
            }
        }

        /// <summary>
        /// Prints the book to a PDF file whose pages list the book and its chapters.
        /// </summary>
        public void ConvertToPdf(IUrl bookUrl, IUrl pdfUrl, bool a)
        {
            string bookPath = bookUrl.ToFileSystemPath();
            List<string> lines = new List<string>();
            lines.Add("Book: " + Path.GetFileName(bookPath));
            foreach (string chapter in ReadChapters(bookPath))
            {
                lines.Add("Chapter: " + Path.GetFileName(chapter));
            }
            File.WriteAllBytes(pdfUrl.ToFileSystemPath(), BuildPdf(Path.GetFileName(bookPath), lines));
        }

        private static string LookupSetting(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return String.IsNullOrEmpty(value) ? null : value;
        }

        private static FileVersionInfo GetInstalledVersion(string setting)
        {
            string path = LookupSetting(setting);
            if (path == null)
            {
                throw new FileNotFoundException(String.Format("{0} is not set.", setting));
            }
            return FileVersionInfo.GetVersionInfo(Path.GetFullPath(path));
        }

        /// <summary>
        /// Reads the full paths of the chapters that the book MIF's BookComponent FileName
        /// statements name. Throws FileNotFoundException when the book is missing.
        /// </summary>
        private static List<string> ReadChapters(string bookPath)
        {
            string text = File.ReadAllText(bookPath);
            string folder = Path.GetDirectoryName(Path.GetFullPath(bookPath));
            List<string> chapters = new List<string>();
            string[] components = Regex.Split(text, @"<BookComponent\b");
            for (int i = 1; i < components.Length; i++)
            {
                Match match = Regex.Match(components[i], @"<FileName\s+`((?:[^'\\]|\\.)*)'");
                if (match.Success)
                {
                    chapters.Add(ResolveDevicePath(UnescapeMifString(match.Groups[1].Value), folder));
                }
            }
            return chapters;
        }

        private static string UnescapeMifString(string value)
        {
            return Regex.Replace(value, @"\\(x([0-9a-fA-F]{2}) ?|.)", m =>
            {
                if (m.Groups[2].Success)
                {
                    return ((char)Convert.ToInt32(m.Groups[2].Value, 16)).ToString();
                }
                switch (m.Groups[1].Value)
                {
                    case "q": return "'";
                    case "Q": return "`";
                    case "t": return "\t";
                    default: return m.Groups[1].Value;
                }
            });
        }

        /// <summary>
        /// Resolves a MIF device-independent path (&lt;r&gt; root, &lt;u&gt; up, &lt;c&gt;
        /// component; volumes and hosts are taken as the root) against the book's folder.
        /// </summary>
        private static string ResolveDevicePath(string diPath, string folder)
        {
            MatchCollection parts = Regex.Matches(diPath, @"<([rvhuc])>([^<]*)");
            if (parts.Count == 0)
            {
                return Path.Combine(folder, diPath);
            }
            string path = folder;
            foreach (Match part in parts)
            {
                string name = part.Groups[2].Value;
                switch (part.Groups[1].Value)
                {
                    case "r":
                    case "v":
                    case "h": path = Path.GetPathRoot(folder); break;
                    case "u": path = Path.GetDirectoryName(path) ?? path; break;
                    default: path = Path.Combine(path, name); break;
                }
            }
            return path;
        }

        /// <summary>
        /// Writes a PDF 1.4 file: catalog, pages, a Helvetica font, and one page with a content
        /// stream for every LinesPerPage lines, with a cross-reference table of byte offsets.
        /// </summary>
        private static byte[] BuildPdf(string title, List<string> lines)
        {
            int pageCount = (lines.Count + LinesPerPage - 1) / LinesPerPage;
            List<string> objects = new List<string>();
            StringBuilder kids = new StringBuilder();
            for (int p = 0; p < pageCount; p++)
            {
                kids.AppendFormat("{0} 0 R ", 5 + 2 * p);
            }
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add(String.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", kids.ToString().Trim(), pageCount));
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            objects.Add(String.Format("<< /Title {0} /Producer (Catapult) >>", PdfString(title)));
            for (int p = 0; p < pageCount; p++)
            {
                StringBuilder content = new StringBuilder("BT /F1 12 Tf 72 740 Td 16 TL\n");
                for (int i = p * LinesPerPage; i < Math.Min(lines.Count, (p + 1) * LinesPerPage); i++)
                {
                    content.AppendFormat("{0} Tj T*\n", PdfString(lines[i]));
                }
                content.Append("ET");
                objects.Add(String.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents {0} 0 R >>", 6 + 2 * p));
                objects.Add(String.Format("<< /Length {0} >>\nstream\n{1}\nendstream", content.Length, content));
            }

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]);
            }
            int xref = pdf.Length;
            pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1);
            foreach (int offset in offsets)
            {
                pdf.AppendFormat("{0:D10} 00000 n \n", offset);
            }
            pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R /Info 4 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref);
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// A PDF literal string; characters outside printable ASCII become '?' so that every
        /// character is one byte.
        /// </summary>
        private static string PdfString(string text)
        {
            StringBuilder sb = new StringBuilder("(");
            foreach (char c in text)
            {
                if (c == '(' || c == ')' || c == '\\')
                {
                    sb.Append('\\');
                }
                sb.Append(c >= ' ' && c < 127 ? c : '?');
            }
            return sb.Append(')').ToString();
        }
    }
}
