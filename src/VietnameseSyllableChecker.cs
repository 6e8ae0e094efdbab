using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Kiểm tra cấu trúc âm tiết tiếng Việt (phụ âm đầu + vần + phụ âm cuối, tối đa một dấu thanh;
    /// cuối "k" cho địa danh như Đắk Lắk).
    /// Words without Vietnamese letters or marks (foreign words, codes) and toneless all-caps
    /// acronyms count as known.
    /// </summary>
    public static class VietnameseSyllableChecker
    {
        private static readonly Regex SyllableRegex = new Regex(
            "^(ngh|ng|gh|gi|kh|nh|ph|th|tr|ch|qu|[bcdđghklmnprstvx])?" +
            "(uyê|uya|uyu|iêu|yêu|oai|oao|oay|oeo|uây|uôi|ươi|ươu|" +
            "ai|ao|au|ay|âu|ây|eo|êu|ia|iê|iu|oa|oă|oe|oi|ôi|ơi|oo|ua|uâ|uê|ui|uô|uơ|ưa|ưi|ươ|ưu|uy|yê|" +
            "[aăâeêioôơuưy])" +
            "(ch|ng|nh|[cmnptk])?$", RegexOptions.Compiled);

        public static bool IsValidVietnameseOrKnownWord(string word)
        {
            if (string.IsNullOrEmpty(word)) return true;
            string w = word.Normalize(NormalizationForm.FormC);
            bool hasVietnameseLetter = false;
            foreach (char ch in w) if (ch > 127) { hasVietnameseLetter = true; break; }
            if (!hasVietnameseLetter) return true;

            CultureInfo vi = CultureInfo.GetCultureInfo("vi-VN");
            int tones;
            string baseLetters = StripTones(w.ToLower(vi), out tones);
            if (tones <= 1 && SyllableRegex.IsMatch(baseLetters)) return true;
            // Acronyms such as "NĐ" or "ĐHQG" are capitals without a tone mark.
            return tones == 0 && w.Length > 1 && w == w.ToUpper(vi);
        }

        /// <summary>Removes the five tone marks, keeping ă â ê ô ơ ư; counts the marks removed.</summary>
        private static string StripTones(string s, out int tones)
        {
            tones = 0;
            var sb = new StringBuilder(s.Length);
            foreach (char c in s.Normalize(NormalizationForm.FormD))
            {
                if (c == '\u0300' || c == '\u0301' || c == '\u0303' || c == '\u0309' || c == '\u0323') tones++;
                else sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
