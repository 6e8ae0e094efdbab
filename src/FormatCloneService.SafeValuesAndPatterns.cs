/*
 * Converts loosely typed values to numbers, returning a fallback on null, on a failed conversion
 * or on a result outside the allowed range. It also holds compiled regular expressions that
 * recognize Vietnamese administrative document lines: section and article headings, document type
 * titles, command lines ending in a colon, legal basis openers, Roman numeral headings and the
 * recipient header.
 */
using System;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    public static partial class FormatCloneService
    {
        private static int SafeInt(dynamic val, int fallback)
        {
            // Any conversion exception, such as from a non-numeric string, falls through to the
            // catch and yields the fallback.
            try
            {
                if (val == null) return fallback;
                int v = Convert.ToInt32(val);
                // Plus or minus 9999999 is treated as invalid, so the fallback is returned.
                if (v == 9999999 || v == -9999999) return fallback;
                return v;
            }
            catch { return fallback; }
        }

        private static float SafeFloat(dynamic val, float fallback, float minAllowed, float maxAllowed)
        {
            try
            {
                if (val == null) return fallback;
                float v = Convert.ToSingle(val);
                // Values above 9000 are rejected even when maxAllowed is higher; 9500 with a
                // maximum of 10000 still returns the fallback.
                if (float.IsNaN(v) || float.IsInfinity(v) || v < minAllowed || v > maxAllowed || v > 9000f) return fallback;
                return v;
            }
            catch { return fallback; }
        }

        private static readonly Regex HeadingSectionRegex = new Regex(@"^(PHẦN|CHƯƠNG)\s+([IVXLCDM]+|\d+)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex HeadingArticleRegex = new Regex(@"^(Điều|Mục|Tiểu mục)\s+\d+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// This pattern is anchored at both ends, so the whole text must be exactly one title;
        /// "QUYẾT ĐỊNH số 5" does not match.
        /// </summary>
        private static readonly Regex DocTypeRegex = new Regex(@"^(NGHỊ QUYẾT|QUYẾT ĐỊNH|CHỈ THỊ|QUY CHẾ|QUY ĐỊNH|THÔNG CÁO|THÔNG BÁO|HƯỚNG DẪN|CHƯƠNG TRÌNH|KẾ HOẠCH|PHƯƠNG ÁN|ĐỀ ÁN|DỰ ÁN|BÁO CÁO|BIÊN BẢN|TỜ TRÌNH|HỢP ĐỒNG|CÔNG ĐIỆN|BẢN GHI NHỚ|BẢN THỎA THUẬN|GIẤY ỦY QUYỀN|GIẤY MỜI|GIẤY GIỚI THIỆU|GIẤY NGHỈ PHÉP|PHIẾU GỬI|PHIẾU CHUYỂN|PHIẾU BÁO)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex CommandColonRegex = new Regex(@"^(QUYẾT ĐỊNH|NGHỊ QUYẾT|CHỈ THỊ|THÔNG BÁO)\s*:$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex LegalBasisRegex = new Regex(@"^(Căn cứ|Xét đề nghị|Xét Tờ trình|Theo đề nghị)\s+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// The lookahead skips lines that begin with C., D., L. or M., and this pattern has no
        /// IgnoreCase. "II. Mục tiêu" matches, while "C. Nội dung" does not.
        /// </summary>
        private static readonly Regex RomanHeadingRegex = new Regex(@"^(?![CDLM]\.)[IVXLCDM]{1,5}\.\s+\S+");
        private static readonly Regex RecipientHeaderRegex = new Regex(@"^Nơi nhận\s*:\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }
}
