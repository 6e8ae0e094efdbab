/*
 * Checks one paragraph of Vietnamese text at a time against spacing, punctuation, spelling,
 * tone-mark placement, date-format and capitalisation rules. AnalyzeParagraph only reports
 * TextFinding records, running every rule on the same normalised string, so findings can overlap.
 * ApplyAllSafeFixes runs the auto-fixable rules as a chain, each step rewriting the output of the
 * step before. Both use the same static word tables and compiled patterns, and both skip most
 * capitalisation rules on all-caps lines. Both also take the trimmed text of the previous
 * non-empty paragraph, so callers need to walk paragraphs in order and pass that context.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// The class holds no mutable state, only read-only tables. SpellingDictionary is an array, not
    /// a dictionary, so its entries are tried in listed order, each with a lower-case correction.
    /// TonePairsTraditionalToModern pairs a word ending toned on its first vowel (key, e.g. "òa")
    /// with the same ending toned on its second vowel (value, "oà"). KnownAbbreviations holds
    /// dotted tokens, matched ignoring case, that do not end a sentence. ProperCaseRules maps name
    /// variants to one standard spelling.
    /// </summary>
    public static class VietnameseSpellAndCaseChecker
    {
        // Từ điển lỗi chính tả thường gặp
        private static readonly KeyValuePair<string, string>[] SpellingDictionary = new KeyValuePair<string, string>[]
        {
            // Kết hợp từ phổ biến và tra cứu bổ sung
            new KeyValuePair<string, string>("sác suất", "xác suất"),
            new KeyValuePair<string, string>("xác xuất", "xác suất"),
            new KeyValuePair<string, string>("xử dụng", "sử dụng"),
            new KeyValuePair<string, string>("sử lý", "xử lý"),
            new KeyValuePair<string, string>("sát nhập", "sáp nhập"),
            new KeyValuePair<string, string>("chỉnh chu", "chỉn chu"),
            new KeyValuePair<string, string>("suất sắc", "xuất sắc"),
            new KeyValuePair<string, string>("lãng mạng", "lãng mạn"),
            new KeyValuePair<string, string>("thăm quan", "tham quan"),
            new KeyValuePair<string, string>("cọ sát", "cọ xát"),
            new KeyValuePair<string, string>("sán lạn", "xán lạn"),
            new KeyValuePair<string, string>("chất phát", "chất phác"),
            new KeyValuePair<string, string>("vô hình chung", "vô hình trung"),
            new KeyValuePair<string, string>("tựu chung", "tựu trung"),
            new KeyValuePair<string, string>("trao dồi", "trau dồi"),
            new KeyValuePair<string, string>("bổ xung", "bổ sung"),
            new KeyValuePair<string, string>("sắp sếp", "sắp xếp"),
            new KeyValuePair<string, string>("đề suất", "đề xuất"),
            new KeyValuePair<string, string>("sửa chửa", "sửa chữa"),
            new KeyValuePair<string, string>("sữa chữa", "sửa chữa"),
            new KeyValuePair<string, string>("tiêu chuẫn", "tiêu chuẩn"),
            new KeyValuePair<string, string>("nổ lực", "nỗ lực"),
            new KeyValuePair<string, string>("dành giụm", "dành dụm"),
            new KeyValuePair<string, string>("dành giật", "giành giật"),
            new KeyValuePair<string, string>("nghành", "ngành"),
            new KeyValuePair<string, string>("triễn khai", "triển khai"),
            new KeyValuePair<string, string>("phát triễn", "phát triển"),
            new KeyValuePair<string, string>("điều chĩnh", "điều chỉnh"),
            new KeyValuePair<string, string>("nguyên tắt", "nguyên tắc"),
            new KeyValuePair<string, string>("bắt buột", "bắt buộc"),
            new KeyValuePair<string, string>("khắt phục", "khắc phục"),
            new KeyValuePair<string, string>("nghiêm tút", "nghiêm túc"),
            new KeyValuePair<string, string>("chuẩn đoán", "chẩn đoán"),
            new KeyValuePair<string, string>("chín xác", "chính xác"),
            new KeyValuePair<string, string>("kiễm tra", "kiểm tra"),
            new KeyValuePair<string, string>("giãi quyết", "giải quyết"),
            new KeyValuePair<string, string>("kết quã", "kết quả"),
            new KeyValuePair<string, string>("bão đảm", "bảo đảm"),
            new KeyValuePair<string, string>("đãm bảo", "đảm bảo"),
            new KeyValuePair<string, string>("chủ nghỉa", "chủ nghĩa"),
            new KeyValuePair<string, string>("qui định", "quy định"),
            new KeyValuePair<string, string>("qui trình", "quy trình"),
            new KeyValuePair<string, string>("qui chuẩn", "quy chuẩn"),
            new KeyValuePair<string, string>("qui chế", "quy chế"),
            new KeyValuePair<string, string>("qui hoạch", "quy hoạch"),
            new KeyValuePair<string, string>("qui phạm", "quy phạm"),
            new KeyValuePair<string, string>("qui mô", "quy mô"),
            new KeyValuePair<string, string>("qui tắc", "quy tắc"),
            new KeyValuePair<string, string>("quiền lợi", "quyền lợi"),
            new KeyValuePair<string, string>("dám đốc", "giám đốc"),
            new KeyValuePair<string, string>("trưởng phong", "trưởng phòng"),
            new KeyValuePair<string, string>("thủ tuc", "thủ tục"),
            new KeyValuePair<string, string>("công tac", "công tác"),
            new KeyValuePair<string, string>("căn cư", "căn cứ"),
            new KeyValuePair<string, string>("ban hanh", "ban hành"),
            new KeyValuePair<string, string>("thực hiên", "thực hiện"),
            new KeyValuePair<string, string>("tổ chưc", "tổ chức"),
            new KeyValuePair<string, string>("công chưc", "công chức"),
            new KeyValuePair<string, string>("viên chưc", "viên chức"),
            new KeyValuePair<string, string>("chũ tịch", "chủ tịch"),
            new KeyValuePair<string, string>("trường họp", "trường hợp"),
            new KeyValuePair<string, string>("phối họp", "phối hợp"),
            new KeyValuePair<string, string>("chứng thưc", "chứng thực"),
            new KeyValuePair<string, string>("sát thực", "sát thực"),
            new KeyValuePair<string, string>("độc giả", "độc giả"),
            new KeyValuePair<string, string>("giãm", "giảm"),
            new KeyValuePair<string, string>("mục đính", "mục đích"),
            new KeyValuePair<string, string>("khẳng đinh", "khẳng định"),
            new KeyValuePair<string, string>("hoạt đông", "hoạt động"),
            new KeyValuePair<string, string>("xây dưng", "xây dựng"),
            new KeyValuePair<string, string>("bộ máy", "bộ máy"),
            new KeyValuePair<string, string>("cải cách", "cải cách"),
            new KeyValuePair<string, string>("hành chánh", "hành chính"),
            new KeyValuePair<string, string>("tài chánh", "tài chính"),
            new KeyValuePair<string, string>("văn bãn", "văn bản"),
            new KeyValuePair<string, string>("pháp luât", "pháp luật"),
            new KeyValuePair<string, string>("hướng dẩn", "hướng dẫn"),
            new KeyValuePair<string, string>("chỉ dẩn", "chỉ dẫn"),
            new KeyValuePair<string, string>("nhắc nhở", "nhắc nhở"),
            new KeyValuePair<string, string>("nhắt nhở", "nhắc nhở"),
            new KeyValuePair<string, string>("khuyến khít", "khuyến khích"),
            new KeyValuePair<string, string>("tập huấn", "tập huấn"),
            new KeyValuePair<string, string>("tập huân", "tập huấn"),
            new KeyValuePair<string, string>("sửa đổi", "sửa đổi"),
            new KeyValuePair<string, string>("sữa đổi", "sửa đổi"),
            new KeyValuePair<string, string>("bổ xung", "bổ sung"),
            new KeyValuePair<string, string>("đình chỉ", "đình chỉ"),
            new KeyValuePair<string, string>("đinh chỉ", "đình chỉ"),
            new KeyValuePair<string, string>("chính sác", "chính sách"),
            new KeyValuePair<string, string>("kỹ lưỡng", "kỹ lưỡng"),
            new KeyValuePair<string, string>("kĩ lưỡng", "kỹ lưỡng"),
            new KeyValuePair<string, string>("kỹ năng", "kỹ năng"),
            new KeyValuePair<string, string>("kĩ năng", "kỹ năng"),
            new KeyValuePair<string, string>("kỹ sư", "kỹ sư"),
            new KeyValuePair<string, string>("kĩ sư", "kỹ sư"),
            new KeyValuePair<string, string>("kỷ luật", "kỷ luật"),
            new KeyValuePair<string, string>("kỉ luật", "kỷ luật"),
            new KeyValuePair<string, string>("quản lí", "quản lý"),
            new KeyValuePair<string, string>("xử lí", "xử lý"),
            new KeyValuePair<string, string>("hợp lí", "hợp lý"),
            new KeyValuePair<string, string>("đại lí", "đại lý"),
            new KeyValuePair<string, string>("nguyên lí", "nguyên lý"),
            new KeyValuePair<string, string>("lí do", "lý do"),
            new KeyValuePair<string, string>("lí lịch", "lý lịch"),
            new KeyValuePair<string, string>("địa lí", "địa lý"),
            new KeyValuePair<string, string>("ý kiến", "ý kiến"),
            new KeyValuePair<string, string>("ỉ lại", "ỷ lại"),
            new KeyValuePair<string, string>("bảo hiểm", "bảo hiểm"),
            new KeyValuePair<string, string>("bão hiểm", "bảo hiểm"),
            new KeyValuePair<string, string>("đặc biệt", "đặc biệt"),
            new KeyValuePair<string, string>("đặt biệt", "đặc biệt"),
            new KeyValuePair<string, string>("đạt chuẩn", "đạt chuẩn"),
            new KeyValuePair<string, string>("đặt chuẩn", "đạt chuẩn"),
            new KeyValuePair<string, string>("dứt điểm", "dứt điểm"),
            new KeyValuePair<string, string>("giứt điểm", "dứt điểm"),
            new KeyValuePair<string, string>("gián tiếp", "gián tiếp"),
            new KeyValuePair<string, string>("dán tiếp", "gián tiếp"),
            new KeyValuePair<string, string>("sơ xuất", "sơ suất"),
            new KeyValuePair<string, string>("sơ suất", "sơ suất"),
            new KeyValuePair<string, string>("trục trặc", "trục trặc"),
            new KeyValuePair<string, string>("trụt trặt", "trục trặc"),
            new KeyValuePair<string, string>("bàng quang", "bàng quan"),
            new KeyValuePair<string, string>("cứu cánh", "cứu cánh"),
            new KeyValuePair<string, string>("trí thức", "trí thức"),
            new KeyValuePair<string, string>("chí thức", "trí thức"),
            new KeyValuePair<string, string>("lịch sử", "lịch sử"),
            new KeyValuePair<string, string>("lịch sữ", "lịch sử"),
            new KeyValuePair<string, string>("văn hóa", "văn hóa"),
            new KeyValuePair<string, string>("văn hoá", "văn hoá"),
        };

        // Các cặp dấu thanh cũ -> mới (hiện đại)
        private static readonly KeyValuePair<string, string>[] TonePairsTraditionalToModern = new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("òa", "oà"),
            new KeyValuePair<string, string>("óa", "oá"),
            new KeyValuePair<string, string>("ỏa", "oả"),
            new KeyValuePair<string, string>("õa", "oã"),
            new KeyValuePair<string, string>("ọa", "oạ"),
            new KeyValuePair<string, string>("òe", "oè"),
            new KeyValuePair<string, string>("óe", "oé"),
            new KeyValuePair<string, string>("ỏe", "oẻ"),
            new KeyValuePair<string, string>("õe", "oẽ"),
            new KeyValuePair<string, string>("ọe", "oẹ"),
            new KeyValuePair<string, string>("ùy", "uỳ"),
            new KeyValuePair<string, string>("úy", "uý"),
            new KeyValuePair<string, string>("ủy", "uỷ"),
            new KeyValuePair<string, string>("ũy", "uỹ"),
            new KeyValuePair<string, string>("ụy", "uỵ"),
        };

        // Token viết tắt phổ biến
        private static readonly HashSet<string> KnownAbbreviations = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "TP.", "Q.", "P.", "TX.", "TT.", "H.", "X.", "T.", "ThS.", "TS.", "GS.", "PGS.", "Mr.", "Mrs.", "Ms.", "Dr.", "St.", "vd.", "v.v.", "vv.", "tr.", "t.", "Đ/c."
        };

        // Biểu thức đóng gói tối ưu tĩnh
        private static readonly Regex MultiSpaceRegex = new Regex(@"(?<=\S)[ \t]{2,}(?=\S)", RegexOptions.Compiled);
        /// <summary>
        /// Removes spaces or tabs in front of a comma, period, semicolon, colon, question mark,
        /// exclamation mark or closing parenthesis, so "chào ." becomes "chào.". The pattern above
        /// it, MultiSpaceRegex, only matches runs of two or more spaces or tabs with non-space text
        /// on both sides, so leading and trailing blanks are never touched.
        /// </summary>
        private static readonly Regex SpaceBeforePunctRegex = new Regex(@"[ \t]+([,\.;:\?\!\)])", RegexOptions.Compiled);
        /// <summary>
        /// Finds a punctuation mark (group 1) directly followed by a letter (group 2), as in "a,b".
        /// Callers filter each match through IsIgnoredPunctuationContext, so abbreviations such as
        /// "TP.Hồ" and web or mail addresses stay joined.
        /// </summary>
        private static readonly Regex MissingSpaceAfterPunctRegex = new Regex(@"([,\.;:\?\!])([\p{L}])", RegexOptions.Compiled);
        /// <summary>
        /// Matches a word of at least two letters that repeats after spaces or tabs, using the
        /// backreference \1. IgnoreCase lets "Các các" match, and the letter lookarounds stop it
        /// matching inside longer words. Group 1 keeps the first copy, so "các các" becomes "các".
        /// </summary>
        private static readonly Regex DuplicateWordRegex = new Regex(@"(?<![\p{L}])([\p{L}]{2,})[ \t]+\1(?![\p{L}])", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches a spelled-out date "ngày D tháng M năm YYYY" in any case, capturing a one- or
        /// two-digit day, a one- or two-digit month and a four-digit year. The range checks and
        /// zero-padding are done by the callers, not here.
        /// </summary>
        private static readonly Regex DatePRIRENIA0Regex = new Regex(@"\bngày\s+(\d{1,2})\s+tháng\s+(\d{1,2})\s+năm\s+(\d{4})\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// The pattern is case-sensitive, so it only matches a lower-case unit word followed by an
        /// Arabic number or an upper-case Roman numeral, such as "điều 5" or "chương IV". The
        /// letter lookbehind stops a match from starting mid-word. Because matching starts at the
        /// leftmost position, "tiểu mục 2" matches as a whole.
        /// </summary>
        private static readonly Regex UnitUpperRegex = new Regex(@"(?<![\p{L}])(phần|chương|mục|tiểu mục|điều)\s+(\d+|[IVXLCDM]+)\b", RegexOptions.Compiled);
        /// <summary>
        /// Matches a capitalised "Khoản" or "Điểm" followed by a label of lower-case letters, đ or
        /// digits, as in "theo Khoản 2". The first lookbehind rejects a match whose preceding
        /// whitespace character follows a sentence end or a line break, so a real sentence start
        /// keeps its capital. That lookbehind inspects exactly one whitespace character.
        /// </summary>
        private static readonly Regex SubUnitLowerRegex = new Regex(@"(?<![\.\?\!\r\n]\s)(?<![\p{L}])(Khoản|Điểm)\s+([a-zđ0-9]+)\b", RegexOptions.Compiled);
        /// <summary>
        /// Finds a lower-case letter after a period, question mark or exclamation mark plus
        /// whitespace. Group 1 is the mark; callers pass its index to IsAbbreviationEndingAt so
        /// that "TP. hồ" is not treated as a new sentence.
        /// </summary>
        private static readonly Regex SentenceCapRegex = new Regex(@"([\.\?\!])\s+(\p{Ll})", RegexOptions.Compiled);

        // Mẫu quy tắc viết hoa tên riêng đặc điểm NĐ 30
        private static readonly KeyValuePair<string, string>[] ProperCaseRules = new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("ủy ban nhân dân", "Ủy ban nhân dân"),
            new KeyValuePair<string, string>("uỷ ban nhân dân", "Ủy ban nhân dân"),
            new KeyValuePair<string, string>("Ủy ban Nhân dân", "Ủy ban nhân dân"),
            new KeyValuePair<string, string>("Ủy Ban Nhân Dân", "Ủy ban nhân dân"),
            new KeyValuePair<string, string>("hội đồng nhân dân", "Hội đồng nhân dân"),
            new KeyValuePair<string, string>("Hội đồng Nhân dân", "Hội đồng nhân dân"),
            new KeyValuePair<string, string>("Hội Đồng Nhân Dân", "Hội đồng nhân dân"),
            new KeyValuePair<string, string>("tòa án nhân dân", "Tòa án nhân dân"),
            new KeyValuePair<string, string>("viện kiểm sát nhân dân", "Viện kiểm sát nhân dân"),
            new KeyValuePair<string, string>("thủ đô hà nội", "Thủ đô Hà Nội"),
            new KeyValuePair<string, string>("thủ đô Hà Nội", "Thủ đô Hà Nội"),
            new KeyValuePair<string, string>("thành phố hồ chí minh", "Thành phố Hồ Chí Minh"),
            new KeyValuePair<string, string>("Thành Phố Hồ Chí Minh", "Thành phố Hồ Chí Minh"),
            new KeyValuePair<string, string>("thành phố Hồ Chí Minh", "Thành phố Hồ Chí Minh"),
            new KeyValuePair<string, string>("chính phủ", "Chính phủ"),
            new KeyValuePair<string, string>("thủ tướng chính phủ", "Thủ tướng Chính phủ"),
            new KeyValuePair<string, string>("quốc hội", "Quốc hội"),
            new KeyValuePair<string, string>("chủ tịch nước", "Chủ tịch nước"),
            new KeyValuePair<string, string>("cộng hòa xã hội chủ nghĩa việt nam", "Cộng hòa xã hội chủ nghĩa Việt Nam"),
        };

        /// <summary>
        /// Chuẩn hóa chuỗi văn bản lỗi Unicode tổ hợp thành dựng sẵn (NFC).
        /// </summary>
        public static string NormalizeUnicodeNfc(string input)
        {
            // Null and empty input are returned unchanged instead of being normalised.
            if (string.IsNullOrEmpty(input)) return input;
            return input.Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Phân tích cấp độ 1 cho một đoạn văn bản (Không tự động).
        /// </summary>
        public static List<TextFinding> AnalyzeParagraph(string rawParagraphText, int paragraphIndex, string previousNonEmptyTrimmedText, ToneStyle toneStyle, bool skipAllCapsHeading = true)
        {
            // This is a read-only pass: the paragraph is not changed, and each numbered step below
            // appends zero or more findings to this list. All offsets refer to the end-trimmed
            // text after NFC normalisation, not to rawParagraphText, so mapping them back must
            // allow for composed characters being shorter. With skipAllCapsHeading true, an
            // all-caps line skips the dictionary and syllable checks. Steps 7 and 8 are skipped on
            // an all-caps line whatever the flag says.
            List<TextFinding> findings = new List<TextFinding>();
            // Null or empty input yields an empty list, not null.
            if (string.IsNullOrEmpty(rawParagraphText)) return findings;

            // Loại bỏ ký tự kết thúc đoạn của VBA gốc để kiểm tra nội dung thuần túy
            string text = rawParagraphText.TrimEnd('\r', '\n', (char)7);
            // Only trailing CR, LF and character 7 are stripped, so offsets still count from the
            // start of the raw paragraph. Whitespace-only content gives no findings.
            if (string.IsNullOrWhiteSpace(text)) return findings;

            // 1. Chuẩn hóa NFC
            string nfc = text.Normalize(NormalizationForm.FormC);
            // The comparison is ordinal, so a finding is raised only when normalisation actually
            // changes code points; text that is already composed gives nothing here.
            if (!string.Equals(text, nfc, StringComparison.Ordinal))
            {
                // The NFC finding spans the whole paragraph because normalisation can change the
                // text anywhere in it.
                findings.Add(new TextFinding
                {
                    Category = IssueCategory.SpellingAndPunctuation,
                    Severity = IssueSeverity.Warning,
                    ParagraphIndex = paragraphIndex,
                    StartOffset = 0,
                    Length = text.Length,
                    OriginalText = text,
                    SuggestedText = nfc,
                    RuleCode = "UNICODE_NFC",
                    Description = "Phát hiện mã Unicode tổ hợp (dễ lỗi dấu khi mở trên máy khác), nên chuẩn hóa sang Unicode dựng sẵn (NFC).",
                    CanAutoFix = true
                });
                // From here on every rule runs on the composed text. Later offsets are relative to
                // it, which matches the first step of ApplyAllSafeFixes.
                text = nfc;
            }

            // 2. Đụng từ và khoảng trắng
            MatchCollection spacesMatches = MultiSpaceRegex.Matches(text);
            // Each run of two or more spaces or tabs between words becomes one finding that
            // suggests a single space. For example, "a   b" gives offset 1 and length 3.
            foreach (Match match in spacesMatches)
            {
                findings.Add(new TextFinding
                {
                    Category = IssueCategory.SpellingAndPunctuation,
                    Severity = IssueSeverity.Warning,
                    ParagraphIndex = paragraphIndex,
                    StartOffset = match.Index,
                    Length = match.Length,
                    OriginalText = match.Value,
                    SuggestedText = " ",
                    RuleCode = "MULTI_SPACE",
                    Description = "Thừa khoảng trắng liên tiếp giữa các từ.",
                    CanAutoFix = true
                });
            }

            MatchCollection beforePunctMatches = SpaceBeforePunctRegex.Matches(text);
            // Group 1 is the punctuation itself, so the suggestion drops the whitespace and keeps
            // the mark: " ," becomes ",".
            foreach (Match match in beforePunctMatches)
            {
                findings.Add(new TextFinding
                {
                    Category = IssueCategory.SpellingAndPunctuation,
                    Severity = IssueSeverity.Warning,
                    ParagraphIndex = paragraphIndex,
                    StartOffset = match.Index,
                    Length = match.Length,
                    OriginalText = match.Value,
                    SuggestedText = match.Groups[1].Value,
                    RuleCode = "SPACE_BEFORE_PUNCT",
                    Description = $"Không đặt khoảng trắng trước dấu '{match.Groups[1].Value}'.",
                    CanAutoFix = true
                });
            }

            MatchCollection afterPunctMatches = MissingSpaceAfterPunctRegex.Matches(text);
            foreach (Match match in afterPunctMatches)
            {
                // Matches inside abbreviations, URLs, mail addresses and similar contexts are
                // dropped here. For example, "TP.Hồ" gets no finding because "TP." is a known
                // abbreviation.
                if (!IsIgnoredPunctuationContext(text, match.Index))
                {
                    // The suggestion inserts one space between the mark and the letter: the match
                    // ",b" in "a,b" becomes ", b".
                    findings.Add(new TextFinding
                    {
                        Category = IssueCategory.SpellingAndPunctuation,
                        Severity = IssueSeverity.Warning,
                        ParagraphIndex = paragraphIndex,
                        StartOffset = match.Index,
                        Length = match.Length,
                        OriginalText = match.Value,
                        SuggestedText = match.Groups[1].Value + " " + match.Groups[2].Value,
                        RuleCode = "SPACE_AFTER_PUNCT",
                        Description = $"Thiếu khoảng trắng sau dấu '{match.Groups[1].Value}'.",
                        CanAutoFix = true
                    });
                }
            }

            MatchCollection dupMatches = DuplicateWordRegex.Matches(text);
            // These are reported as Errors. The suggestion keeps only the first copy with its own
            // casing, so "Các các" becomes "Các".
            foreach (Match match in dupMatches)
            {
                findings.Add(new TextFinding
                {
                    Category = IssueCategory.SpellingAndPunctuation,
                    Severity = IssueSeverity.Error,
                    ParagraphIndex = paragraphIndex,
                    StartOffset = match.Index,
                    Length = match.Length,
                    OriginalText = match.Value,
                    SuggestedText = match.Groups[1].Value,
                    RuleCode = "DUP_WORD",
                    Description = $"Lặp từ liên tiếp: \"{match.Value}\".",
                    CanAutoFix = true
                });
            }

            // Computed once on the normalised text and reused by the gates below. A line counts as
            // all caps only with at least three upper-case letters and no lower-case ones.
            bool lineIsAllCaps = IsAllCapsLine(text);

            // Spelling is checked unless the caller asked to skip headings and this line is also
            // all capitals.
            if (!skipAllCapsHeading || !lineIsAllCaps)
            {
                // 3. Lỗi chính tả trong từ điển
                foreach (KeyValuePair<string, string> item in SpellingDictionary)
                {
                    // An entry whose key equals its value cannot produce a change, so it is
                    // skipped before a pattern is built.
                    if (string.Equals(item.Key, item.Value, StringComparison.Ordinal)) continue;

                    // Regex.Escape makes the phrase literal, and the letter lookarounds make it
                    // match only whole words, so "giãm" is not found inside a longer word. A new
                    // pattern is built for each entry on each call.
                    string pattern = @"(?<![\p{L}])" + Regex.Escape(item.Key) + @"(?![\p{L}])";
                    // IgnoreCase lets "Xử dụng" and "XỬ DỤNG" match the lower-case key; the
                    // original casing is restored on the next step.
                    MatchCollection matches = Regex.Matches(text, pattern, RegexOptions.IgnoreCase);
                    foreach (Match match in matches)
                    {
                        // Copies the matched casing onto the correction: "Xử dụng" becomes "Sử
                        // dụng" and "XỬ DỤNG" becomes "SỬ DỤNG".
                        string suggested = PreserveCasing(match.Value, item.Value);
                        // Only suggestions that actually differ from the matched text become
                        // findings.
                        if (!string.Equals(match.Value, suggested, StringComparison.Ordinal))
                        {
                            // Each entry is searched separately in the same unchanged text, so
                            // entries whose phrases overlap can each report a finding on the same
                            // span.
                            findings.Add(new TextFinding
                            {
                                Category = IssueCategory.SpellingAndPunctuation,
                                Severity = IssueSeverity.Error,
                                ParagraphIndex = paragraphIndex,
                                StartOffset = match.Index,
                                Length = match.Length,
                                OriginalText = match.Value,
                                SuggestedText = suggested,
                                RuleCode = "SPELL_DICT",
                                Description = $"Lỗi chính tả: \"{match.Value}\" → \"{suggested}\".",
                                CanAutoFix = true
                            });
                        }
                    }
                }
            }
            
            // 4. Rà soát vị trí dấu thanh
            AnalyzeTonePlacement(text, paragraphIndex, toneStyle, findings);

            // 5. Kiểm tra tính độc lập token (Offline Spell-check fallback)
            if (!skipAllCapsHeading || !lineIsAllCaps)
            {
                // Every maximal run of letters is one token. Digits, punctuation and spaces split
                // tokens, so "Hà-Nội" is two tokens.
                MatchCollection tokens = Regex.Matches(text, @"[\p{L}]+");
                foreach (Match tokenMatch in tokens)
                {
                    string word = tokenMatch.Value;
                    // VietnameseSyllableChecker decides what counts as valid. Any token it rejects
                    // is reported as a Warning with an empty suggestion and CanAutoFix false, so
                    // ApplyAllSafeFixes has no counterpart to this step.
                    if (!VietnameseSyllableChecker.IsValidVietnameseOrKnownWord(word))
                    {
                        findings.Add(new TextFinding
                        {
                            Category = IssueCategory.SpellingAndPunctuation,
                            Severity = IssueSeverity.Warning,
                            ParagraphIndex = paragraphIndex,
                            StartOffset = tokenMatch.Index,
                            Length = tokenMatch.Length,
                            OriginalText = word,
                            SuggestedText = "", // Do offline analyzer doesn't know correct so, user reviews manually
                            RuleCode = "OFFLINE_SYLLABLE",
                            Description = $"Nghi ngờ lỗi gõ/chính tả (không đúng cấu trúc âm tiết tiếng Việt): \"{word}\".",
                            CanAutoFix = false
                        });
                    }
                }
            }

            // 6. Định dạng ngày/tháng chuẩn ND 30
            MatchCollection datesPRIRENIA0 = DatePRIRENIA0Regex.Matches(text);
            // Dates are checked on every line, all-caps headings included.
            foreach (Match d in datesPRIRENIA0)
            {
                // If either number fails to parse, the date is skipped without a finding.
                if (int.TryParse(d.Groups[1].Value, out int day) && int.TryParse(d.Groups[2].Value, out int month))
                {
                    string origDay = d.Groups[1].Value;
                    string origMonth = d.Groups[2].Value;
                    // Days 1–9 get a leading zero, and days 10 and up keep their digits: "5"
                    // becomes "05", while "15" stays "15".
                    string targetDay = day >= 1 && day <= 9 ? "0" + day : day.ToString(CultureInfo.InvariantCulture);
                    // Only months 1 and 2 are padded, and months 3–12 lose any zero. So "03"
                    // parses to 3 and is suggested as "3", while "1" becomes "01".
                    string targetMonth = (month == 1 || month == 2) ? "0" + month : month.ToString(CultureInfo.InvariantCulture);

                    // A day outside 1–31 or a month outside 1–12 gives no finding.
                    if (day >= 1 && day <= 31 && month >= 1 && month <= 12)
                    {
                        // Compares the original digit strings with the targets. "ngày 05 tháng 3"
                        // passes, while "ngày 5 tháng 03" is flagged with the suggestion "ngày 05
                        // tháng 3".
                        if (origDay != targetDay || origMonth != targetMonth)
                        {
                            // The text is in NFC here, where "ngày" is four characters long, so
                            // the first four characters of the match keep their original casing,
                            // such as "Ngày".
                            string prefix = text.Substring(d.Index, 4); // "ngày" hoặc "Ngày"
                            // The rebuilt form uses single spaces and lower-case "tháng" and
                            // "năm", so extra spacing or capitals inside a matched date are
                            // normalised as well.
                            string suggested = $"{prefix} {targetDay} tháng {targetMonth} năm {d.Groups[3].Value}";
                            findings.Add(new TextFinding
                            {
                                Category = IssueCategory.CapitalizationPRIRENIA0,
                                Severity = IssueSeverity.Warning,
                                ParagraphIndex = paragraphIndex,
                                StartOffset = d.Index,
                                Length = d.Length,
                                OriginalText = d.Value,
                                SuggestedText = suggested,
                                RuleCode = "PRIRENIA0_DATE",
                                Description = $"Theo Phụ lục I NĐ 30/2020: ngày < 10 và tháng 1, 2 phải thêm số 0 phía trước; tháng 3-12 không thêm số 0 (\"{suggested}\").",
                                CanAutoFix = true
                            });
                        }
                    }
                }
            }

            // Chỉ thực hiện tiếp nhóm 7 & 8 nếu không phải dòng tiêu đề VIẾT HOA TOÀN BỘ
            if (!lineIsAllCaps)
            {
                // 7. Viết hoa đơn vị thẩm quyền: Phần, Chương, Mục, Tiểu mục, Điều
                MatchCollection unitMatches = UnitUpperRegex.Matches(text);
                foreach (Match m in unitMatches)
                {
                    string unitType = m.Groups[1].Value;
                    char firstChar = unitType[0];
                    // UnitUpperRegex is case-sensitive and lists only lower-case words, so every
                    // match it returns starts with a lower-case letter here.
                    if (char.IsLower(firstChar))
                    {
                        // Upper-cases only the first letter using vi-VN rules, so "tiểu mục 2"
                        // becomes "Tiểu mục 2". Any whitespace between the word and the number
                        // shrinks to one space in the suggestion.
                        string cap = char.ToUpper(firstChar, CultureInfo.GetCultureInfo("vi-VN")) + unitType.Substring(1);
                        string sug = cap + " " + m.Groups[2].Value;
                        findings.Add(new TextFinding
                        {
                            Category = IssueCategory.CapitalizationPRIRENIA0,
                            Severity = IssueSeverity.Warning,
                            ParagraphIndex = paragraphIndex,
                            StartOffset = m.Index,
                            Length = m.Length,
                            OriginalText = m.Value,
                            SuggestedText = sug,
                            RuleCode = "PRIRENIA0_UNIT_CAP",
                            Description = $"Phụ lục II NĐ 30: Khi viện dẫn phần, chương, mục, tiểu mục, điều cụ thể phải viết hoa (\"{sug}\").",
                            CanAutoFix = true
                        });
                    }
                }

                // Khoản, Điểm thường không viết hoa khi viện dẫn giữa câu
                MatchCollection subMatches = SubUnitLowerRegex.Matches(text);
                foreach (Match m in subMatches)
                {
                    // A match at the very start of the paragraph is a heading or sentence start,
                    // so it keeps its capital.
                    if (m.Index != 0)
                    {
                        string unitType = m.Groups[1].Value;
                        // Lower-cases the whole word, so "theo Khoản 2" gets the suggestion "khoản
                        // 2".
                        string lower = unitType.ToLower(CultureInfo.GetCultureInfo("vi-VN"));
                        string sug = lower + " " + m.Groups[2].Value;
                        findings.Add(new TextFinding
                        {
                            Category = IssueCategory.CapitalizationPRIRENIA0,
                            Severity = IssueSeverity.Warning,
                            ParagraphIndex = paragraphIndex,
                            StartOffset = m.Index,
                            Length = m.Length,
                            OriginalText = m.Value,
                            SuggestedText = sug,
                            RuleCode = "PRIRENIA0_SUBUNIT_LOWER",
                            Description = $"Phụ lục II NĐ 30: Không viết hoa chữ \"{lower}\" khi viện dẫn giữa câu.",
                            CanAutoFix = true
                        });
                    }
                }

                // Quy tắc Ủy ban nhân dân, Hội đồng nhân dân...
                foreach (KeyValuePair<string, string> rule in ProperCaseRules)
                {
                    // ProperCaseRules keys are matched ignoring case, so entries that differ only
                    // in capitals hit the same text. For example, "ủy ban nhân dân" and "Ủy Ban
                    // Nhân Dân" match the same span, and each can add a finding for it.
                    string pattern = @"(?<![\p{L}])" + Regex.Escape(rule.Key) + @"(?![\p{L}])";
                    MatchCollection matches = Regex.Matches(text, pattern, RegexOptions.IgnoreCase);
                    // The standard form takes the tone placement of the chosen style.
                    string proper = NormalizeTonePlacementInText(rule.Value, toneStyle);
                    // For example, with ToneStyle.Modern FixWordTone turns "Ủy" into "Uỷ", so
                    // proper becomes "Uỷ ban nhân dân", and text already written that way produces
                    // nothing.
                    foreach (Match match in matches)
                    {
                        // Bỏ qua nếu đã viết đúng dạng chuẩn
                        if (string.Equals(match.Value, proper, StringComparison.Ordinal)) continue;
                        if (rule.Key == "chính phủ" && match.Value == "Chính phủ") continue;
                        if (rule.Key == "quốc hội" && match.Value == "Quốc hội") continue;

                        findings.Add(new TextFinding
                        {
                            Category = IssueCategory.CapitalizationPRIRENIA0,
                            Severity = IssueSeverity.Warning,
                            ParagraphIndex = paragraphIndex,
                            StartOffset = match.Index,
                            Length = match.Length,
                            OriginalText = match.Value,
                            SuggestedText = proper,
                            RuleCode = "PRIRENIA0_PROPER_NAME",
                            Description = $"Phụ lục II NĐ 30: Chuẩn hóa viết hoa \"{match.Value}\" → \"{proper}\".",
                            CanAutoFix = true
                        });
                    }
                }

                // Kiểm tra viết hoa chữ cái đầu âm tiết của câu
                MatchCollection sentenceMatches = SentenceCapRegex.Matches(text);
                foreach (Match m in sentenceMatches)
                {
                    // Skips marks that close a known abbreviation, such as "TP. hồ". For '?' and
                    // '!' the abbreviation test always returns false.
                    if (!IsAbbreviationEndingAt(text, m.Index))
                    {
                        string letter = m.Groups[2].Value;
                        string upper = letter.ToUpper(CultureInfo.GetCultureInfo("vi-VN"));
                        // A letter with no distinct upper-case form compares equal to its
                        // upper-case version and is not reported.
                        if (letter != upper)
                        {
                            // The finding covers only the single letter in group 2 and is reported
                            // as an Error.
                            findings.Add(new TextFinding
                            {
                                Category = IssueCategory.CapitalizationPRIRENIA0,
                                Severity = IssueSeverity.Error,
                                ParagraphIndex = paragraphIndex,
                                StartOffset = m.Groups[2].Index,
                                Length = 1,
                                OriginalText = letter,
                                SuggestedText = upper,
                                RuleCode = "SENTENCE_CAP",
                                Description = "Viết hoa chữ cái đầu âm tiết thứ nhất của câu sau dấu kết thúc câu.",
                                CanAutoFix = true
                            });
                        }
                    }
                }

                // 8. Chữ cái đầu đoạn văn và sau dấu đầu dòng
                CheckParagraphStartCapitalization(text, paragraphIndex, previousNonEmptyTrimmedText, findings);
            }

            // The list is ordered by rule step, then by position within each step; it is not
            // sorted by offset overall.
            return findings;
        }

        /// <summary>
        /// Thực thi thay thế tức thì toàn bộ đoạn văn bản.
        /// </summary>
        public static string ApplyAllSafeFixes(string rawParagraphText, string previousNonEmptyTrimmedText, ToneStyle toneStyle)
        {
            // Rewrites the paragraph by chaining the auto-fixable rules of AnalyzeParagraph, with
            // each replacement running on the output of the step before. The result can therefore
            // differ from applying the reported findings one by one. Null or empty input is
            // returned unchanged. There is no skip flag: all-caps lines always skip spelling and
            // the capitalisation rules, while the spacing, tone and date fixes still apply.
            if (string.IsNullOrEmpty(rawParagraphText)) return rawParagraphText;

            // Giữ nguyên ký tự xuống dòng ở cuối (\r, \n, \r\n)
            string suffix = "";
            string text = rawParagraphText;
            // Exactly one trailing line break (CRLF, CR or LF) is set aside and reattached at the
            // end. Any other trailing character, including character 7, stays in the text being
            // fixed.
            if (text.EndsWith("\r\n")) { suffix = "\r\n"; text = text.Substring(0, text.Length - 2); }
            else if (text.EndsWith("\r") || text.EndsWith("\n")) { suffix = text.Substring(text.Length - 1); text = text.Substring(0, text.Length - 1); }

            // Whitespace-only content returns the original string, line break included.
            if (string.IsNullOrWhiteSpace(text)) return rawParagraphText;

            // 1. Unicode NFC
            text = text.Normalize(NormalizationForm.FormC);

            // 2. Khoảng trắng thừa và dấu
            text = MultiSpaceRegex.Replace(text, " ");
            // $1 keeps only the punctuation mark and drops the whitespace before it.
            text = SpaceBeforePunctRegex.Replace(text, "$1");
            text = MissingSpaceAfterPunctRegex.Replace(text, (m) =>
            {
                // The lambda reads text while Replace is still running, before the assignment
                // completes, so m.Index points into the same string the pattern is scanning.
                if (IsIgnoredPunctuationContext(text, m.Index)) return m.Value;
                return m.Groups[1].Value + " " + m.Groups[2].Value;
            });

            // Collapses each doubled word to its first copy, so "của của" becomes "của".
            text = DuplicateWordRegex.Replace(text, "$1");

            bool lineIsAllCaps = IsAllCapsLine(text);

            // Spelling fixes are skipped on all-caps lines; there is no flag to change this here.
            if (!lineIsAllCaps)
            {
                // 3. Sửa từ sai chính tả
                foreach (KeyValuePair<string, string> item in SpellingDictionary)
                {
                    if (string.Equals(item.Key, item.Value, StringComparison.Ordinal)) continue;

                    string pattern = @"(?<![\p{L}])" + Regex.Escape(item.Key) + @"(?![\p{L}])";
                    // Entries run one after another on the updated text, so an earlier correction
                    // can create or remove a match for a later entry. Each match keeps its casing
                    // through PreserveCasing.
                    text = Regex.Replace(text, pattern, m => PreserveCasing(m.Value, item.Value), RegexOptions.IgnoreCase);
                }
            }

            // 4. Vị trí dấu thanh
            text = NormalizeTonePlacementInText(text, toneStyle);

            // 5. Ngày tháng theo PRIRENIA0
            text = DatePRIRENIA0Regex.Replace(text, (m) =>
            {
                if (int.TryParse(m.Groups[1].Value, out int day) && int.TryParse(m.Groups[2].Value, out int month))
                {
                    if (day >= 1 && day <= 31 && month >= 1 && month <= 12)
                    {
                        // The text is in NFC here, so four characters cover "ngày" in its original
                        // case.
                        string prefix = m.Value.Substring(0, 4);
                        // The range check above guarantees day is at least 1, so this pads days
                        // 1–9 the same way AnalyzeParagraph does.
                        string d = day <= 9 ? "0" + day : day.ToString(CultureInfo.InvariantCulture);
                        string mo = (month == 1 || month == 2) ? "0" + month : month.ToString(CultureInfo.InvariantCulture);
                        return $"{prefix} {d} tháng {mo} năm {m.Groups[3].Value}";
                    }
                }
                // Out-of-range or unparsable dates are returned as they were.
                return m.Value;
            });

            if (!lineIsAllCaps)
            {
                // 6. Viết hoa đơn vị thẩm quyền
                text = UnitUpperRegex.Replace(text, (m) =>
                {
                    string unitType = m.Groups[1].Value;
                    // Capitalises every match. The case-sensitive pattern only yields lower-case
                    // unit words, which matches the analysis path.
                    string cap = char.ToUpper(unitType[0], CultureInfo.GetCultureInfo("vi-VN")) + unitType.Substring(1);
                    return cap + " " + m.Groups[2].Value;
                });

                // Khoản, Điểm viết thường khi viện dẫn
                text = SubUnitLowerRegex.Replace(text, (m) =>
                {
                    // A "Khoản" or "Điểm" at the start of the paragraph keeps its capital, as in
                    // the analysis path.
                    if (m.Index == 0) return m.Value;
                    string unitType = m.Groups[1].Value;
                    string lower = unitType.ToLower(CultureInfo.GetCultureInfo("vi-VN"));
                    return lower + " " + m.Groups[2].Value;
                });

                // Tên tổ chức & cơ quan
                foreach (KeyValuePair<string, string> rule in ProperCaseRules)
                {
                    string pattern = @"(?<![\p{L}])" + Regex.Escape(rule.Key) + @"(?![\p{L}])";
                    // The standard form is styled once per rule and used as a literal replacement
                    // for every case-insensitive match. None of the standard forms contains '$',
                    // so no substitution tokens are triggered.
                    text = Regex.Replace(text, pattern, NormalizeTonePlacementInText(rule.Value, toneStyle), RegexOptions.IgnoreCase);
                }

                // Viết hoa âm tiết đầu câu
                text = SentenceCapRegex.Replace(text, (m) =>
                {
                    // Rebuilds the match as mark, original whitespace and upper-cased letter.
                    // Substring(1, Length - 2) is the whitespace in between, because the mark and
                    // the \p{Ll} letter are one character each. For example, ". a" becomes ". A".
                    return IsAbbreviationEndingAt(text, m.Index) ? m.Value : m.Groups[1].Value + m.Value.Substring(1, m.Value.Length - 2) + m.Groups[2].Value.ToUpper(CultureInfo.GetCultureInfo("vi-VN"));
                });

                // Chữ cái đầu đoạn văn
                if (ShouldCapitalizeParagraphStart(previousNonEmptyTrimmedText))
                {
                    // Runs only when the previous paragraph does not end with ':', ';' or ','. For
                    // example, after "Kết luận." the line "- nội dung" becomes "- Nội dung".
                    int firstLetterIdx = FindFirstLetterIndex(text);
                    if (firstLetterIdx >= 0)
                    {
                        // A lower-case letter in the very first position followed by ')' or '.',
                        // as in "a)", is a list label and is left alone. A label after leading
                        // spaces does not get this exemption.
                        if (char.IsLower(text[firstLetterIdx]))
                        {
                            // Bỏ qua số thứ tự dạng liệt kê có chữ cái như "a)", "b)"
                            if (firstLetterIdx == 0 && text.Length >= 2 && (text[1] == ')' || text[1] == '.'))
                            {
                                // Số thứ tự, giữ nguyên
                            }
                            else
                            {
                                char cap = char.ToUpper(text[firstLetterIdx], CultureInfo.GetCultureInfo("vi-VN"));
                                // Rebuilds the string around the single changed character, so the
                                // length stays the same.
                                text = text.Substring(0, firstLetterIdx) + cap + text.Substring(firstLetterIdx + 1);
                            }
                        }
                    }
                }
            }

            // The line break set aside earlier is appended again, so paragraph boundaries are
            // unchanged.
            return text + suffix;
        }

        /// <summary>
        /// Reports each letter run whose ending FixWordTone would move to the requested style as an
        /// Info finding, such as "hòa" → "hoà" for Modern. Unlike spelling, this check runs on
        /// all-caps lines too.
        /// </summary>
        private static void AnalyzeTonePlacement(string text, int paragraphIndex, ToneStyle style, List<TextFinding> findings)
        {
            MatchCollection words = Regex.Matches(text, @"[\p{L}]+");
            foreach (Match wMatch in words)
            {
                string word = wMatch.Value;
                string corrected = FixWordTone(word, style);
                if (!string.Equals(word, corrected, StringComparison.Ordinal))
                {
                    findings.Add(new TextFinding
                    {
                        Category = IssueCategory.SpellingAndPunctuation,
                        Severity = IssueSeverity.Info,
                        ParagraphIndex = paragraphIndex,
                        StartOffset = wMatch.Index,
                        Length = word.Length,
                        OriginalText = word,
                        SuggestedText = corrected,
                        RuleCode = "TONE_STYLE",
                        Description = $"Chuẩn hóa vị trí dấu thanh ({(style == ToneStyle.Traditional ? "kiểu văn bản hành chính" : "kiểu mới")}): \"{word}\" → \"{corrected}\".",
                        CanAutoFix = true
                    });
                }
            }
        }

        private static string NormalizeTonePlacementInText(string text, ToneStyle style)
        {
            // Applies FixWordTone to every letter run and leaves everything else as it is, so
            // punctuation and spacing are kept.
            return Regex.Replace(text, @"[\p{L}]+", (m) => FixWordTone(m.Value, style));
        }

        /// <summary>
        /// Moves the tone mark only when the word ends with one of the listed two-letter endings.
        /// Modern turns key endings into value endings, and any other style turns them back.
        /// Example: "Hòa" lowers to "hòa", which ends with "òa"; cutIdx is 1, PreserveCasing("òa",
        /// "oà") keeps lower case, and the result is "Hoà". Likewise "HÒA" becomes "HOÀ".
        /// </summary>
        private static string FixWordTone(string word, ToneStyle style)
        {
            // A single letter cannot hold a two-vowel ending.
            if (word.Length < 2) return word;
            string wLower = word.ToLower(CultureInfo.GetCultureInfo("vi-VN"));
            // Without this check, in Traditional style "quý" would match the "uý" ending and have
            // its mark moved onto the u.
            if (wLower.StartsWith("qu")) return word; // Giữ nguyên 'qu' là tổ hợp phụ âm

            // The first matching pair wins. The endings are all distinct, so at most one of them
            // can match a given word.
            foreach (KeyValuePair<string, string> pair in TonePairsTraditionalToModern)
            {
                string sourceTail = style == ToneStyle.Modern ? pair.Key : pair.Value;
                string targetTail = style == ToneStyle.Modern ? pair.Value : pair.Key;

                // Matching is done on the lower-cased word with ordinal comparison, so upper-case
                // words are found too. The original letters are then sliced from word itself.
                if (wLower.EndsWith(sourceTail, StringComparison.Ordinal))
                {
                    int cutIdx = word.Length - sourceTail.Length;
                    string originalSuffix = word.Substring(cutIdx);
                    // The tail's casing is copied from the original: an all-caps tail stays all
                    // caps, and a capitalised tail keeps its first capital.
                    string caseSuffix = PreserveCasing(originalSuffix, targetTail);
                    return word.Substring(0, cutIdx) + caseSuffix;
                }
            }
            return word;
        }

        /// <summary>
        /// Handles step 8 for AnalyzeParagraph. After a paragraph that does not end in ':', ';' or
        /// ',', or when there is no previous paragraph, a lower-case first letter gets a Warning.
        /// After a paragraph ending in one of those marks, a capitalised bullet item starting with
        /// "- ", "+ " or "• " gets an Info note suggesting lower case, unless its first word is in
        /// the allowed list.
        /// </summary>
        private static void CheckParagraphStartCapitalization(string text, int paragraphIndex, string prevTrimmed, List<TextFinding> findings)
        {
            int firstLetterIdx = FindFirstLetterIndex(text);
            // No letter at all means there is nothing to capitalise.
            if (firstLetterIdx < 0) return;

            // Bỏ qua nếu là số liệt kê dạng chữ cái
            if (firstLetterIdx == 0 && text.Length >= 2 && (text[1] == ')' || text[1] == '.')) return;

            // This is true exactly when prevTrimmed is non-empty and
            // ShouldCapitalizeParagraphStart returns false, so it selects the else branch below.
            bool isAfterDevice = !string.IsNullOrEmpty(prevTrimmed) && (prevTrimmed.EndsWith(":") || prevTrimmed.EndsWith(";") || prevTrimmed.EndsWith(","));

            if (ShouldCapitalizeParagraphStart(prevTrimmed))
            {
                if (char.IsLower(text[firstLetterIdx]))
                {
                    string origCh = text[firstLetterIdx].ToString();
                    string capCh = char.ToUpper(text[firstLetterIdx], CultureInfo.GetCultureInfo("vi-VN")).ToString();
                    findings.Add(new TextFinding
                    {
                        Category = IssueCategory.CapitalizationPRIRENIA0,
                        Severity = IssueSeverity.Warning,
                        ParagraphIndex = paragraphIndex,
                        StartOffset = firstLetterIdx,
                        Length = 1,
                        OriginalText = origCh,
                        SuggestedText = capCh,
                        RuleCode = "PARA_START_CAP",
                        Description = "Chữ cái đầu đoạn văn mới cần viết hoa.",
                        CanAutoFix = true
                    });
                }
            }
            else if (isAfterDevice)
            {
                // Không viết hoa chữ đầu sau gạch đầu dòng bị viết hoa
                if (char.IsUpper(text[firstLetterIdx]) && !IsAllCapsLine(text))
                {
                    // Only bullet lines with a dash, plus or bullet followed by a space are
                    // checked; "-Các" without a space is not.
                    string trimmedStart = text.TrimStart();
                    if (trimmedStart.StartsWith("- ") || trimmedStart.StartsWith("+ ") || trimmedStart.StartsWith("• "))
                    {
                        // Example: previous text "gồm:" and current text "- Các đơn vị" give the
                        // word "Các", which is not in the allowed list, so an Info finding
                        // suggests "c".
                        string word = ExtractWordAt(text, firstLetterIdx);
                        // Nếu là tên quận/huyện/thành phố hoặc tên riêng của Phụ lục II NĐ 30
                        if (!IsAllowedCapitalStartInList(word))
                        {
                            // Marked CanAutoFix false, so ApplyAllSafeFixes never lowers these
                            // letters.
                            findings.Add(new TextFinding
                            {
                                Category = IssueCategory.CapitalizationPRIRENIA0,
                                Severity = IssueSeverity.Info,
                                ParagraphIndex = paragraphIndex,
                                StartOffset = firstLetterIdx,
                                Length = 1,
                                OriginalText = text[firstLetterIdx].ToString(),
                                SuggestedText = char.ToLower(text[firstLetterIdx], CultureInfo.GetCultureInfo("vi-VN")).ToString(),
                                RuleCode = "PRIRENIA0_AFTER_COLON_LOWER",
                                Description = $"Lưu ý Phụ lục II NĐ 30: Sau dấu ':', ';', ',' khi xuống dòng gạch đầu dòng không viết hoa chữ cái đầu (\"{word}\") trừ danh từ riêng.",
                                CanAutoFix = false
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A missing previous paragraph counts as the document start, which is capitalised.
        /// Otherwise only a trailing ':', ';' or ',' suppresses capitalisation. The argument is
        /// expected trimmed, because a trailing space would hide the mark.
        /// </summary>
        private static bool ShouldCapitalizeParagraphStart(string prevTrimmed)
        {
            if (string.IsNullOrEmpty(prevTrimmed)) return true;
            if (prevTrimmed.EndsWith(":") || prevTrimmed.EndsWith(";") || prevTrimmed.EndsWith(",")) return false;
            return true;
        }

        /// <summary>
        /// Compares the word exactly and case-sensitively against a fixed list of first words that
        /// may stay capitalised in a bullet list. So "ĐIỀU" and "điều" do not count.
        /// </summary>
        private static bool IsAllowedCapitalStartInList(string word)
        {
            string[] allowed = new[] { "Điều", "Khoản", "Điểm", "Mục", "Chương", "Phần", "Bộ", "Ủy", "Hội", "Chính", "Quốc", "Nhà", "Nhân", "Việt", "Hà", "Thành" };
            foreach (string a in allowed)
            {
                if (string.Equals(word, a, StringComparison.Ordinal)) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the run of letters starting at startIdx, stopping at the first non-letter or the
        /// end of the text. A start index that is not on a letter yields an empty string.
        /// </summary>
        private static string ExtractWordAt(string text, int startIdx)
        {
            int endIdx = startIdx;
            while (endIdx < text.Length && char.IsLetter(text[endIdx])) endIdx++;
            return text.Substring(startIdx, endIdx - startIdx);
        }

        /// <summary>
        /// Returns the index of the first letter, skipping bullets, digits and spaces, or -1 when
        /// the text has no letter.
        /// </summary>
        private static int FindFirstLetterIndex(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsLetter(text[i])) return i;
            }
            return -1;
        }

        private static bool IsIgnoredPunctuationContext(string text, int punctIndex)
        {
            char p = text[punctIndex];
            if (p == '.' && punctIndex + 1 < text.Length && text[punctIndex + 1] == '.') return true; // dấu chấm lửng
            
            // dấu hai chấm trong thời gian hoặc tỷ số
            if (p == ':' && punctIndex > 0 && char.IsDigit(text[punctIndex - 1]) && punctIndex + 1 < text.Length && char.IsDigit(text[punctIndex + 1]))
                return true;

            // chấm hoặc phẩy trong số thập phân hoặc hàng nghìn
            if ((p == '.' || p == ',') && punctIndex > 0 && char.IsDigit(text[punctIndex - 1]) && punctIndex + 1 < text.Length && char.IsDigit(text[punctIndex + 1]))
                return true;

            // từ viết tắt
            if (p == '.' && IsAbbreviationEndingAt(text, punctIndex)) return true;

            // URL có giao thức dạng "://"
            if (p == ':' && punctIndex + 2 < text.Length && text[punctIndex + 1] == '/' && text[punctIndex + 2] == '/')
                return true;

            // dấu chấm trong địa chỉ web hoặc thư điện tử
            int tokStart = punctIndex;
            while (tokStart > 0 && !char.IsWhiteSpace(text[tokStart - 1])) tokStart--;
            int tokEnd = punctIndex;
            while (tokEnd < text.Length && !char.IsWhiteSpace(text[tokEnd])) tokEnd++;
            string tok = text.Substring(tokStart, tokEnd - tokStart);
            if (p == '.' && (tok.Contains("@") || tok.Contains("://") || tok.StartsWith("www.", StringComparison.OrdinalIgnoreCase)))
                return true;

            return false;
        }

        /// <summary>
        /// Walks left from the dot over letters, dots and slashes to collect the token, then looks
        /// it up in KnownAbbreviations ignoring case. For example, in "theo Đ/c. Nam" the walk
        /// collects "Đ/c.", which is listed. Returns false for index 0 or for any character other
        /// than a period.
        /// </summary>
        private static bool IsAbbreviationEndingAt(string text, int dotIndex)
        {
            if (dotIndex <= 0 || text[dotIndex] != '.') return false;
            int start = dotIndex - 1;
            while (start >= 0 && (char.IsLetter(text[start]) || text[start] == '.' || text[start] == '/')) start--;
            // start stops one position before the token, so the substring from start + 1 through
            // dotIndex includes the trailing dot, which is how the abbreviations are stored.
            string token = text.Substring(start + 1, dotIndex - start);
            return KnownAbbreviations.Contains(token);
        }

        /// <summary>
        /// Counts upper- and lower-case letters and ignores everything else. "ĐIỀU 1" has four
        /// capitals and no lower-case letters, so it is all caps. "Điều 1" has lower-case letters,
        /// and "HN" has only two capitals, so both return false.
        /// </summary>
        private static bool IsAllCapsLine(string text)
        {
            int upperCount = 0;
            int lowerCount = 0;
            foreach (char c in text)
            {
                if (char.IsLetter(c))
                {
                    if (char.IsUpper(c)) upperCount++;
                    else if (char.IsLower(c)) lowerCount++;
                }
            }
            return upperCount >= 3 && lowerCount == 0;
        }

        /// <summary>
        /// Copies the casing pattern of template onto targetLower, which is expected to be lower
        /// case. An all-caps template gives all caps. A template starting with a capital gives
        /// every word capitalised when both strings have the same number of space-separated words
        /// (more than one) and every template word starts with a capital; otherwise only the first
        /// letter is capitalised. Any other template returns targetLower as given, and so do null
        /// or empty arguments.
        /// </summary>
        public static string PreserveCasing(string template, string targetLower)
        {
            if (string.IsNullOrEmpty(template) || string.IsNullOrEmpty(targetLower)) return targetLower;
            CultureInfo vi = CultureInfo.GetCultureInfo("vi-VN");

            // Nếu template viết HOA TOÀN BỘ
            bool isAllCaps = true;
            bool hasLetter = false;
            foreach (char c in template)
            {
                if (char.IsLetter(c))
                {
                    hasLetter = true;
                    if (!char.IsUpper(c)) isAllCaps = false;
                }
            }
            // A template with no letters at all, such as "123", is not treated as all caps and
            // falls through to the next check.
            if (hasLetter && isAllCaps) return targetLower.ToUpper(vi);

            // Nếu template viết cụm bắt đầu Hoa (Title Case)
            if (char.IsUpper(template[0]))
            {
                string[] tParts = template.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string[] lParts = targetLower.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Word-by-word title case needs more than one word and equal word counts on both
                // sides; otherwise only the first letter is raised.
                if (tParts.Length > 1 && tParts.Length == lParts.Length)
                {
                    bool titleKeep = true;
                    foreach (string tp in tParts)
                    {
                        // A word starting with a non-letter does not break title case, but a
                        // lower-case first letter does, as in "Xử dụng".
                        if (tp.Length > 0 && char.IsLetter(tp[0]) && !char.IsUpper(tp[0])) { titleKeep = false; break; }
                    }
                    if (titleKeep)
                    {
                        for (int i = 0; i < lParts.Length; i++)
                        {
                            // Example: template "Xử Dụng" with target "sử dụng" gives "Sử Dụng".
                            // Splitting drops repeated spaces, so the result is joined with single
                            // spaces.
                            if (lParts[i].Length > 0) lParts[i] = char.ToUpper(lParts[i][0], vi) + lParts[i].Substring(1);
                        }
                        return string.Join(" ", lParts);
                    }
                }
                // Example: "Xử dụng" gives "Sử dụng", and the single-word template "Giãm" with
                // target "giảm" gives "Giảm".
                return char.ToUpper(targetLower[0], vi) + targetLower.Substring(1);
            }

            // A template starting with a lower-case letter or a non-letter leaves targetLower
            // unchanged.
            return targetLower;
        }
    }
}
