using System.Text;

namespace TELTATRO.MifKit
{
    /// <summary>
    /// Maps Unicode text onto the FrameMaker character set that MIF files before version 8 use:
    /// ASCII as it is, the codes 0x80-0xFF as written below (FrameRoman).
    /// </summary>
    public static class MifCharCodeConverter
    {
        private const string mHighCodes =
            "ÄÅÇÉÑÖÜáàâäãåçéèêëíìîïñóòôöõúùûü" +
            "†°¢£§•¶ß®©™´¨≠ÆØ∞±≤≥¥µ∂∑∏π∫ªºΩæø" +
            "¿¡¬√ƒ≈∆«»…\u00A0ÀÃÕŒœ–—“”‘’÷◊ÿŸ⁄¤‹›ﬁﬂ" +
            "‡·‚„‰ÂÊÁËÈÍÎÏÌÓÔ\uFFFFÒÚÛÙıˆ˜¯˘˙˚¸˝˛ˇ";

        /// <summary>
        /// Writes every non-ASCII character that the FrameMaker character set holds as the MIF
        /// escape "\xNN " of its code; other characters stay as they are.
        /// </summary>
        public static string ToFrameMakerString(string s)
        {
            if (s == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                int code = c < 0x80 ? -1 : MapUnicode2FrameMaker(c);
                if (code < 0)
                {
                    sb.Append(c);
                }
                else
                {
                    sb.AppendFormat("\\x{0:x2} ", code);
                }
            }
            return sb.ToString();
        }

        /// <summary>FrameMaker code of a Unicode code point, -1 when the set does not hold it.</summary>
        public static int MapUnicode2FrameMaker(int code)
        {
            if (code >= 0 && code < 0x80)
            {
                return code;
            }
            int index = code == 0xFFFF ? -1 : mHighCodes.IndexOf((char)code);
            return index < 0 ? -1 : 0x80 + index;
        }

        /// <summary>Unicode character of a FrameMaker code, or -1.</summary>
        internal static int MapFrameMaker2Unicode(int code)
        {
            if (code < 0x80)
            {
                return code;
            }
            if (code > 0xFF || mHighCodes[code - 0x80] == '\uFFFF')
            {
                return -1;
            }
            return mHighCodes[code - 0x80];
        }
    }
}
