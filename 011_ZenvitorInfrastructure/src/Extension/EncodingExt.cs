using System.Collections.Generic;

namespace Zenvitor.Infrastructure.Extension
{
    public static class EncodingExt
    {
        /// <summary>
        /// Keys are Windows code page numbers. Code pages that are not listed have no name.
        /// </summary>
        private static readonly Dictionary<int, string> CodePageNames = new Dictionary<int, string>
        {
            { 437, "CP437" },
            { 850, "CP850" },
            { 866, "CP866" },
            { 874, "CP874" },
            { 932, "SHIFT_JIS" },
            { 936, "GBK" },
            { 949, "CP949" },
            { 950, "BIG5" },
            { 1200, "UTF-16LE" },
            { 1201, "UTF-16BE" },
            { 1250, "CP1250" },
            { 1251, "CP1251" },
            { 1252, "CP1252" },
            { 1253, "CP1253" },
            { 1254, "CP1254" },
            { 1255, "CP1255" },
            { 1256, "CP1256" },
            { 1257, "CP1257" },
            { 1258, "CP1258" },
            { 1361, "JOHAB" },
            { 12000, "UTF-32LE" },
            { 12001, "UTF-32BE" },
            { 20127, "ASCII" },
            { 20866, "KOI8-R" },
            { 21866, "KOI8-U" },
            { 28591, "ISO-8859-1" },
            { 28592, "ISO-8859-2" },
            { 28595, "ISO-8859-5" },
            { 28597, "ISO-8859-7" },
            { 28599, "ISO-8859-9" },
            { 50220, "ISO-2022-JP" },
            { 51932, "EUC-JP" },
            { 51949, "EUC-KR" },
            { 54936, "GB18030" },
            { 65001, "UTF-8" }
        };

        /// <summary>
        /// The character-set name of the code page as iconv (and so ffmpeg's charenc) knows it; null when
        /// the code page is not in the table.
        /// </summary>
        public static string ToCodePageName(this int codePage)
        {
            string name;
            return CodePageNames.TryGetValue(codePage, out name) ? name : null;
        }

        /// <summary>
        /// The GDI character set that fonts use for the code page; DEFAULT_CHARSET (1) when there is none.
        /// </summary>
        public static byte ToCharSet(this int codePage)
        {
            // UTF-8, the UTF-16 and UTF-32 pages and every other page not listed fall to the
            // default of 1.
            switch (codePage)
            {
                case 1252:
                    return 0;
                case 932:
                    return 128;
                case 949:
                    return 129;
                case 1361:
                    return 130;
                case 936:
                    return 134;
                case 950:
                    return 136;
                case 1253:
                    return 161;
                case 1254:
                    return 162;
                case 1258:
                    return 163;
                case 1255:
                    return 177;
                case 1256:
                    return 178;
                case 1257:
                    return 186;
                case 1251:
                    return 204;
                case 874:
                    return 222;
                case 1250:
                    return 238;
                case 437:
                    return 255;
                default:
                    return 1;
            }
        }
    }
}
