using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    /// <summary>Chuẩn hóa chuỗi tiếng Việt dùng chung (khóa so sánh, chữ in hoa).</summary>
    public static class TextUtilities
    {
        private static readonly CultureInfo ViCulture = CultureInfo.GetCultureInfo("vi-VN");

        /// <summary>
        /// Comparison key: lower case, no accents ("đ" becomes "d"), one space between words.
        /// "CỘNG HÒA  Xã hội" gives "cong hoa xa hoi".
        /// </summary>
        public static string NormalizeForKey(string s)
        {
            return Regex.Replace(ReleasePackageService.FoldVietnameseAccents(s).ToLowerInvariant(), @"\s+", " ").Trim();
        }

        /// <summary>Vietnamese text in precomposed Unicode and capitals (national title, table heads).</summary>
        public static string Vi(string s)
        {
            return (s ?? "").Normalize(NormalizationForm.FormC).ToUpper(ViCulture);
        }

        /// <summary>Capitalises the first letter of each dash-separated phrase: the motto's form.</summary>
        public static string ViUpperWord(string s)
        {
            return Regex.Replace((s ?? "").Normalize(NormalizationForm.FormC), @"(^|-\s*)(\p{Ll})",
                m => m.Groups[1].Value + m.Groups[2].Value.ToUpper(ViCulture));
        }
    }
}
