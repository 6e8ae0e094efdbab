/*
 * Builds an HTML audit report from an AuditReport's findings, guesses a document's type from its
 * opening paragraphs, and writes fixes into a Word paragraph. ApplyFindingsToParagraphRange first
 * tries each auto-fixable finding at its own offset. It falls back to rewriting the whole
 * paragraph through VietnameseSpellAndCaseChecker. DetectDocumentType reads Word only through
 * late-bound dynamic calls and returns an empty string when nothing is found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Linq;

namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Builds the whole page in memory and writes it in one call; a null report still produces
        /// the header and an empty table, and all free text is HTML-encoded.
        /// </summary>
        public static void ExportAuditReportHtml(AuditReport report, string docName, string outputPath)
        {
            var sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE html><html lang='vi'><head><meta charset='utf-8'>");
            sb.AppendLine("<title>Báo cáo kiểm tra Thể thức NĐ 30/2020</title>");
            sb.AppendLine("<style>body{font-family:'Segoe UI',Arial,sans-serif;margin:24px;color:#0f172a}h1{color:#1e40af;font-size:20px}table{border-collapse:collapse;width:100%;margin-top:16px}th,td{border:1px solid #cbd5e1;padding:8px 10px;text-align:left;font-size:13px}th{background:#f1f5f9}.err{color:#b91c1c}.warn{color:#b45309}.footer{margin-top:20px;font-size:12px;color:#475569}</style>");
            sb.AppendLine("</head><body>");
            sb.AppendLine("<h1>Báo cáo kiểm tra Thể thức & Chính tả (Nghị định 30/2020/NĐ-CP)</h1>");
            sb.AppendLine("<p><strong>Tài liệu:</strong> " + System.Net.WebUtility.HtmlEncode(docName ?? "") + " | <strong>Thời gian:</strong> " + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + "</p>");
            sb.AppendLine("<p><strong>" + System.Net.WebUtility.HtmlEncode(report != null ? report.SummaryText : "") + "</strong></p>");
            sb.AppendLine("<table><thead><tr><th>Nhóm</th><th>Đoạn</th><th>Hiện tại</th><th>Đề xuất</th><th>Chi tiết</th></tr></thead><tbody>");
            if (report != null)
            {
                foreach (var f in report.Findings)
                {
                    // Any severity other than Error is styled as a warning.
                    string cls = f.Severity == IssueSeverity.Error ? "err" : "warn";
                    // A ParagraphIndex of zero or below is shown as a general label instead of a
                    // number.
                    sb.AppendLine(string.Format(
                        "<tr class='{0}'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td></tr>",
                        cls,
                        System.Net.WebUtility.HtmlEncode(f.Category.ToString()),
                        f.ParagraphIndex > 0 ? f.ParagraphIndex.ToString() : "Chung",
                        System.Net.WebUtility.HtmlEncode(f.OriginalText ?? ""),
                        System.Net.WebUtility.HtmlEncode(f.SuggestedText ?? ""),
                        System.Net.WebUtility.HtmlEncode(f.Description ?? "")
                    ));
                }
            }
            sb.AppendLine("</tbody></table>");
            sb.AppendLine("<p class='footer'>Plugin Word Thể thức &amp; Chính tả NĐ 30/2020 v3.0 — Tác giả: <strong>Trần Minh Khoa</strong> • SĐT: 0900000000 • Email: tacgia@mail.example</p>");
            sb.AppendLine("</body></html>");
            // UTF8Encoding(false) writes no byte-order mark, and an existing file at outputPath is
            // overwritten.
            File.WriteAllText(outputPath, sb.ToString(), new UTF8Encoding(false));
        }

        private static string DetectDocumentType(dynamic doc)
        {
            try
            {
                var rawLines = new List<string>();
                int probe = Math.Min((int)doc.Paragraphs.Count, 25);
                for (int pi = 1; pi <= probe; pi++)
                {
                    string pText = ((string)doc.Paragraphs[pi].Range.Text ?? "").Trim('\r', '\n', '\u0007', ' ', '\t');
                    if (string.IsNullOrEmpty(pText)) continue;
                    if (DocTypeRegex.IsMatch(pText)) return pText;
                    rawLines.Add(pText);
                }
                // Fallback: dùng nhận diện thể loại văn bản của SmartRestructureEngine
                var gen = SmartRestructureEngine.DetectDocumentGenre(rawLines);
                // The genre fallback counts only when the genre is not IsCongVan and its standard
                // is PRIRENIA0_HanhChinh; its display name is upper-cased with vi-VN rules.
                if (gen != null && !gen.IsCongVan && gen.Standard == DocumentStandardType.PRIRENIA0_HanhChinh)
                {
                    return (gen.GenreDisplayName ?? "").ToUpper(CultureInfo.GetCultureInfo("vi-VN"));
                }
            }
            catch { }
            // Any exception inside the try block is swallowed, so an empty string means no type
            // was found.
            return "";
        }

        /// <summary>
        /// Returns true when the paragraph text was changed, either by individual findings or by
        /// the whole-paragraph fallback.
        /// </summary>
        private static bool ApplyFindingsToParagraphRange(
            dynamic doc,
            dynamic para,
            List<TextFinding> findings,
            string prevNonEmpty,
            ToneStyle toneStyle)
        {
            dynamic pr = para.Range;
            string fullText = (string)pr.Text ?? "";
            string rangeText = fullText.TrimEnd('\r', '\n', '\u0007');
            int absStart = (int)pr.Start;
            int absEnd = (int)pr.End;

            // Finding offsets map onto document positions only when the range spans exactly as
            // many characters as its text; for example, Start 100 and End 150 require 50
            // characters of text.
            if (absEnd - absStart == fullText.Length)
            {
                var autoFw = new List<TextFinding>();
                bool hasNfc = false;
                foreach (var f in findings)
                {
                    if (!f.CanAutoFix) continue;
                    // A single auto-fixable NFC finding stops collection, and the code goes
                    // straight to the whole-paragraph path.
                    if (f.RuleCode == "UNICODE_NFC")
                    {
                        hasNfc = true;
                        break;
                    }
                    autoFw.Add(f);
                }

                if (!hasNfc && autoFw.Count > 0)
                {
                    // Replacing from the end backwards keeps the offsets of earlier findings
                    // valid.
                    autoFw.Sort((a, b) => b.StartOffset.CompareTo(a.StartOffset));

                    int lastModifiedStart = int.MaxValue;
                    int modified = 0;

                    foreach (var f in autoFw)
                    {
                        // Skips overlaps and out-of-range offsets: after a fix starting at 20, a
                        // finding at 15 with length 8 ends at 23 and is skipped.
                        if (f.StartOffset + f.Length <= lastModifiedStart && f.StartOffset >= 0 && f.StartOffset + f.Length <= rangeText.Length)
                        {
                            if (ReplaceRangeTextSafely(doc, para, f.StartOffset, f.Length, f.SuggestedText))
                            {
                                lastModifiedStart = f.StartOffset;
                                modified++;
                            }
                        }
                    }
                    // If no replacement succeeded, control falls through to the whole-paragraph
                    // fallback.
                    if (modified > 0) return true;
                }
            }

            // Fallback: áp dụng toàn bộ các sửa lỗi an toàn cho cả đoạn
            string fixedAll = VietnameseSpellAndCaseChecker.ApplyAllSafeFixes(rangeText, prevNonEmpty, toneStyle);
            // Only the trimmed text is replaced, so the paragraph mark stays, and nothing is
            // written when the fixed text is ordinally identical.
            if (!string.Equals(fixedAll, rangeText, StringComparison.Ordinal))
            {
                return ReplaceRangeTextSafely(doc, para, 0, rangeText.Length, fixedAll);
            }
            return false;
        }
    }
}
