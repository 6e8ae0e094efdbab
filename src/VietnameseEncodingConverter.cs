using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Nhận diện font mã cũ (TCVN3/ABC, VNI) theo tên font và chuyển văn bản sang Unicode dựng sẵn.
    /// Word keeps text typed in these fonts as the Latin-1 characters of the font's byte codes.
    /// </summary>
    public static class VietnameseEncodingConverter
    {
        // TCVN3 (ABC): one byte per letter; source and target line up character by character.
        private const string Tcvn3Codes = "¡¢£¤¥¦§¨©ª«¬\u00AD®µ¶·¸¹»¼½¾ÆÇÈÉÊËÌÎÏÐÑÒÓÔÕÖ×ØÜÝÞßáâãäåæçèéêëìíîïñòóôõö÷øùúûüýþ";
        private const string Tcvn3Unicode = "ĂÂÊÔƠƯĐăâêôơưđàảãáạằẳẵắặầẩẫấậèẻẽéẹềểễếệìỉĩíịòỏõóọồổỗốộờởỡớợùủũúụừửữứựỳỷỹýỵ";

        // VNI: a base vowel followed by a mark code; marks given as Unicode combining sequences.
        private const string VniMarkCodes = "ùøûõïâáàåãäêéèúüëî";
        private static readonly string[] VniMarks = {
            "\u0301", "\u0300", "\u0309", "\u0303", "\u0323",
            "\u0302", "\u0302\u0301", "\u0302\u0300", "\u0302\u0309", "\u0302\u0303", "\u0302\u0323",
            "\u0306", "\u0306\u0301", "\u0306\u0300", "\u0306\u0309", "\u0306\u0303", "\u0306\u0323",
            "\u0323"
        };
        // VNI letters written with one code: ơ, ư, đ and the toned i.
        private const string VniSingleCodes = "ôöñíìæóòÔÖÑÍÌÆÓÒ";
        private const string VniSingleUnicode = "ơưđíìỉĩịƠƯĐÍÌỈĨỊ";

        private static readonly Dictionary<char, char> Tcvn3Map = new Dictionary<char, char>();
        private static readonly Dictionary<char, string> VniMarkMap = new Dictionary<char, string>();

        static VietnameseEncodingConverter()
        {
            for (int i = 0; i < Tcvn3Codes.Length; i++) Tcvn3Map[Tcvn3Codes[i]] = Tcvn3Unicode[i];
            for (int i = 0; i < VniMarkCodes.Length; i++)
            {
                VniMarkMap[VniMarkCodes[i]] = VniMarks[i];
                VniMarkMap[char.ToUpperInvariant(VniMarkCodes[i])] = VniMarks[i];
            }
        }

        /// <summary>
        /// ".Vn…" fonts are TCVN3 (a trailing "H", as in ".VnTimeH", is the capitals-only face);
        /// "VNI-…" fonts are VNI. Any other name, or an empty one, is Unicode.
        /// </summary>
        public static LegacyEncodingType DetectEncodingFromFont(string fontName)
        {
            string name = (fontName ?? "").Trim();
            if (name.StartsWith(".Vn", StringComparison.OrdinalIgnoreCase))
                return name.EndsWith("H", StringComparison.Ordinal) ? LegacyEncodingType.Tcvn3Upper : LegacyEncodingType.Tcvn3;
            if (name.StartsWith("VNI-", StringComparison.OrdinalIgnoreCase) || name.StartsWith("VNI ", StringComparison.OrdinalIgnoreCase))
                return LegacyEncodingType.Vni;
            return LegacyEncodingType.None;
        }

        public static string ConvertToUnicode(string text, LegacyEncodingType encoding)
        {
            if (string.IsNullOrEmpty(text) || encoding == LegacyEncodingType.None) return text;
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (encoding != LegacyEncodingType.Vni)
                {
                    char u;
                    sb.Append(Tcvn3Map.TryGetValue(c, out u) ? u : c);
                    continue;
                }
                int single = VniSingleCodes.IndexOf(c);
                string mark;
                // ô/ö (ơ/ư) also take a tone mark after them.
                if ("aeouyAEOUYôöÔÖ".IndexOf(c) >= 0 && i + 1 < text.Length && VniMarkMap.TryGetValue(text[i + 1], out mark))
                {
                    sb.Append((single >= 0 ? VniSingleUnicode[single] : c) + mark);
                    i++;
                }
                else sb.Append(single >= 0 ? VniSingleUnicode[single] : c);
            }
            string result = sb.ToString().Normalize(NormalizationForm.FormC);
            return encoding == LegacyEncodingType.Tcvn3Upper ? result.ToUpper(CultureInfo.GetCultureInfo("vi-VN")) : result;
        }
    }
}
