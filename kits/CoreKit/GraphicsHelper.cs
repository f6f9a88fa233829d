/*
 * Picks fonts and rescales images with System.Drawing (GDI+). TryGetAsianFontName checks a
 * requested family against the installed ones and falls back through a fixed list;
 * ConvertGenericFontFamily maps CSS generic names to concrete fonts. CopyAndResizeImage draws the
 * source onto a new bitmap of the requested size and saves it in the format GetFormat picks from
 * the destination extension.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;

namespace TELTATRO.CoreKit
{
    /// <summary>Font and image helpers on System.Drawing.</summary>
    public static class GraphicsHelper
    {
        /// <summary>
        /// Tried in this order when the requested family is not installed; the first entry is also
        /// the name given back when none is installed.
        /// </summary>
        private static readonly string[] sAsianFonts =
        {
            "MS Mincho", "MS Gothic", "SimSun", "MingLiU", "Batang", "Noto Sans CJK JP", "Noto Serif CJK JP",
            "Noto Sans CJK SC", "IPAMincho", "IPAGothic", "WenQuanYi Zen Hei", "Droid Sans Fallback"
        };

        /// <summary>
        /// Keeps fontName when that family is installed, else sets the first installed Asian
        /// family. False when none is installed (fontName then names the preferred one).
        /// </summary>
        public static bool TryGetAsianFontName(ref string fontName)
        {
            string[] installed;
            try
            {
                // Font enumeration can throw on a platform without font support; that counts as no
                // installed fonts, so the method returns false.
                using (InstalledFontCollection fonts = new InstalledFontCollection())
                {
                    installed = fonts.Families.Select(f => f.Name).ToArray();
                }
            }
            catch (Exception)
            {
                installed = new string[0];
            }
            string wanted = fontName;
            // The requested name wins, matched ignoring case, and the installed spelling is
            // returned: a request for "simsun" gives "SimSun" when that family exists. Otherwise
            // the first installed entry of the fallback list is used.
            string found = installed.FirstOrDefault(f => string.Equals(f, wanted, StringComparison.OrdinalIgnoreCase))
                ?? sAsianFonts.FirstOrDefault(a => installed.Contains(a, StringComparer.OrdinalIgnoreCase));
            if (found == null)
            {
                // A null or empty request is replaced by "MS Mincho", so the caller still gets a
                // non-empty name on failure.
                fontName = string.IsNullOrEmpty(fontName) ? sAsianFonts[0] : fontName;
                return false;
            }
            fontName = found;
            return true;
        }

        /// <summary>A real font name for a CSS generic family; other names unchanged.</summary>
        public static string ConvertGenericFontFamily(string family)
        {
            // Matching trims and ignores case, but the default branch returns the argument
            // untouched, null included.
            switch ((family ?? "").Trim().ToLowerInvariant())
            {
                case "serif": return "Times New Roman";
                case "sans-serif": return "Arial";
                case "monospace": return "Courier New";
                case "cursive": return "Comic Sans MS";
                case "fantasy": return "Impact";
                default: return family;
            }
        }

        /// <summary>Writes a copy of the source image scaled to size, in the format of dest's extension.</summary>
        public static void CopyAndResizeImage(IUrl source, IUrl dest, Size size)
        {
            string destPath = dest.ToFileSystemPath();
            Directory.CreateDirectory(Path.GetDirectoryName(destPath));
            // The exact size is used with no aspect-ratio correction, so callers compute
            // proportions; a zero width or height makes the Bitmap constructor throw.
            using (Image image = Image.FromFile(source.ToFileSystemPath()))
            using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    // High-quality bicubic interpolation gives smoother edges when scaling.
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(image, 0, 0, size.Width, size.Height);
                }
                // The source's RawFormat is the fallback, so an unknown or missing extension keeps
                // the source format.
                bitmap.Save(destPath, GetFormat(dest.Extension, image.RawFormat));
            }
        }

        private static ImageFormat GetFormat(string extension, ImageFormat fallback)
        {
            // Url.Extension is "" when there is none, which lands on the fallback.
            switch (extension.ToLowerInvariant())
            {
                case "jpg": case "jpeg": case "jpe": return ImageFormat.Jpeg;
                case "png": return ImageFormat.Png;
                case "gif": return ImageFormat.Gif;
                case "bmp": return ImageFormat.Bmp;
                case "tif": case "tiff": return ImageFormat.Tiff;
                default: return fallback;
            }
        }
    }
}
