using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// Lớp xử lý nghiệp vụ, gắn Comment và định dạng tài liệu Word
    /// thông qua Late Binding (Dynamic dispatch) đối với interface Word.Application, Document.
    /// </summary>
    public static partial class WordFormatterEngine
    {
        /// <summary>
        /// Gắn Word Comments cho danh sách gợi ý AI tại đoạn gốc (Original) trên Document.
        /// </summary>
        public static int AddAiCommentsToWord(object wordAppObj, IList<AiSuggestion> suggestions)
        {
            dynamic app = wordAppObj;
            dynamic doc = GetActiveDocument(app);
            if (doc == null || suggestions == null) return 0;

            int added = 0;
            // All comments added in this pass go into one named undo step, so a single Undo in
            // Word removes them together.
            ExecuteWithUndo(wordAppObj, "Gắn Comment đề xuất AI", delegate
            {
                foreach (var sugg in suggestions)
                {
                    try
                    {
                        dynamic range = FindSnippetRangeInDoc(doc, sugg.Original);
                        if (range == null) continue; // Đoạn gốc không tồn tại trên tài liệu

                        string commentText = "[AI Review]\n" +
                                             "Phân loại: " + sugg.Category + "\n" +
                                             "Giải thích: " + sugg.Reason + "\n\n" +
                                             "Đề xuất sửa: " + sugg.Suggested;

                        doc.Comments.Add(range, commentText);
                        added++;
                    }
                    catch { }
                }
            });

            return added;
        }

        /// <summary>
        /// Đánh dấu màu (Highlight) và dán Comment gợi ý sửa trên vị trí lỗi tương ứng của AI.
        /// </summary>
        public static int HighlightAiSuggestionsInWord(object wordAppObj, IList<AiSuggestion> suggestions)
        {
            dynamic app = wordAppObj;
            dynamic doc = GetActiveDocument(app);
            if (doc == null || suggestions == null) return 0;

            int highlighted = 0;
            ExecuteWithUndo(wordAppObj, "Tô màu vị trí AI đề xuất", delegate
            {
                foreach (var sugg in suggestions)
                {
                    try
                    {
                        dynamic range = FindSnippetRangeInDoc(doc, sugg.Original);
                        if (range == null) continue;

                        // The highlight is set before the comment is added. If Comments.Add fails,
                        // the yellow mark stays on the text but the suggestion is not counted.
                        range.HighlightColorIndex = wdYellow;

                        string commentText = "[AI Đề xuất]\n" +
                                             "Phân loại: " + sugg.Category + "\n" +
                                             "Giải thích: " + sugg.Reason + "\n\n" +
                                             "Đề xuất sửa: " + sugg.Suggested;

                        doc.Comments.Add(range, commentText);
                        highlighted++;
                    }
                    catch { }
                }
            });

            return highlighted;
        }

        /// <summary>
        /// Gắn Word Comments đúng vị trí (đoạn, vị trí, độ dài) cho các vi phạm Local TextFinding.
        /// </summary>
        public static int AddAuditCommentsToWord(object wordAppObj, List<TextFinding> findings)
        {
            dynamic app = wordAppObj;
            dynamic doc = GetActiveDocument(app);
            if (doc == null || findings == null) return 0;

            int added = 0;
            ExecuteWithUndo(wordAppObj, "Gắn Comment kiểm tra NĐ 30", delegate
            {
                foreach (var f in findings)
                {
                    try
                    {
                        // Whole-document findings (paragraph 0) have no place and are skipped
                        // without being counted; a finding without a span marks its paragraph.
                        if (f.ParagraphIndex <= 0 || f.ParagraphIndex > (int)doc.Paragraphs.Count) continue;
                        dynamic range = doc.Paragraphs[f.ParagraphIndex].Range;
                        if (f.Length > 0) range = doc.Range((int)range.Start + f.StartOffset, (int)range.Start + f.StartOffset + f.Length);

                        string commentText = "[NĐ 30 Audit - " + f.RuleCode + "]\n" +
                                             "Quy định: " + f.Description + "\n" +
                                             "Vị trí thực tế: " + f.OriginalText + "\n" +
                                             (string.IsNullOrEmpty(f.SuggestedText) ? "" : "Hành động sửa: " + f.SuggestedText);

                        doc.Comments.Add(range, commentText);
                        added++;
                    }
                    catch { }
                }
            });

            return added;
        }

        /// <summary>Form code BM-02-CĐ-02 in any spacing ("BM 02-CĐ-02", "BM02-CĐ-02").</summary>
        private static bool ContainsForm02Mark(string text)
        {
            return Regex.Replace(TextUtilities.NormalizeForKey(text), @"[\s\-]", "").Contains("bm02cd02");
        }

        /// <summary>
        /// Xóa sạch toàn bộ các Review Comments trên tài liệu Word hiện hành.
        /// </summary>
        public static void ClearAllComments(object wordAppObj)
        {
            dynamic app = wordAppObj;
            dynamic doc = GetActiveDocument(app);
            if (doc == null) return;

            ExecuteWithUndo(wordAppObj, "Xóa toàn bộ Comments", delegate
            {
                // Any error from Word is swallowed, so the caller gets no signal that deletion
                // failed.
                try { doc.DeleteAllComments(); } catch { }
            });
        }

        // The ribbon's table job is FormatAdministrativeTables (.25.cs); this BM-02 form variant is unused.
        /// <summary>
        /// Tự động nhận diện bảng biểu hành chính và chuẩn hóa định dạng
        /// (Style Normal, căn lề, in đậm nhãn, chèn dòng tiêu đề).
        /// </summary>
        public static int FormatForm02AdministrativeTables(object wordAppObj, AddInConfig config)
        {
            dynamic app = wordAppObj;
            dynamic doc = GetActiveDocument(app);
            if (doc == null) return 0;

            // A null config falls back to the stored configuration, so the header text always
            // comes from some config.
            if (config == null) config = AddInConfig.Load();
            int formattedCount = 0;

            ExecuteWithUndo(wordAppObj, "Chuẩn hóa Bảng biểu Hành chính (NĐ 30)", delegate
            {
                // Duyệt ngược để an toàn khi chèn dòng/bảng
                for (int i = (int)doc.Tables.Count; i >= 1; i--)
                {
                    try
                    {
                        dynamic table = doc.Tables.Item(i);
                        int rowCount = (int)table.Rows.Count;
                        int colCount = (int)table.Columns.Count;
                        if (rowCount <= 0 || colCount <= 0) continue;

                        string firstCell = "";
                        // Cell text ends with Word's end-of-cell marker, which Trim does not
                        // remove. The keyword tests below are substring checks, so the marker does
                        // not affect them.
                        try { firstCell = ((string)table.Cell(1, 1).Range.Text.ToString()).Trim(); } catch { continue; }

                        string normFirst = TextUtilities.NormalizeForKey(firstCell);
                        bool isAdminTable = normFirst.Contains("cong hoa xa hoi chu nghia viet nam") ||
                                            normFirst.Contains("ubnd") ||
                                            normFirst.Contains("tinh") ||
                                            normFirst.Contains("quoc hieu")
                                            || normFirst.Contains("doc lap tu do hanh phuc")
                                            || normFirst.Contains("tran trong")
                                            || normFirst.Contains("kinh gui")
                                            || normFirst.Contains("ngay thang nam")
                                            || normFirst.Contains("so:")
                                            || normFirst.Contains("số:");

                        // The original first row is captured before any insertion.
                        // Rows.Add(firstRow) inserts before it, so the new row becomes row 1 and
                        // this row moves to row 2.
                        dynamic firstRow = table.Rows.Item(1);
                        string firstColValue = "";
                        // A table with a single column has no cell (1,2). This throws, and the
                        // table is skipped entirely, with no restyling and no header.
                        try { firstColValue = ((string)table.Cell(1, 2).Range.Text.ToString()).Trim(); } catch { continue; }

                        // Tables already marked as form BM-02 are left exactly as they are.
                        if (ContainsForm02Mark(normFirst) || ContainsForm02Mark(firstColValue))
                        {
                            continue; // Bảng dữ liệu BM-02-CD-02-NĐ30: giữ nguyên header, font chữ và xuống dòng.
                        }

                        // ── 1) Áp dụng Normal Style và căn lề cho toàn bộ Cells ──
                        try
                        {
                            int r, c;
                            // A table with merged cells can throw on Cell(r,c). The catch ends
                            // this pass for that table only, and steps 2 and 3 still run.
                            for (r = 1; r <= rowCount; r++)
                            {
                                for (c = 1; c <= colCount; c++)
                                {
                                    dynamic cell = table.Cell(r, c);
                                    dynamic cellRange = cell.Range;

                                    // Normal is applied before bold and alignment, so those
                                    // settings end up on top of the style.
                                    cellRange.Style = doc.Styles.Item("Normal");

                                    // Chuẩn hóa mã biểu mẫu BM-02-CD-02-NĐ30 nếu gõ thô
                                    string rawCellText = cellRange.Text.ToString().Replace("\r", "").Replace("\a", "").Trim();
                                    if (ContainsForm02Mark(TextUtilities.NormalizeForKey(rawCellText)))
                                    {
                                        // Order matters. If the short form "BM 02-CĐ-02" were
                                        // replaced first, "BM 02-CĐ-02-NĐ30" would become
                                        // "BM-02-CĐ-02-NĐ30-NĐ30".
                                        string newCellText = rawCellText.Replace("BM 02-CĐ-02-NĐ30", "BM-02-CĐ-02-NĐ30")
                                                                        .Replace("BM02-CĐ-02-NĐ30", "BM-02-CĐ-02-NĐ30")
                                                                        .Replace("BM 02-CĐ-02", "BM-02-CĐ-02-NĐ30");
                                        cellRange.Text = newCellText;
                                        cellRange.Bold = true;
                                        cellRange.ParagraphFormat.Alignment = wdAlignParagraphJustify;
                                    }
                                    else
                                    {
                                        cellRange.ParagraphFormat.Alignment = wdAlignParagraphLeft;
                                    }

                                    // In đậm nhãn ở cột đầu (kết thúc bằng `:` và có chữ in hoa)
                                    string raw = cellRange.Text.ToString().Replace("\r", "").Replace("\a", "").Trim();
                                    if (c == 1 && raw.EndsWith(":"))
                                    {
                                        // For example, "Số:" gives the label "Số", which contains
                                        // an uppercase letter and is bolded. Labels that normalize
                                        // to "ngay thang nam" are never bolded.
                                        string label = raw.Substring(0, raw.Length - 1).Trim();
                                        bool hasUpper = System.Text.RegularExpressions.Regex.IsMatch(label, @"[A-ZÀ-Ỹ]");
                                        if (hasUpper && !TextUtilities.NormalizeForKey(label).Contains("ngay thang nam"))
                                        {
                                            cellRange.Bold = true;
                                        }
                                    }
                                }
                            }
                        }
                        catch { }

                        // ── 2) Chèn dòng tiêu đề cho bảng hành chính ──
                        if (isAdminTable)
                        {
                            // Chèn 1 dòng ở đầu bảng
                            table.Rows.Add(firstRow);

                            // 2.1 Quốc hiệu
                            dynamic newHeaderCell1 = table.Cell(1, 1);
                            // An empty or blank issuing agency falls back to a fixed organization
                            // name.
                            string line1 = (!string.IsNullOrWhiteSpace(config.GetActiveProfile().IssuingAgency)) ? config.GetActiveProfile().IssuingAgency.ToUpper() : "UBND TỈNH BẮC NINH";

                            // Each "\r" starts a new paragraph inside the cell, so the header
                            // shows three lines.
                            newHeaderCell1.Range.Text = line1 + "\r" + TextUtilities.Vi("Cộng hoà xã hội chủ nghĩa Việt Nam") + "\r" + TextUtilities.ViUpperWord("Độc lập - Tự do - Hạnh phúc");
                            dynamic cellRange1 = newHeaderCell1.Range;
                            cellRange1.Style = doc.Styles.Item("Normal");
                            cellRange1.Bold = true;
                            cellRange1.ParagraphFormat.Alignment = 1; // Center

                            // 2.2 Mã biểu mẫu BM-02-CĐ-02-NĐ30
                            dynamic newHeaderCell2 = table.Cell(1, 2);
                            newHeaderCell2.Range.Text = "BM-02-CĐ-02-NĐ30\rNgày ban hành: 20.03.25\rLần ban hành: 01";
                            dynamic cellRange2 = newHeaderCell2.Range;
                            cellRange2.Style = doc.Styles.Item("Normal");
                            cellRange2.Bold = true;
                            cellRange2.ParagraphFormat.Alignment = 1; // Center

                            // 2.3 Gộp 2 ô của dòng thứ hai
                            dynamic secondRowNewCell1 = table.Cell(2, 1);
                            dynamic secondRowNewCell2 = table.Cell(2, 2);
                            // A failed merge is ignored, and the table is still counted as
                            // formatted.
                            try { secondRowNewCell1.Merge(secondRowNewCell2); } catch { }

                            formattedCount++;
                            // Admin tables skip step 3, so each table gets at most one inserted
                            // header row.
                            continue;
                        }

                        // ── 3) Chèn dòng tiêu đề cho bảng dữ liệu ──
                        // Nếu bảng có ít cột (<= 6):
                        if (colCount <= 6)
                        {
                            // Tables with more than 6 columns get only step 1 and are not counted
                            // in the result.
                            table.Rows.Add(firstRow);
                            for (int c = 1; c <= colCount; c++)
                            {
                                try
                                {
                                    dynamic headerCellTarget = table.Cell(1, c);
                                    headerCellTarget.Range.Text = TextUtilities.Vi("Nội dung ghi trên");
                                    dynamic cellTargetRange = headerCellTarget.Range;
                                    cellTargetRange.Style = doc.Styles.Item("Normal");
                                    cellTargetRange.Bold = true;

                                    if (c == 1) cellTargetRange.ParagraphFormat.Alignment = 0;  // 1st Col Left aligned
                                    else cellTargetRange.ParagraphFormat.Alignment = 1;         // Other cols Centered
                                }
                                catch { }
                            }
                            // formattedCount counts only tables that received an inserted header
                            // row, not tables that were only restyled.
                            formattedCount++;
                        }
                    }
                    catch { continue; }
                }
            });

            return formattedCount;
        }
    }
}
