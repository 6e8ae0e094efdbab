/*
 * Builds an HTML audit report from a list of findings and writes it to disk, finds a document's
 * type heading in its opening paragraphs, and applies text fixes to a single Word paragraph. The
 * Word object model is reached through dynamic calls, so a wrong member name fails only at run
 * time. ApplyFindingsToParagraphRange first tries exact offset-based replacements, and otherwise
 * rewrites the whole paragraph with the spell-and-case checker's output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Net;


namespace WordPRIRENIA0AddIn
{
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Writes a self-contained UTF-8 page with no byte-order mark, replacing any existing file
        /// at outputPath. A null report still produces the headings and an empty table.
        /// </summary>
        public static void ExportAuditReportHtml(AuditReport report, string docName, string outputPath)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE html><html lang='vi'><head><meta charset='utf-8'>");
            sb.AppendLine("<title>Báo cáo kiểm tra Thể thức NĐ 30/2020</title>");
            sb.AppendLine("<style>body{font-family:'Segoe UI',Arial,sans-serif;margin:24px;color:#0f172a}h1{color:#1e40af;font-size:20px}table{border-collapse:collapse;width:100%;margin-top:16px}th,td{border:1px solid #cbd5e1;padding:8px 10px;text-align:left;font-size:13px}th{background:#f1f5f9}.err{color:#b91c1c}.warn{color:#b45309}.footer{margin-top:20px;font-size:12px;color:#475569}</style>");
            sb.AppendLine("</head><body>");
            sb.AppendLine("<h1>Báo cáo kiểm tra Thể thức & Chính tả (Nghị định 30/2020/NĐ-CP)</h1>");
            // Every text value placed in the markup goes through HtmlEncode, so document text
            // cannot break the table structure. The timestamp uses local time.
            sb.AppendLine("<p><strong>Tài liệu:</strong> " + WebUtility.HtmlEncode(docName ?? "") + " | <strong>Thời gian:</strong> " + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + "</p>");
            sb.AppendLine("<p><strong>" + WebUtility.HtmlEncode(report != null ? report.SummaryText : "") + "</strong></p>");
            sb.AppendLine("<table><thead><tr><th>Nhóm</th><th>Đoạn</th><th>Hiện tại</th><th>Đề xuất</th><th>Chi tiết</th></tr></thead><tbody>");

            if (report != null)
            {
                foreach (var f in report.Findings)
                {
                    // Any severity other than Error is styled as a warning.
                    string cls = f.Severity == FindingSeverity.Error ? "err" : "warn";
                    // A paragraph index of zero or less marks a finding that applies to the whole
                    // document, so it is shown as a fixed label instead of a number.
                    sb.AppendLine(string.Format(
                        "<tr class='{0}'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td></tr>",
                        cls,
                        WebUtility.HtmlEncode(f.Category.ToString()),
                        f.ParagraphIndex > 0 ? f.ParagraphIndex.ToString() : "Chung",
                        WebUtility.HtmlEncode(f.OriginalText ?? ""),
                        WebUtility.HtmlEncode(f.SuggestedText ?? ""),
                        WebUtility.HtmlEncode(f.Description ?? "")));
                }
            }

            sb.AppendLine("</tbody></table>");
            sb.AppendLine("<p class='footer'>Plugin Word Thể thức &amp; Chính tả NĐ 30/2020 v3.0 — Tác giả: <strong>LorveVik</strong> • SĐT: 0900000000 • Email: author@contact.example</p>");
            sb.AppendLine("</body></html>");
            File.WriteAllText(outputPath, sb.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// Scans at most the first 25 paragraphs (the Word collection is 1-based) and returns the
        /// first trimmed non-empty text that matches DocTypeRegex. If none matches, all non-empty
        /// texts seen go to the genre detector. Any exception, including a COM or binding failure,
        /// yields an empty string.
        /// </summary>
        private static string DetectDocumentType(dynamic doc)
        {
            try
            {
                var nonEmptyTexts = new List<string>();
                int scan = Math.Min((int)(dynamic)doc.Paragraphs.Count, 25);

                for (int i = 1; i <= scan; i++)
                {
                    string raw = (string)(doc.Paragraphs[i].Range.Text) ?? "";
                    string t = raw.Trim('\r', '\n', '\u0007', ' ', '\t');
                    if (!string.IsNullOrEmpty(t))
                    {
                        if (DocTypeRegex.IsMatch(t)) 
                            return t;
                        nonEmptyTexts.Add(t);
                    }
                }
                
                // Genre fallback when no heading matches
                var genreInfo = SmartRestructureEngine.DetectDocumentGenre(nonEmptyTexts);
                // Only non-letter genres under the administrative standard return a name,
                // upper-cased with Vietnamese culture rules; every other case falls through to the
                // empty result.
                if (genreInfo != null && !genreInfo.IsCongVan && genreInfo.Standard == DocumentStandard.BanHanhChinh)
                {
                    var vi = CultureInfo.GetCultureInfo("vi-VN");
                    return (genreInfo.GenreDisplayName ?? "").ToUpper(vi);
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Returns true when the paragraph text was changed by either path.
        /// </summary>
        private static bool ApplyFindingsToParagraphRange(dynamic doc, dynamic para, List<TextFinding> findings, string prevNonEmpty, ToneStyle toneStyle)
        {
            dynamic rng = para.Range;
            string oldText = (string)(rng.Text) ?? "";
            string updatedText = oldText.TrimEnd('\r', '\n', '\u0007');

            int pStart = (int)(dynamic)rng.Start;
            int pEnd = (int)(dynamic)rng.End;
            // Offsets are used only when Word's range length equals the retrieved text length;
            // when they differ, the method goes straight to the full rewrite.
            bool textMatches = (pEnd - pStart) == oldText.Length;

            // Attempt character-level replacement for fixable findings
            if (textMatches)
            {
                var autoFixFindings = new List<TextFinding>();
                bool needsNfcNormalization = false;
                foreach (var f in findings)
                {
                    if (f.CanAutoFix)
                    {
                        // A single NFC finding cancels offset-based fixing, since normalization
                        // can change character counts and so shift the offsets of the other
                        // findings.
                        if (f.RuleCode == "UNICODE_NFC")
                        {
                            needsNfcNormalization = true;
                            break;
                        }
                        autoFixFindings.Add(f);
                    }
                }
                
                if (!needsNfcNormalization && autoFixFindings.Count > 0)
                {
                    // Sort descending by start offset
                    autoFixFindings.Sort((a, b) => b.StartOffset.CompareTo(a.StartOffset));
                    // Fixes are applied from the end of the text backward so earlier offsets stay
                    // valid, and lastStart rejects any finding that overlaps one already applied.
                    // Example: findings at 12 (length 3) and 10 (length 4) run as 12 first; then
                    // 10+4=14 exceeds 12, so the second is skipped.
                    int lastStart = int.MaxValue;
                    bool applied = false;

                    foreach (var f in autoFixFindings)
                    {
                        if (f.StartOffset + f.Length <= lastStart && f.StartOffset >= 0 && f.StartOffset + f.Length <= updatedText.Length)
                        {
                            if ((bool)ReplaceRangeTextSafely(doc, para, f.StartOffset, f.Length, f.SuggestedText))
                            {
                                lastStart = f.StartOffset;
                                applied = true;
                            }
                        }
                    }
                    // If no replacement succeeded, control falls through to the checker-based
                    // rewrite.
                    if (applied) return true;
                }
            }

            // Fallback to full sentence-case/spell auto checker in case of NFC or overlapping conflicts
            string sentenceFixed = VietnameseSpellAndCaseChecker.ApplyAllSafeFixes(updatedText, prevNonEmpty, toneStyle);
            // Ordinal comparison catches any character-level change. The rewrite covers the
            // trimmed text only, so the paragraph mark is kept.
            if (!string.Equals(sentenceFixed, updatedText, StringComparison.Ordinal))
            {
                return ReplaceRangeTextSafely(doc, para, 0, updatedText.Length, sentenceFixed);
            }

            return false;
        }
    }
}
