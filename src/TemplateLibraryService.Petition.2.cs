/*
 * Builds a personal petition in a Word document through late-bound COM calls. It lays out, in
 * order, the national heading and motto, a short rule, the document-type title, an optional
 * summary and the body lines. It ends with a borderless two-column table whose right column holds
 * the place, date and signature block. The rule styling depends on that append order, because it
 * reaches its paragraph by index.
 */
using System;
using System.Globalization;

namespace WordPRIRENIA0AddIn
{
    public static partial class TemplateLibraryService
    {
        private static void BuildPersonalPetitionDocument(dynamic doc, StandardTemplateEntry entry, AddInConfig cfg, AgencyProfile profile, CultureInfo vi)
        {
            // -------------------------------------------------------------------
            // 0. Quốc hiệu, tiêu ngữ
            // -------------------------------------------------------------------
            dynamic startRange = doc.Range(0, 0);
            startRange.Collapse(wdCollapseStart);
            WordFormatterEngine.AppendPara(typeof(TemplateLibraryService), doc, "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM", 13.0f, true, false, 1, 0f, 0f, 2f);
            WordFormatterEngine.AppendPara(typeof(TemplateLibraryService), doc, "Độc lập - Tự do - Hạnh phúc", 13.5f, true, false, 1, 0f, 0f, 0f);
            WordFormatterEngine.AppendPara(typeof(TemplateLibraryService), doc, "", 2.0f, false, false, 1, 0f, 1f, 8f);

            // Gạch ngang kẻ dưới tiêu ngữ
            try
            {
                // Index 3 expects the three AppendPara calls above to have produced the first
                // three paragraphs, so any earlier content would shift it; any error is swallowed
                // and the petition is built without the rule.
                dynamic lineP = doc.Paragraphs[3];
                lineP.LineSpacingRule = 4; // Exactly
                lineP.LineSpacing = 2.0f;
                // Equal 143 pt indents on both sides shrink the bottom border to a short centred
                // line under the motto.
                lineP.LeftIndent = 143f;
                lineP.RightIndent = 143f;
                // In Word, -3 is the bottom border, and line style 1 is a single line.
                lineP.Borders[-3].LineStyle = 1;
                lineP.Borders[-3].LineWidth = 4; // wdLineWidth050pt
                lineP.Borders[-3].Color = 0;
            }
            catch { }

            WordFormatterEngine.AppendPara(typeof(TemplateLibraryService), doc, entry.DocTypeUpper, 14.0f, true, false, 1, 0f, 8f, 4f);

            if (!string.IsNullOrEmpty(entry.SummaryPlaceholder))
                WordFormatterEngine.AppendPara(typeof(TemplateLibraryService), doc, entry.SummaryPlaceholder, 13.5f, true, false, 1, 0f, 0f, 8f);

            // -------------------------------------------------------------------
            // 1. Khối nội dung đơn
            // -------------------------------------------------------------------
            if (entry.BodyParagraphs != null)
            {
                foreach (string line in entry.BodyParagraphs)
                {
                    // A "Kính gửi:" line gets alignment 1 with no first-line indent and 4 instead
                    // of 0 in the next spacing argument. Every other line gets alignment 3 with a
                    // 1.27 cm first-line indent.
                    bool first = line.StartsWith("Kính gửi:");
                    WordFormatterEngine.AppendPara(typeof(TemplateLibraryService), doc, line, 14f, false, false,
                        first ? 1 : 3,
                        first ? 0f : WordFormatterEngine.CmToPoints(1.27f),
                        first ? 4f : 0f,
                        6f);
                }
            }

            // -------------------------------------------------------------------
            // 2. Địa danh, ngày tháng và chữ ký người làm đơn
            // -------------------------------------------------------------------
            DateTime now = DateTime.Now;
            // With no profile place name, this falls back to "Hà Nội". Day and month are
            // zero-padded, so day 5 prints as "05".
            string tailLoc = string.IsNullOrWhiteSpace(profile.PlaceName) ? "Hà Nội" : profile.PlaceName.Trim();
            string tailNow = $"{tailLoc}, ngày {now.Day:00} tháng {now.Month:00} năm {now.Year}";
            // This is an empty range just before the final paragraph mark, so the table is added
            // at the end of the content.
            dynamic rStart = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
            rStart.Collapse(wdCollapseEnd);

            // Bảng chữ ký không viền, chữ ký nằm ở cột phải
            dynamic biTable = doc.Tables.Add(rStart, 1, 2);
            biTable.Borders.Enable = 0;
            biTable.AllowAutoFit = false;
            biTable.PreferredWidthType = wdPreferredWidthPercent;
            biTable.PreferredWidth = 100.0f;
            // The shares of the full-width table are 45% for the empty left column and 55% for the
            // signature column.
            biTable.Columns[1].PreferredWidth = 45f;
            biTable.Columns[2].PreferredWidth = 55f;

            dynamic c2 = biTable.Cell(1, 2).Range;
            // Each \r starts a new cell paragraph. Paragraph 1 is the date, 2 the title and 3 the
            // instruction, then two blank ones leave room to sign, and the dotted name line comes
            // last.
            c2.Text = $"{tailNow}\rNGƯỜI LÀM ĐƠN\r(Ký, ghi rõ họ tên)\r\r\r....................................";
            dynamic r2 = c2;
            r2.Font.Name = "Times New Roman"; r2.Font.Size = 13.5f;
            r2.Font.Color = 0;
            r2.ParagraphFormat.Alignment = 1;
            r2.ParagraphFormat.FirstLineIndent = 0f;
            // Word COM uses -1 for true. The paragraph indices follow the \r layout set above.
            r2.Paragraphs[1].Range.Font.Italic = -1;
            r2.Paragraphs[2].Range.Font.Bold = -1;
            r2.Paragraphs[3].Range.Font.Italic = -1;
            r2.Paragraphs[3].Range.Font.Size = 12f;
        }
    }
}
