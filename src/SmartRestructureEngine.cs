using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn {
    public static partial class SmartRestructureEngine {
        private const int wdAlignParagraphLeft = 0;
        private const int wdAlignParagraphCenter = 1;
        private const int wdAlignParagraphRight = 2;
        private const int wdLineStyleSingle = 1;
        private const int wdBorderBottom = -3;
        private const int wdPreferredWidthPercent = 2;
        private const int wdCollapseStart = 1;
        private const int wdWithInTable = 12;

        public static DetectedGenreInfo DetectDocumentGenre(IList<string> paragraphs) {
            DetectedGenreInfo detectedGenreInfo = new DetectedGenreInfo();
            if (paragraphs == null || paragraphs.Count == 0) {
                return detectedGenreInfo;
            }
            CultureInfo invariant = CultureInfo.GetCultureInfo("vi-VN");
            int num = 0;
            bool flag = false;
            bool flag2 = false;
            bool flag3 = false;
            bool flag4 = false;
            bool flag5 = false;
            string text = "";
            // The bound counts only non-empty paragraphs (i), while j walks the raw list. Blank
            // lines are skipped without using up the 40-paragraph budget, so a sparse document may
            // be read past its 40th raw entry.
            for (int i = 0, j = 0; j < paragraphs.Count && i < 40; j++) {
                string text2 = (paragraphs[j] ?? "").Trim('\r', '\n', '\a', '\v', ' ', '\t');
                if (string.IsNullOrEmpty(text2)) {
                    continue;
                }
                i++;
                string upperText = text2.ToUpper(invariant);
                // Standard is written only on the default object. Every genre-specific return
                // below builds a new object with its own Standard, so this value survives only
                // through the fallback at the end.
                if (upperText.Contains("ĐẢNG CỘNG SẢN VIỆT NAM")) {
                    detectedGenreInfo.Standard = DocumentStandardType.HD05_Dang;
                }
                else if (upperText.Contains("ĐOÀN TNCS HỒ CHÍ MINH")) {
                    detectedGenreInfo.Standard = DocumentStandardType.HD29_Doan;
                }
                if (upperText.Contains("KẾ HOẠCH BÀI DẠY") || upperText.Contains("CÔNG VĂN 5512")) {
                    num += 2;
                }
                if (upperText.StartsWith("I. MỤC TIÊU") || upperText.StartsWith("II. THIẾT BỊ DẠY HỌC") || upperText.StartsWith("III. TIẾN TRÌNH DẠY HỌC")) {
                    num++;
                }
                if (upperText.Contains("HOẠT ĐỘNG 1:") && (upperText.Contains("KHỞI ĐỘNG") || upperText.Contains("MỞ ĐẦU"))) {
                    num++;
                }
                // The score accumulates across paragraphs and returns at once, so lesson-plan
                // detection beats every later rule. One "KẾ HOẠCH BÀI DẠY" line (+2) is enough, as
                // are two of the section or activity headings (+1 each).
                if (num >= 2) {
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
                // once text is non-empty.
                if (string.IsNullOrEmpty(text)) {
                    Match match = Regex.Match(text2, "Số\\s*:?\\s*([^\\t\\r\\n]+)", RegexOptions.IgnoreCase);
                    if (match.Success) {
                        text = match.Groups[1].Value.Trim();
                    }
                }
                // Exact document-type lines count only within the first 15 non-empty paragraphs.
                // The looser jammed-line match below is limited to the first 10.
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
                        // An exact whole-line match is tested before the jammed form for each
                        // descriptor, but descriptors are tried in array order. An earlier
                        // descriptor's jammed match can therefore win over a later descriptor's
                        // exact match.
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
                        if (i <= 10 && TryMatchJammedDocTypeLine(text2, genreDescriptor.DocTypeUpper)) {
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
                if (upperText == "QUYẾT ĐỊNH:" || upperText.StartsWith("QUYẾT ĐỊNH: ĐIỀU")) {
                    flag = true;
                }
                if (Regex.IsMatch(text2, "^Điều\\s+1[\\.:]", RegexOptions.IgnoreCase)) {
                    flag2 = true;
                }
                if (text2.StartsWith("Kính gửi", StringComparison.OrdinalIgnoreCase)) {
                    flag3 = true;
                }
                if (text2.StartsWith("V/v ", StringComparison.OrdinalIgnoreCase)) {
                    flag4 = true;
                }
                if (text2.StartsWith("Hôm nay, vào lúc", StringComparison.OrdinalIgnoreCase) || upperText.StartsWith("I. THÀNH PHẦN")) {
                    flag5 = true;
                }
            }
            // The abbreviation check runs only after the scan and takes priority over the
            // QUYET_DINH and BIEN_BAN flag fallbacks. For example, a captured number "12/QĐ-UBND"
            // matches the abbreviation "QĐ" because it is bounded by '/' and '-'. KnownGenres
            // order decides which genre wins when several abbreviations match.
            if (!string.IsNullOrEmpty(text)) {
                for (int l = 0; l < KnownGenres.Length; l++) {
                    GenreDescriptor genreDescriptor2 = KnownGenres[l];
                    if (!string.IsNullOrEmpty(genreDescriptor2.Abbr) && Regex.IsMatch(text, "(?:^|/|-)" + Regex.Escape(genreDescriptor2.Abbr) + "(?:-|/|$)", RegexOptions.IgnoreCase)) {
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
            if (flag || flag2) {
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
            if (flag5) {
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
            // This is the fallback when no rule fired. Everything else keeps its default, apart
            // from a Standard set by the party or youth-union header lines.
            detectedGenreInfo.IsCongVan = true;
            return detectedGenreInfo;
        }

        /// <summary>
        /// Accepts a line that starts with the document type followed by a title summary on the
        /// same line. The line must have a space, tab or ':' right after the type, more than three
        /// characters in total after it, and a summary that NonTitleContinuationRegex does not
        /// reject.
        /// </summary>
        private static bool TryMatchJammedDocTypeLine(string line, string docTypeUpper) {
            if (string.IsNullOrWhiteSpace(line)) {
                return false;
            }
            string text = line.Trim();
            if (!text.StartsWith(docTypeUpper, StringComparison.OrdinalIgnoreCase) || text.Length <= docTypeUpper.Length + 3) {
                return false;
            }
            char c = text[docTypeUpper.Length];
            if (c != ' ' && c != ':' && c != '\t') {
                return false;
            }
            string text2 = text.Substring(docTypeUpper.Length).TrimStart(' ', '\t', ':', '-');
            if (string.IsNullOrWhiteSpace(text2) || NonTitleContinuationRegex.IsMatch(text2)) {
                return false;
            }
            string a = text.Substring(0, docTypeUpper.Length);
            bool flag = string.Equals(a, docTypeUpper, StringComparison.Ordinal);
            bool flag2 = text2.StartsWith("Về việc ", StringComparison.OrdinalIgnoreCase) || text2.StartsWith("V/v ", StringComparison.OrdinalIgnoreCase);
            // Any one of these is enough: the type written exactly in upper case, a summary
            // opening with "Về việc" or "V/v", or a colon separator. Mixed-case "Quyết định ..."
            // with no colon or summary marker is treated as body text.
            return flag || flag2 || c == ':';
        }

        /// <summary>
        /// Two passes. The first splits soft line breaks (\v) and jammed paragraphs. The second
        /// rejoins PDF-broken lines and collapses blank runs. splitCount and mergedCount add up
        /// work from both passes.
        /// </summary>
        public static List<string> NormalizeMessyParagraphList(IList<string> rawParagraphs, out int splitCount, out int mergedCount) {
            splitCount = 0;
            mergedCount = 0;
            List<string> result = new List<string>();
            if (rawParagraphs == null) {
                return result;
            }
            int paragraphIndex = 0;
            bool flag = false;
            for (int i = 0; i < rawParagraphs.Count; i++) {
                string text = (rawParagraphs[i] ?? "").Trim('\r', '\n', '\a');
                if (string.IsNullOrWhiteSpace(text)) {
                    // Blank input lines are kept as "" markers so the second pass can see
                    // paragraph boundaries. A broken-line merge never crosses a blank.
                    result.Add("");
                    continue;
                }
                List<string> result2 = new List<string>();
                if (text.IndexOf('\v') >= 0) {
                    string[] array = text.Split(new char[1] { '\v' });
                    string text2 = (array[0] ?? "").Trim();
                    for (int j = 1; j < array.Length; j++) {
                        string text3 = (array[j] ?? "").Trim();
                        if (!string.IsNullOrEmpty(text3)) {
                            // Leading empty segments are skipped, so text2 is never empty when
                            // ShouldSplitSoftBreak is called.
                            if (string.IsNullOrEmpty(text2)) {
                                text2 = text3;
                            } else if (ShouldSplitSoftBreak(text2, text3)) {
                                result2.Add(text2);
                                text2 = text3;
                                splitCount++;
                            } else {
                                text2 = text2 + " " + text3;
                                mergedCount++;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(text2)) {
                        result2.Add(text2);
                    }
                }
                else {
                    result2.Add(text.Trim());
                }
                foreach (string item in result2) {
                    if (string.IsNullOrWhiteSpace(item)) {
                        continue;
                    }
                    string item2 = NonStandardBulletPrefixRegex.Replace(item.Trim(), "- ");
                    paragraphIndex++;
                    // The flag latches once body-like content appears and is never reset. After
                    // that, no paragraph is treated as being in the title zone, even among the
                    // first 10.
                    if (Regex.IsMatch(item2, "^(Căn cứ|Điều\\s+1[\\.:]|[IVXLCDM]+\\.\\s+|1\\.\\s+)", RegexOptions.IgnoreCase)) {
                        flag = true;
                    }
                    // paragraphIndex counts emitted non-blank items, not raw paragraphs. The title
                    // zone is the first 10 items before the body starts.
                    List<string> list = SplitJammedSingleParagraph(item2, !flag && paragraphIndex <= 10);
                    if (list.Count > 1) {
                        splitCount += list.Count - 1;
                    }
                    foreach (string item3 in list) {
                        // The bullet replacement is applied again because pieces split out of a
                        // jammed paragraph can begin with their own non-standard bullet.
                        string item4 = NonStandardBulletPrefixRegex.Replace(item3.Trim(), "- ");
                        result.Add(item4);
                    }
                }
            }
            List<string> list2 = new List<string>();
            for (int k = 0; k < result.Count; k++) {
                string text4 = result[k];
                if (string.IsNullOrWhiteSpace(text4)) {
                    // A blank is added only after a non-blank entry. Leading blanks are dropped
                    // and runs of blanks collapse to one, but a single trailing blank can remain.
                    if (list2.Count > 0 && !string.IsNullOrWhiteSpace(list2[list2.Count - 1])) {
                        list2.Add("");
                    }
                    continue;
                }
                // Merging chains. Each absorbed line advances k so it is not emitted again, and
                // the test always uses the growing text4 as the left side.
                while (k + 1 < result.Count && !string.IsNullOrWhiteSpace(result[k + 1]) && ShouldMergeBrokenPdfLines(text4, result[k + 1])) {
                    text4 = text4.TrimEnd() + " " + result[k + 1].TrimStart();
                    mergedCount++;
                    k++;
                }
                list2.Add(text4);
            }
            return list2;
        }

        private static bool ShouldSplitSoftBreak(string prevChunk, string nextChunk) {
            if (string.IsNullOrWhiteSpace(prevChunk) || string.IsNullOrWhiteSpace(nextChunk)) {
                return true;
            }
            // The upper-casing uses vi-VN rules so Vietnamese diacritics compare correctly against
            // DocTypeStopRegex.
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
            // A short line (under 65 characters) followed by a capitalised segment is taken as a
            // separate line, such as a heading or a name. Longer lines are joined unless an
            // earlier rule split them.
            if (prevChunk.Length < 65 && char.IsUpper(nextChunk[0])) {
                return true;
            }
            return false;
        }

        public static List<string> SplitJammedSingleParagraph(string line, bool inTopTitleZone) {
            List<string> list = new List<string>();
            if (string.IsNullOrWhiteSpace(line)) {
                return list;
            }
            string text = line.Trim();
            CultureInfo invariant = CultureInfo.GetCultureInfo("vi-VN");
            // Title splitting is skipped for lines containing a tab, since those are usually
            // two-column header rows.
            if (inTopTitleZone && text.IndexOf('\t') < 0) {
                if (text.StartsWith("CÔNG VĂN ", StringComparison.OrdinalIgnoreCase)) {
                    string text2 = text.Substring("CÔNG VĂN".Length).TrimStart(' ', ':', '-');
                    if (text2.StartsWith("V/v ", StringComparison.OrdinalIgnoreCase) || text2.StartsWith("Về việc ", StringComparison.OrdinalIgnoreCase)) {
                        if (text2.StartsWith("Về việc ", StringComparison.OrdinalIgnoreCase)) {
                            // For "CÔNG VĂN" the summary is normalised to "V/v ...". The doc-type
                            // branch below goes the other way and turns "V/v" into "Về việc".
                            text2 = "V/v " + text2.Substring("Về việc ".Length).TrimStart();
                        }
                        list.Add("CÔNG VĂN");
                        list.Add(text2);
                        return list;
                    }
                }
                Match match = JammedDocTypeSummaryRegex.Match(text);
                if (match.Success) {
                    string text3 = match.Groups[1].Value.Trim();
                    string text4 = text3.ToUpper(invariant);
                    string text5 = match.Groups[2].Value.Trim();
                    if (!NonTitleContinuationRegex.IsMatch(text5)) {
                        // The same acceptance rule as TryMatchJammedDocTypeLine. The last test
                        // requires the first ':' of the line to sit directly after the matched
                        // type text, for example "QUYẾT ĐỊNH: ...".
                        if (string.Equals(text3, text4, StringComparison.Ordinal) || text5.StartsWith("Về việc ", StringComparison.OrdinalIgnoreCase) || text5.StartsWith("V/v ", StringComparison.OrdinalIgnoreCase) || text.IndexOf(':') == text3.Length) {
                            if (text5.StartsWith("V/v ", StringComparison.OrdinalIgnoreCase)) {
                                // Substring(4) removes exactly "V/v " because StartsWith has just
                                // confirmed that prefix.
                                text5 = "Về việc " + text5.Substring(4).TrimStart();
                            }
                            else if (text5.Length > 0 && char.IsLower(text5[0])) {
                                text5 = char.ToUpper(text5[0], invariant) + text5.Substring(1);
                            }
                            list.Add(text4);
                            list.Add(text5);
                            return list;
                        }
                    }
                }
            }
            Match match2 = JammedCommandArticleRegex.Match(text);
            if (match2.Success) {
                list.Add(match2.Groups[1].Value.Trim().ToUpper(invariant));
                // The remainder after the heading is split again with the title zone off, so a run
                // of several jammed articles or bullets is also broken up.
                list.AddRange(SplitJammedSingleParagraph(match2.Groups[2].Value.Trim(), false));
                return list;
            }
            Match match3 = JammedKinhGuiBodyRegex.Match(text);
            if (match3.Success) {
                list.Add(match3.Groups[1].Value.Trim());
                list.Add(match3.Groups[2].Value.Trim());
                return list;
            }
            if (text.StartsWith("Căn cứ ", StringComparison.OrdinalIgnoreCase) && JammedCanCuSplitRegex.IsMatch(text)) {
                string[] array = JammedCanCuSplitRegex.Split(text);
                for (int i = 0; i < array.Length; i++) {
                    string text6 = array[i].Trim();
                    if (!string.IsNullOrEmpty(text6)) {
                        // Every piece except the last gets a ';' if it lacks ending punctuation,
                        // so each "Căn cứ" clause stands alone as a terminated line.
                        if (i < array.Length - 1 && !text6.EndsWith(";") && !text6.EndsWith(".")) {
                            text6 += ";";
                        }
                        list.Add(text6);
                    }
                }
                // If the regex matched but produced only one non-empty piece, the partial result
                // is discarded and the later rules are tried.
                if (list.Count > 1) {
                    return list;
                }
                list.Clear();
            }
            if (Regex.IsMatch(text, "^Điều\\s+\\d+[\\.:]\\s+", RegexOptions.IgnoreCase) && JammedMultiArticleRegex.IsMatch(text)) {
                // Each match is replaced by ".\n", so the text between articles ends with a period
                // before the split on '\n'.
                string input = JammedMultiArticleRegex.Replace(text, ".\n");
                string[] array2 = input.Split('\n');
                foreach (string text7 in array2) {
                    if (!string.IsNullOrWhiteSpace(text7)) {
                        list.Add(text7.Trim());
                    }
                }
                if (list.Count > 1) {
                    return list;
                }
                list.Clear();
            }
            if (text.StartsWith("- ") && JammedBulletItemsRegex.IsMatch(text)) {
                // Each matched bullet boundary keeps its text but ends in a newline. The split
                // then yields one item per bullet.
                string input2 = JammedBulletItemsRegex.Replace(text, (Match m) => m.Value.TrimEnd() + "\n");
                string[] array3 = input2.Split('\n');
                foreach (string text8 in array3) {
                    if (!string.IsNullOrWhiteSpace(text8)) {
                        list.Add(text8.Trim());
                    }
                }
                if (list.Count > 1) {
                    return list;
                }
                list.Clear();
            }
            // When no rule applies, the single trimmed line is returned, so callers always get at
            // least one element for non-blank input.
            list.Add(text);
            return list;
        }

        public static bool ShouldMergeBrokenPdfLines(string lineA, string lineB) {
            if (string.IsNullOrWhiteSpace(lineA) || string.IsNullOrWhiteSpace(lineB)) {
                return false;
            }
            string text = lineA.Trim();
            string text2 = lineB.Trim();
            // First lines shorter than 35 characters are never merged, because short lines are
            // more likely to be headings or signatures than wrapped text.
            if (text.Length < 35) {
                return false;
            }
            // Tabbed lines are treated as layout rows, such as header columns, and are never
            // joined.
            if (text.IndexOf('\t') >= 0 || text2.IndexOf('\t') >= 0) {
                return false;
            }
            // A line ending in sentence or list punctuation, an ellipsis, '/' or ')' is taken as
            // complete.
            switch (text[text.Length - 1]) {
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
            if (IsLikelyAgencyLine(text) || DocTypeStopRegex.IsMatch(text.ToUpper(CultureInfo.GetCultureInfo("vi-VN")))) {
                return false;
            }
            // The continuation must start with a lowercase letter. Digits, bullets and capitals
            // all mark a new paragraph.
            char c = text2[0];
            if (!char.IsLetter(c) || !char.IsLower(c)) {
                return false;
            }
            // Lowercase point markers are real list items, not wrapped text, even though they
            // start with a lowercase letter.
            if (LowercasePointMarkerRegex.IsMatch(text2)) {
                return false;
            }
            // A "v/v" line starts a subject line, so it is kept separate.
            if (text2.StartsWith("v/v ", StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            return true;
        }
    }
}
