/*
 * Creates a new Word document through late-bound COM and fills it with a landscape table that
 * compares two drafts. A bold title and an italic subtitle go in first, and the table follows
 * directly after them. The table has a header row, then one row per DraftDiffRow. SetCellText
 * writes each cell. The new document is left open in Word and is not returned.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WordPRIRENIA0AddIn
{
    public static partial class DraftCompareService
    {
        public static void ExportExplanationTableToWord(object wordAppObj, IList<DraftDiffRow> rows, string oldLabel, string newLabel)
        {
            // A null application or a null list exits before any document is created. An empty
            // list still produces a table that holds only the header.
            if (wordAppObj == null || rows == null) return;
            dynamic wordApp = (dynamic)wordAppObj;
            dynamic doc = wordApp.Documents.Add();
            try
            {
                // Failures in page setup are swallowed, so the export continues on the default
                // page.
                dynamic ps = doc.PageSetup;
                ps.PaperSize = 7;
                ps.Orientation = 1;
                ps.PageWidth = WordFormatterEngine.MmToPoints(297f);   // A4 ngang
                ps.PageHeight = WordFormatterEngine.MmToPoints(210f);
                ps.TopMargin = WordFormatterEngine.MmToPoints(20f);
                ps.BottomMargin = WordFormatterEngine.MmToPoints(20f);
                ps.LeftMargin = WordFormatterEngine.MmToPoints(30f);
                ps.RightMargin = WordFormatterEngine.MmToPoints(15f);
            }
            catch { }

            StringBuilder sb = new StringBuilder();
            // Each "\r" ends a Word paragraph, so the title becomes paragraph 1 and the subtitle
            // paragraph 2. The final "\r\r" leaves an empty paragraph for the table.
            sb.Append("BẢNG TỔNG HỢP, TIẾP THU, GIẢI TRÌNH CHỈNH SỬA DỰ THẢO VĂN BẢN\r");
            sb.AppendFormat("(Đối chiếu giữa: {0}  ↔  {1})\r\r",
                string.IsNullOrWhiteSpace(oldLabel) ? "Dự thảo cũ" : oldLabel,
                string.IsNullOrWhiteSpace(newLabel) ? "Dự thảo mới" : newLabel);
            doc.Content.Text = sb.ToString();

            doc.Content.Font.Name = "Times New Roman";
            doc.Content.Font.Size = 13f;
            doc.Content.Font.Color = 0;
            try
            {
                doc.Paragraphs[1].Range.Font.Size = 14f;
                // Word COM uses -1 for true.
                doc.Paragraphs[1].Range.Font.Bold = -1;
                doc.Paragraphs[1].Range.ParagraphFormat.Alignment = 1;
                doc.Paragraphs[1].Range.ParagraphFormat.SpaceAfter = 4f;
                doc.Paragraphs[2].Range.Font.Size = 12f;
                doc.Paragraphs[2].Range.Font.Italic = -1;
                doc.Paragraphs[2].Range.ParagraphFormat.Alignment = 1;
                doc.Paragraphs[2].Range.ParagraphFormat.SpaceAfter = 8f;
            }
            catch { }

            // This is a collapsed range just before the document's closing paragraph mark, so the
            // table lands in the trailing empty paragraph.
            dynamic insertAt = doc.Range((int)doc.Content.End - 1, (int)doc.Content.End - 1);
            // The extra row is for the header.
            int rowCount = rows.Count + 1;
            dynamic tbl = doc.Tables.Add(insertAt, rowCount, 5);
            tbl.Borders.Enable = 1;
            tbl.Borders.InsideLineStyle = 1;
            tbl.Borders.OutsideLineStyle = 1;
            tbl.Borders.InsideLineWidth = 4;
            tbl.Borders.OutsideLineWidth = 4;
            // Type 2 is a percentage width, so the table spans the full text width.
            tbl.PreferredWidthType = 2;
            tbl.PreferredWidth = 100f;
            // Each row stays whole on one page, and the header row repeats on every page.
            try { tbl.Rows.AllowBreakAcrossPages = 0; } catch { }
            try { tbl.Rows[1].HeadingFormat = -1; } catch { }

            // The column widths are percentages that add up to 100.
            float[] colW = { 6f, 15f, 31f, 31f, 17f };
            for (int c = 1; c <= 5; c++)
            {
                try
                {
                    tbl.Columns[c].PreferredWidthType = 2;
                    tbl.Columns[c].PreferredWidth = colW[c - 1];
                }
                catch { }
            }

            SetCellText(tbl.Cell(1, 1), "STT", 1);
            SetCellText(tbl.Cell(1, 2), "Điều / Mục", 1);
            SetCellText(tbl.Cell(1, 3), "Nội dung Dự thảo trước", 1);
            SetCellText(tbl.Cell(1, 4), "Nội dung Dự thảo chỉnh sửa", 1);
            SetCellText(tbl.Cell(1, 5), "Thuyết minh / Lý do", 1);
            try { tbl.Rows[1].Range.Font.Bold = -1; } catch { }

            for (int i = 0; i < rows.Count; i++)
            {
                var r = rows[i];
                // Word rows are 1-based and row 1 is the header, so rows[0] goes to row 2.
                int rr = i + 2;
                SetCellText(tbl.Cell(rr, 1), r.Index.ToString(), 1);
                SetCellText(tbl.Cell(rr, 2), r.SectionContext ?? "", 0);
                SetCellText(tbl.Cell(rr, 3), r.OldText ?? "", 0);
                SetCellText(tbl.Cell(rr, 4), r.NewText ?? "", 0);
                // If ChangeType is "Added" and Note is null, the text becomes "[Added] ", and Trim
                // cuts it to "[Added]".
                string note = string.IsNullOrEmpty(r.ChangeType) ? (r.Note ?? "") : "[" + r.ChangeType + "] " + (r.Note ?? "");
                SetCellText(tbl.Cell(rr, 5), note.Trim(), 0);
            }

            dynamic tr = tbl.Range;
            tr.Font.Name = "Times New Roman";
            tr.Font.Size = 12f;
            tbl.Range.ParagraphFormat.SpaceBefore = 2f;
            tbl.Range.ParagraphFormat.SpaceAfter = 2f;
            tbl.Range.ParagraphFormat.FirstLineIndent = 0f;
            // The header bold is applied again after the table-wide formatting.
            try { tbl.Rows[1].Range.Font.Bold = -1; } catch { }
        }
    }
}
