/*
 * Prepares the active Word document for release: it strips hidden data, proposes an archive file
 * name from the document's opening lines, and saves DOCX and/or PDF copies. Word is reached
 * late-bound through dynamic, on an application object passed in as object. SanitizeActiveDocument
 * runs every cleanup step inside one undo record. SuggestArchiveBaseNameFromActiveDoc collects
 * header text and hands it to BuildStandardArchiveBaseName, whose result can be passed as the base
 * name to ExportReleaseFiles. SanitizeSlug and FoldVietnameseAccents turn Vietnamese text into
 * ASCII name pieces, and the only shared state is a set of read-only compiled regexes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WordPRIRENIA0AddIn
{
    /// <summary>Package văn bản thành một hành động: clean + export and output naming.</summary>
    public static class ReleasePackageService
    {
        /// <summary>
        /// Word enum values are written as plain integers because the calls are late-bound and no
        /// interop enum types are referenced.
        /// </summary>
        const int wdExportFormatPDF = 17;
        const int wdFormatXMLDocument = 16;
        const int wdWithInTable = 12;

        /// <summary>
        /// Group 1 is the number without the "Số" label: digits followed by one or more "/segment"
        /// parts, or digits, a dash and a tail. Đ is listed explicitly because it is not in A-Z.
        /// </summary>
        private static readonly Regex DocNumExtractRegex = new Regex(
            @"Số\s*:?\s*([0-9]+(?:/[A-ZĐ0-9\-]+)+|[0-9]+\-[A-ZĐ0-9/]+)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches "ngày D tháng M năm YYYY" and captures day, month and year as separate groups.
        /// </summary>
        private static readonly Regex DateExtractRegex = new Regex(
            @"ngày\s+(\d{1,2})\s+tháng\s+(\d{1,2})\s+năm\s+(\d{4})",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Anchored at both ends, so the line must begin with "V/v" or "Về việc", and group 1 holds
        /// the rest of the line.
        /// </summary>
        private static readonly Regex SummaryExtractRegex = new Regex(
            @"^(?:V/v|Về việc)\s+(.+)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// The whole trimmed line must be one of these titles, so a title followed by more words on
        /// the same line does not count as a type line.
        /// </summary>
        private static readonly Regex DocTypeLineRegex = new Regex(
            @"^(NGHỊ QUYẾT|QUYẾT ĐỊNH|CHỈ THỊ|QUY CHẾ|QUY ĐỊNH|THÔNG BÁO|HƯỚNG DẪN|CHƯƠNG TRÌNH|KẾ HOẠCH|PHƯƠNG ÁN|ĐỀ ÁN|DỰ ÁN|BÁO CÁO|BIÊN BẢN|TỜ TRÌNH|HỢP ĐỒNG|GIẤY MỜI)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Prefixes that mark a line as the start of its own block: headings, article or clause
        /// numbers, list and bullet markers, salutations and signature lines. The merge pass leaves
        /// a pair alone if either paragraph starts this way.
        /// </summary>
        private static readonly Regex DoNotMergeStartRegex = new Regex(
            @"^(CHƯƠNG\s+|PHẦN\s+|MỤC\s+|Điều\s+\d+|Khoản\s+\d+|\d+[\.\)]\s+|[a-zđ]\)\s+|[\-\•\*]\s+|Căn cứ\s+|Nơi nhận|Kính gửi|V/v\s+|Về việc\s+|TM\.|KT\.|TL\.|TUQ\.|GIÁM ĐỐC|CHỦ TỊCH|HIỆU TRƯỞNG|QUYẾT ĐỊNH|CỘNG HÒA)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Dọn sạch dữ liệu ẩn của tài liệu đang mở trong Word trước khi phát hành.
        /// Toàn bộ thao tác được bọc trong một Undo record duy nhất để Ctrl+Z có thể hoàn tác.
        /// </summary>
        public static SanitizeReport SanitizeActiveDocument(
            object wordAppObj,
            bool clearComments,
            bool acceptRevisions,
            bool clearHighlights,
            bool clearMetadata,
            bool mergePdfBreaks)
        {
            // With no Word object, the report comes back with all counts zero.
            var rep = new SanitizeReport();
            if (wordAppObj == null) return rep;

            WordFormatterEngine.RunWithUndo(wordAppObj, "Dọn sạch dữ liệu ẩn trước phát hành", () =>
            {
                dynamic app = wordAppObj;
                // With no open document, nothing is changed and the report stays empty.
                if ((int)app.Documents.Count == 0) return;
                dynamic doc = app.ActiveDocument;

                if (clearComments)
                {
                    try
                    {
                        // The count is read before deleting, because it would be zero afterwards.
                        // Each option has its own try, so a failure skips only that step and
                        // leaves its count at zero.
                        int cCount = (int)doc.Comments.Count;
                        if (cCount > 0)
                        {
                            doc.DeleteAllComments();
                            rep.CommentsRemoved = cCount;
                        }
                    }
                    catch { }
                }

                if (acceptRevisions)
                {
                    try
                    {
                        // Tracking is switched off here, before the line-break merge runs, so when
                        // this option is on the merge's edits are not recorded as new revisions.
                        int rCount = (int)doc.Revisions.Count;
                        if (rCount > 0)
                        {
                            doc.AcceptAllRevisions();
                            rep.RevisionsAccepted = rCount;
                        }
                        // Luôn tắt chế độ Track Changes sau khi dọn dẹp
                        doc.TrackRevisions = false;
                    }
                    catch { }
                }

                if (clearHighlights)
                {
                    try
                    {
                        // One assignment on the whole content clears all highlighting.
                        // HighlightsCleared only records that the call succeeded, not that any
                        // text was highlighted.
                        doc.Content.HighlightColorIndex = 0; // wdNoHighlight
                        rep.HighlightsCleared = true;
                    }
                    catch { }
                }

                if (clearMetadata)
                {
                    // These are Word built-in property names. Each one is wrapped in its own try,
                    // so a property that is missing or cannot be set is skipped without stopping
                    // the rest.
                    string[] keys = { "Author", "Last Author", "Company", "Manager",
                                      "Comments", "Keywords", "Subject", "Category", "Hyperlink base" };
                    try
                    {
                        dynamic props = doc.BuiltInDocumentProperties;
                        foreach (string k in keys)
                        {
                            try
                            {
                                dynamic p = props[k];
                                string curVal = Convert.ToString(p.Value);
                                if (!string.IsNullOrEmpty(curVal))
                                {
                                    p.Value = "";
                                    rep.PropertiesCleared++;
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                }

                if (mergePdfBreaks)
                {
                    // Runs last and inside the same undo record, so one undo reverts the merge
                    // together with every other cleanup.
                    rep.LineBreaksMerged = MergePdfLineBreaksInternal(doc);
                }
            });
            return rep;
        }

        /// <summary>
        /// Thay các ngắt dòng thủ công (Manual Line Breaks - ^l) bằng khoảng trắng và nối các đoạn văn bị ngắt giữa câu,
        /// phổ biến khi sao chép nội dung từ các tệp PDF vào Word.
        /// </summary>
        private static int MergePdfLineBreaksInternal(dynamic doc)
        {
            // The result adds one per paragraph whose manual breaks were replaced and one per
            // paragraph join. It is not a count of individual breaks.
            int count = 0;
            try
            {
                int paragraphTotal = (int)doc.Paragraphs.Count;
                // Walks backwards from the next-to-last paragraph, so index i+1 always exists. A
                // join at i also leaves the still-unvisited lower indices where they were.
                for (int i = paragraphTotal - 1; i >= 1; i--)
                {
                    try
                    {
                        dynamic curPara = doc.Paragraphs[i];
                        dynamic nextPara = doc.Paragraphs[i + 1];
                        dynamic curRange = curPara.Range;
                        dynamic nextRange = nextPara.Range;

                        if ((bool)curRange.Information[wdWithInTable] || (bool)nextRange.Information[wdWithInTable])
                            continue;

                        // Đoạn curPara là đoạn văn đang xét, nextPara là đoạn ngay phía dưới
                        string curRaw = (string)curRange.Text ?? "";
                        // Word returns a manual line break as '\v' in Range.Text. The search range
                        // stops one character short, to exclude the paragraph mark, and Math.Max
                        // keeps it valid for an empty paragraph. The text is read again after the
                        // replacement.
                        if (curRaw.IndexOf('\v') >= 0)
                        {
                            int start = (int)curRange.Start;
                            dynamic whole = doc.Range(start, Math.Max(start, (int)curRange.End - 1));
                            dynamic find = whole.Find;
                            find.ClearFormatting();
                            find.Replacement.ClearFormatting();
                            find.Text = "^l";
                            find.Replacement.Text = " ";
                            if ((bool)find.Execute(Replace: 2)) // wdReplaceAll
                                count++;
                            curRaw = (string)curRange.Text ?? "";
                        }

                        string nextRaw = (string)nextRange.Text ?? "";

                        // '\a' is the cell marker and '\f' a page break; both are removed along
                        // with the paragraph mark before the text checks.
                        string curTxt = curRaw.TrimEnd('\r', '\n', '\a', '\f').Trim();
                        string nextTxt = nextRaw.TrimEnd('\r', '\n', '\a', '\f').Trim();

                        // Lines under 25 characters are treated as titles or labels and are never
                        // joined to the next paragraph.
                        if (curTxt.Length < 25 || nextTxt.Length == 0) continue;

                        if (DoNotMergeStartRegex.IsMatch(curTxt) || DoNotMergeStartRegex.IsMatch(nextTxt)) continue;

                        // Ending punctuation, including closing quotes and parentheses, marks a
                        // finished sentence, so the paragraph stays separate.
                        char lastChar = curTxt[curTxt.Length - 1];
                        if (lastChar == '.' || lastChar == ';' || lastChar == ':' || lastChar == '!' ||
                            lastChar == '?' || lastChar == ')' || lastChar == '"' || lastChar == '”') continue;

                        char firstChar = nextTxt[0];
                        // The next paragraph must start with a lowercase letter to count as the
                        // rest of the sentence. For example, "...theo quy định của" followed by
                        // "pháp luật hiện hành" is joined.
                        if (!char.IsLower(firstChar)) continue;

                        // Thực hiện nối đoạn văn: thay dấu kết thúc đoạn của đoạn trên bằng khoảng trắng
                        dynamic paraMark = doc.Range((int)curRange.End - 1, (int)curRange.End);
                        paraMark.Text = " ";

                        count++;
                    }
                    catch { }
                }
            }
            catch { }
            return count;
        }

        /// <summary>
        /// Soạn tên tệp chuẩn Hồ Sơ Lưu Trữ: MaDinhDanh_DD-MM-YYYY_LOAI_tomtat
        /// Ví dụ: 178_21-04-2026_CHUONG_TRINH_cong_tac_ho_tro_sinh_vien
        /// </summary>
        public static string BuildStandardArchiveBaseName(IList<string> topLines, DateTime? fallbackDate)
        {
            // Each part is taken from the first line that yields it, and later matches are
            // ignored. A single line can supply several parts.
            string docNumSlug = "";
            string dateSlug = "";
            string docTypeSlug = "";
            string summarySlug = "";

            if (topLines != null)
            {
                for (int i = 0; i < topLines.Count; i++)
                {
                    string line = (topLines[i] ?? "").Trim();
                    if (line.Length == 0) continue;

                    if (docNumSlug.Length == 0)
                    {
                        var mNum = DocNumExtractRegex.Match(line);
                        if (mNum.Success)
                        {
                            string val = mNum.Groups[1].Value.Trim();
                            // Chuyển "/" thành "_" để bảo toàn số hiệu trong tên tệp (VD: "178/CTr-UBND" -> "178_CTR-UBND")
                            string folded = FoldVietnameseAccents(val).ToUpperInvariant();
                            folded = folded.Replace('/', '_');
                            // Any other characters, such as spaces or dots, collapse to one
                            // underscore each run, and underscores at the ends are dropped.
                            folded = Regex.Replace(folded, @"[^A-Z0-9_\-]+", "_").Trim('_');
                            docNumSlug = folded;
                        }
                    }

                    if (dateSlug.Length == 0)
                    {
                        var mDate = DateExtractRegex.Match(line);
                        if (mDate.Success &&
                            int.TryParse(mDate.Groups[1].Value, out int d) &&
                            int.TryParse(mDate.Groups[2].Value, out int m) &&
                            int.TryParse(mDate.Groups[3].Value, out int y))
                        {
                            // Pads to two digits, so day 5 and month 3 become "05-03-". The values
                            // are not checked against a real calendar.
                            dateSlug = $"{d:00}-{m:00}-{y:0000}";
                        }
                    }

                    if (docTypeSlug.Length == 0 && DocTypeLineRegex.IsMatch(line))
                    {
                        // For example, "CHƯƠNG TRÌNH" becomes "CHUONG_TRINH", capped at 24
                        // characters.
                        docTypeSlug = SanitizeSlug(line, 24).ToUpperInvariant();
                    }

                    if (summarySlug.Length == 0)
                    {
                        var mSum = SummaryExtractRegex.Match(line);
                        if (mSum.Success)
                        {
                            summarySlug = SanitizeSlug(mSum.Groups[1].Value, 48).ToLowerInvariant();
                        }
                        else if (!string.IsNullOrEmpty(docTypeSlug) && i > 0)
                        {
                            // Nếu dòng này không có "V/v" (như trong Chỉ thị), và dòng ngay trên nó là loại văn bản 
                            // => đây có thể là trích yếu của văn bản.
                            string prevLine = (topLines[i - 1] ?? "").Trim();
                            // Only the raw line directly above is checked, so an empty line
                            // between the type title and the subject line prevents this fallback.
                            if (DocTypeLineRegex.IsMatch(prevLine))
                            {
                                summarySlug = SanitizeSlug(line, 48).ToLowerInvariant();
                            }
                        }
                    }
                }
            }

            // The fallback date is used only when no date phrase was found in the lines.
            if (string.IsNullOrEmpty(dateSlug) && fallbackDate.HasValue)
                dateSlug = fallbackDate.Value.ToString("dd-MM-yyyy");

            var segs = new List<string>();
            if (!string.IsNullOrEmpty(docNumSlug)) segs.Add(docNumSlug);
            if (!string.IsNullOrEmpty(dateSlug)) segs.Add(dateSlug);
            if (!string.IsNullOrEmpty(docTypeSlug)) segs.Add(docTypeSlug);
            if (!string.IsNullOrEmpty(summarySlug)) segs.Add(summarySlug);

            // With nothing extracted and no fallback date, the current date is used, so the result
            // is never empty.
            if (segs.Count == 0)
                return "VanBan_" + ((fallbackDate ?? DateTime.Now).ToString("dd-MM-yyyy"));

            return string.Join("_", segs.ToArray());
        }

        /// <summary>
        /// Lines come first from the cells of the first table, where the header usually sits, and
        /// then from up to 25 leading paragraphs. Table paragraphs can therefore appear twice, but
        /// each part keeps only its first match.
        /// </summary>
        public static string SuggestArchiveBaseNameFromActiveDoc(object wordAppObj)
        {
            var lines = new List<string>();
            if (wordAppObj != null)
            {
                try
                {
                    dynamic app = wordAppObj;
                    if ((int)app.Documents.Count > 0)
                    {
                        dynamic doc = app.ActiveDocument;

                        // Quét nội dung trong Table (Bảng header)
                        if ((int)doc.Tables.Count > 0)
                        {
                            try
                            {
                                foreach (dynamic t in doc.Tables[1].Range.Cells)
                                {
                                    // Cell text ends with the end-of-cell marker, which is
                                    // trimmed. Splitting then gives one entry per paragraph inside
                                    // the cell.
                                    string c = (Convert.ToString(t.Range.Text) ?? "").TrimEnd('\r', '\n', '\a');
                                    foreach (var s in c.Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        if (!string.IsNullOrWhiteSpace(s)) lines.Add(s.Trim());
                                    }
                                }
                            }
                            catch { }
                        }

                        const int maxLines = 25;
                        int N = (int)doc.Paragraphs.Count;
                        int last = Math.Min(maxLines, N);
                        for (int i = 1; i <= last; i++)
                        {
                            try
                            {
                                string raw = Convert.ToString(doc.Paragraphs[i].Range.Text) ?? "";
                                string line = raw.TrimEnd('\r', '\n', '\a', '\f').Trim();
                                if (line.Length > 0) lines.Add(line);
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }
            // Any failure while reading keeps whatever lines were already collected. DateTime.Now
            // is passed as the fallback, so the name always carries a date.
            return BuildStandardArchiveBaseName(lines, DateTime.Now);
        }

        public static void ExportReleaseFiles(object wordAppObj, string outputFolder, string baseFileName, bool exportDocx, bool exportPdf, out string docxPathOut, out string pdfPathOut)
        {
            docxPathOut = null;
            pdfPathOut = null;
            if (wordAppObj == null)
                throw new InvalidOperationException("Không kết nối được với Microsoft Word.");
            // Both argument checks and folder creation happen before Word is touched. An empty or
            // blank folder throws instead of saving to the current directory.
            if (string.IsNullOrWhiteSpace(outputFolder))
                throw new ArgumentException("Vui lòng chọn thư mục lưu tệp phát hành.");
            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);

            string baseName = (baseFileName ?? "").Trim();
            // Path separators and other invalid characters become '_', so the result is a single
            // file name placed directly in outputFolder.
            foreach (char c in Path.GetInvalidFileNameChars())
                baseName = baseName.Replace(c, '_');
            // At most one extension is removed, .docx checked first: "x.docx.pdf" becomes
            // "x.docx", which then gets the new extension appended.
            if (baseName.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
                baseName = baseName.Substring(0, baseName.Length - 5);
            if (baseName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                baseName = baseName.Substring(0, baseName.Length - 4);
            if (string.IsNullOrWhiteSpace(baseName))
                baseName = "VanBan_" + DateTime.Now.ToString("dd-MM-yyyy");

            dynamic app = wordAppObj;
            if ((int)app.Documents.Count == 0)
                throw new InvalidOperationException("Không có tài liệu Word nào đang mở.");
            dynamic doc = app.ActiveDocument;

            if (exportDocx)
            {
                string docxPath = Path.Combine(outputFolder, baseName + ".docx");
                // After SaveAs2 the open document is the new .docx, so a PDF requested in the same
                // call is exported from that file.
                doc.SaveAs2(FileName: docxPath, FileFormat: wdFormatXMLDocument);
                docxPathOut = docxPath;
            }
            if (exportPdf)
            {
                string pdfPath = Path.Combine(outputFolder, baseName + ".pdf");
                // Range 0 exports the whole document, so From and To have no effect. The output is
                // PDF/A with document properties left out, consistent with the metadata cleanup.
                doc.ExportAsFixedFormat(
                    OutputFileName: pdfPath,
                    ExportFormat: wdExportFormatPDF,
                    OpenAfterExport: false,
                    OptimizeFor: 0,
                    Range: 0,
                    From: 1,
                    To: 1,
                    Item: 0,
                    IncludeDocProps: false,
                    KeepIRM: true,
                    CreateBookmarks: 1,
                    DocStructureTags: true,
                    BitmapMissingFonts: true,
                    UseISO19005_1: true);
                pdfPathOut = pdfPath;
            }
        }

        /// <summary>
        /// Returns "" for null or blank input. A truncated slug is cut back to its last underscore
        /// only when that underscore lies past the midpoint. For example, "cong_tac_ho_tro" with
        /// maxLen 10 becomes "cong_tac_h" and then "cong_tac".
        /// </summary>
        private static string SanitizeSlug(string input, int maxLen)
        {
            if (string.IsNullOrWhiteSpace(input)) return "";
            string folded = FoldVietnameseAccents(input);
            string s = Regex.Replace(folded, @"[^A-Za-z0-9]+", "_").Trim('_');
            if (maxLen > 0 && s.Length > maxLen)
            {
                s = s.Substring(0, maxLen);
                int iLast = s.LastIndexOf('_');
                if (iLast > maxLen / 2) s = s.Substring(0, iLast);
                s = s.Trim('_');
            }
            return s;
        }

        internal static string FoldVietnameseAccents(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Decomposition splits each accented letter into a base letter plus combining marks,
            // which are then dropped, so "Tiếng Việt" becomes "Tieng Viet".
            string norm = s.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(norm.Length);
            foreach (char c in norm)
            {
                var cat = CharUnicodeInfo.GetUnicodeCategory(c);
                if (cat == UnicodeCategory.NonSpacingMark) continue;
                // đ and Đ have no decomposition, so they pass through the mark filter unchanged
                // and need this explicit mapping.
                if (c == 'đ') sb.Append('d');
                else if (c == 'Đ') sb.Append('D');
                else sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
