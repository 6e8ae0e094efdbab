/*
 * Holds the heuristics and regular expressions used to recognise and rewrite parts of Vietnamese
 * administrative documents. These cover agency lines, place-and-date lines, document-type titles,
 * signer roles, block starters, and run-together ("jammed") text that needs splitting. Date lines
 * are rebuilt as "place, ngày D tháng M năm Y": days are padded to two digits, and only January
 * and February get a leading zero. KnownGenres pairs each upper-case document type with a display
 * name, code, abbreviation and template kind.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;

namespace WordPRIRENIA0AddIn
{
    public static partial class SmartRestructureEngine
    {
        /// <summary>Heuristic: agency / org line (Sở..., Ủy ban..., CHI CỤC..., small business).</summary>
        private static bool IsLikelyAgencyLine(string part)
        {
            // Lines shorter than 4 or longer than 90 characters are never treated as agency lines.
            if (part.Length < 4 || part.Length > 90) return false;
            int letters = 0, upper = 0;
            foreach (char ch in part)
            {
                if (char.IsLetter(ch)) { letters++; if (char.IsUpper(ch)) upper++; }
            }
            // Requiring three letters rejects digit-only or punctuation lines and also keeps the
            // division below from dividing by zero.
            if (letters < 3) return false;
            // Integer percentage of upper-case letters, ignoring digits and spaces; 17 of 20
            // letters gives 85 and passes, 16 of 20 gives 80 and fails.
            return upper * 100 / letters >= 85;
        }

        private static string NormalizeDateLineText(string raw)
        {
            Match m = SlashDateRegex.Match(raw);
            // Group 1 is the place, 2 the day, 3 the month and 4 the year; values are not
            // range-checked, so a day of 45 passes through as "45".
            if (m.Success && int.TryParse(m.Groups[2].Value, out int d) && int.TryParse(m.Groups[3].Value, out int mo))
            {
                // A day of 5 becomes "05"; 12 stays "12".
                string day = d >= 10 ? d.ToString(CultureInfo.InvariantCulture) : "0" + d;
                // Only months 1 and 2 are zero-padded, so 1 becomes "01" while 3 stays "3".
                string mon = (mo == 1 || mo == 2) ? "0" + mo : mo.ToString(CultureInfo.InvariantCulture);
                return $"{m.Groups[1].Value.Trim()}, ngày {day} tháng {mon} năm {m.Groups[4].Value}";
            }
            // Text not in the slash form, or whose numbers fail to parse, is returned through the
            // spell and case fixer instead.
            return VietnameseSpellAndCaseChecker.ApplyAllSafeFixes(raw, "", ToneStyle.Traditional);
        }

        private static string BuildCurrentDateLine(string placeName)
        {
            // Uses the machine's local clock at the moment of the call.
            DateTime now = DateTime.Now;
            string d = now.Day >= 10 ? now.Day.ToString(CultureInfo.InvariantCulture) : "0" + now.Day;
            string m = (now.Month == 1 || now.Month == 2) ? "0" + now.Month : now.Month.ToString(CultureInfo.InvariantCulture);
            // A null or blank place falls back to the fixed default; any other value is trimmed.
            string place = string.IsNullOrWhiteSpace(placeName) ? "Châu Thành" : placeName.Trim();
            return $"{place}, ngày {d} tháng {m} năm {now.Year}";
        }

        /// <summary>
        /// Splits on one or more tabs or on runs of three or more spaces, so ordinary single and
        /// double spacing is kept.
        /// </summary>
        private static readonly Regex TabOrMultiSpaceSplit = new Regex(@"(?:\t+|[ ]{3,})", RegexOptions.Compiled);

        /// <summary>
        /// Not anchored, so it finds a date phrase anywhere in a line, with an optional leading
        /// comma.
        /// </summary>
        private static readonly Regex DateLineRegex = new Regex(
            @"(?:,\s*)?ngày\s+\d{1,2}\s+tháng\s+\d{1,2}\s+năm\s+\d{4}",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Anchored to the whole line; the lazy place group stops at the first comma followed by
        /// "ngày", and a trailing period is optional.
        /// </summary>
        private static readonly Regex SlashDateRegex = new Regex(
            @"^(.+?),\s*ngày\s+(\d{1,2})/(\d{1,2})/(\d{4})\.?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Accepts "Số" with an optional colon followed by a run of digits, dots, letters, slashes
        /// or hyphens.
        /// </summary>
        private static readonly Regex NumberLineRegex = new Regex(
            @"^Số\s*:?\s*[\d\.\w/\-]+",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Case-sensitive and anchored at both ends, so only a line that is exactly one upper-case
        /// title matches.
        /// </summary>
        private static readonly Regex DocTypeStopRegex = new Regex(
            @"^(NGHỊ QUYẾT|QUYẾT ĐỊNH|CHỈ THỊ|QUY CHẾ|QUY ĐỊNH|THÔNG CÁO|THÔNG BÁO|HƯỚNG DẪN|CHƯƠNG TRÌNH|KẾ HOẠCH|PHƯƠNG ÁN|ĐỀ ÁN|DỰ ÁN|BÁO CÁO|BIÊN BẢN|TỜ TRÌNH|HỢP ĐỒNG|CÔNG ĐIỆN|CÔNG VĂN|BẢN GHI NHỚ|BẢN THỎA THUẬN|GIẤY ỦY QUYỀN|GIẤY MỜI|GIẤY GIỚI THIỆU|GIẤY NGHỈ PHÉP|PHIẾU GỬI|PHIẾU CHUYỂN|PHIẾU BÁO|KẾ HOẠCH BÀI DẠY|GIÁO ÁN)$",
            RegexOptions.Compiled);

        /// <summary>
        /// The negative lookahead stops a role from matching as the prefix of a longer word.
        /// </summary>
        private static readonly Regex SignerRoleRegex = new Regex(
            @"^(TM\.|KT\.|TL\.|TUQ\.|Q\.|CHỦ TỊCH|PHÓ CHỦ TỊCH|GIÁM ĐỐC|PHÓ GIÁM ĐỐC|HIỆU TRƯỞNG|PHÓ HIỆU TRƯỞNG|BÍ THƯ|PHÓ BÍ THƯ|TRƯỞNG PHÒNG|PHÓ TRƯỞNG PHÒNG|CHÁNH VĂN PHÒNG|CỤC TRƯỞNG|CHI CỤC TRƯỞNG|CHỈ HUY TRƯỞNG|THỦ TRƯỞNG|TỔ TRƯỞNG)(?!\w)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Matches list markers, "a)" points, numbered and Roman-numeral items, section headings
        /// and the usual opening phrases of legal-basis, salutation and recipient blocks.
        /// </summary>
        private static readonly Regex NewBlockStarterRegex = new Regex(
            @"^([-+•\*–]\s+|[a-zđ]\)\s+|\d{1,2}[\.\)]\s+|[IVXLCDM]{1,5}\.\s+|(PHẦN|CHƯƠNG|MỤC|Tiểu mục|Điều)\s+(\d+|[IVXLCDM]+)\b|Căn cứ\s+|Xét\s+(đề nghị|tờ trình)|Theo đề nghị\s+|Kính gửi\s*:|Nơi nhận\s*:|Về việc\s+|V/v\s+|(QUYẾT ĐỊNH|NGHỊ QUYẾT|THÔNG BÁO|CHỈ THỊ)\s*:)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Group 1 is the document type and group 2 the rest of the line, either a "Về việc"/"V/v"
        /// subject or any run of at least eight characters.
        /// </summary>
        private static readonly Regex JammedDocTypeSummaryRegex = new Regex(
            @"^(NGHỊ QUYẾT|QUYẾT ĐỊNH|CHỈ THỊ|QUY CHẾ|QUY ĐỊNH|THÔNG CÁO|THÔNG BÁO|HƯỚNG DẪN|CHƯƠNG TRÌNH|KẾ HOẠCH|PHƯƠNG ÁN|ĐỀ ÁN|DỰ ÁN|BÁO CÁO|BIÊN BẢN|TỜ TRÌNH|HỢP ĐỒNG|CÔNG ĐIỆN|GIẤY ỦY QUYỀN|GIẤY MỜI|GIẤY GIỚI THIỆU)\s*(?::\s*|\s+-\s+|\s+)((?:Về việc|V/v)\s+.+|[^\r\n]{8,})$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Words that mark a line as continuing a sentence rather than being part of a title.
        /// </summary>
        private static readonly Regex NonTitleContinuationRegex = new Regex(
            @"^(này|số|của|ngày|được|đã|sẽ|phải|trên|kèm theo|có hiệu lực|ban hành kèm)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches the semicolon and spaces before "Căn cứ" plus an upper-case letter, or before
        /// "Xét/Theo đề nghị"; the lookahead leaves that following text in place.
        /// </summary>
        private static readonly Regex JammedCanCuSplitRegex = new Regex(
            @";\s+(?=(?:Căn cứ\s+[A-ZĐÀÁẢÃẠĂẮẰẲẴẶÂẤẦẨẪẬÈÉẺẼẸÊẾỀỂỄỆÌÍỈĨỊÒÓỎÕỌÔỐỒỔỖỘƠỚỜỞỠỢÙÚỦŨỤƯỨỪỬỮỰỲÝỶỸỴ]|(?:Xét|Theo)\s+đề nghị\s+))",
            RegexOptions.Compiled);
        /// <summary>
        /// Group 1 is the command word with its colon, group 2 the article or numbered item that
        /// follows on the same line.
        /// </summary>
        private static readonly Regex JammedCommandArticleRegex = new Regex(
            @"^((?:QUYẾT ĐỊNH|NGHỊ QUYẾT|CHỈ THỊ|THÔNG BÁO)\s*:)\s+(Điều\s+\d+[\.:].*|\d+\.\s+.*)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Captures the period and spaces just before an "Điều N." or "Điều N:" heading inside a
        /// line.
        /// </summary>
        private static readonly Regex JammedMultiArticleRegex = new Regex(
            @"(\.\s+)(?=Điều\s+\d+[\.:]\s+)",
            RegexOptions.Compiled);
        /// <summary>
        /// Captures a semicolon or period and its spaces when a bullet marker and an upper-case
        /// letter follow.
        /// </summary>
        private static readonly Regex JammedBulletItemsRegex = new Regex(
            @"([;.]\s+)(?=(?:[-•\*]|[–—])\s+[A-ZĐÀÁẢÃẠĂẮẰẲẴẶÂẤẦẨẪẬÈÉẺẼẸÊẾỀỂỄỆÌÍỈĨỊÒÓỎÕỌÔỐỒỔỖỘƠỚỜỞỠỢÙÚỦŨỤƯỨỪỬỮỰỲÝỶỸỴ])",
            RegexOptions.Compiled);
        /// <summary>
        /// Group 1 is a salutation of 4 to 110 characters ending in a period; group 2 is body text
        /// that starts with one of the listed openers.
        /// </summary>
        private static readonly Regex JammedKinhGuiBodyRegex = new Regex(
            @"^(Kính gửi\s*:\s*[^;\.\r\n]{4,110}\.)\s+((?:Thực hiện|Căn cứ|Theo|Ngày|Vừa qua|Qua|Để|Nhằm|Trong|Hiện nay|Liên quan)\s+.+)$",
            RegexOptions.Compiled);
        private static readonly Regex LowercasePointMarkerRegex = new Regex(
            @"^[a-zđ]\)\s+",
            RegexOptions.Compiled);
        /// <summary>
        /// Bullets other than a plain hyphen or plus sign: dots, asterisks, and en or em dashes.
        /// </summary>
        private static readonly Regex NonStandardBulletPrefixRegex = new Regex(
            @"^(?:[•\*]|[–—])\s+",
            RegexOptions.Compiled);

        /// <summary>
        /// Several document types share one template kind; for example, plan-like types such as
        /// PHƯƠNG ÁN and ĐỀ ÁN map to KeHoach.
        /// </summary>
        private static readonly GenreDescriptor[] KnownGenres = new GenreDescriptor[]
        {
            new GenreDescriptor("QUYẾT ĐỊNH", "Quyết định", "QUYET_DINH", "QĐ", TemplateKind.QuyetDinh),
            new GenreDescriptor("TỜ TRÌNH", "Tờ trình", "TO_TRINH", "TTr", TemplateKind.ToTrinh),
            new GenreDescriptor("BÁO CÁO", "Báo cáo", "BAO_CAO", "BC", TemplateKind.BaoCao),
            new GenreDescriptor("KẾ HOẠCH", "Kế hoạch", "KE_HOACH", "KH", TemplateKind.KeHoach),
            new GenreDescriptor("THÔNG BÁO", "Thông báo", "THONG_BAO", "TB", TemplateKind.ThongBao),
            new GenreDescriptor("PHƯƠNG ÁN", "Phương án", "PHUONG_AN", "PA", TemplateKind.KeHoach),
            new GenreDescriptor("ĐỀ ÁN", "Đề án", "DE_AN", "ĐA", TemplateKind.KeHoach),
            new GenreDescriptor("DỰ ÁN", "Dự án", "DU_AN", "DA", TemplateKind.KeHoach),
            new GenreDescriptor("BIÊN BẢN", "Biên bản", "BIEN_BAN", "BB", TemplateKind.BienBan),
            new GenreDescriptor("GIẤY MỜI", "Giấy mời", "GIAY_MOI", "GM", TemplateKind.GiayMoi),
            new GenreDescriptor("NGHỊ QUYẾT", "Nghị quyết", "NGHI_QUYET", "NQ", TemplateKind.QuyetDinh),
            new GenreDescriptor("CHỈ THỊ", "Chỉ thị", "CHI_THI", "CT", TemplateKind.QuyetDinh),
            new GenreDescriptor("QUY CHẾ", "Quy chế", "QUY_CHE", "QC", TemplateKind.QuyetDinh),
            new GenreDescriptor("QUY ĐỊNH", "Quy định", "QUY_DINH", "QyĐ", TemplateKind.QuyetDinh),
            new GenreDescriptor("HƯỚNG DẪN", "Hướng dẫn", "HUONG_DAN", "HD", TemplateKind.KeHoach),
            new GenreDescriptor("CHƯƠNG TRÌNH", "Chương trình", "CHUONG_TRINH", "CTr", TemplateKind.KeHoach),
            new GenreDescriptor("HỢP ĐỒNG", "Hợp đồng", "HOP_DONG", "HĐ", TemplateKind.BienBan),
            new GenreDescriptor("CÔNG ĐIỆN", "Công điện", "CONG_DIEN", "CĐ", TemplateKind.ThongBao),
            new GenreDescriptor("THÔNG CÁO", "Thông cáo", "THONG_CAO", "TC", TemplateKind.ThongBao),
            new GenreDescriptor("GIẤY ỦY QUYỀN", "Giấy ủy quyền", "GIAY_UY_QUYEN", "GUQ", TemplateKind.GiayMoi),
            new GenreDescriptor("GIẤY GIỚI THIỆU", "Giấy giới thiệu", "GIAY_GIOI_THIEU", "GGT", TemplateKind.GiayMoi),
        };

        /// <summary>
        /// Value type with public mutable fields; copies taken from the array do not change the
        /// array entries.
        /// </summary>
        private struct GenreDescriptor
        {
            public string DocTypeUpper;
            public string DisplayName;
            public string Code;
            public string Abbr;
            public TemplateKind Kind;

            public GenreDescriptor(string upper, string display, string code, string abbr, TemplateKind kind)
            {
                DocTypeUpper = upper;
                DisplayName = display;
                Code = code;
                Abbr = abbr;
                Kind = kind;
            }
        }
    }
}
