/*
 * Classifies a Word document's paragraph text into a genre and cleans a raw paragraph list before
 * restructuring. DetectDocumentGenre looks at up to the first 40 non-empty paragraphs. It returns
 * early on lesson-plan markers or a standalone or jammed document-type heading. Otherwise it falls
 * back, in order, on the abbreviation inside the "Số" number, on decision or minutes markers, and
 * finally on a dispatch. NormalizeMessyParagraphList splits soft line breaks, rewrites bullet
 * prefixes and breaks jammed paragraphs through SplitJammedSingleParagraph. It then rejoins lines
 * broken mid-sentence through ShouldMergeBrokenPdfLines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn {
    public static partial class SmartRestructureEngine {
        /// <summary>
        /// These integers match values of Word object-model enumerations (paragraph alignment,
        /// border line style and side, preferred width type, collapse direction, selection
        /// information).
        /// </summary>
        private const int wdAlignParagraphLeft = 0;
        private const int wdAlignParagraphCenter = 1;
        private const int wdAlignParagraphRight = 2;
        private const int wdLineStyleSingle = 1;
        private const int wdBorderBottom = -3;
        private const int wdPreferredWidthPercent = 2;
        private const int wdCollapseStart = 1;
        private const int wdWithInTable = 12;

        /// <summary>
        /// Priority order matters: lesson-plan score, then dispatch or KnownGenres headings, are
        /// tested per line and return at once; the number abbreviation and the flags are tested
        /// only after the scan. Null or empty input returns a default DetectedGenreInfo whose
        /// IsCongVan is not set to true.
        /// </summary>
        public static DetectedGenreInfo DetectDocumentGenre(IList<string> paragraphs) {
            DetectedGenreInfo detectedGenreInfo = new DetectedGenreInfo();
            if (paragraphs == null || paragraphs.Count == 0) {
                return detectedGenreInfo;
            }
            CultureInfo viCulture = CultureInfo.GetCultureInfo("vi-VN");
            int lessonPlanScore = 0;
            bool hasDecisionHeading = false;
            bool hasArticleOne = false;
            bool hasMinutesOpening = false;
            string documentNumber = "";
            // i counts only non-empty lines and j indexes the list, so blank paragraphs do not use
            // up the 40-line window.
            for (int i = 0, j = 0; j < paragraphs.Count && i < 40; j++) {
                string line = (paragraphs[j] ?? "").Trim('\r', '\n', '\a', '\v', ' ', '\t');
                if (string.IsNullOrEmpty(line)) {
                    continue;
                }
                i++;
                string upperText = line.ToUpper(viCulture);
                // Only the fallback at the end returns detectedGenreInfo itself, so this Standard
                // survives only there. Each matching line overwrites it, and when one line holds
                // both phrases the Party check wins.
                if (upperText.Contains("ĐẢNG CỘNG SẢN VIỆT NAM")) {
                    detectedGenreInfo.Standard = DocumentStandardType.HD05_Dang;
                }
                else if (upperText.Contains("ĐOÀN TNCS HỒ CHÍ MINH")) {
                    detectedGenreInfo.Standard = DocumentStandardType.HD29_Doan;
                }
                // The score accumulates across lines and is checked on every line. "KẾ HOẠCH BÀI
                // DẠY" alone gives 2 and returns immediately; two section headings such as "I. MỤC
                // TIÊU" and "II. THIẾT BỊ DẠY HỌC" also reach 2.
                if (upperText.Contains("KẾ HOẠCH BÀI DẠY") || upperText.Contains("CÔNG VĂN 5512")) {
                    lessonPlanScore += 2;
                }
                if (upperText.StartsWith("I. MỤC TIÊU") || upperText.StartsWith("II. THIẾT BỊ DẠY HỌC") || upperText.StartsWith("III. TIẾN TRÌNH DẠY HỌC")) {
                    lessonPlanScore++;
                }
                if (upperText.Contains("HOẠT ĐỘNG 1:") && (upperText.Contains("KHỞI ĐỘNG") || upperText.Contains("MỞ ĐẦU"))) {
                    lessonPlanScore++;
                }
                if (lessonPlanScore >= 2) {
                    return new DetectedGenreInfo {
                        GenreCode = "GIAO_AN_5512",
                        GenreDisplayName = "Giáo án / Kế hoạch bài dạy (CV 5512)",
                        Standard = DocumentStandardType.CV5512_GiaoAn,
                        TemplateKind = TemplateKind.GiaoAn5512,
                        ExpectedAbbreviation = "",
                        IsCongVan = false,
                        HasExplicitDocType = true
                    };
                }
                // Only the first paragraph containing "Số" is captured. Later numbers are ignored
                // once documentNumber is non-empty.
                if (string.IsNullOrEmpty(documentNumber)) {
                    // The pattern can match "Số" anywhere in the line and takes everything up to a
                    // tab or line break. For "Số: 12/QĐ-UBND\tHà Nội" it captures "12/QĐ-UBND".
                    Match match = Regex.Match(line, "Số\\s*:?\\s*([^\\t\\r\\n]+)", RegexOptions.IgnoreCase);
                    if (match.Success) {
                        documentNumber = match.Groups[1].Value.Trim();
                    }
                }
                // Dispatch headings and genre headings count only within the first 15 non-empty
                // lines. A dispatch is marked IsCongVan with HasExplicitDocType false.
                if (i <= 15) {
                    if (upperText == "CÔNG VĂN" || upperText.StartsWith("CÔNG VĂN V/V") || upperText.StartsWith("CÔNG VĂN VỀ VIỆC")) {
                        return new DetectedGenreInfo {
                            GenreCode = "CONG_VAN",
                            GenreDisplayName = "Công văn",
                            Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
                            TemplateKind = TemplateKind.CongVan,
                            ExpectedAbbreviation = "",
                            IsCongVan = true,
                            HasExplicitDocType = false
                        };
                    }
                    for (int k = 0; k < KnownGenres.Length; k++) {
                        GenreDescriptor genreDescriptor = KnownGenres[k];
                        if (upperText == genreDescriptor.DocTypeUpper) {
                            return new DetectedGenreInfo {
                                GenreCode = genreDescriptor.Code,
                                GenreDisplayName = genreDescriptor.DisplayName,
                                Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
                                TemplateKind = genreDescriptor.Kind,
                                ExpectedAbbreviation = genreDescriptor.Abbr,
                                IsCongVan = false,
                                HasExplicitDocType = true
                            };
                        }
                        if (i <= 10 && TryMatchJammedDocTypeLine(line, genreDescriptor.DocTypeUpper)) {
                            return new DetectedGenreInfo {
                                GenreCode = genreDescriptor.Code,
                                GenreDisplayName = genreDescriptor.DisplayName,
                                Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
                                TemplateKind = genreDescriptor.Kind,
                                ExpectedAbbreviation = genreDescriptor.Abbr,
                                IsCongVan = false,
                                HasExplicitDocType = true
                            };
                        }
                    }
                }
                // These flags are only recorded here. They are consulted after the scan, and only
                // if the number abbreviation found no genre.
                if (upperText == "QUYẾT ĐỊNH:" || upperText.StartsWith("QUYẾT ĐỊNH: ĐIỀU")) {
                    hasDecisionHeading = true;
                }
                if (Regex.IsMatch(line, "^Điều\\s+1[\\.:]", RegexOptions.IgnoreCase)) {
                    hasArticleOne = true;
                }
                if (line.StartsWith("Hôm nay, vào lúc", StringComparison.OrdinalIgnoreCase) || upperText.StartsWith("I. THÀNH PHẦN")) {
                    hasMinutesOpening = true;
                }
            }
            if (!string.IsNullOrEmpty(documentNumber)) {
                for (int l = 0; l < KnownGenres.Length; l++) {
                    GenreDescriptor genreDescriptor2 = KnownGenres[l];
                    // The abbreviation must be bounded by the start, a slash or a hyphen on the
                    // left, and by a hyphen, a slash or the end on the right. With Abbr "QĐ",
                    // "12/QĐ-UBND" matches through "/QĐ-".
                    if (!string.IsNullOrEmpty(genreDescriptor2.Abbr) && Regex.IsMatch(documentNumber, "(?:^|/|-)" + Regex.Escape(genreDescriptor2.Abbr) + "(?:-|/|$)", RegexOptions.IgnoreCase)) {
                        return new DetectedGenreInfo {
                            GenreCode = genreDescriptor2.Code,
                            GenreDisplayName = genreDescriptor2.DisplayName,
                            Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
                            TemplateKind = genreDescriptor2.Kind,
                            ExpectedAbbreviation = genreDescriptor2.Abbr,
                            IsCongVan = false,
                            HasExplicitDocType = false
                        };
                    }
                }
            }
            // A decision is inferred from a "QUYẾT ĐỊNH:" line or an "Điều 1." article, but only
            // after every abbreviation in KnownGenres has failed on the number.
            if (hasDecisionHeading || hasArticleOne) {
                return new DetectedGenreInfo {
                    GenreCode = "QUYET_DINH",
                    GenreDisplayName = "Quyết định",
                    Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
                    TemplateKind = TemplateKind.QuyetDinh,
                    ExpectedAbbreviation = "QĐ",
                    IsCongVan = false,
                    HasExplicitDocType = false
                };
            }
            if (hasMinutesOpening) {
                return new DetectedGenreInfo {
                    GenreCode = "BIEN_BAN",
                    GenreDisplayName = "Biên bản",
                    Standard = DocumentStandardType.PRIRENIA0_HanhChinh,
                    TemplateKind = TemplateKind.BienBan,
                    ExpectedAbbreviation = "BB",
                    IsCongVan = false,
                    HasExplicitDocType = false
                };
            }
            // With no evidence for any genre, the document is treated as a dispatch and keeps any
            // Party or Youth Union standard picked up above.
            detectedGenreInfo.IsCongVan = true;
            return detectedGenreInfo;
        }

        /// <summary>
        /// Accepts a line that starts with the document type (case-insensitive) and carries a title
        /// on the same line. For "QUYẾT ĐỊNH Về việc khen thưởng" it returns true. For "Quyết định
        /// khen thưởng" it returns false, because the type is not uppercase, the separator is not a
        /// colon and there is no subject marker.
        /// </summary>
        private static bool TryMatchJammedDocTypeLine(string line, string docTypeUpper) {
            if (string.IsNullOrWhiteSpace(line)) {
                return false;
            }
            string trimmed = line.Trim();
            // At least four characters must follow the type, so a bare heading or a heading with a
            // stray short tail is rejected here.
            if (!trimmed.StartsWith(docTypeUpper, StringComparison.OrdinalIgnoreCase) || trimmed.Length <= docTypeUpper.Length + 3) {
                return false;
            }
            char separator = trimmed[docTypeUpper.Length];
            if (separator != ' ' && separator != ':' && separator != '\t') {
                return false;
            }
            // The summary is only checked for content and for the continuation pattern; the type
            // text is compared separately below.
            string summary = trimmed.Substring(docTypeUpper.Length).TrimStart(' ', '\t', ':', '-');
            if (string.IsNullOrWhiteSpace(summary) || NonTitleContinuationRegex.IsMatch(summary)) {
                return false;
            }
            string typeText = trimmed.Substring(0, docTypeUpper.Length);
            bool typeIsUpper = string.Equals(typeText, docTypeUpper, StringComparison.Ordinal);
            bool hasSubjectMarker = summary.StartsWith("Về việc ", StringComparison.OrdinalIgnoreCase) || summary.StartsWith("V/v ", StringComparison.OrdinalIgnoreCase);
            return typeIsUpper || hasSubjectMarker || separator == ':';
        }

        /// <summary>
        /// Runs two passes. The first turns each raw paragraph into cleaned pieces, with blank
        /// paragraphs kept as "". The second collapses blanks and rejoins broken lines. splitCount
        /// and mergedCount total the splits and joins from both passes.
        /// </summary>
        public static List<string> NormalizeMessyParagraphList(IList<string> rawParagraphs, out int splitCount, out int mergedCount) {
            splitCount = 0;
            mergedCount = 0;
            List<string> result = new List<string>();
            if (rawParagraphs == null) {
                return result;
            }
            int paragraphIndex = 0;
            bool bodyStarted = false;
            for (int i = 0; i < rawParagraphs.Count; i++) {
                string paragraph = (rawParagraphs[i] ?? "").Trim('\r', '\n', '\a');
                if (string.IsNullOrWhiteSpace(paragraph)) {
                    result.Add("");
                    continue;
                }
                List<string> pieces = new List<string>();
                // Word reports a manual line break as '\v'. Each segment is either started as a
                // new piece or appended to the current one, as decided by ShouldSplitSoftBreak.
                if (paragraph.IndexOf('\v') >= 0) {
                    string[] segments = paragraph.Split(new char[1] { '\v' });
                    string current = (segments[0] ?? "").Trim();
                    for (int j = 1; j < segments.Length; j++) {
                        string segment = (segments[j] ?? "").Trim();
                        if (!string.IsNullOrEmpty(segment)) {
                            // Leading empty segments are skipped, so current is never empty when
                            // ShouldSplitSoftBreak is called.
                            if (string.IsNullOrEmpty(current)) {
                                current = segment;
                            } else if (ShouldSplitSoftBreak(current, segment)) {
                                pieces.Add(current);
                                current = segment;
                                splitCount++;
                            } else {
                                current = current + " " + segment;
                                mergedCount++;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(current)) {
                        pieces.Add(current);
                    }
                }
                else {
                    pieces.Add(paragraph.Trim());
                }
                foreach (string piece in pieces) {
                    if (string.IsNullOrWhiteSpace(piece)) {
                        continue;
                    }
                    // Bullets are normalised before the body test and again on each part, because
                    // a split can expose a new bullet prefix at the start of a part.
                    string normalized = NonStandardBulletPrefixRegex.Replace(piece.Trim(), "- ");
                    paragraphIndex++;
                    // bodyStarted latches once body-like content appears and is never reset. After
                    // that, no paragraph is treated as being in the title zone, even among the
                    // first 10.
                    if (Regex.IsMatch(normalized, "^(Căn cứ|Điều\\s+1[\\.:]|(?![CDLM]\\.)[IVXLCDM]+\\.\\s+|1\\.\\s+)", RegexOptions.IgnoreCase)) {
                        bodyStarted = true;
                    }
                    // Only the first 10 pieces before the body starts are in the title zone, where
                    // the document-type heading rules of SplitJammedSingleParagraph apply.
                    List<string> parts = SplitJammedSingleParagraph(normalized, !bodyStarted && paragraphIndex <= 10);
                    if (parts.Count > 1) {
                        splitCount += parts.Count - 1;
                    }
                    foreach (string part in parts) {
                        string normalizedPart = NonStandardBulletPrefixRegex.Replace(part.Trim(), "- ");
                        result.Add(normalizedPart);
                    }
                }
            }
            List<string> merged = new List<string>();
            for (int k = 0; k < result.Count; k++) {
                string line = result[k];
                if (string.IsNullOrWhiteSpace(line)) {
                    // A blank is emitted only after a non-blank line. Leading blanks are dropped
                    // and each run of blanks becomes one, while a single trailing blank can
                    // remain.
                    if (merged.Count > 0 && !string.IsNullOrWhiteSpace(merged[merged.Count - 1])) {
                        merged.Add("");
                    }
                    continue;
                }
                // Merging chains. Each absorbed line advances k so it is not emitted again, and
                // the test always uses the growing line as the left side.
                while (k + 1 < result.Count && !string.IsNullOrWhiteSpace(result[k + 1]) && ShouldMergeBrokenPdfLines(line, result[k + 1])) {
                    line = line.TrimEnd() + " " + result[k + 1].TrimStart();
                    mergedCount++;
                    k++;
                }
                merged.Add(line);
            }
            return merged;
        }

        /// <summary>
        /// Returns true when the chunk after a soft break should become its own paragraph, and
        /// false when it should be joined with a space. A new block start, an agency or
        /// document-type line, or ending punctuation forces a split.
        /// </summary>
        private static bool ShouldSplitSoftBreak(string prevChunk, string nextChunk) {
            if (string.IsNullOrWhiteSpace(prevChunk) || string.IsNullOrWhiteSpace(nextChunk)) {
                return true;
            }
            if (NewBlockStarterRegex.IsMatch(nextChunk) || DocTypeStopRegex.IsMatch(nextChunk.ToUpper(CultureInfo.GetCultureInfo("vi-VN")))) {
                return true;
            }
            if (IsLikelyAgencyLine(prevChunk) || DocTypeStopRegex.IsMatch(prevChunk.ToUpper(CultureInfo.GetCultureInfo("vi-VN")))) {
                return true;
            }
            switch (prevChunk[prevChunk.Length - 1]) {
                case '.':
                case ';':
                case ':':
                case '!':
                case '?':
                    return true;
            }
            // A short previous chunk (under 65 characters) followed by a capital letter is read as
            // a separate line. A 40-character chunk without punctuation followed by "Trường"
            // splits, but followed by "trường" it is joined.
            if (prevChunk.Length < 65 && char.IsUpper(nextChunk[0])) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries each rule in turn and returns the first that succeeds. When a rule yields only one
        /// part, it is cleared and the next rule is tried. Otherwise the trimmed line comes back
        /// unchanged as a single part.
        /// </summary>
        public static List<string> SplitJammedSingleParagraph(string line, bool inTopTitleZone) {
            List<string> parts = new List<string>();
            if (string.IsNullOrWhiteSpace(line)) {
                return parts;
            }
            string text = line.Trim();
            CultureInfo viCulture = CultureInfo.GetCultureInfo("vi-VN");
            // Title rules apply only in the top zone and to lines without tabs, since tabbed lines
            // are laid out in columns.
            if (inTopTitleZone && text.IndexOf('\t') < 0) {
                if (text.StartsWith("CÔNG VĂN ", StringComparison.OrdinalIgnoreCase)) {
                    string summary = text.Substring("CÔNG VĂN".Length).TrimStart(' ', ':', '-');
                    // For a dispatch the summary is normalised to "V/v". "CÔNG VĂN Về việc tăng
                    // cường" gives "CÔNG VĂN" and "V/v tăng cường".
                    if (summary.StartsWith("V/v ", StringComparison.OrdinalIgnoreCase) || summary.StartsWith("Về việc ", StringComparison.OrdinalIgnoreCase)) {
                        if (summary.StartsWith("Về việc ", StringComparison.OrdinalIgnoreCase)) {
                            summary = "V/v " + summary.Substring("Về việc ".Length).TrimStart();
                        }
                        parts.Add("CÔNG VĂN");
                        parts.Add(summary);
                        return parts;
                    }
                }
                Match match = JammedDocTypeSummaryRegex.Match(text);
                if (match.Success) {
                    string docType = match.Groups[1].Value.Trim();
                    string docTypeUpperText = docType.ToUpper(viCulture);
                    string summary = match.Groups[2].Value.Trim();
                    if (!NonTitleContinuationRegex.IsMatch(summary)) {
                        // Uses the same acceptance rule as TryMatchJammedDocTypeLine: an uppercase
                        // type, a subject marker, or a first colon directly after the type.
                        if (string.Equals(docType, docTypeUpperText, StringComparison.Ordinal) || summary.StartsWith("Về việc ", StringComparison.OrdinalIgnoreCase) || summary.StartsWith("V/v ", StringComparison.OrdinalIgnoreCase) || text.IndexOf(':') == docType.Length) {
                            // Unlike the dispatch case above, other genres get the long "Về việc"
                            // form. A summary starting in lowercase gets its first letter
                            // capitalised with Vietnamese casing.
                            if (summary.StartsWith("V/v ", StringComparison.OrdinalIgnoreCase)) {
                                summary = "Về việc " + summary.Substring(4).TrimStart();
                            }
                            else if (summary.Length > 0 && char.IsLower(summary[0])) {
                                summary = char.ToUpper(summary[0], viCulture) + summary.Substring(1);
                            }
                            parts.Add(docTypeUpperText);
                            parts.Add(summary);
                            return parts;
                        }
                    }
                }
            }
            Match articleMatch = JammedCommandArticleRegex.Match(text);
            if (articleMatch.Success) {
                parts.Add(articleMatch.Groups[1].Value.Trim().ToUpper(viCulture));
                // The remainder is split recursively with the title zone off, so it cannot be
                // taken as another document-type heading.
                parts.AddRange(SplitJammedSingleParagraph(articleMatch.Groups[2].Value.Trim(), false));
                return parts;
            }
            Match kinhGuiMatch = JammedKinhGuiBodyRegex.Match(text);
            if (kinhGuiMatch.Success) {
                parts.Add(kinhGuiMatch.Groups[1].Value.Trim());
                parts.Add(kinhGuiMatch.Groups[2].Value.Trim());
                return parts;
            }
            if (text.StartsWith("Căn cứ ", StringComparison.OrdinalIgnoreCase) && JammedCanCuSplitRegex.IsMatch(text)) {
                string[] clauses = JammedCanCuSplitRegex.Split(text);
                for (int i = 0; i < clauses.Length; i++) {
                    string clause = clauses[i].Trim();
                    if (!string.IsNullOrEmpty(clause)) {
                        // Every clause except the last gets a ";" unless it already ends with ";"
                        // or ".", so "Căn cứ A Căn cứ B." becomes "Căn cứ A;" and "Căn cứ B.".
                        if (i < clauses.Length - 1 && !clause.EndsWith(";") && !clause.EndsWith(".")) {
                            clause += ";";
                        }
                        parts.Add(clause);
                    }
                }
                if (parts.Count > 1) {
                    return parts;
                }
                parts.Clear();
            }
            if (Regex.IsMatch(text, "^Điều\\s+\\d+[\\.:]\\s+", RegexOptions.IgnoreCase) && JammedMultiArticleRegex.IsMatch(text)) {
                // Each separator between articles is replaced by ".\n", so each article except the
                // last gains a period before the text is split on newlines.
                string input = JammedMultiArticleRegex.Replace(text, ".\n");
                string[] articles = input.Split('\n');
                foreach (string article in articles) {
                    if (!string.IsNullOrWhiteSpace(article)) {
                        parts.Add(article.Trim());
                    }
                }
                if (parts.Count > 1) {
                    return parts;
                }
                parts.Clear();
            }
            if (text.StartsWith("- ") && JammedBulletItemsRegex.IsMatch(text)) {
                // Each bullet match is trimmed on the right and ended with a newline, so splitting
                // on '\n' leaves one bullet per part.
                string input2 = JammedBulletItemsRegex.Replace(text, (Match m) => m.Value.TrimEnd() + "\n");
                string[] bullets = input2.Split('\n');
                foreach (string bullet in bullets) {
                    if (!string.IsNullOrWhiteSpace(bullet)) {
                        parts.Add(bullet.Trim());
                    }
                }
                if (parts.Count > 1) {
                    return parts;
                }
                parts.Clear();
            }
            parts.Add(text);
            return parts;
        }

        /// <summary>
        /// Rejoins a line that a PDF conversion broke mid-sentence. For example, a line of 35 or
        /// more characters without ending punctuation, followed by a line starting with a lowercase
        /// letter, merges into one.
        /// </summary>
        public static bool ShouldMergeBrokenPdfLines(string lineA, string lineB) {
            if (string.IsNullOrWhiteSpace(lineA) || string.IsNullOrWhiteSpace(lineB)) {
                return false;
            }
            string first = lineA.Trim();
            string next = lineB.Trim();
            // A first line shorter than 35 characters is taken as a deliberate short line, such as
            // a heading, and is never merged.
            if (first.Length < 35) {
                return false;
            }
            if (first.IndexOf('\t') >= 0 || next.IndexOf('\t') >= 0) {
                return false;
            }
            // A line ending in sentence punctuation, an ellipsis, a slash or a closing parenthesis
            // is treated as complete.
            switch (first[first.Length - 1]) {
                case '.':
                case ';':
                case ':':
                case '!':
                case '?':
                case '…':
                case '/':
                case ')':
                    return false;
            }
            if (IsLikelyAgencyLine(first) || DocTypeStopRegex.IsMatch(first.ToUpper(CultureInfo.GetCultureInfo("vi-VN")))) {
                return false;
            }
            char firstChar = next[0];
            // The next line must begin with a lowercase letter. Digits, dashes and capitals all
            // mark the start of a new item or sentence.
            if (!char.IsLetter(firstChar) || !char.IsLower(firstChar)) {
                return false;
            }
            if (LowercasePointMarkerRegex.IsMatch(next)) {
                return false;
            }
            // A "v/v" subject line stays separate even though it starts in lowercase.
            if (next.StartsWith("v/v ", StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            return true;
        }
    }
}
